/// <summary>
/// The names CarSpecs and PartsDetailsBox give a mod attribute's ValueType:
/// Value and Base both mean the attribute's value is added as it is (ValueType.value), not as a percent of the base.
/// </summary>
public static class ModAttributeValueType
{
    public const ValueType Value = ValueType.value;
    public const ValueType Base = ValueType.value;
}
