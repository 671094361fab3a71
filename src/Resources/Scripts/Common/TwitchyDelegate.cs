/// <summary>
/// The global Delegate library, under the namespaces whose callers reach it by that name
/// </summary>
namespace Twitchy
{
    public class Delegate : global::Delegate
    {
    }
}

namespace ListScrollerCollections
{
    // Its files import System inside the namespace, so Delegate would be System.Delegate.
    public class Delegate : global::Delegate
    {
        // ListScroller_ButtonContainer names its arguments: SafeCall(the: handler, with: value).
        public static new void SafeCall(IntDelegate the, int with)
        {
            // Forwards to the global SafeCall; these overloads hide the inherited ones only to
            // accept those argument names.
            global::Delegate.SafeCall(the, with);
        }

        public static new void SafeCall(BooleanDelegate the, bool with)
        {
            global::Delegate.SafeCall(the, with);
        }
    }
}
