// What a scene file would hold, made blank: each null serialized field of a UnityEngine.Object
// type gets a placeholder (a GameObject, or a component of the field's type on a new child, filled
// the same way; a game component the scene already holds is reused, as a scene's
// cross-references are). Sprites, clips and other assets are blank objects of their type. Arrays
// and lists made with a fixed size (new T[3], new List<T>(3)) get that many; unsized ones, and the
// components a scene holds beside its root's fields, as scenes.txt gives them (a text list's
// entries read as the field's name and index: the scene's texts are not known).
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

    /// <summary>Fills a scene root: the game components it names sit right under it (as in the scene), then everything is filled.</summary>
    public static void FillRoot(Component root) {
      var made = new List<Component>();
      foreach (var f in Object.SerializedFields(root.GetType(), false))
        if (f.GetValue(root) == null && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == root.GetType().Assembly
          && CanCreate(f.FieldType) && root.GetComponentInChildren(f.FieldType, true) == null) {
          var c = Child(root, f.Name).gameObject.AddComponent(f.FieldType);
          f.SetValue(root, c);
          made.Add(c);
        }
      foreach (var c in made) Fill(c, root.GetType().Assembly, 1);
      Fill(root);
    }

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
      if (t == typeof(string)) return current ?? "";
      if (current is Object o && o) return current;
      if (current == null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) current = Activator.CreateInstance(t);
      if (current != null && !(current is Object)) {
        if (current is Array arr && (typeof(Object).IsAssignableFrom(t.GetElementType()) || t.GetElementType().IsDefined(typeof(SerializableAttribute), false)))
          for (int i = 0; i < arr.Length; i++) arr.SetValue(Make(t.GetElementType(), name + i, arr.GetValue(i), owner, shared, depth, false), i);
        if (current is IList list && t.IsGenericType && list.Count == 0 && typeof(Object).IsAssignableFrom(t.GetGenericArguments()[0]))
          for (int i = 0, n = Math.Max((int)t.GetProperty("Capacity").GetValue(list), Count(owner, name)); i < n; i++)
            list.Add(Make(t.GetGenericArguments()[0], name + i, null, owner, shared, depth, false));
        if (current is IList texts && t.IsGenericType && texts.Count == 0 && t.GetGenericArguments()[0] == typeof(string))
          for (int i = 0, n = Count(owner, name); i < n; i++) texts.Add(name + i);
        if (!t.IsArray && !(current is IList)) FillPlain(current, owner, shared, depth + 1);
        return current;
      }
      if (t == typeof(GameObject)) return Child(owner, name).gameObject;
      if (t == typeof(Transform) || t == typeof(RectTransform)) return Child(owner, name);
      if (typeof(Component).IsAssignableFrom(t)) {
        if (reuse && typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly == shared) {
          var existing = owner.transform.root.gameObject.GetComponentsInChildren(t, true)
            .FirstOrDefault(e => Element(e.transform) == null || Element(e.transform) == Element(owner.transform));
          if (existing != null) return existing;
        }
        if (!CanCreate(t)) return current;
        var go = Child(owner, name).gameObject;
        if (!reuse) elements.Add(go);
        var c = go.AddComponent(t);
        if (c is Camera && name == "mainCamera") go.tag = "MainCamera";
        Fill(c, shared, depth + 1);
        return c;
      }
      if (typeof(Object).IsAssignableFrom(t)) {
        if (t.IsAbstract) return current;
        var a = (Object)Activator.CreateInstance(t, true);
        a.name = name;
        return a;
      }
      if (t.IsArray) return Make(t, name, Array.CreateInstance(t.GetElementType(), Count(owner, name)), owner, shared, depth);
      if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
        && t.Assembly != typeof(object).Assembly && t.GetConstructor(Type.EmptyTypes) != null && depth < 4) {
        var plain = Activator.CreateInstance(t);
        FillPlain(plain, owner, shared, depth + 1);
        return plain;
      }
      return current;
    }

    /// <summary>Objects made as entries of a list: what lies inside one entry is its own, never another entry's.</summary>
    static readonly HashSet<GameObject> elements = new HashSet<GameObject>();
    static GameObject Element(Transform t) { for (; t != null; t = t.parent) if (elements.Contains(t.gameObject)) return t.gameObject; return null; }

    static Dictionary<string, string> scenes;

    /// <summary>A value of scenes.txt ("KEY VALUE" a line): what the scene files hold that the code reads by a fixed count or finds by search.</summary>
    static string Scenes(string key) {
      if (scenes == null) {
        scenes = new Dictionary<string, string>();
        var file = System.IO.Path.Combine(AppContext.BaseDirectory, "scenes.txt");
        if (System.IO.File.Exists(file))
          foreach (var line in System.IO.File.ReadAllLines(file))
            if (line.Split(' ') is var p && p.Length == 2 && !line.StartsWith("#")) scenes[p[0]] = p[1];
      }
      string v;
      return scenes.TryGetValue(key, out v) ? v : null;
    }

    /// <summary>The entries the scene holds in an unsized list or array field ("Type.field N"), else 0.</summary>
    static int Count(Component owner, string field) { return int.Parse(Scenes(owner.GetType().Name + "." + field) ?? "0"); }

    /// <summary>The components a scene root holds beside its fields ("RootType Type,Type"), each on a child placeholder.</summary>
    public static void AddHeld(Component root) {
      foreach (var name in (Scenes(root.GetType().Name) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
        var t = root.GetType().Assembly.GetTypes().First(x => x.Name == name);
        Fill(Child(root, name).gameObject.AddComponent(t));
      }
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
