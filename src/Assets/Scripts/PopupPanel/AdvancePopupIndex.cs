/// <summary>
/// Advance popup: indices of its valueAry texts and internalButtonAry buttons. Without "CONFIRM" it hides
/// the Yes button and its other button answers Ok; its data popups show their extra texts after the labels.
/// </summary>
public partial class AdvancePopup
{
	public new enum e_Value
	{
		Title,
		Text,
		ButtonYesText,
		ButtonNoText,
		ButtonOkText = ButtonNoText,
	}

	public new enum e_InternalButton
	{
		No,
		Yes,
		Ok = No,
	}

	public enum e_UIText
	{
		UsePrice = e_Value.ButtonNoText + 1,
	}
}
