/*
 * Declares an empty panel view that adds nothing to UIPanelView.
 */
using Twitchy.UI;

public class PartSellPanel : UIPanelView
{

}
