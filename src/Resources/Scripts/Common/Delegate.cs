/*
 * Declares shared delegate types and SafeCall overloads that invoke a delegate only when it is
 * non-null. Callers can hold or pass unset handlers without checking them first.
 */
using UnityEngine;

/// <summary>
/// Handy library for coroutine passing delegate
/// </summary>
public class Delegate
{
    public delegate void ActionDelegate(System.Action a);
    public delegate void BooleanDelegate(bool b);
    public delegate void GameObjectDelegate(GameObject go) ;
    public delegate void IntDelegate(int i);
    public delegate void OutDelegate<T>(out T arg);
    public delegate void RefDelegate<T>(ref T arg);
    public delegate void StringDelegate(string s);
    public delegate void SystemObjectDelegate(System.Object o);
    /// <summary>
    /// This is the callback type the animation Run coroutine receives and fires through SafeCall.
    /// </summary>
    public delegate void VoidDelegate();

    // ----- PUBLIC STATIC METHOD AREA S -----
    public static bool Exists(System.Delegate anyDelegate)
    {
        // Accepts any delegate type, including those declared above, and only tests for null.
        return anyDelegate != null;
    }

    /// <summary>
    /// A null delegate makes the call a no-op; an exception thrown by the handler still propagates
    /// to the caller.
    /// </summary>
    public static void SafeCall(VoidDelegate voidDelegate)
    {
        if (voidDelegate != null)
        {
            voidDelegate();
        }
    }

    /// <summary>
    /// Each overload passes its argument through unchanged, so the argument may be null wherever
    /// its type allows.
    /// </summary>
    public static void SafeCall(ActionDelegate actionDelegate, System.Action actionArgument)
    {
        if (actionDelegate != null)
        {
            actionDelegate(actionArgument);
        }
    }

    public static void SafeCall(BooleanDelegate booleanDelegate, bool booleanArgument)
    {
        if (booleanDelegate != null)
        {
            booleanDelegate(booleanArgument);
        }
    }

    public static void SafeCall(IntDelegate intDelegate, int intArgument)
    {
        if (intDelegate != null)
        {
            intDelegate(intArgument);
        }
    }

    public static void SafeCall(StringDelegate stringDelegate, string stringArgument)
    {
        if (stringDelegate != null)
        {
            stringDelegate(stringArgument);
        }
    }

    public static void SafeCall(GameObjectDelegate gameObjectDelegate, GameObject gameObjectArgument)
    {
        if (gameObjectDelegate != null)
        {
            gameObjectDelegate(gameObjectArgument);
        }
    }

    public static void SafeCall(SystemObjectDelegate systemObjectDelegate, System.Object systemObjectArgument)
    {
        if (systemObjectDelegate != null)
        {
            systemObjectDelegate(systemObjectArgument);
        }
    }
    // ----- PUBLIC STATIC METHOD AREA E -----
}
