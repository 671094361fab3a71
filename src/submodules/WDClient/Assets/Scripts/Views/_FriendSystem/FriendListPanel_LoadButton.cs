/*
 * Exposes the serialized Button through a read-only property so other code can attach click
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendListPanel_LoadButton : MonoBehaviour
{
    [SerializeField]
    protected Button btn;

    public Button Btn
    {
        get
        {
            return btn;
        }
    }

}
