/*
 * Sets the target RectTransform's height from the screen's height-to-width ratio compared with the
 * MinSceneHeight/FixedWidth ratio.
 */
using UnityEngine;

public class AutoAdjustHeight : MonoBehaviour {

	public RectTransform refRectTransform;
	public RectTransform targetRectTransform;

	public float MinHeight = 100;
	public float MaxHeight = 200;

	public float MinSceneHeight = 1080;
	public float MaxSceneHeight = 1280;

	public float FixedWidth = 720;
	float maxRatioDiff = 0.1f;
	float targetRatioDiff = 0.1f;

	public void UpdateHeight(){
		

		maxRatioDiff = MaxSceneHeight / FixedWidth - MinSceneHeight / FixedWidth;

		targetRatioDiff = (float)Screen.height / Screen.width - MinSceneHeight / FixedWidth;




		if (targetRatioDiff < -0.01) {
			targetRectTransform.localScale = Vector3.one * 0.8f;
			targetRectTransform.sizeDelta = new Vector2 (FixedWidth, MinHeight);
		} else {
			targetRectTransform.localScale = Vector3.one;
			// With defaults maxRatioDiff is 1280/720 - 1080/720 ≈ 0.278, so a 1080x1920 portrait
			// screen gives 0.278/0.278 = 1 and a height of 200.
			targetRectTransform.sizeDelta = new Vector2 (FixedWidth, Mathf.Lerp (MinHeight, MaxHeight, targetRatioDiff / maxRatioDiff));
		}
	}

}
