/*
 * Finds, downloads, unpacks and indexes the game's downloadable content, then serves those files
 * to the rest of the game. CheckAndDownloadAsset picks a source by DLC_MODE: an OBB expansion
 * file, an archive packed into Resources, or neither. It then asks the server which items are
 * newer than the per-key versions in GameLocalSaveManager's update history. The items are
 * downloaded one at a time, and each key's version is recorded after its files are written.
 * HandleComplete then indexes the Meshs, Textures and Ref folders, and the GetDownloaded* lookups
 * read from that index, so they need the download to have finished first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Twitchy;
using Twitchy.Localization;

/// <summary>
/// Single scene-wide instance; the static members all go through `instance`, so they need Awake to
/// have run.
/// </summary>
public class DLCManager : TwitchySingleton<DLCManager>
{
    /// <summary>
    /// Order matters: StartDownloadAsset casts a download's position in the item list to this enum
    /// to label its progress, so the item at index 2 is labelled with TRACKS.
    /// </summary>
    public enum DLC_ITEM_KEY
    {
        DRAWS = 0,
        ICONS,
        TRACKS,
        PARTS,
        AVATARS,
        DATA
    }

    /// <summary>
    /// Selects what CheckAndDownloadAsset does before the server check: OBB mounts and unpacks the
    /// expansion file, BUILD_IN unpacks the archive in Resources, and any other value goes straight
    /// to the server.
    /// </summary>
    public enum DLC_MODE
    {
        ALL_DLC,
        BUILD_IN,
        OBB
    };

    /// <summary>
    /// Listener delegates filled by the Add*Callback methods. They are multicast and never cleared,
    /// so a listener added twice is called twice.
    /// </summary>
    Action<int> _startCallback;
    Action<int, float, string> _progressCallback;
    Action _completeCallback;
    Action<int, string> _errorCallback;
    /// <summary>
    /// File-name to full-path maps for the three DLC folders. They stay null until
    /// ProcessDownloadedFile runs inside HandleComplete.
    /// </summary>
    Dictionary<string, string> _downloadedMeshDict = null;
    Dictionary<string, string> _downloadedTextureDict = null;
    Dictionary<string, string> _downloadedRefDict = null;
    string serverPath;
    string dataSavePath;
    /// <summary>
    /// Set only in HandleComplete and never reset, so it stays true for the rest of the session
    /// once any completion has happened.
    /// </summary>
    bool _downloadComplete = false;
    [SerializeField]
    DLC_MODE dlcMode = DLC_MODE.ALL_DLC;

    public static string DataSavePath
    {
        get { return instance.dataSavePath; }
    }
    public Dictionary<string, string> DownloadedMeshDict
    {
        get { return _downloadedMeshDict; }
    }
    public Dictionary<string, string> DownloadedTextureDict
    {
        get { return _downloadedTextureDict; }
    }
    public Dictionary<string, string> DownloadedRefDict
    {
        get { return _downloadedRefDict; }
    }

    public static bool DownloadComplete
    {
        get { return instance._downloadComplete; }
    }

    public DLC_MODE DLCMode
    {
        get { return dlcMode; }
        set {  dlcMode = value; }
    }

    /// <summary>
    /// Every local path in this class is built by string concatenation onto dataSavePath, so the
    /// trailing slash added here is required.
    /// </summary>
    protected void Awake()
    {
        EstablishTwitchySingleton(this);

        dataSavePath = Application.persistentDataPath + "/";
    }

    void HandleStart(int taskCount)
    {
        TwitchyDebug.Log("Start Download total task - " + taskCount);
        if (_startCallback != null)
        {
            _startCallback(taskCount);
        }
    }

    void HandleProgress(int task, float progress, string msg)
    {
        if (_progressCallback != null)
        {
            _progressCallback(task, progress, msg);
        }
    }

    /// <summary>
    /// The folder index is rebuilt before listeners are told, so a complete-listener can call
    /// GetDownloadedMesh and the other lookups straight away.
    /// </summary>
    void HandleComplete()
    {
        TwitchyDebug.Log("Download Completed!");
        _downloadComplete = true;
        ProcessDownloadedFile();
        if (_completeCallback != null)
        {
            _completeCallback();
        }
    }

    /// <summary>
    /// Runs the normal completion path without downloading anything, indexing whatever files are
    /// already on disk.
    /// </summary>
    public static void DebugHandleComplete()
    {
        instance.HandleComplete();
    }

    void HandleError(int task, string error)
    {
        TwitchyDebug.Log("Error when download task " + task + " error:" + error);
        if (_errorCallback != null)
        {
            _errorCallback(task, error);
        }
    }

    public static void AddStartCallback(Action<int> callback)
    {
        instance._startCallback += callback;
    }

    public static void AddProgressCallback(Action<int, float, string> callback)
    {
        instance._progressCallback += callback;
    }

    public static void AddCompleteCallback(Action callback)
    {
        instance._completeCallback += callback;
    }

    public static void AddErrorCallback(Action<int, string> callback)
    {
        instance._errorCallback += callback;
    }

    /// <summary>
    /// Compares the InstalledBuildInAssets number in the bundled BuildInAssetsVersion text with the
    /// same key in the update history. For example, bundled 4 and installed 3 start the unpack,
    /// while 3 and 3 call back at once. A missing text asset or key counts as version 0, so the
    /// callback always runs, either here or after unpacking.
    /// </summary>
    public void InstallBuildInAssets(Action callback)
    {
        TwitchyDebug.Log("InstallBuildInAssets");
        TextAsset buildInVersionAsset = Resources.Load("BuildInAssetsVersion", typeof(TextAsset)) as TextAsset;
        if(buildInVersionAsset != null)
        {
            Dictionary<string, object> assetsVersionDict = MiniJsonTools.JsonToDictionary(buildInVersionAsset.text);
            int assetVersion = 0;
            if (assetsVersionDict != null && assetsVersionDict.ContainsKey("InstalledBuildInAssets"))
            {
                assetVersion = System.Convert.ToInt32(assetsVersionDict["InstalledBuildInAssets"]);
            }
            Dictionary<string, object> installedData = GameLocalSaveManager.GetUpdateHistory();
            int installed = 0;
            if (installedData != null && installedData.ContainsKey("InstalledBuildInAssets"))
            {
                installed = System.Convert.ToInt32(installedData["InstalledBuildInAssets"]);
            }
            TwitchyDebug.Log("InstallBuildInAssets installed:" + installed);
            if (installed < assetVersion)
            {
                TwitchyDebug.Log("InstallBuildInAssets StopCoroutine");
                StartCoroutine(StartInstallBuildInAssets(assetsVersionDict, callback));
            }
            else
            {
                callback();
            }
        }
        else
        {
            callback();
        }
    }
    
    /// <summary>
    /// Writes the bundled bytes to a temporary zip in the save folder, unpacks it there and deletes
    /// it. Only then does it copy every key of the version text into the update history, so an
    /// install cut off part-way does not count as installed.
    /// </summary>
    IEnumerator StartInstallBuildInAssets(Dictionary<string, object> assetsVersionDict, Action callback)
    {
        TwitchyDebug.Log("StartInstallBuildInAssets");

        TextAsset buildAsset = Resources.Load("BuildInAssets", typeof(TextAsset)) as TextAsset;
        if (buildAsset == null)
        {
            TwitchyDebug.Log("InstallBuildInAssets textAsset == null");
            callback();
        }
        else
        {
            FileStream stream = new FileStream(dataSavePath + "BuildInAssets.zip", FileMode.Create, FileAccess.Write);
            stream.Write(buildAsset.bytes, 0, buildAsset.bytes.Length);
            stream.Close();
            Util.UnpackFiles(dataSavePath + "BuildInAssets.zip", dataSavePath);
            yield return new WaitForEndOfFrame();
            File.Delete(dataSavePath + "BuildInAssets.zip");
            yield return new WaitForEndOfFrame();

            // The keys are copied into a list first, so the loop does not enumerate the dictionary
            // while the history is being written.
            List<String> keys = new List<String>(assetsVersionDict.Keys);
            for (int i = 0; i < keys.Count; ++i)
            {
                GameLocalSaveManager.AddUpdateHistory(keys[i], System.Convert.ToInt32(assetsVersionDict[keys[i]]));
            }

            callback();
        }
    }

    /// <summary>
    /// Every mode ends in CheckAndDownloadAssetfromServer. In OBB mode that call happens only when
    /// the OBB step reports COMPLETED; errors and progress from that step are passed on as task 0.
    /// </summary>
    public static void CheckAndDownloadAsset()
    {
        if (instance.DLCMode == DLC_MODE.OBB)
        {
            instance.CheckAndDownloadObb((progress, key, msg) => {

                if (key == "COMPLETED")
                {
                    CheckAndDownloadAssetfromServer();
                }
                else if (key == "FAILED")
                {
                    instance.HandleError(0, msg);
                }
                else
                {
                    instance.HandleProgress(0, progress, msg);
                }
            });
        }
        else if (instance.DLCMode == DLC_MODE.BUILD_IN)
        {
            instance.InstallBuildInAssets(() => {
                CheckAndDownloadAssetfromServer();
            });
        }
        else
        {
            CheckAndDownloadAssetfromServer();
        }
    }

    /// <summary>
    /// Reads ObbAssetsVersion.txt from the save folder. If it holds an ObbAssetsVersion key, any
    /// key whose recorded version is missing or lower is raised, and COMPLETED is reported without
    /// downloading. Otherwise assetVersion stays -1, and the OBB download starts from the popup's
    /// callback.
    /// </summary>
    void CheckAndDownloadObb(Action<float, string, string> progressCallback)
    {
        TwitchyDebug.Log("CheckAndDownloadObb");

        // GetDownloadedText yields null when the file cannot be read, so a first run takes the
        // download branch.
        GetDownloadedText("ObbAssetsVersion", (assettext) => {
            Dictionary<string, object> assetsVersionDict = new Dictionary<string, object>();
            int assetVersion = -1;
            if(!Util.IsNullOrEmpty(assettext))
            {
                assetsVersionDict = MiniJsonTools.JsonToDictionary(assettext);
                if (assetsVersionDict != null && assetsVersionDict.ContainsKey("ObbAssetsVersion"))
                {
                    assetVersion = System.Convert.ToInt32(assetsVersionDict["ObbAssetsVersion"]);
                    Dictionary<string, object> installedData = GameLocalSaveManager.GetUpdateHistory();
                    List<String> keys = new List<String>(assetsVersionDict.Keys);
                    for (int i = 0; i < keys.Count; ++i)
                    {
                        if (!installedData.ContainsKey(keys[i]) ||
                            System.Convert.ToInt32(installedData[keys[i]]) < System.Convert.ToInt32(assetsVersionDict[keys[i]]))
                        {
                            GameLocalSaveManager.AddUpdateHistory(keys[i], System.Convert.ToInt32(assetsVersionDict[keys[i]]));
                        }
                    }
                    progressCallback(1.0f, "COMPLETED", string.Empty);
                }
            }
            if (assetVersion < 0)
            {
                // The download starts from inside this popup callback whatever value `response`
                // has.
                PopupController.AddMessagePopup(string.Empty, TwitchyDynamicLocalizer.Get("DLC_WIFI_MSG"), string.Empty, PopupController.PopupActionEnum.Queue, (response) => {
                    TwitchyDebug.Log("ObbAssetsVersion StartCoroutine");
                    StartCoroutine(instance.StartDownloadObb(assetsVersionDict, progressCallback));
                });
            }
        });
    }

    /// <summary>
    /// Reports progress under the same keys the caller in CheckAndDownloadAsset checks: DL while
    /// loading, UNZIP before unpacking, then COMPLETED or FAILED with the error text.
    /// </summary>
    IEnumerator StartDownloadObb(Dictionary<string, object> assetsVersionDict, Action<float, string, string> progressCallback)
    {
        string expPath = "DUMMY";
        if (expPath == null)
        {
            TwitchyDebug.Log("External storage is not available!");
            progressCallback(0.0f, "FAILED", "External storage is not available!");
        }
        else
        {
            string mainPath = "DUMMY";
            TwitchyDebug.Log("expPath = " + expPath);
            TwitchyDebug.Log("Main = " + mainPath);
            TwitchyDebug.Log("Main = " + mainPath.Substring(expPath.Length));
            do
            {
                // Wait until the main file has been downloaded before mounting it.
                yield return new WaitForSeconds(0.5f);
                TwitchyDebug.Log("waiting mainPath " + mainPath);
            }
            while (mainPath == null);

            // A leading slash is removed before the path is put after the file scheme prefix.
            if (mainPath.StartsWith("/"))
            {
                mainPath = mainPath.Remove(0, 1);
            }

            string uri = "file://" + mainPath;
            TwitchyDebug.Log("downloading " + uri);
            WWW www = WWW.LoadFromCacheOrDownload(uri, 0);
            TwitchyDebug.Log("After WWW call...");
            while (!www.isDone)
            {
                progressCallback(www.progress, "DL", string.Empty);
                yield return null;
            }
            if (!string.IsNullOrEmpty(www.error))
            {
                TwitchyDebug.Log("DownloadAsset error:" + www.error);
                progressCallback(0.0f, "FAILED", www.error);
                www.Dispose();
                yield break;
            }
            // The file is unpacked into the save folder and then deleted. Version keys are
            // recorded only when bytes were received, but COMPLETED is reported in either case.
            progressCallback(www.progress, "UNZIP", string.Empty);
            string fileName = "main.obb";
            TwitchyDebug.Log("DownloadAsset fileName:" + fileName);
            if (www.bytes != null)
            {
                FileStream stream = new FileStream(dataSavePath + fileName, FileMode.Create, FileAccess.Write);
                stream.Write(www.bytes, 0, www.bytes.Length);
                stream.Close();
                Util.UnpackFiles(dataSavePath + fileName, dataSavePath);
                yield return new WaitForEndOfFrame();
                File.Delete(dataSavePath + fileName);
                yield return new WaitForEndOfFrame();

                List<String> keys = new List<String>(assetsVersionDict.Keys);
                for (int i = 0; i < keys.Count; ++i)
                {
                    GameLocalSaveManager.AddUpdateHistory(keys[i], System.Convert.ToInt32(assetsVersionDict[keys[i]]));
                }
            }
            progressCallback(1.0f, "COMPLETED", string.Empty);
            www.Dispose();
        }
    }

    /// <summary>
    /// Reads the server URL at call time and stores it in serverPath, which DownloadAsset and
    /// CoroutineGetTextFromServer later use as their base.
    /// </summary>
    static void CheckAndDownloadAssetfromServer()
    {
        instance.serverPath = ServerCommManager.GetServerURL();
        
        // On failure the response body is parsed as JSON. An error value of SRV_MAINT or
        // VERSION_UPDATE is reported with task -1, so listeners can tell it apart. Any other
        // failure, including unparseable text, is reported with task 0 and the raw body.
        instance.GetUpdateListFromServer((success, data) => {
            if (!success)
            {
                try
                {
                    Dictionary<string, object> dcit = MiniJSON.Json.Deserialize(data) as Dictionary<string, object>;
                    if (dcit != null && dcit.ContainsKey("error"))
                    {
                        string errorStr = (string)dcit["error"];
                        if (errorStr == "SRV_MAINT" || errorStr == "VERSION_UPDATE")
                        {
                            instance.HandleError(-1, errorStr);
                        }
                        else
                        {
                            instance.HandleError(0, data);
                        }
                    }
                    else
                    {
                        instance.HandleError(0, data);
                    }
                }
                catch (Exception)
                {
                    instance.HandleError(0, data);
                }
            }
            else
            {
                // A null list means the body was not a JSON object. An empty list means everything
                // is current, so completion fires with no download.
                List<Dictionary<string, object>> itemList = instance.ProcessUpdateList(data);
                TwitchyDebug.UpdateList("UpdateList", itemList);
                if (itemList == null)
                {
                    instance.HandleError(0, data);
                }
                else if (itemList.Count == 0)
                {
                    instance.HandleComplete();
                }
                else
                {
                    // Adds up each item's size field for the confirmation message. For example,
                    // sizes 1.5 and 2 format as 3.5 into the localized text.
                    float totalSize = 0;
                    for (int i = 0; i < itemList.Count; ++i)
                    {
                        Dictionary<string, object> item = itemList[i];
                        totalSize += System.Convert.ToSingle(item["size"]);
                    }
                    // The sequential download begins only from the popup callback, starting at
                    // index 0 and wired to this class's Handle* methods.
                    PopupController.AddMessagePopup(string.Empty, string.Format(TwitchyDynamicLocalizer.Get("DLC_WIFI_MSG"), totalSize), string.Empty, PopupController.PopupActionEnum.Queue, (response) => {
                        instance.HandleStart(itemList.Count);
                        instance.StartDownloadAsset(itemList, 0, instance.HandleProgress, instance.HandleComplete, instance.HandleError);
                    });
                }
            }
        });
    }

    void GetUpdateListFromServer(Action<bool, string> callback)
    {
        ServerCommManager.GetDLCUpdateList(callback);
    }

    /// <summary>
    /// Keeps each entry whose version is above the recorded version for its key, or whose key has
    /// no record. For example, recorded 2 against server 3 is kept, and 3 against 3 is skipped. The
    /// items keep the dictionary's enumeration order, and that order sets the download order.
    /// </summary>
    List<Dictionary<string, object>> ProcessUpdateList(string updateListStr)
    {
        Dictionary<string, object> updateListDict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(updateListStr);
        if (updateListDict == null)
            return null;
        Dictionary<string, object> installedData = GameLocalSaveManager.GetUpdateHistory();
        List<Dictionary<string, object>> itemList = new List<Dictionary<string, object>>();
        foreach (KeyValuePair<string, object> entry in updateListDict)
        {
            string dlKey = entry.Key;
            // Each top-level value must itself be a JSON object with a version field, or the cast
            // and lookup here throw.
            Dictionary<string, object> obj = (Dictionary<string, object>)entry.Value;
             
            TwitchyDebug.Log("dict:" + dlKey);
            int newestVersion = System.Convert.ToInt32(obj["version"]);
            if (installedData != null && installedData.ContainsKey(dlKey))
            {
                int installedVersion = System.Convert.ToInt32(installedData[dlKey]);
                if (installedVersion >= newestVersion)
                {
                    TwitchyDebug.Log("ProcessUpdateList skip asset:" + dlKey);
                    continue;
                }
            }
            itemList.Add(obj);
        }
        return itemList;
    }
    
    /// <summary>
    /// Rebuilds three maps from file name to full path. For example, ".../Meshs/car.bytes" becomes
    /// the key "car.bytes". A folder that is missing is created empty, so the maps are never null
    /// after this runs.
    /// </summary>
    void ProcessDownloadedFile()
    {
        _downloadedMeshDict = new Dictionary<string, string>();
        if (Directory.Exists(dataSavePath + "Meshs/"))
        {
            string[] files = Directory.GetFiles(dataSavePath + "Meshs/");
            for (int i = 0; i < files.Length; ++i)
            {
                // Splitting on '/' depends on the paths being built with forward slashes from
                // dataSavePath.
                int lastSlash = files[i].LastIndexOf('/');
                string name = files[i].Substring(lastSlash + 1);
                _downloadedMeshDict.Add(name, files[i]);
            }
        }
        else
        {
            Directory.CreateDirectory(dataSavePath + "Meshs/");
        }

        _downloadedTextureDict = new Dictionary<string, string>();
        if (Directory.Exists(dataSavePath + "Textures/"))
        {
            string[] files = Directory.GetFiles(dataSavePath + "Textures/");
            for (int i = 0; i < files.Length; ++i)
            {
                int lastSlash = files[i].LastIndexOf('/');
                string name = files[i].Substring(lastSlash + 1);
                _downloadedTextureDict.Add(name, files[i]);
            }
        }
        else
        {
            Directory.CreateDirectory(dataSavePath + "Textures/");
        }
        _downloadedRefDict = new Dictionary<string, string>();
        if (Directory.Exists(dataSavePath + "Ref/"))
        {
            string[] files = Directory.GetFiles(dataSavePath + "Ref/");
            for (int i = 0; i < files.Length; ++i)
            {
                int lastSlash = files[i].LastIndexOf('/');
                string name = files[i].Substring(lastSlash + 1);
                _downloadedRefDict.Add(name, files[i]);
            }
        }
        else
        {
            Directory.CreateDirectory(dataSavePath + "Ref/");
        }
    }

    IEnumerator DownloadZipPackage(Dictionary<string, object> assetDict, Action<float, bool, string> progressCallback)
    {
        string urlToAssetBundle = serverPath + (string)assetDict["name"];
        byte[] bytes = null;
        WWW www = new WWW(urlToAssetBundle);

        while (!www.isDone)
        {
            progressCallback(www.progress, false, string.Empty);
            yield return null;
        }
        string fileName = (string)assetDict["name"] + ".zip";
        bytes = www.bytes;
        if (bytes != null)
        {
            FileStream stream = new FileStream(dataSavePath + fileName, FileMode.Create, FileAccess.Write);
            stream.Write(bytes, 0, bytes.Length);
            stream.Close();
            Util.UnpackFiles(dataSavePath + fileName, dataSavePath);
            yield return new WaitForEndOfFrame();
            File.Delete(dataSavePath + fileName);
            yield return new WaitForEndOfFrame();

            GameLocalSaveManager.AddUpdateHistory((string)assetDict["id"], System.Convert.ToInt32(assetDict["version"]));
        }
        progressCallback(1.0f, true, www.error);
        www.Dispose();
    }

    /// <summary>
    /// Downloads items one after another: each COMPLETED starts the next index, and
    /// completeCallback fires after the last one. The itemList must be non-empty, and dlIdx must be
    /// in range.
    /// </summary>
    public void StartDownloadAsset(List<Dictionary<string, object>> itemList, int dlIdx, Action<int, float, string> progressCallback, Action completeCallback, Action<int, string> errorCallback)
    {
        Dictionary<string, object> assetDict = itemList[dlIdx];
        StartCoroutine(DownloadAsset(assetDict, (progress, msg, errer) =>
        {
            if (msg == "COMPLETED")
            {
                if (dlIdx + 1 < itemList.Count)
                {
                    StartDownloadAsset(itemList, dlIdx + 1, progressCallback, completeCallback, errorCallback);
                }
                else
                {
                    completeCallback();
                }
            }
            else if (msg == "FAILED")
            {
                if (!string.IsNullOrEmpty(errer))
                {
                    errorCallback(dlIdx, errer);
                }
            }
            else if (msg == "DL")
            {
                // The label is the phase plus the name for the enum member at this index, for
                // example DL_ and the name for DRAWS at index 0.
                progressCallback(dlIdx, progress, msg + "_" + Util.GetName((DLC_ITEM_KEY)dlIdx));
            }
            else if (msg == "UNZIP")
            {
                progressCallback(dlIdx, progress, msg + "_" + Util.GetName((DLC_ITEM_KEY)dlIdx));
            }
        }));
    }

    /// <summary>
    /// FileMode.Create overwrites any existing file of the same name in the save folder.
    /// </summary>
    public static void SaveFile(byte[] bytes, string filename)
    {
        string tmpFile = instance.dataSavePath + filename;
        FileStream file = new FileStream(tmpFile, FileMode.Create);
        file.Write(bytes, 0, bytes.Length);
        file.Close();
    }

    /// <summary>
    /// Builds the URL from the item's name and type, using baseUrl when present and adding a slash
    /// if needed. For example, base "cdn/dl", name "tracks" and type "zip" give
    /// "cdn/dl/tracks.zip"; without baseUrl it uses serverPath.
    /// </summary>
    IEnumerator DownloadAsset(Dictionary<string, object> assetDict, Action<float, string, string> progressCallback)
    {
        string urlToAssetBundle;
        if(assetDict.ContainsKey("baseUrl"))
        {
            string baseUrl = assetDict["baseUrl"] as string;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            urlToAssetBundle = baseUrl + (string)assetDict["name"] + "." + (string)assetDict["type"];
        }
        else
        {
            urlToAssetBundle = serverPath + (string)assetDict["name"] + "." + (string)assetDict["type"];
        }
        TwitchyDebug.Log("DownloadAsset :" + urlToAssetBundle);
        var www = new WWW(urlToAssetBundle);

        while (!www.isDone)
        {
            progressCallback(www.progress, "DL", string.Empty);
            yield return null;
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            TwitchyDebug.Log("DownloadAsset error:" + www.error);
            progressCallback(0.0f, "FAILED", www.error);
            www.Dispose();
            yield break;
        }

        // unity3d files are saved as they are; zip files are unpacked into the save folder. Any
        // other type is neither stored nor recorded in history, yet still reports COMPLETED.
        if ((string)assetDict["type"] == "unity3d")
        {
            SaveFile(www.bytes, (string)assetDict["name"] + ".unity3d");
            // History is written only after the file is on disk, so ProcessUpdateList offers an
            // interrupted item again next time.
            GameLocalSaveManager.AddUpdateHistory((string)assetDict["id"], System.Convert.ToInt32(assetDict["version"]));
        }
        else if ((string)assetDict["type"] == "zip")
        {
            progressCallback(www.progress, "UNZIP", string.Empty);
            string fileName = (string)assetDict["name"] + ".zip";
            TwitchyDebug.Log("DownloadAsset fileName:" + fileName);
            if (www.bytes != null)
            {
                FileStream stream = new FileStream(dataSavePath + fileName, FileMode.Create, FileAccess.Write);
                stream.Write(www.bytes, 0, www.bytes.Length);
                stream.Close();
                Util.UnpackFiles(dataSavePath + fileName, dataSavePath);
                yield return new WaitForEndOfFrame();
                File.Delete(dataSavePath + fileName);
                yield return new WaitForEndOfFrame();

                GameLocalSaveManager.AddUpdateHistory((string)assetDict["id"], System.Convert.ToInt32(assetDict["version"]));
            }
        }
        progressCallback(1.0f, "COMPLETED", string.Empty);
        www.Dispose();
    }

    /// <summary>
    /// Resolves against serverPath, which is set only once CheckAndDownloadAssetfromServer has run.
    /// </summary>
    public static void GetTextFromServer(string fileName, Action<string> callback)
    {
        instance.StartCoroutine(instance.CoroutineGetTextFromServer(fileName, callback));
    }

    /// <summary>
    /// Failures reach the callback as message strings rather than null, in the same channel as real
    /// content, so callers tell them apart by the text.
    /// </summary>
    IEnumerator CoroutineGetTextFromServer(string fileName, Action<string> callback)
    {
        TwitchyDebug.Log("GetTextFromServer:" + serverPath + fileName);
        WWW www = new WWW(serverPath + fileName);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            TwitchyDebug.LogError(www.error);
            callback("Fail To Get Content From Server:" + www.error);
        }
        else if (www.text != null)
        {
            callback(www.text);
        }
        else
        {
            callback("Fail To Connect Server");
        }
        www.Dispose();
    }

    /// <summary>
    /// Loads synchronously from the save folder. A null bundle reports an error string and a null
    /// bundle. An exception is only logged, and then the callback is not called at all.
    /// </summary>
    public static void GetDownloadedAssetBundle(string fileName, Action<string, AssetBundle> callback)
    {
        TwitchyDebug.Log("GetDownloadedAssetBundle" + Path.Combine(instance.dataSavePath, fileName));
        try
        {
            var myLoadedAssetBundle = AssetBundle.LoadFromFile(Path.Combine(instance.dataSavePath, fileName));
            if (myLoadedAssetBundle == null)
            {
                Debug.Log("Failed to load AssetBundle!");
                callback("Failed to load AssetBundle!", null);
                return;
            }
            callback(null, myLoadedAssetBundle);
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    //Seems asset bundle reads file always returns same content. Make new function with WWW file read.
    IEnumerator CoroutineGetDownloadedAssetBundle(string fileName, Action<string, AssetBundle> callback)
    {
        TwitchyDebug.Log("DownloadedAssetBundle:" + fileName);
        WWW www = new WWW("file://" + dataSavePath + fileName);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            callback(www.error, null);
        }
        else if (www.assetBundle != null)
        {
            callback(null, www.assetBundle);
        }
        else
        {
            callback("assetBundle null", null);
        }
        www.Dispose();
    }

    /// <summary>
    /// Always passes isAsset false, so public callers get the .bytes path deserialized by
    /// MeshSerializer.
    /// </summary>
    public static void GetDownloadedMesh(string meshName, Action<Mesh> callback)
    {
        instance.StartCoroutine(instance.CoroutineGetDownloadedMesh(meshName, false, callback));
    }

    /// <summary>
    /// Checks the name against the folder index before touching disk, so a mesh not indexed by the
    /// last ProcessDownloadedFile yields null. This also means the index must already exist.
    /// </summary>
    IEnumerator CoroutineGetDownloadedMesh(string meshName, bool isAsset, Action<Mesh> callback)
    {
        TwitchyDebug.Log("GetDownloadedMesh " + meshName);
        string savePath = dataSavePath + "Meshs/";
        if (isAsset)
        {
            if (!_downloadedMeshDict.ContainsKey(meshName + ".unity3d"))
            {
                callback(null);
                yield break;
            }
            WWW www = new WWW("file://" + savePath + meshName + ".unity3d");
            yield return www;
            if(www.assetBundle != null)
            {
                callback((Mesh)www.assetBundle.mainAsset);
            }
            else
            {
                callback(null);
            }
        }
        else
        {
            if (!_downloadedMeshDict.ContainsKey(meshName + ".bytes"))
            {
                callback(null);
                yield break;
            }
            WWW www = new WWW("file://" + savePath + meshName + ".bytes");
            yield return www;
            callback(MeshSerializer.ReadMesh(www.bytes, true));
            www.Dispose();
        }
    }

    /// <summary>
    /// As with meshes, only the .png branch is reachable through this wrapper.
    /// </summary>
    public static void GetDownloadedTexture(string texName, Action<Texture2D> callback)
    {
        instance.StartCoroutine(instance.CoroutineGetDownloadedTexture(texName, false, callback));
    }

    IEnumerator CoroutineGetDownloadedTexture(string texName, bool isAsset, Action<Texture2D> callback)
    {
        TwitchyDebug.Log("GetDownloadedTexture " + texName);
        string savePath = dataSavePath + "Textures/";
        if (isAsset)
        {
            if (!_downloadedTextureDict.ContainsKey(texName + ".unity3d"))
            {
                callback(null);
                yield break;
            }
            WWW www = new WWW("file://" + savePath + texName + ".unity3d");
            yield return www;
            if(www.assetBundle != null)
            {
                callback((Texture2D)www.assetBundle.mainAsset);
            }
            else
            {
                callback(null);
            }
        }
        else
        {
            // The name is looked up with a .png suffix, and the texture decoded by WWW is
            // returned.
            if (!_downloadedTextureDict.ContainsKey(texName + ".png"))
            {
                callback(null);
                yield break;
            }
            WWW www = new WWW("file://" + savePath + texName + ".png");
            yield return www;
            callback(www.texture);
            www.Dispose();
        }
    }

    /// <summary>
    /// Checks the Ref index for id.txt, then reads "Ref/" + id, and the reader adds .txt. The index
    /// must have been built by HandleComplete first.
    /// </summary>
    public static void GetDownloadedRef(string id, Action<string> callback)
    {
        if (!instance._downloadedRefDict.ContainsKey(id + ".txt"))
        {
            callback(null);
            return;
        }
        
        instance.StartCoroutine(instance.CoroutineGetDownloadedText("Ref/" + id, callback));
    }

    public static void GetDownloadedText(string id, Action<string> callback)
    {
        instance.StartCoroutine(instance.CoroutineGetDownloadedText(id, callback));
    }

    /// <summary>
    /// Reads a .txt file relative to the save folder and yields null on any load error.
    /// CheckAndDownloadObb depends on that null when the version file is missing.
    /// </summary>
    IEnumerator CoroutineGetDownloadedText(string id, Action<string> callback)
    {
        TwitchyDebug.Log("CoroutineGetDownloadedText " + id);
        WWW www = new WWW("file://" + dataSavePath + id + ".txt");
        yield return www;
        if(www.error != null)
        {
            callback(null);
        }
        else
        {
            callback(www.text);
        }
        www.Dispose();
    }

    /// <summary>
    /// Tracks and Environments are read directly by path and are not indexed by
    /// ProcessDownloadedFile, so a missing file simply gives a null bundle.
    /// </summary>
    public static void GetDownloadedTrack(string trackId, Action<AssetBundle> callback)
    {
        instance.StartCoroutine(instance.CoroutineGetDownloadedGameObjectAsset(trackId, "Tracks", callback));
    }

    public static void GetDownloadedEnvironment(string environmentId, Action<AssetBundle> callback)
    {
        instance.StartCoroutine(instance.CoroutineGetDownloadedGameObjectAsset(environmentId, "Environments", callback));
    }

    IEnumerator CoroutineGetDownloadedGameObjectAsset(string trackId, string folderName, Action<AssetBundle> callback)
    {
        TwitchyDebug.Log("CoroutineGetDownloadedGameObjectAsset " + trackId);
        string savePath = "file://" + dataSavePath + folderName + "/" + trackId + ".unity3d";
        WWW www = new WWW(savePath);
        yield return www;
        if (www.assetBundle != null)
        {
            callback(www.assetBundle);
        }
        else
        {
            callback(null);
        }
        www.Dispose();
    }

    /// <summary>
    /// `var` acts as the wanted version for this image, compared against the update history under
    /// the file's name.
    /// </summary>
    public static void LoadCachedImage(string url, int var, Action<Texture2D> callback)
    {
        instance.StartCoroutine(instance.LoadImageEnumerator(url, var, callback));
    }

    /// <summary>
    /// The cache is keyed by file name alone, so two URLs ending in the same name share one local
    /// file and one history entry. The image is fetched again when the file is missing or its
    /// recorded version is below var; for example, recorded 2 and var 3 trigger a fetch.
    /// </summary>
    IEnumerator LoadImageEnumerator(string url, int var, Action<Texture2D> callback)
    {
        TwitchyDebug.Log("LoadImageEnumerator " + url);
        string justFilename = Path.GetFileName(url);
        string localName = Application.persistentDataPath + "/" + justFilename;
        bool cached = true;
        if (!File.Exists(localName) || GameLocalSaveManager.GetUpdateHistory(justFilename) < var)
        {
            cached = false;
        }
        WWW www;
        if (cached)
        {
            www = new WWW("file://" + localName);
            yield return www;
        }
        else
        {
            www = new WWW(url);
            yield return www;

            // The bytes are cached and the version recorded only when the response decoded into a
            // texture, so a failed fetch leaves the old cache entry in place.
            if (Util.IsNullOrEmpty(www.error) && www.texture != null)
            {
                File.WriteAllBytes(localName, www.bytes);
                GameLocalSaveManager.AddUpdateHistory(justFilename, var);
            }
        }

        if (Util.IsNullOrEmpty(www.error) && www.texture != null)
        {
            callback(www.texture);
        }
        else
        {
            TwitchyDebug.Log("LoadImageEnumerator error:" + www.error);
            callback(null);
        }
        www.Dispose();
    }
}
