using System.Collections.Generic;
using UnityEngine;
namespace Twitchy.Iterators{	
	/// <summary>
	/// TwitchyPseudoSerializableDictionary uses temporary lists for serialization and runtime hash table for access.
	/// </summary>
	[System.Serializable]
	public class TwitchyPseudoSerializableDictionary<TKey,TValue> : ISerializationCallbackReceiver {
		/// <summary>
		/// Unity cannot serialize a Dictionary, so the pairs are carried in two parallel lists.
		/// keys[i] belongs with values[i].
		/// </summary>
		public List<TKey> keys = new List<TKey> ();

		public List<TValue> values = new List<TValue> ();

		/// <summary>
		/// The dictionary used by all runtime methods
		/// </summary>
		public Dictionary<TKey,TValue> pseudoDict = new Dictionary<TKey, TValue> ();

		/// <summary>
		/// Saves the current dictionary's content in two lists prior to the serialization
		/// </summary>
		public void OnBeforeSerialize()
		{
			// The lists are rebuilt from scratch each time, so they always mirror pseudoDict and
			// are filled in the same enumeration order.
			keys.Clear();
			values.Clear();
			foreach(KeyValuePair<TKey,TValue> pair in pseudoDict)
			{
				keys.Add(pair.Key);
				values.Add(pair.Value);
			}
		}

		/// <summary>
		/// Calls the code required to re-initialize a Dictionary after deserialization.
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Pairs are matched by index up to the shorter list, and surplus entries are dropped.
			// A repeated key makes Add throw.
			pseudoDict = new Dictionary<TKey,TValue> ();
			for (int i = 0; i != System.Math.Min(keys.Count,values.Count); i++)
				pseudoDict.Add(keys[i],values[i]);
		}

		/// <summary>
		/// Reading a missing key throws KeyNotFoundException; writing adds the key or replaces its
		/// value.
		/// </summary>
		public TValue this[TKey key] {
			get {				
				return pseudoDict[key];
			}
			set {				
                pseudoDict[key] = value;
			}
		}			

		public bool ContainsKey(TKey _key){
			return pseudoDict.ContainsKey (_key);
		}

		public void Add(TKey _key, TValue _value){
			pseudoDict.Add (_key, _value);
		}

		public int Count{
			get{ return pseudoDict.Count; }
		}
	}



	/// <summary>
	/// The non-generic subclasses below give Unity a concrete type to serialize, for example as
	/// list elements.
	/// </summary>
	[System.Serializable]
	public class ListWrapper<T> {
		public List<T> list = new List<T>();
	}

	[System.Serializable]
	public class SpriteListWrapper : ListWrapper<Sprite> {}

	[System.Serializable]
	public class StringListWrapper : ListWrapper<string> {}
}
