/*
 * Hosts the touch layer over the 3D car-select scene. Drags on a plane and tap, scale and rotate
 * gestures are turned into the panel's public callbacks, which outside code uses to move the car
 * world. It also drives the data display for the focused car, the new-car hint, a curtain image
 * over the scene, and which buttons show in edit or race-select mode. Set wires every listener and
 * must run before any drag or gesture is reported. AcceptShowCarDetail and
 * AcceptWorldAddCarSlotFocused share currentCarID, so focusing the same car again does not replay
 * the detail animation.
 */
using UnityEngine;
using System;
using TouchScript.Gestures;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Twitchy.UI;

public class CarSelect3DWorldPanel : UIPanelView {
    #region ===event properties===

    /// <summary>
    /// For Panel External Event
    /// </summary>
    public Action<Vector2> onDrag;

    public Action<Vector2> onEndDrag;

    /// <summary>
    /// For Tap Gesture
    /// </summary>
    public Action<object, EventArgs, TapGesture> onTapped;

    /// <summary>
    /// For Scale Gesture
    /// </summary>
    public Action<object, EventArgs, ScaleGesture> onScaled;

    public Action<object, EventArgs, ScaleGesture> onScaleEnd;

    /// <summary>
    /// For Rotate Gesture
    /// </summary>
    public Action<object, EventArgs, RotateGesture> onRotated;

    public Action<object, EventArgs, RotateGesture> onRotateEnd;

    /// <summary>
    /// Raised with true once the detail display has finished opening in AcceptShowCarDetail.
    /// </summary>
    public Action<bool> carDetailAnimationEnd;

    /// <summary>
    /// For Car Name Display
    /// </summary>
    public Action<string> OnCarNameEdited;
    #endregion

    #region ===public variables===
    /// <summary>
    /// For Panel Drag
    /// </summary>
    [SerializeField]
    protected float dragSpeedMultiplier = 1;

    /// <summary>
    /// For Background change
    /// </summary>
    /// <value>The curtain original sprite.</value>
    public Sprite CurtainOriginalSprite {
        get {
            return curtainOriginalSprite;
        }
    }
    #endregion

    #region ===Protected variables===
    /// <summary>
    /// Drag plane for car scrolling
    /// </summary>
    [SerializeField]
    protected GameObject dragPlane;

    /// <summary>
    /// Back ground curtain for hide all the 3D STUFF
    /// </summary>
    protected Sprite curtainOriginalSprite;

    [SerializeField]
    protected TwitchyImageColorDynamic newCarHints;

    //Gesture related
    [SerializeField]
    protected ScaleGesture scaleGest;
    [SerializeField]
    protected RotateGesture rotateGest;
    [SerializeField]
    protected TapGesture tapGest;

    [SerializeField]
    protected SelectCarPanel_CarDataDisplay carDataDisplay;

    /// <summary>
    /// Camera point index last reported by HandleOnWorldScalingCompleted; it is passed to the hint
    /// calls and reset to 0 by AtWorldAddCar.
    /// </summary>
    protected int currentCamPoint;
    #endregion

    #region ===Private variables===
    /// <summary>
    /// Id of the car whose details are shown. Empty means none, so the next AcceptShowCarDetail
    /// always applies.
    /// </summary>
    private string currentCarID = string.Empty;

    /// <summary>
    /// True in race-select mode; in AcceptShowCarDetail it decides whether ButtonList[3], the
    /// button that ShowOrHideDataDisplay rotates, is shown and flipped.
    /// </summary>
    private bool selectMode;

    /// <summary>
    /// Set while ShowOrHideDataDisplay's animation runs, so a second call made during it is
    /// ignored.
    /// </summary>
    private bool displayAnimating;
    #endregion

    #region ===public functions===
    /// <summary>
    /// Edit mode shows internal buttons 1 and 2 and hides 4. Button 3 is left as it was, whereas
    /// SetSelectMode hides it.
    /// </summary>
    public void SetEditMode() {
        selectMode = false;
        InternalButtonAry [1].gameObject.SetActive(true);
        InternalButtonAry [2].gameObject.SetActive(true);
        InternalButtonAry[4].gameObject.SetActive(false);
        FlurryTopManager.LogEnterPage("Edit", "Select Car");
    }

    public void SetSelectMode() {
        selectMode = true;
        InternalButtonAry[1].gameObject.SetActive(false);
        InternalButtonAry[2].gameObject.SetActive(false);
        InternalButtonAry[3].gameObject.SetActive(false);
        InternalButtonAry[4].gameObject.SetActive(true);
        FlurryTopManager.LogEnterPage("Race Select", "Select Car");
    }

    /// <summary>
    /// The first replacement stores the current sprite so that CurtainOriginalSprite can later
    /// restore it; later calls keep that first stored value.
    /// </summary>
    public void SetCurtainSprite(Sprite _curtainSprite) {
        if (curtainOriginalSprite == null) {
            curtainOriginalSprite = interfaces[0].imgs[0].sprite;
        }
        interfaces[0].imgs[0].sprite = _curtainSprite;
    }

    public void SetWorldTouchable(bool touchable) {
        dragPlane.gameObject.SetActive(touchable);
    }

    /// <summary>
    /// Raises OnClickPanelButton with idx as if that button were pressed; nothing happens when
    /// there is no subscriber.
    /// </summary>
    public void ForceClickButtonEvent(int idx) {
        if (OnClickPanelButton != null) {
            OnClickPanelButton(idx);
        }
    }

    public void SetCarName(string carname) {
        carDataDisplay.SetCarName(carname);
    }

    public void AcceptShowCarDetail(RaceCarData carData, bool reload = false) {
        // The same car without reload returns early so the detail animation is not replayed;
        // reload forces a refresh.
        if (currentCarID == carData.id && !reload) return;
        currentCarID = carData.id;
        // Buttons 1 and 2 are disabled while the viewed car is the player's main car and enabled
        // for any other car.
        InternalButtonAry[1].Btn.interactable = GameDataManager.PlayerDataManager.MainCarId != carData.id;
        InternalButtonAry[2].Btn.interactable = GameDataManager.PlayerDataManager.MainCarId != carData.id;
        // The main car is not compared with itself; any other car is shown against the main car's
        // values.
        if (currentCarID == GameDataManager.PlayerDataManager.MainCarId) {
            carDataDisplay.DisableCompare();
        } else {
            carDataDisplay.SetCompareValues(GameDataManager.PlayerDataManager.GetMainRaceCarData());
        }
        carDataDisplay.AcceptDisplayValues(carData);

        ButtonList [3].gameObject.SetActive(!selectMode);

        // State 1 opens the detail display. In edit mode its button is then turned 180 degrees,
        // the same open pose that ShowOrHideDataDisplay uses.
        interfaces [1].anims [0].AcceptSetRequestedStateIndex(1, () => {
            if (!selectMode) {
                ButtonList [3].transform.eulerAngles = Vector3.forward * 180;
            }
            if (carDetailAnimationEnd != null) {
                carDetailAnimationEnd(true);
            }
        });
    }

    /// <summary>
    /// Requests the shown state (1) of the new-car hint.
    /// </summary>
    protected void showCarHint(int _camPt) {
        newCarHints.AcceptSetRequestedStateIndex(1, () => {
        });
    }

    /// <summary>
    /// Requests the hidden state (0) of the new-car hint.
    /// </summary>
    protected void hideCarHint(int _camPt) {
        newCarHints.AcceptSetRequestedStateIndex(0, () => {
        });
    }
    #endregion

    #region ===event handlings===
    protected void atDragEvent(PointerEventData _event) {
        // With more than one touch, the input belongs to the scale or rotate gestures, so the drag
        // is not forwarded. The delta is scaled: (10, 0) with a multiplier of 1.5 becomes (15, 0).
        if (Input.touchCount > 1) return;
        onDrag(_event.delta * dragSpeedMultiplier);
    }

    protected void atEndDragEvent(PointerEventData _event) {
        // Uses the same multi-touch guard, and the final delta is scaled the same way.
        if (Input.touchCount > 1) return;
        onEndDrag(_event.delta * dragSpeedMultiplier);
    }

    /// <summary>
    /// Moving the world, or starting to scale it, hides the new-car hint.
    /// </summary>
    public void HandleOnWorldMoving() {
        hideCarHint(currentCamPoint);
    }

    public void HandleOnWorldScalingStarted() {
        hideCarHint(currentCamPoint);
    }

    /// <summary>
    /// Stores where the camera settled, for later hint calls and AcceptWorldAddCarSlotFocused.
    /// </summary>
    public void HandleOnWorldScalingCompleted(int _camPoint) {
        currentCamPoint = _camPoint;
    }
    #endregion

    #region ===protected functions===

    #region ===MonoBehaviour functions===

    protected override void Set() {
        // Captures the curtain's starting sprite unless SetCurtainSprite already did.
        if (curtainOriginalSprite == null) {
            curtainOriginalSprite = interfaces[0].imgs[0].sprite;
        }

        // Drag events from the plane, and each gesture event below, are forwarded only when a
        // subscriber exists. Gesture callbacks also receive the gesture itself. Because the
        // lambdas read the public fields at call time, subscribers may be attached or changed
        // after Set.
        DragDropEventListener.Get(dragPlane).onDragEvent += atDragEvent;
        DragDropEventListener.Get(dragPlane).onEndDragEvent += atEndDragEvent;

        // car panel tap event and action
        tapGest.Tapped += (sender, e) => {
            if (onTapped != null) {
                onTapped(sender, e, tapGest);
            }
        };

        // car panel scale event and action
        scaleGest.Scaled += (sender, e) => {
            if (onScaled != null) {
                onScaled(sender, e, scaleGest);
            }
        };
        scaleGest.ScaleCompleted += (sender, e) => {
            if (onScaleEnd != null) {
                onScaleEnd(sender, e, scaleGest);
            }
        };

        // car panel rotate event and action
        rotateGest.Rotated += (sender, e) => {
            if (onRotated != null) {
                onRotated(sender, e, rotateGest);
            }
        };

        rotateGest.RotateCompleted += (sender, e) => {
            if (onRotateEnd != null) {
                onRotateEnd(sender, e, rotateGest);
            }
        };

        // Sizes the drag plane's collider height to its RectTransform. GetLocalCorners puts
        // bottom-left at [0] and top-right at [2], so a 400-unit-tall rect with a centred pivot
        // gives y values -200 and 200 and a height of 400. Width and depth keep their values.
        RectTransform scrollerRect = dragPlane.GetComponent<RectTransform>();
        Vector3 [] scrollerCorners = new Vector3[4];
        scrollerRect.GetLocalCorners(scrollerCorners);
        BoxCollider col = dragPlane.GetComponent<BoxCollider>();
        col.size = new Vector3(col.size.x, scrollerCorners [2].y - scrollerCorners [0].y, col.size.z);

        // Adds the delegate value OnCarNameEdited holds at this moment. Handlers assigned to this
        // panel's field after Set runs are not reached through carDataDisplay.
        carDataDisplay.OnCarNameEdited += OnCarNameEdited;

        base.Set();
    }

    #endregion
    #endregion

    public override void PlayViewEnterAnimation(Action callback) {
        // The curtain is deactivated only after the enter animation ends, and the caller's
        // callback runs after that.
        Action onComplete = () => {
            interfaces [0].gameObject.SetActive(false);
            if (callback != null) {
                callback();
            }
        };
        base.PlayViewEnterAnimation(onComplete);
    }

    public override void PlayViewLeaveAnimation(Action callback) {
        // Stops running panel animations, shows the curtain and collapses the detail display
        // before the base leave animation starts.
        panelChangeAnimationController.AcceptStopAllAnimation();
        interfaces [0].gameObject.SetActive(true);
        interfaces [1].anims [0].AcceptSetRequestedStateIndex(0, () => {
        });
        base.PlayViewLeaveAnimation(callback);
    }

    public void AcceptWorldAddCarSlotFocused() {
        // Clearing the id lets the next AcceptShowCarDetail run, even for the car that was shown
        // before.
        currentCarID = string.Empty;
        // Once the display has closed, the rotated button is reset to 0 degrees and hidden.
        interfaces[1].anims[0].AcceptSetRequestedStateIndex(0, () => {
            ButtonList[3].transform.eulerAngles = Vector3.zero;
            ButtonList[3].gameObject.SetActive(false);
        });
        showCarHint(currentCamPoint);
    }

    public void ShowOrHideDataDisplay() {
        // State 0 means closed. Opening shows the button first and turns it 180 degrees when done;
        // closing turns it back to 0 and keeps it visible. displayAnimating is cleared in both
        // completion callbacks.
        if (displayAnimating) {
            return;
        }
        displayAnimating = true;
        if (interfaces[1].anims[0].CurrentStateIndex == 0) {
            ButtonList[3].gameObject.SetActive(true);
            interfaces[1].anims[0].AcceptSetRequestedStateIndex(1, () => {
                ButtonList[3].transform.eulerAngles = Vector3.forward * 180;
                displayAnimating = false;
            });
        } else {
            interfaces[1].anims[0].AcceptSetRequestedStateIndex(0, () => {
                ButtonList[3].transform.eulerAngles = Vector3.zero;
                ButtonList[3].gameObject.SetActive(true);
                displayAnimating = false;
            });
        }
    }

    public void AtWorldAddCar() {
        // Sets the hint state directly instead of requesting an animated change, and restarts
        // camera point tracking at 0.
        newCarHints.CurrentStateIndex = 0;
        currentCamPoint = 0;
    }

    public void ShowOrHideCurtain(bool _isShowing, Action _callback = null) {
        // The curtain object is activated first so either animation can play. State 0 shows the
        // curtain and state 1 hides it, and the object is deactivated only after hiding. _callback
        // runs after the animation in both cases.
        interfaces[0].gameObject.SetActive(true);
        if (_isShowing) {
            interfaces[0].anims[0].AcceptSetRequestedStateIndex(0, () => {
                if (_callback != null) {
                    _callback();
                }
            });
        } else {
            interfaces[0].anims[0].AcceptSetRequestedStateIndex(1, () => {
                interfaces[0].gameObject.SetActive(false);
                if (_callback != null) {
                    _callback();
                }
            });
        }
    }

    public void DisableCarNameEdit() {
        carDataDisplay.SetCarNameEditActive(false);
    }
}
