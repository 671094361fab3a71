/*
 * Builds and drives the car customizing room as a singleton that Awake registers. It creates the
 * editable model car and its UI wrapper from prefab fields, hands part mount, unmount and
 * selection requests to CarManager and ModelCar, and moves the camera between CustomizingRoom
 * camera points, either instantly or with eased tweens. Static helpers work on a car stored as a
 * string dictionary keyed by EditablePartTypeEnum names: they check chassis compatibility, list
 * locked part slots, build random or empty car data, judge raceability, list missing parts and
 * cascade unmounts. CreateModelCarRoom should run before the part and camera methods, since it
 * fills customModelCar and rebinds targetCamTransform.
 */
using System;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Animation;
using Twitchy.Localization;
using UnityEngine;

/**
 * in charge of:
 * - Room initialization (cam pos, head, etc.)
 * - Car selection view (unchangable car)
 * - Creating cars (Car /w UIInterface)
 * - Delete own cars
 * - Camera manipulation (LookAt/MoveTo, etc.)
 * - Mountpoint & mountpoint preview handling
 * - Missing core car parts detection (useCase: disable "Try" button)
 */
public class CarRoomController : TwitchySingleton<CarRoomController> {
    /// <summary>
    /// Prefabs. CreateModelCar, CreateModelCarUIInterface and CreateCarSelectList instantiate the
    /// car prefabs, and the static factories instantiate the two world prefabs through the
    /// singleton instance.
    /// </summary>
    [SerializeField]
    protected ModelCar prf_modelCar;
    [SerializeField]
    protected ModelCarUIInterface prf_modelCarUIInterface;
    [SerializeField]
    protected CarSelect3DWorld prf_carSelect3DWorld;
    [SerializeField]
    protected PvpWorld prf_pvpWorld;

    /// <summary>
    /// Transform that every camera method moves. CreateModelCarRoom overwrites it with the main
    /// camera's transform, so any value assigned in the inspector only lasts until that call.
    /// </summary>
    [SerializeField]
    protected Transform targetCamTransform;
    /// <summary>
    /// LookAtPoint, and the instant branch of LookAtFreely, reorder this camera's depth against
    /// targetCamUnselect: 15 and 14 for PlayerInfo, otherwise 0 and -1, so targetCam always renders
    /// one step above the other.
    /// </summary>
    [SerializeField]
    protected Camera targetCam;
    [SerializeField]
    protected Camera targetCamUnselect;

    /// <summary>
    /// The single editable car that every part method acts on. CreateModelCarRoom creates it only
    /// while this field is null, so a car assigned in the inspector is kept and never duplicated.
    /// </summary>
    [SerializeField]
    protected ModelCar customModelCar;
    [SerializeField]
    protected ModelCarUIInterface customModelCarUIInterface;
    /// <summary>
    /// Supplies the camera points used by the look methods, and its local position places new
    /// CarSelectList objects.
    /// </summary>
    [SerializeField]
    private CustomizingRoom customRoom;

    /// <summary>
    /// delta Pos, to remove confusion for magic numbers
    /// </summary>
    [SerializeField]
    protected Vector3 modelCarInterfacePosDelta;

    public ModelCar CustomModelCar { get { return this.customModelCar; } }
    public ModelCarUIInterface CustomModelCarUIInterface { get { return this.customModelCarUIInterface; } }
    public CustomizingRoom CustomRoom { get { return customRoom; } }

    /// <summary>
    /// Returns the base singleton field, which stays empty until Awake has called
    /// EstablishTwitchySingleton.
    /// </summary>
    public static CarRoomController Instance {
        get {
            return instance;
        }
    }

    private void Awake () {
        EstablishTwitchySingleton(this);
    }

    /// <summary>
    /// Toggles the UI interface object rather than the car itself. The null check makes this a
    /// no-op before CreateModelCarRoom has run.
    /// </summary>
    public void SetCustomCarVisible (bool visible) {
        if (customModelCarUIInterface != null) {
            customModelCarUIInterface.gameObject.SetActive (visible);
        }
    }

    /// <summary>
    /// Potongan2 yg kudu diinitiate dulu (?), camera, etc
    /// </summary>
    public void CreateModelCarRoom () {
        // Rebinds the camera on every call, even when the car already exists, so later camera
        // moves always act on the current main camera.
        targetCamTransform = Camera.main.transform;

        if (customModelCar == null) {
            customModelCar = CreateModelCar ();
            customModelCarUIInterface = CreateModelCarUIInterface (customModelCar);

            // Adds the inspector delta to the car's spawned local position. Because this runs only
            // on first creation, the delta is never applied twice.
            customModelCar.transform.localPosition += this.modelCarInterfacePosDelta;
            // Parents the interface to this controller and zeroes its position. LookAt and
            // LookAtFreely zero it again later, so this origin is its resting place.
            customModelCarUIInterface.transform.SetParent (this.transform);
            customModelCarUIInterface.transform.localPosition = Vector3.zero;
            // Registers the car with the interface's rotation component so the car turns with it.
            // The prefab must carry TwitchySimple360Rotation, because a missing component makes
            // GetComponent return null and this line throw.
            customModelCarUIInterface.GetComponent<TwitchySimple360Rotation> ().Items.Add (customModelCar.gameObject);
        }
    }
    /// <param name="_editablePartType"></param>
    /// <param name="partsId"></param>
    /// <param name="stickerId"></param>
    public void SetCarPart (EditablePartTypeEnum _editablePartType, string partsId, string stickerId = "", Action _callback = null) {
        // Routes to the matching CarManager setter. Only body receives stickerId. Values with no
        // case fall to default and do nothing, so the callback is never passed on for them.
        switch (_editablePartType) {
            case EditablePartTypeEnum.body:
                CarManager.SetBody (CustomModelCar, partsId, stickerId, _callback) ;
                break;
            case EditablePartTypeEnum.chassis:
                CarManager.SetChassis (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.motor:
                CarManager.SetMotor (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.gearset:
                CarManager.SetGearset (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.wheel:
                CarManager.SetWheel (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.tire:
                CarManager.SetTire (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.frontstay:
                CarManager.SetFrontStay (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.midstay:
                CarManager.SetMidStay (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.rearstay:
                CarManager.SetRearStay (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.frontroller:
                CarManager.SetFrontRoller (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.midroller:
                CarManager.SetMidRoller (this.CustomModelCar, partsId, _callback) ;
                break;
            case EditablePartTypeEnum.rearroller:
                CarManager.SetRearRoller (this.CustomModelCar, partsId, _callback) ;
                break;
            default:
                break;
        }
    }

    public void UnmountCarPart (EditablePartTypeEnum _editablePartType) {
        // Works on the live car only. The dictionary form of a car is cleared separately through
        // UnmountCarDataParts.
        CarManager.UnmountParts (this.CustomModelCar, _editablePartType);
    }

    /// <summary>
    /// Passes Body and RRRoller as the two bounds, the same first/last pattern SelectCarPart uses
    /// for groups such as FLWheel to BRWheel, and then hides the engine.
    /// </summary>
    public void SelelctAllCarPart () {
        if (CustomModelCar != null) {
            this.customModelCar.SelectPart (PartsID.Body, PartsID.RRRoller);
            this.customModelCar.HideEngine ();
        }
    }

    public void DeselectAllCarPart () {
        if (CustomModelCar != null) {
            CustomModelCar.DeselectParts ();
        }
    }

    /// <summary>
    /// Part types with two or four pieces pass the first and last PartsID of the group, and single
    /// parts pass the same ID twice. Unlike the select-all and deselect-all methods, this has no
    /// null guard, and it throws for any unlisted enum value.
    /// </summary>
    public void SelectCarPart (EditablePartTypeEnum carPartsType) {
        ModelCar customModelCar = this.CustomModelCar;

        switch (carPartsType) {
            case EditablePartTypeEnum.body:
                customModelCar.SelectPart (PartsID.Body, PartsID.Body);
                break;
            case EditablePartTypeEnum.chassis:
                customModelCar.SelectPart (PartsID.Chassis, PartsID.Chassis);
                break;
            case EditablePartTypeEnum.motor:
                customModelCar.SelectPart (PartsID.Motor, PartsID.Motor);
                break;
            case EditablePartTypeEnum.gearset:
                customModelCar.SelectPart (PartsID.Gearset, PartsID.Gearset);
                break;
            case EditablePartTypeEnum.wheel:
                customModelCar.SelectPart (PartsID.FLWheel, PartsID.BRWheel);
                break;
            case EditablePartTypeEnum.tire:
                customModelCar.SelectPart (PartsID.FLTire, PartsID.BRTire);
                break;
            case EditablePartTypeEnum.frontstay:
                customModelCar.SelectPart (PartsID.FrontStay, PartsID.FrontStay);
                break;
            case EditablePartTypeEnum.midstay:
                customModelCar.SelectPart (PartsID.MidStay, PartsID.MidStay);
                break;
            case EditablePartTypeEnum.rearstay:
                customModelCar.SelectPart (PartsID.RearStay, PartsID.RearStay);
                break;
            case EditablePartTypeEnum.frontroller:
                customModelCar.SelectPart (PartsID.FLRoller, PartsID.FRRoller);
                break;
            case EditablePartTypeEnum.midroller:
                customModelCar.SelectPart (PartsID.MLRoller, PartsID.MRRoller);
                break;
            case EditablePartTypeEnum.rearroller:
                customModelCar.SelectPart (PartsID.RLRoller, PartsID.RRRoller);
                break;
            default:
                throw new ArgumentOutOfRangeException ();
        }
    }

    /// <summary>
    /// Moves the camera first and then selects the part. Its default time is 0.5, so the camera
    /// tweens, while LookToParts' own default of 0 snaps it.
    /// </summary>
    public void SelectAndLookAtCarPart (EditablePartTypeEnum carPartsType, float _time = 0.5f, Vector2 _lookAtPixelPos = default (Vector2)) {
        Instance.LookToParts (carPartsType, _time, _lookAtPixelPos);
        SelectCarPart (carPartsType);
    }

    /// <summary>
    /// Each call makes a new root-level instance. The caller owns it and can release it through
    /// DestroyCar.
    /// </summary>
    public ModelCar CreateModelCar () {
        ModelCar car = Instantiate (this.prf_modelCar);

        return car;
    }

    public ModelCarUIInterface CreateModelCarUIInterface (ModelCar _modelCar) {
        ModelCarUIInterface carUI = Instantiate (this.prf_modelCarUIInterface);
        carUI.SetModelCar (_modelCar);

        return carUI;
    }

    /// <summary>
    /// Unity's Destroy is deferred to the end of the frame, so the object is still reachable for
    /// the rest of this frame.
    /// </summary>
    public void DestroyCar (GameObject _car) {
        Destroy (_car);
    }

    /// <summary>
    /// for cars kinda owned
    /// </summary>
    /// <param name="numOfCar"></param>
    /// <returns></returns>
    public CarSelectList CreateCarSelectList (int numOfCar) {
        // The new object has no parent, so setting its local position places it at the room's
        // local coordinates treated as world coordinates.
        GameObject carSelectListGo = new GameObject ("CarSelectList");
        carSelectListGo.transform.localPosition = this.customRoom.transform.localPosition;
        CarSelectList carSelectList = carSelectListGo.AddComponent<CarSelectList> ();

        // Passes the Select point's local position and angles, not world values, so the list lays
        // itself out from those raw numbers.
        Transform selectCameraPoint = this.customRoom.GetCameraPoint (CustomizingRoom.CameraPointID.Select);
        carSelectList.CreateCarListWithCameraPoint (numOfCar, this.prf_modelCarUIInterface, selectCameraPoint.localPosition, selectCameraPoint.localEulerAngles);
        return carSelectList;
    }

    public void ShowCar () {
        // Unity's implicit bool check is also false for a destroyed object, so this returns early
        // both before creation and after the object has been destroyed.
        if (!customModelCarUIInterface) {
            return;
        }

        customModelCarUIInterface.gameObject.SetActive (true);
    }

    public void HideCar () {
        if (!customModelCarUIInterface) {
            return;
        }

        customModelCarUIInterface.gameObject.SetActive (false);
    }

    /// <summary>
    /// Computes a camera pose at the part's camera point that aims slightly off the part, so the
    /// part shows near a chosen screen pixel instead of the centre. The main camera is borrowed
    /// only for the calculation and is then restored.
    /// </summary>
    public void LookToParts (EditablePartTypeEnum _id, float time = 0f, Vector2 _lookAtPixelPos = default (Vector2)) {
        // position
        Transform cameraPoint = this.customRoom.GetPartsCameraPoint (_id);

        // look at
        Transform partTransform = this.customModelCar.GetPart (ConvertEditablePartTypeNameToLookablePartID (_id)).CacheTransform;

        //==COPY STATIC and PARENT DATA==
        // to get the looking at position
        Transform copyObjectTransform = Instantiate (cameraPoint);
        copyObjectTransform.position = cameraPoint.position;
        copyObjectTransform.eulerAngles = cameraPoint.eulerAngles;

        // store current camera state //
        Vector3 storedPosition = this.targetCamTransform.position;
        // Saves the real camera pose, because the next steps move the camera temporarily and the
        // tween must start from where the camera actually was.
        Vector3 storedEuler = this.targetCamTransform.eulerAngles;

        Vector3 targetToLookPos = partTransform.position;

        // do a look_at to get the target_to_look_pos
        this.targetCamTransform.position = cameraPoint.position;
        // Places the camera at the point and aims it at the part, so that the distance below is
        // measured from the point.
        this.targetCamTransform.LookAt (partTransform.position);

        // calculate the distance, pixel rearrange in 3d world space
        float distBetweenCamAndLookTarget = Vector3.Distance (this.targetCamTransform.position, partTransform.position);
        // The pixel converts to a world point at the camera-to-part depth using Main3DCamera. The
        // temporary pose set above only affects this conversion when Main3DCamera is the camera on
        // targetCamTransform. The default pixel (0,0) is the bottom-left corner of the screen, not
        // its centre.
        targetToLookPos = MainUIController.Instance.Main3DCamera.ScreenToWorldPoint (new Vector3 (_lookAtPixelPos.x, _lookAtPixelPos.y, distBetweenCamAndLookTarget));
        // Mirrors the pixel's world point through the part, which gives 2·part − pixelPoint. For
        // example, a part at (0,0,0) and a pixel point at (1,0,0) give a look target of (-1,0,0),
        // which pushes the part toward the pixel's side of the view.
        targetToLookPos = (partTransform.position - (targetToLookPos - partTransform.position));

        // restore camera state //
        this.targetCamTransform.position = storedPosition;
        // Puts the camera back before anything is visible, so the calculation leaves no jump on
        // screen.
        this.targetCamTransform.eulerAngles = storedEuler;

        // if have to do both positioning and rotation, use unmanaged objects so it won't mess with the Camera Parent PRS
        copyObjectTransform.LookAt (targetToLookPos);
        Vector3 targetPosition = copyObjectTransform.position;
        // Adds the camera point's own angles to the clone's look-at angles. For example, a clone
        // at (10,20,0) and a point at (0,5,0) give a target of (10,25,0).
        Vector3 targetRotation = copyObjectTransform.eulerAngles + cameraPoint.eulerAngles;

        // The needed values have already been copied out, so the clone can go. Its destruction is
        // deferred to the end of the frame.
        Destroy (copyObjectTransform.gameObject);

        // Only an exact zero snaps, and it snaps to the plain camera point pose, ignoring the
        // computed look target and the pixel. A negative time takes the tween branch.
        if (time == 0f) {
            this.targetCamTransform.position = cameraPoint.position;
            this.targetCamTransform.eulerAngles = cameraPoint.eulerAngles;
        } else {
            // Cancels any running tweens on the camera so the new move and rotation do not compete
            // with earlier ones.
            TweenBridge.cancel (this.targetCamTransform.gameObject);
            TweenBridge.move (this.targetCamTransform.gameObject, targetPosition, time)
                .setEase (LeanTweenType.easeInOutCirc);
            TweenBridge.rotate (this.targetCamTransform.gameObject, targetRotation, time)
                .setEase (LeanTweenType.easeInOutCirc);
        }
    }

    /// <summary>
    /// Casts the integer straight to a CameraPointID and snaps through LookAtPoint, after
    /// re-centring the car interface.
    /// </summary>
    public void LookAt (int idx, float time = 0f) {
        if (customModelCarUIInterface != null) {
            customModelCarUIInterface.transform.localPosition = Vector3.zero;
        }

        this.LookAtPoint ((CustomizingRoom.CameraPointID) idx);
    }

    /// <summary>
    /// Uses the room's Freely lookup instead of GetCameraPoint. Tweens are cancelled even when
    /// snapping, and camera depths change only on the instant branch, so a tweened move keeps the
    /// current draw order.
    /// </summary>
    public void LookAtFreely (CustomizingRoom.CameraPointID _camPointID, float time = 0f) {
        if (this.customModelCarUIInterface != null) {
            this.customModelCarUIInterface.transform.localPosition = Vector3.zero;
        }

        TweenBridge.cancel (this.targetCamTransform.gameObject);
        Transform cameraPoint = this.customRoom.GetCameraPointFreely (_camPointID);

        // Unlike LookToParts, a negative time also counts as instant here.
        if (time <= 0f) {
            this.targetCamTransform.position = cameraPoint.position;
            this.targetCamTransform.eulerAngles = cameraPoint.eulerAngles;
            if (_camPointID == CustomizingRoom.CameraPointID.PlayerInfo) {
                this.targetCam.depth = 15;
                this.targetCamUnselect.depth = 14;
            } else {
                this.targetCam.depth = 0;
                this.targetCamUnselect.depth = -1;
            }
        } else {
            TweenBridge.move (this.targetCamTransform.gameObject, cameraPoint.position, time)
                .setEase (LeanTweenType.easeInOutCirc);
            TweenBridge.rotate (this.targetCamTransform.gameObject, cameraPoint.eulerAngles, time)
                .setEase (LeanTweenType.easeInOutCirc);
        }
    }

    /// <summary>
    /// Always snaps instantly, then sets the depth pair: PlayerInfo lifts both cameras to 15 and
    /// 14, and every other point uses 0 and -1.
    /// </summary>
    public void LookAtPoint (CustomizingRoom.CameraPointID id) {
        Transform cameraPoint = this.customRoom.GetCameraPoint (id);
        this.targetCamTransform.position = cameraPoint.position;
        this.targetCamTransform.eulerAngles = cameraPoint.eulerAngles;
        if (id == CustomizingRoom.CameraPointID.PlayerInfo) {
            this.targetCam.depth = 15;
            this.targetCamUnselect.depth = 14;
        } else {
            this.targetCam.depth = 0;
            this.targetCamUnselect.depth = -1;
        }
    }

    public void PreviewCar () {
        LookAtPoint (CustomizingRoom.CameraPointID.Preview);
    }

    public void LookAtFront () {
        LookAtPoint (CustomizingRoom.CameraPointID.FrontPoint);
    }

    public void LookAtBack () {
        LookAtPoint (CustomizingRoom.CameraPointID.BackPoint);
    }

    /// <summary>
    /// Reads the prefab through the static singleton field, so it needs a CarRoomController whose
    /// Awake has already run.
    /// </summary>
    public static CarSelect3DWorld AcceptCreateCarSelect3DWorld () {
        return Instantiate (TwitchySingleton<CarRoomController>.instance.prf_carSelect3DWorld);
    }

    public static PvpWorld CreatePvpWorld () {
        return Instantiate (TwitchySingleton<CarRoomController>.instance.prf_pvpWorld);
    }

    /// <summary>
    /// Collapses the three roller slots into PartsType.roller. Every other value is converted by
    /// name, so those names must match a PartsType name exactly for the parse to succeed.
    /// </summary>
    public static PartsType ConvertEditablePartTypeNameToPartType (EditablePartTypeEnum _name) {
        switch (_name) {
            case EditablePartTypeEnum.frontroller:
            case EditablePartTypeEnum.midroller:
            case EditablePartTypeEnum.rearroller:
                return PartsType.roller;
            default:
                return _name.GetName ().ParseTo<PartsType> ();
        }
    }

    /// <summary>
    /// Each group maps to its first member, such as FLWheel or FLRoller, as the single transform to
    /// look at. Any other value returns enumValues[0], which is the lowest-valued PartsID, because
    /// Enum.GetValues sorts values by size.
    /// </summary>
    public static PartsID ConvertEditablePartTypeNameToLookablePartID (EditablePartTypeEnum _name) {
        PartsID[] enumValues = (PartsID[]) Enum.GetValues (typeof (PartsID));
        switch (_name) {
            case EditablePartTypeEnum.body:
                return PartsID.Body;
            case EditablePartTypeEnum.chassis:
                return PartsID.Chassis;
            case EditablePartTypeEnum.motor:
                return PartsID.Motor;
            case EditablePartTypeEnum.gearset:
                return PartsID.Gearset;
            case EditablePartTypeEnum.wheel:
                return PartsID.FLWheel;
            case EditablePartTypeEnum.tire:
                return PartsID.FLTire;
            case EditablePartTypeEnum.frontstay:
                return PartsID.FrontStay;
            case EditablePartTypeEnum.midstay:
                return PartsID.MidStay;
            case EditablePartTypeEnum.rearstay:
                return PartsID.RearStay;
            case EditablePartTypeEnum.frontroller:
                return PartsID.FLRoller;
            case EditablePartTypeEnum.midroller:
                return PartsID.MLRoller;
            case EditablePartTypeEnum.rearroller:
                return PartsID.RLRoller;
            default:
                return enumValues[0];
        }
    }

    /// <summary>
    /// Returns false with an empty hint for null. Motors and gearsets need an equipped chassis with
    /// the same doubleShaft flag, and a rear stay needs a chassis with rearBumper. All other part
    /// types pass. Hints start with a space so they can be appended to other text.
    /// </summary>
    public static bool CheckPartEquiptable (PartsData _partChecked, Dictionary<string, string> _carParts, out string _unequiptableHint) {
        _unequiptableHint = string.Empty;
        if (_partChecked == null) {
            return false;
        }

        if (_partChecked is MotorData) {
            // Reads the chassis slot through the indexer, so _carParts must contain the chassis
            // key even when its value is null.
            ChassisData chassisData = (ChassisData) GameDataManager.PlayerDataManager.GetPartsData (_carParts[EditablePartTypeEnum.chassis.GetName ()]);
            MotorData motorData = (MotorData) _partChecked;

            if (chassisData == null) {
                _unequiptableHint = " " + string.Format (TwitchyDynamicLocalizer.Get ("YOU_NEED_TO_EQUIP_FIRST"), TwitchyDynamicLocalizer.Get ("CHASSIS"));
                return false;
            } else if (chassisData.doubleShaft != motorData.doubleShaft) {
                _unequiptableHint = " " + string.Format (TwitchyDynamicLocalizer.Get ("DOUBLESHAFT_SUPPORT_NOT_SAME"), TwitchyDynamicLocalizer.Get ("CHASSIS"));
                return false;
            }
            return true;
        } else if (_partChecked is GearsetData) {
            ChassisData chassisData = (ChassisData) GameDataManager.PlayerDataManager.GetPartsData (_carParts[EditablePartTypeEnum.chassis.GetName ()]);
            GearsetData gearsetData = (GearsetData) _partChecked;

            if (chassisData == null) {
                _unequiptableHint = " " + string.Format (TwitchyDynamicLocalizer.Get ("YOU_NEED_TO_EQUIP_FIRST"), TwitchyDynamicLocalizer.Get ("CHASSIS"));
                return false;
            } else if (chassisData.doubleShaft != gearsetData.doubleShaft) {
                _unequiptableHint = " " + string.Format (TwitchyDynamicLocalizer.Get ("DOUBLESHAFT_SUPPORT_NOT_SAME"), TwitchyDynamicLocalizer.Get ("CHASSIS"));
                return false;
            }
            return true;
        } else if (_partChecked is RearStayData) {
            ChassisData chassisData = (ChassisData) GameDataManager.PlayerDataManager.GetPartsData (_carParts[EditablePartTypeEnum.chassis.GetName ()]);

            if (chassisData == null) {
                _unequiptableHint = " " + string.Format (TwitchyDynamicLocalizer.Get ("YOU_NEED_TO_EQUIP_FIRST"), TwitchyDynamicLocalizer.Get ("CHASSIS"));
                return false;
            } else if (!chassisData.rearBumper) {
                _unequiptableHint = " " + string.Format (TwitchyDynamicLocalizer.Get ("DOES_NOT_SUPPORT"), TwitchyDynamicLocalizer.Get ("CHASSIS"), TwitchyDynamicLocalizer.Get ("REARSTAY"));
                return false;
            }

            return true;
        }
        return true;
    }

    /// <summary>
    /// Builds a fresh map from the int value of a part type to its localized reason for being
    /// locked. Missing keys and unknown chassis IDs are treated as no chassis. These hints have no
    /// leading space, unlike the ones from CheckPartEquiptable.
    /// </summary>
    public static void RetrieveUneditablePartType (Dictionary<string, string> carData, out Dictionary<int, string> _partsNotEditableHint) {
        _partsNotEditableHint = new Dictionary<int, string> ();

        ChassisData chassisData = null;
        if (carData.ContainsKey (EditablePartTypeEnum.chassis.GetName ())) {
            chassisData = (ChassisData) GameDataManager.PlayerDataManager.GetPartsData (carData[EditablePartTypeEnum.chassis.GetName ()]);
        }
        // With no chassis, motor, gearset, rear stay and rear roller are all locked. A chassis
        // without a rear bumper locks only the rear stay and the rear roller.
        if (chassisData == null) {
            _partsNotEditableHint.Add ((int) EditablePartTypeEnum.motor, string.Format (TwitchyDynamicLocalizer.Get ("YOU_NEED_TO_EQUIP_FIRST"), TwitchyDynamicLocalizer.Get ("CHASSIS")));
            _partsNotEditableHint.Add ((int) EditablePartTypeEnum.gearset, string.Format (TwitchyDynamicLocalizer.Get ("YOU_NEED_TO_EQUIP_FIRST"), TwitchyDynamicLocalizer.Get ("CHASSIS")));
            _partsNotEditableHint.Add ((int) EditablePartTypeEnum.rearstay, string.Format (TwitchyDynamicLocalizer.Get ("YOU_NEED_TO_EQUIP_FIRST"), TwitchyDynamicLocalizer.Get ("CHASSIS")));
            _partsNotEditableHint.Add ((int) EditablePartTypeEnum.rearroller, string.Format (TwitchyDynamicLocalizer.Get ("YOU_NEED_TO_EQUIP_FIRST"), TwitchyDynamicLocalizer.Get ("CHASSIS")));
        } else if (!chassisData.rearBumper) {
            _partsNotEditableHint.Add ((int) EditablePartTypeEnum.rearstay, string.Format (TwitchyDynamicLocalizer.Get ("DOES_NOT_SUPPORT"), TwitchyDynamicLocalizer.Get ("CHASSIS"), TwitchyDynamicLocalizer.Get ("REARSTAY")));
            _partsNotEditableHint.Add ((int) EditablePartTypeEnum.rearroller, string.Format (TwitchyDynamicLocalizer.Get ("DOES_NOT_SUPPORT"), TwitchyDynamicLocalizer.Get ("CHASSIS"), TwitchyDynamicLocalizer.Get ("REARROLLER")));
        }

        MidStayData midStayPartsData = null;
        if (carData.ContainsKey (EditablePartTypeEnum.midstay.GetName ())) {
            midStayPartsData = (MidStayData) GameDataManager.PlayerDataManager.GetPartsData (carData[EditablePartTypeEnum.midstay.GetName ()]);
        }
        // The mid roller stays locked until a mid stay is found.
        if (midStayPartsData == null) {
            _partsNotEditableHint.Add ((int) EditablePartTypeEnum.midroller, string.Format (TwitchyDynamicLocalizer.Get ("YOU_NEED_TO_EQUIP_FIRST"), TwitchyDynamicLocalizer.Get ("MIDSTAY")));
        }

        WheelData wheelPartsData = null;
        if (carData.ContainsKey (EditablePartTypeEnum.wheel.GetName ())) {
            wheelPartsData = (WheelData) GameDataManager.PlayerDataManager.GetPartsData (carData[EditablePartTypeEnum.wheel.GetName ()]);
        }
    }

    /// <summary>
    /// Starts every editable slot at null and adds "name". For each PartsType except battery, it
    /// takes the first listed player part whose carId is empty and that passes CheckPartEquiptable.
    /// That check reads the chassis slot as it stands at that moment, so the outcome depends on the
    /// order of PartsType values.
    /// </summary>
    public static Dictionary<string, string> CreateNewCarRandomData (bool _isTry = true) {
        string[] partsTypeNames = Enum.GetNames (typeof (EditablePartTypeEnum));
        Dictionary<string, string> carPartsDictionaryReference = new Dictionary<string, string> ();
        foreach (string partsTypeName in partsTypeNames)
            carPartsDictionaryReference.Add (partsTypeName, null);

        carPartsDictionaryReference.Add ("name", string.Empty);

        PartsType[] partsTypes = (PartsType[]) Enum.GetValues (typeof (PartsType));
        for (int i = 0; i < partsTypes.Length; ++i) {
            string equiptableId = null;

            if (partsTypes[i] == PartsType.battery) {
                continue;
            }

            List<string> partsDataList = GameDataManager.PlayerDataManager.GetPartsList (partsTypes[i]);
            for (int j = 0; j < partsDataList.Count; j++) {
                PartsData partsData = GameDataManager.PlayerDataManager.GetPartsData (partsDataList[j]);

                // Skips parts already mounted on another car, which are marked by a non-empty
                // carId.
                if (String.IsNullOrEmpty (partsData.carId)) {
                    var unequiptableHint = string.Empty;

                    if (CheckPartEquiptable (partsData, carPartsDictionaryReference, out unequiptableHint)) {
                        equiptableId = partsData.id;
                        break;
                    }
                }
            }

            // A found roller fills only the front roller slot, so the mid and rear roller slots
            // stay null. Other types write under their PartsType name, and the indexer adds a new
            // key if that name is not an editable slot.
            if (partsTypes[i] == PartsType.roller) {
                carPartsDictionaryReference[EditablePartTypeEnum.frontroller.GetName ()] = equiptableId;
            } else {
                carPartsDictionaryReference[partsTypes[i].GetName ()] = equiptableId;
            }
        }

        var isRaceable = true;
        // The car counts as raceable only if every non-battery type received a part. One empty
        // slot, for example when no free gearset exists, marks it as not raceable.
        for (var i = 0; i < partsTypes.Length; i++) {
            if (partsTypes[i] == PartsType.battery) {
                continue;
            }
            if (partsTypes[i] == PartsType.roller) {
                if (String.IsNullOrEmpty (carPartsDictionaryReference[EditablePartTypeEnum.frontroller.GetName ()])) {
                    isRaceable = false;
                    break;
                }
            } else {
                if (String.IsNullOrEmpty (carPartsDictionaryReference[partsTypes[i].GetName ()])) {
                    isRaceable = false;
                    break;
                }
            }
        }

        // In try mode a car that is not raceable has every filled slot cleared back to null, so
        // the caller gets an empty car instead of a partial one. The name entry stays.
        if (_isTry && !isRaceable) {
            for (var i = 0; i < partsTypes.Length; i++) {
                if (partsTypes[i] == PartsType.battery) {
                    continue;
                }
                if (partsTypes[i] == PartsType.roller) {
                    carPartsDictionaryReference[EditablePartTypeEnum.frontroller.GetName ()] = null;
                } else {
                    carPartsDictionaryReference[partsTypes[i].GetName ()] = null;
                }
            }
        }

        return carPartsDictionaryReference;
    }

    /// <summary>
    /// Uses empty strings instead of null and also adds "carId". The raceability and missing-part
    /// checks treat empty strings and null the same way.
    /// </summary>
    public static Dictionary<string, string> CreateNewCarWithNoParts () {
        string[] partsTypeNames = Enum.GetNames (typeof (EditablePartTypeEnum));
        Dictionary<string, string> carPartsDictionaryReference = new Dictionary<string, string> ();
        foreach (string partsTypeName in partsTypeNames)
            carPartsDictionaryReference.Add (partsTypeName, string.Empty);

        carPartsDictionaryReference.Add ("carId", string.Empty);
        carPartsDictionaryReference.Add ("name", string.Empty);

        return carPartsDictionaryReference;
    }

    public static bool CheckIsCarRaceable (Dictionary<string, string> _carParts) {
        // Because && binds tighter than ||, the last two clauses form one condition: the car fails
        // only when both the mid and the rear roller are missing. For example, an empty mid roller
        // with a set rear roller still passes. Stays are not required, and the chassis bumper flag
        // is not consulted.
        if (!_carParts.ContainsKey (EditablePartTypeEnum.body.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.body.GetName ()]) ||
            !_carParts.ContainsKey (EditablePartTypeEnum.chassis.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.chassis.GetName ()]) ||
            !_carParts.ContainsKey (EditablePartTypeEnum.motor.GetName ()) || string.IsNullOrEmpty (_carParts[EditablePartTypeEnum.motor.GetName ()]) ||
            !_carParts.ContainsKey (EditablePartTypeEnum.gearset.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.gearset.GetName ()]) ||
            !_carParts.ContainsKey (EditablePartTypeEnum.wheel.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.wheel.GetName ()]) ||
            !_carParts.ContainsKey (EditablePartTypeEnum.tire.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.tire.GetName ()]) ||
            !_carParts.ContainsKey (EditablePartTypeEnum.frontroller.GetName ()) || string.IsNullOrEmpty (_carParts[EditablePartTypeEnum.frontroller.GetName ()]) ||
            (!_carParts.ContainsKey (EditablePartTypeEnum.midroller.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.midroller.GetName ()])) &&
            (!_carParts.ContainsKey (EditablePartTypeEnum.rearroller.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.rearroller.GetName ()]))) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// for saveCar check
    /// enum.midroller => rearroller alt text
    /// </summary>
    /// <param name="_carParts"></param>
    /// <returns></returns>
    public static List<string> GetMissingCoreParts (Dictionary<string, string> _carParts) {
        // thou shalt have every part

        List<string> missingparts = new List<string> ();
        // Collects localized names, using the enum names as localization keys, for each required
        // slot that is missing or empty, so the list stays empty for a complete car.
        if (!_carParts.ContainsKey (EditablePartTypeEnum.body.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.body.GetName ()])) {
            missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.body.GetName ()));
        }

        // Remembered because the roller rule below depends on the chassis, and its data cannot be
        // looked up when the chassis is absent.
        bool isChassisMissing = false;
        if (!_carParts.ContainsKey (EditablePartTypeEnum.chassis.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.chassis.GetName ()])) {
            missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.chassis.GetName ()));
            isChassisMissing = true;
        }

        if (!_carParts.ContainsKey (EditablePartTypeEnum.motor.GetName ()) || string.IsNullOrEmpty (_carParts[EditablePartTypeEnum.motor.GetName ()])) {
            missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.motor.GetName ()));
        }

        if (!_carParts.ContainsKey (EditablePartTypeEnum.gearset.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.gearset.GetName ()])) {
            missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.gearset.GetName ()));
        }

        if (!_carParts.ContainsKey (EditablePartTypeEnum.wheel.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.wheel.GetName ()])) {
            missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.wheel.GetName ()));
        }

        if (!_carParts.ContainsKey (EditablePartTypeEnum.tire.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.tire.GetName ()])) {
            missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.tire.GetName ()));
        }

        if (!_carParts.ContainsKey (EditablePartTypeEnum.frontroller.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.frontroller.GetName ()])) {
            missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.frontroller.GetName ()));
        }

        // With no chassis, the combined mid-or-rear roller entry is always added, whatever the
        // roller slots hold. The localized "OR" text is joined with no added spaces.
        if (isChassisMissing) {
            missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.midroller.GetName ()) +
                TwitchyDynamicLocalizer.Get ("OR") + TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.rearroller.GetName ()));
        } else {
            ChassisData supportInfo = (ChassisData) GameDataManager.PlayerDataManager.GetPartsData (_carParts[EditablePartTypeEnum.chassis.GetName ()]);

            // A chassis with a rear bumper accepts either roller, so the entry is added only when
            // both are missing. Here "Correct" means the slot is empty.
            if (supportInfo.rearBumper) {
                bool isMidCorrect = false;
                if (!_carParts.ContainsKey (EditablePartTypeEnum.midroller.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.midroller.GetName ()])) {
                    isMidCorrect = true;
                }

                bool isRearCorrect = false;
                if (!_carParts.ContainsKey (EditablePartTypeEnum.rearroller.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.rearroller.GetName ()])) {
                    isRearCorrect = true;
                }

                if (isMidCorrect && isRearCorrect) {
                    missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.midroller.GetName ()) +
                        TwitchyDynamicLocalizer.Get ("OR") + TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.rearroller.GetName ()));
                }
            } else {
                // Without a rear bumper, only the mid roller can satisfy the rule, so it is
                // reported by itself.
                if (!_carParts.ContainsKey (EditablePartTypeEnum.midroller.GetName ()) || String.IsNullOrEmpty (_carParts[EditablePartTypeEnum.midroller.GetName ()])) {
                    missingparts.Add (TwitchyDynamicLocalizer.Get (EditablePartTypeEnum.midroller.GetName ()));
                }
            }
        }
        return missingparts;
    }

    /// <summary>
    /// Clears a slot to null and cascades: chassis also clears motor and gearset, mid stay also
    /// clears the mid roller, and rear stay clears the rear roller only when the chassis is known
    /// and has no rear bumper. Clearing the chassis leaves the stays and rollers in place.
    /// </summary>
    public static void UnmountCarDataParts (Dictionary<string, string> carData, EditablePartTypeEnum mountType) {
        switch (mountType) {
            case EditablePartTypeEnum.body:
                carData[EditablePartTypeEnum.body.GetName ()] = null;
                break;
            case EditablePartTypeEnum.chassis:
                carData[EditablePartTypeEnum.chassis.GetName ()] = null;
                UnmountCarDataParts (carData, EditablePartTypeEnum.motor);
                UnmountCarDataParts (carData, EditablePartTypeEnum.gearset);
                break;
            case EditablePartTypeEnum.motor:
                carData[EditablePartTypeEnum.motor.GetName ()] = null;
                break;
            case EditablePartTypeEnum.gearset:
                carData[EditablePartTypeEnum.gearset.GetName ()] = null;
                break;
            case EditablePartTypeEnum.wheel:
                carData[EditablePartTypeEnum.wheel.GetName ()] = null;
                break;
            case EditablePartTypeEnum.tire:
                carData[EditablePartTypeEnum.tire.GetName ()] = null;
                break;
            case EditablePartTypeEnum.frontstay:
                carData[EditablePartTypeEnum.frontstay.GetName ()] = null;
                break;
            case EditablePartTypeEnum.midstay:
                carData[EditablePartTypeEnum.midstay.GetName ()] = null;
                UnmountCarDataParts (carData, EditablePartTypeEnum.midroller);
                break;
            case EditablePartTypeEnum.rearstay:
                carData[EditablePartTypeEnum.rearstay.GetName ()] = null;

                // Reads the chassis through the indexer, so the chassis key must exist. The
                // chassis must still be set for this cascade to trigger.
                ChassisData supportInfo = (ChassisData) GameDataManager.PlayerDataManager.GetPartsData (carData[EditablePartTypeEnum.chassis.GetName ()]);
                if (supportInfo != null && !supportInfo.rearBumper) {
                    UnmountCarDataParts (carData, EditablePartTypeEnum.rearroller);
                }
                break;
            case EditablePartTypeEnum.frontroller:
                carData[EditablePartTypeEnum.frontroller.GetName ()] = null;
                break;
            case EditablePartTypeEnum.midroller:
                carData[EditablePartTypeEnum.midroller.GetName ()] = null;
                break;
            case EditablePartTypeEnum.rearroller:
                carData[EditablePartTypeEnum.rearroller.GetName ()] = null;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Mirrors the cascade of UnmountCarDataParts without changing carData, and appends every type
    /// that would be cleared. For example, chassis yields chassis, motor and gearset. Nothing stops
    /// duplicates if the list passed in already holds entries.
    /// </summary>
    public static void TypeUnmountRippleResult (Dictionary<string, string> carData, EditablePartTypeEnum unmountType, ref List<EditablePartTypeEnum> allUnmountTypes) {
        switch (unmountType) {
            case EditablePartTypeEnum.body:
                allUnmountTypes.Add (EditablePartTypeEnum.body);
                break;
            case EditablePartTypeEnum.chassis:
                allUnmountTypes.Add (EditablePartTypeEnum.chassis);
                TypeUnmountRippleResult (carData, EditablePartTypeEnum.motor, ref allUnmountTypes);
                TypeUnmountRippleResult (carData, EditablePartTypeEnum.gearset, ref allUnmountTypes);
                break;
            case EditablePartTypeEnum.motor:
                allUnmountTypes.Add (EditablePartTypeEnum.motor);
                break;
            case EditablePartTypeEnum.gearset:
                allUnmountTypes.Add (EditablePartTypeEnum.gearset);
                break;
            case EditablePartTypeEnum.wheel:
                allUnmountTypes.Add (EditablePartTypeEnum.wheel);
                break;
            case EditablePartTypeEnum.tire:
                allUnmountTypes.Add (EditablePartTypeEnum.tire);
                break;
            case EditablePartTypeEnum.frontstay:
                allUnmountTypes.Add (EditablePartTypeEnum.frontstay);
                break;
            case EditablePartTypeEnum.midstay:
                allUnmountTypes.Add (EditablePartTypeEnum.midstay);
                TypeUnmountRippleResult (carData, EditablePartTypeEnum.midroller, ref allUnmountTypes);
                break;
            case EditablePartTypeEnum.rearstay:
                allUnmountTypes.Add (EditablePartTypeEnum.rearstay);

                // Uses the same chassis rule as UnmountCarDataParts, so the preview matches what
                // that method would actually clear.
                ChassisData supportInfo = (ChassisData) GameDataManager.PlayerDataManager.GetPartsData (carData[EditablePartTypeEnum.chassis.GetName ()]);
                if (supportInfo != null && !supportInfo.rearBumper) {
                    TypeUnmountRippleResult (carData, EditablePartTypeEnum.rearroller, ref allUnmountTypes);
                }
                break;
            case EditablePartTypeEnum.frontroller:
                allUnmountTypes.Add (EditablePartTypeEnum.frontroller);
                break;
            case EditablePartTypeEnum.midroller:
                allUnmountTypes.Add (EditablePartTypeEnum.midroller);
                break;
            case EditablePartTypeEnum.rearroller:
                allUnmountTypes.Add (EditablePartTypeEnum.rearroller);
                break;
            default:
                break;
        }
    }
}
