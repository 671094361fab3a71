/*
 * Team creation form that forwards its button clicks to callbacks. Create passes the title text,
 * the description text and the public toggle value to createCallback, and Edit calls editCallback.
 * Listeners exist only between OnEnable and OnDisable, and the emblem and level images are set
 * from outside.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CreateTeamPanel : MonoBehaviour
{
    public Action editCallback = null;
    public Action<string, string, bool> createCallback = null;

    [SerializeField]
    private Image teamEmblemImg = null;
    [SerializeField]
    private Image teamLevelImg = null;

    [SerializeField]
    private Button cteateBtn = null;
    [SerializeField]
    private Button editBtn = null;

    [SerializeField]
    private InputField titleField = null;
    [SerializeField]
    private InputField descField = null;
    [SerializeField]
    private Toggle publicToggle = null;

    void OnEnable()
    {
        cteateBtn.onClick.AddListener(HandleCreateButtonEvent);
        editBtn.onClick.AddListener(HandleEditButtonEvent);
    }

    void OnDisable()
    {
        cteateBtn.onClick.RemoveListener(HandleCreateButtonEvent);
        editBtn.onClick.RemoveListener(HandleEditButtonEvent);
    }

    public void SetTeamEmblem(Sprite sp)
    {
        teamEmblemImg.sprite = sp;
    }

    public void SetTeamLevel(Sprite sp)
    {
        teamLevelImg.sprite = sp;
    }

    private void HandleCreateButtonEvent()
    {
        // A null callback is skipped. The texts are passed as typed and may be empty.
        if (createCallback != null)
        {
            createCallback(titleField.text, descField.text, publicToggle.isOn);
        }
    }

    private void HandleEditButtonEvent()
    {
        if (editCallback != null)
        {
            editCallback();
        }
    }
}
