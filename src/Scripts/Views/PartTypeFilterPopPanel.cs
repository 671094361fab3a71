/*
 * Keeps the part-type toggle buttons in group 0 in step with a list of selected types.
 * SetStartingState copies the caller's list and lights its buttons. Each click then adds or
 * removes one type, relights every button from the list and passes the list to
 * OnClickPartTypeFilterBtn. partTypesFilter exists only after SetStartingState, so that call has
 * to come before the first click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;



using Twitchy.Animation;

public class PartTypeFilterPopPanel : PopPanel
{
    //Data
    private List<PartsType> partTypesFilter;

    #region Public Events
    //PartType Group
    public Action<List<PartsType>> OnClickPartTypeFilterBtn;

    #endregion Events
    #region Public API
    protected void setSelectedPartTypesFilter(List<PartsType> _partTypesFilter)
    {
        // Each type becomes its button index. Buttons in the set get changer state 1 and all
        // others get 0, so [body] lights only button 4.
        HashSet<int> selectedPartTypeHashSet = new HashSet<int>();
        //Convert all Filter parts to index
        for (int _idxPartTypesFilter = 0; _idxPartTypesFilter < _partTypesFilter.Count; _idxPartTypesFilter++)
        {
            selectedPartTypeHashSet.Add(ConvertPartTypeToPartTypeSubBtnIdx(_partTypesFilter[_idxPartTypesFilter]));
        }

        //照 parttypesubbtn index 設定按鈕是否被按過
        for (int i = 0; i < internalButtonAry[0].Btns.Count; i++)
        {
            if (selectedPartTypeHashSet.Contains(i))
            {
                internalButtonAry[0][i].TwitchyChangerAry[0].CurrentStateIndex = 1;
            }
            else
            {
                internalButtonAry[0][i].TwitchyChangerAry[0].CurrentStateIndex = 0;
            }
        }
    }
    #endregion

    #region Private Function
    protected void handleOnClickPartTypeSubBtn(int _idx)
    {
        PartsType partType = ConvertPartTypeSubBtnIdxToPartType(_idx);
        // A type already in the list is removed and a missing one is added; for example, [tire]
        // with button 7 clicked becomes empty.
        if (partTypesFilter.Contains(partType))
        {
            partTypesFilter.Remove(partType);

        }
        else
        {
            partTypesFilter.Add(partType);
        }
        setSelectedPartTypesFilter(partTypesFilter);

        if (OnClickPartTypeFilterBtn != null)
        {
            // The list instance the panel keeps is handed on as is, so receivers see later
            // toggles.
            OnClickPartTypeFilterBtn(partTypesFilter);
        }
    }
    #endregion Private Function

    #region SetupAPI
    protected override void SetInternalBtns()
    {
        internalButtonAry[0].onSubBtnClicked += handleOnClickPartTypeSubBtn;

        base.SetInternalBtns();
    }
    public void SetStartingState(List<PartsType> _partTypesFilter)
    {
        //Part Type filter
        partTypesFilter = new List<PartsType>(_partTypesFilter);
        setSelectedPartTypesFilter(partTypesFilter);
    }


    /// <summary>
    /// Index 0 to 9 maps to gearset, motor, rearstay, chassis, body, midstay, roller, tire,
    /// frontstay and wheel; anything else maps to wheel.
    /// </summary>
    public static PartsType ConvertPartTypeSubBtnIdxToPartType(int _idx)
    {
        if (_idx == 0) { return PartsType.gearset; }
        else if (_idx == 1) { return PartsType.motor; }
        else if (_idx == 2) { return PartsType.rearstay; }
        else if (_idx == 3) { return PartsType.chassis; }
        else if (_idx == 4) { return PartsType.body; }
        else if (_idx == 5) { return PartsType.midstay; }
        else if (_idx == 6) { return PartsType.roller; }
        else if (_idx == 7) { return PartsType.tire; }
        else if (_idx == 8) { return PartsType.frontstay; }
        else if (_idx == 9) { return PartsType.wheel; }
        return PartsType.wheel;
    }

    /// <summary>
    /// Reverses that order so a type round-trips to its button index, for example roller to 6;
    /// unlisted types give 9.
    /// </summary>
    public static int ConvertPartTypeToPartTypeSubBtnIdx(PartsType _partsType)
    {
        if (_partsType == PartsType.gearset) { return 0; }
        else if (_partsType == PartsType.motor) { return 1; }
        else if (_partsType == PartsType.rearstay) { return 2; }
        else if (_partsType == PartsType.chassis) { return 3; }
        else if (_partsType == PartsType.body) { return 4; }
        else if (_partsType == PartsType.midstay) { return 5; }
        else if (_partsType == PartsType.roller) { return 6; }
        else if (_partsType == PartsType.tire) { return 7; }
        else if (_partsType == PartsType.frontstay) { return 8; }
        else if (_partsType == PartsType.wheel) { return 9; }
        return 9;
    }
    #endregion
}
