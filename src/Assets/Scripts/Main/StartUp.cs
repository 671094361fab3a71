using UnityEngine;
public class StartUp : MonoBehaviour {
    void Start () {
        // The first scene's services: the Aether SDK and the ads it mediates.
        new GameObject("AetherSDKIntegration").AddComponent<AetherSDKIntegration>();
        new GameObject("AdManager").AddComponent<AdManager>();
    }
    private void Update()
    {
       
    }
}
