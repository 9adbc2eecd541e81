// What a scene file would hold, made blank: each null serialized field of a UnityEngine.Object
// type gets a placeholder (a GameObject, or a component of the field's type on a new child, filled
// the same way; a game component the scene already holds is reused, as a scene's
// cross-references are). Sprites, clips and other assets are blank objects of their type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public static class Placeholders {
    const int MaxDepth = 8;

    internal static bool CanCreate(Type t) {
      return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
        && t != typeof(Transform) && t != typeof(RectTransform) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
    }

    /// <summary>Fills the null serialized fields of a component as its scene would.</summary>
    public static void Fill(Component c) { Fill(c, c.GetType().Assembly, 0); }

    static void Fill(Component c, Assembly shared, int depth) {
      if (depth > MaxDepth) return;
      bool engine = c.GetType().Assembly == typeof(Object).Assembly;
      foreach (var f in Object.SerializedFields(c.GetType(), false)) {
        if (engine && !f.IsPublic || empty.Contains(Tuple.Create((object)c, f.Name))) continue;
        var v = f.GetValue(c);
        var nv = Make(f.FieldType, f.Name, v, c, shared, depth);
        if (!ReferenceEquals(nv, v)) f.SetValue(c, nv);
      }
    }

    static object Make(Type t, string name, object current, Component owner, Assembly shared, int depth) {
      if (current is Object o && o) return current;
      if (current is Array arr && typeof(Object).IsAssignableFrom(t.GetElementType())) {
        for (int i = 0; i < arr.Length; i++)
          if (!(arr.GetValue(i) is Object e && e)) arr.SetValue(Element(t.GetElementType(), name + i, owner, shared, depth), i);
        return current;
      }
      if (current != null && !(current is Object)) {
        if (!t.IsArray && !(current is IList)) FillPlain(current, owner, shared, depth + 1);
        return current;
      }
      if (t == typeof(GameObject)) return Child(owner, name).gameObject;
      if (t == typeof(Transform) || t == typeof(RectTransform)) return Child(owner, name);
      if (t == typeof(UI.Graphic)) t = typeof(UI.Image);
      if (typeof(Component).IsAssignableFrom(t)) {
        if (typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly == shared) {
          var existing = owner.transform.root.gameObject.GetComponentInChildren(t, true);
          if (existing != null) return existing;
        }
        if (!CanCreate(t)) return current;
        var go = Child(owner, name).gameObject;
        var c = go.AddComponent(t);
        Fill(c, shared, depth + 1);
        return c;
      }
      if (typeof(Object).IsAssignableFrom(t)) {
        if (t.IsAbstract) return current;
        var a = (Object)Activator.CreateInstance(t, true);
        a.name = name;
        return a;
      }
      if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
      if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
        && t.Assembly != typeof(object).Assembly && t.GetConstructor(Type.EmptyTypes) != null && depth < 4) {
        var plain = Activator.CreateInstance(t);
        FillPlain(plain, owner, shared, depth + 1);
        return plain;
      }
      return current;
    }

    /// <summary>An element of an array sized in code: a placeholder of its own, never a shared one.</summary>
    static object Element(Type t, string name, Component owner, Assembly shared, int depth) {
      if (!typeof(Component).IsAssignableFrom(t) || !CanCreate(t)) return Make(t, name, null, owner, shared, depth);
      var c = Child(owner, name).gameObject.AddComponent(t);
      Fill(c, shared, depth + 1);
      return c;
    }

    static void FillPlain(object plain, Component owner, Assembly shared, int depth) {
      if (depth > 4) return;
      var t = plain.GetType();
      if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) return;
      foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
        if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
        if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
        var v = f.GetValue(plain);
        var nv = Make(f.FieldType, f.Name, v, owner, shared, depth);
        if (!ReferenceEquals(nv, v)) f.SetValue(plain, nv);
      }
    }

    internal static Transform Child(Component owner, string name) {
      var go = new GameObject(name, true);
      go.placeholder = true;
      go.transform.SetParentRaw(owner.transform);
      if (owner.gameObject.activeInHierarchy) Engine.Propagate(go, true);
      return go.transform;
    }

    /// <summary>The serialized values the scene's file holds for its root component (scenes/NAME.json
    /// beside the program: field name to value; for an array or list, its elements or their count;
    /// "_add": the object's other components, by type name; "_active": false for an object saved
    /// inactive), then blanks.</summary>
    public static void Fill(Component c, string sceneName) {
      var file = System.IO.Path.Combine(AppContext.BaseDirectory, "scenes", sceneName + ".json");
      if (System.IO.File.Exists(file)) Apply(c, Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(file)), c);
      Fill(c);
    }

    /// <summary>Fields the scene file leaves empty (null): no placeholder goes there.</summary>
    static readonly HashSet<Tuple<object, string>> empty = new HashSet<Tuple<object, string>>();

    static void Apply(object o, Newtonsoft.Json.Linq.JObject values, Component owner) {
      if (values["_add"] is Newtonsoft.Json.Linq.JObject add)
        foreach (var p in add.Properties()) {
          var type = o.GetType().Assembly.GetTypes().First(x => x.FullName == p.Name || x.Name == p.Name);
          var c = owner.gameObject.AddComponent(type);
          Apply(c, (Newtonsoft.Json.Linq.JObject)p.Value, c);
          Fill(c, type.Assembly, 1);
        }
      var fields = o is Component ? Object.SerializedFields(o.GetType(), false) : o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      foreach (var f in fields) {
        var v = values[f.Name];
        if (v != null && v.Type == Newtonsoft.Json.Linq.JTokenType.Null) empty.Add(Tuple.Create(o, f.Name));
        else if (v != null) f.SetValue(o, Value(f.FieldType, f.Name, v, owner));
      }
    }

    static object Value(Type t, string name, Newtonsoft.Json.Linq.JToken v, Component owner) {
      if (v.Type == Newtonsoft.Json.Linq.JTokenType.Integer && (t.IsArray || typeof(IList).IsAssignableFrom(t)))
        v = new Newtonsoft.Json.Linq.JArray(Enumerable.Range(0, (int)v).Select(i => new Newtonsoft.Json.Linq.JObject()));
      if (v is Newtonsoft.Json.Linq.JArray items) {
        var e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        var a = Array.CreateInstance(e, items.Count);
        for (int i = 0; i < items.Count; i++) a.SetValue(Value(e, name + i, items[i], owner), i);
        if (!t.IsArray) return Activator.CreateInstance(t, a);
        return a;
      }
      if (!(v is Newtonsoft.Json.Linq.JObject values)) return v.ToObject(t);
      if (t == typeof(GameObject)) { var go = Child(owner, name).gameObject; go.SetActive((bool?)values["_active"] ?? true); return go; }
      if (typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t)) return Make(t, name, null, owner, t.Assembly, 1);
      if (!typeof(Component).IsAssignableFrom(t)) {
        var plain = Activator.CreateInstance(t);
        Apply(plain, values, owner);
        FillPlain(plain, owner, t.Assembly, 1);
        return plain;
      }
      var c = Child(owner, name).gameObject.AddComponent(t);
      Apply(c, values, c);
      Fill(c, t.Assembly, 1);
      c.gameObject.SetActive((bool?)values["_active"] ?? true);
      return c;
    }

    /// <summary>A blank placeholder object of the asked type (a prefab, sprite, clip...).</summary>
    public static T Blank<T>(string name) where T : Object {
      if (typeof(T) == typeof(GameObject)) {
        var go = new GameObject(name, true) { placeholder = true };
        go.activeSelfRaw = true;
        return go as T;
      }
      if (typeof(Component).IsAssignableFrom(typeof(T))) {
        var go = new GameObject(name, true) { placeholder = true };
        return go.GetComponent(typeof(T)) as T;
      }
      var a = (T)Activator.CreateInstance(typeof(T), true);
      a.name = name;
      return a;
    }
  }
}
