/*
 * Supplies language CSV text to the base localization class. The first request in a run comes from
 * the base source, later ones from GameDataManager, and the base is used again when a fetch fails
 * or returns empty.
 */
using UnityEngine;

public class LocalizeBase : Twitchy.Localization.TwitchyLocalizeBase {

    protected static string languageMetaDataFile = "languages";
    /// <summary>
    /// Static, so this switch is shared by every instance and flips only once per run.
    /// </summary>
    protected static bool firstLoad = true;

    protected override void GetLanguageMetaDataCSV(System.Action<string> _callbackWithCSV)
    {
        TwitchyDebug.Log("GetLanguageMetaDataCSV");
        base.GetLanguageMetaDataCSV(_callbackWithCSV);
    }

    protected override void GetLanguageCSV(string _langaugeKey, System.Action<string> _callbackWithCSV)
    {
        TwitchyDebug.Log("GetLanguageCSV:" + _langaugeKey);
        if (firstLoad) {
            firstLoad = false;
            base.GetLanguageCSV(_langaugeKey, _callbackWithCSV);
        }
        else {
            // If the callback is null, a successful result is dropped.
            GameDataManager.GetLanguageDataCSV(_langaugeKey, (bool success, string _csv) => {
                if (!success || string.IsNullOrEmpty(_csv)) {
                    base.GetLanguageCSV(_langaugeKey, _callbackWithCSV);
                    return;
                }
                else if (_callbackWithCSV != null) {
                    _callbackWithCSV(_csv);
                }
            });
        }
    }
}
