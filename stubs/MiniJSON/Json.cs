// Stand-in for MiniJSON (Calvin Rien's MiniJSON.cs): Deserialize/Serialize in MiniJSON's own shapes,
// with the parsing handed on to Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		// Returns Dictionary<string,object>, List<object>, long, double, string, bool or null; null on bad text.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
					return ToMini(JToken.ReadFrom(reader));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(ToToken(obj), Formatting.None);
		}

		static object ToMini(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in (JObject)token) dict[p.Key] = ToMini(p.Value);
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var t in (JArray)token) list.Add(ToMini(t));
					return list;
				case JTokenType.Integer:
					var v = ((JValue)token).Value;
					return v is System.Numerics.BigInteger ? (object)(double)(System.Numerics.BigInteger)v : System.Convert.ToInt64(v);
				case JTokenType.Float: return System.Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
				case JTokenType.Boolean: return (bool)token;
				case JTokenType.Null:
				case JTokenType.Undefined: return null;
				default: return System.Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
			}
		}

		static JToken ToToken(object obj)
		{
			if (obj == null) return JValue.CreateNull();
			if (obj is string s) return new JValue(s);
			if (obj is bool b) return new JValue(b);
			if (obj is IDictionary d)
			{
				var o = new JObject();
				foreach (DictionaryEntry e in d) o[e.Key.ToString()] = ToToken(e.Value);
				return o;
			}
			if (obj is IList l)
			{
				var a = new JArray();
				foreach (var e in l) a.Add(ToToken(e));
				return a;
			}
			if (obj is char c) return new JValue(c.ToString());
			if (obj is float f) return new JValue((double)f);
			if (obj is double || obj is decimal) return new JValue(System.Convert.ToDouble(obj, CultureInfo.InvariantCulture));
			if (obj is int || obj is uint || obj is long || obj is sbyte || obj is byte || obj is short || obj is ushort || obj is ulong) return new JValue(System.Convert.ToInt64(obj, CultureInfo.InvariantCulture));
			return new JValue(obj.ToString());
		}
	}
}
