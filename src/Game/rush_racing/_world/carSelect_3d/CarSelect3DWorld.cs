/*
 * Builds a 3D car-selection scene: one model is created per car entry, and the models are laid out
 * on a square spiral of grid cells followed by add-car slots, with each cell recorded under a
 * "column,row" key. Gestures move one rig, screenPair, that carries the camera side and the
 * selection frame. A tap focuses or selects the object it hits. A drag pans the rig, and on
 * release it jumps one cell in the flick direction or snaps to the nearest object. A pinch slides
 * the camera along its forward axis inside elastic borders and then snaps it to a preset point.
 * Focus animates the rig and then hands over to FocusImmediately, which records the focused cell
 * and raises the focus callbacks. AcceptStartSquareSpiralBasedWorld must run before any gesture
 * arrives, because it fills carsIDs, visualCars, addCarSlots and columnRow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Twitchy;
using Twitchy.Math;
using Twitchy.Iterators;
using Twitchy.Animation;

using TouchScript;
using TouchScript.Gestures;


public class CarSelect3DWorld : UIWorld<CarSelect3DWorld> {
    /// <summary>
    /// Car entries keyed by string. Their count decides how many spiral cells hold cars before the
    /// add-car slots begin.
    /// </summary>
    protected Dictionary<string, Dictionary<string, string>> carsDatas;
    /// <summary>
    /// Maps each car id to its position in carsIDs, which is also its key in visualCars. It is
    /// filled in the order carsDatas is enumerated.
    /// </summary>
    protected Dictionary<string, int> carsIDsIdxsPair;
    protected List<string> carsIDs;

    [SerializeField]
    protected Vector2                   carsPosDeltaBasedOnSquare;
    [SerializeField]
    protected AnimationCurve            focusCarAnimCurve;

    [SerializeField]
    protected ModelCar                  pfb_visualCar;
    [SerializeField]
    protected CarSelect3DWorld_VisualCarObjInterface pfb_visualCarObjInterface;
    [SerializeField]
    protected CarSelect3DWorld_AddCarSlotObj pfb_addCarSlotObj;

    [SerializeField]
    protected Transform                 carSelectFramePoint;
    [SerializeField]
    protected Vector3                   visualCarInterfacePosDelta;

    /// <summary>
    /// Camera snap positions. HandleScaled compares them by local x divided by
    /// worldCamUnitVector.x, and the first and last entries mark where the elastic bands toward the
    /// borders begin.
    /// </summary>
    [SerializeField]
    protected Transform[]               worldCamScalingPoints;
    [SerializeField]
    protected int                       defaultWorldCamScalingPoint;
    /// <summary>
    /// This border and the furthest one below are hard limits: HandleScaled clamps the camera's
    /// local position onto one of them when a step would pass it.
    /// </summary>
    [SerializeField]
    protected Transform                 worldCamClosetBorderPoint;
    [SerializeField]
    protected Transform                 worldCamFurthestBorderPoint;
    /// <summary>
    /// Evaluated with a 0..1 ratio that measures how far the camera sits inside the band between an
    /// outer snap point and a border. The result scales the pinch movement.
    /// </summary>
    [SerializeField]
    protected AnimationCurve            worldCamBorderElasticity;

    /// <summary>
    /// Local position of the default scaling point, cached in Set. Its x divides every camera x
    /// value to turn it into a progress figure.
    /// </summary>
    protected Vector3                   worldCamUnitVector;

    protected int                       squareSize;

    [SerializeField]
    protected GameObject                worldPlane;
    [SerializeField]
    protected GameObject                dragPlane;
    [SerializeField]
    protected GameObject                container;
    [SerializeField]
    protected Camera                    worldCamera;
    [SerializeField]
    protected TwitchyTransformDynamic   worldCameraAnim;
    /// <summary>
    /// Focus and FocusImmediately move this rig by the gap between the frame and a target, so the
    /// selection frame is expected to travel with it.
    /// </summary>
    [SerializeField]
    protected GameObject                screenPair;
    [SerializeField]
    protected CarSelectFrame            carSelectFrame;

    [SerializeField]
    protected float                     spiral_startSize = 1.0f;
    [SerializeField]
    protected float                     spiral_cycleGrowthRate = 1.0f;
    [SerializeField]
    protected float                     spiral_distanceBetweenCar = 100.0f;
    [SerializeField]
    protected float                     focusCarAnimTime = 0.2f;
    [SerializeField]
    protected float                     scalingCoolDownTime = 0.5f;
    [SerializeField]
    protected float                     scallingMultiplier = 100.0f;
    /// <summary>
    /// A drag that ends sooner than this many seconds after it started, with a total magnitude of
    /// at least strongShortDragMinMagnitude, counts as a flick toward a neighbouring cell.
    /// </summary>
    [SerializeField]
    protected float                     shortDragMaxTime = 0.2f;
    [SerializeField]
    protected float                     strongShortDragMinMagnitude = 500;
    /// <summary>
    /// Added to the flick angle before it is split into eight sectors.
    /// </summary>
    [SerializeField]
    protected float                     degreeOffset = -12.5f;

    public Transform    CarSelectFramePoint { get { return carSelectFramePoint; } }
    public CarSelectFrame CarSelectFrame { get { return carSelectFrame; } }

    /// <summary>
    /// Two-way map between a car index (0..count-1, in creation order) and its grid object.
    /// </summary>
    protected TwitchyBiDictionary<int, CarSelect3DWorld_VisualCarObjInterface>  visualCars = new TwitchyBiDictionary<int, CarSelect3DWorld_VisualCarObjInterface>();
    /// <summary>
    /// Two-way map between a "column,row" key and the car or add-car slot placed in that cell.
    /// </summary>
    protected TwitchyBiDictionary<string, CarSelect3DWorld_WorldObject>         columnRow = new TwitchyBiDictionary<string, CarSelect3DWorld_WorldObject>();

    protected int                       focusedCarIdx;
    protected int                       currentFocusColumnNo;
    protected int                       currentFocusRowNo;
    protected CarSelect3DWorld_WorldObject currentFocusedWorldObj;
    protected bool                      isFocusing = false;
    protected bool                      isDragging = false;
    protected bool                      isScaling = false;
    protected bool                      isScalingCoolDown = false;
    /// <summary>
    /// lastPressedPoint is the drag-plane hit from the previous drag frame. isLastFramePressed
    /// tells whether that hit is valid for computing a delta.
    /// </summary>
    protected Vector3                   lastPressedPoint;
    /// <summary>
    /// Frame position taken just before the latest rig move. The drag handlers subtract the rig's
    /// own last step with it.
    /// </summary>
    protected Vector3                   lastSelectFramePos;
    protected bool                      isLastFramePressed = false;

    protected List<CarSelect3DWorld_AddCarSlotObj> addCarSlots;

    protected bool                      disableSelect = false;
    public bool                         DisableSelect { get { return disableSelect; } set { disableSelect = value; } }

    /// <summary>
    /// Created on the first drag frame and dropped at the end of the drag.
    /// </summary>
    protected DragAnalyser              dragAnalyser;

    public System.Action<string>        onCarFocused;
    public System.Action<string>        onCarSelected;

    public System.Action<int>           onAddCarSlotFocused;
    public System.Action                onAddCar;

    public System.Action<int>           onScalingCompleted;
    public System.Action			    onScalingStarted;

    public System.Action                onMoving;

    /// <summary>
    /// Records where the frame stood before the move. Drag handlers then read the current frame
    /// position minus this value as the displacement of the rig's most recent step.
    /// </summary>
    protected void MoveCameraSelectionFramePair(Vector3 _speed) {
        lastSelectFramePos = carSelectFrame.CacheTransform.position;

        screenPair.transform.position += _speed;
    }

    /// <summary>
    /// Linear scan by squared distance from the frame. It needs at least one car, and on a tie the
    /// lower index wins because the comparison is strict.
    /// </summary>
    protected int RetrieveClosestCarIndex() {
        float closestSqrMag = (carSelectFrame.CacheTransform.position - visualCars.GetFromValue(0).transform.position).sqrMagnitude;
        int closestCarIdx = 0;

        for(int i=1; i<visualCars.Count; i++) {
            float inMagnitude = (carSelectFrame.CacheTransform.position - visualCars.GetFromValue(i).transform.position).sqrMagnitude;

            if (inMagnitude < closestSqrMag) {
                closestSqrMag = inMagnitude;
                closestCarIdx = i;
            }
        }

        return closestCarIdx;
    }

    protected string RetrieveColumnRowString(int _columnNo, int _rowNo) {
        return _columnNo.ToString() + "," + _rowNo.ToString();
    }

    /// <summary>
    /// Same scan as RetrieveClosestCarIndex, but over both the cars and the add-car slots. A car
    /// wins a tie with a slot because the slots are checked afterwards with a strict comparison.
    /// </summary>
    protected CarSelect3DWorld_WorldObject RetrieveClosestFocusable() {
        float closestSqrMag = (carSelectFrame.CacheTransform.position - visualCars.GetFromValue(0).transform.position).sqrMagnitude;
        CarSelect3DWorld_WorldObject closestObj = visualCars.GetFromValue(0);

        for(int i=1; i<visualCars.Count; i++) {
            float inMagnitude = (carSelectFrame.CacheTransform.position - visualCars.GetFromValue(i).transform.position).sqrMagnitude;

            if (inMagnitude < closestSqrMag) {
                closestSqrMag = inMagnitude;
                closestObj = visualCars.GetFromValue(i);
            }
        }

        for(int i=0; i<addCarSlots.Count; i++) {
            float inMagnitude = (carSelectFrame.CacheTransform.position - addCarSlots[i].transform.position).sqrMagnitude;

            if (inMagnitude < closestSqrMag) {
                closestSqrMag = inMagnitude;
                closestObj = addCarSlots[i];
            }
        }

        return closestObj;
    }

    /// <summary>
    /// Coroutine that moves and turns the rig toward _worldObj over focusCarAnimTime. Each frame it
    /// moves the rig only by the increase of the eased offset since the last frame. For example,
    /// with focusCarAnimTime 0.2, a frame at 0.1 s evaluates the curve at 0.5. The final frame
    /// stays below ratio 1, so FocusImmediately closes the remaining gap and records the focus
    /// state.
    /// </summary>
    protected IEnumerator Focus(CarSelect3DWorld_WorldObject _worldObj, System.Action _callback = null) {
        isFocusing = true;
        Vector3 deltaToMove = Vector3.zero;

        Quaternion screenPairStartQuaternion = screenPair.transform.rotation;
        Quaternion screenPairTargetQuaternion = _worldObj.transform.rotation;

        // The target rotation is applied for a moment so that the XZ gap is measured in the pose
        // the rig will end in, because the frame's position depends on the rig's rotation. The
        // start rotation is restored right afterwards.
        screenPair.transform.rotation = screenPairTargetQuaternion;

        deltaToMove.x = _worldObj.SelectFramePoint.position.x - carSelectFrame.CacheTransform.position.x;
        deltaToMove.z = _worldObj.SelectFramePoint.position.z - carSelectFrame.CacheTransform.position.z;
        screenPair.transform.rotation = screenPairStartQuaternion;

        Vector3 lastMovedDelta = Vector3.zero;

        float timePassed;

        for(timePassed = 0; timePassed < focusCarAnimTime; ) {
            float completionRatio = timePassed / focusCarAnimTime;
            float runRatio = focusCarAnimCurve.Evaluate(completionRatio);

            Vector3 movedDelta = Vector3.Lerp(Vector3.zero, deltaToMove, runRatio);

            screenPair.transform.rotation = Quaternion.Lerp(screenPairStartQuaternion, screenPairTargetQuaternion, runRatio);
            Vector3 currentDelta = movedDelta - lastMovedDelta;
            lastMovedDelta = movedDelta;

            MoveCameraSelectionFramePair(currentDelta);

            yield return null;

            timePassed += Time.deltaTime;
        }

        // Cleared before FocusImmediately so that its callbacks see the focus as finished.
        isFocusing = false;
        FocusImmediately(_worldObj);

        if (_callback != null) {
            _callback();
        }
    }

    /// <summary>
    /// Keeps isScalingCoolDown set for scalingCoolDownTime seconds after a pinch. While it is set,
    /// taps are ignored, drags are ignored, and ending a drag only resets the drag state.
    /// </summary>
    protected IEnumerator scalingCoolDown() {
        isScalingCoolDown = true;

        float timePassed;

        for(timePassed = 0; timePassed < scalingCoolDownTime; ) {
            yield return null;

            timePassed += Time.deltaTime;
        }

        isScalingCoolDown = false;
    }

    /// <summary>
    /// Returns early once AcceptEndWorld has cleared the frame. Otherwise it snaps the rig to the
    /// object's rotation, closes the XZ gap in one move, and then records which object and cell are
    /// focused.
    /// </summary>
    protected void FocusImmediately(CarSelect3DWorld_WorldObject _worldObj) {
        if (carSelectFrame == null || _worldObj == null) {
            return;
        }

        Vector3 deltaToMove = Vector3.zero;

        screenPair.transform.rotation = _worldObj.transform.rotation;

        deltaToMove.x = _worldObj.SelectFramePoint.position.x - carSelectFrame.CacheTransform.position.x;
        deltaToMove.z = _worldObj.SelectFramePoint.position.z - carSelectFrame.CacheTransform.position.z;

        MoveCameraSelectionFramePair(deltaToMove);

        // Set after the move so that the next drag's rig-step subtraction starts from zero.
        lastSelectFramePos = carSelectFrame.CacheTransform.position;

        currentFocusedWorldObj = _worldObj;
        if (_worldObj is CarSelect3DWorld_VisualCarObjInterface) {
            focusedCarIdx = visualCars.GetToValue((CarSelect3DWorld_VisualCarObjInterface)_worldObj);
            AtFocused(true);
            currentFocusedWorldObj = _worldObj;
            if (onCarFocused != null) {
                onCarFocused(carsIDs[focusedCarIdx]);
            }
        }
        else if (_worldObj is CarSelect3DWorld_AddCarSlotObj) {
            AtFocused(false);
            if (onAddCarSlotFocused != null) {
                // The same value, 0, is passed whichever add-car slot gained focus.
                onAddCarSlotFocused(0);
            }
        }

        // Grid coordinates are recovered by parsing the cell key, for example "-1,2" gives column
        // -1 and row 2. The object must have been placed by PositionCarsBasedOnSquareSpiral for
        // the key to exist.
        string[] splittedColumnRow = columnRow.GetToValue(_worldObj).Split(',');

        currentFocusColumnNo = System.Convert.ToInt32(splittedColumnRow[0]);
        currentFocusRowNo = System.Convert.ToInt32(splittedColumnRow[1]);
    }

    /// <summary>
    /// Runs when the rig starts moving. It notifies listeners, returns the frame colour to state 0
    /// and calls DisableCarRollorType on the frame.
    /// </summary>
    protected void AtMoving() {
        if (onMoving != null) {
            onMoving();
        }

        if (carSelectFrame != null) {
            if (carSelectFrame.ColorDynamic.RequestedStateIndex != 0) {
                carSelectFrame.ColorDynamic.RequestedStateIndex = 0;
            }

            carSelectFrame.DisableCarRollorType();
        }
    }

    /// <summary>
    /// Frame colour state 1 marks a focused car and state 2 a focused add-car slot. The state is
    /// written only when it differs from the requested one.
    /// </summary>
    protected void AtFocused(bool _isFocusCar = false) {
        if (_isFocusCar && carSelectFrame.ColorDynamic.RequestedStateIndex != 1) {
            carSelectFrame.ColorDynamic.RequestedStateIndex = 1;
        }
        else if (!_isFocusCar && carSelectFrame.ColorDynamic.RequestedStateIndex != 2) {
            carSelectFrame.ColorDynamic.RequestedStateIndex = 2;
        }
    }

    /// <summary>
    /// For each entry it parses the car parts, registers the id and index, builds the grid object
    /// and model, and starts the car's setup. _carsCreatedCallback and atVisualCarCreated run when
    /// the setup callback of the last enumerated entry fires, the one whose 1-based count equals
    /// carsDatas.Count.
    /// </summary>
    protected void CreateVisualCars(Material teamEmblem, System.Action _carsCreatedCallback) {
        int cnt = 0;

        carsIDs = new List<string>();
        carsIDsIdxsPair = new Dictionary<string, int>();

        foreach(var eachCarData in carsDatas) {
            Dictionary<string, object> eachDestructedData = GameDataManager.PlayerDataManager.ToCarPartDict(eachCarData.Value);
            carsIDsIdxsPair.Add((string)eachDestructedData["carId"], carsIDs.Count);
            carsIDs.Add((string)eachDestructedData["carId"]);

            ModelCar visualCar                          = GameObject.Instantiate(pfb_visualCar);
            CarSelect3DWorld_VisualCarObjInterface visualCarObjInterface    = GameObject.Instantiate(pfb_visualCarObjInterface);
            visualCarObjInterface.transform.SetParent(container.transform);
            visualCarObjInterface.VisualCar_            = visualCar;

            visualCar.transform.SetParent(visualCarObjInterface.transform);
            // Applied after parenting, so the offset is relative to the grid object.
            visualCar.transform.localPosition           += visualCarInterfacePosDelta;

            visualCars.Add(cnt, visualCarObjInterface);

            ++cnt;

            // Copies the counter so each lambda captures its own 1-based position instead of the
            // shared counter's final value.
            int cacheCnt = cnt;
            System.Action<int> whenAllCarsCreated = (int _idx) => {
                if (_idx == carsDatas.Count) {
                    if (_carsCreatedCallback != null) {
                        _carsCreatedCallback();
                    }

                    atVisualCarCreated();
                }
            };

            CarManager.SetupRaceCar(visualCar, GameDataManager.PartsDataManager.GetRaceCarData(eachDestructedData), (string carName) => {
                whenAllCarsCreated(cacheCnt);
            });

            visualCar.SetEmblem(teamEmblem);
        }
    }

    protected void atVisualCarCreated() {

    }

    /// <summary>
    /// Row-major grid of squareSize by squareSize cells. Once every car is placed, the inner break
    /// ends each remaining row at once.
    /// </summary>
    protected void PositionCarsBasedOnSquare() {
        int currentCarCnt = 0;

        for(int h=0; h<squareSize; h++) {
            for(int w=0; w<squareSize; w++) {
                if (currentCarCnt < carsDatas.Count) {
                }
                else {
                    break;
                }

                visualCars.GetFromValue(currentCarCnt).transform.position = new Vector3(carsPosDeltaBasedOnSquare.x * w, 0, carsPosDeltaBasedOnSquare.y * h);
                ++currentCarCnt;
            }
        }
    }

    /// <summary>
    /// Walks a square spiral from (0,0). The cells run (1,0), (1,-1), (0,-1), (-1,-1), (-1,0),
    /// (-1,1), (0,1), (1,1), (2,1) and onward. The first carsDatas.Count cells take cars and the
    /// next _addCarSlotNum cells take new add-car slots. Each cell becomes the world position
    /// (x·col, 0, y·row) and is keyed in columnRow.
    /// </summary>
    protected void PositionCarsBasedOnSquareSpiral(int _addCarSlotNum = 1) {
        addCarSlots = new List<CarSelect3DWorld_AddCarSlotObj>();
        int limit = carsDatas.Count + _addCarSlotNum;
        // Starting at direction 3, (0,1), from (0,-1) makes the first step land on (0,0).
        int currentDirection = 3;
        int cnt = 0;
        int[,] directions = new int[,] {
            { 1, 0 },
            { 0, -1 },
            { -1, 0 },
            { 0, 1 }
        };

        int currentX = 0;
        int currentY = -1;
        int currentGirth = 0;

        for(int i = 0; i<limit; i++) {
            currentX += directions[currentDirection, 0];
            currentY += directions[currentDirection, 1];

            CarSelect3DWorld_WorldObject obj = null;

            if (i < carsDatas.Count) {
                obj = visualCars.GetFromValue(i);
                obj.transform.position = new Vector3(carsPosDeltaBasedOnSquare.x * currentX, 0, carsPosDeltaBasedOnSquare.y * currentY);
            }
            else {
                CarSelect3DWorld_AddCarSlotObj addCarSlot = GameObject.Instantiate(pfb_addCarSlotObj);
                addCarSlots.Add(addCarSlot);
                addCarSlot.transform.SetParent(container.transform);
                addCarSlot.AddCarSlot.AcceptStartCrossGlowing();
                obj = addCarSlot;


                // The slot keeps its prefab's local height instead of 0.
                obj.transform.position = new Vector3(carsPosDeltaBasedOnSquare.x * currentX, addCarSlot.transform.localPosition.y, carsPosDeltaBasedOnSquare.y * currentY);
            }
                
            columnRow.Add(RetrieveColumnRowString(currentX, currentY), obj);

            ++cnt;

            // A leg ends after currentGirth steps. Turning out of directions 1 and 3 lengthens the
            // next legs by one, which widens the spiral each half-turn. With girth 0, the first
            // step turns at once.
            if (currentDirection == 0) {
                if (cnt >= currentGirth) {
                    cnt = 0;
                    currentDirection = 1;
                }
            }
            else if (currentDirection == 1) {
                if (cnt >= currentGirth) {
                    cnt = 0;
                    ++currentGirth;
                    currentDirection = 2;
                }
            }
            else if (currentDirection == 2) {
                if (cnt >= currentGirth) {
                    cnt = 0;
                    currentDirection = 3;
                }
            }
            else if (currentDirection == 3) {
                if (cnt >= currentGirth) {
                    cnt = 0;
                    ++currentGirth;
                    currentDirection = 0;
                }
            }
        }
    }

    protected void SetScreenPair() {
        carSelectFrame.SetColorDynamic();
    }

    /// <summary>
    /// A second instance destroys its own GameObject. ReportSet is still called in both cases.
    /// </summary>
    protected void Awake() {
        if (EstablishTwitchySingleton(this)) {
        }
        else {
            GameObject.Destroy(gameObject);
        }

        ReportSet();
    }

    /// <summary>
    /// The unit vector is cached before base.Set runs.
    /// </summary>
    protected override void Set() {
        worldCamUnitVector = worldCamScalingPoints[defaultWorldCamScalingPoint].transform.localPosition;

        base.Set();
    }

    // methods to delegate to controller class

    public void HandleTapped(object sender, System.EventArgs e, TapGesture _tapGest) {
        // Taps are ignored while a focus, drag, pinch or cooldown is active, while a popup shows,
        // and with more than one touch.
        if (isFocusing || isDragging || isScaling || isScalingCoolDown || PopupController.IsShowingPopup) {
            return;
        }


        if (Input.touchCount > 1) {
            return;
        }

        Ray sceenPosToRay;

        if (Input.touchCount > 0) {
            sceenPosToRay = worldCamera.ScreenPointToRay(_tapGest.ScreenPosition);
        }
        else {
            sceenPosToRay = worldCamera.ScreenPointToRay(Input.mousePosition);
        }

        RaycastHit hit;

        // The ray reaches ten times the camera's height.
        if (Physics.Raycast(sceenPosToRay, out hit, worldCamera.transform.position.y * 10)) {
            // Instances of one prefab share a GameObject name, so matching car 0's name recognises
            // any car. The same holds for add-car slots through slot 0.
            if (hit.collider.gameObject.name == visualCars.GetFromValue(0).gameObject.name) {
                CarSelect3DWorld_VisualCarObjInterface touchedCarInterface = hit.collider.gameObject.GetComponent<CarSelect3DWorld_VisualCarObjInterface>();
                int touchedCarIdx = visualCars.GetToValue(touchedCarInterface);

                // A second tap on the already focused car selects it, unless selection is
                // disabled. A tap on any other car starts a focus move to it instead.
                if (currentFocusedWorldObj == touchedCarInterface) {
                    if (!isFocusing && onCarSelected != null && !disableSelect) {
                        onCarSelected(carsIDs[touchedCarIdx]);
                    }
                }
                else {
                    AtMoving();

                    StartCoroutine(Focus(visualCars.GetFromValue(touchedCarIdx), null));
                }
            }
            else if (addCarSlots.Count > 0 && hit.collider.gameObject.name == addCarSlots[0].name) {
                CarSelect3DWorld_AddCarSlotObj addCarSlotObj = hit.collider.gameObject.GetComponent<CarSelect3DWorld_AddCarSlotObj>();

                if (currentFocusedWorldObj == addCarSlotObj) {
                    if (!isFocusing && onAddCar != null) {
                        onAddCar(); 
                    }
                }
                else {
                    AtMoving();

                    StartCoroutine(Focus(addCarSlotObj, null));
                }
            }
        }
    }

    public void HandleOnDrag(Vector2 _speed) {
        if (isScaling || isScalingCoolDown) {
            return;
        }

        if (Input.touchCount > 1) {
            return;
        }

        // Leaving focus here resets the frame colour at the start of every drag frame.
        AtMoving();
        isDragging = true;

        Ray sceenPosToRay;

        if (Input.touchCount > 0) {
            sceenPosToRay = worldCamera.ScreenPointToRay(Input.GetTouch(0).position);
        }
        else {
            sceenPosToRay = worldCamera.ScreenPointToRay(Input.mousePosition);
        }

        if (dragAnalyser == null) {
            dragAnalyser = new DragAnalyser(_speed, 10);
        }
        else {
            dragAnalyser.AddFrameDelta(_speed);
        }

        RaycastHit hit;

        // The ray is cast only against the drag plane's collider.
        if (dragPlane.gameObject.GetComponent<Collider>().Raycast(sceenPosToRay, out hit, worldCamera.transform.position.y * 10)) {
            if (isLastFramePressed) {
                // The rig moves opposite to the pointer's hit-point change, minus the rig's own
                // last step. For example, if the hit point moved +3 on x and the previous step
                // moved the frame by -1, deltaToMove.x is 4 and the rig moves -4.
                Vector3 deltaToMove = hit.point - lastPressedPoint - (carSelectFrame.CacheTransform.position - lastSelectFramePos);
                MoveCameraSelectionFramePair(-deltaToMove);
            }

            lastPressedPoint = hit.point;
            isLastFramePressed = true;
        }
    }

    public void HandleOnEndDrag(Vector2 _speed) {
        // During the pinch cooldown it clears the drag state and returns without panning or
        // snapping.
        if (isScalingCoolDown) {
            isDragging = false;
            dragAnalyser = null;
            isLastFramePressed = false;
            return;
        }

        if (Input.touchCount > 1) {
            return;
        }

        isDragging = false;

        Ray sceenPosToRay;

        if (Input.touchCount > 0) {
            sceenPosToRay = worldCamera.ScreenPointToRay(Input.GetTouch(0).position);
        }
        else {
            sceenPosToRay = worldCamera.ScreenPointToRay(Input.mousePosition);
        }

        RaycastHit hit;
        CarSelect3DWorld_WorldObject finalDestination = null;

        if (dragAnalyser == null) {
        }
        else {
            if (Time.time - dragAnalyser.StartTime < shortDragMaxTime && dragAnalyser.TotalMagnitude >= strongShortDragMinMagnitude) {
                Vector2 fromTo = dragAnalyser.TotalDelta;

                // Vector3.Angle gives 0..180 from +z. Drags with negative x are mirrored into
                // 180..360, so the angle runs all the way round. For example, (0,1) gives 0, plus
                // -12.5 is -12.5, which wraps to 347.5. A drag of (-1,0) gives 90, which becomes
                // 270 and then 257.5.
                float degreesCnt = Vector3.Angle(Vector3.forward, new Vector3(fromTo.x, 0, fromTo.y));

                if (fromTo.x < 0) {
                    degreesCnt = 360 - degreesCnt;
                }

                degreesCnt += degreeOffset;

                if (degreesCnt < 0) {
                    degreesCnt = 360 + degreesCnt;
                }

                int direction = MathGeneral.GetCirclePartWithAngleNo(8, degreesCnt);

                // Sectors 0..7 step round the eight neighbour cells: (-1,-1), (0,-1), (+1,-1),
                // (+1,0), (+1,+1), (0,+1), (-1,+1), (-1,0), given as column and row offsets.
                if (direction == 0) {
                    finalDestination = columnRow.GetFromValue(RetrieveColumnRowString(currentFocusColumnNo - 1, currentFocusRowNo - 1));
                }
                else if (direction == 1) {
                    finalDestination = columnRow.GetFromValue(RetrieveColumnRowString(currentFocusColumnNo, currentFocusRowNo - 1));
                }
                else if (direction == 2) {
                    finalDestination = columnRow.GetFromValue(RetrieveColumnRowString(currentFocusColumnNo + 1, currentFocusRowNo - 1));
                }
                else if (direction == 3) {
                    finalDestination = columnRow.GetFromValue(RetrieveColumnRowString(currentFocusColumnNo + 1, currentFocusRowNo));
                }
                else if (direction == 4) {
                    finalDestination = columnRow.GetFromValue(RetrieveColumnRowString(currentFocusColumnNo + 1, currentFocusRowNo + 1));
                }
                else if (direction == 5) {
                    finalDestination = columnRow.GetFromValue(RetrieveColumnRowString(currentFocusColumnNo, currentFocusRowNo + 1));
                }
                else if (direction == 6) {
                    finalDestination = columnRow.GetFromValue(RetrieveColumnRowString(currentFocusColumnNo - 1, currentFocusRowNo + 1));
                }
                else if (direction == 7) {
                    finalDestination = columnRow.GetFromValue(RetrieveColumnRowString(currentFocusColumnNo - 1, currentFocusRowNo));
                }
            }

            dragAnalyser = null;
        }

        // A last pan step uses the release position, with the same formula as HandleOnDrag.
        if (dragPlane.gameObject.GetComponent<Collider>().Raycast(sceenPosToRay, out hit, worldCamera.transform.position.y * 10)) {
            if (isLastFramePressed) {
                Vector3 deltaToMove = hit.point - lastPressedPoint - (carSelectFrame.CacheTransform.position - lastSelectFramePos);
                MoveCameraSelectionFramePair(-deltaToMove);
            }

            lastPressedPoint = hit.point;
        }

        isLastFramePressed = false;

        // With no flick, or no neighbour found, the rig snaps to the nearest car or add-car slot.
        if (finalDestination == null) {
            finalDestination = RetrieveClosestFocusable();
        }

        if (!isFocusing) {
            StartCoroutine(Focus(finalDestination));
        }
    }

    public void HandleScaled(object sender, System.EventArgs e, ScaleGesture _scaleGest) {
        if (!isScaling) {
            isScaling = true;

            if (onScalingStarted != null) {
                onScalingStarted();
            }
        }

        // Progress is the camera's local x over the unit x. For example, 5 / 10 gives 0.5.
        float currentScrollProgress = worldCamera.transform.localPosition.x / worldCamUnitVector.x;

        // A gesture scale of 1.1 gives 0.1 and 0.9 gives -0.1. With scallingMultiplier 100, the
        // camera then moves 10 units along its forward axis.
        float deltaValue = -(1 - _scaleGest.LocalDeltaScale);

        // Past the closest border, positive steps are dropped. Past the furthest border, negative
        // steps are dropped.
        if (currentScrollProgress < worldCamClosetBorderPoint.transform.localPosition.x / worldCamUnitVector.x) { // too inside the closet border
            if (deltaValue > 0) {
                return;
            }
        }
        else if (currentScrollProgress > worldCamFurthestBorderPoint.transform.localPosition.x / worldCamUnitVector.x) {
            if (deltaValue < 0) {
                return;
            }
        }

        Vector3 unitToMove = worldCamera.transform.forward * deltaValue * scallingMultiplier;

        // Inside the band below the first snap point, positive steps are scaled by the curve at 1
        // minus the ratio. The ratio is 0 at the border and 1 at the snap point. For example, with
        // low 0.2, high 0.5 and progress 0.35, the ratio is 0.5 and the curve is read at 0.5.
        if (currentScrollProgress < worldCamScalingPoints[0].transform.localPosition.x / worldCamUnitVector.x) {
            if (deltaValue > 0) { // if the increasing direction's flipping the elasticity
                float high = worldCamScalingPoints[0].transform.localPosition.x / worldCamUnitVector.x;
                float low = worldCamClosetBorderPoint.transform.localPosition.x / worldCamUnitVector.x;

                float currentRat = (currentScrollProgress - low) / (high - low);

                unitToMove *= worldCamBorderElasticity.Evaluate(1 - currentRat);
            }
        }
        else if (currentScrollProgress > worldCamScalingPoints[worldCamScalingPoints.Length - 1].transform.localPosition.x / worldCamUnitVector.x) {
            if (deltaValue < 0) { // if the decreasing direction's flipping the elasticity
                float low = worldCamScalingPoints[worldCamScalingPoints.Length - 1].transform.localPosition.x / worldCamUnitVector.x;
                float high = worldCamFurthestBorderPoint.transform.localPosition.x / worldCamUnitVector.x;

                float currentRat = (currentScrollProgress - low) / (high - low);

                unitToMove *= worldCamBorderElasticity.Evaluate(currentRat);
            }
        }

        Vector3 destination = worldCamera.transform.localPosition + unitToMove;

        // A step that would cross a border places the camera exactly on that border point.
        if (destination.x / worldCamUnitVector.x < worldCamClosetBorderPoint.localPosition.x / worldCamUnitVector.x) {
            worldCamera.transform.localPosition = worldCamClosetBorderPoint.localPosition;
        }
        else if (destination.x / worldCamUnitVector.x > worldCamFurthestBorderPoint.localPosition.x / worldCamUnitVector.x) {
            worldCamera.transform.localPosition = worldCamFurthestBorderPoint.localPosition;
        }
        else {
            worldCamera.transform.localPosition = destination;
        }
    }

    /// <summary>
    /// Picks the snap point nearest by full 3D distance and hands it to worldCameraAnim. It then
    /// refocuses on the nearest object and starts the cooldown that blocks taps and drags.
    /// </summary>
    public void HandleScaleEnd(object sender, System.EventArgs e, ScaleGesture _scaleGest) {
        isScaling = false;

        float minDistanceVal = float.MaxValue;
        int snapIdx = 0;

        for(int i=0; i<worldCamScalingPoints.Length; i++) {
            float inDistanceVal = Vector3.Distance(worldCamera.transform.localPosition, worldCamScalingPoints[i].localPosition);

            if (inDistanceVal < minDistanceVal) {
                minDistanceVal = inDistanceVal;
                snapIdx = i;
            }
        }

        worldCameraAnim.RequestedStateIndex = snapIdx;

        if (onScalingCompleted != null) {
            onScalingCompleted(snapIdx);
        }

        if (!isFocusing) {
            StartCoroutine(Focus(RetrieveClosestFocusable()));
        }

        StartCoroutine(scalingCoolDown());
    }

    public void HandleRotated(object sender, System.EventArgs e, RotateGesture _rotGest) {

    }

    public void HandleRotateEnd(object sender, System.EventArgs e, RotateGesture _rotGest) {

    }

    // Methods for customer classes

    public void AcceptStartSquareSpiralBasedWorld(Material teamEmblem, Dictionary<string, Dictionary<string, string>> _carsDatas, System.Action _worldCreatedCallback, int _addCarSlotNum = 1) {
        int callbackCnt = 2;
        System.Action changeCntCallback = () => {
            --callbackCnt;

            if (callbackCnt <= 0) {
                if (_worldCreatedCallback != null) {
                    _worldCreatedCallback();
                }
            }
        };

        carsDatas = _carsDatas;

        CreateVisualCars(teamEmblem, changeCntCallback);
        // Positioning does not wait for car setup, because visualCars is filled synchronously by
        // CreateVisualCars.
        PositionCarsBasedOnSquareSpiral(_addCarSlotNum);
        SetScreenPair();

        changeCntCallback();
    }

    /// <summary>
    /// Clearing the frame makes later FocusImmediately calls return early.
    /// </summary>
    public void AcceptEndWorld()
    {
        carSelectFrame = null;
        EndWorld();
    }

    public void AcceptFocusCarImmediately(CarSelect3DWorld_VisualCarObjInterface _visualCar) {
        FocusImmediately(_visualCar);
    }

    public void AcceptFocusCarImmediately(int _carIdx) {
        FocusImmediately(visualCars.GetFromValue(_carIdx));
    }

    /// <summary>
    /// The id must be a key of carsIDsIdxsPair. The Dictionary indexer throws KeyNotFoundException
    /// otherwise.
    /// </summary>
    public void AcceptFocusCarImmediately(string _carID) {
        FocusImmediately(visualCars.GetFromValue(carsIDsIdxsPair[_carID]));
    }
}
