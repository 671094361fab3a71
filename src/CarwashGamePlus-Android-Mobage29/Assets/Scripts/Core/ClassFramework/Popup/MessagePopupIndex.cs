/// <summary>
/// Message popup: indices of its valueAry texts and internalButtonAry buttons, shared by the confirm and advance popups.
/// A one-button popup uses the first button as Ok; a two-button popup adds Yes after it.
/// </summary>
public partial class MessagePopup
{
    public enum e_Value
    {
        Title,
        Text,
        ButtonNoText,
        ButtonYesText,
        ButtonOkText = ButtonNoText,
    }

    public enum e_InternalButton
    {
        No,
        Yes,
        Ok = No,
    }
}
