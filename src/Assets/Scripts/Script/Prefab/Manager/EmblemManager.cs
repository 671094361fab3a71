/*
 * Builds, caches and saves guild emblem images from part sprites held in downloaded asset bundles.
 * Initialize must finish first: it loads four bundles one after another into a shared table that
 * maps part names to sprites. LoadEmblemSprite then does one of three things: it returns a cached
 * sprite, reads a PNG saved earlier under the GuildEmblem folder, or composes a new texture in
 * CombineSprite from pattern, core and frame parts plus up to three letter sprites, and then saves
 * it together with a version number. LoadEmblemMaterial wraps that sprite's texture in a material,
 * and requests for an id that is already loading share one coroutine through a table of pending
 * callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;


/// <summary>
/// Every static member reaches its data through instance, so none of them can be used before the
/// singleton is set up in Awake.
/// </summary>
public class EmblemManager : Twitchy.TwitchySingleton<EmblemManager>
{
    /// <summary>
    /// Set to true only after all four bundles have loaded, so any later Initialize call reports
    /// success at once and skips the loading.
    /// </summary>
    private bool _initialized = false;

    /// <summary>
    /// JSON text of the emblem setting used for the "TEMP" emblem id; it is parsed again on every
    /// use.
    /// </summary>
    [SerializeField]
    private string tempEmblem;

    /// <summary>
    /// This and the next two fields are comma-separated name lists that Initialize splits into
    /// arrays. For example "a,b" gives ["a","b"], and an empty string gives one empty entry.
    /// </summary>
    [SerializeField]
    private string frameList;

    [SerializeField]
    private string patternList;

    [SerializeField]
    private string coreList;

    [SerializeField]
    private Sprite[] levelSp;

    /// <summary>
    /// Maps a level from 1 to levelSp.Length onto index level-1 and sends every other value to the
    /// first sprite. With three sprites, level 3 reads index 2, while level 0 or level 4 reads
    /// index 0. An empty array throws.
    /// </summary>
    public static Sprite GetLevelSprite(int level)
    {
        if (level <= EmblemManager.instance.levelSp.Length && level > 0)
        {
            return EmblemManager.instance.levelSp[level - 1];
        }
        else
        {
            return EmblemManager.instance.levelSp[0];
        }
    }

    /// <summary>
    /// Parses tempEmblem on each read, so each caller gets its own new dictionary.
    /// </summary>
    public static Dictionary<string, object> TempEmblemSetting
    {
        get {
            return MiniJsonTools.JsonToDictionary(EmblemManager.instance.tempEmblem);
        }
    }

    /// <summary>
    /// CombineSprite takes the size of its output from this texture and reads maskSp pixels at the
    /// same indexes, so both textures must be readable and the same size.
    /// </summary>
    [SerializeField]
    private Sprite frameSp;

    [SerializeField]
    private Sprite maskSp;

    /// <summary>
    /// Stays null until Initialize splits frameList.
    /// </summary>
    private string[] frameNameList;

    public static string[] FrameNameList
    {
        get { return EmblemManager.instance.frameNameList; }
    }

    
    private string[] patternNameList;

    public static string[] PatternNameList
    {
        get { return EmblemManager.instance.patternNameList; }
    }

    
    private string[] coreNameList;

    public static string[] CoreNameList
    {
        get { return EmblemManager.instance.coreNameList; }
    }

    
    /// <summary>
    /// Keeps the loaded bundles by name so OnDestroy can unload them.
    /// </summary>
    private Dictionary<string, AssetBundle> _emblemAsset;

    /// <summary>
    /// Part sprites from all bundles, keyed by SpriteDataList key. When two bundles share a key,
    /// the bundle loaded later wins.
    /// </summary>
    private Dictionary<string, Sprite> _emblemResourceDict;
    public static Dictionary<string, Sprite> EmblemResourceDict
    {
        get
        {
            if(EmblemManager.instance != null)
                return EmblemManager.instance._emblemResourceDict;
            else
                return null;
        }
    }

    
    /// <summary>
    /// Composed emblem sprites, keyed by emblem id or "TEMP".
    /// </summary>
    private Dictionary<string, Sprite> _emblemDict;
    public static Dictionary<string, Sprite> EmblemDict
    {
        get
        {
            if (EmblemManager.instance != null)
                return EmblemManager.instance._emblemDict;
            else
                return null;
        }
    }

    private Dictionary<string, Material> _emblemMaterialDict;
    public static Dictionary<string, Material> EmblemMaterialDict
    {
        get
        {
            if (EmblemManager.instance != null)
                return EmblemManager.instance._emblemMaterialDict;
            else
                return null;
        }
    }

    /// <summary>
    /// Pending callbacks per emblem id while its coroutine runs. Later requests are chained onto
    /// one multicast delegate.
    /// </summary>
    private Dictionary<string, Action<Sprite>> loadEmblemCallbackDictionary = new Dictionary<string, Action<Sprite>>();

    protected void Awake()
    {
        EstablishTwitchySingleton(this);
        ReportSet();
    }

    /// <summary>
    /// 장착되어있는 Emblem 캐싱파일 리소스를 메모리내 해제한다.
    /// </summary>
    private void OnDestroy()
    {
        // Unload(true) also destroys objects loaded from the bundle, so sprites copied into
        // _emblemResourceDict stop being usable after this.
        if( _emblemAsset != null )
        {
            List<string> keys = new List<string>(_emblemAsset.Keys);

            for( int i = 0; i < keys.Count; ++i )
            {
                var bundle = _emblemAsset[ keys[ i ] ];

                if(  bundle != null )
                    bundle.Unload( true );
            }

            _emblemAsset.Clear();
        }
    }

    /// <summary>
    /// Runs its setup once. It creates the tables and splits the name lists, may drop stored emblem
    /// versions, then loads the bundles. A second call made before the first finishes still sees
    /// _initialized as false and builds the tables again.
    /// </summary>
    public static void Initialize(Action<bool> callback)
    {
        if(EmblemManager.instance._initialized)
        {
            callback(true);
            return;
        }

        EmblemManager.instance._emblemAsset = new Dictionary<string, AssetBundle>();

        EmblemManager.instance._emblemResourceDict = new Dictionary<string, Sprite>();
        EmblemManager.instance._emblemDict = new Dictionary<string, Sprite>();
        EmblemManager.instance._emblemMaterialDict = new Dictionary<string, Material>();

        
        EmblemManager.instance.frameNameList = EmblemManager.instance.frameList.Split(',');
        EmblemManager.instance.patternNameList = EmblemManager.instance.patternList.Split(',');
        EmblemManager.instance.coreNameList = EmblemManager.instance.coreList.Split(',');


        // A clear time with year 1 is treated as nothing stored: versions are dropped and the
        // current clear time is saved.
        System.DateTime clearTime = GameLocalSaveManager.GetEmblemClearTime();
        if(clearTime.Year == 1)
        {
            GameLocalSaveManager.RemoveEmblemVersion();
            GameLocalSaveManager.SaveEmblemClearTime();
        }
        else
        {
            System.DateTime functionUnlockTime = GameDataManager.SystemSettingManager.GetFunctionUnlockTime("CLEAR_EMBLEM");
            if(functionUnlockTime.Year != 1)
            {
                // Versions are dropped again when the CLEAR_EMBLEM unlock time is later than the
                // last clear. For example, a clear at 10:00 and an unlock at 12:00 give timeDiff
                // 7200, which is greater than 0.
                double timeDiff = (functionUnlockTime - clearTime).TotalSeconds;
                if(timeDiff > 0)
                {
                    GameLocalSaveManager.RemoveEmblemVersion();
                    GameLocalSaveManager.SaveEmblemClearTime();
                }
            }
        }

        // Loads pattern, core, outline and text bundles in sequence. The first failure reports
        // false and stops the chain, leaving _initialized false.
        LoadAsset("guildpatternicon", (pattern_success) =>
        {
            if( pattern_success == false )
            {
                callback(false);
                return;
            }

            LoadAsset("guildcoreicon", (core_success) =>
            {
                if (core_success == false)
                {
                    callback(false);
                    return;
                }
                LoadAsset("guildoutlineicon", (outline_success) =>
                {
                    if (outline_success == false)
                    {
                        callback(false);
                        return;
                    }

                    LoadAsset("guildtexticon", (text_success) => {
                        if (text_success == false)
                        {
                            callback(false);
                            return;
                        }

                        EmblemManager.instance._initialized = true;
                        callback(true);
                    });
                });
            });
        });
    }

    /// <summary>
    /// Returns null for an unknown part name, and also before Initialize has created the table.
    /// </summary>
    public static Sprite GetSprite(string id)
    {
        string type = id;

        if (EmblemManager.instance._emblemResourceDict != null && EmblemManager.instance._emblemResourceDict.ContainsKey(type))
        {
            return EmblemManager.instance._emblemResourceDict[type];
        }
        else
        {           
            return null;
        }
    }

    /// <summary>
    /// The bundle file is assetName plus ".unity3d". An empty error message counts as success.
    /// </summary>
    private static void LoadAsset(string assetName, Action<bool> callback)
    {
        string bundle_file = $"{assetName}.unity3d";
        DLCManager.GetDownloadedAssetBundle( bundle_file, ( errorMsg, asset ) =>
        {
            if( string.IsNullOrEmpty( errorMsg ) )
            {
                AddAsset( assetName, asset );
                callback( true );
            }
            else
            {
                callback( false );
            }
        } );
    }

    private static void AddAsset( string assetName, AssetBundle asset)
    {
        // The bundle's main asset must be a SpriteDataList; its keys and sprites are copied into
        // the shared part table.
        SpriteDataList sprites = asset.mainAsset as SpriteDataList;

        #region SpriteDataList append.
        for (int i = 0; i < sprites.Keys.Count; ++i)
        {
            // Removing before Add lets a duplicate key be replaced instead of throwing.
            if (EmblemManager.instance._emblemResourceDict.ContainsKey(sprites.Keys[i]))
            {
                EmblemManager.instance._emblemResourceDict.Remove(sprites.Keys[i]);
            }

            EmblemManager.instance._emblemResourceDict.Add(sprites.Keys[i], sprites.Get(sprites.Keys[i]));
        }
        #endregion SpriteDataList append.

        if (EmblemManager.instance._emblemAsset.ContainsKey(assetName))
        {
            EmblemManager.instance._emblemAsset.Remove(assetName);
        }

        EmblemManager.instance._emblemAsset[assetName] = asset;

        // Only the list container is unloaded, after its sprite references have been copied out.
        Resources.UnloadAsset(sprites);
    }

    public static void LoadTempEmblemSprite(Action<Sprite> callback)
    {
        LoadEmblemSprite("TEMP", MiniJsonTools.JsonToDictionary(EmblemManager.instance.tempEmblem), callback);
    }

    /// <summary>
    /// A null or empty id becomes "TEMP". A cached material is returned unless reset is set or the
    /// stored version is lower than emblemData["version"]. In that case the material is destroyed
    /// and rebuilt. The version check needs a non-null emblemData that has a "version" key.
    /// </summary>
    public static void LoadEmblemMaterial(string emblem_id, Dictionary<string, object> emblemData, Action<Material> callback, bool reset=false)
    {
        string id = "TEMP";

        if (Util.IsNullOrEmpty(emblem_id) == false)
        {
            id = emblem_id;
        }

        if (EmblemManager.instance._emblemMaterialDict.ContainsKey(id) && EmblemManager.instance._emblemMaterialDict[id] != null && emblemData != null)
        {
            int serverEmblemVersion = System.Convert.ToInt32(emblemData["version"]);
            if (GameLocalSaveManager.GetEmblemVersion(id) < serverEmblemVersion)
            {
                reset = true;
            }

            if (reset)
            {
                GameObject.Destroy(EmblemManager.instance._emblemMaterialDict[id]);
                EmblemManager.instance._emblemMaterialDict.Remove(id);
            }
            else
            {
                callback( instance._emblemMaterialDict[ id ]);
                return;
            }
        }

        // reset is passed on so the sprite is composed again rather than read from the cache.
        LoadEmblemSprite(id, emblemData, (sp) =>
        {
            if (sp != null)
            {
                // Reusing a surviving material only swaps its texture, so renderers that already
                // hold it update.
                if (EmblemManager.instance._emblemMaterialDict.ContainsKey(id) && EmblemManager.instance._emblemMaterialDict[id] != null)
                {
                    EmblemManager.instance._emblemMaterialDict[id].mainTexture = sp.texture;
                }
                else
                {
                    Material emblemMat;
                    emblemMat = new Material(Shader.Find("Transparent/Diffuse"));
                    emblemMat.mainTexture = sp.texture;
                    emblemMat.color = Color.white;
                    emblemMat.name = id;
                    // Scale 0.7 with offset (0.15, 0.25) samples u from 0.15 to 0.85 and v from
                    // 0.25 to 0.95 of the emblem texture.
                    emblemMat.mainTextureScale = new Vector2(0.7f, 0.7f);
                    emblemMat.mainTextureOffset = new Vector2(0.15f, 0.25f);

                    EmblemManager.instance._emblemMaterialDict[id] = emblemMat;
                }
                callback(instance._emblemMaterialDict[id]);
            }
            else
            {
                callback(null);
            }
        }, reset);
    }

    /// <summary>
    /// Same id and version rules as LoadEmblemMaterial. Without emblemData, a cached sprite is not
    /// returned here and loading goes ahead.
    /// </summary>
    public static void LoadEmblemSprite(string emblem_id, Dictionary<string, object> emblemData, Action<Sprite> callback, bool reset = false)
    {
        string id = "TEMP";
        if (Util.IsNullOrEmpty(emblem_id) == false)
        {
            id = emblem_id;
        }


        if (EmblemManager.instance._emblemDict.ContainsKey(id) && EmblemManager.instance._emblemDict[id] != null && emblemData != null)
        {
            int serverEmblemVersion = System.Convert.ToInt32(emblemData["version"]);
            if (GameLocalSaveManager.GetEmblemVersion(emblem_id) < serverEmblemVersion)
            {
                reset = true;
            }

            if (reset)
            {
                GameObject.Destroy(EmblemManager.instance._emblemDict[id]);
                EmblemManager.instance._emblemDict.Remove(id);
            }
            else
            {
                callback( instance._emblemDict[ id ]);
                return;
            }
        }

        // Only the first request for an id starts a coroutine; requests made while it runs just
        // add their callback.
        if (EmblemManager.instance.loadEmblemCallbackDictionary.ContainsKey(id))
        {
            EmblemManager.instance.loadEmblemCallbackDictionary[id] += callback;
        }
        else
        {
            EmblemManager.instance.loadEmblemCallbackDictionary.Add(id, callback);
            EmblemManager.instance.StartCoroutine(EmblemManager.instance.LoadEmblemEnumerator(id, emblemData, (tex2D) =>
            {
                if (tex2D != null)
                {
                    // The sprite covers the whole texture, with a centre pivot and 100 pixels per
                    // unit.
                    Sprite newSprite = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), new Vector2(0.5f, 0.5f), 100.0f);
                    EmblemManager.instance._emblemDict[id] = newSprite;
                }

                // Every pending callback receives the new sprite, or null on failure. The entry is
                // then removed so the next request starts fresh.
                if (EmblemManager.instance.loadEmblemCallbackDictionary.ContainsKey(id))
                {
                    if (tex2D != null)
                    {
                        EmblemManager.instance.loadEmblemCallbackDictionary[id](EmblemManager.instance._emblemDict[id]);
                    }
                    else
                    {
                        EmblemManager.instance.loadEmblemCallbackDictionary[id](null);
                    }
                    EmblemManager.instance.loadEmblemCallbackDictionary[id] = null;
                    EmblemManager.instance.loadEmblemCallbackDictionary.Remove(id);
                }
            }, reset));
        }
    }

    /// <summary>
    /// True only once a composed sprite is cached for this id; false while _emblemDict is still
    /// null.
    /// </summary>
    public static bool CheckEmblemReady(string id)
    {
        if (EmblemManager.instance._emblemDict != null && EmblemManager.instance._emblemDict.ContainsKey(id))
            return true;

        return false;
    }

    /// <summary>
    /// Drops the sprite from the cache without destroying it.
    /// </summary>
    public static void UnloadEmblemSprite(string id)
    {
        if (EmblemManager.instance._emblemDict.ContainsKey(id))
        {
            EmblemManager.instance._emblemDict.Remove(id);
        }

    }

    public static void SetEmblemSprite(string emblem_id, Dictionary<string, object> emblemData, Image targetImage)
    {
        // Assigns the result even when it is null, which clears the image.
        LoadEmblemSprite(emblem_id, emblemData, (sp) =>
        {
            targetImage.sprite = sp;
        }, false);
    }

    /// <summary>
    /// Reads the saved PNG unless reset is set, the file is missing, or the stored version is below
    /// the data's version, which defaults to 1. For example, a stored version 2 against data
    /// version 3 forces a new composition. With null emblemData it always reads the file.
    /// </summary>
    IEnumerator LoadEmblemEnumerator(string id, Dictionary<string, object> emblemData, Action<Texture2D> callback, bool reset=false)
    {
        string justFilename = id;
        int var = 1;
        bool cached = true;

        string localName = DLCManager.DataSavePath + "/GuildEmblem/" + justFilename + ".png";

        if (emblemData != null)
        {
            if (emblemData.ContainsKey("version"))
            {
                var = System.Convert.ToInt32(emblemData["version"]);
            }

            if (reset || !File.Exists(localName) || GameLocalSaveManager.GetEmblemVersion(justFilename) < var)
            {
                cached = false;
            }
        }

        if (cached)
        {
            using (var www = new WWW("file://" + localName))
            {
                yield return www;

                if (Util.IsNullOrEmpty(www.error) && www.texture != null)
                {
                    callback(www.texture);
                }
                else
                {
                    TwitchyDebug.Log("LoadImageEnumerator error:"+www.error);
                    callback(null);
                }
            }
        }
        else
        {
            // Order matters: CombineSprite treats index 0 as pattern, 1 as core and 2 as frame.
            // The key is spelled "pattren" in every setting dictionary.
            Sprite[] sprite = new Sprite[3];
            sprite[0] = GetSprite((string)emblemData["pattren"]);
            sprite[1] = GetSprite((string)emblemData["core"]);
            sprite[2] = GetSprite((string)emblemData["frame"]);

            Color[] color = new Color[3];

            color[0] = (Color)Util.IntToColor(System.Convert.ToInt32(emblemData["pattren_color"]));
            color[1] = (Color)Util.IntToColor(System.Convert.ToInt32(emblemData["core_color"]));
            color[2] = (Color)Util.IntToColor(System.Convert.ToInt32(emblemData["frame_color"]));


            // At most three letters are kept. Letters are drawn only when their count equals the
            // number of positions. For example, "ABCD" with three positions is cut to "ABC" and
            // drawn, while "AB" with three positions draws no text.
            string logogram = (string)emblemData["logogram"];
            if (logogram.Length > 3)
            {
                logogram = logogram.Substring(0, 3);
            }

            List<object> logogramPos = (List<object>)emblemData["logogramPos"];

            Sprite[] textSprite;
            Vector2[] textPos;
            if(logogram.Length == 0  || logogram.Length != logogramPos.Count)
            {
                //택스트 곱하지 않음
                textSprite = null;
                textPos = null;
            }
            else
            {
                textSprite = new Sprite[logogram.Length];
                textPos = new Vector2[logogramPos.Count];

                for (int i = 0; i < logogram.Length; ++i)
                {
                    // Each letter sprite is looked up by the single character, and each position
                    // string such as "90,0" is split on ','.
                    textSprite[i] = GetSprite(logogram[i].ToString());
                    textPos[i] = Util.StringToVector2((string)logogramPos[i], ',');
                }
            }

            if (!Directory.Exists(DLCManager.DataSavePath + "/GuildEmblem"))
            {
                Directory.CreateDirectory(DLCManager.DataSavePath + "/GuildEmblem");
            }

            Texture2D mergeTex;
            // A composition error, such as a part sprite that is missing, reports null and ends
            // the coroutine without saving anything.
            try
            {
                mergeTex = CombineSprite(sprite, color, textSprite, textPos);
            }
            catch (Exception e)
            {
                TwitchyDebug.Log("LoadImageEnumerator combine error:" + e.Message);
                callback(null);
                yield break;
            }

            // TEMP is never saved or versioned, so with emblemData it is composed on every load.
            // Other ids are scaled to 128x128, saved as PNG and given a version so the next load
            // reads the file.
            if (justFilename != "TEMP")
            {
                TextureScale.Bilinear(mergeTex, 128, 128);
                var pic = mergeTex.EncodeToPNG();
                DLCManager.SaveFile(pic, "GuildEmblem/" + justFilename + ".png");
                GameLocalSaveManager.AddEmblemVersion(justFilename, var);
            }

            callback(mergeTex);
        }
    }

    /// <summary>
    /// Standard "over" blending. Output alpha is top.a + (1 - top.a) * bot.a, and colour is
    /// weighted by each alpha. For example, half-transparent red over opaque blue gives alpha 1 and
    /// a half red, half blue mix. When both alphas are 0 the division is by zero.
    /// </summary>
    private Color AlphaBlend(Color bot, Color top)
    {
        float bottomSimulatedAlpha = 1.0f - top.a;
        float rAlpha = top.a + bottomSimulatedAlpha * bot.a;

        Color rColor = (top * top.a + bot * bot.a * bottomSimulatedAlpha) / rAlpha;
        rColor.a = rAlpha;

        return rColor;
    }

    /// <summary>
    /// Walks the output pixels by linear index: column is x % width and row is x / width, counting
    /// rows upward from the bottom as GetPixels returns them. Where the mask alpha is 0 the pixel
    /// stays clear; elsewhere the three parts are layered over the mask colour.
    /// </summary>
    private Texture2D CombineSprite(Sprite[] sprites, Color[] colors, Sprite[] textSprites, Vector2[] textpos)
    {
        System.DateTime start = System.DateTime.UtcNow;
        Texture2D tex2D = new Texture2D((int)frameSp.texture.width, (int)frameSp.texture.height, TextureFormat.ARGB32, false);
        Color[] pixels2 = tex2D.GetPixels();
        Color[] framePixels = frameSp.texture.GetPixels();
        Color[] maskPixels = maskSp.texture.GetPixels();
        for (int x = 0; x < pixels2.Length; x++)
        {
            Color color = pixels2[x];

            int pixelWidth = x % tex2D.width;
            int pixelHeight = x / tex2D.width;

            Color frameColor = Color.clear;
            // frameColor is always Color.clear here, so only the mask alpha decides this branch.
            if (maskPixels[x].a == 0 || frameColor.a == 1)
            {
                pixels2[x] = frameColor;
            }
            else
            {
                // Each part is placed with its lower-left corner at the offset. For example, a
                // pattern 128 pixels wide starting at x = 58 covers columns 58 to 185, and pixel
                // (60, 70) samples pattern pixel (2, 6).
                Vector2 PatternOffset = new Vector2(58, 64);
                Vector2 CoreOffset = new Vector2(92, 96);
                Vector2 FrameOffset = new Vector2(58, 64);

                Color patternColor = Color.clear;
                if (pixelHeight >= PatternOffset.y && pixelWidth >= PatternOffset.x && pixelHeight < sprites[0].texture.height + PatternOffset.y && pixelWidth < sprites[0].texture.width + PatternOffset.x)
                {
                    patternColor = sprites[0].texture.GetPixel(pixelWidth - (int)PatternOffset.x, pixelHeight - (int)PatternOffset.y);
                }
                Color coreColor = Color.clear;
                if (pixelHeight >= CoreOffset.y && pixelWidth >= CoreOffset.x && pixelHeight < sprites[1].texture.height + CoreOffset.y && pixelWidth < sprites[1].texture.width + CoreOffset.x)
                {
                    coreColor = sprites[1].texture.GetPixel(pixelWidth - (int)CoreOffset.x, pixelHeight - (int)CoreOffset.y);
                }
                Color outlineColor = Color.clear;
                if (pixelHeight >= FrameOffset.y && pixelWidth >= FrameOffset.x && pixelHeight < sprites[2].texture.height + FrameOffset.y && pixelWidth < sprites[2].texture.width + FrameOffset.x)
                {
                    outlineColor = sprites[2].texture.GetPixel(pixelWidth - (int)FrameOffset.x, pixelHeight - (int)FrameOffset.y);
                }

                Color color1 = maskPixels[x];
                // Outline sits on top, then core, then pattern, then the mask colour. Each part is
                // tinted by its colour and weighted by its own alpha times (1 - alpha) of every
                // layer above it. The mask shows through by the product of all three
                // transparencies.
                Color color2 = color1 * (1.0f - patternColor.a) * (1.0f - coreColor.a) * (1 - outlineColor.a) + colors[0] * patternColor * patternColor.a * (1.0f - coreColor.a) * (1.0f - outlineColor.a) + colors[1] * coreColor * coreColor.a * (1.0f - outlineColor.a) + colors[2] * outlineColor * outlineColor.a;
                pixels2[x] = color2;
            }

            //logogram
            Color textColor = Color.clear;

            // When letters overlap, the last one covering the pixel wins. Letters are drawn even
            // where the mask is transparent.
            if (textSprites != null)
            {
                for (int i = 0; i < textSprites.Length; ++i)
                {
                    if (pixelHeight >= textpos[i].y && pixelWidth >= textpos[i].x && pixelHeight < textSprites[i].texture.height + textpos[i].y && pixelWidth < textSprites[i].texture.width + textpos[i].x)
                    {
                        textColor = textSprites[i].texture.GetPixel(pixelWidth - (int)textpos[i].x, pixelHeight - (int)textpos[i].y);
                    }
                }
            }

            if (textColor.a != 0.0f)
            {
                // The text colour is added on top of the scaled pixel. Alpha 1 replaces the pixel
                // with the text colour, and alpha 0 skips the step.
                pixels2[x] = pixels2[x] * (1.0f - textColor.a) + textColor;
            }
        }

        // Apply uploads the changed pixels so the texture can be drawn and encoded.
        tex2D.SetPixels(pixels2);
        tex2D.Apply();

        return tex2D;
    }

    /// <summary>
    /// Needs Initialize to have filled the name lists. Random.Range with ints excludes the upper
    /// bound, hence the + 1 so colours span 0 to 0xFFFFFF inclusive. The code picks three letters
    /// from 36 characters and uses fixed positions and version 1.
    /// </summary>
    public static Dictionary<string,object> CreateRandomEmblemSetting()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        dict["frame"] = EmblemManager.instance.frameNameList[UnityEngine.Random.Range(0, EmblemManager.instance.frameNameList.Length)];
        dict["frame_color"] = UnityEngine.Random.Range(0, 0xFFFFFF + 1);

        dict["pattren"] = EmblemManager.instance.patternNameList[UnityEngine.Random.Range(0, EmblemManager.instance.patternNameList.Length)];
        dict["pattren_color"] = UnityEngine.Random.Range(0, 0xFFFFFF + 1);

        dict["core"] = EmblemManager.instance.coreNameList[UnityEngine.Random.Range(0, EmblemManager.instance.coreNameList.Length)];
        dict["core_color"] = UnityEngine.Random.Range(0, 0xFFFFFF + 1);

        string logogram = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        //랜덤 문자 3자리
        dict["logogram"] = string.Empty + logogram[UnityEngine.Random.Range(0, logogram.Length)] + logogram[UnityEngine.Random.Range(0, logogram.Length)] + logogram[UnityEngine.Random.Range(0, logogram.Length)];
        dict["logogramPos"] = new List<object>() { "28,0", "90,0", "158,0" };
        //버전 번호
        dict["version"] = 1;

        return dict;
    }

    /// <summary>
    /// Compares parts, colours and logogram, but not logogramPos or version. A missing key throws
    /// instead of returning false.
    /// </summary>
    public static bool CompareEmblemSetting(Dictionary<string, object> leftDict, Dictionary<string, object> rightData)
    {
        if ((string)leftDict["frame"] != (string)rightData["frame"])
            return false;
        // ToString makes the same number match whatever numeric type the JSON parser gave it; for
        // example, int 255 and long 255 both give "255".
        if (leftDict["frame_color"].ToString() != rightData["frame_color"].ToString())//레거시 색상 오류 수정
            return false;
        if ((string)leftDict["pattren"] != (string)rightData["pattren"])
            return false;
        if (leftDict["pattren_color"].ToString() != rightData["pattren_color"].ToString())//레거시 색상 오류 수정
            return false;
        if ((string)leftDict["core"] != (string)rightData["core"])
            return false;
        if (leftDict["core_color"].ToString() != rightData["core_color"].ToString())//레거시 색상 오류 수정
            return false;
        if ((string)leftDict["logogram"] != (string)rightData["logogram"])
            return false;

        return true;
    }
}
