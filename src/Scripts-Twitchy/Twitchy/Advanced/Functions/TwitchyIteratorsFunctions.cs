/*
 * Generic helpers for resizing lists, filtering and comparing dictionaries, and turning a list of
 * parsed JSON-like objects into a map keyed by one field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Twitchy.Iterators{
	public static class IteratorGeneral {
		public static void SetListLength<T>(List<T> list, int listLength){
			SetListLength<T> (list, listLength, default(T));
		}

		/// <summary>
		/// Pads with the same value or trims from the end; for a reference type every added slot
		/// holds the same object.
		/// </summary>
		public static void SetListLength<T>(List<T> list, int listLength, T value){
			while (listLength > list.Count) {
				list.Add (value);
			}
			while (listLength < list.Count) {
				list.RemoveAt (list.Count-1);
			}
		}
			
		/// <summary>
		/// Filters in place, so other holders of the dictionary see the result; a listed key the
		/// dictionary lacks or a repeated key throws before anything is cleared.
		/// </summary>
		public static void ExtractDictionary<Key, Value>(Dictionary<Key,Value> dictToExtract, List<Key> validValues){
			Dictionary<Key,Value> dictTmp = new Dictionary<Key,Value> ();
			for (int n = 0; n < validValues.Count; n++) {								
				dictTmp.Add (validValues [n], dictToExtract [validValues [n]]);
			}
			dictToExtract.Clear ();
			foreach (KeyValuePair<Key, Value> entry in dictTmp) {
				dictToExtract.Add (entry.Key, entry.Value);
			}
		}

		/// <summary>
		/// Replaces the caller's variable with a new dictionary and empties the old object, so
		/// anyone else still holding it sees it empty.
		/// </summary>
		public static void ExtractDictionary<Key, Value>(ref Dictionary<Key,Value> dictToExtract, List<Key> validValues){			
			Dictionary<Key,Value> dictTmp = new Dictionary<Key,Value> ();
			for (int n = 0; n < validValues.Count; n++) {								
				dictTmp.Add (validValues [n], dictToExtract [validValues [n]]);
			}
			dictToExtract.Clear ();
			dictToExtract = dictTmp;
		}
			
		public static void DictionarySafeChangeValue<Key, Value>(Dictionary<Key, Value> dict, Key key, Value value){
			if (dict.ContainsKey (key)) {
				dict [key] = value;
			} else {
				dict.Add (key, value);
			}
		}

		public static Value DictionarySafeGetValue<Key, Value>(Dictionary<Key, Value> dict, Key key, Value _defaultValue = default(Value)){
			if (dict.ContainsKey (key)) {
				return dict [key];
			}
			return _defaultValue;

		}

		/// <summary>
		/// Returns checker's keys whose value differs in checkee, comparing with checkee's value's
		/// Equals and treating two nulls as equal. A key absent from checkee is caught by the first
		/// test, since checker always contains its own keys; keys only in checkee are never
		/// reported.
		/// </summary>
		public static Key[] DictFindValueDiff<Key, Value>(Dictionary<Key,Value> checker, Dictionary<Key,Value> checkee){
			List<Key> diff = new List<Key> ();
			foreach (KeyValuePair<Key, Value> entry in checker) {
				if (checker.ContainsKey (entry.Key) != checkee.ContainsKey (entry.Key)) {
					diff.Add (entry.Key);
				} else {
					if (entry.Value != null && checkee [entry.Key] != null && !checkee [entry.Key].Equals (entry.Value)) {
						diff.Add (entry.Key);
					} else if ((entry.Value == null && checkee [entry.Key] != null) || (entry.Value != null && checkee [entry.Key] == null)) {
						diff.Add (entry.Key);
					}					
				}
			}
			return diff.ToArray ();
		}
        
		/// <summary>
		/// Each element must be a Dictionary&lt;string, object&gt; whose _idKey entry is a string;
		/// a missing, non-string or repeated id throws. The element itself is the stored value.
		/// </summary>
		public static Dictionary<string, object> ConvertDatasObjsToDict ( List<object> _datasObjs, string _idKey){
			Dictionary<string, object> tmpDict = new Dictionary<string, object>();
			for (int i = 0; i < _datasObjs.Count; ++i) {
				Dictionary<string, object> tmpJSONObject = (Dictionary<string, object>)_datasObjs[i];
				tmpDict.Add ((string)tmpJSONObject[_idKey], tmpJSONObject);
			}
			return tmpDict;
		}
	}

}
