/*
 * Shows a part's details and, unless HIDE_PART is given, a 3D model of the part in place of the
 * main camera swinger. SetDisplay hides the swinger and loads the part resource, passing the
 * sticker for bodies. In the load callback it tints bodies, places the part and shows it. Leaving
 * hides the parts and re-enables the swinger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Twitchy.Localization;

public class PartPreviewPopup : AdvancePopup
{
    [SerializeField]
    protected PartsDetailsBox detailsBox;
    private bool rotate_part = false;

    public override void setPopupData(Dictionary<string, object> _originalData)
    {
        if (_originalData.ContainsKey("PART_DATA")) {
            PartsData pd = (PartsData)_originalData["PART_DATA"];

            if (!_originalData.ContainsKey("HIDE_PART"))
                SetDisplay (pd);
            
            // The mod button is disabled only when DISABLE_MOD is present.
            detailsBox.DisableModButton = _originalData.ContainsKey ("DISABLE_MOD");

            detailsBox.SetData(TwitchyDynamicLocalizer.Get(pd.id), pd);
        }

        // rotate_part is read only inside the load callback, not when SetDisplay is called.
        if (_originalData.ContainsKey("ROTATE"))
            rotate_part = (bool)_originalData["ROTATE"];

        base.setPopupData(_originalData);
    }

    public override void PlayViewLeaveAnimation(Action callback) {
        PartDisplay.HideParts ();
        MainUIController.Instance.MainCameraSwinger.gameObject.SetActive (true);

        base.PlayViewLeaveAnimation (callback);
    }
        
    public void SetDisplay(PartsData _partData){
        MainUIController.Instance.MainCameraSwinger.gameObject.SetActive (false);

        Action<Parts3DRes> _SetPart = delegate(Parts3DRes partRes) {
            if (_partData.type == PartsType.body) {
                partRes.color = ((BodyData)_partData).color;
            }

            PartDisplay.SetPart(_partData.type, partRes, rotate_part, new Vector3(2,0,0), 55);

            PartDisplay.ShowPart(() => {});
        };

        if (_partData.type == PartsType.body) {
            ResourcesManager.LoadPartsResource(_partData.resId, ((BodyData)_partData).sticker, _SetPart);
        } else {
            ResourcesManager.LoadPartsResource(_partData.resId, _SetPart);
        }
    }
}
