/// <summary>
/// ListScroller ButtonContainer 20140724
/// 
/// This is the ListScroller button container.
/// It creats buttons.
/// It handles player scroll input.
/// 
/// Design:
/// This script is primely mean for infinite loop list.
/// This class is devided into two types.
/// The real type which handled proces about infinite loop.
/// The clone type which handled process about list.
/// This means that, there are some clone buttons just for emulating list.
/// </summary>
namespace ListScrollerCollections {
	
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Ralmero.Math;
	
	/// <summary>
	/// Drives a scrolling list of instantiated buttons. Every button's position lives first in
	/// buttonsLogicalPos, a list kept index-for-index with buttons; each move edits those logical
	/// positions and ReportButtonsRealPos then writes them to the transforms. Set must run before
	/// AcceptCreateButtons, because MemorizeTemplate supplies the focus spot, the spacing and the
	/// order that creation uses. Drag input goes through PlayerDragging and PlayerEndDragging, then
	/// the momentum coroutine FinishDragging, and ends in the FocusButton coroutine, which snaps
	/// the closest button onto the focus spot. In infinite loop lists, ReportOutOfBoundaryButton
	/// wraps positions between the two boundaries.
	/// </summary>
	public class ListScroller_ButtonContainer : MonoBehaviour {
		
		/// <summary>
		/// FocusButton uses this as seconds per spacing travelled. A 250 unit offset with a spacing
		/// of 100 and a value of 1.0 takes 2.5 seconds.
		/// </summary>
		[SerializeField]
		protected float				perButtonMovingTime = 1.0f;					//Crucial property for adjusting list scrolling speed.
																				//This is defining how long can scrolled time takes when scrolled one unit.
		
		[SerializeField]
		protected float				focusAfterDraggingWaitTime = 1.0f;			//How long will it wait before buttons focusing after finished dragging.
		
		/// <summary>
		/// Exposed through FrictionAfterDragging, multiplied by RealTimeUnitNormalizeRatio.
		/// FinishDragging divides the release speed by it to get the slide duration. With no camera
		/// the ratio is 1000, so a speed of 500 with friction 1 slides for 0.5 seconds.
		/// </summary>
		[SerializeField]
		protected float				frictionAfterDragging = 1.0f;				//How fast will list slide down after player finished dragging.
		
		/// <summary>
		/// MemorizeTemplate overwrites this from the order of the first two template rects, so the
		/// Inspector value only lasts until Set runs. It flips the sign of the spacing in
		/// CreateButtons and the step direction in FocusNextButton.
		/// </summary>
		[SerializeField]
		protected bool				isNegativeOrder;
		
		/// <summary>
		/// World position of the first template rect. Buttons are laid out from it, and every focus
		/// moves the chosen button onto it.
		/// </summary>
		protected Vector3			buttonToSelect_templatePos;
		/// <summary>
		/// Wrap limits along the scroll axis, computed by SetBoundary after creation.
		/// ReportOutOfBoundaryButton moves a logical position that reaches one limit to the other.
		/// </summary>
		protected float				buttonContainer_topBoundaryPos_x_or_y;		//X in horizontal scroll, Y in vertical scroll.
		protected float				buttonContainer_bottomBoundaryPos_x_or_y;

		/// <summary>
		/// Filled from VisiblilityChangeArea in MemorizeTemplate. ReportClonesNeeded uses these
		/// limits to count how many button slots fit.
		/// </summary>
		protected Vector2			visibilityArea_topBoundaryPos;				//The position where top limit of visibility area at.
		protected Vector2			visibilityArea_bottomBoundaryPos;			//The position where bottom limit of visibility area at.
		
		/// <summary>
		/// Filled from the HighlightArea corners. ReportButtonsRealPos checks a button's transform
		/// against this rectangle to choose between the variable multiplier and the minimum ratio.
		/// </summary>
		protected Vector2			emulating3DArea_topBoundaryPos;				//The position where top limit of visibility area at.
		/// <summary>
		/// In 3D emulation the offset from the highlight area is scaled by (max - min) * ratio +
		/// min. With 1.5 and 0.5 and a ratio of 0.5 the multiplier is 1.0, so the offset is
		/// unchanged.
		/// </summary>
		[SerializeField]
		protected float				emulating3DMaxPixelRatio = 1.5f;
		[SerializeField]
		protected float				emulating3DMinPixelRatio = 0.5f;
		protected Vector2			emulating3DArea_bottomBoundaryPos;
		public bool IsEmulating3D { get { return Controller.IsEmulating3D; } }
		/// <summary>
		/// Absolute gap between the first two template rects along the scroll axis. It is the
		/// layout step in CreateButtons and the distance unit for focus timing and boundaries.
		/// </summary>
		protected float				distanceBetweenNeighbouringButtons;
		/// <summary>
		/// PlayerDragging clamps each frame's axis delta to ±(this * RealTimeUnitNormalizeRatio)
		/// before PixelNormalizeRatio converts it to world units.
		/// </summary>
		[SerializeField]
		protected float				draggingSpeedLimit;							//The real speed limitation for dragging. (pixel / real time scale)
		/// <summary>
		/// FinishDragging caps the release speed at this value (times RealTimeUnitNormalizeRatio)
		/// after applying SpeedModification.
		/// </summary>
		[SerializeField]
		protected float				slidingSpeedLimit;
		/// <summary>
		/// The list does not move while the DragAnalyser frame count is at most
		/// shortDragMaxFrameNum and the drag time is at most this value. It starts moving once
		/// either limit is passed.
		/// </summary>
		[SerializeField]
		protected float				shortDragTime;
		/// <summary>
		/// When a short drag ends, a total drag magnitude at or above this starts a slide. A
		/// smaller one steps focus to the neighbouring button.
		/// </summary>
		[SerializeField]
		protected float				slideMinDistance;
		/// <summary>
		/// During the short-drag window, a running slide is stopped if the average frame delta
		/// along the axis is at or below this.
		/// </summary>
		[SerializeField]
		protected float				dragMinSpeed;
		[SerializeField]
		protected int				shortDragMaxFrameNum;
		/// <summary>
		/// Multiplies the release speed at the start of FinishDragging, before the sliding limit is
		/// applied.
		/// </summary>
		[SerializeField]
		protected float				speedModification;
		/// <summary>
		/// Multiplies drag deltas and release speeds so they become world units.
		/// SetPixelNormalizeRatio sets it.
		/// </summary>
		protected float				pixelNormalizeRatio = 1.0f;					//For normalizing 1 pixel scale. (Scene camera space, not UI.)
		/// <summary>
		/// Set to the camera's orthographicSize, or to 1000 when there is no camera. It scales
		/// friction and both speed limits.
		/// </summary>
		protected float				realTimeUnitNormalizeRatio = 1.0f;			//For normalizing real time scale. 
		
		/// <summary>
		/// In lists that do not loop, MoveButtons stops the top button at the focus spot.
		/// SetBoundary measures from both buttons. CreateButtons assigns the final values of both
		/// indices.
		/// </summary>
		protected int				topButtonIndex;
		protected int				bottomButtonIndex;
		/// <summary>
		/// Only ReportClonesNeeded sets this, when the data has fewer entries than the visible
		/// slots.
		/// </summary>
		protected bool				isHasCloneButtons = false;

		/// <summary>
		/// Checked by the click and drag handlers only. Focus requests made from code ignore it.
		/// </summary>
		[SerializeField]
		protected bool				isInteractable = true;
		
		protected ListScroller_Button	currentHighlightedButton;				//Off when just starts or player does something(and handled by ButtonContainer).
		/// <summary>
		/// Cleared by PlayerDragging. handleButtonClicked compares it with the clicked button to
		/// choose between selecting and focusing.
		/// </summary>
		protected ListScroller_Button	currentFocusButton;						//Determinded by ButtonContainer. // Becomes 'null' when player does something afterwards. 
																				//Idle after it focused a button, and player didn't do anything.
		protected ListScroller_Button	requestedFocusButton;					//Determined and requested by player or ButtonContainer.
		/// <summary>
		/// RetrieveButtonClosest raises onButtonClosestChanged when this reference changes.
		/// </summary>
		protected ListScroller_Button	currentClosestButton;					//Determined by ButtonContainer.
		/// <summary>
		/// Index in the full buttons list, so it can point at a clone. Use RetrieveRealButtonIndex
		/// to get the source index.
		/// </summary>
		protected int					currentClosestButtonIndex;
		/// <summary>
		/// Set on each accepted drag frame. A running FocusButton exits at its next step when this
		/// is set, unless a forced focus is in progress.
		/// </summary>
		protected bool					isPlayerScrolling;
		/// <summary>
		/// While true, FocusButton is not interrupted. FocusNextButton and AcceptFocusButton also
		/// ignore new requests while the requested button differs from the focused one, and
		/// PlayerEndDragging returns early after the tight-drag check.
		/// </summary>
		protected bool					isForceFocusButton;						//Whether ButtonContainer forcing focusing current closest button now.
																				//This is being set when focusing a button is started and it will recover its false status when focusing is done.
		protected bool					isSliding;								//If it is true, buttons will be sliding down continuously.
		/// <summary>
		/// Becomes true once a drag passes the short-drag window. PlayerEndDragging then takes the
		/// sampled-speed release path and resets this flag.
		/// </summary>
		protected bool					isTightDragging;						//Whether player is dragging or not.
		
		protected bool					isButtonsCreated = false;
		/// <summary>
		/// One entry per button, matched by index: the position before any 3D scaling. Transforms
		/// are derived from it and never read back into it.
		/// </summary>
		protected List<Vector3>			buttonsLogicalPos;						//Logical pos of each buttons.
		protected Vector2				lastClickPos;		
		
		/// <summary>
		/// Counts pending FinishDragging runs. finishDraggingStarts resets it to 0 and then adds
		/// one, so a new slide starts from 1. The final focus snap happens only when it drops to 0
		/// or below.
		/// </summary>
		protected int					FinishDragging_calledNum = 0;	
		
		/// <summary>
		/// Assigned in Set. Every Controller access depends on it.
		/// </summary>
		protected ListScroller				listScroller;
		/// <summary>
		/// Real buttons come first, followed by any clones that ReportClonesNeeded appended.
		/// DestroyButtons sets it to null.
		/// </summary>
		protected List<ListScroller_Button>	buttons;
		/// <summary>
		/// The deactivated prototype that CreateButtons instantiates for every button.
		/// </summary>
		protected ListScroller_Button		templateButton;

		/// <summary>
		/// When two or fewer are assigned, MemorizeTemplate replaces the list with the rects of all
		/// child ListScroller_Button objects. At least two entries are needed after that, because
		/// index 1 is read.
		/// </summary>
		[SerializeField]
		protected List<RectTransform>
							templateButtonRects;
		/// <summary>
		/// Created on the first accepted drag frame, fed every frame after that, and set to null
		/// when the drag is released.
		/// </summary>
		protected DragAnalyser
							dragAnalyser;
		protected bool		isDragEnded;
		
		/// <summary>
		/// The int events receive real button indexes (clones map to their source).
		/// onButtonClosestChanged, declared further down, works the same way.
		/// </summary>
		public Delegate.IntDelegate
							onButtonSelected;
		public Delegate.IntDelegate
							onButtonClicked;
		public Delegate.IntDelegate
							onButtonFocused;
		public Delegate.IntDelegate
							onButtonHighlighted;
		/// <summary>
		/// Called with false before and true after each batch of Report calls, so listeners can
		/// bracket a full position update.
		/// </summary>
		public Delegate.BooleanDelegate
							onButtonsRequestUpdate;
		public Delegate.IntDelegate
							onButtonClosestChanged;
		/// <summary>
		/// Raised when a focus starts and on every accepted drag frame.
		/// </summary>
		public Delegate.VoidDelegate
							onStartScrolling;
		/// <summary>
		/// Receives the world delta of each logical move: the clamped drag vector, each per-frame
		/// focus increment, and the final correction when a focus ends.
		/// </summary>
		public Action<Vector3> 
							onButtonsMove;

		#region Property
		public Vector3 ButtonToSelect_templatePos { get { return buttonToSelect_templatePos; } }
		public float ButtonContainer_topBoundaryPos_x_or_y { get { return buttonContainer_topBoundaryPos_x_or_y; } }
		public float ButtonContainer_bottomBoundaryPos_x_or_y { get { return buttonContainer_bottomBoundaryPos_x_or_y; } }
		public Vector2 VisibilityArea_topBoundaryPos { get { return visibilityArea_topBoundaryPos; } }
		public Vector2 VisibilityArea_bottomBoundaryPos { get { return visibilityArea_bottomBoundaryPos; } }
		public Vector2 Emulating3DArea_topBoundaryPos { get { return emulating3DArea_topBoundaryPos; } }
		public Vector2 Emulating3DArea_bottomBoundaryPos { get { return emulating3DArea_bottomBoundaryPos; } }
		public float DistanceBetweenNeighbouringButtons { get { return distanceBetweenNeighbouringButtons; } }
		public float PerButtonMovingTime { get { return perButtonMovingTime; } }
		public float FocusAfterDraggingWaitTime { get { return focusAfterDraggingWaitTime; } }
		/// <summary>
		/// This property and the two speed limits below are all multiplied by
		/// RealTimeUnitNormalizeRatio, so they follow the camera's orthographic size.
		/// </summary>
		public float FrictionAfterDragging { get { return frictionAfterDragging  * RealTimeUnitNormalizeRatio; } }
		public float DraggingSpeedLimit { get { return draggingSpeedLimit * RealTimeUnitNormalizeRatio; } }
		public float SlidingSpeedLimit { get { return slidingSpeedLimit * RealTimeUnitNormalizeRatio; } }
		public float ShortDragTime { get { return shortDragTime; } }
		public float SlideMinDistance { get { return slideMinDistance; } }
		public float DragMinSpeed { get { return dragMinSpeed; } }
		public int ShortDragMaxFrameNum { get { return shortDragMaxFrameNum; } }
		public float SpeedModification { get { return speedModification; } }
		public float Emulating3DMaxPixelRatio { get { return emulating3DMaxPixelRatio; } }
		public float Emulating3DMinPixelRatio { get { return emulating3DMinPixelRatio; } }
		public float PixelNormalizeRatio { get { return pixelNormalizeRatio; } }
		public float RealTimeUnitNormalizeRatio { get { return realTimeUnitNormalizeRatio; } }
		public int TopButtonIndex { get { return topButtonIndex; } }
		public int BottomButtonIndex { get { return bottomButtonIndex; } }
		public bool IsHasCloneButtons { get { return isHasCloneButtons; } }
		public bool IsInteractable { 
			get { return isInteractable;}
			set { isInteractable = value; } 
		}
		public ListScroller_Button CurrentFocusButton { get { return currentFocusButton; } }
		/// <summary>
		/// IndexOf returns -1 when no button is focused.
		/// </summary>
		public int CurrentFocusButtonIndex { get { return buttons.IndexOf(currentFocusButton); } }
		/// <summary>
		/// FocusButton and FocusImmediately read this to compute the final onButtonsMove delta.
		/// </summary>
		public int RequestedFocusButtonIndex { get { return buttons.IndexOf(requestedFocusButton); } }
		public int CurrentClosestButtonIndex { get { return currentClosestButtonIndex; } }
		public bool IsButtonsCreated { get { return isButtonsCreated; } }
		public List<Vector3> ButtonsLogicalPos { get { return buttonsLogicalPos; } }
		public ListScroller Controller { get { return listScroller; } }
		public List<ListScroller_Button> Buttons { get { return buttons; } }
		/// <summary>
		/// MemorizeTemplate already caches this field. The lazy fallback only covers reads made
		/// before Set. MoveButtons uses the template's world position, which stays on the focus
		/// spot, as its clamp line.
		/// </summary>
		public ListScroller_Button TemplateButton {
			get {
				if(templateButton == null) {
					templateButton = this.templateButtonRects[0].gameObject.GetComponent<ListScroller_Button>();
				}
				return templateButton;
			}
		}
		public List<RectTransform> TemplateButtonRects { get { return templateButtonRects; } }
		#endregion

		#region Utility
		/// <summary>
		/// Gets the button's pivot distance ratio from HighlightArea. In vertical mode a negative
		/// ratio returns AtBackScale; otherwise the scale is interpolated. Mathf.Lerp clamps t to
		/// 0..1, so ratios above 1 give AtFrontScale. With back 0.8, front 1.2 and a ratio of 0.5
		/// the scale is 1.0. In horizontal mode a ratio of zero or below returns OriginalScale.
		/// </summary>
		protected float RetrieveButtonScaleRelativeToPos (ListScroller_Button _button) {
			Vector2 distance = Controller.HighlightArea.RetrievePivotWorldDistanceRatio (_button.transform.position);
			if (Controller.IsVerticalScroll) {
				if (distance.y < 0)
					return _button.AtBackScale;
				return Mathf.Lerp(_button.AtBackScale, _button.AtFrontScale, distance.y);
			}
			else {
				if (distance.x <= 0)
					return _button.OriginalScale;
				return Mathf.Lerp(_button.AtBackScale, _button.AtFrontScale, distance.x);
			}
		}
		/// <summary>
		/// Scans the transform positions, not the logical ones, for the button nearest the focus
		/// spot along the axis. The strict comparison means ties keep the lower index. The list
		/// must not be empty. It also updates currentClosestButtonIndex. The first call only
		/// records the closest button, and later calls raise onButtonClosestChanged when the result
		/// changes.
		/// </summary>
		protected ListScroller_Button RetrieveButtonClosest() {
			ListScroller_Button closest;
			int index = 0;
			if(Controller.IsVerticalScroll) {
				float smallestDistance = Mathf.Abs(buttons[0].transform.position.y - ButtonToSelect_templatePos.y);
				closest = buttons[0];
				for(int i = 0; i < buttons.Count; i ++) {
					if(Mathf.Abs(buttons[i].transform.position.y - ButtonToSelect_templatePos.y) < smallestDistance) {
						smallestDistance = Mathf.Abs(buttons[i].transform.position.y - ButtonToSelect_templatePos.y);
						closest = buttons[i];
						index = i;
					}
				}
			}
			else {
				float smallestDistance = Mathf.Abs(buttons[0].transform.position.x - ButtonToSelect_templatePos.x);
				closest = buttons[0];
				for(int i = 0; i < buttons.Count; i ++) {
					if(Mathf.Abs(buttons[i].transform.position.x - ButtonToSelect_templatePos.x) < smallestDistance) {
						smallestDistance = Mathf.Abs(buttons[i].transform.position.x - ButtonToSelect_templatePos.x);
						closest = buttons[i];
						index = i;
					}
				}
			}
			
			currentClosestButtonIndex = index;
			if(currentClosestButton == null) {
				currentClosestButton = closest;
			}
			if(closest != currentClosestButton) {
				currentClosestButton = closest;
				// Reports the source index, so moving from a real button to one of its own clones
				// still fires.
				Delegate.SafeCall(the: onButtonClosestChanged, with: this.RetrieveRealButtonIndex(currentClosestButton) );
			}
			return closest;
		}
		/// <summary>
		/// Picks between a real button and its clones, using ClonedFrom, by whichever transform is
		/// currently nearest the focus spot. The scan starts from the real button, so a tie keeps
		/// it. The AcceptFocus methods use this so a focus travels the shortest visible way.
		/// </summary>
		protected ListScroller_Button RetrieveCloneClosest(ListScroller_Button _realButton) {
			ListScroller_Button closest;
			if(Controller.IsVerticalScroll) {
				float smallestDistance = Mathf.Abs(_realButton.transform.position.y - ButtonToSelect_templatePos.y);
				closest = _realButton;
				foreach(ListScroller_Button btn in buttons) {
					if(btn.ClonedFrom == _realButton) {
						if(Mathf.Abs(btn.transform.position.y - ButtonToSelect_templatePos.y) < smallestDistance) {
							smallestDistance = Mathf.Abs(btn.transform.position.y - ButtonToSelect_templatePos.y);
							closest = btn;
						}
					}
				}
			}
			else {
				float smallestDistance = Mathf.Abs(_realButton.transform.position.x - ButtonToSelect_templatePos.x);
				closest = _realButton;
				foreach(ListScroller_Button btn in buttons) {
					if(btn.ClonedFrom == _realButton) {
						if(Mathf.Abs(btn.transform.position.x - ButtonToSelect_templatePos.x) < smallestDistance) {
							smallestDistance = Mathf.Abs(btn.transform.position.x - ButtonToSelect_templatePos.x);
							closest = btn;
						}
					}
				}
			}
			
			return closest;
		}
		/// <summary>
		/// A clone resolves to its source's position in buttons. A button that is not in the list
		/// gives -1.
		/// </summary>
		public int RetrieveRealButtonIndex(ListScroller_Button _button) {
			if(_button.IsClone) {
				return buttons.IndexOf(_button.ClonedFrom);
			}
			return buttons.IndexOf(_button);
		}
		/// <summary>
		/// Drops z and makes the point relative to the HighlightArea position, which is the origin
		/// for the 3D scaling below.
		/// </summary>
		protected Vector2 Emulating3DAreaNormalizeVector(Vector3 _vector) {
			Vector2 result = _vector;
			result -= (Vector2)Controller.HighlightArea.transform.position;
			return result;
		}
		#endregion
		
		#region Report
		/// <summary>
		/// Writes logical positions to the transforms. Without 3D emulation or a highlight area
		/// they are copied directly. Otherwise each offset from the highlight area is scaled and
		/// added back. The Vector2 cast drops z, so the transform takes the highlight area's z.
		/// Buttons outside the emulation rectangle use the minimum ratio, which keeps them
		/// compressed.
		/// </summary>
		protected void ReportButtonsRealPos() {
			if(IsEmulating3D == true
				&& Controller.HighlightArea != null) {
				for(int i = 0; i < Buttons.Count; i ++ ) {
					if(VectorCollection.IsInArea(Emulating3DArea_bottomBoundaryPos, 
													Emulating3DArea_topBoundaryPos, 
													Buttons[i].transform.position)) {
						// The ratio is read from the transform position left by the previous
						// update, not from the new logical position.
						float multiplier = (this.emulating3DMaxPixelRatio - this.Emulating3DMinPixelRatio)
											* this.Controller.HighlightArea.RetrievePivotWorldDistanceRatio(Buttons[i].transform.position).y
											+ this.emulating3DMinPixelRatio;
						Buttons[i].transform.position = ( 	(Vector3)this.Emulating3DAreaNormalizeVector( this.ButtonsLogicalPos[i] )
															* multiplier
														)
													+ this.Controller.HighlightArea.transform.position;
					}
					else {
						Buttons[i].transform.position =  (	(Vector3)this.Emulating3DAreaNormalizeVector( this.ButtonsLogicalPos[i] )
															* this.Emulating3DMinPixelRatio
														)
														+ this.Controller.HighlightArea.transform.position;
					}
				}
			}
			else {
				for(int i = 0; i < Buttons.Count; i ++ ) {
					Buttons[i].transform.position = this.buttonsLogicalPos[i];
				}
			}
		}
		/// <summary>
		/// Shifts every logical position by the vector. Lists that do not loop are clamped first:
		/// the top button may not move past the focus spot in the negative direction, and the
		/// bottom button may not move past it in the positive direction. With the spot at y 0, the
		/// top button at 30 and a vector of -50, the vector becomes -30 and the top button lands on
		/// 0. Any clamp clears isSliding, which ends a momentum slide.
		/// </summary>
		protected void MoveButtons(Vector2 vector) {	// vector.x or vertor.y means depends on Its vertical or horizontal.
			if(Controller.IsInfiniteLoopList == false) {
				if(Controller.IsVerticalScroll) {
					// && binds tighter than ||, so this reads as: top already at or past the spot
					// while moving negative, or bottom already at or past it while moving
					// positive.
					if((Buttons[TopButtonIndex].transform.position.y <= TemplateButton.transform.position.y)
						&& (vector.y < 0)
						|| (Buttons[BottomButtonIndex].transform.position.y >= TemplateButton.transform.position.y)
						&& (vector.y > 0)
						) {
						isSliding = false;
						return;
					}
					// Shortens the step so the end button lands exactly on the spot instead of
					// overshooting.
					if(Buttons[TopButtonIndex].transform.position.y + vector.y <= TemplateButton.transform.position.y) {
						vector.y = TemplateButton.transform.position.y - Buttons[TopButtonIndex].transform.position.y;
						isSliding = false;
					}
					else if (Buttons[BottomButtonIndex].transform.position.y + vector.y >= TemplateButton.transform.position.y) {
						vector.y = TemplateButton.transform.position.y - Buttons[BottomButtonIndex].transform.position.y;
						isSliding = false;
					}
				} // end of if(verticalScroll)
				else { // if(horizontalScroll)
					if((Buttons[TopButtonIndex].transform.position.x <= TemplateButton.transform.position.x)
						&& (vector.x < 0)
						|| (Buttons[BottomButtonIndex].transform.position.x >= TemplateButton.transform.position.x)
						&& (vector.x > 0)
						) {
						isSliding = false;
						return;
					}
					if(Buttons[TopButtonIndex].transform.position.x + vector.x <= TemplateButton.transform.position.x) {
						vector.x = TemplateButton.transform.position.x - Buttons[TopButtonIndex].transform.position.x;
						isSliding = false;
					}
					else if (Buttons[BottomButtonIndex].transform.position.x + vector.x >= TemplateButton.transform.position.x) {
						vector.x = TemplateButton.transform.position.x - Buttons[BottomButtonIndex].transform.position.x;
						isSliding = false;
					}
				} // end of if(horizontalScroll)
			}
			for(int i = 0; i < Buttons.Count; i ++) {
				ButtonsLogicalPos[i] = new Vector3 (ButtonsLogicalPos[i].x + vector.x, 
																ButtonsLogicalPos[i].y + vector.y, 
																ButtonsLogicalPos[i].z 
																);
			}
			// Listeners receive the clamped vector, not the raw input.
			if( onButtonsMove != null ) {
				onButtonsMove( (Vector3)vector );
			}
			ReportButtonsRealPos();
		}
		/// <summary>
		/// Passes each button the visibility ratio for its current transform coordinate on the
		/// scroll axis. Without a VisiblilityChangeArea nothing changes.
		/// </summary>
		protected void ReportVisibilityChangeButton() {
			if(Controller.VisiblilityChangeArea == null) { 
				return; 
			}
			for(int i = 0; i < buttons.Count; i ++) {
				float ratio;
				if(Controller.IsVerticalScroll) {
					ratio = Controller.VisiblilityChangeArea.RetrieveVisibilityRatioByHeight(buttons[i].transform.position.y);
				}
				else {
					ratio = Controller.VisiblilityChangeArea.RetrieveVisibilityRatioByWidth(buttons[i].transform.position.x);
				}
				buttons[i].AcceptSetVisibilityRatio(ratio);
			}
		}
		/// <summary>
		/// Wraps logical positions. A button at or beyond the top limit moves to the bottom limit
		/// plus its overshoot, and one at or below the bottom limit moves to the top limit plus its
		/// negative overshoot. With limits 300 and -200, a button at 310 goes to -190. It runs for
		/// every list, but in non-loop lists SetBoundary places the limits a whole list length
		/// beyond the end buttons.
		/// </summary>
		protected void ReportOutOfBoundaryButton() {
			for(int i = 0; i < Buttons.Count; i ++) {
				float currentPos_xOrY;
				if(Controller.IsVerticalScroll) {
					currentPos_xOrY = ButtonsLogicalPos[i].y;
				}
				else {
					currentPos_xOrY = ButtonsLogicalPos[i].x;
				}
				if(currentPos_xOrY >= buttonContainer_topBoundaryPos_x_or_y) { //If out of boundary 
					float distance = currentPos_xOrY - ButtonContainer_topBoundaryPos_x_or_y;
					Vector3 boundOutPos;
					if(Controller.IsVerticalScroll) {
						boundOutPos = new Vector3 (ButtonsLogicalPos[i].x, 
													ButtonContainer_bottomBoundaryPos_x_or_y + distance, 
													ButtonsLogicalPos[i].z);
					}
					else {
						boundOutPos = new Vector3 (ButtonContainer_bottomBoundaryPos_x_or_y + distance, 
													ButtonsLogicalPos[i].y, 
													ButtonsLogicalPos[i].z);
					}
					ButtonsLogicalPos[i] = boundOutPos;
				}
				else if(currentPos_xOrY <= buttonContainer_bottomBoundaryPos_x_or_y) { 
					float distance = currentPos_xOrY - ButtonContainer_bottomBoundaryPos_x_or_y;
					Vector3 boundOutPos;
					if(Controller.IsVerticalScroll) {
						boundOutPos = new Vector3 (ButtonsLogicalPos[i].x, 
													ButtonContainer_topBoundaryPos_x_or_y + distance, 
													ButtonsLogicalPos[i].z);
					}
					else {
						boundOutPos = new Vector3 (ButtonContainer_topBoundaryPos_x_or_y + distance, 
													ButtonsLogicalPos[i].y, 
													ButtonsLogicalPos[i].z);
					}
					ButtonsLogicalPos[i] = boundOutPos;
				}
			} // end of for(Buttons)
			
			// Wrapped positions must reach the transforms before scale, layer and visibility
			// reports read them.
			ReportButtonsRealPos();
		}
		/// <summary>
		/// Counts the slots the visibility span can show and appends clone data when the real data
		/// is too short, so the loop never shows a gap. The returned list is the same object as the
		/// argument, so the caller's list grows too. The data must have at least one entry whenever
		/// clones are needed, because its count is used as a divisor.
		/// </summary>
		public	List<ListScroller_ButtonData>
				ReportClonesNeeded(List<ListScroller_ButtonData> _buttonsData) {		//Returns 'List<ListScroller.ButtonData>' which is clones added.
			
			int visibleButtonsNumber;									//구현해야 하는 버튼 객체의 갯수.
			float distanceBetweenNeighboringButtonsThisTime;
			// In 3D emulation buttons sit closer together at the minimum ratio, so more slots fit.
			if(IsEmulating3D) {
				distanceBetweenNeighboringButtonsThisTime = DistanceBetweenNeighbouringButtons * Emulating3DMinPixelRatio;
			}
			else {
				distanceBetweenNeighboringButtonsThisTime = DistanceBetweenNeighbouringButtons;
			}
			if(Controller.IsVerticalScroll) {
				visibleButtonsNumber = Mathf.CeilToInt( (visibilityArea_topBoundaryPos.y - visibilityArea_bottomBoundaryPos.y) / (distanceBetweenNeighboringButtonsThisTime) );
			}
			else {
				visibleButtonsNumber = Mathf.CeilToInt( (visibilityArea_topBoundaryPos.x - visibilityArea_bottomBoundaryPos.x) / (distanceBetweenNeighboringButtonsThisTime) );
			}
			// One extra slot covers a button that is partly visible at either edge.
			visibleButtonsNumber ++;
			
			if(_buttonsData.Count >= visibleButtonsNumber) {
				return _buttonsData;
			}
			else {
				isHasCloneButtons = true;
			}
			
			List<ListScroller_ButtonData> result = _buttonsData;
			int reservedButtonNumber = _buttonsData.Count;
			
			int cloneNumberNeeded = 0;
			
			// Integer division keeps the clone count a multiple of the real count, so every source
			// gets the same number of clones. With a span of 500, spacing 100 and 2 entries: 6
			// slots, (6 - 1) / 2 * 2 = 4 clones, 6 buttons in total.
			cloneNumberNeeded = (visibleButtonsNumber - 1) / reservedButtonNumber * reservedButtonNumber;
			
			for(int i = 0; i < cloneNumberNeeded; i ++) {
				int realIndex = MathGeneral.IndexLoop(reservedButtonNumber, 0, i);
				ListScroller_CloneButtonData cloneData = new ListScroller_CloneButtonData(_buttonsData[realIndex]);
				result.Add(cloneData);
			}

			return result;
		}
		/// <summary>
		/// Sets each button's requested scale from its current transform position. Nothing happens
		/// without a HighlightArea.
		/// </summary>
		protected void ReportButtonsScaleChange() {
			if(Controller.HighlightArea == null) {
				return;
			}
			for(int i = 0; i < buttons.Count; i ++) {
				buttons[i].CurrentRequestedScale = RetrieveButtonScaleRelativeToPos(buttons[i]);
			}
		}
		/// <summary>
		/// Sets the draw order in the parent. Unity UI draws later siblings on top, so the closest
		/// button goes last and neighbours further out on either side get lower sibling indexes.
		/// For 5 buttons, count / 2 is 2: step 0 writes the centre at 2, the two neighbours one
		/// step away get 1, and the centre then moves to the end. It also calls
		/// RetrieveButtonClosest, which can raise onButtonClosestChanged.
		/// </summary>
		protected void ReportButtonsLayers() {
			ListScroller_Button closest = RetrieveButtonClosest();
			int centerIndex = buttons.IndexOf(closest);
			//'/2' in below line means to devide into up and down list. If buttons :1,2,3,4,5, then devide into {1,2} {4,5}. With 3.
			for(int i = 0; i < Mathf.FloorToInt(buttons.Count / 2); i ++) {
				buttons[MathGeneral.IndexLoop(buttons.Count, centerIndex, i)].transform.SetSiblingIndex(Mathf.FloorToInt(buttons.Count / 2) - i);
				buttons[MathGeneral.IndexLoop(buttons.Count, centerIndex, -i)].transform.SetSiblingIndex(Mathf.FloorToInt(buttons.Count / 2) - i);
			}
			buttons[centerIndex].transform.SetAsLastSibling();
		}
		#endregion

		#region Interaction
		/// <summary>
		/// Unhighlights the previous button before highlighting the new one. Passing null only
		/// clears the highlight.
		/// </summary>
		protected void ChangeCurrentHighlightButton (ListScroller_Button _button) {
			if(currentHighlightedButton != null) {
				currentHighlightedButton.Highlight(false);
			}
			currentHighlightedButton = _button;
			if(currentHighlightedButton != null) {
				currentHighlightedButton.Highlight(true);
			}
		}
		#endregion
		
		#region Automatic Move
		/// <summary>
		/// Coroutine that animates a button onto the focus spot. It snapshots every logical
		/// coordinate, computes the single offset that puts the target on the spot, and each frame
		/// writes snapshot + eased offset, so positions wrapped during the animation are rebuilt
		/// from the snapshot. It exits early when another button is requested or the player
		/// scrolls, unless a forced focus is in progress. At the end it snaps exactly, clears the
		/// force flag, highlights the button and raises onButtonFocused with the real index.
		/// </summary>
		protected IEnumerator FocusButton(ListScroller_Button _button) {
			if( Delegate.Exists( this.onStartScrolling) == true) { this.onStartScrolling(); }
			// Storing the request lets an older FocusButton for a different button notice it at
			// its next step and stop.
			requestedFocusButton = _button;
			float[] buttons_originalPos_x_or_y = new float[buttons.Count];				// Y in vertical scroll, X in horizontal scroll.
			int buttonIndex = Buttons.IndexOf(_button);
			float focusButton_originalPos_x_or_y;
			float focusingButton_and_templateButtonToSelect_distance_x_or_y;
			float newPos_x_or_y;
			if(Controller.IsVerticalScroll) {
				focusButton_originalPos_x_or_y = ButtonsLogicalPos[buttonIndex].y;
				for(int i = 0; i < buttons.Count; i ++) {
					buttons_originalPos_x_or_y[i] = ButtonsLogicalPos[i].y;
				}
				focusingButton_and_templateButtonToSelect_distance_x_or_y = buttonToSelect_templatePos.y - ButtonsLogicalPos[buttonIndex].y;
				newPos_x_or_y = ButtonsLogicalPos[buttonIndex].y + focusingButton_and_templateButtonToSelect_distance_x_or_y;
			}
			else {
				focusButton_originalPos_x_or_y = ButtonsLogicalPos[buttonIndex].x;
				for(int i = 0; i < buttons.Count; i ++) {
					buttons_originalPos_x_or_y[i] = ButtonsLogicalPos[i].x;
				}
				focusingButton_and_templateButtonToSelect_distance_x_or_y = buttonToSelect_templatePos.x - ButtonsLogicalPos[buttonIndex].x;
				newPos_x_or_y = ButtonsLogicalPos[buttonIndex].x + focusingButton_and_templateButtonToSelect_distance_x_or_y;
			}
			
			
			// Duration is proportional to the distance in spacings: 250 units at spacing 100 and
			// 1.0 per spacing gives 2.5 seconds. A zero offset gives zero time, which skips the
			// loop and goes straight to the final snap.
			float movingTime = Mathf.Abs(focusingButton_and_templateButtonToSelect_distance_x_or_y) 
				/ distanceBetweenNeighbouringButtons * PerButtonMovingTime;

			
			float startTime = Time.time;
			float lastDistance_x_or_y_Moved = 0;
			
			float timePassed = 0;
			// The loop length is tracked with summed Time.deltaTime, while the easing fraction
			// below comes from Time.time since start.
			while(timePassed < movingTime) {
				if( requestedFocusButton != _button
				|| isPlayerScrolling == true) {
					// Leaving this way only clears isPlayerScrolling. It does not set the focus or
					// fire any event.
					if(isForceFocusButton == false) {
						isPlayerScrolling = false;
						yield break;
					}
				}
				// MathGeneral.Smooth interpolates from the original coordinate to the target by
				// the elapsed fraction. Subtracting the original gives the total offset so far.
				float distance_x_or_y_Moved = MathGeneral.Smooth( 
														focusButton_originalPos_x_or_y, 
														newPos_x_or_y, 
														(Time.time  - startTime) / movingTime
														)
											- focusButton_originalPos_x_or_y;
				if(Controller.IsVerticalScroll) {
					if( onButtonsMove != null ) {
						onButtonsMove(new Vector3(0, distance_x_or_y_Moved - lastDistance_x_or_y_Moved, 0));
					}
				} 
				else {
					if( onButtonsMove != null ) {
						onButtonsMove(new Vector3(distance_x_or_y_Moved - lastDistance_x_or_y_Moved, 0, 0));
					}
				}
				// Keeping the previous total lets onButtonsMove receive only this frame's
				// increment.
				lastDistance_x_or_y_Moved = distance_x_or_y_Moved;
				// After three quarters of the duration the target already counts as focused, so a
				// click arriving then selects it.
				if((Time.time - startTime) / movingTime > 0.75f) {
					currentFocusButton = _button;
				}
				for(int i = 0; i < buttons.Count; i ++) {
					float originalPos_this_time = buttons_originalPos_x_or_y[i];
					if(Controller.IsVerticalScroll) {
						ButtonsLogicalPos[i] = new Vector3 (ButtonsLogicalPos[i].x, 
																originalPos_this_time + distance_x_or_y_Moved, 
																ButtonsLogicalPos[i].z);
					}
					else {
						ButtonsLogicalPos[i] = new Vector3 (originalPos_this_time + distance_x_or_y_Moved, 
															ButtonsLogicalPos[i].y, 
															ButtonsLogicalPos[i].z);
					}
				}

				Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
				// Positions first, then the wrap, because scale, layer and visibility reports read
				// the transforms those calls set.
				ReportButtonsRealPos();
				ReportOutOfBoundaryButton();
				ReportButtonsScaleChange();
				ReportButtonsLayers();
				ReportVisibilityChangeButton();
				Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);


				yield return null;
				timePassed += Time.deltaTime;
			}
			
			// Sends the remaining correction that makes listeners' totals match the exact final
			// snap.
			if( onButtonsMove != null ) {
				onButtonsMove(buttonToSelect_templatePos - ButtonsLogicalPos[RequestedFocusButtonIndex]);
			}
			// Rebuilt from the snapshot with the full offset, which removes any easing remainder.
			for(int i = 0; i < buttons.Count; i ++) {
				if(Controller.IsVerticalScroll) {
					ButtonsLogicalPos[i] = new Vector3 (ButtonsLogicalPos[i].x, 
																buttons_originalPos_x_or_y[i] 
																+ focusingButton_and_templateButtonToSelect_distance_x_or_y, 
																ButtonsLogicalPos[i].z);
				}
				else {
					ButtonsLogicalPos[i] = new Vector3 (buttons_originalPos_x_or_y[i] 
																+ focusingButton_and_templateButtonToSelect_distance_x_or_y, 
																ButtonsLogicalPos[i].y , 
																ButtonsLogicalPos[i].z);
				}
			} // end of for
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
			ReportButtonsRealPos();
			ReportOutOfBoundaryButton();
			ReportVisibilityChangeButton();
			ReportButtonsScaleChange();
			ReportButtonsLayers();
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);
			isForceFocusButton = false;
			currentFocusButton = _button;
			ChangeCurrentHighlightButton(_button.GetComponent<ListScroller_Button>());
			if(onButtonFocused != null) {
				onButtonFocused(RetrieveRealButtonIndex(_button));
			}
		}
		/// <summary>
		/// Applies the same offset as FocusButton in one step with no animation, then runs the full
		/// report batch, clears the force flag, highlights the target and raises onButtonFocused
		/// with its real index.
		/// </summary>
		protected void FocusImmediately (ListScroller_Button _button) {
			if( Delegate.Exists( this.onStartScrolling) == true) { this.onStartScrolling(); }
			requestedFocusButton = _button;
			float[] buttons_originalPos_x_or_y = new float[buttons.Count];				// Y in vertical scroll, X in horizontal scroll.
			float distance_x_or_y_Moved;
			int buttonIndex = Buttons.IndexOf(_button.GetComponent<ListScroller_Button>());
			if(Controller.IsVerticalScroll) {
				for(int i = 0; i < buttons.Count; i ++) {
					buttons_originalPos_x_or_y[i] = ButtonsLogicalPos[i].y;
				}
				distance_x_or_y_Moved = buttonToSelect_templatePos.y - ButtonsLogicalPos[buttonIndex].y;
			}
			else {
				for(int i = 0; i < buttons.Count; i ++) {
					buttons_originalPos_x_or_y[i] = ButtonsLogicalPos[i].x;
				}
				distance_x_or_y_Moved = buttonToSelect_templatePos.x - ButtonsLogicalPos[buttonIndex].x;
			}
			if( onButtonsMove != null ) {
				onButtonsMove(buttonToSelect_templatePos - ButtonsLogicalPos[RequestedFocusButtonIndex]);
			}
			for(int i = 0; i < buttons.Count; i ++) {
				if(Controller.IsVerticalScroll) {
					ButtonsLogicalPos[i] = new Vector3 (ButtonsLogicalPos[i].x, 
																buttons_originalPos_x_or_y[i] + distance_x_or_y_Moved, 
																ButtonsLogicalPos[i].z);
				}
				else {
					ButtonsLogicalPos[i] = new Vector3 (buttons_originalPos_x_or_y[i] + distance_x_or_y_Moved, 
															ButtonsLogicalPos[i].y , 
															ButtonsLogicalPos[i].z);
				}
			} // end of for
			
			ChangeCurrentHighlightButton(null);
			
			// StopAllCoroutines here only affects coroutines started on that button's component,
			// not this container's coroutines.
			buttons[0].StopAllCoroutines();	// to prevent conflict

			Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
			ReportButtonsRealPos();
			ReportOutOfBoundaryButton();
			ReportButtonsScaleChange();
			ReportButtonsLayers();
			ReportVisibilityChangeButton();
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);
			
			isForceFocusButton = false;
			
			currentFocusButton = _button;
			ChangeCurrentHighlightButton(_button.GetComponent<ListScroller_Button>());
			if(onButtonFocused != null) {
				onButtonFocused(RetrieveRealButtonIndex(_button));
			}
		}		
		/// <summary>
		/// Momentum slide after a drag ends. The direction comes from the sign of the delta on the
		/// axis. The speed is |delta| * SpeedModification capped at SlidingSpeedLimit, and it eases
		/// toward zero over speed / FrictionAfterDragging seconds, moving by speed * deltaTime each
		/// frame. After a further FocusAfterDraggingWaitTime it focuses the closest button, but
		/// only if no other slide run is still counted. The callback runs either way.
		/// </summary>
		protected IEnumerator FinishDragging(Vector2 drag_delta, Action _callback = null) {
			isSliding = true;	
			
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
			this.ReportVisibilityChangeButton();
			this.ReportButtonsScaleChange();
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);

			bool positive_delta_x_or_y = true;			//True means touching-drag direction is positive in y axis or x axis. 
			if(Controller.IsVerticalScroll && drag_delta.y >=0
				|| !Controller.IsVerticalScroll && drag_delta.x >= 0) {
				positive_delta_x_or_y = true;
			}
			else {
				positive_delta_x_or_y = false;
			}
			float absSpeed;
			if(Controller.IsVerticalScroll) {
				absSpeed = Mathf.Abs (drag_delta.y);
			}
			else {
				absSpeed = Mathf.Abs (drag_delta.x);
			}
			absSpeed *= SpeedModification;
			if( absSpeed > (SlidingSpeedLimit) ) {					//Limits sliding speed when finish player dragged.
				absSpeed = SlidingSpeedLimit;
			}
			float transitionTime = 1.0f * (absSpeed / FrictionAfterDragging);
			float timePassed;
			timePassed = 0;
			while(timePassed < transitionTime) {
				// isSliding is cleared by a clamp in MoveButtons, by a new drag or by a click-only
				// release. The counter is lowered here and again after the wait, and the check
				// below then resets it from a negative value to 0.
				if(isSliding == false) {
					FinishDragging_calledNum --;
					break;
				}
				float speed = MathGeneral.SmoothEnd(absSpeed, 0, timePassed / transitionTime);
				// Below one unit per second the remaining movement is not visible, so the slide
				// ends early.
				if(speed <= 1) {
					break;
				}
				if(positive_delta_x_or_y == false) {
					speed = -speed;
				}
				if(Controller.IsVerticalScroll) {
					MoveButtons(new Vector2(0, speed * Time.deltaTime));
				}
				else {
					MoveButtons(new Vector2(speed * Time.deltaTime, 0));
				}
				
				Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
				ReportVisibilityChangeButton();
				ReportOutOfBoundaryButton();
				ReportButtonsScaleChange();
				ReportButtonsLayers();
				Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);

				yield return null;					//For gradually derease sliding speed.
				timePassed += Time.deltaTime;
			}
			
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
			ReportVisibilityChangeButton();
			ReportOutOfBoundaryButton();
			ReportButtonsScaleChange();
			ReportButtonsLayers();
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);

			timePassed = 0;
			// The pause lets the player start a new drag before the list snaps to a button.
			while(timePassed < FocusAfterDraggingWaitTime) {
				yield return null;
				timePassed += Time.deltaTime;
			}
			FinishDragging_calledNum --;
			// Only the last pending slide triggers the snap, so overlapping runs do not start
			// competing focuses.
			if(FinishDragging_calledNum <= 0) {
				isSliding = false;
				FinishDragging_calledNum = 0;
				StartCoroutine(FocusButton(RetrieveButtonClosest()));
			}
			if(_callback != null) {
				_callback();
			}
		}
		#endregion

		#region Public		
		/// <summary>
		/// Indexes the full list, so clone indexes are valid here.
		/// </summary>
		public ListScroller_Button GetButton(int _idx) {
			return this.buttons[_idx] as ListScroller_Button;
		}
		
		/// <summary>
		/// Instantiated buttons inherit the deactivated state of the template, so they are switched
		/// on here. The first button is marked as focused without being moved, and the list must
		/// not be empty.
		/// </summary>
		public void ShowButtons() {
			foreach (ListScroller_Button button in Buttons) {
				button.gameObject.SetActive(true);
			}
			this.currentFocusButton = buttons[0];
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
			ReportVisibilityChangeButton();
			ReportButtonsScaleChange();
			ReportButtonsLayers();
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);
		}
		#endregion
		
		#region Player Behavior
		/// <summary>
		/// MoveButtons already wrote the transforms once. The wrap below then rewrites them, and
		/// the remaining reports use the result.
		/// </summary>
		protected void PlayerDragged (Vector2 drag_delta) {
			MoveButtons (drag_delta);
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
			ReportVisibilityChangeButton();
			ReportOutOfBoundaryButton();
			ReportButtonsScaleChange();
			ReportButtonsLayers();
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);
		}
		/// <summary>
		/// Steps focus from the focused button, or from the closest one when none is focused.
		/// isNegativeOrder decides which index neighbour counts as next. Loop lists take the
		/// neighbour index from MathGeneral.IndexLoop. Other lists stop at the ends: with
		/// isNegativeOrder false, going next from index 0 gives -1, which clears the force flag and
		/// returns. Callers set isForceFocusButton before calling, so the in-progress check below
		/// sees the new value.
		/// </summary>
		protected void FocusNextButton(bool _isNext) {
			int currentIndex = 0;
			ListScroller_Button currentbutton = null;

			if(currentFocusButton == null) {
				currentbutton = RetrieveButtonClosest();
				currentIndex = buttons.IndexOf(currentbutton);
			}
			else {
				currentbutton = currentFocusButton.GetComponent<ListScroller_Button>();
				currentIndex = buttons.IndexOf(currentbutton);
			}
			
			int targetIndex = 0;
			if(Controller.IsInfiniteLoopList) {
				if(_isNext) {
					targetIndex = MathGeneral.IndexLoop(buttons.Count, currentIndex, isNegativeOrder ? 1 : -1);
				}
				else {
					targetIndex = MathGeneral.IndexLoop(buttons.Count, currentIndex, isNegativeOrder ? -1 : 1);
				}
			}
			else {
				if(_isNext) {
					targetIndex = currentIndex + (isNegativeOrder ? 1 : -1);
				}
				else {
					targetIndex = currentIndex + (isNegativeOrder ? -1 : 1);
				}
				if(targetIndex >= buttons.Count
					|| targetIndex < 0) {
					isForceFocusButton = false;
					return;
				}
			}
			
			if(requestedFocusButton != currentFocusButton
				&& isForceFocusButton == true) {
				return; // if focusing button is already in process, and trying to focus currentfocusing button, then do nothing.
			}
			StartCoroutine(FocusButton(buttons[targetIndex]));
		}
		/// <summary>
		/// A new release while a slide is pending stops every coroutine on this container,
		/// including a running FocusButton, then resets the counter so the new slide starts from 1.
		/// </summary>
		protected void finishDraggingStarts (Vector2 _vector) {
			if(FinishDragging_calledNum >= 1) {
				StopAllCoroutines();
				FinishDragging_calledNum = 0;
			}
			FinishDragging_calledNum ++;
			StartCoroutine(FinishDragging(_vector));
		}
		#endregion
		
		#region Create / Destroy
		/// <summary>
		/// Creates one button per data entry, sets its logical position, wires its events, sets the
		/// final end indexes and boundaries, and shows the buttons. Loop lists lay out indexes up
		/// to bottomButtonIndex stepping one way from the focus spot, and later indexes stepping
		/// the other way. With 5 entries and spacing 100: buttons 0 to 2 at 0, 100 and 200, buttons
		/// 3 and 4 at -200 and -100. A clone entry must come after its source, because it looks up
		/// the source's already created button.
		/// </summary>
		protected void CreateButtons (List<ListScroller_ButtonData> _buttonsData, Action<int, ListScroller_Button> callback = null) {
			if(Controller.IsInfiniteLoopList) {
				bottomButtonIndex = Mathf.FloorToInt(_buttonsData.Count / 2);
				topButtonIndex = MathGeneral.IndexLoop(_buttonsData.Count, bottomButtonIndex, 1) ;
			}
			else {
				// topButtonIndex equals the count here, so the second layout loop below does not
				// run and every button is laid out in one direction.
				bottomButtonIndex = _buttonsData.Count - 1;
				topButtonIndex = _buttonsData.Count;
			}
			buttons = new List<ListScroller_Button>();
			buttonsLogicalPos = new List<Vector3>();
			float multiplier = distanceBetweenNeighbouringButtons;
			if(isNegativeOrder) {
				multiplier = -multiplier;
			}
			// This branch differs from the general one only in not passing clones to the callback.
			if(Controller.IsInfiniteLoopList == false
				&&  _buttonsData.Count <= 2) {
				for(int i = 0; i <= bottomButtonIndex; i ++) {
					buttons.Add((ListScroller_Button)Instantiate(templateButton));
					ButtonsLogicalPos.Add(Vector3.zero);	//유효한 좌표가 나오도록 강제로 할당
					buttons[i].transform.SetParent(this.gameObject.transform, false);
					if(_buttonsData[i] is ListScroller_CloneButtonData) {	//값이 없는 모조 버튼은 모버튼을 참조시키도록 한다.
						buttons[i].AcceptCreateAsClone(
							buttons[ _buttonsData.IndexOf((_buttonsData[i] as ListScroller_CloneButtonData).CloneOf as ListScroller_ButtonData)]
						);
					}
					else {			//값이 있는 진짜 버튼은 데이터를 참조해서 값을 설정하도록 한다.
						buttons[i].AcceptCreation(_buttonsData[i]);
						if(callback != null) {
							callback(i, buttons[i]);
						}
					}
					// Each button starts at the focus spot and is offset by whole spacings from
					// there.
					ButtonsLogicalPos[i] = buttonToSelect_templatePos;
					if(Controller.IsVerticalScroll) {
						ButtonsLogicalPos[i] =  new Vector3 (ButtonsLogicalPos[i].x, 
																ButtonsLogicalPos[i].y + multiplier * i, 
																ButtonsLogicalPos[i].z);
					}	
					else {
						ButtonsLogicalPos[i] =  new Vector3 (ButtonsLogicalPos[i].x + multiplier * i, 
																ButtonsLogicalPos[i].y, 
																ButtonsLogicalPos[i].z);
					}
				}
			}
			else {
				//Create upside buttons local position
				//Set real positions, using position of templateButton.
				for(int i = 0; i <= bottomButtonIndex; i ++) {
					buttons.Add((ListScroller_Button)Instantiate(templateButton));
					ButtonsLogicalPos.Add(Vector3.zero);	//유효한 좌표가 나오도록 강제로 할당
					buttons[i].transform.SetParent(this.gameObject.transform, false);
					if(_buttonsData[i] is ListScroller_CloneButtonData) {	//값이 없는 모조 버튼은 모버튼을 참조시키도록 한다.
						buttons[i].AcceptCreateAsClone(
							buttons[ _buttonsData.IndexOf((_buttonsData[i] as ListScroller_CloneButtonData).CloneOf as ListScroller_ButtonData)]
						);
						if(callback != null) {
							callback(i, buttons[i]);
						}
					}
					else {			//값이 있는 진짜 버튼은 데이터를 참조해서 값을 설정하도록 한다.
						buttons[i].AcceptCreation(_buttonsData[i]);
						if(callback != null) {
							callback(i, buttons[i]);
						}
					}
					ButtonsLogicalPos[i] = buttonToSelect_templatePos;
					if(Controller.IsVerticalScroll) {
						ButtonsLogicalPos[i] =  new Vector3 (ButtonsLogicalPos[i].x, 
																ButtonsLogicalPos[i].y + multiplier * i, 
																ButtonsLogicalPos[i].z);
					}	
					else {
						ButtonsLogicalPos[i] =  new Vector3 (ButtonsLogicalPos[i].x + multiplier * i, 
																ButtonsLogicalPos[i].y, 
																ButtonsLogicalPos[i].z);
					}
				} // end of upside for
				
				//Create downside buttons local position
				//Set real positions, using position of above up-side buttons.
				for(int i = topButtonIndex; i < _buttonsData.Count; i ++) {
					buttons.Add((ListScroller_Button)Instantiate(templateButton));
					ButtonsLogicalPos.Add(Vector3.zero);	//유효한 좌표가 나오도록 강제로 할당
					buttons[i].transform.SetParent(this.gameObject.transform, false);
					
					if(_buttonsData[i] is ListScroller_CloneButtonData) {	//값이 없는 모조 버튼은 모버튼을 참조시키도록 한다.
						buttons[i].AcceptCreateAsClone(
							buttons[ _buttonsData.IndexOf((_buttonsData[i] as ListScroller_CloneButtonData).CloneOf as ListScroller_ButtonData)]
						);
						if(callback != null) {
							callback(i, buttons[i]);
						}
					}
					else {			//값이 있는 진짜 버튼은 데이터를 참조해서 값을 설정하도록 한다.
						buttons[i].AcceptCreation(_buttonsData[i]);
						if(callback != null) {
							callback(i, buttons[i]);
						}
					}
					ButtonsLogicalPos[i] = buttonToSelect_templatePos;
					if(Controller.IsVerticalScroll) {
						// These buttons sit on the other side of the spot: index i is placed count
						// - i spacings away, so the last one is adjacent to button 0.
						ButtonsLogicalPos[i] =  new Vector3 (ButtonsLogicalPos[i].x, 
																ButtonsLogicalPos[i].y - multiplier * (_buttonsData.Count - i), 
																ButtonsLogicalPos[i].z);
					}
					else {
						ButtonsLogicalPos[i] =  new Vector3 (ButtonsLogicalPos[i].x - multiplier * (_buttonsData.Count - i), 
																ButtonsLogicalPos[i].y, 
																ButtonsLogicalPos[i].z);
					}
				} // end of downside for
			}
			// Final end indexes in layout terms. In a non-negative loop list of 5, button 3 is the
			// lowest and button 2 the highest. In a non-loop list the first or the last button is
			// the low end, depending on the order. SetBoundary and the MoveButtons clamp rely on
			// these values.
			if(Controller.IsInfiniteLoopList) {
				if(isNegativeOrder) {
					bottomButtonIndex = Mathf.FloorToInt(_buttonsData.Count / 2);
					topButtonIndex = MathGeneral.IndexLoop(_buttonsData.Count, bottomButtonIndex, 1) ;
				}
				else {
					bottomButtonIndex = MathGeneral.IndexLoop(_buttonsData.Count, bottomButtonIndex, 1) ;
					topButtonIndex = Mathf.FloorToInt(_buttonsData.Count / 2);
				}
			}
			else {
				if(isNegativeOrder) {
					bottomButtonIndex = buttons.Count - 1;
					topButtonIndex = 0;
				}
				else {
					bottomButtonIndex = 0;
					topButtonIndex = buttons.Count - 1;
				}
			}
			
			ReportButtonsRealPos();
			
			// Copying to a local gives each lambda its own button, so the handler reports the
			// button that was actually clicked.
			foreach (ListScroller_Button button in Buttons) {
				ListScroller_Button tempBtn = button;
				button.onClick 			+= (GameObject _go) => handleButtonClicked(tempBtn);
				button.onHighlighted	+= (GameObject _go) => HandleButtonHighlighted(tempBtn);
			}
			
			SetBoundary();
			ShowButtons();
		}
		/// <summary>
		/// Destroys the button objects and sets the list to null. buttonsLogicalPos is left as it
		/// is, and anything that reads buttons needs a new AcceptCreateButtons first.
		/// </summary>
		protected void DestroyButtons() {
			foreach (ListScroller_Button button in buttons) {
				Destroy(button.gameObject);
			}
			buttons = null;
		}
		#endregion
		
		#region Clone
		/// <summary>
		/// Replaces each clone with a fresh instance of its source, so the clone shows the source's
		/// current state. The logical position is kept, the event handlers are wired again, and the
		/// old clone object is destroyed. Transforms are rewritten after every replacement so the
		/// new object appears at the right place at once.
		/// </summary>
		protected void CreateNewClones() {
			for (int i = 0; i < buttons.Count; i ++) {
				if(buttons[i].IsClone == true) {
					ListScroller_Button cloneBtn = Buttons[i];
					Vector3 logPos = ButtonsLogicalPos[i];
					
					buttons[i] = (ListScroller_Button)Instantiate(cloneBtn.ClonedFrom);
					buttons[i].transform.SetParent(this.gameObject.transform, false);
					buttons[i].AcceptCreateAsClone(cloneBtn.ClonedFrom as ListScroller_Button);
					ButtonsLogicalPos[i] = logPos;
					
					ReportButtonsRealPos();
					
					ListScroller_Button tempBtn = buttons[i];
					
					buttons[i].onClick 			+= (GameObject _go) => handleButtonClicked(tempBtn);
					buttons[i].onHighlighted	+= (GameObject _go) => HandleButtonHighlighted(tempBtn);
					
					Destroy(cloneBtn.gameObject);
				}
			}
			
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: false);
			ReportVisibilityChangeButton();
			ReportButtonsScaleChange();
			ReportButtonsLayers();
			Delegate.SafeCall( the: onButtonsRequestUpdate, with: true);
		}
		#endregion
		
		#region Set
		
		/// <summary>
		/// Reads the layout from the template rects. The first rect sets the focus spot, and the
		/// first two give the spacing and the order. It then reads the visibility and highlight
		/// bounds, turns the first rect into the hidden template and destroys the rest.
		/// GetComponentsInChildren skips inactive objects by default, so only active child buttons
		/// are collected. For example, rect 0 at y 100 and rect 1 at y 0 give spacing 100 and a
		/// negative order.
		/// </summary>
		protected void MemorizeTemplate() {
			
			int templateIndex = 0;
			
			if(templateButtonRects.Count <= 2) {
				templateButtonRects = new List<RectTransform>();
				Component[] allButtonsRectTransform = gameObject.GetComponentsInChildren<ListScroller_Button>();
				foreach(Component c in allButtonsRectTransform) {
					templateButtonRects.Add(c.gameObject.GetComponent<RectTransform>());
				}
			}
			buttonToSelect_templatePos = templateButtonRects[templateIndex].gameObject.transform.position;
			if(Controller.IsVerticalScroll) {
				distanceBetweenNeighbouringButtons = 
					Mathf.Abs(templateButtonRects[templateIndex].position.y - templateButtonRects[templateIndex + 1].position.y);
				if(templateButtonRects[templateIndex].position.y - templateButtonRects[templateIndex + 1].position.y > 0) {
					isNegativeOrder = true;
				}
				else {
					isNegativeOrder = false;
				}
			
			}
			else {
				distanceBetweenNeighbouringButtons = 
					Mathf.Abs(templateButtonRects[templateIndex].position.x - templateButtonRects[templateIndex + 1].position.x);
				if(templateButtonRects[templateIndex].position.x - templateButtonRects[templateIndex + 1].position.x > 0) {
					isNegativeOrder = true;
				}
				else {
					isNegativeOrder = false;
				}
			}
			if(Controller.VisiblilityChangeArea != null) {
				visibilityArea_bottomBoundaryPos = (Vector2) Controller.VisiblilityChangeArea.GetBottomAreaBottomBoundary();
				visibilityArea_topBoundaryPos = (Vector2) Controller.VisiblilityChangeArea.GetTopAreaTopBoundary();
			}
			if(Controller.HighlightArea != null) {
				emulating3DArea_bottomBoundaryPos = Controller.HighlightArea.BottomLeftWorldCorner;
				emulating3DArea_topBoundaryPos = Controller.HighlightArea.TopRightWorldCorner;
			}
			// Must follow the reads above, because the next two calls detach rect 0 and destroy
			// the others.
			SaveMiddleButtonAsTemplateButton();
			HideTemplateButtons();
		}
		/// <summary>
		/// Moves the first template rect to the container's parent, which keeps its world position
		/// on the focus spot, then renames it, caches it and deactivates it so only its copies
		/// show.
		/// </summary>
		protected void SaveMiddleButtonAsTemplateButton() {
			templateButtonRects[0].transform.SetParent(transform.parent);
			templateButtonRects[0].gameObject.name = "TemplateButton";
			templateButton = templateButtonRects[0].gameObject.GetComponent<ListScroller_Button>();
			templateButton.gameObject.SetActive(false);
						
		}
		/// <summary>
		/// Skips index 0, the rect kept as the template. Unity's Destroy takes effect after the
		/// current frame update, so these rects can still be read later in the same Set call.
		/// </summary>
		protected void HideTemplateButtons() {
			for(int i = 1; i < templateButtonRects.Count; i ++) {
				Destroy(templateButtonRects[i].gameObject);
			}
		}
		/// <summary>
		/// Loop lists wrap over exactly the list length: the bottom limit is the lowest button's
		/// coordinate, and the top limit is one spacing past the highest. With buttons from -200 to
		/// 200 at spacing 100, the limits are -200 and 300, a span of 500. Non-loop lists get
		/// limits a whole list length beyond the end buttons, which keeps wrapping away from normal
		/// scrolling.
		/// </summary>
		protected void SetBoundary() {
			if(Controller.IsInfiniteLoopList) {
				if(Controller.IsVerticalScroll) {
					buttonContainer_bottomBoundaryPos_x_or_y = ButtonsLogicalPos[BottomButtonIndex].y;
					buttonContainer_topBoundaryPos_x_or_y = ButtonsLogicalPos[TopButtonIndex].y + distanceBetweenNeighbouringButtons;
				}
				else {
					buttonContainer_bottomBoundaryPos_x_or_y = ButtonsLogicalPos[BottomButtonIndex].x;
					buttonContainer_topBoundaryPos_x_or_y = ButtonsLogicalPos[TopButtonIndex].x + distanceBetweenNeighbouringButtons;
				}
			}
			else {
				if(Controller.IsVerticalScroll) {
					buttonContainer_bottomBoundaryPos_x_or_y = ButtonsLogicalPos[BottomButtonIndex].y - distanceBetweenNeighbouringButtons 
																* Buttons.Count;
					buttonContainer_topBoundaryPos_x_or_y = ButtonsLogicalPos[TopButtonIndex].y + distanceBetweenNeighbouringButtons 
																* Buttons.Count;
				}
				else {
					buttonContainer_bottomBoundaryPos_x_or_y = ButtonsLogicalPos[BottomButtonIndex].x - distanceBetweenNeighbouringButtons 
																* Buttons.Count;
					buttonContainer_topBoundaryPos_x_or_y = ButtonsLogicalPos[TopButtonIndex].x + distanceBetweenNeighbouringButtons 
																* Buttons.Count;
				}
			}
		}
		/// <summary>
		/// Sets how many world units one input unit moves the list. Without a camera it is the
		/// world spacing divided by the spacing between the same rects in this container's local
		/// space. With a camera it is 1 over the screen length of one world unit along the axis, so
		/// if one unit spans 50 pixels the ratio is 0.02 and a 10 pixel drag moves 0.2 units.
		/// </summary>
		protected void SetPixelNormalizeRatio() {
			int index = 0;
			if(Controller.Cam == null) {
				if(Controller.IsVerticalScroll) {
					pixelNormalizeRatio = 
						DistanceBetweenNeighbouringButtons
						/ (Mathf.Abs(
								transform.InverseTransformPoint(templateButtonRects[index].position).y - transform.InverseTransformPoint(templateButtonRects[index + 1].position).y
							)
						);
				}
				else {
					pixelNormalizeRatio = 
						DistanceBetweenNeighbouringButtons
						/ (Mathf.Abs(
								transform.InverseTransformPoint(templateButtonRects[index].position).x - transform.InverseTransformPoint(templateButtonRects[index + 1].position).x
							)
						);
				}
			}
			else {
				Vector3 zero = Controller.Cam.WorldToScreenPoint(new Vector3 (0, 0, 0));
				Vector3 one;
				if(Controller.IsVerticalScroll) {
					one = Controller.Cam.WorldToScreenPoint(new Vector3 (0, 1, 0));
				}
				else {
					one = Controller.Cam.WorldToScreenPoint(new Vector3 (1, 0, 0));
				}
				one.x -= zero.x;
				one.y -= zero.y;
				one.z -= zero.z;
				pixelNormalizeRatio = 1 / one.magnitude;
			}
		}
		/// <summary>
		/// A fixed 1000 is used without a camera. With one, the orthographic size makes the speed
		/// limits and friction scale with the view.
		/// </summary>
		protected void SetRealTimeNormalizeRatio() {
			if(Controller.Cam == null) {
				realTimeUnitNormalizeRatio = 1000;
			}
			else {
				realTimeUnitNormalizeRatio = Controller.Cam.orthographicSize;
			}
		}
		/// <summary>
		/// Call order matters: MemorizeTemplate needs the controller, and SetPixelNormalizeRatio
		/// needs the spacing it sets and the template rects before they are destroyed. Call this
		/// once before creating buttons.
		/// </summary>
		public void Set(ListScroller _listScroller) {
			listScroller = _listScroller;
			
			MemorizeTemplate();
			SetPixelNormalizeRatio();
			SetRealTimeNormalizeRatio();
		}
		#endregion

		#region Handling
		/// <summary>
		/// Resolves the real index of a click, optionally correcting it to the nearest of the
		/// clicked button and its two index neighbours by comparing the first touch's world point
		/// along the axis. That correction needs Controller.Cam. onButtonClicked fires first. Then
		/// an already focused button is selected; otherwise the highlight is cleared and the target
		/// is animated to the focus spot.
		/// </summary>
		public void	handleButtonClicked(ListScroller_Button _button) {
			if(IsInteractable == false) { return; }

			int realButtonIndex;
			ListScroller_Button targetButton = _button;
			if(Controller.IsPolishingClickPosition) {
				if(Input.touchCount >= 1) {
					Vector3 clickPoint = Controller.Cam.ScreenToWorldPoint(Input.GetTouch(0).position);		// TouchInput
					ListScroller_Button[] closeButtons = new ListScroller_Button[3];
					int btnIndex = this.Buttons.IndexOf(_button);
					closeButtons[0] = Buttons[btnIndex];
					closeButtons[1] = Buttons[MathGeneral.IndexLoop(Buttons.Count, btnIndex, 1)];
					closeButtons[2] = Buttons[MathGeneral.IndexLoop(Buttons.Count, btnIndex, -1)];
					
					ListScroller_Button closestBtn;
					if(Controller.IsVerticalScroll) {
						float smallestDistance = Mathf.Abs(closeButtons[0].transform.position.y - clickPoint.y);
						closestBtn = closeButtons[0];
						foreach (ListScroller_Button btn in closeButtons) {
							if(Mathf.Abs(btn.transform.position.y - clickPoint.y) < smallestDistance) {
								smallestDistance = Mathf.Abs(btn.transform.position.y - clickPoint.y);
								closestBtn = btn;
							}
						}
					}
					else {
						float smallestDistance = Mathf.Abs(closeButtons[0].transform.position.x - clickPoint.x);
						closestBtn = closeButtons[0];
						foreach (ListScroller_Button btn in closeButtons) {
							if(Mathf.Abs(btn.transform.position.x - clickPoint.x) < smallestDistance) {
								smallestDistance = Mathf.Abs(btn.transform.position.x - clickPoint.x);
								closestBtn = btn;
							}
						}
					}
					realButtonIndex = RetrieveRealButtonIndex(closestBtn);	
					targetButton = closestBtn;
				}
				else {
					realButtonIndex = RetrieveRealButtonIndex(_button);	
				}
			}
			else {
				realButtonIndex = RetrieveRealButtonIndex(_button);	
			}
			
			if(onButtonClicked != null) { onButtonClicked(realButtonIndex); }

			// Clearing the flag keeps the focus started below from exiting at its first step.
			isPlayerScrolling = false;
			if(currentFocusButton != null && currentFocusButton == targetButton) {
				if(onButtonSelected != null) {
					onButtonSelected(realButtonIndex);
				}
			}
			else {
				ChangeCurrentHighlightButton(null);
				StartCoroutine(FocusButton(targetButton));
			}
		}
		/// <summary>
		/// Forwards the highlight with the real index, so listeners never see clone indexes.
		/// </summary>
		public void HandleButtonHighlighted(ListScroller_Button _button) {
			int buttonIndex = RetrieveRealButtonIndex(_button);

			if(onButtonHighlighted != null) {
				onButtonHighlighted(buttonIndex);
			}
		}
		#endregion

		#region Accept
		/// <summary>
		/// Clones are added only for loop lists that have a visibility area. Other lists get
		/// exactly one button per entry.
		/// </summary>
		public void AcceptCreateButtons(List<ListScroller_ButtonData> _buttonsData, Action<int, ListScroller_Button> callback = null) {
			if(Controller.IsInfiniteLoopList && Controller.VisiblilityChangeArea != null) {		//Only for visiblility change list
				List<ListScroller_ButtonData> updatedButtonsData = ReportClonesNeeded(_buttonsData);
				CreateButtons(updatedButtonsData, callback);
			}
			else {
				CreateButtons(_buttonsData, callback);
			}
		}
		public void AcceptDestroyButtons() {
			DestroyButtons();
		}
		/// <summary>
		/// Focuses the real button or clone that is currently nearest the spot. A request is
		/// ignored while a forced focus of a different button is in progress. The force flag is set
		/// only after that check passes.
		/// </summary>
		public	void	AcceptFocusButton (int _buttonIndex, 
											bool _isForceFocus = true,
											bool _isCloneFocusable = true
											) {
			ListScroller_Button realBtn = RetrieveCloneClosest(buttons[_buttonIndex]);
			if(requestedFocusButton != currentFocusButton
				&& isForceFocusButton == true) {
					return; // if focusing button is already in process, and trying to focus currentfocusing button, then do nothing.
				}
			
			this.isForceFocusButton = _isForceFocus;
			this.StartCoroutine(this.FocusButton(realBtn));
		}
		/// <summary>
		/// A call with one int argument binds to this overload, because C# prefers the candidate
		/// without omitted optional parameters. It leaves isForceFocusButton unchanged.
		/// </summary>
		public void AcceptFocusButton (int _buttonIndex) {
			ListScroller_Button realBtn = RetrieveCloneClosest(buttons[_buttonIndex]);
			if(requestedFocusButton != currentFocusButton
				&& isForceFocusButton == true) {
					return; // if focusing button is already in process, and trying to focus currentfocusing button, then do nothing.
				}
			this.StartCoroutine(this.FocusButton(realBtn));
		}
		/// <summary>
		/// The force flag is set before the step, so FocusNextButton's in-progress check and its
		/// end-of-list reset act on the new value.
		/// </summary>
		public	void	AcceptFocusNextButton(bool _isNext, bool _isForceFocus = true) {
			this.isForceFocusButton = _isForceFocus;
			this.FocusNextButton(_isNext);
		}
		/// <summary>
		/// Resolves the nearest real or clone copy first, then jumps there without animation.
		/// </summary>
		public void AcceptFocusButtonImmediately(int _buttonIndex) {
			ListScroller_Button realBtn = RetrieveCloneClosest(buttons[_buttonIndex]);
			this.FocusImmediately(realBtn);
		}
		public void AcceptCreateNewClones() {
			CreateNewClones();
		}
		/// <summary>
		/// Handles one drag frame. Before the drag is accepted, moves across the scroll axis are
		/// ignored. Each counted frame raises onStartScrolling, marks the player as scrolling and
		/// feeds the DragAnalyser. The list does not move during the short-drag window; after it,
		/// the axis delta is clamped, the focus is cleared and the buttons move by delta *
		/// PixelNormalizeRatio. A single-button list ignores drags.
		/// </summary>
		public void PlayerDragging(Vector2 touchesDelta) {
			if(this.IsInteractable == false) { return ;}
			if(buttons.Count == 1) { return; }
			
			//---- Unselect playerdragging flag when small swipes with not-dragging
			if(isTightDragging == false) {
				if(Controller.IsVerticalScroll) {			//예: 수직꼴의 리스트에서 가로로 끄는 행위에 펑션 콜을 하지 않는다.
					if(Mathf.Abs(touchesDelta.y) < Mathf.Abs(touchesDelta.x) ){
						return;
					}
				}
				else {
					if(Mathf.Abs(touchesDelta.x) < Mathf.Abs(touchesDelta.y) ){
						return;
					}
				}
			}
			
			if(onStartScrolling != null) {
				onStartScrolling();
			}
			
			//----
			isPlayerScrolling = true;
			if(dragAnalyser == null) {
				dragAnalyser = new DragAnalyser (touchesDelta, 3);
			}
			else {
				dragAnalyser.AddFrameDelta (touchesDelta);
			}
			
			//----
			float drag_delta_x_or_y;
			if(Controller.IsVerticalScroll) {
				drag_delta_x_or_y = touchesDelta.y;
			}
			else {
				drag_delta_x_or_y = touchesDelta.x;
			}
			// Once either the frame limit or the time limit is passed, the drag becomes a direct
			// drag and any slide stops.
			if(dragAnalyser.Frame > ShortDragMaxFrameNum
				|| Time.time - dragAnalyser.StartTime > ShortDragTime){
				isSliding = false;
			}
			else {
				//Next slide step needs higher speed than when initiate began.
				if(isSliding == true) {
					// A slow follow-up touch during a slide stops the slide without moving the
					// list.
					if(Controller.IsVerticalScroll && Mathf.Abs(dragAnalyser.RetrieveAverageFrameDelta().y) <= DragMinSpeed
						|| !Controller.IsVerticalScroll && Mathf.Abs(dragAnalyser.RetrieveAverageFrameDelta().x) <= DragMinSpeed) {
						isSliding = false;
					}
				}
				return;
			}
			
			ChangeCurrentHighlightButton(null);
			// Clamps to ±DraggingSpeedLimit: a delta of -35 with a limit of 30 becomes -30.
			if(drag_delta_x_or_y >= 0) {
				if( (drag_delta_x_or_y) > DraggingSpeedLimit ) {
					drag_delta_x_or_y = DraggingSpeedLimit;
				}
			}
			else if (drag_delta_x_or_y < 0) {
				if( (drag_delta_x_or_y) < -DraggingSpeedLimit ) {
					drag_delta_x_or_y = -DraggingSpeedLimit;
				}
			}
			
			currentFocusButton = null;
			isTightDragging = true;
			if(Controller.IsVerticalScroll) {
				PlayerDragged(new Vector2(0, drag_delta_x_or_y * PixelNormalizeRatio));
			}
			else {
				PlayerDragged(new Vector2(drag_delta_x_or_y * PixelNormalizeRatio, 0));
			}
		} // end of PlayerDragging
		/// <summary>
		/// Ends a drag. After a direct drag, the release speed is the DragAnalyser's sampled delta
		/// divided by its sample time, and a slide starts from it. After a short drag, the average
		/// speed is the total magnitude divided by the elapsed time, signed by the total axis
		/// delta: 40 units over 0.2 seconds with a negative delta gives -200. A large enough
		/// distance slides. A smaller one steps focus to a neighbour, or keeps sliding if a slide
		/// was running.
		/// </summary>
		public void PlayerEndDragging(Vector2 touchesDelta) {
			if(this.IsInteractable == false) { return ;}
			if(buttons.Count == 1) { return; }
			
			//-----
			if(isTightDragging == true) {
				isPlayerScrolling = false;
				isTightDragging = false;
				float sampleSpeed;
				float sample_delta_x_or_y;
				if(Controller.IsVerticalScroll) {
					sample_delta_x_or_y = dragAnalyser.RetrieveSampleTotalDelta().y;
					sampleSpeed = sample_delta_x_or_y / dragAnalyser.RetrieveSampleTime();
					finishDraggingStarts(new Vector2(0, sampleSpeed * PixelNormalizeRatio));
				}
				else {
					sample_delta_x_or_y = dragAnalyser.RetrieveSampleTotalDelta().x;
					sampleSpeed = sample_delta_x_or_y / dragAnalyser.RetrieveSampleTime();
					finishDraggingStarts(new Vector2(sampleSpeed * PixelNormalizeRatio, 0));
				}
				dragAnalyser = null;
				return;
			}
			// A forced focus in progress is not interrupted by a release that was never a direct
			// drag.
			if(isForceFocusButton) { return ; }
			//-----
			if(isSliding == true) {
				// A release without an analyser comes from a plain touch, which stops any slide in
				// progress.
				if(dragAnalyser == null) { //When player only clicks, there is no drag to analyse.
					isSliding = false;
				}
			}
			
			isPlayerScrolling = false;
			
			float speed = 0;
			float averageSpeed = 0;
			float distance = 0;
			
			if(dragAnalyser == null) {
				return;
			}
			
			dragAnalyser.AddFrameDelta(touchesDelta);
			distance = dragAnalyser.TotalMagnitude;
			averageSpeed = distance / (Time.time - dragAnalyser.StartTime);
			if(Controller.IsVerticalScroll) {
				if(dragAnalyser.TotalDelta.y < 0) {
					if(averageSpeed > 0) {
						averageSpeed = -averageSpeed;
					}
				}
			}
			else {
				if(dragAnalyser.TotalDelta.x < 0) {
					if(averageSpeed > 0) {
						averageSpeed = -averageSpeed;
					}
				}
			}
			speed = Mathf.Abs(distance);
			dragAnalyser = null;
			
			ChangeCurrentHighlightButton(null);
			//Slides when the drag distance reaches SlideMinDistance, otherwise focuses the neighbouring button.
			if(speed >= SlideMinDistance &&
				isForceFocusButton == false) {
				if(Controller.IsVerticalScroll) {
					finishDraggingStarts(new Vector2(0, averageSpeed * PixelNormalizeRatio));
				}
				else {
					finishDraggingStarts(new Vector2(averageSpeed * PixelNormalizeRatio, 0));
				}
				return;
			}
			else if (isSliding != true) {
				// Positive speed steps to the next button and negative to the previous one. The
				// force flag is set first, so the step cannot be cut short by the next touch.
				if(averageSpeed >= 0) {
					if(isForceFocusButton == false) {
						isForceFocusButton = true;
						FocusNextButton(true);
						return;
					}
				}
				else {
					if(isForceFocusButton == false) {
						isForceFocusButton = true;
						FocusNextButton(false);
						return;
					}
				}
			}
			// Reached while a slide is running and the drag was short, so the slide restarts with
			// the new average speed.
			if(isForceFocusButton == false) {
				if(Controller.IsVerticalScroll) {
					finishDraggingStarts(new Vector2(0, averageSpeed * PixelNormalizeRatio));
				}
				else {
					finishDraggingStarts(new Vector2(averageSpeed * PixelNormalizeRatio, 0));
				}
			}
		} // end of PlayerEndDragging
		/// <summary>
		/// Writes the current logical positions to the transforms again without moving anything.
		/// </summary>
		public void AcceptResetItemsPos() {
			ReportButtonsRealPos();
		}
		#endregion
	}
}
