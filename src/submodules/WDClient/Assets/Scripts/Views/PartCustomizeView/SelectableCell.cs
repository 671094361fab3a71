/*
 * Base for list cells. It holds serialized groups of images, texts, buttons, changers, animations
 * and interfaces, and exposes each array through a get-only property. Setting CurrentState shows
 * every highlight object for Highlight and hides them all for any other state. Subclasses such as
 * PartSelectableCell address these arrays by fixed slot positions.
 */
using UnityEngine;
using TwitchyConst;

public class SelectableCell : MonoBehaviour
{
    /// <summary>
    /// Only the CurrentState setter refreshes the highlight objects; writing this field directly
    /// leaves them unchanged.
    /// </summary>
    protected State currentState;

    [SerializeField]
    protected UnityEngine.UI.Image[] thumbnailImgs;

    [SerializeField]
    protected GameObject[] highlighUIGOs;

    [SerializeField]
    protected UnityEngine.UI.Text[] txts;

    [SerializeField]
    protected WDButton[] wdBtns;

    [SerializeField]
    protected Twitchy.TwitchyChanger[] changers;

    [SerializeField]
    protected Twitchy.TwitchyAnimation[] anims;

    [SerializeField]
    protected Twitchy.TwitchyGeneralInterface[] interfaces;

    public State CurrentState
    {
        get
        {
            return currentState;
        }

        set
        {
            // There is no equality check, so assigning the same state applies the highlight
            // visibility again.
            currentState = value;
            ReportState();
        }
    }

    public UnityEngine.UI.Image[] ThumbnailImgs
    {
        get
        {
            return thumbnailImgs;
        }
    }

    public UnityEngine.UI.Text[] Txts
    {
        get
        {
            return txts;
        }
    }

    public WDButton[] WdBtns
    {
        get
        {
            return wdBtns;
        }
    }

    public Twitchy.TwitchyChanger[] Changers
    {
        get
        {
            return changers;
        }
    }

    public Twitchy.TwitchyAnimation[] Anims
    {
        get
        {
            return anims;
        }
    }

    public Twitchy.TwitchyGeneralInterface[] Interfaces
    {
        get
        {
            return interfaces;
        }
    }

    protected void ReportState()
    {
        if (currentState == State.Highlight)
        {
            foreach (GameObject i in highlighUIGOs)
            {
                i.SetActive(true);
            }
        }
        else
        {
            foreach (GameObject i in highlighUIGOs)
            {
                i.SetActive(false);
            }
        }
    }

    public enum State
    {
        Default = 0,
        Highlight,
    }
}
