public static class GlobalConst
{
	// The index of each part type's button on the type select page (the EditablePartTypeEnum order).
	public static class PartType
	{
		public const int Motor = (int)EditablePartTypeEnum.motor;
	}
}
