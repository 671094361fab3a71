/*
 * Renders the assigned camera into its target texture, crops the capture to the box of fully
 * opaque pixels and writes that crop as a PNG, also showing the capture in a UI Image. SaveMiniMap
 * stores the file name that SavePath later turns into a path, then SaveCamImage captures the
 * frame, asks FindTrimRect for the crop and writes the file.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class MiniMapToPng : MonoBehaviour
{
	public Camera targetCam;
	public Image savedImage;

	bool takeHiResShot;
	string fileName = "miniMap";


	public static string SavePath(string fileName)
	{
		// Example: SavePath("oval") gives
		// "<Application.dataPath>/GameAssetBuilder/Outputs/Android/TrackAssets/Textures/oval.png";
		// File.WriteAllBytes overwrites an existing file there.
		string format = "{0}/GameAssetBuilder/Outputs/Android/TrackAssets/Textures/{1}.png";
		return string.Format(format, Application.dataPath, fileName);
	}


	public void SaveMiniMap(string mapName)
	{
		if (takeHiResShot)
		{
			return;
		}

		fileName = mapName;
		SaveCamImage(targetCam);
	}

	private void SaveCamImage(Camera cam)
	{
		savedImage.enabled = false;
		GL.Clear(false, true, Color.clear);

		// The previously active render texture is kept and restored after both reads, because
		// ReadPixels reads from whatever RenderTexture.active is at that moment.
		RenderTexture renderTexture = RenderTexture.active;
        RenderTexture.active = cam.targetTexture;
        cam.Render();

        Texture2D view = new Texture2D(cam.pixelWidth, cam.pixelHeight, TextureFormat.ARGB32, false);
		view.ReadPixels(new Rect(0, 0, cam.pixelWidth, cam.pixelHeight), 0, 0);
		view.Apply();

		Rect viewportRect = FindTrimRect(view);

		Texture2D snap = new Texture2D((int)viewportRect.width, (int)viewportRect.height, TextureFormat.ARGB32, false);
		snap.ReadPixels(viewportRect, 0, 0);
		snap.Apply();

		RenderTexture.active = renderTexture;

		savedImage.sprite = Sprite.Create(view, new Rect(0, 0, snap.width, snap.height), Vector2.one * 0.5f, 100);
		savedImage.SetNativeSize();

		byte[] bytes = snap.EncodeToPNG();
		string filename = SavePath(fileName);
		File.WriteAllBytes(filename, bytes);
		savedImage.enabled = true;
	}



	private Rect FindTrimRect(Texture2D image)
	{
		// GetPixels returns rows from the bottom-left, so index i maps to x = i % width and y = i
		// / width; only pixels with alpha exactly 1 widen the box, so the crop shrinks only where
		// the background is not fully opaque.
		Color[] colors = image.GetPixels();
		int xMin = -1;
		int yMin = -1;
		int xMax = image.width + 1;
		int yMax = image.height + 1;
		for (int i = 0; i < colors.Length; i++)
		{
			int x = i % image.width;
			int y = i / image.width;
			if (colors[i].a == 1f)
			{
				if (xMin == -1)
				{
					xMin = x;
				}
				else if (x < xMin)
				{
					xMin = x;
				}

				if (yMin == -1)
				{
					yMin = y;
				}
				else if (y < yMin)
				{
					yMin = y;
				}

				if (xMax > image.width)
				{
					xMax = x;
				}
				else if (x > xMax)
				{
					xMax = x;
				}

				if (yMax > image.height)
				{
					yMax = y;
				}
				else if (y > yMax)
				{
					yMax = y;
				}
			}
		}
		// If no pixel is opaque the sentinels remain, giving a rect from (-1, -1) sized width + 2
		// by height + 2.
		Rect trimRect = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		return trimRect;
	}
}
