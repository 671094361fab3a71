using UnityEngine;

/// <summary>
/// Ads settings asset.
/// </summary>
public class AdsSettings : ScriptableObject
{
    /// <summary>
    /// The name of the ScriptableObject data asset.
    /// </summary>
    private const string adsSettingsAssetName = "AdsSettings";

    /// <summary>
    /// The path to the ScriptableObject data asset within the Resources folder.
    /// </summary>
    private const string adsSettingsPath = "Settings/Resources";

    /// <summary>
    /// The extension of the ScriptableObject data asset file.
    /// </summary>
    private const string adsSettingsAssetExtension = ".asset";

    private static AdsSettings instance;

    [SerializeField]
    private string iPhoneFlurryID = "0";

    [SerializeField]
    private string androidFlurryID = "0";

    private static AdsSettings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load(adsSettingsAssetName) as AdsSettings;

                if (instance == null)
                {
                    // If not found, autocreate the asset object.
                    instance = CreateInstance<AdsSettings>();
                }
            }

            return instance;
        }
    }

    public static string IPhoneFlurryID { get { return Instance.iPhoneFlurryID; } }
    public static string AndroidFlurryID { get { return Instance.androidFlurryID; } }

#if UNITY_EDITOR
    [UnityEditor.MenuItem("Dirt/Ads/Edit Ads Settings")]
    public static void Edit()
    {
        UnityEditor.Selection.activeObject = Instance;
    }

    [UnityEditor.MenuItem("Dirt/Ads/Validate Ads Settings")]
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
