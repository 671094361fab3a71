/*
 * Picks a sprite for the Image on this object by reading the localized value of its key as an
 * integer index. Start applies it once; if the language-change flag is set, the same lookup
 * repeats whenever the localization change event fires while enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using System;
using Twitchy.Localization;

[RequireComponent(typeof(Image))]
public class UIImageLocalizer : MonoBehaviour
{
	[SerializeField]
	string key = "IMAGE_KEY";
	[SerializeField]
	bool handelLanguageChange = false;
	[SerializeField]
	Sprite[] sprites;

	private Image targetImg;
	[SerializeField]
	private bool setNativeSize;

	public Image TargetImage{
		get{
			if(targetImg == null){
				targetImg = this.GetComponent<Image>();
			}
			return targetImg;
		}
	}

	void Start ()
	{
		// The localized string must parse as an integer, for example "2" selects the third sprite;
		// an index at or past the array length falls back to the first sprite.
		int idx = Convert.ToInt32(TwitchyDynamicLocalizer.Get(key));
		if (idx >= sprites.Length)
		{
			idx = 0;
		}
		TargetImage.sprite = sprites[idx];
		if (setNativeSize)
		{
			TargetImage.SetNativeSize();
		}
	}

	void OnEnable()
	{
		if(handelLanguageChange){
			TwitchyLocalizeBase.onLocalize += HandleLanguageChange;
		}
	}
	void OnDisable()
	{
		if (handelLanguageChange)
		{
			TwitchyLocalizeBase.onLocalize -= HandleLanguageChange;
		}
	}

	void HandleLanguageChange ()
	{
		int idx = Convert.ToInt32(TwitchyDynamicLocalizer.Get(key));
		if (idx >= sprites.Length)
		{
			idx = 0;
		}
		TargetImage.sprite = sprites[idx];
		if (setNativeSize)
		{
			TargetImage.SetNativeSize();
		}
	}
}
