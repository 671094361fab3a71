/*
 * Shows exactly one of two GameObjects: setting isOn activates Object_On and deactivates
 * Object_Off, or the reverse.
 */
using UnityEngine.Events;
using UnityEngine;



public class GameObjectToggle:MonoBehaviour
{

    [SerializeField]
    private GameObject Object_On;

    [SerializeField]
    private GameObject Object_Off;


    public bool isOn {

        set
        {
            Object_On.SetActive(value);
            Object_Off.SetActive(!value);
        }
        get
        {
            // Only Object_On's own active flag is read, so Object_Off's state never affects the
            // result.
            return Object_On.activeSelf;
        }
    }

}
