/*
 * Generic base that keeps one static instance per type argument. EstablishTwitchySingleton keeps
 * only the first instance offered, and EndWorld destroys the object and empties the slot.
 */
using System;
using UnityEngine;
using Twitchy;
using Twitchy.UI;

public abstract class UIWorld<T> : TwitchyObject where T: UnityEngine.Object{
    private static T inst;
    protected static T instance { get { return inst; } }
    
	protected bool EstablishTwitchySingleton(T _singleton)
    {
        if (UIWorld<T>.instance != null)
        {
            return false;
        }

        inst = _singleton;
        return true;
    }
    public virtual void EndWorld(){
		GameObject.Destroy(this.gameObject);
		inst = null;
	}
}
