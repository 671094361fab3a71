/*
 * Awake registers this object through EstablishTwitchySingleton and destroys its own GameObject
 * when that call returns false; Cars exposes the inspector-set car array read-only.
 */
using UnityEngine;
using Twitchy;
using Twitchy.UI;

public class PvpWorld : UIWorld<PvpWorld>
{

    [SerializeField]
    protected ModelCarUIInterface[]   cars;
    
    public ModelCarUIInterface[] Cars
    {
        get { return cars; }
    }

    protected void Awake()
    {
        if (EstablishTwitchySingleton(this))
        {
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
