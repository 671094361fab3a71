// Stand-in for Unity's prefabs: a prefab is a small JSON file, src/Resources/<path>.prefab, that
// Resources.Load reads into an object tree which nothing runs until Instantiate copies it.
//
//   { "name": "Root", "active": true, "tag": "...", "layer": 0, "rect": true,
//     "transform": { "position": [x,y,z], "rotation": [x,y,z], "scale": [x,y,z],
//                    "sizeDelta": [w,h], "anchorMin": [x,y], "anchorMax": [x,y], "pivot": [x,y], "anchoredPosition": [x,y] },
//     "components": [ { "type": "ClassName", "enabled": true, "fields": { "field": value, ... } } ],
//     "children": [ { ...the same... } ] }
//
// A field value is a JSON value of the field's type: a number, string, bool, enum name, [x,y(,z,w)] for a
// vector or colour, a list, or an object for a [Serializable] class ({ "type": "ClassName", "fields": { ... } }
// where the field's type is abstract, e.g. a PlayMaker action). A reference to an object of the same
// prefab is { "ref": "Child/Path" } (the empty path is the root), with "component": "ClassName" for a
// component of it; { "asset": "Resources/path" } is a Resources.Load; { "sprite": "name" } is a blank sprite;
// { "clip": "name", "length": seconds } is a blank audio clip; { "material": "name", "shader": "name" } a blank material.
// A UnityEvent (a Button's m_OnClick, an EventTrigger entry's callback) holds the persistent calls that Unity's inspector
// sets: { "calls": [ { "target": { "ref": "Path", "component": "Class" }, "method": "Name", "argument": value } ] } (Events.cs).
// A ScriptableObject asset (<path>.asset) is { "type": "ClassName", "fields": { "field": value, ... } }.
// An ISerializationCallbackReceiver (e.g. a pseudo-serializable dictionary of keys and values lists) gets
// OnAfterDeserialize once its fields are read, and on Instantiate, as in Unity. A component's serialized array,
// list or string that the prefab leaves out is empty, not null, as in Unity. A dictionary (e.g. a SerializableDictionary)
// is an object of its entries: { "key": value }, a key being a string, number or enum name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static partial class Resources
	{
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		static partial void LoadOther(string path, Type type, ref Object result)
		{
			if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
			{
				var prefab = LoadPrefab(path);
				if (prefab != null) result = type.IsAssignableFrom(typeof(GameObject)) ? (Object)prefab : prefab.GetComponent(type);
			}
			if (result == null && (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject))))
			{
				var file = FindFile(path, ".asset");
				if (file != null) result = ScriptableObject.Read(JObject.Parse(File.ReadAllText(file)));
				if (result != null && !type.IsInstanceOfType(result)) result = null;
			}
			else if (type == typeof(AudioClip))
			{
				var file = FindFile(path, ".wav", ".ogg", ".mp3");
				if (file != null) result = new AudioClip(Path.GetFileNameWithoutExtension(file), 0f);
			}
			else if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
			{
				var file = FindFile(path, ".png", ".jpg");
				if (file != null)
				{
					var texture = new Texture2D(0, 0) { name = Path.GetFileNameWithoutExtension(file) };
					texture.LoadImage(File.ReadAllBytes(file));
					result = type == typeof(Sprite) ? (Object)Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
				}
			}
		}

		public static GameObject LoadPrefab(string path)
		{
			if (prefabs.TryGetValue(path, out var cached)) return cached;
			var file = FindFile(path, ".prefab");
			if (file == null) return null;
			var prefab = Prefab.Read(JObject.Parse(File.ReadAllText(file)));
			prefab.name = Path.GetFileName(path);
			prefabs[path] = prefab;
			return prefab;
		}
	}

	public static class Prefab
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static Type FindType(string name) { return FindType(name, typeof(Component)); }
		// The type of that full name, or of that short name among the subclasses of the base type.
		public static Type FindType(string name, Type baseType)
		{
			if (types.TryGetValue(baseType.Name + ":" + name, out var t)) return t;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Concat(Referenced()))
			{
				Type[] all;
				try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
				t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && baseType.IsAssignableFrom(x));
				if (t != null) break;
			}
			if (t == null) throw new ArgumentException("Prefab: no " + baseType.Name + " type " + name);
			return types[baseType.Name + ":" + name] = t;
		}

		// The program's references that nothing has loaded yet (the game's, when the host reads a prefab first), as Unity's player has them all.
		static IEnumerable<Assembly> Referenced()
		{
			var entry = Assembly.GetEntryAssembly();
			if (entry == null) yield break;
			foreach (var name in entry.GetReferencedAssemblies()) yield return Assembly.Load(name);
		}

		// Builds the tree as an asset: it is not in the scene, and no message reaches it.
		public static GameObject Read(JObject json)
		{
			var pending = new List<(Component, JObject)>();
			var root = Build(json, null, pending);
			foreach (var (component, fields) in pending)
				foreach (var p in fields.Properties()) SetMember(component, p.Name, p.Value, root);
			return root;
		}

		static GameObject Build(JObject json, Transform parent, List<(Component, JObject)> pending)
		{
			var go = new GameObject((string)json["name"] ?? "GameObject", (bool?)json["rect"] ?? false);
			GameObject.all.Remove(go);
			go.isAsset = true;
			if (json["tag"] != null) go.tag = (string)json["tag"];
			if (json["layer"] != null) go.layer = (int)json["layer"];
			if (parent != null) go.transform.SetParent(parent, false);
			if (json["transform"] is JObject t)
				foreach (var p in t.Properties())
				{
					var name = p.Name == "position" ? "localPosition" : p.Name == "scale" ? "localScale" : p.Name == "rotation" ? "localEulerAngles" : p.Name;
					SetMember(go.transform, name, p.Value, null);
				}
			if (json["components"] is JArray comps)
				foreach (JObject c in comps)
				{
					var component = go.AddComponentInternal(FindType((string)c["type"]));
					if (c["enabled"] != null && component is Behaviour b) b.SetEnabledSilently((bool)c["enabled"]);
					EmptySerializedFields(component);
					if (c["fields"] is JObject fields) pending.Add((component, fields));
				}
			if (json["children"] is JArray children)
				foreach (JObject child in children) Build(child, go.transform, pending);
			if (json["active"] != null && !(bool)json["active"]) go.SetActive(false);
			return go;
		}

		// As after Unity's deserialization: a serialized array, list or string that the prefab leaves out is empty, not null.
		static void EmptySerializedFields(Component component)
		{
			foreach (var f in Cloner.SerializedFields(component.GetType()))
			{
				if (f.GetValue(component) != null) continue;
				if (f.FieldType.IsArray) f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else if (f.FieldType == typeof(string)) f.SetValue(component, "");
				else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(component, Activator.CreateInstance(f.FieldType));
			}
		}

		internal static void SetMember(object target, string name, JToken value, GameObject root)
		{
			var type = target.GetType();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (var t = type; t != null; t = t.BaseType)
			{
				var f = t.GetField(name, flags | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
				var p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
			}
			throw new ArgumentException("Prefab: " + type.Name + " has no member " + name);
		}

		static object Convert(JToken value, Type type, GameObject root)
		{
			if (value.Type == JTokenType.Null) return null;
			if (typeof(Object).IsAssignableFrom(type)) return Reference(value, type, root);
			if (type == typeof(string)) return (string)value;
			if (type.IsEnum) return value.Type == JTokenType.String ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, (long)value);
			if (type.IsPrimitive) return value.ToObject(type);
			if (value is JArray arr)
			{
				float F(int i) { return i < arr.Count ? (float)arr[i] : 0f; }
				if (type == typeof(Vector2)) return new Vector2(F(0), F(1));
				if (type == typeof(Vector3)) return new Vector3(F(0), F(1), F(2));
				if (type == typeof(Vector4)) return new Vector4(F(0), F(1), F(2), F(3));
				if (type == typeof(Quaternion)) return Quaternion.Euler(F(0), F(1), F(2));
				if (type == typeof(Color)) return new Color(F(0), F(1), F(2), arr.Count > 3 ? F(3) : 1f);
				if (type == typeof(Color32)) return (Color32)new Color(F(0) / 255f, F(1) / 255f, F(2) / 255f, arr.Count > 3 ? F(3) / 255f : 1f);
				if (type == typeof(Rect)) return new Rect(F(0), F(1), F(2), F(3));
				var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var items = arr.Select(x => Convert(x, element, root)).ToList();
				if (type.IsArray)
				{
					var a = Array.CreateInstance(element, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				var list = (IList)Activator.CreateInstance(type);
				foreach (var x in items) list.Add(x);
				return list;
			}
			if (value is JObject entries && typeof(IDictionary).IsAssignableFrom(type))
			{
				var kv = type.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)).GetGenericArguments();
				var dict = (IDictionary)Activator.CreateInstance(type, true);
				foreach (var p in entries.Properties()) dict[Convert(new JValue(p.Name), kv[0], root)] = Convert(p.Value, kv[1], root);
				return dict;
			}
			if (value is JObject obj && !type.IsPrimitive)
			{
				if (type.IsAbstract && obj["type"] != null) { type = FindType((string)obj["type"]); obj = obj["fields"] as JObject ?? new JObject(); }
				var target = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				foreach (var p in obj.Properties()) SetMember(target, p.Name, p.Value, root);
				if (target is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
				return target;
			}
			return value.ToObject(type);
		}

		static Object Reference(JToken value, Type type, GameObject root)
		{
			var obj = (JObject)value;
			if (obj["asset"] != null) return Resources.Load((string)obj["asset"], type);
			if (obj["sprite"] != null) return Sprite.Create(new Texture2D(0, 0) { name = (string)obj["sprite"] }, Rect.zero, Vector2.zero);
			if (obj["clip"] != null) return new AudioClip((string)obj["clip"], (float?)obj["length"] ?? 0f);
			if (obj["material"] != null) return new Material(Shader.Find((string)obj["shader"] ?? "Standard")) { name = (string)obj["material"] };
			var path = (string)obj["ref"];
			var t = string.IsNullOrEmpty(path) ? root.transform : root.transform.Find(path);
			if (t == null) throw new ArgumentException("Prefab: no object " + path + " under " + root.name);
			if (type == typeof(GameObject)) return t.gameObject;
			var componentType = obj["component"] != null ? FindType((string)obj["component"]) : type;
			if (type == typeof(Object) && obj["component"] == null) return t.gameObject;
			var c = t.gameObject.GetComponent(componentType);
			if (c == null) throw new ArgumentException("Prefab: no " + componentType.Name + " on " + path);
			return c;
		}
	}
}
