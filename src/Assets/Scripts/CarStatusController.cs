/*
 * Ties one car's physics model (Mini4WD) to its track mover and relays the car's state to
 * listeners through the public actions. Init adds both components and must run before any other
 * call. The track mover calls back HandleOnEnterCheckPoint for lane events and UpdateStatus on
 * each move. UpdateCar drives each step: physics first, then the move. Lane events switch the
 * physics mode, may trigger stability jumps, and set the failed, goal and lap state that
 * CarProgress, Score and GetDataString report.
 */
using UnityEngine;

public class CarStatusController : MonoBehaviour
{
    [SerializeField]
    private MoveOnTrack moveOnTrack;
    [SerializeField]
    private Mini4WD mini4WD;
    [SerializeField]
    private ModelCar modelCar;
    public CarSpecs carSpecs;
    [SerializeField]
    private Trail trail;

    private int carIdx = -1;
    public int CarIdx { get { return carIdx; } }

    private float displaySpeed;
    private int lap = 1;
    private bool failed = false;
    public bool Failed { get { return failed; } }
    private bool goal = false;
    public bool Goal { get { return goal; } }
    private bool carStop = false;

    /// <summary>
    /// Cumulative stability thresholds built in Init; index i pairs with stabilityFailRate[i].
    /// </summary>
    [SerializeField]
    private float[] stabilityPoints;
    [SerializeField]
    private float[] stabilityFailRate;

    /// <summary>
    /// Pins progress to 0 once the car has failed and to 1 once it has reached the goal, so a
    /// finished car no longer reports live track progress.
    /// </summary>
    public float CarProgress
    {
        get
        {
            if (failed)
            {
                return 0;
            }
            else if (goal)
            {
                return 1;
            }
            return moveOnTrack.Progress;
        }
    }

    private int score = 0;
    public int Score { get { return score; } }
    public int Lap { get { return lap; } }
    [SerializeField]
    private bool turnOn = false;
    public bool IsTurnedOn { get { return turnOn; } }

    private bool paused;
    /// <summary>
    /// The setter also pauses the trail, so both must stay in step; Reset clears only the field.
    /// </summary>
    public bool Pause
    {
        get
        {
            return paused;
        }

        set
        {
            paused = value;
            trail.Pause = value;
        }
    }

    public float TurningValue { get { return moveOnTrack.TurningVal; } }

    public System.Action<CarStatusController, CarStatus, float> OnCarStatusChanged;
    public System.Action<CarStatusController, float> OnCarSpeedChanged;
    public System.Action<float, float> OnCarStabilityChanged;
    public System.Action<CarStatusController, float> OnEnergyChanged;
    public System.Action<CarStatusController> OnTurnOn;
    public System.Action<CarStatusController> OnTurnOff;
    public System.Action<int, int, bool> OnEnterLapEnd;
    public System.Action<int, float> OnCarMove;
    public System.Action<int> OnCarFail;

    /// <summary>
    /// Replaces the physics and movement components with new ones and resets the race state; the
    /// CarSpecs arrays must be set, since stabSegments drives the loop below.
    /// </summary>
    public void Init(int idx, CarSpecs specs, RaceStaticFactors factors, Track track, int laneIdx, ModelCar carModel)
    {
        carSpecs = specs;

        carIdx = idx;

        carStop = false;
        failed = false;
        turnOn = false;
        lap = 1;
        score = 0;
        displaySpeed = 0;
        modelCar = carModel;
        trail = carModel.Trail;

        mini4WD = gameObject.AddComponent<Mini4WD>();
        mini4WD.Init(specs, GameDataManager.PartsDataManager.engineCurves[0], factors);
        // Lets Mini4WD push a speed change (from Jump) straight to the mover without waiting for
        // the next UpdateStatus.
        mini4WD.updateSpeedImmediately = UpdateSpeed;

        // The unlock check decides which movement component is added; both are held in the
        // MoveOnTrack field.
        if(GameDataManager.SystemSettingManager.CheckFunctionUnlock("NEW_MOVEMENT"))
        {
            moveOnTrack = gameObject.AddComponent<CarMovement>();
        }
        else
        {
            moveOnTrack = gameObject.AddComponent<MoveOnTrack>();
        }
        moveOnTrack.AddTrackPointCallback(HandleOnEnterCheckPoint);
        moveOnTrack.AddMoveCallback(UpdateStatus);
        moveOnTrack.DownFroceSpeedScale = carSpecs.downForce;
        // Every car but index 0 gets extra downforce from the race factors.
        if (idx != 0)
        {
            moveOnTrack.DownFroceSpeedScale += factors.EN_ST * factors.DOWNFORCE_FACTOR;
        }
        moveOnTrack.Init(idx, track, laneIdx, factors.OFF_TRACK_DIS, factors.GRAVITY);

        stabilityFailRate = carSpecs.stabFailRate;
        stabilityPoints = new float[carSpecs.stabSegments.Length];
        // Builds suffix sums from the back, so each point is the sum of its own segment and all
        // later ones. For segments 0.2, 0.3, 0.5: i=2 gives 0.5, i=1 gives 0.8, i=0 gives 1.0.
        for (int i = stabilityPoints.Length - 1; i >= 0; --i)
        {
            if (i == stabilityPoints.Length - 1)
            {
                stabilityPoints[i] = carSpecs.stabSegments[i];
            }
            else
            {
                stabilityPoints[i] = stabilityPoints[i + 1];
                stabilityPoints[i] += carSpecs.stabSegments[i];
            }
        }
    }

    /// <summary>
    /// Same as the other Init, then adds a sound controller bound to the new mover, so it must run
    /// after the base Init.
    /// </summary>
    public void Init(int idx, CarSpecs specs, RaceStaticFactors factors, Track track, int laneIdx, ModelCar carModel, AudioClip[] sfxClips, float volume)
    {
        Init(idx, specs, factors, track, laneIdx, carModel);
        CarSfxController sfx = gameObject.AddComponent<CarSfxController>();
        sfx.Init(moveOnTrack, sfxClips, volume);
    }

    /// <summary>
    /// Reuses the components made by Init, so Init must have run; the movement callbacks stay
    /// registered.
    /// </summary>
    public void Reset()
    {
        failed = false;
        goal = false;
        paused = false;
        turnOn = false;
        lap = 1;
        score = 0;
        displaySpeed = 0;
        carStop = false;
        mini4WD.Reset();
        moveOnTrack.Reset();
    }

    public void Dash(float factor)
    {
        mini4WD.DashSpeed(factor);
    }

    public void TurnOn()
    {
        turnOn = true;
        mini4WD.PowerOn();
        moveOnTrack.StartMove();
        // Shadow cars drive without emitting a trail.
        if (!modelCar.shadowCar)
        {
            trail.StartEmit();
        }

        if (OnTurnOn != null)
        {
            OnTurnOn(this);
        }
    }

    public void TurnOff()
    {
        turnOn = false;
        mini4WD.PowerOff();

        if (OnTurnOff != null)
        {
            OnTurnOff(this);
        }
    }

    /// <summary>
    /// Draws one random value and tests it against every segment whose threshold the current
    /// stability is at or below. Each segment that passes starts a jump of angle 30. With points
    /// 1.0, 0.8, 0.5 and stability 0.7, segments 0 and 1 are tested. A non-zero delayJump postpones
    /// the jump by that many seconds.
    /// </summary>
    private void ProcessStabilityChanged(float delayJump = 0f)
    {
        float rand = Random.value;
        for (int i = 0; i < stabilityPoints.Length; ++i)
        {
            if (mini4WD.Stability <= stabilityPoints[i] && rand < stabilityFailRate[i])
            {
                if (delayJump != 0)
                {
                    TweenBridge.delayedCall(delayJump, () => { mini4WD.Jump(); moveOnTrack.StartJump(30); });

                }
                else
                {
                    mini4WD.Jump();
                    moveOnTrack.StartJump(30);
                }
            }
        }
    }

    private void UpdateSpeed(float speed)
    {
        moveOnTrack.Speed = speed;
    }

    /// <summary>
    /// Move callback: copies the physics speed to the mover and drives visuals, score and the
    /// speed, stability and energy events. While paused it does nothing.
    /// </summary>
    private void UpdateStatus(int pIdx)
    {
        if (paused)
        {
            return;
        }

        moveOnTrack.Speed = mini4WD.ResultSpeed;
        // Trail life grows with speed, e.g. 50 gives 0.01 + 0.5 = 0.51.
        trail.lifeTime = 0.01f + mini4WD.ResultSpeed / 100f;
        modelCar.RollingTire((mini4WD.WheelRPM * 60f) * Time.deltaTime);
        modelCar.RollingRoller((mini4WD.ResultSpeed * 200f) * Time.deltaTime);

        // Speed is never below zero here, so the else branch runs only when the car is at rest
        // with full stability. Setting carStop then makes UpdateCar skip every later step until
        // Reset or Init.
        if (mini4WD.ResultSpeed > 0 || mini4WD.Stability < 1)
        {
            score += (int)(mini4WD.ResultSpeed * carSpecs.speedScoreFactor + mini4WD.Stability * carSpecs.stabScoreFactor);
        }
        else if (mini4WD.ResultSpeed < 0.01f)
        {
            carStop = true;
        }

        if (OnCarMove != null)
        {
            OnCarMove(carIdx, moveOnTrack.Progress);
        }

        displaySpeed = mini4WD.ResultSpeed;
        if (OnCarSpeedChanged != null)
        {
            OnCarSpeedChanged(this, displaySpeed);
        }
        if (OnCarStabilityChanged != null)
        {
            OnCarStabilityChanged(mini4WD.Stability, moveOnTrack.JumpStability);
        }

        if (turnOn && OnEnergyChanged != null)
        {
            OnEnergyChanged(this, mini4WD.CurrentEnergyPercent);
        }
    }

    /// <summary>
    /// Walks down from 1 by each segment and returns the output for the first band that current
    /// lies above. For segments 0.3 and 0.3 with current 0.5, i=0 gives 0.7 (no match) and i=1
    /// gives 0.4 (match), so output[1]. If no band matches, the last index is used.
    /// </summary>
    private float GetEnPerf(float current, float[] segments, float[] output)
    {
        float percent = 1f;
        int idx = 0;
        for (int i = 0; i < segments.Length; ++i)
        {
            idx = i;
            percent -= segments[i];
            if (current > percent)
                break;
        }

        return output[idx];
    }

    /// <summary>
    /// Maps each lane event to a status event for listeners and a change of mode in the physics
    /// model.
    /// </summary>
    private void HandleOnEnterCheckPoint(int carIdx, LaneEventData eventData)
    {
        switch (eventData.type)
        {
            case LaneEventType.Straight:
                if (OnCarStatusChanged != null)
                {
                    OnCarStatusChanged(this, CarStatus.Steady, 1f);
                }
                mini4WD.Straight();
                break;
            case LaneEventType.Corner:
                if (OnCarStatusChanged != null)
                {
                    OnCarStatusChanged(this, CarStatus.Turn, 1f);
                }
                mini4WD.Corner(eventData.value);
                // Corners roll for a jump after a 0.1 second delay, while waves below roll at
                // once.
                ProcessStabilityChanged(0.1f);
                break;
            case LaneEventType.Uphill:
                if (OnCarStatusChanged != null)
                {
                    OnCarStatusChanged(this, CarStatus.Climb, 1f);
                }
                mini4WD.Climb(eventData.value);
                break;
            case LaneEventType.Downhill:
                if (OnCarStatusChanged != null)
                {
                    OnCarStatusChanged(this, CarStatus.Glissade, 1f);
                }
                // Mathf.Sin takes radians, so the event value is read as an angle.
                mini4WD.GradientPercent = Mathf.Sin(eventData.value);
                break;
            case LaneEventType.EndHill:
                if (OnCarStatusChanged != null)
                {
                    OnCarStatusChanged(this, CarStatus.Steady, 1f);
                }
                mini4WD.GradientPercent = 0f;
                break;
            case LaneEventType.Wave:
                if (OnCarStatusChanged != null)
                {
                    OnCarStatusChanged(this, CarStatus.Glissade, 1f);
                }
                mini4WD.Wave(eventData.value);
                ProcessStabilityChanged();
                break;
            case LaneEventType.Jump:
                mini4WD.Jump();
                // The ramp angle is cut by the car's jumpAngleDec, e.g. 40 × (1 − 0.25) = 30.
                moveOnTrack.StartJump(eventData.value * (1f - carSpecs.jumpAngleDec));
                break;
            case LaneEventType.Landing:
                mini4WD.Landing();
                break;
            case LaneEventType.OffTrack:
                failed = true;
                // The trail object is destroyed here; Pause and TurnOn still use the trail field
                // afterwards.
                Destroy(trail.gameObject);
                mini4WD.PowerOff();
                if (OnCarFail != null)
                {
                    OnCarFail(carIdx);
                }
                break;
            case LaneEventType.LapEnd:
                lap++;
                if (OnEnterLapEnd != null)
                {
                    OnEnterLapEnd(carIdx, lap, false);
                }
                break;
            case LaneEventType.Goal:
                // Goal counts as a final lap end: lap is raised, power is cut, and listeners get
                // true as the last argument.
                lap++;
                goal = true;
                TurnOff();
                if (OnEnterLapEnd != null)
                {
                    OnEnterLapEnd(carIdx, lap, true);
                }
                break;
        }
    }

    /// <summary>
    /// The only per-step driver of physics and movement, so nothing advances while paused or after
    /// carStop.
    /// </summary>
    public void UpdateCar(float deltaTime)
    {
        if (paused || carStop)
        {
            return;
        }

        mini4WD.DoPhysics(deltaTime);
        moveOnTrack.UpdateMove(deltaTime);
    }

    /// <summary>
    /// Fixed layout: four 0/1 flags (failed, goal, paused, moving), a six-digit score, the lap
    /// number with as many digits as it needs, then three three-digit floored percentages. Example:
    /// moving only, score 1234, lap 2, point progress 0.456 gives "0001" + "001234" + "2" + "045",
    /// and so on.
    /// </summary>
    public string GetDataString()
    {
        string data = string.Empty;

        data += failed ? "1" : "0";
        data += goal ? "1" : "0";
        data += paused ? "1" : "0";
        data += mini4WD.Moving ? "1" : "0";
        data += score.ToString("000000");
        data += lap.ToString();
        data += Mathf.FloorToInt(moveOnTrack.GetPointProgress() * 100).ToString("000");
        data += Mathf.FloorToInt(moveOnTrack.GetEventProgress() * 100).ToString("000");
        data += Mathf.FloorToInt(moveOnTrack.GetPathProgress() * 100).ToString("000");

        return data;
    }
}
