/*
 * Lays out a flat UI minimap from track part data, one Image per part using the sprite for its
 * type, and reports the bounds of the laid-out tiles. BuildTrack clears old tiles, creates new
 * ones through InstantiateParts and orders them by height so higher parts draw on top; FindCenter
 * then measures the result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TiledMiniMap : MonoBehaviour
{
	public TrackPartsData[] partsDataList;
	[SerializeField]
	private Sprite[] trackPartsSprites;
	public List<Image> partsList;

	public float posScale = 1;
	private float mapScale = 1;

	public bool Visible
	{
		get
		{
			return gameObject.activeSelf;
		}
		set
		{
			gameObject.SetActive(value);
		}
	}

	public float MapScale
	{
		get
		{
			return mapScale;
		}
		set
		{
			mapScale = value;
			transform.localScale = Vector3.one * mapScale;
		}
	}

	public Bounds FindCenter()
	{
		if (partsList.Count == 0)
		{
			// With no tiles the result is a zero Bounds at the origin.
			return new Bounds();
		}
		float left = float.MaxValue;
		float right = float.MinValue;
		float bottom = float.MaxValue;
		float top = float.MinValue;
		foreach (var parts in partsList)
		{
			Vector2 partsMin = (Vector2)parts.rectTransform.localPosition + parts.rectTransform.rect.min;
			Vector2 partsMax = (Vector2)parts.rectTransform.localPosition + parts.rectTransform.rect.max;
			if (left > partsMin.x)
			{
				left = partsMin.x;
			}

			if (bottom > partsMin.y)
			{
				bottom = partsMin.y;
			}

			if (right < partsMax.x)
			{
				right = partsMax.x;
			}

			if (top < partsMax.y)
			{
				top = partsMax.y;
			}
		}

		// Center is the midpoint of the tile extents, and the size vector holds half the
		// horizontal and vertical span.
		return new Bounds(new Vector3((right + left) / 2, (top + bottom) / 2, 0), new Vector3((right - left) / 2, (top - bottom) / 2, 0));
	}

	public void BuildTrack()
	{
		if (partsList != null && partsList.Count > 0)
		{
			while (partsList.Count > 0)
			{
				// DestroyImmediate removes tiles at once, so rebuilding also works in the editor
				// outside play mode.
				DestroyImmediate(partsList[0].gameObject);
				partsList.RemoveAt(0);
			}
		}

		// Without sprites the method stops after clearing, leaving no tiles.
		if (trackPartsSprites == null || trackPartsSprites.Length == 0)
		{
			return;
		}

		partsList = new List<Image>();
		foreach (var data in partsDataList)
		{
			InstantiateParts(data);
		}

		// Sorts by descending z, then assigns consecutive sibling indexes from the first tile so
		// later siblings draw on top; since z is the negated height, a part at height 2 (z -2)
		// follows a part at height 0 (z 0) and covers it.
		partsList.Sort((x, y) => -x.rectTransform.anchoredPosition3D.z.CompareTo(y.rectTransform.anchoredPosition3D.z));

		int startIdx = partsList[0].rectTransform.GetSiblingIndex();
		for (int i = 0; i < partsList.Count; i++)
		{
			partsList[i].rectTransform.SetSiblingIndex(startIdx + i);
		}
	}

	void InstantiateParts(TrackPartsData data)
	{
		GameObject obj = new GameObject(System.Enum.GetName(typeof(TrackPartsType), data.type));
		obj.transform.SetParent(transform);
		obj.transform.localScale = obj.transform.localScale * transform.lossyScale.x;
		// World x and z become the image's x and y scaled by posScale, and the height goes to z,
		// negated, which BuildTrack uses for draw order.
		obj.transform.localPosition = new Vector3(data.position.x * posScale, data.position.z * posScale, data.position.y * -1);
		obj.transform.eulerAngles = Vector3.forward * (data.eulerAngles.y * -1);
		var image = obj.AddComponent<Image>();
		// trackPartsSprites must follow the TrackPartsType order, since the enum value indexes it.
		image.sprite = trackPartsSprites[(int)data.type];
		image.SetNativeSize();
		partsList.Add(image);
	}
}
