/// <summary>
/// Constants the tutorial points at: PartType is the index of a part type on the type select page.
/// </summary>
public static class GlobalConst
{
	public static class PartType
	{
		public const int Motor = (int)EditablePartTypeEnum.motor;
	}
}
