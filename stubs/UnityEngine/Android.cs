// Stand-in for UnityEngine's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI, AndroidJNIHelper).
// There is no Java VM: a call is handed to the handler registered for the Java class's name (the stand-in that
// the class stands for); a class with no handler logs the call and answers the default value. The JNI calls
// reach the same handlers through handles to objects and method names. Application.platform is not Android
// unless a test sets it, so the game seldom comes here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	// Answers a call on a Java object or class: the target, the method name ("<init>" for a constructor) and the arguments.
	public delegate object AndroidJavaHandler(AndroidJavaObject target, string method, object[] args);

	public partial class AndroidJavaObject : IDisposable
	{
		// The handlers by Java class name, written with dots (com.example.Plugin); register yours here.
		public static readonly Dictionary<string, AndroidJavaHandler> handlers = new Dictionary<string, AndroidJavaHandler>
		{
			{ "java.lang.String", (t, m, a) => { if (m == "<init>" && a.Length > 0) t.state = a[0]; return m == "toString" ? t.state : null; } },
			{ "java.util.HashMap", (t, m, a) =>
				{
					var map = t.state as Dictionary<object, object> ?? (Dictionary<object, object>)(t.state = new Dictionary<object, object>());
					if (m == "put") { map.TryGetValue(a[0], out var old); map[a[0]] = a[1]; return old; }
					if (m == "get") return map.TryGetValue(a[0], out var v) ? v : null;
					if (m == "size") return map.Count;
					return null;
				} },
		};

		// Whatever the handler keeps for this Java object (a HashMap's entries, a String's text, ...).
		public object state;
		internal readonly string className;

		public AndroidJavaObject(string className, params object[] args) : this(className, true, args) { }
		internal AndroidJavaObject(string className, bool construct, object[] args)
		{
			this.className = Normalize(className);
			if (construct) Dispatch("<init>", args ?? new object[0]);
		}

		static string Normalize(string name) { return name.Replace('/', '.'); }

		internal object Dispatch(string method, object[] args)
		{
			if (handlers.TryGetValue(className, out var handler)) return handler(this, method, args);
			Debug.Log("AndroidJavaObject: no handler for " + className + "." + method);
			return null;
		}

		static T Convert<T>(object value)
		{
			if (value == null) return default(T);
			if (value is T t) return t;
			if (typeof(T) == typeof(string)) return (T)(object)value.ToString();
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(value.GetType().FullName, false, null) { state = value };
			return (T)System.Convert.ChangeType(value, typeof(T));
		}

		public void Call(string methodName, params object[] args) { Dispatch(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Convert<T>(Dispatch(methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { Dispatch(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Convert<T>(Dispatch(methodName, args)); }

		public IntPtr GetRawObject() { return AndroidJNI.HandleOf(this); }
		public IntPtr GetRawClass() { return AndroidJNI.HandleOf(className); }
		public void Dispose() { AndroidJNI.Forget(this); }
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, false, null) { }
	}

	public struct jvalue
	{
		public bool z; public sbyte b; public char c; public short s; public int i; public long j; public float f; public double d;
		public IntPtr l;
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { return AndroidJNI.HandleOf("method:" + methodName); }
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName) { return GetMethodID(javaClass, methodName, ""); }

		// Objects and strings pass as handles; numbers and flags as values.
		public static jvalue[] CreateJNIArgArray(object[] args)
		{
			return args.Select(a =>
			{
				var v = new jvalue();
				if (a is bool z) v.z = z;
				else if (a is int i) v.i = i;
				else if (a is long j) v.j = j;
				else if (a is float f) v.f = f;
				else if (a is double d) v.d = d;
				else if (a is AndroidJavaObject o) v.l = o.GetRawObject();
				else if (a != null) v.l = AndroidJNI.HandleOf(new AndroidJavaObject("java.lang.String", a.ToString()));
				return v;
			}).ToArray();
		}
	}

	public static class AndroidJNI
	{
		static readonly Dictionary<IntPtr, object> byHandle = new Dictionary<IntPtr, object>();
		static readonly Dictionary<object, IntPtr> handles = new Dictionary<object, IntPtr>();
		static long next;

		internal static IntPtr HandleOf(object target)
		{
			if (handles.TryGetValue(target, out var h)) return h;
			h = new IntPtr(++next);
			handles[target] = h; byHandle[h] = target;
			return h;
		}
		internal static void Forget(object target)
		{
			if (handles.TryGetValue(target, out var h)) { handles.Remove(target); byHandle.Remove(h); }
		}

		static object Call(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			if (!byHandle.TryGetValue(obj, out var target) || !(target is AndroidJavaObject o) || !byHandle.TryGetValue(methodID, out var m)) return null;
			var values = args.Select(a => a.l != IntPtr.Zero && byHandle.TryGetValue(a.l, out var x) ? (x is AndroidJavaObject s && s.className == "java.lang.String" ? s.state : x) : (object)a.i).ToArray();
			return o.Dispatch(((string)m).Substring("method:".Length), values);
		}

		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			var result = Call(obj, methodID, args);
			return result == null ? IntPtr.Zero : HandleOf(result);
		}
	}
}
