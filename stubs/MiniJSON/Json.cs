// Stand-in for MiniJSON (the small JSON reader/writer): parsing and writing are handed to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		// Objects -> Dictionary<string,object>, arrays -> List<object>, integers -> long, reals -> double.
		// Like MiniJSON, text that is not JSON gives null instead of an exception.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try {
				JToken t = JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
				return t != null ? ToObject(t) : null;
			}
			catch (JsonException) { return null; }
		}

		public static string Serialize(object obj) { return Serialize(obj, false); }

		// pretty: true indents the text (callers pass false for compact output).
		public static string Serialize(object obj, bool pretty)
		{
			return ToToken(obj).ToString(pretty ? Formatting.Indented : Formatting.None);
		}

		static object ToObject(JToken t)
		{
			switch (t.Type) {
			case JTokenType.Object:
				var d = new Dictionary<string, object>();
				foreach (JProperty p in ((JObject)t).Properties()) d[p.Name] = ToObject(p.Value);
				return d;
			case JTokenType.Array:
				var l = new List<object>();
				foreach (JToken e in (JArray)t) l.Add(ToObject(e));
				return l;
			case JTokenType.Integer: return Convert.ToInt64(((JValue)t).Value, CultureInfo.InvariantCulture);
			case JTokenType.Float: return Convert.ToDouble(((JValue)t).Value, CultureInfo.InvariantCulture);
			case JTokenType.Null:
			case JTokenType.Undefined: return null;
			case JTokenType.Boolean: return (bool)t;
			default: return (string)t;
			}
		}

		// IDictionary -> object, any other IEnumerable (IList, HashSet, ...) -> array, numbers and bools as
		// themselves; anything else (enums included) is written as its ToString() text, as MiniJSON does.
		static JToken ToToken(object v)
		{
			if (v == null) return JValue.CreateNull();
			if (v is string || v is char || v is Enum) return new JValue(v.ToString());
			var dict = v as IDictionary;
			if (dict != null) {
				var o = new JObject();
				foreach (DictionaryEntry e in dict) o[e.Key.ToString()] = ToToken(e.Value);
				return o;
			}
			var list = v as IEnumerable;
			if (list != null) {
				var a = new JArray();
				foreach (object e in list) a.Add(ToToken(e));
				return a;
			}
			if (v is bool || v is float || v is double || v is decimal || v is sbyte || v is byte || v is short || v is ushort
				|| v is int || v is uint || v is long || v is ulong) return new JValue(v);
			return new JValue(v.ToString());
		}
	}
}
