// Stand-in for LitJson (the game's build with JsonReader.SkipKeyNotFound/SkipTypeIsNotArray):
// JSON read and written by Newtonsoft.Json, mapped onto public fields and properties by exact name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson {
  public class JsonReader {
    internal readonly string json;
    public JsonReader(string json_text) { json = json_text; }
    /// <summary>Object keys with no field or property of that name are skipped instead of failing.</summary>
    public bool SkipKeyNotFound { get; set; }
    /// <summary>A non-array value for an array or list target is skipped, leaving the target as it was.</summary>
    public bool SkipTypeIsNotArray { get; set; }
  }

  public static class JsonMapper {
    static readonly object Skip = new object();

    public static T ToObject<T>(JsonReader reader) {
      if (string.IsNullOrWhiteSpace(reader.json)) return default(T);
      JToken token;
      using (var r = new JsonTextReader(new System.IO.StringReader(reader.json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
        token = JToken.ReadFrom(r);
      var v = Read(token, typeof(T), reader);
      return v == Skip || v == null ? default(T) : (T)v;
    }

    static Type ListElement(Type t) {
      if (t.IsArray) return t.GetElementType();
      if (t.IsGenericType && typeof(IList).IsAssignableFrom(t)) return t.GetGenericArguments()[0];
      return null;
    }

    static object Read(JToken token, Type t, JsonReader opt) {
      var nullable = Nullable.GetUnderlyingType(t);
      if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined) return null;
      if (nullable != null) t = nullable;
      if (t == typeof(object)) return token.ToObject<object>();
      var element = ListElement(t);
      if (element != null) {
        if (token.Type != JTokenType.Array) {
          if (opt.SkipTypeIsNotArray) return Skip;
          throw new JsonSerializationException("Type " + t + " can't act as an array; got " + token.Type);
        }
        var items = new List<object>();
        foreach (var item in token) { var v = Read(item, element, opt); items.Add(v == Skip || v == null ? (element.IsValueType ? Activator.CreateInstance(element) : null) : v); }
        if (t.IsArray) {
          var a = Array.CreateInstance(element, items.Count);
          for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
          return a;
        }
        var list = (IList)Activator.CreateInstance(t);
        foreach (var v in items) list.Add(v);
        return list;
      }
      if (token is JObject obj) {
        if (typeof(IDictionary).IsAssignableFrom(t) && t.IsGenericType) {
          var args = t.GetGenericArguments();
          var dict = (IDictionary)Activator.CreateInstance(t);
          foreach (var p in obj.Properties()) {
            var v = Read(p.Value, args[1], opt);
            if (v != Skip) dict[Convert(p.Name, args[0])] = v;
          }
          return dict;
        }
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
          throw new JsonSerializationException("Type " + t + " can't act as an object");
        var target = Activator.CreateInstance(t, true);
        foreach (var p in obj.Properties()) {
          var prop = t.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
          var field = prop == null || !prop.CanWrite || prop.GetIndexParameters().Length > 0 ? t.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
          if (field == null && (prop == null || !prop.CanWrite)) {
            if (opt.SkipKeyNotFound) continue;
            throw new JsonSerializationException("The type " + t + " doesn't have the property '" + p.Name + "'");
          }
          var v = Read(p.Value, field != null ? field.FieldType : prop.PropertyType, opt);
          if (v == Skip) continue;
          if (field != null) field.SetValue(target, v); else prop.SetValue(target, v);
        }
        return target;
      }
      if (token.Type == JTokenType.Array) throw new JsonSerializationException("Type " + t + " can't act as an array");
      return Convert(((JValue)token).Value, t);
    }

    /// <summary>Lenient scalar conversion: numbers given as strings and strings given as numbers convert.</summary>
    static object Convert(object v, Type t) {
      if (v == null) return null;
      if (t.IsInstanceOfType(v)) return v;
      if (t == typeof(string)) return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
      if (t.IsEnum) {
        if (v is string s) return Enum.Parse(t, s, true);
        return Enum.ToObject(t, System.Convert.ToInt64(v, CultureInfo.InvariantCulture));
      }
      if (v is string e && e.Length == 0) return Skip;
      if (t == typeof(bool) && v is string b) return b == "1" || (b != "0" && bool.Parse(b));
      if (v is string str && (str.Contains(".") || str.Contains("e") || str.Contains("E")) && t != typeof(decimal) && t != typeof(double) && t != typeof(float))
        return System.Convert.ChangeType(double.Parse(str, CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture);
      return System.Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
    }

    public static string ToJson(object obj) {
      var settings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };
      return JsonConvert.SerializeObject(Write(obj, 0), Formatting.None, settings);
    }

    static JToken Write(object obj, int depth) {
      if (depth > 100) throw new JsonSerializationException("Max allowed object depth reached while trying to export from type " + obj.GetType());
      switch (obj) {
        case null: return JValue.CreateNull();
        case string s: return new JValue(s);
        case Enum e: return new JValue(System.Convert.ToInt64(e, CultureInfo.InvariantCulture));
        case char c: return new JValue(c.ToString());
        case float f: return new JValue((double)f);
        case DateTime d: return new JValue(d.ToString(CultureInfo.InvariantCulture));
        case IDictionary dict: {
          var o = new JObject();
          foreach (DictionaryEntry en in dict) o[System.Convert.ToString(en.Key, CultureInfo.InvariantCulture)] = Write(en.Value, depth + 1);
          return o;
        }
        case IEnumerable list: {
          var a = new JArray();
          foreach (var item in list) a.Add(Write(item, depth + 1));
          return a;
        }
      }
      var t = obj.GetType();
      if (t.IsPrimitive || obj is decimal) return new JValue(obj);
      var result = new JObject();
      foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        if (p.CanRead && p.GetIndexParameters().Length == 0) result[p.Name] = Write(p.GetValue(obj), depth + 1);
      foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
        result[f.Name] = Write(f.GetValue(obj), depth + 1);
      return result;
    }
  }
}
