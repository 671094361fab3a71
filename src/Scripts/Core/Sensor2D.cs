using UnityEngine;

/// <summary>
/// Forwards 2D trigger enter and exit to OnEnter and OnExit with the other collider's GameObject.
/// Unassigned handlers are skipped.
/// </summary>
public class Sensor2D : MonoBehaviour
{
    // ----- PUBLIC METHOD AREA S -----
    // ----- PUBLIC METHOD AREA E -----
    // ----- PUBLIC ACCESSOR AREA S -----
    // ----- PUBLIC ACCESSOR AREA E -----

    // ----- PROTECTED METHOD AREA S -----
    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if(OnEnter != null)
        {
            OnEnter(collider.gameObject);
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (OnExit != null)
        {
            OnExit(collider.gameObject);
        }
    }
    // ----- PROTECTED METHOD AREA E -----
    // ----- PROTECTED FIELD AREA S -----
    // Handler
    public Delegate.GameObjectDelegate OnEnter;
    public Delegate.GameObjectDelegate OnExit;
    // ----- PROTECTED FIELD AREA E -----
}
