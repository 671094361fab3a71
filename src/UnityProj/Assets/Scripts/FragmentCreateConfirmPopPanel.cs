/*
 * Fills a confirmation popup for building a part from fragments. SetData must store the part
 * dictionary before Set runs. Set writes the localized message and loads the part icon, tints it
 * and adds a sticker layer for body parts, then hands over to the base popup.
 */
using System;
using Twitchy;
using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FragmentCreateConfirmPopPanel : ConfirmPopPanel
{
	protected Sprite thumbnail;
	private Dictionary<string, object> _partData;

    protected override void Set()
    {
        string partId = (string)this._partData["id"];

        //value set
        PartsType type = PartsDataManager.GetPartsTypeByPartId(partId);
        valueAry[0].text = string.Format(
            TwitchyDynamicLocalizer.Get("BUILD_FRAGMENT_CONFIRM_MSG"),
            TwitchyDynamicLocalizer.Get(Util.GetName(type)),
            TwitchyDynamicLocalizer.Get(partId)
            );

        // The dictionary needs an "id" string. When present, "modelId" replaces it as the icon
        // resource id.
        string resId = partId;
        if (_partData.ContainsKey("modelId"))
        {
            resId = (string)this._partData["modelId"];
        }
        UIResourceManager.SetPartIcon(resId, this.Interfaces[0].imgs[0], type, true);

        // Body parts need "color" and "sticker" entries: the color tints the main icon and the
        // sticker goes on the second image. Other types hide that second image and reset the tint
        // to white, so nothing carries over from an earlier body part.
        if (type == PartsType.body)
        {
            int colorInt = Convert.ToInt32(this._partData["color"]);
            Color targetColor = Util.IntToColor(colorInt);
            string stickerId = (string)this._partData["sticker"];


            UIResourceManager.SetPartIcon(stickerId, this.Interfaces[0].imgs[1], type, true);
            this.Interfaces[0].imgs[0].color = targetColor;
        }
        else
        {
            this.Interfaces[0].imgs[1].enabled = false;
            this.Interfaces[0].imgs[0].color = Color.white;
        }

        base.Set();
    }

	public void SetData(Dictionary<string, object> partData){
		this._partData = partData;
	}
}
