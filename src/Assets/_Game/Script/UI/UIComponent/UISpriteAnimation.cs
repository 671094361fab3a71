/*
 * Steps an Image through a sprite array, advancing one frame every frameSeconds from a coroutine
 * started in Start. With loop set, the index wraps to 0; otherwise it holds on the last sprite, so
 * three sprites starting at frame 0 show frames 1, 2, 2, 2 and so on.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy;
using System.Collections;
using System.Collections.Generic;
using Twitchy.Localization;

[RequireComponent(typeof(Image))]
public class UISpriteAnimation : MonoBehaviour
{
	
	[SerializeField]
	float frameSeconds = 1f;
	[SerializeField]
	bool loop;

	[SerializeField]
	Sprite[] sprites;
	[SerializeField]
	int frame;

	float deltaTime;
	private Image targetImg;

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
		StartCoroutine(UpdateFrame());
	}

	IEnumerator UpdateFrame ()
	{
		deltaTime += Time.deltaTime;

		while(true){
			yield return new WaitForSeconds(frameSeconds);
			frame++;
			if (loop ) {
				frame %= sprites.Length;
			} else if( frame>= sprites.Length){
				frame = sprites.Length-1;
			}
			TargetImage.sprite = sprites [frame];
		}
	}
}
