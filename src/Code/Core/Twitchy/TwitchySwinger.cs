/*
 * Records each item's starting position, rotation and scale when Set runs, then moves every item
 * by a scaled offset from those starts through DelegatePosValue. The local/world flags choose the
 * space both for capture and for later writes, and Reset puts positions back to their starts.
 */
namespace Twitchy
{
	using System.Collections.Generic;

	using UnityEngine;

	public class TwitchySwinger : TwitchyObject
	{
		[SerializeField]
		protected bool isPosLocal = true;
		[SerializeField]
		protected bool isRotLocal = true;

		[SerializeField]
		protected Vector3 posSwingDelta = Vector3.one;
		[SerializeField]
		protected Vector3 rotSwingDelta = Vector3.zero;
		[SerializeField]
		protected Vector3 scaleSwingDelta = Vector3.zero;

		[SerializeField]
		protected List<GameObject> items = new List<GameObject>();
		public List<GameObject> Items{ get { return items; } }

		/// <summary>
		/// Parallel to Items by index and filled by Set, which must run before Reset or
		/// DelegatePosValue.
		/// </summary>
		protected List<Vector3> startPoss;
		protected List<Vector3> startRots;
		protected List<Vector3> startScales;

		protected override void Set(){
			startPoss = new List<Vector3> ();
			startRots = new List<Vector3> ();
			startScales = new List<Vector3> ();
			for (int i = 0; i < Items.Count; i++) {
				if (isPosLocal) {
					startPoss.Add (Items [i].transform.localPosition);
				} else {
					startPoss.Add (Items [i].transform.position);
				}

				if (isRotLocal) {
					startRots.Add (Items [i].transform.localRotation.eulerAngles);
				} else {
					startRots.Add (Items [i].transform.rotation.eulerAngles);
				}

				startScales.Add(Items [i].transform.localScale);
			}
		}

		void Start(){
			if(isAutoSet) {ReportSet();}
		}

		/// <summary>
		/// Stored start values stay in the space chosen when Set ran, so changing the flags
		/// afterwards applies those values in the new space.
		/// </summary>
		public void SetFlags(bool _isPosLocal, bool _isRotLocal){
			this.isPosLocal = _isPosLocal;
			this.isRotLocal = _isRotLocal;
		}

		public void Reset(){
			for (int i = 0; i < Items.Count; i++) {
				if (isPosLocal) {
					Items [i].transform.localPosition = startPoss [i];
				} else {
					Items [i].transform.position = startPoss[i];
				}
			}
		}

		/// <summary>
		/// Example: posSwingDelta (1,1,1) and val 0.5 put each item at its start plus
		/// (0.5,0.5,0.5), with rotation restored to its start; a non-zero rotSwingDelta then
		/// replaces that rotation with start plus rotSwingDelta times val.
		/// </summary>
		public void DelegatePosValue(float val){
			if (posSwingDelta != Vector3.zero) {
				Vector3 t = Vector3.zero;
				t = posSwingDelta * val;

				for (int i = 0; i < Items.Count; i++) {
					if (isPosLocal) {
						Items [i].transform.localPosition = startPoss [i] + t;
					} else {
						Items [i].transform.position = startPoss [i] + t;
					}

					if (isRotLocal) {
						Items [i].transform.localEulerAngles = startRots [i];
					} else {
						Items [i].transform.eulerAngles = startRots [i];
					}
				}
			}
			if (rotSwingDelta != Vector3.zero) {
				Vector3 t = Vector3.zero;
				t = rotSwingDelta * val;

				for (int i = 0; i < Items.Count; i++) {
					if (isRotLocal) {
						Items [i].transform.localEulerAngles = startRots [i] + t;
					} else {
						Items [i].transform.eulerAngles = startRots [i] + t;
					}
				}
			}
		}
	}
}
