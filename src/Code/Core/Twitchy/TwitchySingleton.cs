/*
 * Holds one static instance per type T; EstablishTwitchySingleton keeps only the first candidate
 * and returns false afterwards.
 */
namespace Twitchy
{
	using UnityEngine;

	public abstract class TwitchySingleton<T> : TwitchyObject
	where T : UnityEngine.Object
	{
		private static T inst;

		protected static T instance{ get{ return inst; } }

		protected TwitchySingleton(){
		}

		protected bool EstablishTwitchySingleton(T _singleton){
			if (instance != null) {
				return false;
			}
			inst = _singleton;
			return true;
		}
	}
}
