using UnityEngine;

/// <summary>
/// A car the new player can choose from; the group destroys them (with their shadows) when it leaves.
/// </summary>
public class NewPlayerAction_SelectableCar : MonoBehaviour {
}
