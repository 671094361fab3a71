/*
 * Wires the first two buttons of internal button group 0 to the onRevert and onSave actions, and
 * logs an "Edit"/"Shell Edit" page entry through FlurryTopManager whenever the panel is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy;

public class ShellEditorGroupPanel : UIPanelView {

    public System.Action onRevert;
    public System.Action onSave;

    protected override void SetInternalBtns()
    {
        internalButtonAry[0][0].onClick += (GameObject _go) => {
            if (onRevert != null) {
                onRevert();
            }
        };
        internalButtonAry[0][1].onClick += (GameObject _go) => {
            if (onSave != null) {
                onSave();
            }
        };

        base.SetInternalBtns();
    }

    protected override void OnEnable ()
    {
        base.OnEnable ();
        FlurryTopManager.LogEnterPage ( "Edit", "Shell Edit");
    }
}
