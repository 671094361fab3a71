/*
 * Calls ReportSet in Awake whatever isAutoSet is; Set only defers to the base.
 */
namespace Twitchy.UI
{
	using UnityEngine;
	using UnityEngine.UI;

	public class TwitchyUIPane : TwitchyObject
	{
		[SerializeField]
		protected RectTransform rectTransform;

		protected override void Set(){
			base.Set ();
		}

		protected void Awake(){
			ReportSet ();
		}
	}
}
