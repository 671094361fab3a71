/*
 * Once at Start, sets this RectTransform's margins with two arguments at 20% of screen width,
 * truncated to int: a 1080-pixel-wide screen gives 216.
 */
using UnityEngine;

public class UIImageScaler : MonoBehaviour {
	private RectTransform targetRectTrans;
	public RectTransform TargetRectTrans{
		get{
			if(targetRectTrans == null){
				targetRectTrans = this.gameObject.GetComponent<RectTransform>();
			}
			return targetRectTrans;
		}
	}
	void Start () {
		TargetRectTrans.SetMargins(0,(int)(Screen.width*0.2f),0,(int)(Screen.width*0.2f));
	}
}
