/// <summary>
/// Message popup: indices of its valueAry texts and internalButtonAry buttons, shared by the confirm popups.
/// A one-button popup has its Ok button (and label) where a two-button popup has its Yes button.
/// </summary>
public partial class MessagePopup
{
    public enum e_Value
    {
        Title,
        Text,
        ButtonYesText,
        ButtonNoText,
        ButtonOkText = ButtonYesText,
    }

    public enum e_InternalButton
    {
        Yes,
        No,
        Ok = Yes,
    }
}
