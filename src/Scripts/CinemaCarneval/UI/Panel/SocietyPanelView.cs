/*
 * Declares a panel view that adds nothing to UIPanelView and takes all its behavior from that
 * base.
 */
using UnityEngine.UI;
using UnityEngine;
using Twitchy;

public class SocietyPanelView : UIPanelView
{
}
