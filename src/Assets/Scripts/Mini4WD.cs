/*
 * Simulates one car's longitudinal motion, battery drain and stability. The track controller
 * selects a mode with Straight, Corner, Wave, Climb, Jump and Landing. Each of these sets the
 * flags and angles that the resistance terms and stabilityChangeRate read. DoPhysics integrates
 * one step and does nothing until the first PowerOn. Init has to supply the specs and factors
 * before any other call, since almost every term reads them.
 */
using System;
using UnityEngine;

public class Mini4WD : MonoBehaviour
{
    public System.Action<float> updateSpeedImmediately;

    [SerializeField]
    private AnimationCurve engineTorqueCurve;
    [SerializeField]
    private RaceStaticFactors staticFactors;

    // Readonly
    [SerializeField]
    private CarSpecs specs;

    [SerializeField]
    float n_air, c_air, engine_torque, engine_rpm;
    [SerializeField]
    float weight;
    [SerializeField]
    float air_resistance;
    [SerializeField]
    float rolling_resistance;
    [SerializeField]
    float gradient_resistance;
    [SerializeField]
    float total_force;
    [SerializeField]
    float acceleration;
    [SerializeField]
    float velocity;
    [SerializeField]
    float gradientPercent;
    [SerializeField]
    float stabilityChangeRate;
    [SerializeField]
    float stabilityIncRate;
    [SerializeField]
    float stabilityDecRate;
    [SerializeField]
    float totalEnergy;
    [SerializeField]
    float currentEnergy;
    [SerializeField]
    float energyConsumption;
    [SerializeField]
    float power;

    [SerializeField]
    float n_rr = 0.02f;
    float resistance;

    [SerializeField]
    float steerangle = 1f;
    [SerializeField]
    float stability = 1f;

    private bool powerOn = false;
    private bool moving = false;
    private bool release;
    private bool climbing = false;
    private bool cornering = false;
    private bool waving = false;
    private bool jumping = false;
    public bool Moving { get { return moving; } }

    [SerializeField]
    float energyFactor = 0.7f;

    // Speed
    public float ResultSpeed { get { return velocity * 3.6f; } }

    // Stability
    public float Stability { get { return stability; } }

    // Battery
    public float CurrentEnergyPercent
    {
        // Ratio of remaining to initial energy, 1 right after Init or Reset.
        get
        {
            return currentEnergy / totalEnergy;
        }
    }

    // Wheel
    public float WheelRPM
    {
        get
        {
            // Below 0.1 the wheels are reported as stopped.
            if (velocity < 0.1f)
            {
                return 0;
            }
            else
            {
                return velocity / specs.wheelRadius;
            }
        }
    }

    // Gradient
    public float GradientPercent
    {
        get { return gradientPercent; }
        set
        {
            gradientPercent = value;
            UpdateStabilityChangeRate();
        }
    }

    // Steer Angle
    public float Steerangle
    {
        get { return steerangle; }
        set
        {
            steerangle = value;
            UpdateStabilityChangeRate();
        }
    }

    // Resistance calc factors
    private float inertiaResistance;
    private float straightResistance;
    private float wavingResistance;
    private float cornerResistance;

    /// <summary>
    /// Clears every mode except jumping and resets steering and slope before recomputing the
    /// stability rate.
    /// </summary>
    public void Straight()
    {
        waving = false;
        cornering = false;
        climbing = false;
        steerangle = 1f;
        gradientPercent = 0f;
        UpdateStabilityChangeRate();
    }

    public void Corner(float value)
    {
        cornering = true;
        steerangle = value;
        UpdateStabilityChangeRate();
    }

    public void Wave(float value)
    {
        waving = true;
        steerangle = value;
        UpdateStabilityChangeRate();
    }

    /// <summary>
    /// Cuts speed in proportion to slope, e.g. climbBrake 0.5 at 0.2 multiplies by 0.9. A product
    /// above 1 would turn velocity negative, hence the clamp.
    /// </summary>
    public void Climb(float gPercent)
    {
        climbing = true;
        gradientPercent = gPercent;
        velocity *= 1 - specs.climbBrake * gPercent;
        if (velocity < 0)
        {
            velocity = 0;
        }
        UpdateStabilityChangeRate();
    }

    /// <summary>
    /// Cuts speed at takeoff and pushes the new speed to the listener at once.
    /// </summary>
    public void Jump()
    {
        jumping = true;
        velocity *= 1f - specs.jumpSpeedDec;
        if (updateSpeedImmediately != null)
        {
            updateSpeedImmediately(ResultSpeed);
        }

    }

    /// <summary>
    /// Sets the backing fields directly without recomputing, so stabilityChangeRate keeps its
    /// pre-jump value until the next mode event.
    /// </summary>
    public void Landing()
    {
        gradientPercent = 0;
        steerangle = 1;
        jumping = false;
        velocity *= 0.9f;
    }

    /// <summary>
    /// No change while airborne. The decay grows as |steerangle| falls below 1 and with speed;
    /// steerangle 1 gives zero decay, 0.8 scales by 0.2. Waves take precedence over corners when
    /// both flags are set; each scales the decay and adds the car's cornerStability.
    /// </summary>
    void UpdateStabilityChangeRate()
    {
        if (jumping)
        {
            return;
        }

        stabilityDecRate = (1 - Mathf.Abs(steerangle)) * staticFactors.STEERANGLE_STAB_FACTOR * (1 + velocity * staticFactors.VELOCITY_DEC_STAB_FACTOR) * (specs.stabDecRate);
        stabilityChangeRate = 0;
        // Waving & Corner
        if (waving)
        {
            stabilityDecRate *= staticFactors.WAVE_STAB_FACTOR;
            stabilityChangeRate += specs.cornerStability;
        }
        else if (cornering)
        {
            stabilityDecRate *= staticFactors.CORNER_STAB_FACTOR;
            stabilityChangeRate += specs.cornerStability;
        }

        stabilityChangeRate -= stabilityDecRate;
    }

    float DriveForce(float torque)
    {
        return torque * specs.gearRatio / specs.wheelRadius;
    }

    float RollingResistance(float velocity)
    {
        rolling_resistance = (staticFactors.CRF + n_rr) * velocity;
        return rolling_resistance;
    }

    float AirResistance(float velocity)
    {
        air_resistance = velocity * velocity * (c_air + n_air);
        return air_resistance;
    }

    float InertiaResistance()
    {
        inertiaResistance = specs.mass * acceleration;
        return inertiaResistance;
    }

    float GradientResistance()
    {
        gradient_resistance = weight * gradientPercent;
        return gradient_resistance;
    }

    /// <summary>
    /// Picks one term by priority: wave, corner, climb, jump, then straight. A smaller steerangle
    /// raises corner and wave drag through 1/steerangle; steerangle 0 would divide by zero.
    /// </summary>
    float SituationResistance(float velocity)
    {
        if (waving)
        {
            wavingResistance = (specs.cornerResistance * (1f / steerangle) + specs.inCarResistance) * velocity * staticFactors.WAVE_RESI_FACTOR;
            return wavingResistance;
        }
        else if (cornering)
        {
            cornerResistance = (specs.cornerResistance * (1f / steerangle) + specs.inCarResistance) * velocity * staticFactors.CORNER_RESI_FACTOR;
            return cornerResistance;
        }
        else if (climbing)
        {
            return (specs.climbResistance * (1f - gradientPercent) + specs.inCarResistance) * velocity;
        }
        else if (jumping)
        {
            return 0;
        }

        straightResistance = (specs.straightResistance + specs.inCarResistance) * velocity;

        return straightResistance;
    }

    // 車速
    float EngineRPM(float carSpeed)
    {
        return carSpeed / specs.wheelRadius / 0.10472f * specs.gearRatio;
    }

    /// <summary>
    /// Init stretches the curve's time by engineRpm, and lookups scale rpm by 1/10000 with the
    /// value divided by 1000.
    /// </summary>
    float FindTorueInCurve(float rpm)
    {
        if (engineTorqueCurve == null)
        {
            return 0;
        }

        float torque = engineTorqueCurve.Evaluate(rpm / 10000) / 1000;
        return torque;
    }

    // 電源出力
    float BatteryPowerOutput(float energyPercent)
    {
        if (powerOn)
        {
            for (int i = 0; i < specs.enSegments.Length; ++i)
            {
                if (energyPercent > specs.enSegments[i])
                    return specs.enPowers[i] * specs.enPowerEfficiency;
            }

            return specs.enPowers[specs.enSegments.Length - 1];
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Copies the shared engine curve key by key, scaled by this car's rpm and torque, so the
    /// shared curve is not changed.
    /// </summary>
    public void Init(CarSpecs carSpecs, AnimationCurve engineCurve, RaceStaticFactors factors)
    {
        staticFactors = factors;
        specs = carSpecs;
        engineTorqueCurve = new AnimationCurve();
        foreach (Keyframe k in engineCurve.keys)
        {
            engineTorqueCurve.AddKey(k.time * carSpecs.engineRpm, k.value * carSpecs.engineTorque);
        }

        engine_torque = 0f;
        resistance = 0f;
        velocity = 0f;
        acceleration = 0f;
        total_force = 0f;
        weight = specs.mass * staticFactors.GRAVITY;
        c_air = specs.airFactor * staticFactors.AIR_DENSITY;
        stability = 1;
        stabilityChangeRate = 0;
        totalEnergy = specs.energy * 3600;
        currentEnergy = totalEnergy;
        energyConsumption = specs.enConsRate * 100;
        energyFactor = 0.7f;
    }

    /// <summary>
    /// Restores every Init value, then clears the mode flags, power state and stability rates; the
    /// torque curve is kept.
    /// </summary>
    public void Reset()
    {
        engine_torque = 0f;
        resistance = 0f;
        velocity = 0f;
        acceleration = 0f;
        total_force = 0f;
        weight = specs.mass * staticFactors.GRAVITY;
        c_air = specs.airFactor * staticFactors.AIR_DENSITY;
        stability = 1;
        stabilityChangeRate = 0;
        totalEnergy = specs.energy * 3600;
        currentEnergy = totalEnergy;
        energyConsumption = specs.enConsRate * 100;
        energyFactor = 0.7f;

        steerangle = 1f;
        gradientPercent = 0;
        stabilityIncRate = 0;
        stabilityDecRate = 0;

        power = 0;
        resistance = 0;
        powerOn = false;
        moving = false;
        release = false;
        climbing = false;
        cornering = false;
        waving = false;
        jumping = false;
    }

    /// <summary>
    /// Sets velocity directly, skipping acceleration and the power gate.
    /// </summary>
    public void DashSpeed(float factor)
    {
        velocity = specs.wheelRadius * specs.engineRpm * 10000 / specs.gearRatio * 0.10472f * factor;
    }

    public void ResetSpeed()
    {
        velocity = 0;
    }

    /// <summary>
    /// Sets release, which unlocks DoPhysics for good; PowerOff leaves it set, so the car coasts.
    /// </summary>
    public void PowerOn()
    {
        powerOn = true;
        n_rr = 0.02f;
        moving = true;
        release = true;
    }

    public void PowerOff()
    {
        powerOn = false;
        // A powered-off car rolls with the higher 0.1 coefficient, and DoPhysics adds
        // OFF_RESISTANCE on top.
        n_rr = 0.1f;
    }

    public void DoPhysics(float delta_t)
    {
        if (!release)
        {
            return;
        }

        // Battery
        power = BatteryPowerOutput(CurrentEnergyPercent);
        // Energy drains on every step once released, whether or not power is on.
        currentEnergy -= energyConsumption / energyFactor * delta_t;

        // Engine
        engine_torque = FindTorueInCurve(engine_rpm) * power + specs.wheelMass * specs.wheelRadius * specs.wheelRadius / 2f * acceleration / specs.wheelRadius;

        // Airborne cars feel only air drag and no drive force.
        if (jumping)
        {
            //Air Resistance
            resistance = AirResistance(velocity);
            total_force = -resistance;
        }
        else
        {
            // Resistance
            resistance = RollingResistance(velocity) + AirResistance(velocity) + GradientResistance() + InertiaResistance() + SituationResistance(velocity);
            if (!powerOn)
            {
                resistance += staticFactors.OFF_RESISTANCE_FACTOR * velocity;
            }
            // Drive force is scaled by Steerangle, so corners also cut thrust.
            total_force = DriveForce(engine_torque) * Steerangle - resistance;
        }

        // Car Motion
        acceleration = total_force / specs.mass;
        velocity += acceleration * delta_t;
        engine_rpm = EngineRPM(velocity);

        if (velocity <= 0)
        {
            velocity = 0;
            engine_rpm = 0;
            moving = false;
        }

        // Stability
        stabilityIncRate = (weight * staticFactors.WEIGHT_STAB_FACTOR + Mathf.Abs(gradientPercent) * staticFactors.GRADIENT_STAB_FACTOR - velocity * staticFactors.VELOCITY_INC_STAB_FACTOR) * (specs.stabIncRate);
        // Only positive growth is added, and it accumulates in stabilityChangeRate step after step
        // until a mode event recomputes the rate.
        if (stabilityIncRate > 0)
        {
            stabilityChangeRate += stabilityIncRate;
        }

        stability += stabilityChangeRate * delta_t;
        // Stability stays within 0 to 1.
        if (stability > 1)
        {
            stability = 1;
        }
        else if (stability < 0)
        {
            stability = 0;
        }
    }
}
