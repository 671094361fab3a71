using UnityEngine;

/// <summary>
/// A two-colour gradient across the Graphic on this object, from color1 (left) to color2 (right).
/// </summary>
public class UIGradient : MonoBehaviour
{
	[SerializeField]
	private Color color1 = Color.white;

	[SerializeField]
	private Color color2 = Color.white;

	public Color Color1
	{
		get
		{
			return color1;
		}
	}

	public Color Color2
	{
		get
		{
			return color2;
		}
	}

	public void SetColors(Color _color1, Color _color2)
	{
		color1 = _color1;
		color2 = _color2;
	}
}
