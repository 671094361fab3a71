/*
 * Shows five part-performance values on UI bars. Each property setter tweens its backing field
 * from the current value to the new one over 0.1, and Update copies the fields to the bars every
 * frame with a small downward jitter. Stop halts that copying, cancels pending tweens on this
 * object and tweens every bar down to zero. Setup lets Update resume but leaves the values as they
 * were.
 */
using UnityEngine;

public class CarStatusBox : MonoBehaviour {

	[SerializeField]
	private UIValueBar motorBar;
	[SerializeField]
	private UIValueBar gearBar;
	[SerializeField]
	private UIValueBar tireBar;
	[SerializeField]
	private UIValueBar fRolloerBar;
	[SerializeField]
	private UIValueBar bRollorBar;


	/// <summary>
	/// Set by Stop and cleared by Setup; while it is true, Update leaves the bars to Stop's drain
	/// tweens.
	/// </summary>
	private bool isStopped;

	#region public method
	private float motorPerf = 1;
	/// <summary>
	/// The getter returns the current value, which may be mid-tween, not the last value assigned.
	/// </summary>
	public float MotorPerf {
		get {
			return motorPerf;
		}
		set {
			TweenBridge.value(this.gameObject, (float f) => {
				motorPerf = f;
			}, motorPerf, value, 0.1f);
		}
	}

	private float gearPerf = 1;
	public float GearPerf {
		get {
			return gearPerf;
		}
		set {
			TweenBridge.value(this.gameObject, (float f) => {
				gearPerf = f;
			}, gearPerf, value, 0.1f);
		}
	}

	private float tirePerf = 1;
	public float TirePerf {
		get {
			return tirePerf;
		}
		set {
			TweenBridge.value(this.gameObject, (float f) => {
				tirePerf = f;
			}, tirePerf, value, 0.1f);
		}
	}

	private float fRollerPerf = 1;
	public float FRollerPerf {
		get {
			return fRollerPerf;
		}
		set {
			TweenBridge.value(this.gameObject, (float f) => {
				fRollerPerf = f;
			}, fRollerPerf, value, 0.1f);
		}
	}

	private float bRollerPerf = 1;
	public float BRollerPerf {
		get {
			return bRollerPerf;
		}
		set {
			TweenBridge.value(this.gameObject, (float f) => {
				bRollerPerf = f;
			}, bRollerPerf, value, 0.1f);
		}
	}
	#endregion

	#region npublic method
	public void Setup() {
		isStopped = false;
	}

	public void Stop() {
		isStopped = true;
		TweenBridge.cancel (this.gameObject);
		TweenBridge.value(this.gameObject, motorBar.SetValue, motorPerf, 0, 0.2f);
		TweenBridge.value(this.gameObject, gearBar.SetValue, gearPerf, 0, 0.2f);
		TweenBridge.value(this.gameObject, tireBar.SetValue, tirePerf, 0, 0.2f);
		TweenBridge.value(this.gameObject, fRolloerBar.SetValue, fRollerPerf, 0, 0.2f);
		TweenBridge.value(this.gameObject, bRollorBar.SetValue, bRollerPerf, 0, 0.2f);
	}

	public void Update() {
		if (isStopped) {
			return;
		}
		// Random.Range(-1f, 0f) times 0.01 lowers each bar by up to 0.01, so a motorPerf of 0.8
		// shows between 0.79 and 0.8.
		motorBar.SetValue(motorPerf + (0.01f * UnityEngine.Random.Range(-1f, 0f)));
		gearBar.SetValue(gearPerf + (0.01f * UnityEngine.Random.Range(-1f, 0f)));
		tireBar.SetValue(tirePerf + (0.01f * UnityEngine.Random.Range(-1f, 0f)));
		fRolloerBar.SetValue(fRollerPerf + (0.01f * UnityEngine.Random.Range(-1f, 0f)));
		bRollorBar.SetValue(bRollerPerf + (0.01f * UnityEngine.Random.Range(-1f, 0f)));
	}
		#endregion
    
}
