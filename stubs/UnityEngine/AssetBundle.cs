// Stand-in for UnityEngine's AssetBundle: a bundle is a zip of plain files. A text file loads as a TextAsset,
// a .prefab (the JSON format of Prefab.cs) as a GameObject, an .asset (JSON: "type" and "fields") as a
// ScriptableObject, and art as a blank placeholder (Texture2D/Sprite with the PNG's size, Mesh, AudioClip).
// As in Unity, an asset is named by its file name without extension, in any case.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public partial class AssetBundle : Object
	{
		static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml" };

		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		AssetBundle() { }

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
			var bundle = LoadFromMemory(File.ReadAllBytes(path));
			if (bundle != null) bundle.name = Path.GetFileNameWithoutExtension(path);
			return bundle;
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			var bundle = new AssetBundle();
			try
			{
				using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
					foreach (var e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						var data = new MemoryStream();
						using (var s = e.Open()) s.CopyTo(data);
						bundle.entries[e.FullName.Replace('\\', '/')] = data.ToArray();
					}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
				return null;
			}
			return bundle;
		}


		// The bundle's main asset: its only file, else the file named as the bundle, else the first file.
		public Object mainAsset
		{
			get
			{
				var key = entries.Keys.Count == 1 ? entries.Keys.First()
					: entries.Keys.FirstOrDefault(k => string.Equals(AssetName(k), name, StringComparison.OrdinalIgnoreCase)) ?? entries.Keys.FirstOrDefault();
				return key == null ? null : Load(key, typeof(Object));
			}
		}

		static string AssetName(string path) { return Path.GetFileNameWithoutExtension(path); }

		string Find(string assetName, Type type)
		{
			var wanted = assetName.Replace('\\', '/');
			var byPath = entries.Keys.Where(k => string.Equals(k, wanted, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.ChangeExtension(k, null), wanted, StringComparison.OrdinalIgnoreCase)
				|| k.EndsWith("/" + wanted, StringComparison.OrdinalIgnoreCase));
			var byName = entries.Keys.Where(k => string.Equals(AssetName(k), Path.GetFileNameWithoutExtension(wanted), StringComparison.OrdinalIgnoreCase));
			return byPath.Concat(byName).FirstOrDefault(k => Fits(k, type));
		}

		static bool Fits(string path, Type type)
		{
			var ext = Path.GetExtension(path).ToLowerInvariant();
			if (type == typeof(Object)) return true;
			if (TextExtensions.Contains(ext)) return type.IsAssignableFrom(typeof(TextAsset));
			if (ext == ".prefab") return type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type);
			if (ext == ".asset") return typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject));
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg") return type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite);
			if (ext == ".wav" || ext == ".ogg" || ext == ".mp3") return type.IsAssignableFrom(typeof(AudioClip));
			if (ext == ".mat") return type.IsAssignableFrom(typeof(Material));
			return type.IsAssignableFrom(typeof(Mesh));
		}

		Object Load(string key, Type type)
		{
			// Each file is loaded once for each type asked, so asking for Texture and then
			// Texture2D gives two objects, and a sprite loaded from a .png holds its own texture
			// rather than the one LoadAsset<Texture2D> returned; in Unity a file's asset is one
			// object whatever type it is asked for.
			var cacheKey = key + "|" + type.FullName;
			if (assets.TryGetValue(cacheKey, out var cached)) return cached;
			var data = entries[key];
			var ext = Path.GetExtension(key).ToLowerInvariant();
			var assetName = AssetName(key);
			Object asset;
			if (TextExtensions.Contains(ext)) asset = new TextAsset(data);
			else if (ext == ".prefab")
			{
				var prefab = Prefab.Read(JObject.Parse(new TextAsset(data).text));
				asset = typeof(Component).IsAssignableFrom(type) ? (Object)prefab.GetComponent(type) : prefab;
			}
			else if (ext == ".asset") asset = ScriptableObject.Read(JObject.Parse(new TextAsset(data).text));
			else if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
			{
				var texture = new Texture2D(0, 0) { name = assetName };
				texture.LoadImage(data);
				asset = type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : (Object)texture;
			}
			else if (ext == ".wav" || ext == ".ogg" || ext == ".mp3") asset = new AudioClip();
			else if (ext == ".mat") asset = new Material(Shader.Find("Standard"));
			else asset = new Mesh();
			if (asset != null) asset.name = assetName;
			assets[cacheKey] = asset;
			return asset;
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		public Object LoadAsset(string name, Type type)
		{
			var key = Find(name, type);
			return key == null ? null : Load(key, type);
		}

		// Forgets the files; with true the assets loaded from the bundle are destroyed too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (var a in assets.Values) if (a != null) a.DoDestroy();
			assets.Clear();
			entries.Clear();
		}
	}
}
