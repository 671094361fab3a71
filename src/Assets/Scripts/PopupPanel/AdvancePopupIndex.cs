/// <summary>
/// Advance popup: indices of the extra valueAry texts that its data popups show after the message texts.
/// </summary>
public partial class AdvancePopup
{
	public enum e_UIText
	{
		UsePrice = (int)MessagePopup.e_Value.ButtonYesText + 1,
	}
}
