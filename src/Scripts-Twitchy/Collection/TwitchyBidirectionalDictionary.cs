/*
 * Keeps a forward and a reverse dictionary so a pair can be found from either side; Add writes
 * both, and a repeated W throws only after the forward entry has been stored.
 */
using System.Collections.Generic;
namespace Twitchy.Iterators{
	public class TwitchyBiDictionary<T, W>{

		protected Dictionary<T, W> dict = new Dictionary<T, W>();
		protected Dictionary<W, T> reverseDict = new Dictionary<W, T>();

		public TwitchyBiDictionary(){			
		}

		public Dictionary<T, W> Dict{
			get{return dict;}
		}


		public void Add(T _toValue, W _fromValue){
			dict.Add (_toValue, _fromValue);
			reverseDict.Add (_fromValue, _toValue);
		}

		/// <summary>
		/// Tests for the key by scanning the reverse map's values, which are the same T keys, then
		/// reads the forward map; a missing key gives default(W).
		/// </summary>
		public W GetFromValue(T _toValue){
			if (reverseDict.ContainsValue (_toValue)) {
				return dict[_toValue];
			}
			return default(W);
		}

		/// <summary>
		/// Mirrors GetFromValue: scans the forward map's values for the W, then reads the reverse
		/// map, or returns default(T).
		/// </summary>
		public T GetToValue(W _fromValue){
			if(dict.ContainsValue(_fromValue)){
				return reverseDict [_fromValue];
			}
			return default(T);
		}

		public int Count{
			get{ return dict.Count; }
		}

		public bool ContainFromValue(W _fromValue){
			return dict.ContainsValue (_fromValue);
		}

		public bool ContainToValue(T _toValue){
			return dict.ContainsKey (_toValue);
		}

	}
}
