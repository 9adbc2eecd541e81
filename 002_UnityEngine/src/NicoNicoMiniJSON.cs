using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NicoNicoMiniJSON
{
	/// <summary>
	/// JSON for the SDK's callbacks and arguments: objects read as Dictionary&lt;string, object&gt;,
	/// arrays as List&lt;object&gt;, whole numbers as long, others as double; text that does not
	/// parse gives null. The work is handed on to Newtonsoft.Json.
	/// </summary>
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) {
				return null;
			}
			try {
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double }) {
					return ToObject(JToken.ReadFrom(reader));
				}
			} catch (JsonException) {
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		private static object ToObject(JToken token)
		{
			switch (token.Type) {
			case JTokenType.Object:
				var dictionary = new Dictionary<string, object>();
				foreach (var property in (JObject)token) {
					dictionary[property.Key] = ToObject(property.Value);
				}
				return dictionary;
			case JTokenType.Array:
				var list = new List<object>();
				foreach (var item in token) {
					list.Add(ToObject(item));
				}
				return list;
			case JTokenType.Integer:
				// A whole number too large for long is read as double.
				var value = ((JValue)token).Value;
				return value is long ? value : (object)double.Parse(value.ToString(), CultureInfo.InvariantCulture);
			case JTokenType.Float:
				return (double)token;
			default:
				return ((JValue)token).Value;
			}
		}
	}
}
