/*
 * Header panel for a PvP group showing two player names, an mm:ss countdown and a round label. It
 * forwards car-button clicks unless they are disabled. The countdown runs as a coroutine and
 * raises onExpiredTimer when the time runs out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Localization;

public class PvpGroupLabelPanel : UIPanelView {

	#region Field

	public 	System.Action	onExpiredTimer;
			bool			_disableCarBtn;
	#endregion Field

	#region Property

	public	 UnityEngine.UI.Text 	LeftName {
		get { return valueAry[0]; }
	}
	public	 UnityEngine.UI.Text 	RightName {
		get { return valueAry[1]; }
	}
	public	bool		DisableCarBtn	{
		get { return _disableCarBtn; }
		set { _disableCarBtn = value; }
	}

	#endregion Property
	
	#region Method
	
	// Region 4: Wrappers

		protected void Start ()	{
			RightName.text = string.Empty;
		}
		
		//? - region Specail Method
		protected IEnumerator pvpExpiredTimer (float _time)	{
			var timePassed = 0.0f;
			while (timePassed <= _time)	{
				// Rounding up counts partial seconds as whole ones, e.g. 61.2 seconds left gives
				// 62, shown as " 01:02".
				var timeLeft = Mathf.CeilToInt(_time - timePassed);
				valueAry[2].text = " " +(timeLeft / 60).ToString("00") + ":" + (timeLeft % 60).ToString("00");
				yield return null;
				timePassed += Time.deltaTime;
			}
			if (onExpiredTimer != null) {
				onExpiredTimer();
			}
		}
		//? - region General Methods
		public System.Action<int> OnClickCarBtns;
		protected override void SetInternalBtns (){
			base.SetInternalBtns();
			internalButtonAry[0].onSubBtnClicked += delegate(int _idx) {
				if (!_disableCarBtn && OnClickCarBtns != null) {
					OnClickCarBtns(_idx);
				}
			};
		}	
		//public
			public void SetPvpExpiredTimer (float _time)	{
				// Any earlier countdown is stopped first. A negative time shows 00:00 without
				// starting a timer, so onExpiredTimer is not raised.
				StopAllCoroutines();
				if(_time < 0)
					valueAry[2].text = "00:00";
				else
					StartCoroutine(pvpExpiredTimer(_time));
			}
			
			public void SetRoundNo (int _no , int max)	{
				// A negative round number clears the round label.
				if (_no < 0) {
					valueAry[3].text = string.Empty;
				} else {
					valueAry[3].text = TwitchyDynamicLocalizer.Get("ROUND") + "  " + _no + "/" + max;
				}			
			}

	#endregion Method
}
