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
                currentStateIndex = value;
                ReportState();
                ReportRunNextChangers();
            }
        }

        public TwitchyChanger[] NextChangerAry { get { return nextChangerAry; } }
        protected virtual void ReportRunNextChangers()
        {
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
