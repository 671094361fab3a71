/*
 * Shows a team emblem built from three layered images (frame, pattern and core) plus up to three
 * character images, and exposes the chosen sprites by name along with their colours. SetChars
 * picks the character sprites from EmblemManager, and GetCharsPos reports where the visible
 * characters sit so that their layout can be saved as text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamEmblemSetupPanel : MonoBehaviour
{
    [SerializeField] private Image frame;
    [SerializeField] private Image pattern;
    [SerializeField] private Image core;

    [SerializeField] private RectTransform charHolder;
    [SerializeField] private Image[] charImgs;

    /// <summary>
    /// Reads the sprite's asset name, so these getters throw if no sprite is assigned.
    /// </summary>
    public string Frame
    {
        get { return frame.sprite.name; }
    }
    public string Pattern
    {
        get { return pattern.sprite.name; }
    }
    public string Core
    {
        get { return core.sprite.name; }
    }


    public Color FrameColor
    {
        get { return frame.color; }
        set { frame.color = value; }
    }

    public Color PatternColor
    {
        // The pattern colour lives in the material's "_Color" property rather than in the Image's
        // own color, unlike FrameColor and CoreColor.
        get { return pattern.material.GetColor("_Color"); }
        set { pattern.material.SetColor("_Color", value); }
    }

    public Color CoreColor
    {
        get { return core.color; }
        set { core.color = value; }
    }

    public void Init()
    {

    }

    public List<object> GetCharsPos()
    {
        List<object> chars = new List<object>();

        for (int i = 0; i < charImgs.Length; i++)
        {
            if(charImgs[i].enabled)
            {
                // X adds the character's offset to the holder's position, while Y uses the
                // holder's alone, so all characters share one row. Both are rounded to whole
                // units: for example, holder (10.4, -20.6) and a character x of 35 give (45, -21).
                Vector2 point = new Vector2(Mathf.RoundToInt(charHolder.anchoredPosition.x + charImgs[i].rectTransform.anchoredPosition.x), Mathf.RoundToInt(charHolder.anchoredPosition.y));
                chars.Add(Util.Vector2ToString(point, ','));
            }
        }

        return chars;
    }

    /// <summary>
    /// Fills exactly three slots, so charImgs needs at least three entries. Characters past the
    /// third are ignored, and a slot with no character is hidden.
    /// </summary>
    public void SetChars(string chars)
    {
        for (int i = 0; i < 3; i++)
        {
            if(i < chars.Length)
            {
                int c = chars[i];
                string carStr = chars[i].ToString();

                // Codes 48–57, 65–90 and 97–122 are the ASCII digits, capitals and small letters.
                // Small letters are upper-cased so both cases look up the same sprite name, and
                // any other character hides its slot.
                if(c > 47 && c < 58)
                {
                }
                else if (c > 64 && c < 91)
                {
                }
                else if (c > 96 && c < 123)
                {
                    carStr = carStr.ToUpper();
                }
                else
                {
                    charImgs[i].enabled = false;
                    continue;
                }

                charImgs[i].enabled = true;
                charImgs[i].sprite = EmblemManager.GetSprite(carStr);
            }
            else
            {
                charImgs[i].enabled = false;
            }
        }
    }

    public void SetFrame(Sprite sp)
    {
        frame.sprite = sp;
    }

    public void SetPattern(Sprite sp)
    {
        pattern.sprite = sp;
    }

    public void SetCore(Sprite sp)
    {
        core.sprite = sp;
    }
}
