/*
 * Sets the isOn state of the GameObjectToggle entries picked by array index; an index outside
 * toggleList throws IndexOutOfRangeException.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameObjectToggleGroup : MonoBehaviour
{
    [SerializeField]
    GameObjectToggle[] toggleList;

    public void TurnOnToggle(int idx)
    {
        toggleList[idx].isOn = true;
    }

    public void TurnOffToggle(int idx)
    {
        toggleList[idx].isOn = false;
    }

    public void TurnToggle(int idx,bool isOn)
    {
        toggleList[idx].isOn = isOn;
    }
}
