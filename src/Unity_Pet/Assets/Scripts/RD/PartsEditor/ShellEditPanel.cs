/*
 * Drives a shell edit screen with two slide-in tools: a colour picker and a sticker list. Only one
 * is shown at a time, and a toggle button swaps them with tweens. Sticker cells are addressed by
 * index, in the order of the dictionary's keys when they were set. Two indices, lastSelect
 * (focused) and usedIdx (equipped), use -1 for none and decide each cell's highlight. Revert,
 * save, mode changes, sticker picks and colour picks are passed outward through the public
 * callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShellEditPanel : UIPanelView
{
    public System.Action OnRevert;
    public System.Action OnSave;
    public System.Action<bool> OnChangeMode;
    public System.Action<int> OnStickerPicked;

    [SerializeField] TwitchyColorPicker colorPicker;
    [SerializeField] ItemCellSetter stickerCellSetter;

    /// <summary>
    /// Starts true, so the colour picker is the tool shown first.
    /// </summary>
    bool editColorMode = true;
    int lastSelect = -1;
    int usedIdx = -1;

    public void SetStartingColor(Color color)
    {
        colorPicker.SetStartingColor(color);
    }

    public void SetStickers(StoreDataManager.Currency currencyType, int cost, System.Collections.Generic.Dictionary<string, StickerResData> stickersDict)
    {
        // Copies the keys into a list so that an index passed back from a cell maps to the same
        // key that built it.
        var stickerKeys = new System.Collections.Generic.List<string>(stickersDict.Keys);
        stickerCellSetter.SetItems(
            stickerKeys.Count,
            delegate (int idx, ItemCell item) {
                var cell = (PartSelectCell)item;
                var resData = stickersDict[stickerKeys[idx]];
                cell.icon = ResourcesManager.GetIcon(resData.target);
                cell.iconCover = ResourcesManager.GetIcon(stickerKeys[idx]);
                cell.SetPrice(currencyType, cost);
                cell.SetupButtonListener(idx, stickerPicked);
                return true;
            }
        );
    }

    /// <summary>
    /// Applies the colour to every sticker cell's icon image, so the thumbnails can follow the
    /// shell colour being edited.
    /// </summary>
    public void SetStickerColor(Color newColor)
    {
        stickerCellSetter.ForEachItem(delegate (int idx, ItemCell item) {
            item.IconImage.color = newColor;
            return true;
        });
    }

    /// <summary>
    /// The first argument to SetHighligh is whether that index is the equipped one, and the second
    /// whether it is focused. When focus moves from 2 to 5 with usedIdx 2, cell 2 gets (true,
    /// false) and cell 5 gets (false, true).
    /// </summary>
    public void FocusedSticker(int idx)
    {
        if (idx == lastSelect) return;

        if (lastSelect != -1)
        {
            var cell = (PartSelectCell)stickerCellSetter.GetItem(lastSelect);
            cell.SetHighligh(lastSelect == usedIdx, false);
        }
        var currentCell = (PartSelectCell)stickerCellSetter.GetItem(idx);
        currentCell.SetHighligh(idx == usedIdx, true);

        lastSelect = idx;
    }

    /// <summary>
    /// The previous equipped cell is cleared fully with (false, false), and the new one gets (true,
    /// true). lastSelect is left unchanged.
    /// </summary>
    public void EquippedSticker(int idx)
    {
        if (idx == usedIdx) return;

        if (usedIdx != -1)
        {
            var cell = (PartSelectCell)stickerCellSetter.GetItem(usedIdx);
            cell.SetHighligh(false, false);
        }
        var currentCell = (PartSelectCell)stickerCellSetter.GetItem(idx);
        currentCell.SetHighligh(true, true);

        usedIdx = idx;
    }

    public System.Action<Color> OnColorPicked
    {
        get
        {
            return colorPicker.OnColorPicked;
        }
        set
        {
            colorPicker.OnColorPicked = value;
        }
    }

    void stickerPicked(int idx, ItemCell cell)
    {
        if (OnStickerPicked != null)
        {
            OnStickerPicked(idx);
        }
    }

    /// <summary>
    /// Shown position is x 0 and hidden is x 1000, both at y 460, over 0.2 seconds. Each helper
    /// runs its callback when its tween finishes.
    /// </summary>
    void ShowColorPicker(System.Action callback)
    {
        TweenBridge.move(colorPicker.CacheTransform, new Vector2(0, 460), 0.2f).setOnComplete(callback);
    }

    void HideColorPicker(System.Action callback)
    {
        TweenBridge.move(colorPicker.CacheTransform, new Vector2(1000, 460), 0.2f).setOnComplete(callback);
    }

    void ShowStickers(System.Action callback)
    {
        TweenBridge.move(stickerCellSetter.CacheTransform, new Vector2(0, 460), 0.2f).setOnComplete(callback);
    }

    void HideStickers(System.Action callback)
    {
        TweenBridge.move(stickerCellSetter.CacheTransform, new Vector2(1000, 460), 0.2f).setOnComplete(callback);
    }

    /// <summary>
    /// The flag flips first, so editColorMode already names the target mode during the animation.
    /// The revert, save and toggle buttons are disabled until the hide-then-show chain ends, so the
    /// mode cannot be flipped again in the middle of a swap.
    /// </summary>
    void ChangeMode()
    {
        editColorMode = !editColorMode;

        internalButtonAry[1].Btn.interactable = false;
        internalButtonAry[0][0].Btn.interactable = false;
        internalButtonAry[0][1].Btn.interactable = false;

        Delegate.VoidDelegate animationEnd = () => {
            // State 1 on the toggle's changer means colour mode and 0 means sticker mode. This
            // matches the initial state 1 set in SetInternalBtns.
            internalButtonAry[1].TwitchyChangerAry[0].CurrentStateIndex = editColorMode ? 1 : 0;

            internalButtonAry[1].Btn.interactable = true;
            internalButtonAry[0][0].Btn.interactable = true;
            internalButtonAry[0][1].Btn.interactable = true;

            if (OnChangeMode != null)
            {
                OnChangeMode(editColorMode);
            }
        };

        if (editColorMode)
        {
            HideStickers(() => {
                ShowColorPicker(() => {
                    animationEnd();
                });
            });
        }
        else
        {
            HideColorPicker(() => {
                ShowStickers(() => {
                    animationEnd();
                });
            });
        }
    }

    /// <summary>
    /// Button [0][0] reverts, [0][1] saves and [1] toggles the mode. The handlers are added before
    /// the base setup runs.
    /// </summary>
    protected override void SetInternalBtns()
    {
        internalButtonAry[0][0].onClick += delegate(GameObject _go) {
            if (OnRevert != null) {
                OnRevert();
            }
        };
        internalButtonAry[0][1].onClick += delegate(GameObject _go) {
            if (OnSave != null) {
                OnSave();
            }
        };

        internalButtonAry[1].TwitchyChangerAry[0].CurrentStateIndex = 1;
        internalButtonAry[1].onClick += delegate (GameObject _go) {
            ChangeMode();
        };

        base.SetInternalBtns();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        FlurryTopManager.LogEnterPage("Edit", "Shell Edit");
    }

    /// <summary>
    /// Slides the colour picker in without waiting for it. The base enter animation and its
    /// callback run on their own.
    /// </summary>
    public override void PlayViewEnterAnimation(System.Action _callback)
    {
        ShowColorPicker(() => { });

        base.PlayViewEnterAnimation(_callback);
    }

    /// <summary>
    /// Slides out whichever tool the current mode shows, without waiting for that tween to finish.
    /// </summary>
    public override void PlayViewLeaveAnimation(System.Action _callback)
    {
        if (editColorMode)
        {
            HideColorPicker(() => { });
        }
        else
        {
            HideStickers(() => { });
        }

        base.PlayViewLeaveAnimation(_callback);
    }
}
