/// <summary>
/// Pop panel dim background: index of its internal button.
/// </summary>
public partial class PopPanelDimBackgroundPanel
{
	public enum e_InternalButton
	{
		DimBackground,
	}
}
