/*
 * Fills the Text on this object with the localized string for its key at Start. If the
 * language-change flag is set, it subscribes to the localization change event while enabled and
 * refreshes the text each time the event fires.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using Twitchy.Localization;

[AddComponentMenu("UI/Text Localizer", 103)]
[RequireComponent (typeof(Text))]
public class UITextLocalizer : MonoBehaviour {
	[SerializeField]
	string key;
	[SerializeField]
	bool handelLanguageChange = false;

	private Text targetText;
	public Text TargetText{
		get{
			if(targetText == null){
				targetText = this.GetComponent<Text>();
			}
			return targetText;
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
		TargetText.text = TwitchyDynamicLocalizer.Get(key);
	}
	void Start ()
	{
		TargetText.text = TwitchyDynamicLocalizer.Get(key);
	}
}
