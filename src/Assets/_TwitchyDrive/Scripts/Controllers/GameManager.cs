/*
 * Gives one GameManager per game and hands out four child manager components through static
 * properties. InstantiateGameManager returns the live instance, or builds one from the Resources
 * prefab named "GameManager" and calls Init. Awake also calls Init, and the _initialized flag
 * turns the second call into a no-op. Init registers the singleton before it looks up the
 * managers.
 */
using UnityEngine;
using Twitchy;

public class GameManager : TwitchySingleton<GameManager> {
    
    private DLCManager                      _dlcManager;
    private ResourcesManager                _resourcesManager;
    private PlayerDataManager               _playerDataManager;
    private GameLocalSaveManager            _localSaveManager;
    
    /// <summary>
    /// Makes the component lookups run once, whichever of Awake or InstantiateGameManager reaches
    /// Init first.
    /// </summary>
    private bool _initialized = false;

    /// <summary>
    /// Each static accessor returns null rather than throwing when no instance exists, so callers
    /// must check the result.
    /// </summary>
    public static DLCManager DLCManager {
        get {
            if (instance != null) {
                return instance._dlcManager;
            }
            return null;
        }
    }

    public static ResourcesManager ResourcesManager {
        get {
            if (instance != null) {
                return instance._resourcesManager;
            }
            return null;
        }
    }

    public static PlayerDataManager PlayerDataManager {
        get {
            if (instance != null) {
                return instance._playerDataManager;
            }
            return null;
        }
    }

    public static GameLocalSaveManager LocalSaveManager {
        get {
            if (instance != null) {
                return instance._localSaveManager;
            }
            return null;
        }
    }

    /// <summary>
    /// If the prefab is active, Instantiate runs Awake, which already calls Init, so the explicit
    /// Init afterwards returns early.
    /// </summary>
    public static GameManager InstantiateGameManager() {
        if (instance != null) {
            return instance;
        } else {
            GameObject prefab = Resources.Load<GameObject>("GameManager");
            GameManager newInstance = GameObject.Instantiate(prefab).GetComponent<GameManager>();
            newInstance.Init();
            return newInstance;
        }
    }

    public void Init() {
        if (_initialized) {
            return;
        }
        _initialized = true;
        EstablishTwitchySingleton(this);
        // GetComponentInChildren checks this object and its active children, and leaves the field
        // null when no such component is found.
        _resourcesManager = gameObject.GetComponentInChildren<ResourcesManager>();
        _playerDataManager = gameObject.GetComponentInChildren<PlayerDataManager>();
        _dlcManager = gameObject.GetComponentInChildren<DLCManager>();
        _localSaveManager = gameObject.GetComponentInChildren<GameLocalSaveManager>();
    }

    protected void Awake() {
        Init();
    }

    private void HandleStart(int taskCount) {
        
    }

    private void HandleProgress(int task, float progress) {

    }

    private void HandleError(int task, string error) {

    }

    private void HandleComplete() {

    }
}
