/*
 * Base for popups. Data arrives as a JSON string or dictionary, ObjHandler copies it onto the
 * popup's fields, and refreshDisplay redraws. Internal button clicks and the back button funnel
 * into OnPopupResponded. It maps a button index through internalBtnResponsePairs, plays a click
 * sound, notifies onResponded and has PopupController delete the popup.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

using Twitchy.ObjHandler;
using Twitchy.Localization;

public abstract class PopupPanel : UIPanelView
{
    public enum PopupTypeEnum
    {
        Confirm,
        Message,
        Items,
        TextInput,
        Login,
        PromoPackage,
        Selection,
        PartData,
        MaterialDetail,
        BuyFrag,
        PartPreview,
        PlayerInfo,
        EmblemEdit,
        TeamInfo,
        TeamEdit,
        Loading,
        PvpReward,
        Empty,
        ColorPicker
    }
    public enum ResponseEnum
    {
        Default,
        Yes, No, Ok
    }

    /// <summary>
    /// Response reported for each internal button index; indices past its end report Default.
    /// </summary>
    [SerializeField]
    protected ResponseEnum[] internalBtnResponsePairs;

    public Action<ResponseEnum> onResponded;
    protected string title = string.Empty;
    protected string msg = string.Empty;
    protected PopupTypeEnum popupType = PopupTypeEnum.Message;


    public PopupTypeEnum PopupType { get { return popupType; } set { popupType = value; } }
    public ResponseEnum[] InternalBtnResponsePairs { get { return internalBtnResponsePairs; } set { internalBtnResponsePairs = value; } }

    protected virtual void refreshDisplay()
    {
    }

    public virtual void setPopupData(string _dataStr)
    {
        // The JSON must have an object at its top level, or the cast fails.
        setPopupData((Dictionary<string, object>)Json.Deserialize(_dataStr));
    }

    public virtual void setPopupData(Dictionary<string, object> _originalData)
    {
        ObjHandler.ReadObjDictionary(this, _originalData, true);
        refreshDisplay();
    }

    protected override void SetInternalBtns()
    {
        for (int i = 0; i < internalButtonAry.Length; i++)
        {
            if (internalButtonAry[i] != null)
            {
                // idx copies i so each handler keeps its own button index rather than the loop's
                // final value.
                int idx = i;
                internalButtonAry[i].onClick += (pfb_backCanvasDecorativeGOAry) =>
                {
                    if (isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation)
                        return;
                    if (OnClickInternalPanelButton != null) OnClickInternalPanelButton(idx);
                    OnPopupResponded(idx);
                };
            }
        }
    }

    public virtual void BackButtonClose()
    {
        if (!menuBackButtonHandle || isPlayingEnterPanelAnimation || isPlayingLeavePanelAnimation)
            return;

        OnPopupResponded(PopupPanel.ResponseEnum.Default);
    }

    protected virtual void OnPopupResponded(int btnIdx)
    {
        // With pairs {Yes, No}, a click on button 2 answers Default.
        if (btnIdx >= internalBtnResponsePairs.Length)
        {
            OnPopupResponded(PopupPanel.ResponseEnum.Default);
        }
        else
        {
            OnPopupResponded(internalBtnResponsePairs[btnIdx]);
        }
    }

    protected virtual void OnPopupResponded(PopupPanel.ResponseEnum response)
    {
        AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);

        // Listeners run before the popup is deleted.
        if (onResponded != null)
            onResponded(response);

        PopupController.DeletePopup(this);
    }

    public virtual void OnClickDimBackground() { }

    public virtual void OnCovered() {}

    public virtual void OnBackToTop() {}

    public void CallWhenPopupShown(Action callback)
    {
        // If the popup is neither shown nor entering, the callback is dropped and never called.
        if (isPanelShown) {
            callback();
        } else if (isPlayingEnterPanelAnimation) {
            OnEnterAnimComplete += callback;
        }
    }
}
