using TriInspectorMVP;
using UnityEngine.UI;
using UnityEngine;
using EnumData;
using Twitchy.Localization.Extension;
using Twitchy;

public class SocietyPanelView : UIPanelView
{
}
