// Stand-in for UnityEngine's ScriptableObject: a data object made by CreateInstance (which sends it Awake and
// OnEnable, as Unity does) or read from an .asset file: { "type": "ClassName", "fields": { "field": value } }.
using System;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(string className) { return CreateInstance(Prefab.FindType(className, typeof(ScriptableObject))); }
		public static ScriptableObject CreateInstance(Type type) { return Create(type, null); }

		static ScriptableObject Create(Type type, JObject fields)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			if (fields != null) foreach (var p in fields.Properties()) Prefab.SetMember(so, p.Name, p.Value, null);
			foreach (var message in new[] { "Awake", "OnEnable" })
			{
				var m = MessageCache.Find(type, message);
				if (m != null) m.Invoke(so, null);
			}
			return so;
		}

		internal static ScriptableObject Read(JObject json)
		{
			return Create(Prefab.FindType((string)json["type"], typeof(ScriptableObject)), json["fields"] as JObject);
		}
	}
}
