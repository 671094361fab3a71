/*
 * Runs the page where the player chooses which editable car part type to edit. On entry, inside
 * the callback given to checkgateIsGroupSet, it fills the TypeSelect panel with type names,
 * sprites and the car's uneditable types, focuses the current type, and arranges a camera move for
 * when the car is ready. Focusing a type updates the inventory size and turns the camera to that
 * part, aimed at the screen position of the panel's display area. Selecting a type stores it and
 * switches to group action 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("GameUI")]
    public class TypeSelectAction : CarEditGroupAction
	{
        /// <summary>
        /// Duration passed to SelectAndLookAtCarPart for each camera move to a part.
        /// </summary>
        public float timeToLookAtPartType = 0.5f;

        protected Vector3 typeDisplayAreaCenterPixelPos;

        protected TypeSelectPanel typeSelectPanel;

        /// <summary>
        /// Converts the display area's world position to screen pixels through the front UI
        /// canvas's camera; the camera moves use it as the on-screen point to frame the part.
        /// </summary>
        protected void SetTypeDisplayAreaCenterPixelPos(TypeSelectPanel _typeSelectPanel)
        {
            var typeDisplayArea = _typeSelectPanel.TypeDisplayArea;
            this.typeDisplayAreaCenterPixelPos = MainUIController.Instance.FrontUICanvas.worldCamera.WorldToScreenPoint(typeDisplayArea.transform.position);
        }

        /// <summary>
        /// Used only when the edit panel exists but is inactive, to show it with its enter
        /// animation.
        /// </summary>
        protected void firstEditPanelEntering()
        {
            editPanel.gameObject.SetActive(true);
            editPanel.PlayViewEnterAnimation();
        }

		protected override void firstPageEntering()
		{
            this.checkgateIsGroupSet(() =>
            {
                this.typeSelectPanel = (TypeSelectPanel)MainUIController.Instance.GetPanelView(MainUIController.PanelViewID.TypeSelect);
                this.SetTypeDisplayAreaCenterPixelPos(this.typeSelectPanel);

                var editablePartTypeNames = GameDataManager.PartsDataManager.GetEditablePartTypeNames();
                var editablePartTypes = GameDataManager.PartsDataManager.GetEditablePartTypes();
                // One sprite per editable type, in the same order as the editablePartTypes array.
                var editablePartTypesSprite = new Sprite[editablePartTypes.Length];
                for (int i = 0; i < editablePartTypes.Length; i++)
                {
                    editablePartTypesSprite[i] = UIResourceManager.GetEditablePartTypesSprite(editablePartTypes[i]);
                }
                Dictionary<int, string> uneditablePartTypeToResIdDict;
                CarRoomController.RetrieveUneditablePartType(ModifiedCarDetail, out uneditablePartTypeToResIdDict);

                this.typeSelectPanel.SetData(editablePartTypeNames, editablePartTypesSprite, uneditablePartTypeToResIdDict);
                this.typeSelectPanel.onTypeSelect = atTypeSelected;
                this.typeSelectPanel.OnClickBackButton = pageBacked;
                this.typeSelectPanel.onTypeFocused += atTypeFocused;
                this.typeSelectPanel.SetTypeImmediateFocused((int)editablePartType, false);

                // The camera move is deferred until the car is ready, so it aims at the loaded
                // model.
                this.onCarReady = () =>
                {
                    CarRoomController.Instance.SelectAndLookAtCarPart(editablePartType, this.timeToLookAtPartType, this.typeDisplayAreaCenterPixelPos);
                };

                if (editPanel != null && !editPanel.gameObject.activeSelf)
                {
                    this.firstEditPanelEntering();
                }
            });
			base.firstPageEntering();
		}

        /// <summary>
        /// Sets a fixed camera view with LookAt(6) before the base group entry runs.
        /// </summary>
        protected override void groupFirstPageEntering()
        {
            CarRoomController.Instance.LookAt(6);
            base.groupFirstPageEntering();
        }

        /// <summary>
        /// The index is cast straight to EditablePartTypeEnum, and partsType is converted from it
        /// to resize the inventory before the camera moves.
        /// </summary>
        private void atTypeFocused(int _selectedTypeIdx)
        {
            var partsType = CarRoomController.ConvertEditablePartTypeNameToPartType((EditablePartTypeEnum)_selectedTypeIdx);
            updateInventorySize(partsType);
            CarRoomController.Instance.SelectAndLookAtCarPart((EditablePartTypeEnum)_selectedTypeIdx, timeToLookAtPartType, this.typeDisplayAreaCenterPixelPos);
        }

        /// <summary>
        /// Unlike atTypeFocused, this looks the index up in the GetEditablePartTypes array. It sets
        /// both editablePartType and partsType before changing to group action 0, which the next
        /// page reads.
        /// </summary>
        private void atTypeSelected(int _selectedTypeIdx)
        {
            EditablePartTypeEnum[] editablePartTypes = GameDataManager.PartsDataManager.GetEditablePartTypes();
            editablePartType = editablePartTypes[_selectedTypeIdx];
            partsType = CarRoomController.ConvertEditablePartTypeNameToPartType(editablePartType);
            changeGroupAction(0, ChangePanelSubmission.ChangeActionFlag.Default);
        }

        protected override void atBeginLeave(string _executingEvent)
        {
            if (checkExecutedEventIsGroupInternal(_executingEvent))
            {
                if (_executingEvent == this.groupInternalEvents[0].Name)
                {

                }
            }
            else if (this.actionPages.Contains<MainUIController.PageEnum>(MainUIController.PageEnum.CarSelect))
            {

            }
            base.atBeginLeave(_executingEvent);
        }

		public override void OnExit()
		{
			base.OnExit();
		}

        /// <summary>
        /// The main menu lighting is applied after the base entry has run.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

			LightingController.SetMainMenu();
        }
	}
}
