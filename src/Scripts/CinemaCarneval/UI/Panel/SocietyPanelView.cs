using UnityEngine.UI;
using UnityEngine;
using Twitchy.Localization.Extension;
using Twitchy;

public class SocietyPanelView : UIPanelView
{
}
