// What a scene file would hold, made blank: each null serialized field of a UnityEngine.Object
// type gets a placeholder (a GameObject, or a component of the field's type on a new child, filled
// the same way; a game component the scene already holds is reused, as a scene's
// cross-references are). Sprites, clips and other assets are blank objects of their type. Arrays
// keep their length (Counts for those the code reads at fixed indexes), each entry filled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public static class Placeholders {
    const int MaxDepth = 8;

    /// <summary>Entries a scene holds in an array the code reads at fixed indexes ("Type.field", nested types with '+').</summary>
    public static readonly Dictionary<string, int> Counts = new Dictionary<string, int> {
      ["Tutorial.MotionAnimation.motionInfos"] = 2, ["Tutorial.MotionAnimation+MotionInfo.frameInfos"] = 1,
      ["InputErrorDialog.contents"] = 4, ["Tutorial.HelpScreen.helpIds"] = 11, ["Tutorial.HelpScreen+HelpId.imageIds"] = 2,
      ["Tutorial.Tips+HelpId.imageIds"] = 2, ["Tutorial.HelpScreen.images"] = 2, ["Tutorial.Tips.nodes"] = 2,
      ["Announcement.BannerController.pageScrollRects"] = 2,
    };

    /// <summary>Objects a scene holds closed ("Type.field" of a GameObject or component field), opened by the code.</summary>
    public static readonly HashSet<string> Inactive = new HashSet<string> {
      "Tutorial.MessageWindow.skipDialog", "Tutorial.MessageWindow.skip", "Tutorial.MessageWindow.window", "Tutorial.MessageWindow.arrow",
      "Tutorial.MessageWindow.focus", "Tutorial.MessageWindow.subFocus", "Tutorial.TutorialScreen.tutorialSkip1Window", "Tutorial.TutorialScreen.tutorialSkip2Window", "Tutorial.TutorialScreen.tips",
      "Tutorial.HelpScreen.frame",
    };

    internal static bool CanCreate(Type t) {
      return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters
        && t != typeof(Transform) && t != typeof(RectTransform) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
    }

    /// <summary>Fills the null serialized fields of a component as its scene would.</summary>
    public static void Fill(Component c) { Fill(c, c.GetType().Assembly, 0); }

    static void Fill(Component c, Assembly shared, int depth) {
      if (depth > MaxDepth) return;
      bool engine = c.GetType().Assembly == typeof(Object).Assembly;
      var fields = Object.SerializedFields(c.GetType(), false).ToList();
      foreach (var f in fields) {
        if (engine && !f.IsPublic) continue;
        var v = f.GetValue(c);
        // Two fields of one type in a component are two objects of the scene, not one shared.
        bool reuse = fields.Count(g => g.FieldType == f.FieldType) == 1;
        var nv = Make(f.FieldType, f.Name, v, c, shared, depth, f.DeclaringType.FullName + "." + f.Name, reuse);
        if (!ReferenceEquals(nv, v)) f.SetValue(c, nv);
      }
    }

    static object Make(Type t, string name, object current, Component owner, Assembly shared, int depth, string key = null, bool reuse = true) {
      if (current is Object o && o) return current;
      if (current != null && !(current is Object)) {
        if (!t.IsArray && !(current is IList)) FillPlain(current, owner, shared, depth + 1);
        else if (current is Array a && (Plain(t.GetElementType()) || typeof(Object).IsAssignableFrom(t.GetElementType())))
          for (int i = 0; i < a.Length; i++) if (a.GetValue(i) == null) a.SetValue(Make(t.GetElementType(), name + i, null, owner, shared, depth, null, false), i);
        return current;
      }
      if (t == typeof(UI.Graphic)) t = typeof(UI.Image);
      if (t == typeof(GameObject)) {
        var go = Child(owner, name).gameObject;
        if (key != null && Inactive.Contains(key)) go.SetActive(false);
        return go;
      }
      if (t == typeof(Transform) || t == typeof(RectTransform)) return Child(owner, name);
      if (typeof(Component).IsAssignableFrom(t)) {
        if (reuse && typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly == shared) {
          var existing = owner.transform.root.gameObject.GetComponentInChildren(t, true);
          if (existing != null) return existing;
        }
        if (!CanCreate(t)) return current;
        var go = Child(owner, name).gameObject;
        if (key != null && Inactive.Contains(key)) go.SetActive(false);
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
      int n;
      if (t.IsArray) return Make(t, name, Array.CreateInstance(t.GetElementType(), key != null && Counts.TryGetValue(key, out n) ? n : 0), owner, shared, depth);
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
        var l = (IList)Activator.CreateInstance(t);
        for (int i = 0, c = key != null && Counts.TryGetValue(key, out n) ? n : 0; i < c; i++) l.Add(Make(t.GetGenericArguments()[0], name + i, null, owner, shared, depth, null, false));
        return l;
      }
      if (Plain(t) && depth < MaxDepth) {
        var plain = Activator.CreateInstance(t);
        FillPlain(plain, owner, shared, depth + 1);
        return plain;
      }
      return current;
    }

    /// <summary>A serializable class Unity keeps inline: never null in a scene, arrays' elements included.</summary>
    static bool Plain(Type t) {
      return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
        && t.Assembly != typeof(object).Assembly && t.GetConstructor(Type.EmptyTypes) != null;
    }

    static void FillPlain(object plain, Component owner, Assembly shared, int depth) {
      if (depth > MaxDepth) return;
      var t = plain.GetType();
      if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) return;
      foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
        if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
        if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
        var v = f.GetValue(plain);
        var nv = Make(f.FieldType, f.Name, v, owner, shared, depth, t.FullName + "." + f.Name);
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
