/*
 * Derives a car's race stats from its installed parts and a shared table of tuning factors, and
 * turns them back into display figures. The data constructor reads each part slot that is present
 * and combines roller values through the roller position and width setups. It then sums every mod
 * attribute on every part into accumulators, which it applies only after all parts are read, so
 * percentage mods are taken from pre-mod values. Last, it scales mass, applies the factor table
 * and the Oil powerup. The Car* methods read the finished fields and undo some of that scaling to
 * give rounded numbers.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class CarSpecs
{
    /// <summary>
    /// CarDownForce and CarTotalAntiRes divide by its factors; it stays null after the default
    /// constructor.
    /// </summary>
    public RaceStaticFactors staticFactors;

	/// <summary>
	/// Motor torque plus torque mods; CarDriveForce divides it by 1000.
	/// </summary>
	public float engineTorque;
	/// <summary>
	/// Stored as the motor's rpm divided by 10000; CarSpeed multiplies the 10000 back.
	/// </summary>
	public float engineRpm;
	public float gearRatio;		//const
	/// <summary>
	/// Wheel radius plus tire thickness, divided by 1000, plus mods; it is set only when both wheel
	/// and tire are installed.
	/// </summary>
	public float wheelRadius;		//const
	/// <summary>
	/// Sum of every installed part's mod-adjusted weight divided by 1000; CarWeight multiplies it
	/// back.
	/// </summary>
	public float mass;		//const
	/// <summary>
	/// Only wheel and tire weights, with their mass mods, divided by 1000.
	/// </summary>
	public float wheelMass;		//const
	
	/// <summary>
	/// Half of shape coefficient times frontal area, both taken after mods.
	/// </summary>
	public float airFactor;		//const
	
	/// <summary>
	/// Rear stay brake level if nonzero, otherwise the chassis level, plus the front stay level.
	/// The data constructor replaces the 0.2 default even when no part sets a level.
	/// </summary>
	public float climbBrake;
	
	/// <summary>
	/// Before the mod block this holds the raw sum of the three stays' values. Afterwards it is the
	/// default plus mass and stay terms scaled by the factor table.
	/// </summary>
	public float downForce;
	/// <summary>
	/// Roller angle times JUMP_ANGLE_DEC_FACTOR, plus jumpAngle mods.
	/// </summary>
	public float jumpAngleDec;
	/// <summary>
	/// Rear stay brake level times JUMP_SPEED_DEC_FACTOR, taken before climbBrake mods change that
	/// level, plus jumpSpeed mods.
	/// </summary>
	public float jumpSpeedDec;

	/// <summary>
	/// Gear and chassis resistanceless subtracted from twice ANTI_RESISTANCE_MAX and scaled by
	/// INCAR_RESISTANCE_FACTOR, so more resistanceless gives a lower value.
	/// </summary>
	public float inCarResistance;
	public float tireResistance;
	
	/// <summary>
	/// The three resistances start at ANTI_RESISTANCE_MAX and are lowered by roller resistanceless,
	/// so better rollers give smaller values.
	/// </summary>
	public float straightResistance;
	public float cornerResistance;
	public float climbResistance;
	
	/// <summary>
	/// Sum of the three rollers' stability values, scaled by the setups, mods and
	/// ROLLER_STAB_FACTOR; CarStability shows it times 1000.
	/// </summary>
	public float cornerStability;
	public float stabIncRate;
	public float stabDecRate;

	//segment : 안전한 타이밍, 걸리는 타이밍, 위험한 타이밍, 비정상적인 타이밍
	public float[] stabSegments;
	/// <summary>
	/// Four fail rates from the factor table, in the same safe, normal, danger, deadline order as
	/// stabSegments.
	/// </summary>
	public float[] stabFailRate;

	/// <summary>
	/// Battery capacity, or 6400 when no battery is installed, plus energy mods.
	/// </summary>
	public float energy;
    public float enConsRate;
    /// <summary>
    /// By default enSegments and enPowers are four-entry parallel arrays; a battery replaces them
    /// with its performance and voltage arrays.
    /// </summary>
    public float[] enSegments;
    public float[] enPowers;
    /// <summary>
    /// Starts at 1 and changes only through enPowers mods, which add to it rather than to the
    /// enPowers array.
    /// </summary>
    public float enPowerEfficiency;

    public float speedScoreFactor;
    public float stabScoreFactor;

    /// <summary>
    /// Reward multipliers starting at 1; a percentage mod of 10 adds 0.1.
    /// </summary>
    public float coinFactor;
    public float expFactor;
    public float giftFactor;

    /// <summary>
    /// Sets the defaults that the data constructor starts from through this(). Fields not assigned
    /// here, such as tireResistance, airFactor, downForce and stabFailRate, stay zero or null.
    /// </summary>
    public CarSpecs()
    {
        engineTorque = 0f;
        engineRpm = 0f;
        gearRatio = 0f;
        wheelRadius = 0f;
        wheelMass = 0f;
        climbBrake = 0.2f;
        mass = 0f;
        jumpAngleDec = 0f;
        jumpSpeedDec = 0f;
        inCarResistance = 2000f;
        straightResistance = 1000f;
        cornerResistance = 1000f;
        climbResistance = 1000f;
        stabIncRate = 1f;
        stabDecRate = 1f;
        cornerStability = 0f;
        // The fourth entry is 0 here and is forced to 0 again in the data constructor.
        stabSegments = new float[] { 0.5f, 0.3f, 0.2f, 0.0f };
        energy = 6400f;
        enConsRate = 0f;
        enPowers = new float[] { 1.05f, 1.00f, 0.80f, 0.50f };
        enSegments = new float[] { 0.01f, 0.09f, 0.60f, 0.30f };
        enPowerEfficiency = 1f;

        speedScoreFactor = 0f;
        stabScoreFactor = 0f;

        coinFactor = 1f;
        expFactor = 1f;
        giftFactor = 1f;
    }

    /// <summary>
    /// Builds every stat from carData's parts dictionary. A slot is read only when its key is
    /// present and its value is non-null, so missing parts leave the defaults or zero locals in
    /// place.
    /// </summary>
    public CarSpecs(RaceCarData carData, RaceStaticFactors _staticFactors) : this()
    {
        staticFactors = _staticFactors;

        #region MAIN VARIABLES
        float tFrontArea = 0f;
        float tShapeCoeff = 0f;

        float tMidstayDowngrade = 0f;
        float tFrontstayDowngrade = 0f;
        float tRearstayDowngrade = 0f;

        float tGearResistanceless = 0f;

        float tChassisBrakeLevel = 0f;
        float tRollerAngle = 0f;
        float tChassisResistanceless = 0f;

        float tFrontstayBrakeLevel = 0f;
        float tRearstayBrakeLevel = 0f;

        float tFrontRollerResistanceless = 0f;
        float tMidRollerResistanceless = 0f;
        float tRearRollerResistanceless = 0f;

        float tFrontRollerStabVal = 0f;
        float tMidRollerStabVal = 0f;
        float tRearRollerStabVal = 0f;

        #endregion


        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.body) && carData.partsDict[EditablePartTypeEnum.body] != null)
        {
            // Frontal area is divided by 10000 and the shape coefficient is kept as is; both feed
            // airFactor after mods.
            tFrontArea = ((BodyData)carData.partsDict[EditablePartTypeEnum.body]).frontalArea / 10000f;
            tShapeCoeff = ((BodyData)carData.partsDict[EditablePartTypeEnum.body]).shapeCoefficient;
        }
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.motor) && carData.partsDict[EditablePartTypeEnum.motor] != null)
        {
            // Reads torque, rpm scaled down by 10000, and current consumption, which becomes the
            // energy consumption rate.
            engineTorque = ((MotorData)carData.partsDict[EditablePartTypeEnum.motor]).torque;
            engineRpm = ((MotorData)carData.partsDict[EditablePartTypeEnum.motor]).rpm / 10000f;
            enConsRate = ((MotorData)carData.partsDict[EditablePartTypeEnum.motor]).currentCnsp;
        }
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.gearset) && carData.partsDict[EditablePartTypeEnum.gearset] != null)
        {
            tGearResistanceless = ((GearsetData)carData.partsDict[EditablePartTypeEnum.gearset]).resistanceless;
            gearRatio = ((GearsetData)carData.partsDict[EditablePartTypeEnum.gearset]).ratio;
        }
        // The chassis roller angle is used only when no front stay is installed, because the front
        // stay block below overwrites it.
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.chassis) && carData.partsDict[EditablePartTypeEnum.chassis] != null)
        {
            tChassisResistanceless = ((ChassisData)carData.partsDict[EditablePartTypeEnum.chassis]).resistanceless;
            tChassisBrakeLevel = ((ChassisData)carData.partsDict[EditablePartTypeEnum.chassis]).brakeLevel;
            tRollerAngle = ((ChassisData)carData.partsDict[EditablePartTypeEnum.chassis]).rollerAngle;
        }
        // Both wheel and tire are required. With only one installed, wheelRadius and
        // tireResistance stay 0 and CarDriveForce returns 0.
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.wheel) && carData.partsDict[EditablePartTypeEnum.wheel] != null &&
            carData.partsDict.ContainsKey(EditablePartTypeEnum.tire) && carData.partsDict[EditablePartTypeEnum.tire] != null)
        {
            tireResistance = ((TireData)carData.partsDict[EditablePartTypeEnum.tire]).resistance;
            wheelRadius = (((WheelData)carData.partsDict[EditablePartTypeEnum.wheel]).radius + ((TireData)carData.partsDict[EditablePartTypeEnum.tire]).thickness) / 1000f;
        }
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.frontstay) && carData.partsDict[EditablePartTypeEnum.frontstay] != null)
        {
            tFrontstayDowngrade = ((StayData)carData.partsDict[EditablePartTypeEnum.frontstay]).downForce;
            // The front stay's roller angle replaces the chassis one read above.
            tRollerAngle = ((FrontStayData)carData.partsDict[EditablePartTypeEnum.frontstay]).rollerAngle;
            tFrontstayBrakeLevel = ((FrontStayData)carData.partsDict[EditablePartTypeEnum.frontstay]).brakeLevel;
        }
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.midstay) && carData.partsDict[EditablePartTypeEnum.midstay] != null)
        {
            tMidstayDowngrade = ((StayData)carData.partsDict[EditablePartTypeEnum.midstay]).downForce;
        }
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.rearstay) && carData.partsDict[EditablePartTypeEnum.rearstay] != null)
        {
            tRearstayDowngrade = ((StayData)carData.partsDict[EditablePartTypeEnum.rearstay]).downForce;
            tRearstayBrakeLevel = ((RearStayData)carData.partsDict[EditablePartTypeEnum.rearstay]).brakeLevel;
        }
        // Only the front roller is scaled by roller angle. With an angle of 10 and a factor of
        // 0.01, its resistanceless and stability grow by 10%.
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.frontroller) && carData.partsDict[EditablePartTypeEnum.frontroller] != null)
        {
            tFrontRollerResistanceless = ((RollerData)carData.partsDict[EditablePartTypeEnum.frontroller]).resistanceless;
            tFrontRollerResistanceless *= (1f + tRollerAngle * staticFactors.ROLLER_ANGLE_RESI_FACTOR);

            tFrontRollerStabVal = ((RollerData)carData.partsDict[EditablePartTypeEnum.frontroller]).stabVal;
            tFrontRollerStabVal *= (1f + tRollerAngle * staticFactors.ROLLER_ANGLE_STAB_FACTOR);
        }
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.midroller) && carData.partsDict[EditablePartTypeEnum.midroller] != null)
        {
            tMidRollerResistanceless = ((RollerData)carData.partsDict[EditablePartTypeEnum.midroller]).resistanceless;
            tMidRollerStabVal = ((RollerData)carData.partsDict[EditablePartTypeEnum.midroller]).stabVal;
        }
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.rearroller) && carData.partsDict[EditablePartTypeEnum.rearroller] != null)
        {
            tRearRollerResistanceless = ((RollerData)carData.partsDict[EditablePartTypeEnum.rearroller]).resistanceless;
            tRearRollerStabVal = ((RollerData)carData.partsDict[EditablePartTypeEnum.rearroller]).stabVal;
        }
        if (carData.partsDict.ContainsKey(EditablePartTypeEnum.battery) && carData.partsDict[EditablePartTypeEnum.battery] != null)
        {
            // A battery replaces capacity, voltage and performance arrays, and resets efficiency
            // to 1 before mods.
            energy = ((BatteryData)carData.partsDict[EditablePartTypeEnum.battery]).capacity;
            enPowers = ((BatteryData)carData.partsDict[EditablePartTypeEnum.battery]).voltage;
            enSegments = ((BatteryData)carData.partsDict[EditablePartTypeEnum.battery]).performance;
            enPowerEfficiency = 1f;
        }

        // Fail rates always come from the factor table, whatever the parts are.
        stabFailRate = new float[4];
        stabFailRate[0] = staticFactors.STAB_FAIL_RATE_SAFE;
        stabFailRate[1] = staticFactors.STAB_FAIL_RATE_NORMAL;
        stabFailRate[2] = staticFactors.STAB_FAIL_RATE_DANGER;
        stabFailRate[3] = staticFactors.STAB_FAIL_RATE_DEADLINE;

        // A new array replaces the default, so the fourth entry starts at 0; the first three are
        // normalised after mods.
        stabSegments = new float[4];
        stabSegments[0] = staticFactors.STAB_SEGMENT_SAFE;
        stabSegments[1] = staticFactors.STAB_SEGMENT_NORMAL;
        stabSegments[2] = staticFactors.STAB_SEGMENT_DANGER;

        speedScoreFactor = staticFactors.VELOCITY_SCORE_FACTOR;
        stabScoreFactor = staticFactors.STAB_SCORE_FACTOR;

        RollerWidthSetUp widthSetUp = carData.GetRollerWidthSetUp();
        RollerPosSetUp posSetUp = carData.GetRollerPosSetUp();

        // All three resistances restart from ANTI_RESISTANCE_MAX, discarding the 1000 defaults.
        straightResistance = staticFactors.ANTI_RESISTANCE_MAX;
        cornerResistance = staticFactors.ANTI_RESISTANCE_MAX;
        climbResistance = staticFactors.ANTI_RESISTANCE_MAX;

        cornerStability = tFrontRollerStabVal + tMidRollerStabVal + tRearRollerStabVal;

        // Position SetUp
        switch (posSetUp)
        {
            case RollerPosSetUp.Unable:
                break;
            // Side subtracts the front and mid average. With ANTI_RESISTANCE_MAX 1000 and rollers
            // 60, 30, 30, straight and corner become 955 here, and the shared subtraction below
            // takes off 40 more, giving 915.
            case RollerPosSetUp.Side:
                straightResistance -= (tFrontRollerResistanceless + tMidRollerResistanceless) / 2f;
                cornerResistance -= (tFrontRollerResistanceless + tMidRollerResistanceless) / 2f;
                break;
            case RollerPosSetUp.Rear:
                straightResistance -= (tFrontRollerResistanceless + tRearRollerResistanceless) / 2f;
                cornerResistance -= (tFrontRollerResistanceless + tRearRollerResistanceless) / 2f;
                cornerStability *= 1.05f;
                break;
            // ALL subtracts the three-roller average from straight before the 1.1 multiplier, so
            // the multiplier scales what remains; corner uses only the front and rear average.
            case RollerPosSetUp.ALL:
                straightResistance -= (tFrontRollerResistanceless + tMidRollerResistanceless + tRearRollerResistanceless) / 3f;
                straightResistance *= 1.1f;
                cornerResistance -= (tFrontRollerResistanceless + tRearRollerResistanceless) / 2f;
                cornerStability *= 1.1f;
                break;
            default:
                break;
        }

        // WidthSetUp
        switch (widthSetUp)
        {
            // Unable and Normal leave values unchanged; the other cases scale resistances up and
            // stability up or down.
            case RollerWidthSetUp.Unable:
                break;
            case RollerWidthSetUp.Narrow:
                cornerResistance *= 1.05f;
                cornerStability *= 0.9f;
                break;
            case RollerWidthSetUp.Normal:

                break;
            case RollerWidthSetUp.Wide:
                straightResistance *= 1.05f;
                cornerResistance *= 1.1f;
                cornerStability *= 1.1f;
                break;
            case RollerWidthSetUp.Corner:
                straightResistance *= 1.1f;
                break;
            case RollerWidthSetUp.Stable:
                straightResistance *= 1.15f;
                cornerResistance *= 1.15f;
                cornerStability *= 1.2f;
                break;
            default:
                break;
        }    

        // Applied for every setup, including Unable, on top of any subtraction above; climb
        // resistance gets only this one.
        straightResistance -= (tFrontRollerResistanceless + tMidRollerResistanceless + tRearRollerResistanceless) / 3f;
        cornerResistance -= (tFrontRollerResistanceless + tMidRollerResistanceless + tRearRollerResistanceless) / 3f;
        climbResistance -= (tFrontRollerResistanceless + tMidRollerResistanceless + tRearRollerResistanceless) / 3f;

        // Both come from values read before the mod loop, so climbBrake mods below never reach
        // jumpSpeedDec.
        jumpAngleDec = tRollerAngle * staticFactors.JUMP_ANGLE_DEC_FACTOR;
        jumpSpeedDec = tRearstayBrakeLevel * staticFactors.JUMP_SPEED_DEC_FACTOR;
            
        // Raw stay sum; it is combined with mass and the factor table near the end.
        downForce = tMidstayDowngrade + tFrontstayDowngrade + tRearstayDowngrade;
        
        #region MOD VARIABLES

        // One accumulator per mod attribute, applied after the loop. Each percentage mod is
        // therefore a share of the value before any mod, and several percentage mods add rather
        // than compound: two +10% torque mods on 100 give 120.
        float[] mods = new float[27];
        float tempMass = 0f;


        // Walks every slot, including keys the reads above did not look at; null parts are
        // skipped.
        foreach (System.Collections.Generic.KeyValuePair<EditablePartTypeEnum, PartsData> kvp in carData.partsDict)
        {
            if (kvp.Value != null)
            {
                // m is this part's weight; mass mods change it in place.
                float m = kvp.Value.weight;
                if (kvp.Value.modSlots != null)
                {
                    foreach (ModSlotData modSlot in kvp.Value.modSlots)
                    {
                        if (modSlot.attributes != null)
                        {
                            foreach (ModAttributeData attData in modSlot.attributes)
                            {
                                // Value mods add attData.value directly; any other value type is
                                // treated as a percentage of the current stat.
                                switch (attData.type)
                                {
                                    case ModAttributeType.frontalArea:
                                        mods[0] += attData.valueType == ModAttributeValueType.Value ? attData.value : tFrontArea * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.shapeCoefficient:
                                        mods[1] += attData.valueType == ModAttributeValueType.Value ? attData.value : tShapeCoeff * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.engineTorque:
                                        mods[2] += attData.valueType == ModAttributeValueType.Value ? attData.value : engineTorque * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.engineRpm:
                                        mods[3] += attData.valueType == ModAttributeValueType.Value ? attData.value : engineRpm * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.engineEfficiency:
                                        // engineEfficiency splits its value in half between torque
                                        // and rpm, so a 10% mod adds 5% to each.
                                        mods[2] += attData.valueType == ModAttributeValueType.Value ? attData.value / 2f : engineTorque * (attData.value / 200f); ;
                                        mods[3] += attData.valueType == ModAttributeValueType.Value ? attData.value / 2f : engineRpm * (attData.value / 200f); ;
                                        break;
                                    case ModAttributeType.gearEfficiency:
                                        mods[5] += attData.valueType == ModAttributeValueType.Value ? attData.value : tGearResistanceless * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.chassisEfficiency:
                                        mods[6] += attData.valueType == ModAttributeValueType.Value ? attData.value : tChassisResistanceless * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.wheelRadius:
                                        mods[7] += attData.valueType == ModAttributeValueType.Value ? attData.value : wheelRadius * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.mass:
                                        // Unlike the other percentage mods, mass mods use the
                                        // running m, so they compound within a part: weight 100
                                        // with two +10% mods becomes 110, then 121.
                                        m += attData.valueType == ModAttributeValueType.Value ? attData.value : m * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.climbBrake:
                                        // climbBrake mods go straight into the brake level of the
                                        // part carrying them, chosen by its PartsType, and do
                                        // nothing on other parts. A percentage is taken from that
                                        // part's own brakeLevel.
                                        if (kvp.Value.type == PartsType.chassis)
                                        {
                                            tChassisBrakeLevel += attData.valueType == ModAttributeValueType.Value ? attData.value : ((ChassisData)kvp.Value).brakeLevel * (attData.value / 100f); ;
                                        }
                                        else if (kvp.Value.type == PartsType.frontstay)
                                        {
                                            tFrontstayBrakeLevel += attData.valueType == ModAttributeValueType.Value ? attData.value : ((FrontStayData)kvp.Value).brakeLevel * (attData.value / 100f); ;
                                        }
                                        else if (kvp.Value.type == PartsType.rearstay)
                                        {
                                            tRearstayBrakeLevel += attData.valueType == ModAttributeValueType.Value ? attData.value : ((RearStayData)kvp.Value).brakeLevel * (attData.value / 100f); ;
                                        }
                                        break;
                                    case ModAttributeType.jumpAngle:
                                        // A percentage jumpAngle mod is negated, so +10 lowers
                                        // jumpAngleDec by 10% of itself, while a Value mod adds as
                                        // given.
                                        mods[10] += attData.valueType == ModAttributeValueType.Value ? attData.value : jumpAngleDec * (-attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.jumpSpeed:
                                        mods[11] += attData.valueType == ModAttributeValueType.Value ? attData.value : jumpSpeedDec * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.stabSegmentSafe:
                                        mods[12] += attData.valueType == ModAttributeValueType.Value ? attData.value : stabSegments[0] * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.stabSegmentNormal:
                                        mods[13] += attData.valueType == ModAttributeValueType.Value ? attData.value : stabSegments[1] * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.stabSegmentDanger:
                                        mods[14] += attData.valueType == ModAttributeValueType.Value ? attData.value : stabSegments[2] * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.straightResistance:
                                        // Resistance percentages are taken from values after the
                                        // roller setups but before the factor-table multipliers.
                                        mods[15] += attData.valueType == ModAttributeValueType.Value ? attData.value : straightResistance * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.cornerResistance:
                                        mods[16] += attData.valueType == ModAttributeValueType.Value ? attData.value : cornerResistance * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.climbResistance:
                                        mods[17] += attData.valueType == ModAttributeValueType.Value ? attData.value : climbResistance * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.cornerStability:
                                        mods[18] += attData.valueType == ModAttributeValueType.Value ? attData.value : cornerStability * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.stabIncRate:
                                        mods[19] += attData.valueType == ModAttributeValueType.Value ? attData.value : stabIncRate * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.stabDecRate:
                                        mods[20] += attData.valueType == ModAttributeValueType.Value ? attData.value : stabDecRate * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.energy:
                                        mods[21] += attData.valueType == ModAttributeValueType.Value ? attData.value : energy * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.enConsRate:
                                        mods[22] += attData.valueType == ModAttributeValueType.Value ? attData.value : enConsRate * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.enPowers:
                                        // enPowers mods add to enPowerEfficiency, not to the
                                        // enPowers array; a percentage is taken from the current
                                        // efficiency.
                                        mods[23] += attData.valueType == ModAttributeValueType.Value ? attData.value : enPowerEfficiency * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.coinFactor:
                                        mods[24] += attData.valueType == ModAttributeValueType.Value ? attData.value : coinFactor * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.expFactor:
                                        mods[25] += attData.valueType == ModAttributeValueType.Value ? attData.value : expFactor * (attData.value / 100f); ;
                                        break;
                                    case ModAttributeType.giftFactor:
                                        mods[26] += attData.valueType == ModAttributeValueType.Value ? attData.value : giftFactor * (attData.value / 100f); ;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                // Each non-null part's weight, with its mass mods, counts once in tempMass; wheel
                // and tire weights also go to wheelMass.
                tempMass += m;

                if (kvp.Key == EditablePartTypeEnum.wheel || kvp.Key == EditablePartTypeEnum.tire)
                {
                    wheelMass += m;
                }
            }
        }

        tFrontArea += mods[0];
        tShapeCoeff += mods[1];
        airFactor = 0.5f * tShapeCoeff * tFrontArea;

        engineTorque += mods[2];
        engineRpm += mods[3];
        tGearResistanceless += mods[5];
        tChassisResistanceless += mods[6];

        // With ANTI_RESISTANCE_MAX 1000, gear and chassis resistanceless 300 and 200 after mods,
        // and a factor of 2: (2000 - 500) * 2 = 3000.
        inCarResistance = (staticFactors.ANTI_RESISTANCE_MAX * 2 - (tGearResistanceless + tChassisResistanceless)) * staticFactors.INCAR_RESISTANCE_FACTOR;

        wheelRadius += mods[7];

        // A nonzero rear stay level wins over the chassis level, and a front stay level is added
        // on top. Rear 0, chassis 0.3 and front 0.1 give 0.4.
        if (tRearstayBrakeLevel != 0)
        {
            climbBrake = tRearstayBrakeLevel;
        }
        else
        {
            climbBrake = tChassisBrakeLevel;
        }

        if (tFrontstayBrakeLevel != 0)
        {
            climbBrake += tFrontstayBrakeLevel;
        }

        jumpAngleDec += mods[10];
        jumpSpeedDec += mods[11];

        stabSegments[0] += mods[12];
        stabSegments[1] += mods[13];
        stabSegments[2] += mods[14];
        // Normalises the first three segments to sum to 1. For example, 0.5, 0.3, 0.2 with a +0.1
        // safe mod become 0.6, 0.3, 0.2 over 1.1, about 0.545, 0.273, 0.182.
        float tDiv = stabSegments[0] + stabSegments[1] + stabSegments[2];
        stabSegments[0] /= tDiv;
        stabSegments[1] /= tDiv;
        stabSegments[2] /= tDiv;
        // The fourth segment is forced to 0 whatever the mods did.
        stabSegments[3] = 0f;

        straightResistance += mods[15];
        // Factors are applied after mods; CarTotalAntiRes divides them back out.
        straightResistance *= staticFactors.STRAIGHT_RESISTANCE_FACTOR;
        cornerResistance += mods[16];
        cornerResistance *= staticFactors.CORNER_RESISTANCE_FACTOR;
        climbResistance += mods[17];
        climbResistance *= staticFactors.CLIMB_RESISTANCE_FACTOR;

        cornerStability += mods[18];
        cornerStability *= staticFactors.ROLLER_STAB_FACTOR;
        stabIncRate += mods[19];
        stabDecRate += mods[20];
        energy += mods[21];
        enConsRate += mods[22];
        enPowerEfficiency += mods[23];
        coinFactor += mods[24];
        expFactor += mods[25];
        giftFactor += mods[26];
        #endregion

        // Total weight is divided by 1000 to give mass, and wheelMass gets the same scaling.
        mass = tempMass / 1000f;
        wheelMass /= 1000f;
        // The stay sum is scaled by DOWNFORCE_FACTOR, which CarDownForce later divides out again
        // along with the default and mass terms.
        downForce = staticFactors.DOWNFORCE_DEFAULT + (mass * staticFactors.MASS_DOWNFORCE_FACTOR) + (downForce * staticFactors.DOWNFORCE_FACTOR);

        // Oil takes 10% off in-car, straight and corner resistance, after all other scaling; climb
        // resistance is untouched.
        if (carData.powerups != null)
        {
            if (carData.powerups.Contains(PowerupsTypeEnum.Oil))
            {
                inCarResistance *= 0.9f;
                straightResistance *= 0.9f;
                cornerResistance *= 0.9f;
            }
        }
    }

    /// <summary>
    /// Returns the array itself, so callers see and can change the car's segments.
    /// </summary>
    public float[] StabSegments
    {
        get { return stabSegments; }
    }

	/// <summary>
	/// Returns 0 when there is no gear ratio. Multiplying by 10000 undoes the rpm scaling, and the
	/// ×100, Round, ÷100 keeps two decimals. For example, radius 0.03, engineRpm 1.5 and ratio 4
	/// give 450 / 4 = 112.5, ending at about 42.41.
	/// </summary>
	public float CarSpeed(){
		if (gearRatio == 0) {
			return 0f;
		}
		return Mathf.Round(wheelRadius * engineRpm  * 10000f / gearRatio * 0.10472f * 3.6f * 100f) / 100f;
	}

	/// <summary>
	/// Returns 0 when ratio, radius or mass is 0. Torque is divided by 1000, rounded to two
	/// decimals, then multiplied by 1000 again: torque 5, ratio 4 and radius 0.03 give 0.6667, then
	/// 0.67, then about 670.
	/// </summary>
	public float CarDriveForce(){
		if (gearRatio == 0 || wheelRadius == 0 || mass == 0) {
			return 0f;
		}
		return Mathf.Round((engineTorque / 1000) * gearRatio / wheelRadius * 100f) / 100f * 1000;
	}

	/// <summary>
	/// cornerStability times 1000, truncated toward zero by the int cast, so 0.1234 gives 123.
	/// </summary>
	public int CarStability(){
		return (int)(cornerStability  * 1000);
	}

	/// <summary>
	/// Divides the whole downForce, default and mass terms included, by DOWNFORCE_FACTOR and
	/// truncates; returns 0 when there is no mass.
	/// </summary>
	public int CarDownForce(){
		if (mass == 0) {
			return 0;
		}
		return (int)(downForce / staticFactors.DOWNFORCE_FACTOR);
	}

	/// <summary>
	/// Undoes the division by 1000; a massless car returns 0.
	/// </summary>
	public float CarWeight(){
		if (mass == 0) {
			return 0f;
		}
		return mass * 1000;
	}

	/// <summary>
	/// Four ANTI_RESISTANCE_MAX minus the straight, corner and in-car values with their factors
	/// divided out, clamped at 0. Since in-car uses twice the maximum, this equals the straight and
	/// corner gaps below the maximum plus gear and chassis resistanceless. Oil's 10% cut is not
	/// divided out, so it raises the total.
	/// </summary>
	public float CarTotalAntiRes(){
        float result;

        result = staticFactors.ANTI_RESISTANCE_MAX * 4 - straightResistance / staticFactors.STRAIGHT_RESISTANCE_FACTOR - cornerResistance / staticFactors.CORNER_RESISTANCE_FACTOR - inCarResistance / staticFactors.INCAR_RESISTANCE_FACTOR;
		
		return System.Math.Max(0f, result);
	}
}
