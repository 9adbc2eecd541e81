// Stand-in for UnityEngine.Object: names, ids, Unity's null for destroyed objects,
// Instantiate (deep copy of a hierarchy) and Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  /// <summary>
  /// Only HideAndDontSave is defined in this stub; Unity's other flags are absent.
  /// </summary>
  public enum HideFlags { HideAndDontSave = 61 }

  public class Object {
    static int nextId = 1;
    internal bool destroyed;
    internal int instanceId = nextId++;
    string objectName = "";
    public HideFlags hideFlags;

    public virtual string name { get { return objectName; } set { objectName = value; } }

    public override string ToString() { return name + " (" + GetType().Name + ")"; }
    public override int GetHashCode() { return instanceId; }
    public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }

    static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
    public static bool operator ==(Object a, Object b) {
      if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return IsNull(a) && IsNull(b);
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public static implicit operator bool(Object o) { return !IsNull(o); }

    // ---- Destroy ----
    public static void Destroy(Object obj, float t) {
      if (IsNull(obj)) return;
      if (t > 0f) { Engine.After(t, () => Destroy(obj)); return; }
      Engine.QueueDestroy(obj);
    }
    public static void Destroy(Object obj) { Destroy(obj, 0f); }
    internal virtual void DestroyNow() { destroyed = true; }

    public static void DontDestroyOnLoad(Object target) {
      GameObject go = target as GameObject ?? (target as Component)?.gameObject;
      if (go == null) return;
      go.transform.root.gameObject.MoveToScene(SceneManager.DontDestroyScene);
    }

    // ---- Find ----
    public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
    public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
    public static Object[] FindObjectsOfType(Type type) {
      var list = new List<Object>();
      foreach (var go in SceneManager.AllRootObjects()) {
        foreach (var c in go.GetComponentsInChildren(type, false)) list.Add(c);
      }
      return list.ToArray();
    }

    // ---- Instantiate ----
    public static T Instantiate<T>(T original) where T : Object { return (T)Copy(original, null, false, null, null); }
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Copy(original, null, false, position, rotation); }

    static Object Copy(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) {
      if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
      GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
      if (srcGo == null) {
        // An asset (sprite, clip, scriptable object...): a member-wise copy.
        var copy = (Object)CloneFields(original, new Dictionary<object, object>());
        copy.name = original.name + "(Clone)";
        return copy;
      }
      var map = new Dictionary<object, object>();
      GameObject clone = CloneHierarchy(srcGo, map);
      foreach (var pair in map.ToList()) {
        if (pair.Key is Component sc) CopyComponentFields(sc, (Component)pair.Value, map);
      }
      clone.name = srcGo.name + "(Clone)";
      clone.transform.SetParentRaw(parent);
      if (parent == null) clone.MoveToScene(SceneManager.GetActiveSceneData());
      if (worldStays && parent != null) {
        clone.transform.position = srcGo.transform.position;
      }
      if (position.HasValue) clone.transform.position = position.Value;
      if (rotation.HasValue) clone.transform.rotation = rotation.Value;
      clone.ActivateCopy(srcGo.activeSelf);
      if (original is GameObject) return clone;
      return map[original] as Object;
    }

    static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map) {
      var go = new GameObject(src.name, true);
      go.placeholder = src.placeholder;
      go.tag = src.tag;
      go.layer = src.layer;
      map[src] = go;
      var st = src.transform; var dt = go.transform;
      map[st] = dt;
      dt.CopyValuesFrom(st);
      foreach (var c in src.components) {
        if (c is Transform) continue;
        var nc = (Component)Activator.CreateInstance(c.GetType(), true);
        go.AttachRaw(nc);
        map[c] = nc;
      }
      foreach (Transform child in st.children.ToArray()) {
        var cgo = CloneHierarchy(child.gameObject, map);
        cgo.transform.SetParentRaw(dt);
        cgo.activeSelfRaw = child.gameObject.activeSelf;
      }
      go.activeSelfRaw = false;
      return go;
    }

    internal static IEnumerable<FieldInfo> SerializedFields(Type t, bool engineType) {
      for (var type = t; type != null && type != typeof(Object); type = type.BaseType) {
        if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) break;
        bool engine = type.Assembly == typeof(Object).Assembly;
        foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
          if (f.IsInitOnly || f.IsLiteral) continue;
          if (engine || engineType) { yield return f; continue; }
          if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
          if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
        }
      }
    }

    static void CopyComponentFields(Component src, Component dst, Dictionary<object, object> map) {
      if (src is Transform) return;
      bool engine = src.GetType().Assembly == typeof(Object).Assembly;
      foreach (var f in SerializedFields(src.GetType(), engine)) {
        f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
      }
      if (src is Behaviour sb) ((Behaviour)dst).enabledRaw = sb.enabledRaw;
    }

    static object CopyValue(object v, Dictionary<object, object> map, int depth) {
      if (v == null) return null;
      if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
      var t = v.GetType();
      // Structs are returned as they are, which copies them by value.
      if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
      if (v is Delegate) return v;
      // Beyond depth 6 this stub shares the source's reference with the clone, unlike Unity, whose
      // serializer stops at depth 10 and never shares the object.
      if (depth > 6) return v;
      if (t.IsArray) {
        var a = (Array)v;
        var na = Array.CreateInstance(t.GetElementType(), a.Length);
        for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
        return na;
      }
      if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
        var nl = (IList)Activator.CreateInstance(t);
        foreach (var e in list) nl.Add(CopyValue(e, map, depth + 1));
        return nl;
      }
      if (t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null && !(v is IEnumerable) && t.Assembly != typeof(object).Assembly) {
        var n = Activator.CreateInstance(t);
        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
          f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
        }
        return n;
      }
      // Any other reference, such as a public Dictionary, is shared between source and clone here.
      // Unity does not serialize such fields, so its clone keeps the value set by its own
      // initializer.
      return v;
    }

    static object CloneFields(object src, Dictionary<object, object> map) {
      var t = src.GetType();
      var n = Activator.CreateInstance(t, true);
      for (var type = t; type != null; type = type.BaseType) {
        foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
          if (f.Name == nameof(instanceId) || f.IsInitOnly) continue;
          f.SetValue(n, f.GetValue(src));
        }
      }
      return n;
    }
  }

  // no AttributeUsage, as in Unity: allowed (and ignored) on any declaration
  public sealed class SerializeField : Attribute { }
  /// <summary>
  /// These attributes drop their arguments in this stub, unlike Unity, where HeaderAttribute,
  /// TooltipAttribute, SpaceAttribute, RangeAttribute and MultilineAttribute keep them in public
  /// fields.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class TextAreaAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute {
    public Type type;
    public RequireComponent(Type type) { this.type = type; }
  }
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

  public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute {
    public RuntimeInitializeLoadType loadType;
    public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
    public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
  }
}
