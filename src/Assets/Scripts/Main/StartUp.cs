using UnityEngine;
public class StartUp : MonoBehaviour {
    void Start () {
        // The first scene's services: the Aether SDK and the ads it mediates.
        new GameObject("AetherSDKIntegration").AddComponent<AetherSDKIntegration>();
        new GameObject("AdManager").AddComponent<AdManager>();
        GameManager.InstantiateGameManager();
        Instantiate(Resources.Load<GameObject>("GameDataManager"));
        DLCManager.AddErrorCallback((task, error) => Debug.Log("DLC failed: " + error));
        DLCManager.AddCompleteCallback(() => GameDataManager.Initialize(
            (success, error) => {
                Debug.Log(success ? "Game data loaded" : "Game data failed: " + error);
                if (success) {
                    Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainUI"));
                    // The race's world: RaceManager with its track builder, cameras and environment holder.
                    Instantiate(Resources.Load<GameObject>("Prefabs/Race/Race"));
                }
            },
            step => Debug.Log("Loading " + step)));
        DLCManager.CheckAndDownloadAsset();
    }
    private void Update()
    {
       
    }
}
