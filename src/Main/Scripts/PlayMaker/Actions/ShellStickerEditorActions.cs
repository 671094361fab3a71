/*
 * Runs the sticker page inside the shell editor group. It shows sticker choices on the
 * ShellStickerEditor panel and previews each picked sticker on the car body while keeping its
 * colour. Entering the page refreshes the shared starting values and the pending sticker before
 * the base group logic runs. Overrides keep the panel's focused and equipped sticker in step with
 * revert and save.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Twitchy;
using Twitchy.Localization;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("GameUI")]
    public class ShellStickerEditorAction : ShellEditorMiniGroupAction
	{
        protected ShellStickerEditorPanel shellStickerEditorPanel;

		public ShellStickerEditorAction()
		{
		}

        /// <summary>
        /// The panel focus moves back before the base restores the model, so the highlight and the
        /// car both show the saved sticker.
        /// </summary>
        protected override void atReset()
        {
            this.shellStickerEditorPanel.FocusedSticker = ShellEditorMiniGroupAction.startingSticker;
            base.atReset();
        }

        /// <summary>
        /// atSave re-reads partModifying before calling this, and startingSticker already holds the
        /// newly saved sticker, so only the panel's equipped marker is updated.
        /// </summary>
        protected override void atSaved()
        {
            this.shellStickerEditorPanel.EquippedSticker = ShellEditorMiniGroupAction.startingSticker;
        }

        protected void moveToShellStickerEditorPage()
        {
            this.shellStickerEditorPanel = (ShellStickerEditorPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.ShellStickerEditor);
            // Panel buttons switch to the group action at the pressed button's index.
            this.shellStickerEditorPanel.OnClickPanelButton = _btnIdx =>
            {
                changeGroupAction(_btnIdx, ChangePanelSubmission.ChangeActionFlag.Default);
            };
            this.shellStickerEditorPanel.onStickerPicked = atStickerPicked;
            this.shellStickerEditorPanel.SetData(ShellEditorMiniGroupAction.stickersDict, ShellEditorMiniGroupAction.startingSticker, ShellEditorMiniGroupAction.newColor);
            this.shellStickerEditorPanel.OnClickBackButton = pageBacked;
            this.shellStickerEditorPanel.PlayViewEnterAnimation();
        }   

		/// <summary>
		/// Resets the pending sticker on each entry, so a sticker picked before leaving this page
		/// is not carried back in.
		/// </summary>
		protected override void firstPageEntering()
		{
            ShellEditorMiniGroupAction.startingColor = ((BodyData)partModifying).color;
            ShellEditorMiniGroupAction.startingSticker = ((BodyData)partModifying).sticker;
            ShellEditorMiniGroupAction.newSticker = ShellEditorMiniGroupAction.startingSticker;
            this.moveToShellStickerEditorPage();
			base.firstPageEntering();
		}

        /// <summary>
        /// The colour is read before SetCarPart replaces the body, then reapplied once the part
        /// loads, but only while the edited part type is still the body.
        /// </summary>
        protected void atStickerPicked(string _sticker)
        {
            var m = CarRoomController.Instance.CustomModelCar.GetPart(PartsID.Body).PartsMaterial.color;
            ShellEditorMiniGroupAction.newSticker = _sticker;

            CarRoomController.Instance.SetCarPart(EditablePartTypeEnum.body, ShellEditorMiniGroupAction.stickersDict[ShellEditorMiniGroupAction.newSticker].target, ShellEditorMiniGroupAction.newSticker, () =>
            {
                if (editablePartType == EditablePartTypeEnum.body)
                {
                    CarRoomController.Instance.CustomModelCar.SetBodyColor(m);
                }
            });
        }
	}
}
