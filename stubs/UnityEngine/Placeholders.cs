// What a scene file would hold, made blank: each null serialized field of a UnityEngine.Object
// type gets a placeholder (a GameObject, or a component of the field's type on a new child, filled
// the same way; a game component the scene already holds is reused, as a scene's
// cross-references are). Sprites, clips and other assets are blank objects of their type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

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
        if (engine && !f.IsPublic) continue;
        var v = f.GetValue(c);
        var nv = Make(f.FieldType, f.Name, v, c, shared, depth);
        if (!ReferenceEquals(nv, v)) f.SetValue(c, nv);
      }
    }

    static object Make(Type t, string name, object current, Component owner, Assembly shared, int depth, bool reuse = true) {
      if (current is Object o && o) return current;
      if (current is Array arr && typeof(Object).IsAssignableFrom(t.GetElementType())) {
        for (int i = 0; i < arr.Length; i++)
          if (!(arr.GetValue(i) is Object e && e)) arr.SetValue(Make(t.GetElementType(), name + i, null, owner, shared, depth, false), i);
        return current;
      }
      if (current is IList list && t.IsGenericType && list.Count == 0) {
        int n = (int)t.GetProperty("Capacity").GetValue(current);
        for (int i = 0; i < n; i++) { var e = Make(t.GetGenericArguments()[0], name + i, null, owner, shared, depth, false); if (e != null) list.Add(e); }
        return current;
      }
      if (current != null && !(current is Object)) {
        if (!t.IsArray && !(current is IList)) FillPlain(current, owner, shared, depth + 1);
        return current;
      }
      if (t == typeof(GameObject)) { var g = Child(owner, name).gameObject; if (SceneFiles.Inactive.Contains(owner.GetType().FullName + "." + name)) g.SetActive(false); return g; }
      if (t == typeof(Transform) || t == typeof(RectTransform)) return Child(owner, name);
      if (typeof(Component).IsAssignableFrom(t)) {
        if (reuse && typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly == shared) {
          var existing = owner.transform.root.gameObject.GetComponentsInChildren(t, true).FirstOrDefault();
          if (existing != null) return existing;
        }
        if (!CanCreate(t)) return current;
        var go = Child(owner, name).gameObject;
        go.activeSelfRaw = false;
        var c = go.AddComponent(t);
        Fill(c, shared, depth + 1);
        go.activeSelfRaw = !SceneFiles.Inactive.Contains(owner.GetType().FullName + "." + name);
        if (go.activeInHierarchy) Engine.Propagate(go, true);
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

    static Transform Child(Component owner, string name) {
      var go = new GameObject(name, true);
      go.placeholder = true;
      go.transform.SetParentRaw(owner.transform);
      if (owner.gameObject.activeInHierarchy) Engine.Propagate(go, true);
      return go.transform;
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
