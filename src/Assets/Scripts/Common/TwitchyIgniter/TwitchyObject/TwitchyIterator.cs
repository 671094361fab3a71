using UnityEngine;

namespace Twitchy
{
    public class TwitchyIterator : TwitchyObject
    {
        // ----- PUBLIC METHOD AREA S -----
        // ----- PUBLIC METHOD AREA E -----

        // ----- PUBLIC ACCESSOR AREA S -----
        // ----- PUBLIC ACCESSOR AREA E -----

        // ----- PROTECTED METHOD AREA S -----
        void Start()
        {
            // Set runs in Start no matter which flags are set.
            Set();
        }
        // ----- PROTECTED METHOD AREA E -----
        // ----- PROTECTED FIELD AREA S -----
        [SerializeField] protected bool isWillAutoSet = true;
        // ----- PROTECTED FIELD AREA E -----
    }
}
