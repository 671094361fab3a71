/// <summary>
/// Shared base type for the new-player panels; it adds nothing to UIPanelView.
/// </summary>
public class NewPlayerPanel : UIPanelView {}
