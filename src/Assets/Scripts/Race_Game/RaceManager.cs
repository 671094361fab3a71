/*
 * Runs one race from loading to teardown. Load reads the stage dictionary, then sets up the
 * environment, track and cars in sequence, each step starting from the previous step's callback,
 * and reports progress and an error key through its own callback. SetupView binds the status panel
 * and camera to the player car, and ReadyToCountDown starts the countdown. StartRace and
 * ReleaseCar then turn the cars on, and ReleaseCar scores the player's launch timing. FixedUpdate
 * advances a millisecond race clock and steps every car, while car events update positions, lap
 * times and finish times. EndRace decides the win, counts stars and after a delay hands a result
 * dictionary to onEndRace; ExitRace destroys everything built and raises onExitRace.
 */
using UnityEngine;
using Twitchy;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Singleton holding all race state. The Load chain must complete before SetupView, and SetupView
/// before ReadyToCountDown, because the later steps read the track, the player car and the status
/// panel.
/// </summary>
public class RaceManager : TwitchySingleton<RaceManager>
{
    //Events
    public System.Action<bool, Dictionary<string, object>> onEndRace;
    /// <summary>
    /// Raised at the end of ExitRace, once the race objects have been destroyed.
    /// </summary>
    public System.Action onExitRace;
    /// <summary>
    /// Raised from ShowResultBox after the result box for the current mode is shown.
    /// </summary>
    public System.Action onShowResult;
    
    //Race Rules
    [SerializeField]
    private int star_score = 7000, star_time = 30;
    [SerializeField]
    private RaceStaticFactors staticFactors;
    [SerializeField]
    private WinType winType;
    [SerializeField]
    private int winValue;

    //Track
    [SerializeField]
    private TrackBuilder trackBuilder;

    //Car
    [SerializeField]
    private ModelCar carModelPrefab;
    [SerializeField]
    private CarStatusController[] carStatus;

    //Environment
    [SerializeField]
    Transform environmentHolder;
    [SerializeField]
    GameObject environmentGO;
    [SerializeField]
    Vector3 environmentPosition = Vector3.one, environmentRot = Vector3.zero, environmentScale = Vector3.one;
    
    //SFX
    [SerializeField]
    AudioSource[] motorSoundEffectSource;
    [SerializeField]
    AudioClip carOn, carLoop, carOff;
    [SerializeField]
    AudioClip[] carSfxClips;

    [SerializeField]
    private Shader lightMapShader;

    /// <summary>
    /// Track instance spawned from the downloaded bundle; it is parented under this manager and
    /// also handed to trackBuilder.
    /// </summary>
    private Track track;

    /// <summary>
    /// Race clock in milliseconds. FixedUpdate advances it, and it stops moving once the player
    /// reaches the goal or fails.
    /// </summary>
    private float timePass = 0;
    /// <summary>
    /// Multiplier on the race clock only; car movement is scaled separately by movingTimeScale and
    /// raceSpeedUpFactor.
    /// </summary>
    private float speed = 1f;
    private int bestLapTime = 0;
    /// <summary>
    /// Number of laps. RestData sets it to 1, and SetupTrack and ResetRace take it from the track's
    /// lane count.
    /// </summary>
    private int totalLap = 1;

    private bool startRace = false, endRace = false;
    /// <summary>
    /// Per-car lap start time and last lap duration, both in race-clock milliseconds and sized to
    /// numOfCar.
    /// </summary>
    private int[] lapStartTime, lapTime;

    private int numOfCar;
    /// <summary>
    /// Scale on car movement; it drops to 0.1 when the player's car fails, slowing every car until
    /// the race ends.
    /// </summary>
    private float movingTimeScale = 1f;
    /// <summary>
    /// Extra car speed multiplier, cycled from 1 to 4 by SpeedUpRace.
    /// </summary>
    private float raceSpeedUpFactor = 1f;
    /// <summary>
    /// Index into carStatus of the car the player controls.
    /// </summary>
    private int playerCarIdx = 0;

    private RaceStatusPanelView statePanelView;
    /// <summary>
    /// Packed powerup flags. The panel reads positions 0, 1 and 2 through Util.GetBool, and
    /// position 0 is also passed to the countdown.
    /// </summary>
    private int powerupUsed;

    /// <summary>
    /// playerReleased records that the launch input arrived, possibly before the race started, so
    /// that StartRace can apply it.
    /// </summary>
    private bool playerFail = false,playerGoal = false, playerReleased = false;

    private bool paused = false;

    [SerializeField]
    private List<int> carPos;
    [SerializeField]
    private List<float> carFinishTime;
    [SerializeField]
    private int finishedCar = 0;

    private bool winRace;

    private string stageId;
    private string trackId;
    private string envirId;

    /// <summary>
    /// Set once all cars are created. Pause toggling and DebugWin do nothing until it is true, and
    /// ExitRace clears it.
    /// </summary>
    private bool raceReady = false;

    [SerializeField]
    private RaceMode raceMode;
    /// <summary>
    /// Racer dictionaries in lane order, possibly shuffled by SetupData.
    /// </summary>
    private List<Dictionary<string, object>> racerInfoList;
    private Dictionary<string, object> raceStageData;

    /// <summary>
    /// Index of the car the camera follows; ChangeCamTarget cycles through the cars.
    /// </summary>
    private int camTargetIndex = 0;
    /// <summary>
    /// When zero or above, the lane shared by every car; -1 makes each car race in the lane
    /// matching its index. EndRace and ExitRace set it back to -1.
    /// </summary>
    private int carLaneIndex = -1;

    public RaceManager()
    {
    }

    public RaceMode RaceMode
    {
        get
        {
            return this.raceMode;
        }
    }

    public System.Collections.IList RacerInfoList
    {
        get
        {
            return this.racerInfoList;
        }
    }

    public Dictionary<string, object> GetPlayerInfo()
    {
        return this.racerInfoList[this.playerCarIdx];
    }

    public Dictionary<string, object> RaceStageData
    {
        get
        {
            return this.raceStageData;
        }
    }

    public bool Pause
    {
        get
        {
            return this.paused;
        }
    }

    /// <summary>
    /// Hides the base Instance and returns the stored singleton instance, typed as RaceManager.
    /// </summary>
    public static new RaceManager Instance
    {
        get
        {
            return TwitchySingleton<RaceManager>.instance;
        }
    }

    /// <summary>
    /// Registers this component as the singleton when Unity wakes it.
    /// </summary>
    protected new void Awake()
    {
        EstablishTwitchySingleton(this);
	}

    /// <summary>
    /// Stores the win rule and loads the static race factors, then runs the callback synchronously,
    /// so Load's setup chain continues within the same call.
    /// </summary>
    void LoadRaceRules(WinType wType, int wValue, System.Action callback)
    {
        this.staticFactors = GameDataManager.PartsDataManager.RaceStaticFactors;
        this.winType = wType;
        this.winValue = wValue;
        callback();
    }

    /// <summary>
    /// Downloads the environment bundle and spawns its main asset under environmentHolder with the
    /// configured local transform. If an environment already exists, it is destroyed, the new
    /// bundle is fully unloaded and the callback gets false, so ExitRace must run before another
    /// race is loaded.
    /// </summary>
    void SetupEnvironment(string envirId, System.Action<bool> callback)
    {
        ResourcesManager.GetDownloadedEnvironment(envirId, (AssetBundle envirAsset) =>
        {
            if (this.environmentGO != null)
            {
                Destroy(this.environmentGO);
                envirAsset.Unload(true);
                callback(false);
            }
            else
            {
                this.environmentGO = GameObject.Instantiate(envirAsset.mainAsset) as GameObject;
                // Only the root object takes the holder's layer; its children keep their own
                // layers.
                this.environmentGO.layer = environmentHolder.gameObject.layer;
				this.environmentGO.transform.SetParent(environmentHolder);

                this.environmentGO.transform.localScale = this.environmentScale;
                this.environmentGO.transform.localPosition = this.environmentPosition;
                this.environmentGO.transform.localEulerAngles = this.environmentRot;


                Renderer rend = environmentGO.GetComponent<Renderer>();
                // Expects the spawned root to carry a Renderer, whose material receives the
                // lightmap shader.
                rend.material.shader = this.lightMapShader;

				// Unload(false) frees the bundle but keeps the instantiated environment and the
				// assets it uses alive.
				envirAsset.Unload (false);
                callback(true);
            }
        });
    }

    /// <summary>
    /// Spawns the track from its bundle, replacing any previous one. The new track is rejected when
    /// the stage's declared length differs from the number of lane points, so mismatched track data
    /// fails the load.
    /// </summary>
    void SetupTrack(string trackId, Dictionary<string, object> trackData, System.Action<bool> callback)
    {
        ResourcesManager.GetTrackData(trackId, (AssetBundle trackAsset) =>
        {
            if (this.track != null)
            {
                Destroy(this.track.gameObject);
            }
            GameObject trackObj = GameObject.Instantiate(trackAsset.mainAsset) as GameObject;
            this.track = trackObj.GetComponent<Track>();

            //Check total length is equal or not
            int trackLength = System.Convert.ToInt32(trackData["length"]);

            // Example: a trackData length of 240 with a track holding 240 points passes, while 239
            // points destroys the new track and reports failure.
            if (trackLength != (int)this.track.lanesData.pointsPosition.Length) 
            {
                Destroy(this.track.gameObject);
				trackAsset.Unload(true);
                callback(false);
            }
            else
            {

                this.track.transform.SetParent(transform);
                this.track.transform.localScale = Vector3.one;
                this.trackBuilder.trackData = this.track;

                this.totalLap = this.trackBuilder.trackData.lanesData.numOfLanes;

                // BuildTrack runs after trackData is assigned, because it builds from that track.
                this.trackBuilder.BuildTrack();
				trackAsset.Unload(false);
                callback(true);
    }
        });
    }

    /// <summary>
    /// Creates cars one at a time by recursion: each car's asynchronous model setup calls CreateCar
    /// for the next index, and the callback fires with true only after the last index. Every
    /// visited index, even a null one, adds a position entry and an infinite finish time, keeping
    /// carPos and carFinishTime aligned with carStatus. A car whose real flag is false stops the
    /// chain with false, and no later cars are created.
    /// </summary>
    void CreateCar(int idx,List<RaceCarData> carDictList, System.Action<bool> callback)
    {
        if(idx >= carDictList.Count)
        {
            callback(true);
            return;
        }

        carPos.Add(idx);
        carFinishTime.Add(Mathf.Infinity);

        if(carDictList[idx] == null)
        {
            // Null entries get no GameObject or controller, so carStatus and
            // motorSoundEffectSource stay null at that index.
            CreateCar(idx + 1, carDictList, callback);
        }
        else
        {
            RaceCarData racerInfo = carDictList[idx];

            if (!racerInfo.real)
            {
                callback(false);
            }
            else
            {
                // Names are zero padded, so index 3 becomes CAR03.
                GameObject carGameObject = new GameObject("CAR" + idx.ToString("00"));
                carGameObject.transform.SetParent(this.transform);
                this.motorSoundEffectSource[idx] = carGameObject.AddComponent<AudioSource>();
                this.carStatus[idx] = carGameObject.AddComponent<CarStatusController>();

                // Each car's movement, failure and lap-end events are routed to this manager
                // before the car is initialised.
                this.carStatus[idx].OnCarMove += HandleOnCarMove;
                this.carStatus[idx].OnCarFail += HandleOnCarFail;
                this.carStatus[idx].OnEnterLapEnd += EnterLapEnd;
                
                ModelCar carModel = GameObject.Instantiate(this.carModelPrefab) as ModelCar;
                carModel.CacheTransform.SetParent(carGameObject.transform);
                carModel.CacheTransform.localPosition = Vector3.zero;
                // Scales the model to 0.95 of the prefab size inside the car object.
                carModel.CacheTransform.localScale = Vector3.one * 0.95f;
                carModel.CacheTransform.localRotation = Quaternion.identity;
				carModel.shadowCar = racerInfo.shadow;

                CarSpecs carSpecs = new CarSpecs(racerInfo, this.staticFactors);               

                CarManager.SetupRaceCar(carModel, racerInfo, (string carName) =>
                {
                    // With carLaneIndex 2, every car runs on lane 2; with -1, car 0 uses lane 0,
                    // car 1 uses lane 1, and so on.
                    int laneIndex = this.carLaneIndex < 0 ? idx : this.carLaneIndex;
                    if (GameDataManager.SystemSettingManager.CheckFunctionUnlock("CAR_SFX"))
                    {
                        this.carStatus[idx].Init(idx, carSpecs, this.staticFactors, this.track, laneIndex, carModel, this.carSfxClips, AudioManager.GetSFXVolume());
                    }
                    else
                    {
                        this.carStatus[idx].Init(idx, carSpecs, this.staticFactors, this.track, laneIndex, carModel);
                    }

                    // Recursing inside the callback keeps creation strictly sequential, so the
                    // next car starts only after this car's model is ready.
                    CreateCar(idx + 1, carDictList, callback);
                });
            }
        }
    }

    /// <summary>
    /// Resizes per-car storage to the list size, then starts the car creation chain at index 0.
    /// carPos and carFinishTime start empty because CreateCar fills them.
    /// </summary>
    void SetupCar(List<RaceCarData> carDictList, System.Action<bool> callback)
    {
        this.playerReleased = false;

        this.carStatus = new CarStatusController[carDictList.Count];
        this.carPos = new List<int>();
        this.carFinishTime = new List<float>();

        this.motorSoundEffectSource = new AudioSource[carDictList.Count];
        this.numOfCar = carDictList.Count;
        this.lapStartTime = new int[this.numOfCar];
        this.lapTime = new int[this.numOfCar];

        // Only the real-car result from CreateCar is forwarded; no other failure is reported from
        // here.
        CreateCar(0, carDictList, (bool real) =>
        {
			callback(real);
        });
    }

    /// <summary>
    /// Valid only after SetupCar has created the car at playerCarIdx.
    /// </summary>
    CarStatusController PlayerCar
    {
        get { return this.carStatus[this.playerCarIdx]; }
    }

    /// <summary>
    /// Returns race state to pre-load values; Load and SetupTrack set the player index and lap
    /// count again afterwards.
    /// </summary>
    void RestData(RaceMode rMode)
    {
        this.movingTimeScale = 1f;
        this.finishedCar = 0;
        this.totalLap = 1;
        this.timePass = 0;
        this.bestLapTime = 0;
        this.startRace = false; this.endRace = false;
        this.speed = 1f;
        this.playerCarIdx = 0;
        this.raceMode = rMode;
        this.playerFail = false;
        this.playerGoal = false;
        this.raceSpeedUpFactor = 1f;
    }
    
    /// <summary>
    /// Stores the racers and stage dictionary for the parameterless Load. Racers are shuffled only
    /// when randomIdx is set and no shared lane is given.
    /// </summary>
    public void SetupData(RaceMode rMode, List<Dictionary<string, object>> racerInfos, Dictionary<string, object> raceData, bool randomIdx, int samelaneIndex = -1)
    {
        TwitchyDebug.UpdateDictionary("raceData", raceData);
        this.raceMode = rMode;
        if(randomIdx && samelaneIndex == -1)
        {
            // Ordering by a new Guid per element gives a random permutation of the list.
            this.racerInfoList = racerInfos.OrderBy(a => System.Guid.NewGuid()).ToList();
        }
        else
        {
            this.racerInfoList = racerInfos;
        }
        this.raceStageData = raceData;
        this.carLaneIndex = samelaneIndex;
    }

    /// <summary>
    /// Converts racer dictionaries into car data, gives every car the same battery parts entry,
    /// then calls the full Load with no powerups used. Entries with a car dictionary go through the
    /// parts data manager, and entries that already carry a RaceCarData are used directly. The
    /// player index is the last entry holding a player key.
    /// </summary>
    public void Load(System.Action<float, string> finishCallback)
    {
        int playerIdx = 0;
        List<RaceCarData> newCarList = new List<RaceCarData>();
        Dictionary<string, object> batteryData = GameDataManager.PartsDataManager.GetPartsDict("E0001");
        for(int i = 0; i < this.racerInfoList.Count; i++)
        {
            if (this.racerInfoList[i].ContainsKey("player"))
            {
                playerIdx = i;
            }
            if (this.racerInfoList[i].ContainsKey("car"))
            {
                Dictionary<string, object> raceCarInfo = (Dictionary<string, object>)racerInfoList[i]["car"];
                RaceCarData raceCarData = GameDataManager.PartsDataManager.GetRaceCarData(raceCarInfo);
                raceCarData.partsDict[EditablePartTypeEnum.battery] = new BatteryData(batteryData);
                newCarList.Add(raceCarData);
            }
            else if (this.racerInfoList[i].ContainsKey("RaceCarData"))
            {
                RaceCarData raceCarData = (RaceCarData)racerInfoList[i]["RaceCarData"];
                raceCarData.partsDict[EditablePartTypeEnum.battery] = new BatteryData(batteryData);
                newCarList.Add(raceCarData);
            }
        }

        Load(this.raceMode, 0, this.raceStageData, newCarList, playerIdx, finishCallback);
    }

    /// <summary>
    /// Loads a race in order: rules, environment, track, cars. Progress is reported as 0.1, 0.4,
    /// 0.5 and finally 1, with FINISHED or an error key (LOAD_ENVIR_ERROR, LOAD_TRACK_ERROR,
    /// DATA_CHECK_ERROR). Each step starts only from the previous step's success callback, so a
    /// failure stops everything after it. raceData must contain stage_id, track_id, envir_id,
    /// envir_pos, win_type, win_value and trackData, or the casts and lookups throw.
    /// </summary>
    public void Load(RaceMode rMode, int puUsed, Dictionary<string, object> raceData, List<RaceCarData> carDictList, int carIndex, System.Action<float, string> finishCallback)
    {
        this.RestData(rMode);

        this.raceStageData = raceData;

		// Star thresholds come from the stage only in these modes; other modes keep the serialized
		// values.
		if (rMode == RaceMode.STORY || rMode == RaceMode.ACTIVITY)
        {
            if (raceData.ContainsKey("star_score"))
            {
                this.star_score = System.Convert.ToInt32(raceData["star_score"]);
            }
            if (raceData.ContainsKey("star_time"))
            {
                this.star_time = System.Convert.ToInt32(raceData["star_time"]);
            }
        }

        this.stageId = (string)raceData["stage_id"];

        this.trackId = (string)raceData["track_id"];

        this.envirId = (string)raceData["envir_id"];

        this.environmentPosition = Util.StringToVector3((string)raceData["envir_pos"], ',');

        if (raceData.ContainsKey("envir_rot"))
        {
            this.environmentRot = Util.StringToVector3((string)raceData["envir_rot"], ',');
        }

        if (raceData.ContainsKey("envir_scal"))
        {
            this.environmentScale = Util.StringToVector3((string)raceData["envir_scal"], ',');
        }
        
        this.powerupUsed = puUsed;
        this.playerCarIdx = carIndex;

        this.camTargetIndex = this.playerCarIdx;

        WinType winType = Util.ParseTo<WinType>((string)raceData["win_type"]);
        int winValue = System.Convert.ToInt32(raceData["win_value"]);
        // Time attack limits are scaled by 1000 to match the millisecond timePass, so a limit of
        // 45 becomes 45000.
        if (winType == WinType.time_attack)
        {
            winValue = ((int)winValue) * 1000;
        }
        
        // Requested at load time so the finishrace ad can be ready when ShowResultBox checks for
        // it.
        AdManager.RequestAd("finishrace", false, null);

        LoadRaceRules(winType, winValue, () =>
        {            
            finishCallback(0.1f, "LOADING_ENVIRONMENT");
            
            this.SetupEnvironment(this.envirId, (bool load_envir_success) =>
            {
                if (load_envir_success)
                {
                    finishCallback(0.4f, "LOADING_TRACK");
                    
                    this.SetupTrack(this.trackId, (Dictionary<string, object>)raceData["trackData"], (bool load_track_success) =>
                    {
                        if (load_track_success)
                        {
                            finishCallback(0.5f, "LOADING_CARS");
                            
                            this.SetupCar(carDictList, (bool real) =>
                            {
                                if (real)
                                {
                                    this.raceReady = true;
                                    finishCallback(1f, "FINISHED");
                                }
                                else
                                {
                                    finishCallback(1f, "DATA_CHECK_ERROR");
                                }
                            });
                        }
                        else
                        {
                            finishCallback(1f, "LOAD_TRACK_ERROR");
                        }
                    });
                }
                else
                {
                    finishCallback(1f, "LOAD_ENVIR_ERROR");
                }
            });
        });

    }

    /// <summary>
    /// Hides the menu camera and binds the status panel's buttons and the player car's energy,
    /// speed and stability events. It then points the race camera at the player and runs a
    /// mode-specific intro. finishCallback runs only after the enter animation and the car control
    /// display, and in PVP modes after the lane info display as well. It needs a completed Load,
    /// because it reads PlayerCar and the track.
    /// </summary>
    public void SetupView(UIPanelView uiView, System.Action finishCallback)
    {
        MainUIController.Instance.Main3DCamera.gameObject.SetActive(false);
		statePanelView = uiView as RaceStatusPanelView;
        this.statePanelView.gameObject.SetActive(true);
        this.statePanelView.OnClickChangeCam += HandleOnCamChanged;
        this.statePanelView.OnClickRepeatRace += HandleOnRepeatRace;
        // The panel's speed-up event is bound to camera switching, not to SpeedUpRace.
        this.statePanelView.OnSpeedUp += this.ChangeCamTarget;

        // The mode name is the default music, and a stage bgm entry overrides it.
        string bgmAudio = Util.GetName(raceMode);
        if (raceStageData != null && raceStageData.ContainsKey("bgm"))
        {
            bgmAudio = (string)raceStageData["bgm"];
        }

        this.statePanelView.Setup(bgmAudio, this.totalLap, this.PlayerCar.carSpecs.stabSegments, this.PlayerCar.carSpecs.enSegments, this.track.CountLapLengths());
        this.statePanelView.SetupCarProgress(this.carStatus.Length, this.playerCarIdx);

        this.statePanelView.SetupPowerups(Util.GetBool(this.powerupUsed, 0), Util.GetBool(this.powerupUsed, 1), Util.GetBool(this.powerupUsed, 2));

		// The speed label shows the followed lane, for example L1 for car 0.
		this.statePanelView.RaceSpeed = "L" + (this.camTargetIndex + 1);
        this.statePanelView.Lap = this.PlayerCar.Lap;
        this.statePanelView.TimePass = (int)this.timePass;
        this.statePanelView.LastLapTime = this.bestLapTime;

        this.PlayerCar.OnEnergyChanged += HandleOnCarEnergyChanged;
        this.PlayerCar.OnCarSpeedChanged += HandleOnCarSpeedChanged;
        this.PlayerCar.OnCarStabilityChanged += HandleOnCarStabilityChanged;

        this.trackBuilder.cameraConroller.SetTarget(this.PlayerCar.transform);
        this.trackBuilder.cameraConroller.FocusStartPoint();
        this.trackBuilder.cameraConroller.CameraOn();
        this.trackBuilder.cameraConroller.UpdateCamera();
        
		if (this.raceMode == RaceMode.STORY || this.raceMode == RaceMode.ACTIVITY)
        {
            int exp = GameDataManager.PlayerDataManager.TotalExp;
            int playerLevel = 0, currentMaxExp = 0, currentExp = 0;
            GameDataManager.PlayerDataManager.ExpToLevelData(exp, out playerLevel, out currentExp, out currentMaxExp);
            this.statePanelView.InitStoryResult(playerLevel, currentExp, (int level) =>
                {
                    return GameDataManager.PlayerDataManager.GetMaxExp(level);
                });
            this.statePanelView.PlayViewEnterAnimation(() =>
                {
                    this.statePanelView.ShowCarControl(finishCallback);
                });
        }
        else if (this.raceMode == RaceMode.PVP || this.raceMode == RaceMode.TEST_PVP)
        {
			if (GameDataManager.PvpDataManager.HasPvpRaceRecord)
            {
                Dictionary<string, object> pvpRecord = GameDataManager.PvpDataManager.GetPlayerRaceRecord(
                                                             GameDataManager.PvpDataManager.GetPvpEventId());
                
                int rank = System.Convert.ToInt32(pvpRecord["rank"]);
                int total = System.Convert.ToInt32(pvpRecord["total"]);
                int rankingPts = System.Convert.ToInt32(pvpRecord["rankingPts"]);
                
                this.statePanelView.InitPvpResult(rankingPts, rank, total);
            }
            else
            {
                this.statePanelView.InitPvpResult(0, 0, 1);
            }
            this.statePanelView.PlayViewEnterAnimation(() =>
                {
                    this.statePanelView.ShowLaneInfos(this.racerInfoList, this.carLaneIndex, () =>
                        {
                            this.statePanelView.ShowCarControl(finishCallback);
                        });
                });
            
        }
        else if (this.raceMode == RaceMode.TA || this.raceMode == RaceMode.TEST_TA)
        {
            Dictionary<string, object> timeAttackRecord = GameLocalSaveManager.GetRaceRecords(
                GameDataManager.PvpDataManager.GetTimeAttackEventId());
            // -1 marks that no best time has been recorded for this time attack event.
            int totalTime = -1;
            int totalStars = 3;
            if (timeAttackRecord.ContainsKey("bestRecord"))
            {
                var bestRecord = (Dictionary<string, object>)timeAttackRecord["bestRecord"];
                totalTime = System.Convert.ToInt32(bestRecord["time"]);
            }
            
            this.statePanelView.InitTaResult(totalTime, totalStars);
            this.statePanelView.PlayViewEnterAnimation(() =>
                {
                    this.statePanelView.ShowCarControl(finishCallback);
                });
        }
        
    }

    /// <summary>
    /// Unpauses and starts the countdown. The panel calls StartRace when the countdown ends, and
    /// ReleaseCar with the player's launch timing.
    /// </summary>
    public void ReadyToCountDown()
    {
        this.paused = false;

        this.statePanelView.ReadyToCountDown(Util.GetBool(this.powerupUsed, 0), () =>
            {
                //Start Race command functions
                StartRace();
            }, (float overTime) =>
            {
                //Release Car command functions
                this.ReleaseCar(overTime);
            });
        
    }

    /// <summary>
    /// Handles movement of any car: the camera follows the player, the panel shows progress and
    /// score, and carPos stays ordered by progress. Sorting happens only when a car overtakes the
    /// car listed just ahead of it, so steady movement costs one comparison. Example: with carPos
    /// [0,1,2], if car 2 passes car 1 the list becomes [0,2,1]. A car that has reached the goal no
    /// longer changes the order.
    /// </summary>
    void HandleOnCarMove(int idx, float progress)
    {
        if (idx == this.playerCarIdx)
        {
            this.trackBuilder.cameraConroller.UpdateCamera();
        }

        // The idx bound ignores events from cars outside the current car count.
        if (!endRace && idx < this.numOfCar && !this.carStatus[idx].Goal)
        {
            this.statePanelView.UpdateCarProgress(idx, progress);
        }

        if (idx == this.playerCarIdx && !this.carStatus[idx].Goal)
        {
            this.statePanelView.Score = this.PlayerCar.Score;
        }

        int posIndex = this.carPos.IndexOf(idx);

        // Position 0 is the leader, which has nobody ahead to overtake.
        if (posIndex != 0)
        {
            if (!this.carStatus[idx].Goal)
            {
                if (this.carStatus[idx].CarProgress > this.carStatus[this.carPos[posIndex - 1]].CarProgress)
                {
                    this.carPos.Sort((p1, p2) =>
                        {
                            // Comparing p2 with p1 sorts by descending progress, so the furthest
                            // car comes first.
                            return this.carStatus[p2].CarProgress.CompareTo(this.carStatus[p1].CarProgress);
                        });
                }
            }
        }
    }

    void HandleOnCarSpeedChanged(CarStatusController sender, float val)
    {
        // Negative speeds are shown as zero.
        this.statePanelView.Speed = Mathf.Max(0, val);
    }

    void HandleOnCarStabilityChanged(float sVal, float jVal)
    {
        // The panel shows the remaining margin, so values from the car are inverted: 0.3 is shown
        // as 0.7.
        this.statePanelView.Stability = 1f - sVal;
        this.statePanelView.JumpStab = 1f - jVal;
    }

    void HandleOnCarEnergyChanged(CarStatusController sender, float val)
    {
        this.statePanelView.Energy = val;
    }

    void HandleOnCamChanged(int idx)
    {
        this.trackBuilder.cameraConroller.ChangeCameraPoint(idx);
        this.trackBuilder.cameraConroller.UpdateCamera();
    }

    /// <summary>
    /// Repeats the race in place and, once the reset animation ends, shows car control and then
    /// starts a new countdown.
    /// </summary>
    void HandleOnRepeatRace()
    {
        this.ResetRace( ()=>
        {
            this.statePanelView.ShowCarControl(this.ReadyToCountDown);
        } );
    }

    /// <summary>
    /// Restores clock, lap and flag state, puts carPos back in index order, clears finish times and
    /// resets each car. It then reinitialises the panel and camera as SetupView does, without
    /// rebuilding the track or cars. Lap arrays are reallocated so that old lap times are not
    /// carried over. finishCallback runs after the enter animation.
    /// </summary>
    void ResetRace(System.Action finishCallback)
    {
        this.camTargetIndex = 0;
        this.movingTimeScale = 1f;
        this.finishedCar = 0;
        this.totalLap = this.trackBuilder.trackData.lanesData.numOfLanes;
        this.timePass = 0;
        this.bestLapTime = 0;
        this.startRace = false; this.endRace = false;
        this.speed = 1f;
        this.camTargetIndex = this.playerCarIdx;
        this.playerFail = false;
        this.playerGoal = false;
        this.playerReleased = false;
        this.lapStartTime = new int[this.numOfCar];
        this.lapTime = new int[this.numOfCar];
        for (int i = 0; i < this.carPos.Count; i++)
        {
            this.carPos[i] = i;
        }
        for (int i = 0; i < this.carFinishTime.Count; i++)
        {
            this.carFinishTime[i] = Mathf.Infinity;
        }
        for (int i = 0; i < this.carStatus.Length; i++)
        {
            this.carStatus[i].Reset();
        }        
        MainUIController.Instance.Main3DCamera.gameObject.SetActive(false);
        
        string bgmAudio = Util.GetName(raceMode);
        if (raceStageData != null && raceStageData.ContainsKey("bgm"))
        {
            bgmAudio = (string)raceStageData["bgm"];
        }
        this.statePanelView.Setup(bgmAudio, this.totalLap, this.PlayerCar.carSpecs.stabSegments, this.PlayerCar.carSpecs.enSegments, this.track.CountLapLengths());
        this.statePanelView.SetupCarProgress(this.carStatus.Length, this.playerCarIdx);
        
		if (this.raceMode == RaceMode.STORY || this.raceMode == RaceMode.ACTIVITY)
        {
            int exp = GameDataManager.PlayerDataManager.TotalExp;
            int playerLevel = 0, currentMaxExp = 0, currentExp = 0;
            GameDataManager.PlayerDataManager.ExpToLevelData(exp, out playerLevel, out currentExp, out currentMaxExp);
            this.statePanelView.InitStoryResult(playerLevel, currentExp, (int level) =>
                {
                    return GameDataManager.PlayerDataManager.GetMaxExp(level);
                });
        }
        else if (this.raceMode == RaceMode.PVP)
        {
            if (GameDataManager.PvpDataManager.HasPvpRaceRecord)
            {
                Dictionary<string, object> pvpRecord = GameDataManager.PvpDataManager.GetPlayerRaceRecord(
                    GameDataManager.PvpDataManager.GetPvpEventId());

                int rank = System.Convert.ToInt32(pvpRecord["rank"]);
                int total = System.Convert.ToInt32(pvpRecord["total"]);
                int rankingPts = System.Convert.ToInt32(pvpRecord["rankingPts"]);

                this.statePanelView.InitPvpResult(rankingPts, rank, total);
            }
            else
            {
                this.statePanelView.InitPvpResult(0, 0, 1);
            }
            
        }
        
        this.statePanelView.Lap = this.PlayerCar.Lap;
        this.statePanelView.TimePass = (int)this.timePass;
        this.statePanelView.LastLapTime = this.bestLapTime;

        this.trackBuilder.cameraConroller.SetTarget(this.PlayerCar.transform);
        this.trackBuilder.cameraConroller.FocusStartPoint();
        this.trackBuilder.cameraConroller.CameraOn();
        this.trackBuilder.cameraConroller.UpdateCamera();
        this.statePanelView.PlayViewEnterAnimation(() =>
            {
                finishCallback();
            });
    }

    /// <summary>
    /// Toggles pause on the singleton through HandleOnClickPause.
    /// </summary>
    public static void PauseRace(bool _isPause)
    {
        Instance.HandleOnClickPause();
    }

    /// <summary>
    /// Cycles the car speed multiplier through 1, 2, 3, 4 and back to 1. The race clock in
    /// FixedUpdate does not use it.
    /// </summary>
    public void SpeedUpRace()
    {
        this.raceSpeedUpFactor++;
        if (this.raceSpeedUpFactor > 4f)
        {
            this.raceSpeedUpFactor = 1f;
        }
        this.statePanelView.RaceSpeed = "x" + this.raceSpeedUpFactor;
    }

    /// <summary>
    /// Moves the camera to the next car, wrapping to 0 after the last. It is ignored once the
    /// player has failed, so the camera stays on the failed car.
    /// </summary>
    void ChangeCamTarget()
    {
        if (this.playerFail)
        {
            return;
        }
        this.camTargetIndex = ((this.camTargetIndex + 1) % this.carStatus.Length);
		this.trackBuilder.cameraConroller.SetTarget(this.carStatus[this.camTargetIndex].transform);
		this.statePanelView.RaceSpeed = "L" + (this.camTargetIndex + 1);
    }

    /// <summary>
    /// When a race has loaded, ends it at once with a made-up result marked with debug.
    /// </summary>
    public static void DebugWin(bool isWin, int stars)
    {
        if (Instance.raceReady)
        {
            var result = new Dictionary<string, object>();

            result["score"] = 0;
            result["stars"] = stars;
            result["time"] = 10000000;
            result["pos"] = isWin ? 1 : 3;
            result["debug"] = true;
            Instance.onEndRace(isWin, result);
        }
    }

    /// <summary>
    /// Toggles pause on every car and its engine sound and logs the change. It does nothing before
    /// loading completes or after the player fails.
    /// </summary>
    void HandleOnClickPause()
    {
        if (Instance.playerFail)
        {
            return;
        }
        if (!raceReady)
        {
            return;
        }
        if (!Instance.paused)
        {
            Instance.paused = true;
            for (int i = 0; i < Instance.carStatus.Length; i++)
            {
                Instance.carStatus[i].Pause = true;
                motorSoundEffectSource[i].enabled = false;
            }
            FlurryTopManager.LogPauseRace(GameDataManager.PlayerDataManager.PlayerLevel, RaceManager.Instance.RaceMode, stageId);
        }
        else
        {
            Instance.paused = false;
            for (int i = 0; i < Instance.carStatus.Length; i++)
            {
                Instance.carStatus[i].Pause = false;
                motorSoundEffectSource[i].enabled = true;
            }
            FlurryTopManager.LogResumeRace(GameDataManager.PlayerDataManager.PlayerLevel, RaceManager.Instance.RaceMode, stageId);
        }
    }

    /// <summary>
    /// Counts a failed car as finished with an infinite time. If it is the player's car and the
    /// race is still running, all cars slow to a tenth and the camera returns to the player. Two
    /// seconds later every car is paused, engines are muted and the race ends as lost.
    /// </summary>
    void HandleOnCarFail(int idx)
    {
        this.finishedCar++;
        this.carFinishTime[idx] = Mathf.Infinity;
        if (!endRace && idx == this.playerCarIdx)
        {
            playerFail = true;
            this.movingTimeScale = 0.1f;
            
            Vector3 turnRate = Vector3.zero;
            if (Instance.carStatus[idx].TurningValue > 0)
            {
                turnRate.x = -1f;
            }
            else
            {
                turnRate.x = 1f;
            }
            
            this.camTargetIndex = this.playerCarIdx;
            this.trackBuilder.cameraConroller.SetTarget(this.carStatus[this.camTargetIndex].transform);
            this.statePanelView.RaceSpeed = "L" + (this.camTargetIndex + 1);
            TweenBridge.delayedCall(2f, () =>
            {
                this.trackBuilder.cameraConroller.FocusFailPoint();
                for (int i = 0; i < Instance.carStatus.Length; i++)
                {
                    Instance.carStatus[i].Pause = true;
                    motorSoundEffectSource[i].enabled = false;
                }
                EndRace(false);
            });
        }
    }

    /// <summary>
    /// Records the lap duration as race time since the lap began. Only the player's car updates the
    /// panel and advances its own lap start. The shown lap is clamped to totalLap, so with 3 laps a
    /// car crossing into lap 4 at the finish still shows 3. A goal flag passes the car to CarGoal
    /// with the current race time.
    /// </summary>
    void EnterLapEnd (int carIdx, int lap, bool goal)
	{
        this.lapTime[carIdx] = (int)this.timePass - lapStartTime[carIdx];
        if (carIdx == this.playerCarIdx)
        {
            this.statePanelView.LastLapTime = lapTime[carIdx];
            this.statePanelView.AddLapRecord(lap - 1,lapTime[carIdx]);

            int newLap = lap;
            if(newLap > totalLap)
            {
                newLap = totalLap;
            }
            this.statePanelView.Lap = newLap;
            lapStartTime[carIdx] = (int)this.timePass;
            if (goal)
            {
                this.playerGoal = true;
                this.statePanelView.PlayerGoal();
            }
        }
        if (goal)
        {
            this.CarGoal (carIdx, timePass);
        }
    }

    /// <summary>
    /// Stores the car's finish time. Only the player's finish ends the race; AI cars that finish
    /// earlier just receive their time for the final ordering.
    /// </summary>
    void CarGoal(int carIdx, float time)
    {		
        this.finishedCar++;
        this.carFinishTime[carIdx] = time;
        if (carIdx == this.playerCarIdx && !endRace)
        {
            EndRace (true);
        }
    }
    /// <summary>
    /// Marks the race as started. In the test modes no car moves until ReleaseCar. Otherwise every
    /// AI car dashes with a random boost of up to 0.4 and starts its engine sound. A player who
    /// pressed launch before the start gets ReleaseCar(-1), which counts as a failed start.
    /// </summary>
    void StartRace()
    {
        this.statePanelView.Lap = 1;
        this.startRace = true;
        if (this.raceMode == RaceMode.TEST_PVP || this.raceMode == RaceMode.TEST_TA)
        {
            if (playerReleased && !PlayerCar.IsTurnedOn)
            {
                ReleaseCar(-1);
            }
        }
        else
        {
            for (int i = 0; i < this.carStatus.Length; i++)
            {
                if (i != playerCarIdx)
                {
                    this.carStatus[i].Dash(Random.Range(0f, 0.4f));
                    this.carStatus[i].TurnOn();
                    StartCoroutine(PlayCarSEX(i));
                }
            }
            if (playerReleased && !PlayerCar.IsTurnedOn)
            {
                ReleaseCar (-1);
            }
        }
    }

    /// <summary>
    /// Launches the player. Before the race starts it only records the press; after that, the
    /// timing decides the boost. Below 0 is a failed start with no boost, under 0.1 is perfect at
    /// 0.4, 1 or more is normal with no boost, and anything between is good at 0.2. For example,
    /// 0.05 gives 0.4 and 0.5 gives 0.2. Test modes launch every car with the player's boost, and
    /// half a second later the camera switches to point 0.
    /// </summary>
    void ReleaseCar(float overTime)
    {
        playerReleased = true;
        if (startRace)
        {
			this.statePanelView.HideStartButton ();
            FlurryTopManager.LogStartRace(GameDataManager.PlayerDataManager.PlayerLevel, raceMode, stageId, overTime.ToString("F2"));
            float boostVal = 0;

            if (overTime < 0)
        {
            this.statePanelView.PlayerFailStart();   
            }
            else if (overTime < 0.1f)
            {
                this.statePanelView.PlayerPerfectStart();
                boostVal = 0.4f;
            }
            else if (overTime >= 1f)
        {
            this.statePanelView.PlayerNormalStart();
        }
            else
            {
                boostVal = 0.2f;
                this.statePanelView.PlayerGoodStart();
            }

            if (this.raceMode == RaceMode.TEST_PVP || this.raceMode == RaceMode.TEST_TA)
            {
                for (int i = 0; i < this.carStatus.Length; i++)
                {
                    this.carStatus[i].Dash(boostVal);
                    this.carStatus[i].TurnOn();
                    StartCoroutine(PlayCarSEX(i));
                }
            }
            else
            {
        this.PlayerCar.Dash(boostVal);
        this.PlayerCar.TurnOn();
        StartCoroutine(PlayCarSEX (playerCarIdx));
            }

        TweenBridge.delayedCall(0.5f, () =>
        {
            this.trackBuilder.cameraConroller.ChangeCameraPoint(0);
        });
    }
    }

    /// <summary>
    /// Advances the race clock in milliseconds and steps every car on each physics tick. The clock
    /// stops when the race ends, the player fails or the game is paused, and it shows the player's
    /// finish time after the goal. Cars keep updating regardless and handle their own pause state.
    /// Inside FixedUpdate, Unity's deltaTime returns the fixed timestep.
    /// </summary>
    void FixedUpdate()
    {
        if (!this.startRace) { return; }

        float dTime = Time.deltaTime;
        
        if (!endRace && !this.playerFail)
        {
            if (!this.paused)
            {
                if (this.playerGoal)
                {
                    this.statePanelView.TimePass = (int)this.carFinishTime[this.playerCarIdx];
                }
                else
                {
                    // Example: a 0.02 s tick at speed 1 adds 20 ms.
                    this.timePass += (dTime * 1000) * this.speed;
                    this.statePanelView.TimePass = (int)this.timePass;
                }
            }
        }
        for (int i = 0; i < this.carStatus.Length; i++)
        {
            // Cars move with the slowdown and speed-up multipliers, so at x2 one 0.02 s tick moves
            // the cars by 0.04 s.
            this.carStatus[i].UpdateCar(dTime * this.movingTimeScale * this.raceSpeedUpFactor);
        }
    }

    /// <summary>
    /// Stops coroutines and the panel, decides the result, plays the engine stop clip on every car,
    /// counts stars and logs the outcome. Two seconds later it sends the result to onEndRace. pos
    /// starts at last place, which is what gets reported when the player did not reach the goal or
    /// the win type is not order.
    /// </summary>
    void EndRace(bool goal)
    {
        this.StopAllCoroutines();
        this.endRace = true;
        this.statePanelView.Stop();
        int pos = carPos.Count - 1;

        if (goal && !playerFail)
        {
            if (this.winType == WinType.order)
            {
                // Sorting by finish time puts unfinished and failed cars, which hold Infinity,
                // last.
                this.carPos.Sort((p1, p2) =>
                    {
                        return this.carFinishTime[p1].CompareTo(this.carFinishTime[p2]);
                    });
                pos = carPos.IndexOf(this.playerCarIdx);
                // Example: with winValue 3, finishing second gives pos 1, which wins; finishing
                // fourth gives pos 3, which loses.
                winRace = (pos < winValue);
                if (winRace)
                {
                    AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_WIN);
                }
                else
                {
                    AudioManager.PlaySFX(AudioManager.SFXEnum.RACE_LOSE);
                }
            }
            else if(winType == WinType.time_attack)
            {
                // Example: a clock of 44000 ms against a limit of 45000 wins.
                winRace = (this.timePass < winValue);
            }
        }
        else
        {
            winRace = false;
        }

        for (int i = 0; i < this.motorSoundEffectSource.Length; i++)
        {
            this.motorSoundEffectSource[i].clip = this.carOff;
            this.motorSoundEffectSource[i].loop = false;
            this.motorSoundEffectSource[i].volume = AudioManager.GetSFXVolume();
            this.motorSoundEffectSource[i].Play();
        }

        int gotStars = CountStars(this.raceMode, winRace, (int)this.timePass, PlayerCar.Score);

        TweenBridge.delayedCall(2f, () =>
        {
            string resultString = string.Empty;
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["stars"] = gotStars;
            result["time"] = this.timePass;
            result["pos"] = pos + 1;
            // The data string holds the race summary, then the panel's data, the car count and
            // each car's data, in that order.
            resultString = GetDataString(gotStars, pos + 1);
            resultString += this.statePanelView.GetDataString();
            resultString += this.carStatus.Length.ToString();
            for (int i = 0; i < this.carStatus.Length; i++)
            {
                resultString += this.carStatus[i].GetDataString();
            }
            result["raceData"] = resultString.SimNumString();
            this.onEndRace(winRace, result);
        });
        
        FlurryTopManager.LogFinishRace( GameDataManager.PlayerDataManager.PlayerLevel, raceMode, stageId, winRace );

        if (winRace)
        {
            FlurryTopManager.LogWin(raceMode, stageId, gotStars, PlayerCar.Score, (int)timePass);
        }
        else if(goal)
        {
            // A player who finished but lost is logged under Rules with whole seconds, so 52340 ms
            // is logged as 52.
            FlurryTopManager.LogLose(raceMode, stageId, "Rules", ((int)(this.timePass / 1000)).ToString());
        }
        else
        {
            // A failed player is logged as Off Track with progress as a whole percentage.
            FlurryTopManager.LogLose(raceMode, stageId, "Off Track", ((int)(PlayerCar.CarProgress * 100)).ToString());
        }

        // Clearing the shared lane makes the next race default to one lane per car unless
        // SetupData sets it again.
        this.carLaneIndex = -1;
    }

    /// <summary>
    /// Builds a fixed-order digit string: the mode plus one, the fail and goal flags and the
    /// six-digit score. Then come the stars, the six-digit clock and the place. Last come the
    /// player's last lap time and lap start, six digits each, and the player index.
    /// </summary>
    string GetDataString(int gotStars, int pos)
    {
        string retData = string.Empty;
        retData += ((int)this.raceMode + 1).ToString();
        retData += playerFail ? "1" : "0";
        retData += playerGoal ? "1" : "0";
        retData += PlayerCar.Score.ToString("000000");
        retData += gotStars.ToString();
        retData += this.timePass.ToString("000000");
        retData += pos.ToString();
        retData += this.lapTime[this.playerCarIdx].ToString("000000");
        retData += this.lapStartTime[this.playerCarIdx].ToString("000000");
        retData += this.playerCarIdx.ToString();
        return retData;
    }

    /// <summary>
    /// Shows the result box for the current mode: story modes use the player's stored experience
    /// and PVP uses ranking data, and every box closes through ExitRace. PVP mode expects a ranking
    /// dictionary in result. Afterwards it raises onShowResult and shows the finishrace ad if one
    /// is ready.
    /// </summary>
    public void ShowResultBox(Dictionary<string, object> result, int gotStars)
    {
        TwitchyDebug.UpdateDictionary("Race Result", result);

        if (this.raceMode == RaceMode.STORY || this.raceMode == RaceMode.ACTIVITY)
        {
            int exp = 0;
            int playerLevel = 0, currentMaxExp = 0, currentExp = 0;
            
            exp = System.Convert.ToInt32(GameDataManager.PlayerDataManager.BasicData["exp"]);
            GameDataManager.PlayerDataManager.ExpToLevelData(exp, out playerLevel, out currentExp, out currentMaxExp);

            this.statePanelView.ShowStoryResultBox(gotStars, winRace, (int)this.timePass, PlayerCar.Score, playerLevel, currentExp, result, this.ExitRace);
        }
        else if (this.raceMode == RaceMode.PVP)
        {
            var rankingDict = (Dictionary<string, object>)result["ranking"];
            Dictionary<string, object> pvpRecord = GameDataManager.PvpDataManager.GetPlayerRaceRecord(
                GameDataManager.PvpDataManager.GetPvpEventId());
            
            int rank = System.Convert.ToInt32(pvpRecord["rank"]);
            int total = System.Convert.ToInt32(pvpRecord["total"]);
            int rankingPts = System.Convert.ToInt32(rankingDict["rankingPts"]);
            
            this.statePanelView.ShowPvpResultBox(gotStars, winRace, (int)this.timePass, PlayerCar.Score, rankingPts, rank, total, result, this.ExitRace);
        }
        else if(this.raceMode == RaceMode.TEST_PVP)
        {
            if (GameDataManager.PvpDataManager.HasPvpRaceRecord)
            {
                Dictionary<string, object> pvpRecord = GameDataManager.PvpDataManager.GetPlayerRaceRecord(
                    GameDataManager.PvpDataManager.GetPvpEventId());

                int rank = System.Convert.ToInt32(pvpRecord["rank"]);
                int total = System.Convert.ToInt32(pvpRecord["total"]);
                int rankingPts = System.Convert.ToInt32(pvpRecord["rankingPts"]);
                
                this.statePanelView.ShowPvpResultBox(gotStars, winRace, (int)this.timePass, PlayerCar.Score, rankingPts, rank, total, result, this.ExitRace);
            }
            else
            {
                this.statePanelView.ShowPvpResultBox(gotStars, winRace, (int)this.timePass, PlayerCar.Score, 0, 0, 1, result, this.ExitRace);
            }
        }
        else if (this.raceMode == RaceMode.TA)
        {
            this.statePanelView.ShowTaResultBox(gotStars > 0, (int)this.timePass, this.ExitRace);
        }
        else if (this.raceMode == RaceMode.TEST_TA)
        {
            this.statePanelView.ShowTaResultBox(gotStars > 0, (int)this.timePass, this.ExitRace);
        }

        if (onShowResult != null)
        {
            onShowResult();
        }

        if (AdManager.IsAdReady("finishrace"))
        {
            AdManager.ShowAd("finishrace");
        }
    }

    /// <summary>
    /// A story or activity win earns one star, plus one for beating star_score and one for a time
    /// under star_time, for up to three. For example, a score of 8000 against 7000 with a slow time
    /// gives 2. Other modes give one star for a win, and any loss gives 0.
    /// </summary>
    int CountStars(RaceMode mode, bool winRace, int time, int score)
    {
		if (mode == RaceMode.STORY || mode == RaceMode.ACTIVITY)
        {
            if (winRace)
            {
                int totalStars = 1;
                if (score > this.star_score)
                {
                    totalStars++;
                }
                if (time < this.star_time)
                {
                    totalStars++;
                }

                return totalStars;
            }
            return 0;
        }
        return winRace ? 1 : 0;
    }

    /// <summary>
    /// Exits after one second. When the player quits, it first logs the player's progress and the
    /// best AI progress as whole percentages, so 0.734 becomes 73.
    /// </summary>
    public void StaticExitRace(bool playerQuit = false)
    {
        if (playerQuit)
        {
            int[] progressByPlayerAndBestAI = new int[2] { 0, 0 };

            for (int i = 0; i < this.carStatus.Length; i++)
            {
                if (i == playerCarIdx)
                {
                    progressByPlayerAndBestAI[0] = (int)(this.carStatus[i].CarProgress * 100);
                }
                else if (this.carStatus[i].CarProgress * 100 > progressByPlayerAndBestAI[1])
                {
                    progressByPlayerAndBestAI[1] = (int)(this.carStatus[i].CarProgress * 100);
                }
            }

            FlurryTopManager.LogQuitRace(GameDataManager.PlayerDataManager.PlayerLevel, this.raceMode, this.stageId, progressByPlayerAndBestAI[0], progressByPlayerAndBestAI[1]);
        }

        TweenBridge.delayedCall(1f, () =>
        {
            ExitRace();
        });
    }

    /// <summary>
    /// Tears down the race: turns the race camera off and the menu camera on, and removes the
    /// player's event handlers. It then destroys the track, environment and car objects, clears the
    /// started and ready flags and raises onExitRace. The early return covers a delayed call that
    /// arrives after this component is destroyed, since Unity's equality reports destroyed objects
    /// as null.
    /// </summary>
    void ExitRace()
    {
        if (this == null)
        {
            return;
        }
        this.camTargetIndex = 0;
        this.trackBuilder.cameraConroller.CameraOff();
        MainUIController.Instance.Main3DCamera.gameObject.SetActive(true);

        this.PlayerCar.OnEnergyChanged -= HandleOnCarEnergyChanged;
        this.PlayerCar.OnCarSpeedChanged -= HandleOnCarSpeedChanged;
        this.PlayerCar.OnEnterLapEnd -= EnterLapEnd;

        this.trackBuilder.RemoveTrack();

        if (this.environmentGO != null)
        {
            Destroy(this.environmentGO);
        }

        if (this.track != null)
        {
            Destroy(this.track.gameObject);
        }

        for (int i = 0; i < this.carStatus.Length; i++)
        {
            if (this.carStatus[i] != null)
            Destroy(this.carStatus[i].gameObject);
        }

        
        this.startRace = false;
        this.StopAllCoroutines();
        this.raceReady = false;
        if(onExitRace != null)
    
        {
            onExitRace();
            
        }

        this.carLaneIndex = -1;
    }

    /// <summary>
    /// Plays the engine start clip, waits for its length, then loops the running clip on the same
    /// source.
    /// </summary>
    IEnumerator PlayCarSEX(int idx)
    {
        this.motorSoundEffectSource[idx].clip = this.carOn;
        this.motorSoundEffectSource[idx].loop = false;
        this.motorSoundEffectSource[idx].volume = AudioManager.GetSFXVolume();
        this.motorSoundEffectSource[idx].Play();

        yield return new WaitForSeconds(carOn.length);

        this.motorSoundEffectSource[idx].clip = this.carLoop;
        this.motorSoundEffectSource[idx].loop = true;
        this.motorSoundEffectSource[idx].volume = AudioManager.GetSFXVolume();
        this.motorSoundEffectSource[idx].Play();
    }
    
    void OnSpeedHackDetected()
    {
        TwitchyDebug.LogError("SpeedHackDetected");
    }
}
