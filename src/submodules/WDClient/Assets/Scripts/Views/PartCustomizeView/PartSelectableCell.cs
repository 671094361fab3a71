/*
 * Fills a selectable cell with a part's thumbnail, level text and grade, and drives its state
 * changers. SetPartIcon writes the sprite and level into the first image and second text, then
 * adds a body's tint and sticker or a wheel's size label and icon scale. Each ChangeUIState and
 * ChangePartState method sets one changer slot to an enum value, and IsUsed reads the part slot
 * back. Slots go by index: 0 is UI selection, 1 is part usage, 2 is unable, 3 is grade and 4 is
 * lock.
 */
using UnityEngine;
using UnityEngine.UI;
using TwitchyConst;
using Twitchy.Localization;

public class PartSelectableCell : SelectableCell
{
    [SerializeField]
    protected float smallPartIconScale;

    [SerializeField]
    protected float mediumPartIconScale;

    public void SetPartIcon(Sprite _partThumbnail, PartsData _partData)
    {
        thumbnailImgs[0].sprite = _partThumbnail;

        thumbnailImgs[0].gameObject.SetActive(true);

        //Matching partData properties to UI -->
        txts[0].text = "";
        // This value is always replaced by one of the two branches below.
        txts[1].text = "Lv." + _partData.level;
        // At or above maxLevel the localized MAX string is shown instead of a number; for example
        // level 5 with maxLevel 5 shows MAX, and level 4 shows Lv.4.
        if (_partData.level >= _partData.maxLevel)
        {
            //스탯 최대 레벨
            txts[1].text = TwitchyDynamicLocalizer.Get("MAX");
        }
        else {
            txts[1].text = "Lv." + _partData.level.ToString();
        }
        //<-- Matching partData properties to UI
        
        if (_partData is BodyData)
        {
            // Body parts are tinted with their color, and their sticker icon is shown in the
            // second image.
            thumbnailImgs[0].color = ((BodyData)_partData).color;
            thumbnailImgs[1].gameObject.SetActive(true);
            thumbnailImgs[1].sprite = ResourcesManager.GetIcon(((BodyData)_partData).sticker);
        }
        else if (_partData is WheelData)
        {
            WheelData _wheelPartData = (WheelData)_partData;
            txts[0].text = Util.GetName(_wheelPartData.size);
            // A size of 0 is scaled like S. Any other size besides S and M keeps whatever scale
            // the image already had, including a scale left over from a part shown earlier in this
            // cell.
            if (_wheelPartData.size == SizeType.S || _wheelPartData.size == 0)
            {
                thumbnailImgs[0].transform.localScale = new Vector3(smallPartIconScale, smallPartIconScale, smallPartIconScale);
            }
            else if (_wheelPartData.size == SizeType.M)
            {
                thumbnailImgs[0].transform.localScale = new Vector3(mediumPartIconScale, mediumPartIconScale, mediumPartIconScale);
            }
        }
        // Grade is 1-based here: grade 3 selects changer state 2.
        changers[3].CurrentStateIndex = _partData.grade - 1;
    }

    #region Acceptance of state changes

    #region UI STATE
    public void ChangeUIStateToDefault()
    {
        changers[0].CurrentStateIndex = (int)SelectableState.Default;
    }

    public void ChangeUIStateToFocused()
    {
        changers[0].CurrentStateIndex = (int)SelectableState.Focused;
    }

    public void ChangeUIStateToEquipped()
    {
        changers[0].CurrentStateIndex = (int)SelectableState.Equipped;
    }
    #endregion

    #region PART STATE
    public void ChangePartStateToDefault()
    {
        changers[1].CurrentStateIndex = (int)PartState.Default;
    }

    public void ChangePartStateToUsed()
    {
        changers[1].CurrentStateIndex = (int)PartState.Used;
    }

    public void ChangePartStateToEquipped()
    {
        changers[1].CurrentStateIndex = (int)PartState.Equipped;
    }

    public void ChangePartStateToNew()
    {
        changers[1].CurrentStateIndex = (int)PartState.New;
    }

    /// <summary>
    /// Unable and Locked use their own changers (2 and 4), so they combine with the part state in
    /// changer 1 instead of replacing it.
    /// </summary>
    public void ChangePartStateToUnable()
    {
        changers[2].CurrentStateIndex = (int)UnableState.Unable;
    }

    public void ChangePartStateToLocked()
    {
        changers[4].CurrentStateIndex = (int)LockState.Locked;
    }
    #endregion
    #endregion

    #region State Confirmation
    public bool IsUsed()
    {
        // Equipped counts as used, the same as Used; Default and New do not.
        if (changers[1].CurrentStateIndex == (int)PartState.Used || changers[1].CurrentStateIndex == (int)PartState.Equipped)
        {
            return true;
        }
        return false;
    }
    #endregion
}
