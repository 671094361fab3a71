/*
 * Drags a set of UI objects together inside a fixed border and lets them slide on after a flick.
 * Drag deltas from the DragDropEventListener are scaled per axis and then converted from pixels to
 * world units. Move then damps vertical travel past the border edges and clears horizontal travel
 * based on the movers' side edges, before shifting every mover by the same amount. When a drag
 * ends, Sliding keeps moving along the last delta at a speed that drops by Deceleration each
 * frame. Set must run before any move, because it caches the pixel ratio, the border corners and
 * the movers' RectTransforms once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Ralmero.UI
{

	public class RalmeroDragPlane : MonoBehaviour 
	{
		public float Deceleration
		{
			get{ return deceleration; }
		}
	
		public bool IsBordered
		{
			get{ return isBordered; }
		}

		public float Elasticity
		{
			get{ return elasticity; }
		}

		public GameObject BorderGO
		{
			get{ return borderGO; }
		}

		public float PixelRatio
		{
			get{ return pixelRatio; }
		}

		public bool IsSet
		{
			get{ return isSet; }
		}

		public List<GameObject> Movers
		{
			get{ return movers; }
		}

		public List<RectTransform> MoversRectTrasforms
		{
			get{ return moversRectTrasforms; }
		}

		public DragDropEventListener DragListener
		{
			get{ return dragListener; }
		}

		public Canvas Can
		{
			get { return can; }
			set { can = value; }
		}

		public Camera Cam
		{
			get{ return cam; }
			set{ cam = value; }
		}

		[HideInInspector]
		[SerializeField]
		public GameObject borderGO;

		protected Ralmero.Math.DragAnalyser dragAnalyser;
		protected bool isSet;
		[SerializeField]
		protected List<GameObject> movers;
		protected List<RectTransform> moversRectTrasforms;
		[SerializeField]
		protected DragDropEventListener dragListener;
		[SerializeField]
		protected Vector2 dragDeltaEffectiveness = new Vector2 (1, 1);


		[SerializeField]
		protected float deceleration = 1.0f;
		[HideInInspector]
		[SerializeField]
		public bool isBordered = true;
		[HideInInspector]
		[SerializeField]
		public float elasticity = 0.1f;

		[SerializeField]
		protected Canvas can;
		[SerializeField]
		protected Camera cam;

		/// <summary>
		/// Holds borderGO's world corners in GetWorldCorners order (bottom-left, top-left,
		/// top-right, bottom-right). Set fills them once, and they are not refreshed if the border
		/// moves later.
		/// </summary>
		protected Vector3[] borderVectorAry = new Vector3[4];
		/// <summary>
		/// World units per screen pixel; it stays 1 until Set runs.
		/// </summary>
		protected float pixelRatio = 1.0f;

		/// <summary>
		/// True when the mover's top edge is at or below the border's top edge, which means a gap
		/// shows at the top.
		/// </summary>
		protected bool IsUnderTopBoundary(RectTransform _comparer)
		{
			Vector3[] thisVectorAry = new Vector3[4];
			_comparer.GetWorldCorners (thisVectorAry);

			if( thisVectorAry[1].y <= borderVectorAry[1].y )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the mover's bottom edge is at or above the border's bottom edge, which means a
		/// gap shows at the bottom.
		/// </summary>
		protected bool IsOverBottomBoundary(RectTransform _comparer)
		{
			Vector3[] thisVectorAry = new Vector3[4];
			_comparer.GetWorldCorners (thisVectorAry);

			if( thisVectorAry[0].y >= borderVectorAry[0].y )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Measures how far past a border edge the mover is, in units of Elasticity times the
		/// mover's own height. The bottom edge is checked first. For example, height 1000,
		/// Elasticity 0.1 and a bottom edge 50 above the border's bottom give 50 / 100 = 0.5.
		/// Returns 0 when neither edge has crossed.
		/// </summary>
		protected float RetrieveOverBorderRatio(RectTransform _comparer)
		{
			Vector3[] thisVectorAry = new Vector3[4];
			_comparer.GetWorldCorners (thisVectorAry);
			
			float movableRange = thisVectorAry[1].y - thisVectorAry[0].y;
			float movableRangeForOverBorderEffect = movableRange * Elasticity;

			if( this.IsOverBottomBoundary(_comparer) )
			{
				return (thisVectorAry[0].y - borderVectorAry[0].y) / movableRangeForOverBorderEffect;
			}
			else if( this.IsUnderTopBoundary(_comparer) )
			{
				return (borderVectorAry[1].y - thisVectorAry[1].y) / movableRangeForOverBorderEffect;
			}
			
			return 0.0f;
		}
		
		/// <summary>
		/// Each mover damps _delta in turn, and the final delta is applied to all movers, so they
		/// stay in step with each other.
		/// </summary>
		protected void Move(Vector3 _delta)
		{
			if (IsBordered) 
			{
				int moversNum = movers.Count;
				
				for( int i = 0; i < moversNum; i++)
				{
					Vector3[] thisVectorAry = new Vector3[4];
					MoversRectTrasforms [i].GetWorldCorners (thisVectorAry);

					float movableRange = thisVectorAry[1].y - thisVectorAry[0].y;
					float movableRangeForOverBorderEffect = movableRange * Elasticity;

					// Moving up while the bottom edge has lifted past the border scales the step
					// by 1 - ratio, so a ratio of 0.5 halves it and a ratio of 1 stops it.
					if(_delta.y > 0.0f && this.IsOverBottomBoundary(MoversRectTrasforms[i]))
					{
						float ratio = (thisVectorAry[0].y - borderVectorAry[0].y) / movableRangeForOverBorderEffect;
						_delta.y *= 1.0f - ratio;
					}
					else if(_delta.y < 0.0f && this.IsUnderTopBoundary(MoversRectTrasforms[i]))
					{
						float ratio = (borderVectorAry[1].y - thisVectorAry[1].y) / movableRangeForOverBorderEffect;
						_delta.y *= 1.0f - ratio;
					}
					// Horizontal travel is dropped entirely, not damped, when the matching side
					// edge is inside the border.
					if(_delta.x > 0.0f && thisVectorAry[2].x < borderVectorAry[2].x )
					{
						_delta.x = 0.0f;
					}
					else if(_delta.x < 0.0f && thisVectorAry[0].x > borderVectorAry[0].x )
					{
						_delta.x = 0.0f;
					}
				}
			}

			for(int i = 0; i < movers.Count; i++)
			{
				movers [i].transform.position += _delta;
			}
		}

		/// <summary>
		/// Speed falls per frame, not per second. A start of 5 with Deceleration 1 moves 4, 3, 2
		/// and 1, then stops.
		/// </summary>
		protected IEnumerator Sliding(Vector3 _endDragSpeed)
		{
			float speed = _endDragSpeed.magnitude;
			Vector3 direction = _endDragSpeed.normalized;

			while (true)
			{
				speed -= Deceleration;
				if(speed <= 0.0f)
				{
					break;
				}

				for(int i = 0;i < Movers.Count; i++)
				{
					// The slide ends as soon as any mover is 90% of its elastic range past a
					// border.
					if(RetrieveOverBorderRatio(MoversRectTrasforms[i]) >= 0.9f)
					{
						yield break;
					}
				}
				
				Move(direction * speed);

				yield return null;
			}
		}

		/// <summary>
		/// The listener delta is in pixels; multiplying by PixelRatio turns it into world units for
		/// transform.position.
		/// </summary>
		protected void HandleOnDrag(Vector2 _delta)
		{
			_delta = new Vector2( _delta.x * dragDeltaEffectiveness.x, _delta.y * dragDeltaEffectiveness.y);

			if(dragAnalyser == null)
			{
				dragAnalyser = new Ralmero.Math.DragAnalyser(_delta, 10);
			}

			Move(new Vector3(_delta.x * PixelRatio, _delta.y * PixelRatio, 0));
		}

		private void HandleOnEndDrag(Vector2 _delta)
		{
			_delta = new Vector2( _delta.x * dragDeltaEffectiveness.x, _delta.y * dragDeltaEffectiveness.y);

			Move (new Vector3 (_delta.x * PixelRatio, _delta.y * PixelRatio, 0));
			// The same world delta sets the slide's starting speed and direction.
			StartCoroutine(Sliding(new Vector3 (_delta.x * PixelRatio, _delta.y * PixelRatio, 0)));
		}

		/// <summary>
		/// Runs only once, and later calls return at once. It uses the orthographicSize of
		/// Can.worldCamera and needs borderGO to carry a RectTransform.
		/// </summary>
		protected void Set()
		{
			if( isSet){ return; }

			isSet = true;

			// The view's full height in world units is divided by its height in pixels, so an
			// orthographicSize of 5 and a height of 1000 px give 0.01.
			pixelRatio = ( Can.worldCamera.orthographicSize * 2.0f) / Can.worldCamera.pixelHeight;

			borderGO.GetComponent <RectTransform>().GetWorldCorners (borderVectorAry);

			moversRectTrasforms = new List<RectTransform> ();
			foreach( GameObject mGO in movers )
			{
				// movers and moversRectTrasforms share indices, and Move and Sliding rely on this.
				moversRectTrasforms.Add( mGO.GetComponent(typeof(RectTransform)) as RectTransform );
			}
		}

		void OnEnable()
		{
			DragListener.onDrag += HandleOnDrag;
			DragListener.onEndDrag += HandleOnEndDrag;
		}

		void Start () 
		{
			// The serialized canvas is replaced by MainUIController's front canvas before Set
			// reads it.
			can = MainUIController.Instance.FrontUICanvas; 
			Set ();
		}
	}
	
}
