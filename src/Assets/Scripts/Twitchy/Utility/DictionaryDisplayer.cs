/*
 * Holds one map from name to dictionary for display. Lists are copied into new dictionaries keyed
 * by index text. Dictionaries are stored by reference, so later changes to them show up, while a
 * list shows no changes until UpdateList runs again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the named dictionaries and lists that the debug window shows. A list is kept as a dictionary of index to item.
/// </summary>
public class DictionaryDisplayer : MonoBehaviour {

    /// <summary>
    /// Lists and dictionaries share this one map, so a list and a dictionary with the same name
    /// replace each other.
    /// </summary>
    private Dictionary<string, IDictionary> dictionaryCollection = new Dictionary<string, IDictionary>();

    public Dictionary<string, IDictionary> DictionaryCollection {
        get {
            return dictionaryCollection;
        }
    }

    public void UpdateList(string listName, IList list) {
        // Passing null removes the entry instead of storing null.
        if (list == null) {
            RemoveList(listName);
            return;
        }
        Dictionary<string, object> indexed = new Dictionary<string, object>();
        for (int i = 0; i < list.Count; i++) {
            // For example, the list ["a", "b"] becomes {"0": "a", "1": "b"}.
            indexed[i.ToString()] = list[i];
        }
        dictionaryCollection[listName] = indexed;
    }

    public void RemoveList(string listName) {
        dictionaryCollection.Remove(listName);
    }

    public void UpdateDictionary(string dictName, IDictionary dictionary) {
        if (dictionary == null) {
            RemoveDictionary(dictName);
            return;
        }
        dictionaryCollection[dictName] = dictionary;
    }

    public void RemoveDictionary(string dictName) {
        // Removing a name that is not stored does nothing.
        dictionaryCollection.Remove(dictName);
    }

    public void ClearDictionary() {
        dictionaryCollection.Clear();
    }
}
