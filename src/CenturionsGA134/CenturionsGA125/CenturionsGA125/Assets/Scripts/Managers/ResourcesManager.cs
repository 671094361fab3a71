/*
 * Loads and caches shared game resources that DLCManager downloads: part and sticker descriptions
 * parsed from JSON in a resource bundle, plus meshes, textures, materials and icon sprites, each
 * keyed by name. Initialize must run first, because it creates the caches and loads the resource
 * data, and it sets the initialized flag only on success. Part loading chains three steps through
 * callbacks: the mesh, then the material (which fetches its texture), then the reference points,
 * and it falls back to an empty Parts3DRes when the mesh or material fails. Meshes and materials
 * carry reference counts, and a release to zero only queues the name until RemoveMaterials
 * destroys it. Icons come from sprite-list bundles whose sprites are merged into one dictionary,
 * and concurrent requests for the same bundle share one download.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using Twitchy;


/// <summary>
/// Every static member works through the singleton instance, and many of them use its dictionaries
/// without null checks, so Initialize must have created those dictionaries before they are called.
/// </summary>
public class ResourcesManager : TwitchySingleton<ResourcesManager>
{
    /// <summary>
    /// Bundle read once by LoadResourcesData; the two names below are text assets inside it.
    /// </summary>
    public static string resDataAssetName = "resData.unity3d";
    public static string partsResDataTxtFile = "PartsResData";
	public static string sprtieResDataTxtFile = "SpriteResData";
	/// <summary>
	/// Base names of icon bundles; LoadIconAsset appends ".unity3d" when it downloads them.
	/// </summary>
	public static string avatarIconAssetName = "avataricon";
	public static string materialIconAssetName = "materialicon";
	public static string drawticketAssetName = "drawticketicon";
	public static string currencyPackageIconAssetName = "currencypackageicon";

    /// <summary>
    /// Keyed by each part's "id" field, and rebuilt from scratch every time DeserializeCarResDict
    /// runs.
    /// </summary>
    private Dictionary<string, PartsResData> _allPartsResDict;
	/// <summary>
	/// The outer key is the sticker target (the body id); the inner key is the sticker's texture
	/// name.
	/// </summary>
	private Dictionary<string, Dictionary<string, StickerResData>> _allStickerResDict;
	/// <summary>
	/// Filled by AddNewMesh and emptied only through the removal queue that RemoveMaterials drains.
	/// </summary>
	private Dictionary<string, Mesh> _shareMeshDict;
	/// <summary>
	/// One entry can back both sprites and materials, so RemoveSprite destroys a texture that a
	/// cached material may also reference.
	/// </summary>
	private Dictionary<string, Texture2D> _shareTexture2DDict;
	/// <summary>
	/// Keyed by texture name (see AddNewMaterial), not by shader name; the reference count lives
	/// inside MaterialRef.
	/// </summary>
	private Dictionary<string, MaterialRef> _shareMaterialDict;
	/// <summary>
	/// A flat map of sprite keys across all loaded icon bundles; a key found in two bundles holds
	/// the sprite from the bundle loaded last.
	/// </summary>
	private Dictionary<string, Sprite> _preloadIconDataDict;
	/// <summary>
	/// Bundle name mapped to the loaded bundle; used to skip repeat loads and to unload the bundle
	/// later.
	/// </summary>
	private Dictionary<string, AssetBundle> _preloadIconListDict;
	private bool _initialized;
	/// <summary>
	/// Mesh reference counts are kept here, apart from the cache, because Mesh has no count field
	/// of its own.
	/// </summary>
	private Dictionary<string, int> _meshRefCountDict;

	/// <summary>
	/// Names waiting to be destroyed by RemoveMaterials; a Retain call takes a name back out of its
	/// queue.
	/// </summary>
	[SerializeField]
	private List<string> _removeMaterialList;
	[SerializeField]
	private List<string> _removeMeshList;
	/// <summary>
	/// Set by GetAvatarSprite when player is true and used for the "PLAYER" alias.
	/// </summary>
	private string _playerAvatarId;
	/// <summary>
	/// Reads the instance directly, so it throws when no instance exists, unlike the properties
	/// below, which return null.
	/// </summary>
	public static bool IsInitialized { get { return TwitchySingleton<ResourcesManager>.instance._initialized; } }
    public static Dictionary<string, PartsResData> PartsResDict { get { if (TwitchySingleton<ResourcesManager>.instance != null) return TwitchySingleton<ResourcesManager>.instance._allPartsResDict; return null; } }
	public static Dictionary<string, Dictionary<string, StickerResData>> AllStickerResDict { get { if (TwitchySingleton<ResourcesManager>.instance != null) return TwitchySingleton<ResourcesManager>.instance._allStickerResDict; return null; } }
	public static Dictionary<string,Mesh> ShareMeshDict { get { if (TwitchySingleton<ResourcesManager>.instance != null) return TwitchySingleton<ResourcesManager>.instance._shareMeshDict; return null; } }
	public static Dictionary<string, Texture2D> ShareTexture2DDict { get { if (TwitchySingleton<ResourcesManager>.instance != null) return TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict; return null; } }
	public static Dictionary<string, MaterialRef> ShareMaterialDict { get { if (TwitchySingleton<ResourcesManager>.instance != null) return TwitchySingleton<ResourcesManager>.instance._shareMaterialDict; return null; } }
	public static Dictionary<string, Sprite> PreloadIconDataDict { get { if (TwitchySingleton<ResourcesManager>.instance != null) return TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict; return null; } }
	public static Dictionary<string, AssetBundle> PreloadIconListDict { get { if (TwitchySingleton<ResourcesManager>.instance != null) return TwitchySingleton<ResourcesManager>.instance._preloadIconListDict; return null; } }

	/// <summary>
	/// Once a call has succeeded, later calls report true at once. After a failure, the next call
	/// rebuilds every cache and tries again. Because the flag changes only inside the load
	/// callback, a call made while a load is still pending starts a second load and replaces the
	/// dictionaries.
	/// </summary>
	public static void Initialize(System.Action<bool> callback)
	{
		if (TwitchySingleton<ResourcesManager>.instance._initialized)
		{
			callback(true);
			return;
		}
		TwitchySingleton<ResourcesManager>.instance._shareMeshDict = new Dictionary<string, Mesh>();
		TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict = new Dictionary<string, Texture2D>();
		TwitchySingleton<ResourcesManager>.instance._shareMaterialDict = new Dictionary<string, MaterialRef>();
		TwitchySingleton<ResourcesManager>.instance._meshRefCountDict = new Dictionary<string, int>();
		TwitchySingleton<ResourcesManager>.instance._removeMaterialList = new List<string>();
		TwitchySingleton<ResourcesManager>.instance._removeMeshList = new List<string>();
		TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict = new Dictionary<string, Sprite>();
		TwitchySingleton<ResourcesManager>.instance._preloadIconListDict = new Dictionary<string, AssetBundle>();

		// The flag is set only when the bundle loaded and both text assets were parsed, so the
		// caller sees the same result that the flag records.
		TwitchySingleton<ResourcesManager>.instance.LoadResourcesData(delegate(bool success)
		{
			if (success)
			{
				TwitchySingleton<ResourcesManager>.instance._initialized = true;
			}
			callback(success);
		});
	}
    /// <summary>
    /// The text must hold two bracketed groups: positions first, then rotations, each a
    /// ';'-separated list of ','-separated vectors. For example, "[0,0,1;1,0,0][0,90,0;0,0,0]"
    /// gives two positions and two rotations. If a bracket pair is missing, Substring gets a
    /// negative index and throws.
    /// </summary>
    private static void StringToResPoint(out Vector3[] refPos, out Vector3[] refRot, string text)
    {
		int openParenthesisPos = text.IndexOf('[', 0);
		int closeParenthesisPos = text.IndexOf(']', openParenthesisPos);
		string refPosString = text.Substring(openParenthesisPos + 1, closeParenthesisPos - openParenthesisPos - 1);
		// The search for the second group starts after the first ']', so brackets inside the first
		// group are never read as the second group.
		openParenthesisPos = text.IndexOf('[', closeParenthesisPos);
		closeParenthesisPos = text.IndexOf(']', openParenthesisPos);
		string refRotString = text.Substring(openParenthesisPos + 1, closeParenthesisPos - openParenthesisPos - 1);
		
		string[] refPosSplitedString = refPosString.Split(';');
		refPos = new Vector3[refPosSplitedString.Length];
		for (int i = 0; i < refPosSplitedString.Length; i++)
		{
            refPos[i] = Util.StringToVector3(refPosSplitedString[i], ',');
		}
		string[] refRotSplitedString = refRotString.Split(';');
		refRot = new Vector3[refRotSplitedString.Length];
		for (int i = 0; i < refRotSplitedString.Length; i++)
		{
            refRot[i] = Util.StringToVector3(refRotSplitedString[i], ',');
		}
    }

	/// <summary>
	/// The id must be a key of PartsResDict, otherwise the indexer throws. The result stays empty
	/// unless both the mesh and the material arrive; the reference points are optional and are
	/// filled only when DLCManager returns data.
	/// </summary>
	public static void LoadPartsResource(string id, string textureName, System.Action<Parts3DRes> callback)
    {
		if(string.IsNullOrEmpty(id) || string.IsNullOrEmpty(textureName))
		{
			TwitchyDebug.LogError("Load Parts Resource id null or textureName null");
			callback(new Parts3DRes());
			return;
		}

		// A single object is changed inside the nested callbacks and handed back at whichever step
		// ends the chain.
		Parts3DRes returnValue = new Parts3DRes();

		GetMesh(PartsResDict[id].mesh, delegate(Mesh mesh)
		{
			if(mesh == null)
			{
				callback(returnValue);
			}
			else
			{
				GetMaterial(textureName, PartsResDict[id].material, PartsResDict[id].color, delegate (Material mat)
				{
					if (mat == null)
					{
						callback(returnValue);
					}
					else
					{
						returnValue.mesh = mesh;
                        // GetMesh returns the cached instance, so this renames the shared mesh for
                        // every user of it.
                        returnValue.mesh.name = PartsResDict[id].mesh;
						returnValue.mat = mat;
						returnValue.color = PartsResDict[id].color;

						// ref
						DLCManager.GetDownloadedRef(id, delegate(string strData) 
						{
							if(strData != null)
							{
								StringToResPoint(out returnValue.refPos, out returnValue.refRot, strData);
							}
							callback(returnValue);
						});
					}
				});
			}
		});
    }

	/// <summary>
	/// Uses the part's default texture from the resource data; an unknown id is logged and answered
	/// with an empty result instead of throwing.
	/// </summary>
	public static void LoadPartsResource(string id, System.Action<Parts3DRes> callback)
	{
		if (PartsResDict.ContainsKey(id))
		{
			LoadPartsResource(id, PartsResDict[id].texture, callback);
		}
		else
		{
			TwitchyDebug.LogError("Parts Resource Not Found:" + id);
			callback(new Parts3DRes());
		}
	}

    /// <summary>
    /// Renderer.material returns this renderer's own material instance, so the shader swap affects
    /// only this object.
    /// </summary>
    public static void RefreshShader(GameObject go)
    {
        Material mat = go.GetComponent<MeshRenderer>().material;
        RefreshShader(mat);
    }

    /// <summary>
    /// Looks up the shader again by its own name and reassigns it; if Shader.Find returns null, the
    /// current shader is kept.
    /// </summary>
    public static void RefreshShader(Material m)
    {
        Shader shader = Shader.Find(m.shader.name);

        if (shader != null)
        {
            m.shader = shader;
        }
    }

    /// <summary>
    /// Throws for an unknown id, unlike GetStickerRes, which falls back to an empty value.
    /// </summary>
    public static PartsResData GetPartsRes(string id)
    {
        return PartsResDict[id];
    }

	public static Dictionary<string,StickerResData> GetStickerResList(string bodyId)
	{
		return AllStickerResDict[bodyId];
	}

	/// <summary>
	/// A missing body or a missing sticker is logged and answered with a new, empty StickerResData.
	/// </summary>
	public static StickerResData GetStickerRes(string bodyId, string stickerId)
	{
		if(AllStickerResDict.ContainsKey(bodyId))
		{
			if(AllStickerResDict[bodyId].ContainsKey(stickerId))
			{
				return AllStickerResDict[bodyId][stickerId];
			}
			else
			{
				TwitchyDebug.LogError("Body Sticker Not Found - Body:" + bodyId + " Sticker:" + stickerId);
				return new StickerResData();
			}
		}
		else
		{
			TwitchyDebug.LogError("Sticker Resource Not Found - Body:" + bodyId);
			return new StickerResData();
		}
	}

	/// <summary>
	/// On a cache hit the callback runs synchronously, before GetMesh returns; on a miss it runs
	/// whenever the download finishes.
	/// </summary>
	private static void GetMesh(string meshName, System.Action<Mesh> callback)
	{
		if(TwitchySingleton<ResourcesManager>.instance._shareMeshDict.ContainsKey(meshName))
		{
			callback(TwitchySingleton<ResourcesManager>.instance._shareMeshDict[meshName]);
		}
		else
		{
			AddNewMesh(meshName, callback);
		}
	}

	/// <summary>
	/// If two downloads of the same name overlap, the first one to finish is cached, and both
	/// callers receive that cached mesh; the later mesh is passed to nobody.
	/// </summary>
	private static void AddNewMesh(string meshName, System.Action<Mesh> callback)
	{

		DLCManager.GetDownloadedMesh(meshName, delegate (Mesh mesh)
		{
			if(mesh == null)
			{
				callback(null);
				
			}
			else
			{
				mesh.name = meshName;
				if (!TwitchySingleton<ResourcesManager>.instance._shareMeshDict.ContainsKey(meshName))
				{
					TwitchySingleton<ResourcesManager>.instance._shareMeshDict.Add(meshName, mesh);
				}
				callback(TwitchySingleton<ResourcesManager>.instance._shareMeshDict[meshName]);
			}
		});
	}


	/// <summary>
	/// "PLAYER" is an alias for the id last stored with player set to true. Each call creates a new
	/// Sprite, even when the texture is already cached.
	/// </summary>
	public static void GetAvatarSprite(string avatarId, System.Action<Sprite> callback, bool player = false)
	{
		if(player)
		{
			TwitchySingleton<ResourcesManager>.instance._playerAvatarId = avatarId;
		}
		if(avatarId == "PLAYER")
		{
			GetSprite(TwitchySingleton<ResourcesManager>.instance._playerAvatarId, callback);
		}
		else
		{
			GetSprite(avatarId, callback);
		}
	}

	public static void GetTrackMiniMapSprite(string trackId, System.Action<Sprite> callback)
	{
		GetSprite(trackId, callback);
	}

	/// <summary>
	/// Destroys both the sprite and its cached texture, so any other sprite or material built on
	/// that texture loses it as well.
	/// </summary>
	public static void RemoveSprite(Sprite target)
	{
		if(target == null)
		{
			return;
		}
		string texName = target.texture.name;
		RemoveTexture(texName);
		Object.Destroy(target);
	}

	/// <summary>
	/// Wraps the whole texture with a centred pivot at 100 pixels per unit; each call returns a new
	/// Sprite that the caller owns and can pass to RemoveSprite.
	/// </summary>
	public static void GetSprite(string texName, System.Action<Sprite> callback)
	{
		GetTexture(texName, delegate(Texture2D tex)
		{
			if(tex == null)
			{
				callback(null);
				return ;
			}
			Rect rect = new Rect(0, 0, tex.width, tex.height);
			Sprite sp = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), 100);
			callback(sp);
		});
	}

	/// <summary>
	/// Loads one name at a time and starts the next only after the previous callback. For three
	/// names from index 0, loadCallback gets 0, 1 and 2 in order, then endCallback runs. Failed
	/// loads still report a null sprite, and an empty array goes straight to endCallback.
	/// </summary>
	public static void GetSprites(int index, string[] texNames, System.Action<int, Sprite> loadCallback, System.Action endCallback)
	{
		if(index >= texNames.Length)
		{
			endCallback();
			return;
		}
		GetSprite(texNames[index], delegate(Sprite sp)
		{
			loadCallback(index, sp);
			GetSprites(index+1, texNames, loadCallback, endCallback);
		});
	}

	
	private static void GetTexture(string texName, System.Action<Texture2D> callback)
    {
		if(TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict.ContainsKey(texName))
		{
			callback(TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict[texName]);
		}
		else
		{
			AddNewTexture(texName, callback);
		}
    }

	/// <summary>
	/// Unknown names are ignored; the texture is destroyed as well as dropped from the cache.
	/// </summary>
	private static void RemoveTexture(string texName)
	{
		if(TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict.ContainsKey(texName))
		{
			Object.Destroy(TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict[texName]);
			TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict.Remove(texName);
		}
	}

	/// <summary>
	/// Handles overlapping downloads the same way as AddNewMesh: the first texture cached wins, and
	/// it is renamed to the requested name before it is stored.
	/// </summary>
	private static void AddNewTexture(string texName, System.Action<Texture2D> callback)
	{
		DLCManager.GetDownloadedTexture(texName, delegate(Texture2D tex)
		{
			if(tex == null)
			{
				callback(null);
				return;
			}
			tex.name = texName;
			if (!TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict.ContainsKey(texName))
			{
				TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict.Add(texName, tex);
			}
			callback(TwitchySingleton<ResourcesManager>.instance._shareTexture2DDict[texName]);
		});
	}

	/// <summary>
	/// Only meshes already in the cache are counted. The first Retain sets the count to 1; later
	/// ones add 1 and cancel any pending removal.
	/// </summary>
	public static void RetainMesh(string meshName)
	{
		if (!string.IsNullOrEmpty(meshName) && TwitchySingleton<ResourcesManager>.instance._shareMeshDict.ContainsKey(meshName))
		{
			if (TwitchySingleton<ResourcesManager>.instance._meshRefCountDict.ContainsKey(meshName))
			{
				TwitchySingleton<ResourcesManager>.instance._meshRefCountDict[meshName]++;
				TwitchySingleton<ResourcesManager>.instance._removeMeshList.Remove(meshName);
			}
			else
			{
				TwitchySingleton<ResourcesManager>.instance._meshRefCountDict.Add(meshName, 1);
			}
		}
	}

	/// <summary>
	/// At zero or below the name is queued once, and the mesh stays usable until RemoveMaterials
	/// runs. For example, retained twice and released twice, the count goes 2, 1, 0 and the name is
	/// queued on the second release.
	/// </summary>
	public static void ReleaseMesh(string meshName)
	{
		if (!string.IsNullOrEmpty(meshName) && TwitchySingleton<ResourcesManager>.instance._shareMeshDict.ContainsKey(meshName)
			&& TwitchySingleton<ResourcesManager>.instance._meshRefCountDict.ContainsKey(meshName))
		{
			TwitchySingleton<ResourcesManager>.instance._meshRefCountDict[meshName]--;
			if (TwitchySingleton<ResourcesManager>.instance._meshRefCountDict[meshName] <= 0)
			{
				if (!TwitchySingleton<ResourcesManager>.instance._removeMeshList.Contains(meshName))
				{
					TwitchySingleton<ResourcesManager>.instance._removeMeshList.Add(meshName);
				}
			}
		}
	}

	/// <summary>
	/// The name is the material cache key, which is the texture name that GetMaterial was given.
	/// </summary>
	public static void RetainMaterial(string matName)
	{
		if (!string.IsNullOrEmpty(matName) && TwitchySingleton<ResourcesManager>.instance._shareMaterialDict.ContainsKey(matName))
		{
			TwitchySingleton<ResourcesManager>.instance._shareMaterialDict[matName].refCount++;
			TwitchySingleton<ResourcesManager>.instance._removeMaterialList.Remove(matName);
		}
	}

	/// <summary>
	/// Like ReleaseMesh, except the count lives in MaterialRef; the material survives until
	/// RemoveMaterials.
	/// </summary>
	public static void ReleaseMaterial(string matName)
	{
		if (!string.IsNullOrEmpty(matName) && TwitchySingleton<ResourcesManager>.instance._shareMaterialDict.ContainsKey(matName))
		{
			TwitchySingleton<ResourcesManager>.instance._shareMaterialDict[matName].refCount--;
			if (TwitchySingleton<ResourcesManager>.instance._shareMaterialDict[matName].refCount <= 0)
			{
				if (!TwitchySingleton<ResourcesManager>.instance._removeMaterialList.Contains(matName))
				{
					TwitchySingleton<ResourcesManager>.instance._removeMaterialList.Add(matName);
				}
			}
		}
	}

    /// <summary>
    /// The cache is keyed by texName alone, so a later request with the same texture but a
    /// different shader or colour gets the first cached material.
    /// </summary>
    public static void GetMaterial(string texName, string matName, Color matClolor, System.Action<Material> callback)
    {
		if (TwitchySingleton<ResourcesManager>.instance._shareMaterialDict.ContainsKey(texName))
		{
			callback(TwitchySingleton<ResourcesManager>.instance._shareMaterialDict[texName].material);
			return;
		}
		else
		{
			AddNewMaterial(texName, matName, matClolor, callback);
		}
    }

	/// <summary>
	/// Materials are drained before meshes. The material queue holds cache keys, which are texture
	/// names, so the matching shared texture is destroyed together with each material.
	/// </summary>
	public static void RemoveMaterials()
	{
		while (TwitchySingleton<ResourcesManager>.instance._removeMaterialList.Count != 0)
		{
			string matName = TwitchySingleton<ResourcesManager>.instance._removeMaterialList[0];
			
			RemoveTexture(matName);
			Object.Destroy(TwitchySingleton<ResourcesManager>.instance._shareMaterialDict[matName].material);
			TwitchySingleton<ResourcesManager>.instance._shareMaterialDict.Remove(matName);
			TwitchySingleton<ResourcesManager>.instance._removeMaterialList.RemoveAt(0);
		}
		while (TwitchySingleton<ResourcesManager>.instance._removeMeshList.Count != 0)
		{
			string meshName = TwitchySingleton<ResourcesManager>.instance._removeMeshList[0];
			Object.Destroy(TwitchySingleton<ResourcesManager>.instance._shareMeshDict[meshName]);
			TwitchySingleton<ResourcesManager>.instance._shareMeshDict.Remove(meshName);
			TwitchySingleton<ResourcesManager>.instance._removeMeshList.RemoveAt(0);
		}
	}

    /// <summary>
    /// The material is built before the texture arrives; if the texture fails, the material is
    /// never cached and the callback gets null.
    /// </summary>
    private static void AddNewMaterial(string texName, string matName, Color matClolor, System.Action<Material> callback)
    {
		// matName is passed to Shader.Find, so it must be a shader name.
		Material mat = new Material(Shader.Find(matName));
		mat.color = matClolor;
		mat.name = texName;

		GetTexture(texName, delegate(Texture2D tex)
		{
			if(tex == null)
			{
				callback(null);
				return;
			}
			mat.mainTexture = tex;
			// If an overlapping request cached a material first, this caller receives that one
			// instead of the material just built.
			if (!TwitchySingleton<ResourcesManager>.instance._shareMaterialDict.ContainsKey(texName))
			{
				TwitchySingleton<ResourcesManager>.instance._shareMaterialDict.Add(texName, new MaterialRef(mat));
			}
			callback(TwitchySingleton<ResourcesManager>.instance._shareMaterialDict[texName].material);
		});
    }


	// ============================ 공유Icon Sprite Start =================================
	public static void GetIcon(string id, System.Action<Sprite> callback)
	{
		// Reads only the preloaded dictionary and never starts a download, so the owning bundle
		// must already be loaded; a missing key gives null. The callback runs synchronously.
		string key = id;
		if (TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict != null &&
			TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict.ContainsKey(key))
		{
			callback(TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict[key]);
		}
		else
		{
			callback(null);
		}
	}
	
	public static Sprite GetIcon(string id)
	{
		string key = id;
		if (TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict != null &&
			TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict.ContainsKey(key))
		{
			return TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict[key];
		}
		return null;
	}

	// Loading Icons having same parts type by PartType
	public static void LoadPartsIcon(PartsType type, System.Action<bool> callback)
	{
		// The bundle name is the enum member's name followed by "icon", and LoadIconAsset adds
		// ".unity3d" when downloading.
		string typeName = System.Enum.GetName(typeof(PartsType), type);
		string assetName = typeName + "icon";
		LoadIconAsset(assetName, callback);
	}

	/// <summary>
	/// Does not reset isPartTypesIconsLoaded; UnloadPartIcons wraps this and resets the flag.
	/// </summary>
	private static void unloadPartsIcon(PartsType type)
	{
		string typeName = System.Enum.GetName(typeof(PartsType), type);
		string assetName = typeName + "icon";
		RemoveIconInPreloadDict(assetName);
	}

	public static void LoadIcon (string assetName, System.Action<bool> callback)
	{
		LoadIconAsset (assetName, callback);
	}

	public static void UnloadIcon(string assetName)
	{
		RemoveIconInPreloadDict (assetName);
	}

	// Loading Icon For Avatar(Head + BG + Wing)
	public static void LoadAvatarIcon(System.Action<bool> callback)
	{
		string assetName = avatarIconAssetName;
		LoadIconAsset(assetName, callback);
	}
	
	public static void UnloadAvatarIcon()
	{
		string assetName = avatarIconAssetName;
		RemoveIconInPreloadDict(assetName);
	}

	public static void LoadPackageIcon(System.Action<bool> callback)
	{
		string assetName = currencyPackageIconAssetName;
		LoadIconAsset(assetName, callback);
	}
	
	public static void UnloadPackageIcon()
	{
		string assetName = currencyPackageIconAssetName;
		RemoveIconInPreloadDict(assetName);
	}

	public static void LoadMaterialIcon(System.Action<bool> callback)
	{
		string assetName = materialIconAssetName;
		LoadIconAsset(assetName, callback);
	}

	public static void UnloadMaterialIcon()
	{
		string assetName = materialIconAssetName;
		RemoveIconInPreloadDict(assetName);
	}

	public static void LoadDrawTicketIcon(System.Action<bool> callback)
	{
		string assetName = drawticketAssetName;
		LoadIconAsset(assetName, callback);
	}

	public static void UnloadDrawTicketIcon()
	{
		string assetName = drawticketAssetName;
		RemoveIconInPreloadDict(assetName);
	}

	/// <summary>
	/// Passes straight through to DLCManager; the bundles returned here are not tracked or unloaded
	/// by this class.
	/// </summary>
	public static void GetTrackData(string trackId, System.Action<AssetBundle> callback)
	{
		DLCManager.GetDownloadedTrack(trackId, callback);
	}

	public static void GetDownloadedEnvironment (string environmentId, System.Action<AssetBundle> callback)
	{
		DLCManager.GetDownloadedEnvironment (environmentId, callback);
	}

	// ============================ 공유Icon Sprite End =================================





	private static void LoadIconAsset (string assetName, System.Action<bool> callback)
	{
		// Loading Success -> Need Not Loading
		if(TwitchySingleton<ResourcesManager>.instance._preloadIconListDict.ContainsKey(assetName) &&
			TwitchySingleton<ResourcesManager>.instance._preloadIconListDict[assetName] != null)
		{
			// A key mapped to null counts as not loaded and starts a new download.
			callback(true);
		}
		// Loading Fail
		else
		{
			// Another Call -> Waiting to Stopping Loading
			if(TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary.ContainsKey(assetName))
			{
				// Later callers for the same bundle are chained onto the pending delegate, and
				// every one of them runs when the single download finishes.
				TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary[assetName] += callback;
			}
			// First Call -> Loading
			else
			{
				// The entry is registered before the download starts, so a download that completes
				// synchronously still finds it.
				TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary.Add(assetName, callback);
				DLCManager.GetDownloadedAssetBundle(assetName + ".unity3d", delegate(string errorMsg, AssetBundle asset)
				{
					// Loading Success -> Generate New Dictionary Containing Sprites
					if(string.IsNullOrEmpty(errorMsg))
					{
						AddIconToPreloadDict(assetName, asset);
						
						// OnComplete
						if(TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary.ContainsKey(assetName))
						{
							// The whole chain is called with the result, then the entry is
							// removed, so a later request after a failure starts a fresh download.
							TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary[assetName](true);
							TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary[assetName] = null;
							TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary.Remove(assetName);
						}
					}
					else if(TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary.ContainsKey(assetName))
					{
						TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary[assetName](false);
						TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary[assetName] = null;
						TwitchySingleton<ResourcesManager>.instance.loadIconCallbackDictionary.Remove(assetName);
					}
				});
			}
		}
	}

	/// <summary>
	/// Each sprite key from this bundle replaces any earlier entry. For example, if bundles A and B
	/// both hold key k, loading B after A makes GetIcon(k) return B's sprite, and unloading either
	/// bundle removes k.
	/// </summary>
	private static void AddIconToPreloadDict(string assetName, AssetBundle asset)
	{
		SpriteDataList loaded = (asset.mainAsset as SpriteDataList);

		// Add Sprite to Sprite Dictionary
		foreach(string key in loaded.Keys)
		{
			// Work again by next loading
			if(TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict.ContainsKey(key))
			{
				TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict.Remove(key);
			}

			// Sprite include in SpriteList(asset) are not unload(AssetBundle.Unload(false))
			TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict.Add(key, loaded.Get(key));
		}
		
		// Work again by next loading
		if(TwitchySingleton<ResourcesManager>.instance._preloadIconListDict.ContainsKey(assetName))
		{
			TwitchySingleton<ResourcesManager>.instance._preloadIconListDict.Remove(assetName);
		}
		// Add AssetBundle to use unload
		TwitchySingleton<ResourcesManager>.instance._preloadIconListDict[assetName] = asset;
        // Particle Transperant not work when using AssetBundle.Unload()
        Resources.UnloadAsset(loaded);
	}

	/// <summary>
	/// Removes every key the bundle lists, even keys that another bundle supplied later.
	/// Unload(true) also destroys the sprites that were already handed out.
	/// </summary>
	private static void RemoveIconInPreloadDict(string assetName)
	{
		// Contain Asset Bundle List
		if(TwitchySingleton<ResourcesManager>.instance._preloadIconListDict.ContainsKey(assetName))
		{
			// GetContainedSprites
			SpriteDataList sdl = (TwitchySingleton<ResourcesManager>.instance._preloadIconListDict[assetName].mainAsset as SpriteDataList);
			// The keys are copied into a list before the dictionary entries are removed.
			List<string> keys = new List<string>(sdl.Keys);

			// Remove Container Sprites
			for(int i=0;i<keys.Count;i++)
			{
				string key = keys[i];
				if(TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict.ContainsKey(key))
				{
					TwitchySingleton<ResourcesManager>.instance._preloadIconDataDict.Remove(key);
				}
			}

			// Release AssetBundle Itself
			if(TwitchySingleton<ResourcesManager>.instance._preloadIconListDict[assetName] != null)
			{
				TwitchySingleton<ResourcesManager>.instance._preloadIconListDict[assetName].Unload(true);
			}
			TwitchySingleton<ResourcesManager>.instance._preloadIconListDict.Remove(assetName);
		}
	}
	
	/// <summary>
	/// The bundle names are copied first because RemoveIconInPreloadDict changes the dictionary.
	/// Ignore names that are not loaded have no effect.
	/// </summary>
	public static void UnloadAllIconAssets(params string[] ignoreAssetNames)
	{
		List<string> assetNames = new List<string>(TwitchySingleton<ResourcesManager>.instance._preloadIconListDict.Keys);
		// Remove Ignore Assets
		foreach(string ignoreAssetName in ignoreAssetNames)
		{
			assetNames.Remove(ignoreAssetName);
		}
		
		// Remove All Assets
		while(assetNames.Count != 0)
		{
			RemoveIconInPreloadDict(assetNames[0]);
			assetNames.RemoveAt(0);
		}
	}
	private void LoadIconList(System.Action callback)
    {

    }

    /// <summary>
    /// Both text assets are parsed before Unload(true) frees the bundle; after that only the parsed
    /// dictionaries remain.
    /// </summary>
    private void LoadResourcesData(System.Action<bool> callback)
    {
        DLCManager.GetDownloadedAssetBundle(resDataAssetName, delegate(string errorMsg, AssetBundle asset)
		{
        	if(string.IsNullOrEmpty(errorMsg))
			{
				TextAsset carResData = asset.LoadAsset(partsResDataTxtFile) as TextAsset;
        		DeserializeCarResDict(carResData.text);

				carResData = asset.LoadAsset(sprtieResDataTxtFile) as TextAsset;
				DeserializeSpriteResDict(carResData.text);

				asset.Unload(true);
				callback(true);
			}
			else
			{
				callback(false);
			}
		});
    }

	void DeserializeSpriteResDict(string jsonString)
	{
	}

    /// <summary>
    /// Expects a top-level object with a "parts" map, whose entries have id, mesh, material,
    /// texture and an integer color, and a "stickers" map. Entries are keyed by their inner "id",
    /// so a duplicate id throws on Add. Convert.ToInt32 accepts whatever numeric type the JSON
    /// parser produced.
    /// </summary>
    void DeserializeCarResDict(string jsonString)
    {
        _allPartsResDict = new Dictionary<string, PartsResData>();
        Dictionary<string, object> dicPartsList = Json.Deserialize(jsonString) as Dictionary<string, object>;

        Dictionary<string, object> dicParts = dicPartsList["parts"] as Dictionary<string, object>;
        foreach (KeyValuePair<string, object> pair in dicParts)
        {
            Dictionary<string, object> d = pair.Value as Dictionary<string, object>;
            PartsResData data = new PartsResData();
            data.id = (string)d["id"];
            data.mesh = (string)d["mesh"];
            data.material = (string)d["material"];
            data.texture = (string)d["texture"];
            data.color = (Color)Util.IntToColor(System.Convert.ToInt32(d["color"]));
            _allPartsResDict.Add(data.id, data);
        }

		DeserializeStickerResDict(dicPartsList["stickers"] as Dictionary<string, object>);
    }

	/// <summary>
	/// Each body id maps to a list of {texture, color} entries. The sticker id is the texture name,
	/// so two stickers with the same texture under one body throw on Add.
	/// </summary>
	void DeserializeStickerResDict(Dictionary<string,object> stickerResDict)
	{
		_allStickerResDict = new Dictionary<string, Dictionary<string, StickerResData>>();
		foreach(KeyValuePair<string, object> pair in stickerResDict)
		{
			List<object> list = pair.Value as List<object>;
			
			foreach(object stickerMap in list)
			{
				Dictionary<string,object> d = stickerMap as Dictionary<string, object>;
				StickerResData data = new StickerResData();
				data.texture = (string)d["texture"];
				data.id = data.texture;
				data.color = (Color)Util.IntToColor(System.Convert.ToInt32(d["color"]));
				data.target = pair.Key;

				// The else branch creates a body's inner dictionary when its first sticker is
				// read.
				if(_allStickerResDict.ContainsKey(data.target))
				{
					_allStickerResDict[data.target].Add(data.id,data);
				}
				else
				{
					Dictionary<string, StickerResData> newDict = new Dictionary<string, StickerResData>();
					newDict.Add(data.id, data);
					_allStickerResDict.Add(data.target, newDict);
				}
			}
		}
	}

	/// <summary>
	/// These three arrays are indexed by casting PartsType to int and are sized in Set by the
	/// number of enum values, so the values must run from 0 to count-1.
	/// </summary>
	protected bool[] isPartTypesIconsLoaded;

	protected bool[] isPartTypesIconsLoading;

	protected System.Action[] partTypesLoadedCallback;

	/// <summary>
	/// Bundle name mapped to the combined callbacks of the callers waiting on that download.
	/// </summary>
	Dictionary<string, System.Action<bool>> loadIconCallbackDictionary = new Dictionary<string, System.Action<bool>>();

	protected void Awake()
	{
		EstablishTwitchySingleton(this);

		ReportSet();
	}


	/// <summary>
	/// When loading ends, the result is recorded, the queued waiters run and are cleared, and then
	/// this request's own callback runs. A failure leaves the loaded flag false, so the next
	/// request tries again.
	/// </summary>
	protected void loadingPartsTypeIcon(PartsType _partType, System.Action _callback)
	{
		isPartTypesIconsLoading[(int)_partType] = true;

		System.Action<bool> loadingIconPartsCallback = delegate(bool success)
		{
			isPartTypesIconsLoaded[(int)_partType] = success;
			isPartTypesIconsLoading[(int)_partType] = false;

			if(partTypesLoadedCallback[(int)_partType] != null)
			{
				partTypesLoadedCallback[(int)_partType]();
			}

			partTypesLoadedCallback[(int)_partType] = null;


			if(_callback != null)
			{
				_callback();
			}
		};

		LoadPartsIcon(_partType, loadingIconPartsCallback);
	}

	protected override void Set ()
	{
		base.Set ();

		// Sized by the number of enum values so that every PartsType has a slot for its flags and
		// callbacks.
		int partsTypeCount = System.Enum.GetValues(typeof(PartsType)).Length;

		isPartTypesIconsLoaded = new bool[partsTypeCount];

		isPartTypesIconsLoading = new bool[partsTypeCount];

		partTypesLoadedCallback = new System.Action[partsTypeCount];

		for(int i = 0 ; i < isPartTypesIconsLoaded.Length ; ++ i)
		{
			isPartTypesIconsLoaded[i] = false;
			isPartTypesIconsLoading[i] = false;
			partTypesLoadedCallback[i] = null;
		}
	}

	/// <summary>
	/// A type already loaded answers at once, a type being loaded queues the caller, and any other
	/// type starts loading.
	/// </summary>
	public static void CheckgateLoadPartIcons(PartsType partType, System.Action _callback)
	{
		if(TwitchySingleton<ResourcesManager>.instance.isPartTypesIconsLoaded[(int)partType])
		{
			if(_callback != null)
			{
				_callback();
			}
			return;
		}

		// The flag makes sure _callback runs at most once, even if the delegate is reached by more
		// than one path.
		bool isCallbackCalled = false;

		System.Action delayedCallback = delegate() 
		{
			if(isCallbackCalled)
				return;

			isCallbackCalled = true;

			if(_callback != null)
			{
				_callback();
			}
		};

		if(TwitchySingleton<ResourcesManager>.instance.isPartTypesIconsLoading[(int)partType])
		{
			//이미 해당 Parts icon을 로딩 중에 있는데 또 다른 요청에 의해서 로딩 부하를 발생시키지 않도록.
			//기존의 로딩이 완료되고 난 뒤에 이 요청하엿던 Callback도 수행 시킨다
			TwitchySingleton<ResourcesManager>.instance.partTypesLoadedCallback[(int)partType] += delayedCallback;
		}
		else
		{
			TwitchySingleton<ResourcesManager>.instance.loadingPartsTypeIcon(partType, delayedCallback);
		}
	}

	//Parts icon을 사용하지 않게 되면 메모리에 계속 남아있는 Parts icon중 해당 Parts icon에 대해서 Release시킨다.
	//다시금 해당 Scene들어가면 CheckgateLoadPartIcons를 사용해서 다시 로딩을 한다
	public static void UnloadPartIcons(PartsType partType)
	{
		// The loaded flag is reset only when the bundle was actually loaded, so the next
		// CheckgateLoadPartIcons downloads it again.
		string typeName = System.Enum.GetName(typeof(PartsType), partType);
		string assetName = typeName + "icon";
		if(TwitchySingleton<ResourcesManager>.instance._preloadIconListDict.ContainsKey(assetName))
		{
			unloadPartsIcon(partType);
			TwitchySingleton<ResourcesManager>.instance.isPartTypesIconsLoaded[(int)partType] = false;
		}
	}

	/// <summary>
	/// Only the icon bundles are unloaded here; cached meshes, textures and materials are left as
	/// they are.
	/// </summary>
	void OnDestroy()
	{
		if(_preloadIconListDict != null)
		{
			List<string> keyList = new List<string>(_preloadIconListDict.Keys);

			for(int i = 0 ; i < keyList.Count ; ++ i)
			{
				AssetBundle bundle = _preloadIconListDict[keyList[i]];
				if(bundle != null)
				{
					bundle.Unload(true);
				}
			}
			_preloadIconListDict.Clear();
		}
	}
}
