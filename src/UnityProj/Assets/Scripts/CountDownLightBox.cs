/*
 * Drives a four-lamp countdown display by swapping sprites on four images according to a step
 * number. Each step picks a fixed pattern from the first three sprites, so the serialized arrays
 * need at least four images and three sprites.
 */
using UnityEngine;
using UnityEngine.UI;
public class CountDownLightBox : MonoBehaviour
{
    [SerializeField]
    private Image[] lightImages;
    [SerializeField]
    private Sprite[] lightSprites;

    /// <summary>
    /// Step 3 gives sprite 1 to the first image only, step 2 to the first two and step 1 to the
    /// first three, with the rest on sprite 0. Step 0 gives all four sprite 2, and any other value,
    /// such as 4 or -1, gives all four sprite 0.
    /// </summary>
    public void SetLightStep(int step)
    {
        switch (step)
        {
            case 0:
                lightImages[0].sprite = lightSprites[2];
                lightImages[1].sprite = lightSprites[2];
                lightImages[2].sprite = lightSprites[2];
                lightImages[3].sprite = lightSprites[2];
                break;
            case 1:
                lightImages[0].sprite = lightSprites[1];
                lightImages[1].sprite = lightSprites[1];
                lightImages[2].sprite = lightSprites[1];
                lightImages[3].sprite = lightSprites[0];
                break;
            case 2:
                lightImages[0].sprite = lightSprites[1];
                lightImages[1].sprite = lightSprites[1];
                lightImages[2].sprite = lightSprites[0];
                lightImages[3].sprite = lightSprites[0];
                break;
            case 3:
                lightImages[0].sprite = lightSprites[1];
                lightImages[1].sprite = lightSprites[0];
                lightImages[2].sprite = lightSprites[0];
                lightImages[3].sprite = lightSprites[0];
                break;
            default:
                lightImages[0].sprite = lightSprites[0];
                lightImages[1].sprite = lightSprites[0];
                lightImages[2].sprite = lightSprites[0];
                lightImages[3].sprite = lightSprites[0];
                break;
        }
    }

}
