/*
 * List subclass that adds one helper for building a list from chosen indexes.
 */
using System.Collections.Generic;
using Twitchy;
namespace Twitchy.Iterators{
	public class TwitchyList<T> : List<T>{
	    
		public TwitchyList () {
		}
			

		/// <summary>
		/// Returns a new list of the items at the indexes named in itemToKeptIndexes from position
		/// startingIndex on; this list is unchanged. E.g. indexes [4,0,2], start 1 gives [this[0],
		/// this[2]].
		/// </summary>
		public TwitchyList<T> RemoveItemsAt(List<int> itemToKeptIndexes, int startingIndex){
			TwitchyList<T> tmpList = new TwitchyList<T> ();
			for (int i = startingIndex; i < itemToKeptIndexes.Count; i++) {
				tmpList.Add (this [itemToKeptIndexes [i]]);
			}
			return tmpList;
		}
	}
}
