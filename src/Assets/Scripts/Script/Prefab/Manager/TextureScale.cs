/*
 * Reads all pixels and fills a new array by bilinear sampling, mapping the corner pixels of the
 * new grid onto the old corners. It then resizes the texture, writes the new pixels and applies
 * them.
 */
using UnityEngine;

/// <summary>
/// Resizes a texture in place.
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// each new pixel is the bilinear blend of the four old pixels around its place
    /// </summary>
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int oldWidth = tex.width;
        int oldHeight = tex.height;
        Color[] oldPixels = tex.GetPixels();
        Color[] newPixels = new Color[newWidth * newHeight];

        // Maps the last new column onto the last old one. For example, 4 old columns to 7 new
        // gives a ratio of 3/6 = 0.5, so x = 3 samples 1.5: x0 = 1, x1 = 2, tx = 0.5. A new size
        // of 1 gives ratio 0 and samples only the first column or row.
        float ratioX = newWidth > 1 ? (oldWidth - 1) / (float)(newWidth - 1) : 0f;
        float ratioY = newHeight > 1 ? (oldHeight - 1) / (float)(newHeight - 1) : 0f;

        for (int y = 0; y < newHeight; y++)
        {
            float oldY = y * ratioY;
            int y0 = Mathf.FloorToInt(oldY);
            // The clamp keeps the neighbour in range on the last row, where ty is 0.
            int y1 = Mathf.Min(y0 + 1, oldHeight - 1);
            float ty = oldY - y0;

            for (int x = 0; x < newWidth; x++)
            {
                float oldX = x * ratioX;
                int x0 = Mathf.FloorToInt(oldX);
                int x1 = Mathf.Min(x0 + 1, oldWidth - 1);
                float tx = oldX - x0;

                Color bottom = Color.Lerp(oldPixels[y0 * oldWidth + x0], oldPixels[y0 * oldWidth + x1], tx);
                Color top = Color.Lerp(oldPixels[y1 * oldWidth + x0], oldPixels[y1 * oldWidth + x1], tx);
                newPixels[y * newWidth + x] = Color.Lerp(bottom, top, ty);
            }
        }

        // The resize comes after sampling, because oldPixels was read from the texture before it
        // changed size.
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(newPixels);
        tex.Apply();
    }
}
