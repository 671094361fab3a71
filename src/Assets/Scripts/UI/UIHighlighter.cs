using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that sets up a color based highlight
/// </summary>
[AddComponentMenu("UI/Highlighter", 102)]
public class UIHighlighter : MonoBehaviour
{
	/// <summary>
	/// Array of colors that this can change to be. There's a less realistic limit to amount of colors.
	/// </summary>
    [SerializeField]
    protected Sprite[] highlightSprites;

    /// <summary>
    /// Array of objects that be turned on/off to show the hightlight. Does not have a limit
    /// </summary>
    [SerializeField]
    protected GameObject[] highlightObject;

    /// <summary>
    /// Image to show the highlight. Ideal for when all highlights are in forms of images, not a system between images and games objects
    /// </summary>
    [SerializeField]
    protected Image highlightImage;

    /// <summary>
    /// Current highlight index. Set by the set setter functions
    /// </summary>
    private int highlighterLevel = 0;

    /// <summary>
    /// Get current highlighter index number
    /// </summary>
    public int HighlighterLevel { get { return highlighterLevel; } }


    /// <summary>
    /// Sets the highlight image to sprite number with the index of level
    /// Will turn off if level is less than 0
    /// Will error if level is more or equal to the highlight sprite array
    /// </summary>
    /// <param name="level">Index of highlight sprite in the array</param>
    public void SetSpriteHighlight(int level)
    {
        // Both setters write this one field, so it holds whichever level was set last.
        highlighterLevel = level;

        if (level < 0)
        {
            highlightImage.enabled = false;
        }
        else
        {
            // Levels wrap: with 3 sprites, level 4 shows sprite 1. At least one sprite is needed
            // for any level of zero or more.
            int lvl = level % highlightSprites.Length;
            // A null slot hides the image instead of showing an empty sprite.
            if (highlightSprites[lvl] != null)
            {
                highlightImage.sprite = highlightSprites[lvl];
                highlightImage.enabled = true;
            }
            else
            {
                highlightImage.enabled = false;
            }
        }
    }

    /// <summary>
    /// Sets GameObject highlight to index number with the index of level
    /// Will turn off all GameObject highlights if level is less than 0
    /// Will error if level is more or equal to the highlight GameObject array
    /// </summary>
    /// <param name="level">Index of highlight sprite in the array</param>
    public void SetGOHighlight(int level)
    {
        highlighterLevel = level;

        if (level < 0)
        {
            for (int i = 0; i < highlightObject.Length; ++i)
            {
                highlightObject[i].SetActive(false);
            }
        }
        else
        {
            // Levels wrap here too; an empty array leaves nothing to switch.
            int lvl = highlightObject.Length > 0 ? level % highlightObject.Length : 0;
            for (int i = 0; i < highlightObject.Length; ++i)
                if (highlightObject[i] != null)
                {
                    // Exactly the one object at lvl is shown; null slots are passed over.
                    highlightObject[i].SetActive(i == lvl);
                }
        }
    }
}
