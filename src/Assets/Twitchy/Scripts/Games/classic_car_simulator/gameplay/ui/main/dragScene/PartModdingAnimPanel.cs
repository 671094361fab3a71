/*
 * Runs the screen shown while a part is being modded. It shows the part as a 3D model or icons,
 * fills a progress bar over a set time, then reveals a success layer with the resulting mod data.
 * The PartsData SetData hides the main camera swinger and loads the 3D part, while the string
 * overloads only set icon images. PlayPartModAnim runs the bar coroutine and then its callback,
 * and ShowSuccessLayer fills the mod display and requests state 1 on every success animation. The
 * confirm button raises OnPartModSuccessConfirmed. Leaving returns those animations to state 0,
 * calls back once all have finished, hides the part and restores the camera swinger.
 */
using Twitchy.UI;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Twitchy.Localization;
using Twitchy;

public class PartModdingAnimPanel : UIPanelView
{
    #region *----------- MEMBERS -----------*

    [SerializeField] protected Image partIconImg;
    [SerializeField] protected Image stickerIconImg;
    [SerializeField] protected Slider partModAnimBar;
    [SerializeField] protected float partModAnimBarFillTime = 2f;
    [SerializeField] protected TwitchyGeneralInterface successLayer;

    [SerializeField] ModDisplayPanel modData;


    #endregion

    #region *----------- PRIVATES -----------*

    /// <summary>
    /// The bar shows 0 on the first frame and rises by deltaTime / fill time each frame. It is
    /// forced to 1 afterwards because the last sample in the loop is below 1. A fill time of 0 or
    /// less skips the loop and sets 1 at once.
    /// </summary>
    protected IEnumerator playingPartModAnim(Action _callback)
    {
        float timePassed = 0f;
        while (timePassed < partModAnimBarFillTime)
        {
            partModAnimBar.value = timePassed / partModAnimBarFillTime;
            yield return null;
            timePassed += Time.deltaTime;
        }
        partModAnimBar.value = 1f;

        if (_callback != null)
            _callback();
    }

    protected void showSuccessLayer()
    {
        successLayer.gameObject.SetActive(true);

        // State 1 is the shown state. PlayViewLeaveAnimation requests state 0 on the same
        // animations.
        for (int i = 0; i < successLayer.anims.Length; i++)
        {
            successLayer.anims[i].RequestedStateIndex = 1;
        }
    }

    #endregion
    #region *----------- IMPLEMENTS -----------*

    protected override void SetInternalBtns()
    {
        // Internal button 0 confirms success. The handler is added with +=, so existing handlers
        // stay.
        internalButtonAry[0].onClick += (_go) =>
        {
            if (OnPartModSuccessConfirmed != null)
                OnPartModSuccessConfirmed();
        };
        base.SetInternalBtns();
    }

    protected override void Set()
    {
        // The bar is reset before base.Set so each showing starts empty.
        partModAnimBar.value = 0f;
        base.Set();
    }

    #endregion
    #region *----------- PUBLICS -----------*

    public Action OnPartModSuccessConfirmed;

    public void SetData(PartsData _partData)
    {
        // The camera swinger stays hidden while the 3D part is shown and is turned back on in
        // PlayViewLeaveAnimation.
        MainUIController.Instance.MainCameraSwinger.gameObject.SetActive(false);

        Action<Parts3DRes> loadCallback_showPart = (Parts3DRes partRes) =>
        {
            PartDisplay.SetPart(_partData.type, partRes, false, new Vector3(-2.5f, 0f, 0f), 55f);
            PartDisplay.ShowPart(() =>
            {

            });
        };
        // Body parts are cast to BodyData so their sticker id loads along with the resource.
        if (_partData.type == PartsType.body)
            ResourcesManager.LoadPartsResource(_partData.resId, ((BodyData)_partData).sticker, loadCallback_showPart);
        else
            ResourcesManager.LoadPartsResource(_partData.resId, loadCallback_showPart);
    }

    public void SetData(string _partID)
    {
        var type = PartsDataManager.GetPartsTypeByPartId(_partID);
        UIResourceManager.SetPartIcon(_partID, partIconImg, type);
    }

    public void SetData(string _partID, string sticker, Color color)
    {
        UIResourceManager.SetPartIcon(_partID, partIconImg, PartsType.body);
        // The color tints only the base icon. The sticker icon sits in its own image and keeps its
        // color.
        partIconImg.color = color;
        UIResourceManager.SetPartIcon(sticker, stickerIconImg, PartsType.body);//采用sticker的id来搜索icon
    }

    public override void PlayViewEnterAnimation(Action callback)
    {
        // Decorative object 0 is turned on and its color cell joins layer 1 of the layered
        // animations, so it animates with the panel's entrance.
        backCanvasDecorativeGOAry[0].SetActive(true);
        var cell = backCanvasDecorativeGOAry[0].GetComponent<TwitchyImageColorDynamic>();
        panelChangeAnimationController.LayeredAnimations.AcceptLayerAddCell(1, cell);
        base.PlayViewEnterAnimation(callback);
    }

    public override void PlayViewLeaveAnimation(Action callback)
    {
        //unregist layered callback
        panelChangeAnimationController = null;

        // The counter starts at the number of success animations. Each finished animation
        // decrements it, and callback fires when it reaches zero.
        int loadCheckCnt = successLayer.anims.Length;
        Action loadCheckAnimLeave = () =>
        {
            loadCheckCnt--;
            if (loadCheckCnt <= 0)
            {
                if (callback != null)
                    callback();
            }
        };

        for (int i = 0; i < successLayer.anims.Length; i++)
        {
            successLayer.anims[i].AcceptSetRequestedStateIndex(0, () =>
            {
                loadCheckAnimLeave();
            });
        }

        // The part is hidden and the camera swinger restored right away, without waiting for the
        // animation callbacks.
        PartDisplay.HideParts();
        MainUIController.Instance.MainCameraSwinger.gameObject.SetActive(true);
    }

    public void PlayPartModAnim(Action _callback)
    {
        // The coroutine runs on this component. Deactivating its GameObject stops the coroutine
        // before the callback runs.
        StartCoroutine(playingPartModAnim(_callback));
    }

    public void ShowSuccessLayer(ModSlotData modSlotData)
    {
        modData.SetupModData(modSlotData, false);
        showSuccessLayer();
    }

    #endregion
}
