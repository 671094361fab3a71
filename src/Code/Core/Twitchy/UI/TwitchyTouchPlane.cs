/*
 * Listens for drag and pointer events on each touch area and re-raises them. Drag deltas,
 * optionally converted from pixels to orthographic world units, go to onDrag and onEndDrag, while
 * a press released quickly near where it started goes to onTapped. The camera must be given
 * through SetStartingStates before Set for the conversion factor to be computed.
 */
namespace Twitchy.UI
{
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.EventSystems;

    using System;

	public class TwitchyTouchPlane : TwitchyObject
	{
		[SerializeField]
		protected bool isNormalizeDragVector = true;

		[SerializeField]
		protected List<GameObject> touchAreas;

		[SerializeField]
		protected float tapLimitTime = 1f;
		[SerializeField]
		protected float tapLimitMovement = 1f;
		/// <summary>
		/// World units per screen pixel for the orthographic camera; for example, size 5 over 1000
		/// pixels high gives 0.01, so a 100 pixel drag becomes 1 unit.
		/// </summary>
		private float pixelRatio;

        protected Camera orthoCam;

		protected DragDropEventListener dragDropEventListener;
		protected PointerEventListener pointerEventListener;

		protected float lastPointerDownTime;
		protected Vector2 lastPointerDownPos;

		public Action<PointerEventData, Vector2> onDrag;
		public Action<PointerEventData, Vector2> onEndDrag;
		public Action<PointerEventData> onTapped;

		protected void handleOnDrag(PointerEventData _event){
			Vector2 reAlignDrag = _event.delta;

			if(isNormalizeDragVector){
				reAlignDrag *= pixelRatio;	
			}

			callOnDrag(_event, reAlignDrag);
		}


		protected void handleOnEndDrag(PointerEventData _event){
			Vector2 reAlignDrag = _event.delta;

			if(isNormalizeDragVector){
				reAlignDrag *= pixelRatio;	
			}

			callOnEndDrag(_event, reAlignDrag);
		}


		protected void handleOnDown(PointerEventData _eventData){
			lastPointerDownTime = Time.time;
			lastPointerDownPos = _eventData.position;
		}


		protected void handleOnUp(PointerEventData _eventData){
			// Movement is measured in inches (pixels over Screen.dpi): at 160 dpi an 80 pixel move
			// is 0.5, which counts as a tap when tapLimitMovement is 1 and the release comes
			// within tapLimitTime seconds.
			float dist = (_eventData.position - lastPointerDownPos).magnitude / Screen.dpi;
			if( Time.time - lastPointerDownTime <= tapLimitTime
				&& dist <= tapLimitMovement)
			{
				callOnTapped(_eventData);
			}
		}

		protected void Awake(){
			if(isAutoSet) {ReportSet();}
		}

		protected override void Set(){
			// Subscribes to every area; the two listener fields end up holding only the last
			// area's listeners.
			for (int i = 0; i < touchAreas.Count; i++) {
				dragDropEventListener = DragDropEventListener.Get (touchAreas[i]);
				pointerEventListener  = PointerEventListener.Get (touchAreas[i]);

				dragDropEventListener.onDragEvent += handleOnDrag;
				dragDropEventListener.onEndDragEvent += handleOnEndDrag;

				pointerEventListener.onDownEvent += handleOnDown;
				pointerEventListener.onUpEvent += handleOnUp;
			}

            if (orthoCam != null) {
                pixelRatio = orthoCam.orthographicSize * 2f / orthoCam.pixelHeight;
            }

			base.Set ();
		}

        public void SetStartingStates(Camera _orthoCam)
        {
            orthoCam = _orthoCam;
            ReportSet();
        }

		protected void callOnDrag(PointerEventData _eventData, Vector2 _vector){
			if(onDrag != null){
				onDrag(_eventData, _vector);
			}
		}

		protected void callOnEndDrag(PointerEventData _eventData, Vector2 _vector){
			if(onEndDrag != null){
				onEndDrag(_eventData, _vector);
			}
		}

		protected void callOnTapped(PointerEventData _eventData){
			if(onTapped != null){
				onTapped(_eventData);
			}
		}
	}
}
