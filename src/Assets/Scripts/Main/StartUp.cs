using UnityEngine;
public class StartUp : MonoBehaviour {
    void Start () {
        // The first scene's services: the Aether SDK and the ads it mediates, analytics, notifications, Facebook, billing (Unity IAP), the tutorial, the debug console.
        new GameObject("AetherSDKIntegration").AddComponent<AetherSDKIntegration>();
        new GameObject("AdManager").AddComponent<AdManager>();
        new GameObject("FlurryTopManager").AddComponent<FlurryTopManager>();
        new GameObject("NotificationManager").AddComponent<NotificationManager>();
        new GameObject("FacebookManager").AddComponent<FacebookManager>();
        new GameObject("VirtualStoreManager").AddComponent<VirtualStoreManager>();
        Instantiate(Resources.Load<GameObject>("Prefabs/TutorialController"));
        Instantiate(Resources.Load<GameObject>("Prefabs/TwitchyDebug"));
        GameManager.InstantiateGameManager();
        Instantiate(Resources.Load<GameObject>("GameDataManager"));
        Instantiate(Resources.Load<GameObject>("Prefabs/UI/MainUI"));
        DLCManager.AddErrorCallback((task, error) => Debug.Log("DLC failed: " + error));
        // Game data loads only after the DLC step completes. Resources, emblems, the car room and
        // the race load only if it succeeds.
        DLCManager.AddCompleteCallback(() => GameDataManager.Initialize(
            (success, error) => {
                Debug.Log(success ? "Game data loaded" : "Game data failed: " + error);
                if (success) {
                    ResourcesManager.Initialize(ready => Debug.Log(ready ? "Resources loaded" : "Resources failed"));
                    EmblemManager.Initialize(ready => Debug.Log(ready ? "Emblems loaded" : "Emblems failed"));
                    Instantiate(Resources.Load<GameObject>("Prefabs/CarRoom"));
                    // the sound at the volumes the option page saved
                    var options = GameLocalSaveManager.GetOptionData();
                    // Convert.ToSingle accepts whichever numeric type or numeric string the saved
                    // options hold.
                    AudioManager.SetBGMVolume(System.Convert.ToSingle(options["BGMVolume"]));
                    AudioManager.SetSFXVolume(System.Convert.ToSingle(options["SFXVolume"]));
                    // The race's world: RaceManager with its track builder, cameras and environment holder.
                    Instantiate(Resources.Load<GameObject>("Prefabs/Race/Race"));
                } else {
                    // the error's message (altered or missing data), and the game goes no further
                    PopupController.AddErrorPopup(new System.Collections.Generic.Dictionary<string, object> { { "error", error } }).onResponded += response => Application.Quit();
                }
            },
            step => Debug.Log("Loading " + step)));
        // The download starts only after both callbacks are added. Everything after the first
        // prefabs hangs off the complete callback.
        DLCManager.CheckAndDownloadAsset();
    }
    private void Update()
    {
       
    }
}
