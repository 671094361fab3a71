/*
 * Panel whose enter and leave animations simply defer to UIPanelView unchanged.
 */
using System;

using UnityEngine;
using Twitchy.ObjHandler;

public class PopPanel : UIPanelView
{
    public override void PlayViewEnterAnimation(Action callback)
    {
        base.PlayViewEnterAnimation(callback);
    }

    public override void PlayViewLeaveAnimation(Action callback)
    {
        base.PlayViewLeaveAnimation(callback);
    }
}
