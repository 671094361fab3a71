using UnityEngine;
public class StartUp : MonoBehaviour {
    void Start () {
    }
    private void Update()
    {
       
    }
}
