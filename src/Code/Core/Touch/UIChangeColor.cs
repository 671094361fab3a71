/*
 * Recolours the object's Renderer material, or else its Light, one channel at a time from float
 * inputs, or randomly on pointer click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIChangeColor : MonoBehaviour, IPointerClickHandler
{
	void OnEnable()
	{
	}

	public void SetRed(float value)
	{
		OnValueChanged(value,0);
	}

	public void SetGreen(float value)
	{
		OnValueChanged(value,1);
	}

	public void SetBlue(float value)
	{
		OnValueChanged(value,2);
	}

	/// <summary>
	/// Reads the current colour, overwrites channel 0 red, 1 green or 2 blue through the Color
	/// indexer, and writes it back to the same component; with neither component present the white
	/// default is discarded.
	/// </summary>
	public void OnValueChanged(float value, int channel)
	{
		Color c = Color.white;
		if(this.GetComponent<Renderer>() != null)
		{
			c = this.GetComponent<Renderer>().material.color;
		}else if(this.GetComponent<Light>() != null)
		{
			c = this.GetComponent<Light>().color;
		}

		c[channel] = value;

		if(this.GetComponent<Renderer>() != null)
		{
			this.GetComponent<Renderer>().material.color = c;
		}else if(this.GetComponent<Light>() != null)
		{
			this.GetComponent<Light>().color = c;
		}
	}

	public void OnPointerClick(PointerEventData data)
	{
		if(this.GetComponent<Renderer>() != null)
		{
			this.GetComponent<Renderer>().material.color = new Color(Random.value,Random.value,Random.value,1);
		}else if(this.GetComponent<Light>() != null)
		{
			this.GetComponent<Light>().color = new Color(Random.value,Random.value,Random.value,1);
		}
	}
}
