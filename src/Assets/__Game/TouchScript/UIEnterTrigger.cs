/*
 * Shows the content object while another 2D collider overlaps this object's trigger and hides it
 * when one leaves, logging each callback.
 */
using UnityEngine;

public class UIEnterTrigger : MonoBehaviour
{
	[SerializeField]
	protected RectTransform cacheTransform;
	[SerializeField]
	private BoxCollider2D collider;
	[SerializeField]
	protected GameObject content;

	public virtual RectTransform rectTransform
	{
		get
		{
			if (cacheTransform == null)
			{
				cacheTransform = transform as RectTransform;
			}
			return cacheTransform;
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		Debug.Log(name + " OnTriggerEnter2D " + other.name);
		content.SetActive(true);
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		Debug.Log(name + " OnTriggerExit2D " + other.name);
		content.SetActive(false);
	}

	private void OnTriggerStay2D(Collider2D other)
	{
		Debug.Log(name + " OnTriggerStay2D " + other.name);
		// Stay re-activates content every physics step, restoring it if another collider's exit
		// hid it while this one still overlaps.
		content.SetActive(true);
	}
}
