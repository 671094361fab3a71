using System.Collections;
using UnityEngine;

/// <summary>
/// Immediate-mode drawing helpers for the debug window.
/// </summary>
public static class GUITools {

    /// <summary>
    /// Draws a dictionary as a titled list of "key: value" lines. Nested dictionaries and lists are drawn
    /// indented when expandChildren is set, else as their item count.
    /// </summary>
    public static void DrawDictionary(string title, IDictionary dictionary, bool expandChildren) {
        GUILayout.Label(title + " (" + dictionary.Count + ")");
        DrawEntries(dictionary, expandChildren, 1);
    }

    static void DrawEntries(IDictionary dictionary, bool expandChildren, int depth) {
        string indent = new string(' ', depth * 4);
        foreach (DictionaryEntry entry in dictionary) {
            IDictionary childDict = entry.Value as IDictionary;
            IList childList = entry.Value as IList;
            if (childDict != null) {
                GUILayout.Label(indent + entry.Key + ": {" + childDict.Count + "}");
                if (expandChildren) {
                    DrawEntries(childDict, true, depth + 1);
                }
            } else if (childList != null) {
                GUILayout.Label(indent + entry.Key + ": [" + childList.Count + "]");
                if (expandChildren) {
                    for (int i = 0; i < childList.Count; i++) {
                        GUILayout.Label(indent + "    " + i + ": " + childList[i]);
                    }
                }
            } else {
                GUILayout.Label(indent + entry.Key + ": " + (entry.Value == null ? "null" : entry.Value.ToString()));
            }
        }
    }
}
