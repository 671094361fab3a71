/*
 * Settings read by DLPContentController, which RequireComponent keeps on the same object: a
 * background sprite, a BGM choice and a RectTransform.
 */
using UnityEngine;

[RequireComponent(typeof(DLPContentController))]
public class DLPContent : MonoBehaviour
{
    [SerializeField]
    private RectTransform cacheTransform;
	public RectTransform CacheTransform
	{
		get
		{
			// Looked up once on this object when none was assigned in the inspector.
			if (cacheTransform == null)
			{
				cacheTransform = gameObject.GetComponent<RectTransform>();
			}
			return cacheTransform;
		}
	}
	[SerializeField]
	private Sprite backgroundSp;
	public Sprite BGSprite
	{
		get
		{
			return backgroundSp;
		}
	}

	[SerializeField]
	protected AudioManager.BGMEnum bgm;
	public AudioManager.BGMEnum BGM
	{
		get
		{
			return bgm;
		}
	}
}
