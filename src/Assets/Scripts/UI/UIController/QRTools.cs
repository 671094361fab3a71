using System.Collections;
using System.Collections.Generic;
using QRCoder;
using UnityEngine;

/// <summary>
/// Makes a QR code texture of a text: black modules on white, with its quiet zone, scaled to fill the size.
/// </summary>
public static class QRTools
{
	public const int DefaultSize = 256;

	public static Texture2D CreateQRCode(string _text)
	{
		return CreateQRCode(_text, DefaultSize);
	}

	public static Texture2D CreateQRCode(string _text, int _size)
	{
		List<BitArray> modules;
		using (QRCodeGenerator generator = new QRCodeGenerator())
		using (QRCodeData data = generator.CreateQrCode(_text, QRCodeGenerator.ECCLevel.M))
		{
			modules = data.ModuleMatrix;
		}

		int count = modules.Count;
		Color[] pixels = new Color[_size * _size];
		for (int y = 0; y < _size; y++)
		{
			// texture rows go bottom up, the module rows top down
			int row = (_size - 1 - y) * count / _size;
			for (int x = 0; x < _size; x++)
			{
				int column = x * count / _size;
				pixels[y * _size + x] = modules[row][column] ? Color.black : Color.white;
			}
		}

		Texture2D texture = new Texture2D(_size, _size);
		texture.SetPixels(pixels);
		texture.Apply();
		return texture;
	}
}
