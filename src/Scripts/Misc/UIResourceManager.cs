/*
 * Supplies sprites for the UI through one scene-wide singleton. Badge and icon sprites come from
 * arrays and typed dictionaries set up in the Unity inspector, and are read through static getters
 * that go through `instance`. The "Image set" helpers fill a UI Image asynchronously: they ask
 * ResourcesManager to fetch or load a sprite, then assign it in a callback and can enable the
 * Image. ShowGotMaterialPopup loads the material icon set, shows a queued item-list popup of
 * materials with their counts, and unloads the icons only after the popup has finished leaving.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Twitchy;
using Twitchy.Localization;
using ImportedLibrary;

public class UIResourceManager : TwitchySingleton<UIResourceManager>
{
	/// <summary>
	/// Unity cannot serialize a generic type directly, so each concrete key/sprite pairing gets its
	/// own empty non-generic subclass marked Serializable.
	/// </summary>
	[System.Serializable]
	public class EditablePartTypeSpriteDict : SerializableDictionary<EditablePartTypeEnum, Sprite> { }
	[System.Serializable]
	public class StaminaIconDict : SerializableDictionary<StaminaType, Sprite> { }
	[System.Serializable]
	public class CurrencyIconDict : SerializableDictionary<StoreDataManager.Currency, Sprite> { }
	[System.Serializable]
	public class GradeIconDict : SerializableDictionary<GradeStar, Sprite> { }

	/// <summary>
	/// Indexed by the integer value of the badge enum. The last element doubles as the fallback for
	/// any badge beyond the array.
	/// </summary>
	[SerializeField] protected Sprite[] badgesSprites;
	[SerializeField] protected Sprite[] teamBadgesSprites;
	[SerializeField] protected Sprite[] taBadgesSprites;

    /// <summary>
    /// Any index past the end is clamped to the last sprite. For example, with 5 sprites, badge
    /// value 7 returns element 4.
    /// </summary>
    public static Sprite GetPvpBadgesSprite(PvpDataManager.PVP_Badge badge)
    {
        int index = (int)badge;
        if (index >= instance.badgesSprites.Length) return instance.badgesSprites[instance.badgesSprites.Length - 1];
        return instance.badgesSprites[(int)badge];
    }

	public static Sprite GetTeamPvpBadgesSprite(PvpDataManager.Team_Badge badge)
    {
        int index = (int)badge;
        if (index >= instance.teamBadgesSprites.Length) return instance.teamBadgesSprites[instance.teamBadgesSprites.Length - 1];
        return instance.teamBadgesSprites[(int)badge];
    }

	public static Sprite GetTaBadgesSprite(PvpDataManager.TA_Badge badge)
    {
        int index = (int)badge;
        if (index >= instance.taBadgesSprites.Length) return instance.taBadgesSprites[instance.taBadgesSprites.Length - 1];
        return instance.taBadgesSprites[(int)badge];
    }

	/// <summary>
	/// Serialized but hidden from the default inspector, so the entries are edited by other means.
	/// The getter exposes the live dictionary, not a copy.
	/// </summary>
	[HideInInspector]
    [SerializeField]
    protected EditablePartTypeSpriteDict editablePartTypesSprites = new EditablePartTypeSpriteDict();
    public EditablePartTypeSpriteDict EditablePartTypesSprites { get { return editablePartTypesSprites; } }

	[HideInInspector]
    [SerializeField]
    protected StaminaIconDict staminaIcons = new StaminaIconDict();
    public StaminaIconDict StaminaIcons { get { return staminaIcons; } }

	[HideInInspector]
    [SerializeField]
    protected CurrencyIconDict currencyIcons = new CurrencyIconDict();
    public CurrencyIconDict CurrencyIcons { get { return currencyIcons; } }


	[HideInInspector]
    [SerializeField]
    protected GradeIconDict gradeIcons = new GradeIconDict();
    public GradeIconDict GradeIcons { get { return gradeIcons; } }

    /// <summary>
    /// Every static getter below reads `instance`, so they depend on this registration having run.
    /// </summary>
    protected void Awake()
    {
        EstablishTwitchySingleton(this);
    }

    /// <summary>
    /// A plain indexer lookup with no fallback; the key must have been filled in the inspector
    /// data.
    /// </summary>
    public static Sprite GetEditablePartTypesSprite(EditablePartTypeEnum type)
	{
        return instance.editablePartTypesSprites[type];
	}

    public static Sprite GetStaminaIcon(StaminaType type)
    {
        return instance.staminaIcons[type];
    }

    public static Sprite GetCurrencyIcon(StoreDataManager.Currency currency)
    {
        return instance.currencyIcons[currency];
    }
    public static Sprite GetGradeIcon(GradeStar grade)
    {
        return instance.gradeIcons[grade];
    }

	#region Image set
    /// <summary>
    /// The sprite arrives through the callback. The Image may have been destroyed by then, hence
    /// the null check. Unlike the icon helpers below, this one uses the sprite passed to the
    /// callback directly.
    /// </summary>
    public static void SetImageSprite(string imgId, Image image, bool autoEnable)
    {
        ResourcesManager.GetSprite(imgId, (sp)=>
		                     {
            if (image != null)
            {
                image.sprite = sp;
                if (autoEnable) image.enabled = true;
            }
		                     }
		);
    }

	/// <summary>
	/// Builds a language-specific id of the form imgId + "_" + the localized IMAGE_KEY value. If no
	/// sprite exists for it, SetIcon falls back to imgId + "_0". On success the sprite is fetched
	/// again by id through the synchronous GetIcon overload.
	/// </summary>
	public static void SetLocalizedIcon(string imgId, Image iconImage, bool autoEnable = true)
	{
		string localizedId = imgId + "_" + TwitchyDynamicLocalizer.Get("IMAGE_KEY");
		ResourcesManager.GetIcon(localizedId, (sp) => {
			if(sp == null)
			{
				SetIcon(imgId + "_0", iconImage, autoEnable);
			}
			else
			{
				iconImage.sprite = ResourcesManager.GetIcon(localizedId);
				if(autoEnable) iconImage.enabled = true;
			}
		});
	}

    public static void SetIcon(string imgId, Image iconImage, bool autoEnable = true) 
	{
		// The callback's sprite argument is ignored. The sprite is re-read by id once the
		// asynchronous fetch has finished.
		ResourcesManager.GetIcon(imgId, (System.Action<Sprite>) ((Sprite success) => {

            if (iconImage != null)
			{
                iconImage.sprite = ResourcesManager.GetIcon(imgId);
                if (autoEnable) iconImage.enabled = true;
			}
		}));
    }

	public static void SetPartIcon(string imgId, Image iconImage, PartsType pType, bool autoEnable = true) 
	{
		// Loads the whole icon group for this part type first, then looks the sprite up by imgId.
		// The success flag is not checked.
		ResourcesManager.LoadPartsIcon(pType, (System.Action<bool>) ((bool success) => {
			if (iconImage != null) 
				{
				iconImage.sprite = ResourcesManager.GetIcon(imgId);
				if(autoEnable) iconImage.enabled = true;
				}
		}));
	}

	public static void SetMaterialIcon(string imgId, Image iconImage, bool autoEnable = true) 
	{
		ResourcesManager.LoadMaterialIcon((System.Action<bool>) ((bool success) => {
			if (iconImage != null) 
			{
				iconImage.sprite = ResourcesManager.GetIcon(imgId);
				if(autoEnable) iconImage.enabled = true;
			}
		}));
	}

	public static void SetDrawTicketIcon(string imgId, Image iconImage, bool autoEnable = true) 
	{
		ResourcesManager.LoadDrawTicketIcon((System.Action<bool>) ((bool success) => {
			if (iconImage != null) 
			{
				iconImage.sprite = ResourcesManager.GetIcon(imgId);
				if(autoEnable) iconImage.enabled = true;
			}
		}));
	}

	public static void SetAvatarIcon(string imgId, Image iconImage, bool autoEnable = true)
    {
        ResourcesManager.LoadAvatarIcon((System.Action<bool>)((bool success) => {
            if (iconImage != null)
            {
                iconImage.sprite = ResourcesManager.GetIcon(imgId);
                if (autoEnable) iconImage.enabled = true;
            }
        }));
    }

    /// <summary>
    /// Icons must be loaded before the popup is built because each cell reads its icon
    /// synchronously. startCallback runs only after that load completes.
    /// </summary>
    public static void ShowGotMaterialPopup(Dictionary<string, int> _data, System.Action startCallback = null, System.Action endCallback = null)
	{
		ResourcesManager.LoadMaterialIcon((System.Action<bool>)((bool success) =>
		{
			if (startCallback != null)
			{
				startCallback();
			}

			var inst = new Dictionary<string, object>()
			{
				{"TYPE", "Items"},
				{"MSG", TwitchyDynamicLocalizer.Get("PARTS_DECOMPOSE_RESULT_MSG")}
			};

			// Snapshots the keys into a list so each cell index maps to one material id in a fixed
			// order.
			List<string> kayList = new List<string>(_data.Keys);
			var Popup = (ItemListPopup)PopupController.AddPopup(inst, PopupController.PopupActionEnum.Queue);
			Popup.SetItems(kayList.Count, (int idx , PartItemCell item)=> 
			{
				item.Type = PartItemCell.ItemType.mat;
				string materialId = kayList[idx];
				int num = _data[materialId];

				// A material with a count of zero makes the cell filler return false; the other
				// cells get a grade star, an icon and a count.
				if(num == 0) return false;

				var matData = GameDataManager.PartsDataManager.GetMaterialData(materialId);
				// The "grade" value from the material data is converted to int and cast to
				// GradeStar to pick the rank sprite.
				int grade = System.Convert.ToInt32(matData["grade"]);
				item.rank = GetGradeIcon((GradeStar)grade );
				item.icon =  ResourcesManager.GetIcon( materialId );
				item.Text = num.ToString();
				
				return true;
			});

			// The icons are unloaded only after the leave animation, since the visible cells still
			// show them. endCallback runs after the unload.
			Popup.OnLeaveAnimComplete += () =>
			{
				ResourcesManager.UnloadMaterialIcon();
				if (endCallback != null)
				{
					endCallback();
				}
			};
		}));
	}
	#endregion         
}
