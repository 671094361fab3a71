using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the named dictionaries and lists that the game posts for debugging (TwitchyDebug shows them).
/// </summary>
public class DictionaryDisplayer : MonoBehaviour {

    protected Dictionary<string, IDictionary> dictionaryCollection = new Dictionary<string, IDictionary>();

    protected Dictionary<string, IList> listCollection = new Dictionary<string, IList>();

    public Dictionary<string, IDictionary> DictionaryCollection { get { return dictionaryCollection; } }

    public void UpdateDictionary(string dictName, IDictionary dictionary) {
        dictionaryCollection[dictName] = dictionary;
    }

    public void RemoveDictionary(string dictName) {
        dictionaryCollection.Remove(dictName);
    }

    public void UpdateList(string listName, IList list) {
        listCollection[listName] = list;
    }

    public void RemoveList(string listName) {
        listCollection.Remove(listName);
    }

    public void ClearDictionary() {
        dictionaryCollection.Clear();
    }
}
