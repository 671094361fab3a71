using UnityEngine;

namespace Twitchy
{
    public class TwitchyObject : MonoBehaviour
    {
        // ----- PUBLIC METHOD AREA S -----
        public virtual void AcceptSet()
        {
            ReportSet();
        }

        // Forgets the set state and sets again.
        public virtual void AcceptReset()
        {
            isSet = false;
            ReportSet();
        }
        // ----- PUBLIC METHOD AREA E -----

        // ----- PROTECTED METHOD AREA S -----
        // Runs Set() once; later calls do nothing until AcceptReset().
        protected virtual void ReportSet()
        {
            if (isSet)
                return;

            Set();
            isSet = true;
        }

        protected virtual void Set()
        {
            isSet = true;
        }
        // ----- PROTECTED METHOD AREA E -----

        // ----- PROTECTED FIELD AREA S -----
        [SerializeField] protected bool isAutoSet = true;
        protected bool isSet = false;
        // ----- PROTECTED FIELD AREA E -----
    }
}
