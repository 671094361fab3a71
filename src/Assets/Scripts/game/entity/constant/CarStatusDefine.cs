/*
 * Constants and Unity-serializable structs for car setup: motion states, star grades, sizes, part
 * kinds and slots, and stamina kinds. The structs hold the resource and modifier data that Unity
 * can store in inspector fields.
 */
using UnityEngine;

public enum CarStatus
{
    Steady,
    Turn,
    SpeedUp,
    SpeedDown,
    TakeOff,
    Landing,
    Climb,
    Glissade,
}

/// <summary>
/// Numbering starts at 1, so START01 to START05 are 1 to 5, and the default value 0 names no
/// member.
/// </summary>
public enum GradeStar
{
    START01 = 1,
    START02,
    START03,
    START04,
    START05,
}

public enum SizeType
{
    XS,
    S,
    M,
    L,
    XL
}

public enum EditablePartTypeEnum
{
    body,
    chassis,
    motor,
    gearset,
    wheel,
    tire,
    frontstay,
    midstay,
    rearstay,
    frontroller,
    midroller,
    rearroller,
    battery,
}

public enum StaminaType
{
    Stamina,
    EventKey,
    PVCTicket,
}

/// <summary>
/// One entry per physical part slot. There are 23 values, from Body at 0 to RRRoller at 22,
/// covering left and right batteries, four wheels, four tires and six rollers.
/// </summary>
public enum PartsID
{
    Body,
    Chassis,
    Motor,
    Gearset,
    LBattery,
    RBattery,
    FLWheel,
    FRWheel,
    BLWheel,
    BRWheel,
    FLTire,
    FRTire,
    BLTire,
    BRTire,
    FrontStay,
    MidStay,
    RearStay,
    FLRoller,
    FRRoller,
    MLRoller,
    MRRoller,
    RLRoller,
    RRRoller
}

/// <summary>
/// Matches EditablePartTypeEnum only from body to tire (0 to 5). Here battery is 6, so an int cast
/// between the two enums maps the wrong kinds from 6 onward.
/// </summary>
public enum PartsType
{
    body,
    chassis,
    motor,
    gearset,
    wheel,
    tire,
    battery,
    frontstay,
    midstay,
    rearstay,
    roller,
}

public enum PartPosition
{
    F,
    C,
    R,
}

[System.Serializable]
public struct PartsResData
{
    public string id;
    public string mesh;
    public string material;
    public string texture;
    public Color color;
}

[System.Serializable]
public struct StickerResData
{
    public string id;
    public string texture;
    public Color color;
    public string target;
}

[System.Serializable]
public struct Parts3DRes
{
    public string id;
    public Mesh mesh;
    public Material mat;
    public Color color;
    public Vector3[] refPos;
    public Vector3[] refRot;
}

public enum ValueType
{
    value,
    percent
}

[System.Serializable]
public struct ModSlotData
{
    /// <summary>
    /// none is 0, so a default ModSlotData has slot type none.
    /// </summary>
    public ModSlotType type;
    public string subType;
    public float value;
    public ModAttributeData[] attributes;
    public int count;
}

[System.Serializable]
public struct ModAttributeData
{
    public ModAttributeType type;
    /// <summary>
    /// Chooses whether value is read as a plain value or as a percent.
    /// </summary>
    public ValueType valueType;
    public float value;
}

public enum ModSlotType
{
    none,
    spd,
    sta,
    fun
}

public enum ModAttributeType
{
    frontalArea,
    shapeCoefficient,
    engineTorque,
    engineRpm,
    engineEfficiency,
    gearEfficiency,
    chassisEfficiency,
    wheelRadius,
    mass,
    climbBrake,
    jumpAngle,
    jumpSpeed,
    stabSegmentSafe,
    stabSegmentNormal,
    stabSegmentDanger,
    straightResistance,
    cornerResistance,
    climbResistance,
    cornerStability,
    stabIncRate,
    stabDecRate,
    energy,
    enConsRate,
    enPowers,
    coinFactor,
    expFactor,
    giftFactor,
}
