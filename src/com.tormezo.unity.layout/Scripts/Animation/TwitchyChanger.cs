/*
 * Base for components that show one of several states by index. Setting CurrentStateIndex applies
 * the state through the subclass's ReportState and then pushes the same index to every changer in
 * nextChangerAry.
 */
using UnityEngine;

namespace Twitchy
{
    public abstract class TwitchyChanger : TwitchyObject
    {
        [Tooltip("Changers that will change concurrently.")]
        [SerializeField] protected TwitchyChanger[] nextChangerAry;
        protected int currentStateIndex;

        public int CurrentStateIndex
        {
            get { return currentStateIndex; }
            set
            {
                // The state is applied here before the chained changers get it, and they follow in
                // array order.
                currentStateIndex = value;
                ReportState();
                ReportRunNextChangers();
            }
        }

        // A plain changer changes at once, so the requested state is the current one; animations override this.
        public virtual int RequestedStateIndex
        {
            get { return currentStateIndex; }
            set { CurrentStateIndex = value; }
        }

        public TwitchyChanger[] NextChangerAry { get { return nextChangerAry; } }
        protected virtual void ReportRunNextChangers()
        {
            // A null array means no chain; an empty one loops zero times.
            if (NextChangerAry == null)
                return;

            for (int i = 0, iLen = NextChangerAry.Length; i < iLen; i++)
            {
                NextChangerAry[i].CurrentStateIndex = this.CurrentStateIndex;
            }
        }

        protected abstract void ReportState();
    }
}
