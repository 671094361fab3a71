/*
 * Hosts a DLPContent as a child of this panel and skips any enter animation, calling the callback
 * at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLPBaseView : UIPanelView
{
	#region serializable

	private DLPContent _content;

	#endregion

	#region public method

	/// <summary>
	/// Parents the content here with unit scale, zero position and zero margins.
	/// </summary>
	public void AddContent(DLPContent dlpContent)
	{
		_content = dlpContent;
		_content.CacheTransform.SetParent(CacheTransform);
		_content.CacheTransform.localScale = Vector3.one;
		_content.CacheTransform.localPosition = Vector3.zero;
		_content.CacheTransform.SetMargins(0, 0, 0, 0);

	}

	#endregion

	public override void PlayViewEnterAnimation(System.Action callback)
	{
		if (callback != null) callback();
	}
}
