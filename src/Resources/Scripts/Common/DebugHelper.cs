using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles debug lines to be seen while runtime
/// </summary>
public class DebugHelper : MonoBehaviour, System.IComparable<DebugHelper>
{
    // ----- PUBLIC METHOD AREA S -----
    /// <summary>
    /// Sort helper with helper number
    /// </summary>
    public int CompareTo(DebugHelper _otherHelper)
    {
        // Helpers sort in ascending order of helperNumber.
        if (helperNumber > _otherHelper.helperNumber)
        {
            return 1;
        }
        else if (helperNumber < _otherHelper.helperNumber)
        {
            return -1;
        }

        return 0;
    }
    // ----- PUBLIC METHOD AREA E -----
    // ----- PUBLIC ACCESSOR AREA S -----
    public static DebugHelper Instance { get { return instance; } }
    // ----- PUBLIC ACCESSOR AREA E -----

    // ----- PROTECTED METHOD AREA S -----
    private void Start()
    {
        // Helper number 0 becomes Instance. If several share 0, the last one to start wins.
        if (helperNumber == 0)
        {
            instance = this;
        }

        debugHelpers.Add(this);
        debugHelpers.Sort();
    }

    private void Update()
    {
        // Trims before drawing, so at most 19 lines are shown. Between frames, Log can push the
        // count higher.
        while (lines.Count >= 20)
        {
            lines.RemoveAt(0);
        }

        debugText.text = string.Empty;
        foreach (string line in lines)
        {
            debugText.text += line + "\n";
        }
    }
    // ----- PROTECTED METHOD AREA E -----

    // ----- PUBLIC STATIC METHOD AREA S -----
    public static void Log(string text)
    {
        Log(text, true);
    }

    public static void Log(string text, bool isNextLine)
    {
        if (isNextLine || lines.Count == 0)
        {
            lines.Add(text);
        }
        else
        {
            // With isNextLine false, text joins the last line. With no lines yet, it starts a new
            // one.
            lines[lines.Count - 1] += text;
        }

        if (showConsoleDebug)
        {
            Debug.Log(text);
        }
    }
    // ----- PUBLIC STATIC METHOD AREA E -----

    // ----- PROTECTED FIELD AREA S -----
    [SerializeField] protected Text debugText;
    [SerializeField] protected int helperNumber;
    protected static DebugHelper instance;
    protected static List<DebugHelper> debugHelpers = new List<DebugHelper>();
    /// <summary>
    /// Static storage, so every helper displays the same lines.
    /// </summary>
    protected static List<string> lines = new List<string>();

    protected static bool showConsoleDebug = true;
    // ----- PROTECTED FIELD AREA E -----
}
