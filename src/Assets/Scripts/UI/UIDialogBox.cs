/*
 * Slides a dialog panel sideways between a hidden and a shown x position, showing a message with
 * or without an input field and running a callback when OK is pressed. ShowMsg and ShowInputMsg
 * snap the panel to the hidden x at the given y, clear mShown, set the text and callback, then
 * call ShowDialog to tween it to the shown x. HideDialog hands the tween back to the hidden x to
 * TwitchyFrameHelper.AcceptRun and clears mShown when it finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using Twitchy.Utility;

public class UIDialogBox : MonoBehaviour
{
    [SerializeField]
    private int hidePosX;

    [SerializeField]
    private int showPosX;
    
    [SerializeField]
    private Text txt_msg;

    [SerializeField]
    private Text lock_input;

    [SerializeField]
    private InputField inf_input;

    [SerializeField]
    private Button btn_ok;

    [SerializeField]
    private Text txt_btn;

    [SerializeField]
    private RectTransform cacheTransform;

    private System.Action dialogCallback;

    /// <summary>
    /// Gates OnClickOK; set true only when the show tween completes, so clicks during the slide-in
    /// are ignored.
    /// </summary>
    private bool mShown = false;

    /// <summary>
    /// Locks the input.
    /// </summary>
    public void LockInput()
    {
        // Swaps the editable field for read-only text, which shows the value ShowInputMsg last
        // copied into lock_input.
        lock_input.gameObject.SetActive(true);
        inf_input.gameObject.SetActive(false);
        inf_input.interactable = false;
    }

    public string InputText
    {
        get { return inf_input.text; }
        set
        {
            inf_input.text = value;
        }

    }

    void OnEnable()
    {
        // Pairing AddListener here with RemoveListener in OnDisable keeps repeated enable cycles
        // from registering OnClickOK twice.
        btn_ok.onClick.AddListener(OnClickOK);
    }

    void OnDisable()
    {
        btn_ok.onClick.RemoveListener(OnClickOK);
    }

    private void OnClickOK()
    {
        // Pressing OK does not hide the dialog; the callback must call HideDialog if it should
        // close.
        if (mShown && dialogCallback != null)
        {
            dialogCallback();
        }
    }

    /// <summary>
    /// Shows the message.
    /// </summary>
    /// <param name="msg">Message.</param>
    /// <param name="yPos">Y position.</param>
    /// <param name="callback">Callback.</param>
    public void ShowMsg(string msg, int yPos, System.Action callback)
    {
        Vector3 pos = cacheTransform.localPosition;
        // Starting from hidePosX makes every show slide in from the same side, even if the panel
        // was already visible.
        pos.x = hidePosX;
        pos.y = yPos;
        cacheTransform.localPosition = pos;
        mShown = false;
        this.inf_input.gameObject.SetActive(false);

        if (txt_msg != null)
        {
            // The message sits at y -5 here but at y 54 in ShowInputMsg, where the input field is
            // active.
            this.txt_msg.rectTransform.localPosition = new Vector3(29, -5);
            this.txt_msg.text = msg;
        }
        this.dialogCallback = callback;
        this.ShowDialog();
    }

    /// <summary>
    /// Shows the message.
    /// </summary>
    /// <param name="msg">Message.</param>
    /// <param name="yPos">Y position.</param>
    /// <param name="callback">Callback.</param>
    public void ShowInputMsg(string msg, string input, int yPos, System.Action callback)
    {
        Vector3 pos = cacheTransform.localPosition;
        pos.x = hidePosX;
        pos.y = yPos;
        cacheTransform.localPosition = pos;
        mShown = false;
        this.inf_input.gameObject.SetActive(true);
        // Null or empty input leaves the field's previous text in place rather than clearing it.
        if (!string.IsNullOrEmpty(input))
        {
            inf_input.text = input;
            lock_input.text = input;
        }

        if (txt_msg != null)
        {
            txt_msg.rectTransform.localPosition = new Vector3(29, 54);
            this.txt_msg.text = msg;
        }
        this.dialogCallback = callback;
        this.ShowDialog();
    }

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    public void ShowDialog()
    {
        Vector3 newPos = cacheTransform.localPosition;
        newPos.x = showPosX;
        // Only x changes, so the panel keeps the y set by the ShowMsg or ShowInputMsg call.
        TweenBridge.move(cacheTransform, newPos, 0.2f).setOnComplete(() =>
        {
            mShown = true;
        });
    }

    /// <summary>
    /// Hides the dialog.
    /// </summary>
    public void HideDialog()
    {
        Vector3 newPos = cacheTransform.localPosition;
        // newPos is captured now, so the hide uses the y at call time, even if a show call moves
        // the panel before AcceptRun runs the tween.
        newPos.x = hidePosX;

        TwitchyFrameHelper.Instance.AcceptRun(25, 5, delegate
        {
            TweenBridge.move(cacheTransform, newPos, 0.2f).setOnComplete(() =>
            {
                mShown = false;
            });
        });
    }

    /// <summary>
    /// Hides the dialog.
    /// </summary>
    public void HideDialog(Delegate.VoidDelegate onComplete)
    {
        Vector3 newPos = cacheTransform.localPosition;
        newPos.x = hidePosX;

        TwitchyFrameHelper.Instance.AcceptRun(25, 5, delegate
        {
            TweenBridge.move(cacheTransform, newPos, 0.2f).setOnComplete(() =>
            {
                mShown = false;
                // Runs after mShown is cleared; onComplete must not be null.
                onComplete();
            });
        });
    }
}
