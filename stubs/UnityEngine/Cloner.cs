// Stand-in for Unity's Instantiate: a deep copy of an object tree. As in Unity, only serialized fields
// (public or [SerializeField]) are copied; references to objects inside the copied tree point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Cloner
	{
		public static GameObject CloneTree(GameObject original, Transform parent, bool worldPositionStays)
		{
			var map = new Dictionary<Object, Object>();
			var root = CopyObjects(original, map);
			root.name = original.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
			if (parent != null) root.transform.SetParent(parent, worldPositionStays);
			if (root.activeInHierarchy) Awaken(root);
			return root;
		}

		static GameObject CopyObjects(GameObject from, Dictionary<Object, Object> map)
		{
			var to = new GameObject(from.name, from.transform is RectTransform);
			to.tag = from.tag;
			to.layer = from.layer;
			map[from] = to;
			to.transform.CopyPlacement(from.transform);
			map[from.transform] = to.transform;
			foreach (var c in from.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = to.AddComponentInternal(c.GetType());
				if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
				map[c] = copy;
			}
			foreach (var child in from.transform.children)
			{
				var childCopy = CopyObjects(child.gameObject, map);
				childCopy.transform.SetParent(to.transform, false);
			}
			if (!from.activeSelf) to.SetActive(false);
			return to;
		}

		static void Awaken(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) mb.Awaken();
			foreach (var child in go.transform.children.ToArray()) Awaken(child.gameObject);
		}

		public static Object CloneAsset(Object original)
		{
			var copy = (Object)Activator.CreateInstance(original.GetType(), true);
			CopyFields(original, copy, new Dictionary<Object, Object>());
			copy.name = original.name + "(Clone)";
			return copy;
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true) || IsEngineComponent(t)) && !f.IsNotSerialized && !f.IsInitOnly && !typeof(System.Delegate).IsAssignableFrom(f.FieldType))
						yield return f;
		}

		// Unity keeps the whole state of its own components (a camera's settings, an audio source's clip, ...):
		// every field of the engine's component classes is copied, but not those of the object model itself.
		static bool IsEngineComponent(Type t)
		{
			return t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine" && typeof(Component).IsAssignableFrom(t)
				&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && !typeof(Transform).IsAssignableFrom(t);
		}

		// As Unity's serialization does, a new component's serialized strings, arrays, lists and [Serializable]
		// objects are empty rather than null (to a depth of 7, as in Unity).
		internal static void FillSerialized(object target, int depth)
		{
			if (depth > 7) return;
			foreach (var f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				var t = f.FieldType;
				object value = null;
				if (t == typeof(string)) value = "";
				else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
				else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && !t.IsAbstract && !t.IsGenericTypeDefinition && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					value = Activator.CreateInstance(t, true);
					FillSerialized(value, depth + 1);
				}
				if (value != null) f.SetValue(target, value);
			}
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(from.GetType()))
				f.SetValue(to, Convert(f.GetValue(from), map, 0));
		}

		static object Convert(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || depth > 10) return value;
			if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			var type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string) return value;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Convert(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) copy.Add(Convert(item, map, depth + 1));
				return copy;
			}
			// A struct comes back as it is, private fields and all, and object references inside
			// it keep pointing into the original tree; Unity writes only its serialized fields and
			// points its references at the copies.
			if (type.IsValueType) return value;
			// Unity does not serialize dictionaries, so its clone keeps whatever dictionary the
			// new component starts with; here the entries are copied, keys and values converted.
			if (value is IDictionary dict && type.GetConstructor(Type.EmptyTypes) != null)
			{
				var copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry e in dict) copy[Convert(e.Key, map, depth + 1)] = Convert(e.Value, map, depth + 1);
				return copy;
			}
			// PlayMaker's actions are copied with their machine, [Serializable] or not.
			if ((type.IsSerializable || type.IsSubclassOf(typeof(HutongGames.PlayMaker.FsmStateAction))) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				// The copy has the value's runtime type; Unity, without [SerializeReference],
				// stores a plain object as the field's declared type and drops a subclass.
				var copy = Activator.CreateInstance(type, true);
				if (value is ISerializationCallbackReceiver original) original.OnBeforeSerialize();
				foreach (var f in SerializedFields(type)) f.SetValue(copy, Convert(f.GetValue(value), map, depth + 1));
				if (copy is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
				return copy;
			}
			return value;
		}
	}
}
