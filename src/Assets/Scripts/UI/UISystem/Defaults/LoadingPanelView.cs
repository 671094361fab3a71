using Twitchy.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension of UISystem panel view type. 
/// Used as the default view type of the game's loading panel.
/// Has a varaibles meant for changing loading text, and the slider potion of the loading loading bar
/// </summary>
public class LoadingPanelView : UIPanelView
{
	/// <summary>
	/// Texts that shows the loading as string
	/// </summary>
	[SerializeField] public Text txt_loading; 	
	
	/// <summary>
	/// Slider that shows the percentage of the loading progress. 
	/// 0 will be at the left while 100 is at the right. Depends on the max value of the unity component
	/// </summary>
	[SerializeField] public Slider slr_loading;

	/// <summary>
	/// Set the loading text to the given text
	/// </summary>
	/// <param name="text"></param>
	public void SetLoadingText(string text)
	{
		txt_loading.text = text;
	}

	/// <summary>
	/// Set the percentage of the loading progress
	/// </summary>
	/// <param name="percentage">Percentage of the loading progress. 
	/// 0 will be at the left while 100 is at the right. Depends on the max value of the unity component.</param>
	public void SetLoadingPercentage(float percentage)
	{
		// Slider clamps to its own range, so 100 fills it only when maxValue is 100.
		slr_loading.value = percentage;
	}

	/// <summary>
	/// Callback for when the panel open. Starts a co routine that animates the loading text
	/// </summary>
	protected override void OnEnable()
	{
        // Each enable starts a fresh animation, and OnDisable stops it.
        base.StartCoroutine(AnimateLoadingText());

        base.OnEnable();
	}

	/// <summary>
	/// Callback for when the panel close. Stops all co routine, most likely to stop the animation 
	/// </summary>
	protected override void OnDisable()
	{
        // Stops every coroutine on this behaviour, not only the text animation.
        base.StopAllCoroutines();
        base.OnDisable();
	}

	/// <summary>
	/// Animate the loading text. Adds dots at the end in slow succession to indicate its not stuck
	/// </summary>
	/// <returns>Co routine</returns>
	System.Collections.IEnumerator AnimateLoadingText()
	{
		// The LOADING key is read once, when the coroutine starts.
		string loadingText = TwitchyDynamicLocalizer.Get("LOADING");
		int point = 0;
		
		while(true)
		{
			for (int i = 0; i < point; ++i)
			{
				loadingText += ".";
			}

			yield return new WaitForSeconds(1);

			// point cycles 0, 1, 2, 3 and back to 0, one step per second.
			point ++;
			point %= 4; 
		}
	}
}
