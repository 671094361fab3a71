using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main asset of an icon bundle: its sprites by name.
/// </summary>
public class SpriteDataList : ScriptableObject
{
	[SerializeField]
	private List<string> keys = new List<string>();

	[SerializeField]
	private List<Sprite> sprites = new List<Sprite>();

	public List<string> Keys
	{
		get { return keys; }
	}

	public Sprite Get(string key)
	{
		int idx = keys.IndexOf(key);
		return idx >= 0 && idx < sprites.Count ? sprites[idx] : null;
	}
}
