/// <summary>
/// How a part's mod slot shows (the sprite index of a PartSelectCell's mod highlight):
/// an empty slot, a slot of each mod type (ModSlotType order), the same with its mod used up (+3), or no slot at all.
/// </summary>
public static class ModSlotsDetail
{
    public enum TypeEnum
    {
        Empty = ModSlotType.none,
        Spd = ModSlotType.spd,
        Sta = ModSlotType.sta,
        Fun = ModSlotType.fun,
        SpdUsed,
        StaUsed,
        FunUsed,
        None,
    }
}
