/// <summary>
/// Tutorial step marks. SkipAll lies past the last step of the tutorial data, so a saved SkipAll ends the tutorial.
/// </summary>
public enum EnumTutorialStep
{
	SkipAll = 61
}
