/*
 * Drives one button in a scrolling list. It animates the button's scale and image colour when it
 * is highlighted or dehighlighted, and fades its images, texts and shadows between their original
 * and hidden colours by a visibility ratio. The owner first calls AcceptCreation or
 * AcceptCreateAsClone, which records the template colours and scale. After that it drives
 * Highlight, AcceptSetVisibilityRatio and CurrentRequestedScale. The highlight coroutines check
 * isVisible and isHighlight every frame and stop early when either changes. Progress is reported
 * through the two ratio-change delegates, and clicks reach onClick only while the button is
 * visible.
 */
namespace ListScrollerCollections {
	
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Twitchy.Math;
	
	public class ListScroller_Button : MonoBehaviour {
	
		/// <summary>
		/// Holds the x component of the template's local scale, taken by MemorizeTemplate or copied
		/// from the source in CloneWith. It is the baseline for every proportional transition time
		/// below.
		/// </summary>
		protected float originalScale 		= 1.0f;
	
		[SerializeField] protected float atFrontScale 	= 1.0f;
		[SerializeField] protected float atBackScale 	= 1.0f;
		[SerializeField] protected float highlightScale	= 1.0f;
		[SerializeField] protected float highlightMaxScale 	= 1.0f;
		/// <summary>
		/// The settle phase after the overshoot lasts this value minus highlightToMaxChangeTime;
		/// for example, 0.5 and 0.2 give a 0.3 s settle.
		/// </summary>
		[SerializeField] protected float highlightTotalChangeTime 	= 1.0f;
		[SerializeField] protected float highlightToMaxChangeTime 	= 1.0f;
		[SerializeField] protected float dehighlightChangeTime 		= 1.0f;
	
		[SerializeField] protected Color shineColor;
		protected Color originalImgsColor;
		protected Color originalTxtsColor;
		protected Color originalShadowsColor;
		[SerializeField] protected Color hiddenImgsColor;
		[SerializeField] protected Color hiddenTxtsColor;
		[SerializeField] protected Color hiddenShadowsColor;
	
		/// <summary>
		/// When true, the hidden colours contribute only their alpha and the RGB channels stay at
		/// the originals.
		/// </summary>
		[SerializeField] protected bool isHiddenColorAplhaChangeOnly = true;
		
		protected ListScroller_ButtonData buttonData;
		protected bool			isClone = false;
	
		[SerializeField] protected Button 									btn;
		[SerializeField] protected List<Image> 							imgs;
		[SerializeField] protected List<Text> 							txts;
		[SerializeField] protected List<Shadow> shadows;
	
		protected bool isHighlight 			= false;
		/// <summary>
		/// True only while BecomingHighlightedWithCurrentRequestedScale owns the transform, so
		/// outside writes to CurrentRequestedScale don't snap the scale mid-animation.
		/// </summary>
		protected bool isForceScaling 	= false;
		protected bool isVisible				= false;
		protected bool isTransparent		= false;
		protected bool isShine 					= false;
	
		protected Vector3 	currentScale;
		protected Color imgsColor;
		protected Color txtsColor;
		protected Color shadowsColor;
		
		protected float				currentRequestedScale				= 1.0f;
		
		protected float				currentHighlightRatio				= 0.0f;
		protected float 			currentVisiblityRatio 			= 1.0f;
		
		protected ListScroller_Button 	clonedFrom;
		
		public Delegate.GameObjectDelegate onClick;
		public Delegate.GameObjectDelegate onHighlighted;
		
		public Delegate.VoidDelegate onChange_CurrentHighlightRatio;
		
		public Delegate.VoidDelegate onChange_CurrentVisibilityRatio;
		
		//Getters
		public float OriginalScale { get { return originalScale; } }
		public float AtFrontScale { get { return atFrontScale; } }
		public float AtBackScale { get { return atBackScale; } }
		public float HighlightScale { get { return highlightScale; } }
		public float HighlightMaxScale { get { return highlightMaxScale; } }
		public float HighlightTotalChangeTime { get { return highlightTotalChangeTime; } }
		public float HighlightToMaxChangeTime { get { return highlightToMaxChangeTime; } }
		public float DehighlightChangeTime { get { return dehighlightChangeTime; } }
		public Color ShineColor { get { return shineColor; } }
		public Color OriginalImgsColor { get { return originalImgsColor; } }
		public Color OriginalTxtsColor { get { return originalTxtsColor; } }
		public Color OriginalShadowsColor { get { return originalShadowsColor; } }
		public Color HiddenImgsColor { get { return hiddenImgsColor; } }
		public Color HiddenTxtsColor { get { return hiddenTxtsColor; } }
		public Color HiddenShadowsColor { get { return hiddenShadowsColor; } }
		public ListScroller_ButtonData ButtonData { get { return buttonData; } }
		public bool IsClone { get { return isClone; } }
		public Button Btn { get { return btn; } }
		public List<Image> Imgs { get { return imgs; } }
		public List<Text> Txts { get { return txts; } }
		public List<Shadow> Shadows { get { return shadows; } }
		public bool IsHighlight { get { return isHighlight; } }
		public bool IsVisible { get { return isVisible; } }
		/// <summary>
		/// The value is always stored, even while scaling is forced, because the running coroutine
		/// re-reads it every frame to move toward it.
		/// </summary>
		public float CurrentRequestedScale { 
			get { return currentRequestedScale; } 
			set {
				currentRequestedScale = value;
				if (isForceScaling == false) {
					CurrentScale = VectorCollection.FloatToVector3( currentRequestedScale );
				}
			}
		}
		/// <summary>
		/// A zero cached vector counts as unset, so the getter reloads it from the transform. The
		/// setter writes through to localScale.
		/// </summary>
		public Vector3 CurrentScale { 
			get { 
				if (currentScale == Vector3.zero) {
					currentScale = this.transform.localScale;
				}
				return currentScale; 
			} 
			set {
				currentScale = value;
				this.transform.localScale = currentScale;
			} 
		}
		public ListScroller_Button ClonedFrom { get { return clonedFrom; } }
		/// <summary>
		/// Color.clear counts as unset, and the getter then caches the first image's colour. The
		/// setter paints every image in the list.
		/// </summary>
		public Color ImgsColor { 
			get { 
				if (imgsColor == Color.clear && imgs.Count > 0) {
					imgsColor = imgs[0].color;
				}
				return imgsColor; 
			} 
			set {
				imgsColor = value;
				int i;
				for (i = 0; i < imgs.Count; i++) {
					imgs[i].color = imgsColor;
				}
			} 
		}
		/// <summary>
		/// Uses the same lazy caching as ImgsColor, applied to the text components.
		/// </summary>
		public Color TxtsColor { 
			get { 
				if (txtsColor == Color.clear && txts.Count > 0) {
					txtsColor = txts[0].color;
				}
				return txtsColor; 
			}
			set {
				txtsColor = value;
				int i;
				for (i = 0; i < txts.Count; i++) {
					txts[i].color = txtsColor;
				}
			}   
		}
		/// <summary>
		/// Uses the same lazy caching, but reads and writes the Shadow effectColor rather than a
		/// graphic colour.
		/// </summary>
		public Color ShadowsColor { 
			get { 
				if (shadowsColor == Color.clear && shadows.Count > 0) {
					shadowsColor = shadows[0].effectColor;
				}
				return shadowsColor; 
			}
			set {
				shadowsColor = value;
				int i;
				for (i = 0; i < shadows.Count; i++) {
					shadows[i].effectColor = shadowsColor;
				}
			}   
		}
		/// <summary>
		/// Setting this reapplies the interpolated colours through SetVisibilityRatio, so it stays
		/// protected and is written only by AcceptSetVisibilityRatio.
		/// </summary>
		public float CurrentVisibilityRatio { 
			get { return currentVisiblityRatio; } 
			protected set {
				currentVisiblityRatio = value;
				SetVisibilityRatio( currentVisiblityRatio );
			}
		}
		public float CurrentHighlightRatio { get { return currentHighlightRatio; } }
		
		
		/// <summary>
		/// Phase one moves from the current scale to HighlightMaxScale with smoothing, while the
		/// image colour blends toward ShineColor. Its duration is scaled by the remaining distance:
		/// with a to-max time of 0.2, a max of 1.2, an original of 1.0 and a current scale of 1.1,
		/// it takes 0.2*(0.1/0.2)=0.1 s. Phase two then settles from the max down to
		/// HighlightScale.
		/// </summary>
		protected IEnumerator BecomingHighlighted( bool isBecomingHighlighted ) {
			Vector3 	startScale = currentScale;
			// The colour blend always starts from the template colour, not from the colour
			// currently shown.
			Color 		startColor = originalImgsColor;
			
			Vector3 	newScale;
			float 		transitionTime;
			Color 		newColor;
			if (isBecomingHighlighted) {
				newScale = new Vector3( HighlightMaxScale, HighlightMaxScale, HighlightMaxScale );
				transitionTime = HighlightToMaxChangeTime * ((HighlightMaxScale - startScale.x) / (HighlightMaxScale - OriginalScale));
				newColor = ShineColor;
			} else {
				newScale = new Vector3( originalScale, originalScale, originalScale );
				transitionTime = DehighlightChangeTime * ((startScale.x - OriginalScale) / (HighlightScale - OriginalScale));
				newColor = OriginalImgsColor;
			}
			float 	startTime = Time.time;
			
			float timePassed = 0.0f;
			while (timePassed < transitionTime) {
				float completionRatio = (Time.time - startTime) / transitionTime;
				SetCurrentHighlightRatioWithCompletionRatio( completionRatio );
				
				// When the button is hidden mid-animation, it snaps back to the template scale and
				// colour and reports completion.
				if (isVisible == false) {
					CurrentScale = new Vector3( OriginalScale, OriginalScale, OriginalScale );
					SetCurrentHighlightRatioWithCompletionRatio( 1.0f );
					ImgsColor = OriginalImgsColor;
					yield break;
				}
				// A later Highlight call has reversed the state, so this coroutine stops and
				// leaves the newer one to animate.
				if (isHighlight != isBecomingHighlighted) {
					SetCurrentHighlightRatioWithCompletionRatio( 1.0f );
					yield break;
				}
				float ratio = MathGeneral.Smooth( startScale.x, newScale.x, completionRatio );
				CurrentScale = new Vector3( ratio, ratio, ratio );
				ImgsColor = new Color( Mathf.Lerp( startColor.r, newColor.r, completionRatio ),
							   	  Mathf.Lerp( startColor.g, newColor.g, completionRatio ),
								  Mathf.Lerp( startColor.b, newColor.b, completionRatio ),
								  Mathf.Lerp( startColor.a, newColor.a, completionRatio ) );
								  
				yield return null;
				timePassed += Time.deltaTime;
			}
			// The last frame's ratio is below 1, so the exact targets are set here.
			CurrentScale = newScale; ImgsColor = newColor;
			
			// Only the scale changes in this phase, and the image colour stays at ShineColor.
			if (isBecomingHighlighted) {
				float settleTransitionTime = HighlightTotalChangeTime - HighlightToMaxChangeTime;
				
				startScale = new Vector3( HighlightMaxScale, HighlightMaxScale, HighlightMaxScale );
				newScale = new Vector3( HighlightScale, HighlightScale, HighlightScale );
				startTime = Time.time;
				
				timePassed = 0.0f;
				while (timePassed < settleTransitionTime) {
					float completionRatio = (Time.time - startTime) / settleTransitionTime;
					if (isVisible == false) {
						CurrentScale = new Vector3( OriginalScale, OriginalScale, OriginalScale );
						ImgsColor = OriginalImgsColor;
						yield break;
					}
					if (isHighlight != isBecomingHighlighted) {
						yield break;
					}
					float ratio = MathGeneral.Smooth( startScale.x, newScale.x, completionRatio );
					CurrentScale = new Vector3( ratio, ratio, ratio );					  
					yield return null;
					timePassed += Time.deltaTime;
				}
				CurrentScale = newScale;
			} else {
				CurrentScale = newScale; ImgsColor = newColor;
			}
			
			// This fires only when the coroutine runs to its end; the early exits above skip it.
			if (onHighlighted != null) {
				onHighlighted( this.gameObject );
			}
			SetCurrentHighlightRatioWithCompletionRatio( 1.0f );
		}
		
		/// <summary>
		/// Maps animation progress to a 0..1 highlight ratio that rises with progress while
		/// highlighted and falls while not, then clamps it. For example, dehighlighting at
		/// completion 0.3 reports 0.7. Non-interactable buttons never update the ratio.
		/// </summary>
		protected void SetCurrentHighlightRatioWithCompletionRatio( float _completionRatio ) {
			
			if (buttonData.isInteractable == false) {
				return;
			}
			
			float newValue = 1.0f;
			if (IsHighlight == true) {
				newValue = _completionRatio;
			} else {
				newValue = 1.0f - _completionRatio;
			}
			if (newValue > 1.0f) {
				newValue = 1.0f;
			} else if (newValue < 0.0f) {
				newValue = 0.0f;
			}
			
			currentHighlightRatio = newValue;
			Delegate.SafeCall( onChange_CurrentHighlightRatio );
		}
		
		/// <summary>
		/// Highlight uses this path for dehighlighting. The scale moves linearly toward
		/// CurrentRequestedScale, which is re-read each frame so the list can keep moving the
		/// target. The duration is proportional to the scale gap: a dehighlight time of 0.3 from
		/// 1.2 to 1.0, with a max of 1.2 and an original of 1.0, gives 0.3 s.
		/// </summary>
		protected IEnumerator BecomingHighlightedWithCurrentRequestedScale( bool isBecomingHighlighted ) {
			
			// Every exit path below clears this flag again, so direct scale requests resume after
			// the animation.
			isForceScaling = true;
			
			Vector3 	startScale = currentScale;
			Color 		startColor = originalImgsColor;
			
			Vector3 newScale = new Vector3( CurrentRequestedScale, CurrentRequestedScale, CurrentRequestedScale );			
			Color 		newColor;
						
			float scaleTransitionTime;
			if (isBecomingHighlighted) {
				newColor = ShineColor;
				scaleTransitionTime = HighlightTotalChangeTime * (Mathf.Abs(newScale.x - startScale.x) / (HighlightMaxScale - OriginalScale));
			} else {				
				newColor = OriginalImgsColor;
				scaleTransitionTime = DehighlightChangeTime * (Mathf.Abs(newScale.x - startScale.x) / (HighlightMaxScale - OriginalScale));
			}
			
			float originalTransitionTime = scaleTransitionTime;
			
			float scaleStartTime = Time.time;
			float colorStartTime = Time.time;
			
			// A zero gap means the button is already at the requested scale, so it snaps at once.
			if (originalTransitionTime > 0) {
				float timePassed = 0.0f;
				// The loop runs for twice the duration. Vector3.Lerp clamps its ratio, so in the
				// second half the scale just follows the moving requested scale.
				while (timePassed < originalTransitionTime * 2.0f) {
					
					float scaleCompletionRatio = (Time.time - scaleStartTime) / scaleTransitionTime;
					float colorCompletionRatio = (Time.time - colorStartTime) / originalTransitionTime;
					
					SetCurrentHighlightRatioWithCompletionRatio( colorCompletionRatio );
					
					if (isVisible == false) {
						CurrentScale = new Vector3( CurrentRequestedScale, CurrentRequestedScale, CurrentRequestedScale );
						SetCurrentHighlightRatioWithCompletionRatio( 1.0f );
						ImgsColor = OriginalImgsColor; 
						isForceScaling = false;
						yield break;
					}
					if (isHighlight != isBecomingHighlighted) {
						SetCurrentHighlightRatioWithCompletionRatio( 1.0f );
						isForceScaling = false;
						yield break;
					}
					
					newScale = new Vector3( CurrentRequestedScale, CurrentRequestedScale, CurrentRequestedScale );
					
					CurrentScale = Vector3.Lerp( startScale, newScale, scaleCompletionRatio );
					// The colour changes only during the first half, while its ratio is below 1.
					if (colorCompletionRatio < 1.0f) {
						ImgsColor = new Color( Mathf.Lerp( startColor.r, newColor.r, colorCompletionRatio ),
										Mathf.Lerp( startColor.g, newColor.g, colorCompletionRatio ),
										Mathf.Lerp( startColor.b, newColor.b, colorCompletionRatio ),
										Mathf.Lerp( startColor.a, newColor.a, colorCompletionRatio ) );
					}
					yield return null;
					timePassed += Time.deltaTime;
				}
			} else {
				CurrentScale = newScale; ImgsColor = newColor; 
			}
			SetCurrentHighlightRatioWithCompletionRatio( 1.0f );
			
			isForceScaling = false;
		}	
		
		/// <summary>
		/// Records the first image, text and shadow colours as the originals, and the x scale as
		/// originalScale. An empty list leaves the matching original at its default.
		/// </summary>
		protected void MemorizeTemplate() {
			if (imgs.Count > 0) {
				originalImgsColor = imgs[0].color;
			}
			if (txts.Count > 0) {
				originalTxtsColor = txts[0].color;
			}
			if (shadows.Count > 0) {
				originalShadowsColor = shadows[0].effectColor;
			}
			originalScale = this.transform.localScale.x;
			currentScale = this.transform.localScale;
		}

		/// <summary>
		/// Fills the first text and the first image's sprite from the button data and renames the
		/// GameObject after the text. The sprite is replaced only when the data supplies one.
		/// </summary>
		protected void Set() {
			
			MemorizeTemplate();
			
			if (txts.Count > 0) {
				txts[0].text = ButtonData.Text;
			}
			if (ButtonData.Spr != null && imgs.Count > 0) {
				imgs[0].sprite = ButtonData.Spr;
			}
			this.gameObject.name = ButtonData.Text;		
		}
		
		protected void SetNoninteractable () {
			btn.interactable = false;
		}
		
		/// <summary>
		/// Takes the data reference and template values from the source button rather than from its
		/// own components, so clones fade toward the same original colours and scale.
		/// </summary>
		protected void CloneWith( ListScroller_Button _clonedFrom ) {
			isClone = true;
			clonedFrom = _clonedFrom;
			buttonData = _clonedFrom.ButtonData;
			
			if (txts.Count > 0) {
				txts[0].text = ButtonData.Text;
			}
			if (ButtonData.Spr != null && imgs.Count > 0) {
				imgs[0].sprite = ButtonData.Spr;
			}
			this.gameObject.name = ButtonData.Text;
			
			originalImgsColor = ClonedFrom.OriginalImgsColor;
			originalTxtsColor = ClonedFrom.OriginalTxtsColor;
			originalShadowsColor = ClonedFrom.OriginalShadowsColor;
			originalScale = ClonedFrom.OriginalScale;
		}
	
		/// <summary>
		/// buttonData must be assigned this way before Highlight runs, because Highlight reads its
		/// isInteractable flag. The Button is disabled only when one is assigned.
		/// </summary>
		public void AcceptCreation( ListScroller_ButtonData _buttonData) {
			if (_buttonData.isInteractable == false && btn != null) {
				SetNoninteractable();
			}
		 	buttonData = _buttonData;
			Set();
		}
		
		
		public void AcceptCreateAsClone( ListScroller_Button _clonedFrom ) {
			CloneWith( _clonedFrom );
		}
		
		/// <summary>
		/// Requests that are non-interactable or repeat the current state are ignored. The flag is
		/// set before the coroutine starts, so any coroutine already running sees the reversal and
		/// exits.
		/// </summary>
		public void Highlight( bool isBecomingHighlighted ) {
			
			if (buttonData.isInteractable == false) {
				return;
			}
			
			if (isHighlight == isBecomingHighlighted) {
				return;
			}
			isHighlight = isBecomingHighlighted;
			if (isHighlight == true) {
				StartCoroutine( BecomingHighlighted( isBecomingHighlighted ) );
			} else {
				StartCoroutine( BecomingHighlightedWithCurrentRequestedScale( isBecomingHighlighted ) );
			}
		}
		
		
		/// <summary>
		/// A ratio at or below 0 hides the button. A ratio between 0 and 1 makes it partly visible
		/// and clears isHighlight, which ends any running highlight coroutine. A ratio of 1 or more
		/// is clamped, so 1.5 becomes 1.
		/// </summary>
		public void AcceptSetVisibilityRatio( float _ratio ) {
			
			if (_ratio <= 0.0f) {
				isVisible = false;
				isTransparent = false;
			} else if (_ratio < 1.0f) {
				isVisible = true;
				isHighlight = false;
				isTransparent = true;
			} else {
				_ratio = 1.0f;
				isVisible = true;
				isTransparent = false;
			}
			
			CurrentVisibilityRatio = _ratio;
		}
		
		/// <summary>
		/// Each channel is set to hidden + (original − hidden) × ratio. With alpha-only hiding, an
		/// original alpha of 1, a hidden alpha of 0.2 and a ratio of 0.5, this gives 0.2 + 0.8×0.5
		/// = 0.6.
		/// </summary>
		protected void SetVisibilityRatio( float _ratio ) {
			
			Vector4 originalImgsColorVector = originalImgsColor.ConvertColorToVector4();
			Vector4 originalTxtsColorVector = originalTxtsColor.ConvertColorToVector4();
			Vector4 originalShadowsColorVector = originalShadowsColor.ConvertColorToVector4();
			Vector4 hiddenImgsColorVector = Vector4.zero;
			Vector4 hiddenTxtsColorVector = Vector4.zero;
			Vector4 hiddenShadowsColorVector = Vector4.zero;
			
			if (isHiddenColorAplhaChangeOnly == true) {
				hiddenImgsColorVector = new Vector4( originalImgsColor.r, originalImgsColor.g, originalImgsColor.b, hiddenImgsColor.a );
				hiddenTxtsColorVector = new Vector4( originalTxtsColor.r, originalTxtsColor.g, originalTxtsColor.b, hiddenTxtsColor.a );
				hiddenShadowsColorVector = new Vector4( originalShadowsColor.r, originalShadowsColor.g, originalShadowsColor.b, hiddenShadowsColor.a );
			} else {
				hiddenImgsColorVector = hiddenImgsColor.ConvertColorToVector4();
				hiddenTxtsColorVector = hiddenTxtsColor.ConvertColorToVector4();
				hiddenShadowsColorVector = hiddenShadowsColor.ConvertColorToVector4();
			}
			
			Vector4 imgsColorDifferenceVector = (originalImgsColorVector - hiddenImgsColorVector) * _ratio;
			Vector4 txtsColorDifferenceVector = (originalTxtsColorVector - hiddenTxtsColorVector) * _ratio;
			Vector4 shadowsColorDifferenceVector = (originalShadowsColorVector - hiddenShadowsColorVector) * _ratio;
			
			Color setImgsColor = (hiddenImgsColorVector + imgsColorDifferenceVector).ConvertVector4ToColor();
			Color setTxtsColor = (hiddenTxtsColorVector + txtsColorDifferenceVector).ConvertVector4ToColor();
			Color setShadowsColor = (hiddenShadowsColorVector + shadowsColorDifferenceVector).ConvertVector4ToColor();
			
			// While highlighted, the colours are not applied, so the highlight colouring isn't
			// overwritten. The delegate below still fires.
			if (isHighlight == false) {
				ImgsColor = setImgsColor;
				TxtsColor = setTxtsColor;
				ShadowsColor = setShadowsColor;
			}
			
			Delegate.SafeCall( onChange_CurrentVisibilityRatio );
		}
		
		/// <summary>
		/// Clicks on a hidden button are dropped.
		/// </summary>
		public void HandleOnClick() {
			if (onClick != null && isVisible == true) {
				onClick( this.gameObject );
			}
		}
	}
}
