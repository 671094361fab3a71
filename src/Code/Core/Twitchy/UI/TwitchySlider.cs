/*
 * Wraps a Unity Slider so its handle is limited to a sub-range, while callers see a 0 to 1 value
 * across that sub-range.
 */
namespace Twitchy.UI
{
	using System;

	using UnityEngine;
	using UnityEngine.UI;

	public class TwitchySlider : TwitchyObject
	{
		[SerializeField]
		[Range(0,1)]
		protected float slidersLowerBound;
		[SerializeField]
		[Range(0,1)]
		protected float slidersUpperBound;

		[SerializeField]
		protected Slider slider;
		public Slider Slider { get { return slider; } }

		protected float value;// ranges from 0 to 1
		public float Value { get { return value; } set{ SetValue(value);} }

		public Action<float> OnValueChange = null;

		/// <summary>
		/// Maps a 0 to 1 input into the bounds; setting slider.value fires onValueChanged, whose
		/// handler turns it back into 0 to 1.
		/// </summary>
		protected void SetValue(float _value){
			value = Mathf.Lerp(slidersLowerBound,slidersUpperBound,_value);
			slider.value = value;
		}

		protected void handleOnValueChange(float _value){
			if (_value < slidersLowerBound) {
				_value = slidersLowerBound;
				slider.value = _value;
			}
			else if(_value > slidersUpperBound){
				_value = slidersUpperBound;
				slider.value = _value;
			}

			float v = Mathf.Clamp(_value,slidersLowerBound,slidersUpperBound);
			// Example: with bounds 0.2 to 0.8, a drag to 0.1 snaps the handle to 0.2 and reports
			// 0, and a handle at 0.5 reports 0.5.
			value = (v-slidersLowerBound)/(slidersUpperBound - slidersLowerBound);
			callOnValueChange(value);
		}

		protected override void Set(){
			slider.onValueChanged.AddListener(handleOnValueChange);
			base.Set ();
		}

		protected void Awake(){
			if(isAutoSet) {ReportSet();}
		}

		protected void callOnValueChange(float _value){
			if(OnValueChange != null){
				OnValueChange(_value);
			}
		}
	}
}
