/*
 * Button that plays the first entry of sfxEnums as its click sound; an empty array plays nothing.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Twitchy;
using Twitchy.UI;

public class WDButton : TwitchyButton
{
	
	[SerializeField]
	protected AudioManager.SFXEnum[] sfxEnums;

	protected override void PlaySFX() {
		if (sfxEnums.Length > 0)
		{
			AudioManager.PlaySFX(sfxEnums[0]);
		}
	}
}
