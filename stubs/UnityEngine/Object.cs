// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour and MonoBehaviour.
// Objects live in memory; MonoBehaviour messages are found by name and sent by the PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		/// <summary>
		/// GameObjects register in a static list and keep their components in their own lists, so
		/// the find methods, component queries and messages are plain walks over those lists and
		/// the transform tree. Lifecycle messages such as Awake, OnEnable, OnDisable and OnDestroy
		/// are looked up by name through a reflection cache keyed by type, name and argument use,
		/// then invoked directly. Timed destroys, invokes and coroutine stepping are handed to
		/// PlayerLoop. A destroyed object compares equal to null, as in Unity.
		/// </summary>
		static int nextId;
		readonly int instanceId = ++nextId;
		internal bool destroyed;
		string nameValue = "";
		public string name
		{
			get { return this is Component c && c.gameObject != null ? c.gameObject.name : nameValue; }
			set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else nameValue = value; }
		}
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override int GetHashCode() { return instanceId; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			PlayerLoop.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored here, so an asset is destroyed like any other object;
		/// Unity refuses to destroy an asset unless that argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (obj != null) obj.DoDestroy(); }
		// Keeps the object's root out of the clearing that a level load does.
		public static void DontDestroyOnLoad(Object target)
		{
			var t = target is GameObject g ? g.transform : target is Component c ? c.transform : null;
			if (t != null) t.root.gameObject.keptOnLoad = true;
		}

		internal virtual void DoDestroy() { destroyed = true; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
		public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate(original, position, rotation, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			var copy = Instantiate(original, parent, false);
			var t = copy is GameObject g ? g.transform : copy is Component c ? c.transform : null;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go) return Cloner.CloneTree(go, parent, worldPositionStays);
			if (original is Component comp)
			{
				var clone = Cloner.CloneTree(comp.gameObject, parent, worldPositionStays);
				int index = Array.IndexOf(comp.gameObject.GetComponents<Component>(), comp);
				return clone.GetComponents<Component>()[index];
			}
			return Cloner.CloneAsset(original);
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in GameObject.all.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components) if (type.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public partial class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		bool activeSelfValue = true;
		internal bool isAsset;
		internal bool keptOnLoad;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components) : this(name, false, components) { }
		internal GameObject(string name, bool rect, params Type[] components)
		{
			this.name = name;
			all.Add(this);
			AddComponentInternal(rect || components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? typeof(RectTransform) : typeof(Transform));
			foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform { get; internal set; }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string can be set as a tag here, and CompareTag just compares strings, so a tag that
		/// is not defined gives false; Unity rejects setting such a tag and reports it as an error
		/// in CompareTag.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is accepted as a layer here; Unity only allows layers 0 to 31 and rejects other
		/// values.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy { get { return activeSelfValue && !destroyed && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (value == activeSelfValue) return;
			bool was = activeInHierarchy;
			activeSelfValue = value;
			bool now = activeInHierarchy;
			if (was != now) PropagateActive(now);
		}

		internal void PropagateActive(bool now)
		{
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb) mb.OnHierarchyActiveChanged(now);
			foreach (var child in transform.children.ToArray())
				if (child.gameObject.activeSelfValue) child.gameObject.PropagateActive(now);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			var c = AddComponentInternal(type);
			if (c is MonoBehaviour mb) mb.Awaken();
			return c;
		}

		internal Component AddComponentInternal(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type) && transform != null)
			{
				if (type.IsInstanceOfType(transform)) return transform;
				var replaced = (Transform)Activator.CreateInstance(type, true);
				replaced.CopyFrom(transform);
				replaced.gameObject = this;
				components[components.IndexOf(transform)] = replaced;
				transform = replaced;
				return replaced;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Cloner.FillSerialized(c, 0);
			c.gameObject = this;
			components.Add(c);
			if (c is Transform t) transform = t;
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed); }
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public void GetComponentsInChildren<T>(List<T> result) { GetComponentsInChildren(false, result); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			Collect(type, includeInactive, found);
			return found.ToArray();
		}
		void Collect(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) return;
			found.AddRange(GetComponents(type));
			foreach (var child in transform.children) child.gameObject.Collect(type, includeInactive, found);
		}
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }
		public T GetComponentInParent<T>(bool includeInactive) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			var found = new List<T>();
			for (var t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
			return found.ToArray();
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				var root = all.FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
				var t = root == null ? null : root.transform.Find(parts[1]);
				return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
			}
			return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return all.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		/// <summary>
		/// options is ignored here, so a message with no receiver passes silently even with
		/// RequireReceiver, which in Unity logs an error.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb) mb.SendMessageToSelf(methodName, value);
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			SendMessage(methodName, parameter, options);
			foreach (var child in transform.children.ToArray()) child.gameObject.BroadcastMessage(methodName, parameter, options);
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			for (var t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, options);
		}

		internal override void DoDestroy()
		{
			if (destroyed) return;
			foreach (var child in transform.children.ToArray()) child.gameObject.DoDestroy();
			bool wasActive = activeInHierarchy;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb) mb.Teardown(wasActive);
			foreach (var c in components) c.destroyed = true;
			if (transform.parent != null) transform.parent.children.Remove(transform);
			all.Remove(this);
			destroyed = true;
		}
	}

	public partial class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool CompareTag(string t) { return gameObject.CompareTag(t); }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public bool TryGetComponent<T>(out T component) { return gameObject.TryGetComponent(out component); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public void GetComponents<T>(List<T> results) { gameObject.GetComponents(results); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { gameObject.GetComponentsInChildren(includeInactive, result); }
		public void GetComponentsInChildren<T>(List<T> result) { gameObject.GetComponentsInChildren(result); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(methodName, parameter, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessageUpwards(methodName, value, options); }

		internal override void DoDestroy()
		{
			if (destroyed) return;
			// Destroying a Transform here destroys its whole GameObject, whereas Unity refuses to
			// destroy a Transform component and logs an error instead.
			if (this is Transform) { gameObject.DoDestroy(); return; }
			if (this is MonoBehaviour mb) mb.Teardown(gameObject.activeInHierarchy);
			gameObject.components.Remove(this);
			destroyed = true;
		}
	}

	public partial class Behaviour : Component
	{
		bool enabledValue = true;
		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value) return;
				enabledValue = value;
				if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy && mb.awoken) mb.OnEnabledChanged(value);
			}
		}
		internal void SetEnabledSilently(bool value) { enabledValue = value; }
		public bool isActiveAndEnabled { get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; } }
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, running;
		internal readonly List<PlayerLoop.Routine> routines = new List<PlayerLoop.Routine>();

		public bool useGUILayout { get; set; } = true;

		// Called when the component is added, or when its object first becomes active.
		internal void Awaken()
		{
			if (awoken || !gameObject.activeInHierarchy) return;
			awoken = true;
			PlayerLoop.Register(this);
			Message("Awake");
			if (enabled && !destroyed) OnEnabledChanged(true);
		}

		internal void OnHierarchyActiveChanged(bool active)
		{
			if (active && !awoken) { Awaken(); return; }
			if (!awoken || !enabled) return;
			OnEnabledChanged(active);
		}

		internal void OnEnabledChanged(bool value)
		{
			if (running == value) return;
			running = value;
			if (value) Message("OnEnable");
			else
			{
				foreach (var r in routines.ToArray()) r.Stop();
				Message("OnDisable");
			}
		}

		internal void Teardown(bool wasActive)
		{
			if (destroyed) return;
			if (running) { running = false; foreach (var r in routines.ToArray()) r.Stop(); Message("OnDisable"); }
			CancelInvoke();
			if (awoken) Message("OnDestroy");
			PlayerLoop.Unregister(this);
		}

		internal bool Message(string method)
		{
			var m = MessageCache.Find(GetType(), method);
			if (m == null) return false;
			var result = Invoke(m, null);
			if (result is IEnumerator e && method == "Start") StartCoroutine(e);
			return true;
		}

		internal void SendMessageToSelf(string method, object value)
		{
			var m = MessageCache.Find(GetType(), method, value != null);
			if (m == null) return;
			var result = Invoke(m, m.GetParameters().Length == 0 ? null : new[] { value });
			if (result is IEnumerator e) StartCoroutine(e);
		}

		object Invoke(MethodInfo m, object[] args)
		{
			// As in Unity, an exception in a message is logged and the game goes on.
			try { return m.Invoke(this, args); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new ArgumentNullException("routine");
			if (!isActiveAndEnabled && gameObject != null && !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return new Coroutine(null);
			}
			var r = new PlayerLoop.Routine(this, routine);
			routines.Add(r);
			r.Step();
			return r.handle;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = MessageCache.Find(GetType(), methodName, value != null);
			var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			var c = StartCoroutine(e);
			if (c.routine != null) c.routine.methodName = methodName;
			return c;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (var r in routines.ToArray()) if (r.Root == routine) r.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.routine != null) routine.routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (var r in routines.ToArray()) if (r.methodName == methodName) r.Stop(); }
		public void StopAllCoroutines() { foreach (var r in routines.ToArray()) r.Stop(); }

		public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { PlayerLoop.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { PlayerLoop.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { PlayerLoop.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return PlayerLoop.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return PlayerLoop.IsInvoking(this, methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	static class MessageCache
	{
		static readonly Dictionary<(Type, string, bool), MethodInfo> cache = new Dictionary<(Type, string, bool), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static MethodInfo Find(Type type, string name, bool withArg = false)
		{
			var key = (type, name, withArg);
			if (cache.TryGetValue(key, out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
			{
				var candidates = t.GetMethods(Flags | BindingFlags.DeclaredOnly).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToList();
				m = candidates.FirstOrDefault(x => x.GetParameters().Length == (withArg ? 1 : 0)) ?? candidates.FirstOrDefault(x => x.GetParameters().Length <= 1);
			}
			cache[key] = m;
			return m;
		}
	}
}
