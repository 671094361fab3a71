using UnityEngine;

/// <summary>
/// Game static settings asset.
/// </summary>
public class GameStaticSettings : ScriptableObject
{
    /// <summary>
    /// The name of the ScriptableObject data asset.
    /// </summary>
    private const string adsSettingsAssetName = "GameStaticSettings";

    /// <summary>
    /// The path to the ScriptableObject data asset within the Resources folder.
    /// </summary>
    private const string adsSettingsPath = "Settings/Resources";

    /// <summary>
    /// The extension of the ScriptableObject data asset file.
    /// </summary>
    private const string adsSettingsAssetExtension = ".asset";

    private static GameStaticSettings instance;

    [SerializeField]
    private RaceStaticFactors raceStaticFactors;

    [SerializeField]
    private UIStatics uiStatics;

    private static GameStaticSettings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load(adsSettingsAssetName) as GameStaticSettings;

                if (instance == null)
                {
                    instance = CreateInstance<GameStaticSettings>();
                }
            }

            return instance;
        }
    }

    public static RaceStaticFactors RaceStatic { get { return Instance.raceStaticFactors; } }

    public static UIStatics UIStatics { get { return Instance.uiStatics; } }

#if UNITY_EDITOR
    [UnityEditor.MenuItem("Dirt/Statics/Edit Game Statics")]
    public static void Edit()
    {
        UnityEditor.Selection.activeObject = Instance;
    }

    [UnityEditor.MenuItem("Dirt/Statics/Validate Game Statics")]
    public static void ValidateAdsSettings()
    {

    }

#endif

    private static void DirtyEditor()
    {
#if UNITY_EDITOR
        UnityEditor.EditorUtility.SetDirty(instance);
#endif
    }
}
