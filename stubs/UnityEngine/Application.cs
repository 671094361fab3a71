// Stand-in for UnityEngine's Application, Screen, Debug, PlayerPrefs, Resources and TextAsset.
// PlayerPrefs keep their values in a JSON file under Application.persistentDataPath.
// Resources.Load reads the files that the build copies to <output>/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's application, screen, logging, player-prefs and resource statics with plain
	/// .NET: values the player would take from the device are settable properties, each log line
	/// goes to the console unless Debug.quiet is set and always to logMessageReceived, and
	/// PlayerPrefs are read from their JSON file on first access. Resources resolve a path under
	/// RootPath by trying each text extension in turn, after giving LoadOther the first chance at
	/// any type other than TextAsset.
	/// </summary>
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }

	public static partial class Application
	{
		internal static bool quitRequested;
		static string dataPathValue;

		// The setting GAME_DATA_PATH names the folder; else a folder under the system's temp folder.
		public static string persistentDataPath
		{
			get
			{
				if (dataPathValue == null)
				{
					dataPathValue = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					if (string.IsNullOrEmpty(dataPathValue)) dataPathValue = Path.Combine(Path.GetTempPath(), "minilegend");
				}
				Directory.CreateDirectory(dataPathValue);
				return dataPathValue;
			}
			set { dataPathValue = value; }
		}
		public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		/// <summary>
		/// Settable, with a fixed default, whereas Unity reports the platform the player actually
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static bool isPlaying { get { return true; } }
		public static bool isFocused { get { return true; } }
		public static bool runInBackground { get; set; }
		public static string version { get; set; } = "2.3.2";
		public static string identifier { get; set; } = "com.dorvivo.google.minilegend";
		public static string bundleIdentifier { get { return identifier; } }
		public static string productName { get; set; } = "Mini Legend";
		public static string companyName { get; set; } = "Dorvivo";
		public static string unityVersion { get { return "2017.4.0f1"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static bool quitting { get { return quitRequested; } }
		public static readonly List<string> openedURLs = new List<string>();

		/// <summary>
		/// Unlike Unity, which closes the player, this only sets the flag that quitting reports.
		/// </summary>
		public static void Quit() { quitRequested = true; }
		/// <summary>
		/// Nothing is opened here, unlike Unity: the URL is only recorded in openedURLs and logged.
		/// </summary>
		public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL " + url); }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		/// <summary>
		/// Handlers always get an empty stack trace here, whereas Unity supplies the trace of the
		/// message.
		/// </summary>
		internal static void RaiseLog(string text, LogType type) { var h = logMessageReceived; if (h != null) h(text, "", type); }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		/// <summary>
		/// A fixed value, unlike Unity, which reports the device's own density.
		/// </summary>
		public static float dpi { get { return 160f; } }
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static bool quiet;
		static void Write(object message, LogType type)
		{
			var text = message == null ? "Null" : message.ToString();
			if (!quiet) Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			Application.RaiseLog(text, type);
		}
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void Log(object message, Object context) { Write(message, LogType.Log); }
		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
		public static void LogWarningFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogError(object message, Object context) { Write(message, LogType.Error); }
		public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }
		public static void LogException(Exception exception) { Write(exception, LogType.Exception); }
		public static void LogException(Exception exception, Object context) { Write(exception, LogType.Exception); }
		public static void Assert(bool condition) { if (!condition) Write("Assertion failed", LogType.Assert); }
		public static void Assert(bool condition, object message) { if (!condition) Write(message, LogType.Assert); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
		public static void Break() { }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
						foreach (var p in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)))
							values[p.Key] = p.Value is long l ? (object)(int)l : p.Value is double d ? (object)(float)d : p.Value;
				}
				return values;
			}
		}
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		/// <summary>
		/// Unlike Unity, which also writes the prefs when the player quits, values reach the file
		/// only through Save or DeleteAll.
		/// </summary>
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
		// Forgets the values in memory, so the next read takes them from the file again (a new start, for tests).
		public static void Reload() { values = null; }
	}

	public partial class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public static partial class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml" };

		// The folder that holds the Resources files: <output>/Resources, or the one that GAME_RESOURCES_PATH names.
		public static string RootPath
		{
			get
			{
				var p = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
				return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "Resources") : p;
			}
		}

		internal static string FindFile(string path, params string[] extensions)
		{
			var basePath = Path.Combine(RootPath, path.Replace('\\', '/'));
			foreach (var ext in extensions)
				if (File.Exists(basePath + ext)) return basePath + ext;
			return null;
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			var loaded = LoadAsset(path, type);
			if (loaded != null) loaded.name = Path.GetFileName(path);
			return loaded;
		}

		static partial void LoadOther(string path, Type type, ref Object result);

		// Prefabs, sprites and the like come in through LoadOther; text files load as TextAsset.
		static Object LoadAsset(string path, Type type)
		{
			Object result = null;
			if (type != typeof(TextAsset)) LoadOther(path, type, ref result);
			if (result == null && type.IsAssignableFrom(typeof(TextAsset)))
			{
				var file = FindFile(path, TextExtensions);
				if (file != null) result = new TextAsset(File.ReadAllBytes(file));
			}
			return result;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var dir = Path.Combine(RootPath, path);
			if (!Directory.Exists(dir)) return new T[0];
			return Directory.GetFiles(dir).Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)))).Where(o => o != null).Distinct().ToArray();
		}

		/// <summary>
		/// Does nothing here, whereas Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// Frees nothing here, unlike Unity; the returned operation only stands for the call.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
