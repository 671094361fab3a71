using System.Collections;
using UnityEngine;

/// <summary>
/// Draws data with GUILayout for the debug windows.
/// </summary>
public static class GUITools {

    /// <summary>
    /// the title, then one line for each entry; dictionaries and lists inside are drawn indented below their key
    /// </summary>
    public static void DrawDictionary(string title, IDictionary dictionary, bool isIndented) {
        GUILayout.Label((isIndented ? "    " : string.Empty) + title);
        if (dictionary == null) {
            return;
        }
        foreach (DictionaryEntry entry in dictionary) {
            DrawValue(entry.Key.ToString(), entry.Value);
        }
    }

    private static void DrawValue(string key, object value) {
        if (value is IDictionary) {
            DrawDictionary(key, (IDictionary)value, true);
        } else if (value is IList && !(value is string)) {
            GUILayout.Label("    " + key);
            IList list = (IList)value;
            for (int i = 0; i < list.Count; i++) {
                DrawValue(key + "[" + i + "]", list[i]);
            }
        } else {
            GUILayout.Label("    " + key + " : " + (value == null ? "null" : value.ToString()));
        }
    }
}
