/*
 * Copies a color, replacing each channel except those passed as -1, which keep their original
 * value.
 */
using UnityEngine;

public class TwitchyArtist : MonoBehaviour {

    public static Color ChangeColor(Color originalColor, float r, float g, float b, float a) {
        return new Color((r ==-1) ? originalColor[0] : r, (g == -1) ? originalColor[1] : g, (b == -1) ? originalColor[2] : b, (a == -1) ? originalColor[3] : a);
    }
}
