using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
namespace Twitchy.ObjHandler{
	public static class ObjHandler {

		public static GameObject RetrieveGameObject(Component component){
			return component.gameObject;
		}

		// Writes each dictionary value into the target's field of the same name (any access level, declared
		// on the target's class or a base); with ignoreCase, "MSG" fills the field msg. Keys with no such
		// field, or values that do not fit the field's type, are left out.
		public static void ReadObjDictionary(object target, Dictionary<string, object> dict, bool ignoreCase){
			if (target == null || dict == null) {
				return;
			}
			foreach (KeyValuePair<string, object> pair in dict) {
				FieldInfo field = FindField (target.GetType (), pair.Key, ignoreCase);
				if (field == null) {
					continue;
				}
				object value;
				if (TryConvert (pair.Value, field.FieldType, out value)) {
					field.SetValue (target, value);
				}
			}
		}

		static FieldInfo FindField(Type type, string name, bool ignoreCase){
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			if (ignoreCase) {
				flags |= BindingFlags.IgnoreCase;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				FieldInfo field = t.GetField (name, flags);
				if (field != null) {
					return field;
				}
			}
			return null;
		}

		static bool TryConvert(object value, Type type, out object result){
			result = null;
			if (value == null) {
				return !type.IsValueType;
			}
			if (type.IsInstanceOfType (value)) {
				result = value;
				return true;
			}
			try {
				if (type.IsEnum) {
					result = value is string ? Enum.Parse (type, (string)value, true) : Enum.ToObject (type, Convert.ToInt64 (value));
					return true;
				}
				if (type == typeof(string)) {
					result = value.ToString ();
					return true;
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom (type)) {
					result = Convert.ChangeType (value, type, System.Globalization.CultureInfo.InvariantCulture);
					return true;
				}
			} catch (FormatException) {
			} catch (InvalidCastException) {
			} catch (ArgumentException) {
			} catch (OverflowException) {
			}
			return false;
		}
	}
}
