using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The box where the player confirms the car for a ranked race; the confirm button raises onConfirm.
/// </summary>
public class CarSelectBox : MonoBehaviour
{
    public event Action onConfirm;

    [SerializeField]
    private Button confirmBtn;

    void OnEnable()
    {
        confirmBtn.onClick.AddListener(HandleConfirmButtonEvent);
    }

    void OnDisable()
    {
        confirmBtn.onClick.RemoveListener(HandleConfirmButtonEvent);
    }

    private void HandleConfirmButtonEvent()
    {
        AudioManager.PlaySFX(AudioManager.SFXEnum.GeneralBtnClick);
        if (onConfirm != null)
        {
            onConfirm();
        }
    }
}
