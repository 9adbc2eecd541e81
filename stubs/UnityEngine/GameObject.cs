// Stand-in for UnityEngine.GameObject and Component: the component list, activation with
// Unity's Awake/OnEnable/OnDisable order, component look-ups through the hierarchy, and the
// blank placeholders a scene file would hold.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal bool activeSelfRaw = true;
    internal SceneData sceneData;
    /// <summary>A blank object standing for what a scene or prefab file would hold.</summary>
    internal bool placeholder;
    public string tag = "Untagged";
    public int layer;
    readonly Transform transformRef;

    internal GameObject(string name, bool raw) {
      this.name = name;
      // Every object gets a RectTransform here, while Unity gives a new GameObject a plain
      // Transform.
      transformRef = new RectTransform();
      AttachRaw(transformRef);
      if (!raw) MoveToScene(SceneManager.GetActiveSceneData());
    }
    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, true) {
      MoveToScene(SceneManager.GetActiveSceneData());
    }

    public Transform transform { get { return transformRef; } }
    public GameObject gameObject { get { return this; } }
    public bool activeSelf { get { return activeSelfRaw; } }
    public bool activeInHierarchy {
      get {
        if (destroyed) return false;
        for (var t = transformRef; t != null; t = t.parentRaw) {
          if (!t.gameObject.activeSelfRaw) return false;
        }
        var sd = transformRef.root.gameObject.sceneData;
        return sd != null && sd.isLoaded;
      }
    }
    public Scene scene { get { return new Scene(transformRef.root.gameObject.sceneData); } }

    internal void AttachRaw(Component c) {
      c.gameObjectRef = this;
      components.Add(c);
    }

    internal void MoveToScene(SceneData sd) {
      if (sceneData == sd && (sd == null || sd.roots.Contains(this))) return;
      bool was = activeInHierarchy;
      if (sceneData != null) sceneData.roots.Remove(this);
      sceneData = sd;
      if (sd != null && transformRef.parentRaw == null) sd.roots.Add(this);
      bool now = activeInHierarchy;
      if (was != now) Engine.Propagate(this, now);
    }

    public void SetActive(bool value) {
      // A destroyed object ignores the call silently here, while Unity throws a
      // MissingReferenceException when a destroyed GameObject is used.
      if (activeSelfRaw == value || destroyed) return;
      bool was = activeInHierarchy;
      activeSelfRaw = value;
      bool now = activeInHierarchy;
      if (was != now) Engine.Propagate(this, now);
    }

    internal void ActivateCopy(bool active) {
      activeSelfRaw = false;
      SetActive(active);
    }

    // ---- components ----
    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
    public Component AddComponent(Type type) { return Add(type, false); }
    // fill: a component the scene holds, its serialized fields set before its Awake.
    Component Add(Type type, bool fill) {
      if (type == typeof(Transform) || type == typeof(RectTransform)) return transformRef;
      foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true)) {
        if (rc.type != null && GetComponentRaw(rc.type) == null) Add(rc.type, placeholder);
      }
      var c = (Component)Activator.CreateInstance(type, true);
      AttachRaw(c);
      if (fill) Placeholders.Fill(c);
      if (activeInHierarchy) Engine.Awaken(c);
      return c;
    }

    internal Component GetComponentRaw(Type type) {
      foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
      return null;
    }

    public Component GetComponent(Type type) {
      var c = GetComponentRaw(type);
      // Unity returns null when no such component is attached. Here a placeholder object instead
      // gains a new one, filled through Placeholders, and an asked-for Collider2D becomes a
      // BoxCollider2D.
      if (c == null && placeholder && Placeholders.CanCreate(type)) {
        // A prefab's 2D collider is a box (the characters' prefabs hold a BoxCollider2D).
        c = Add(type == typeof(Collider2D) ? typeof(BoxCollider2D) : type, true);
      }
      return c;
    }
    public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
    public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

    public Component GetComponentInChildren(Type type, bool includeInactive) {
      return GetComponentsInChildren(type, includeInactive).FirstOrDefault() ?? (placeholder ? GetComponent(type) : null);
    }
    public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
    public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

    public Component[] GetComponentsInChildren(Type type, bool includeInactive) {
      var list = new List<Component>();
      Collect(this, type, includeInactive, list);
      return list.ToArray();
    }
    public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
    static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list) {
      if (go.destroyed) return;
      if (!includeInactive && !go.activeInHierarchy) return;
      foreach (var c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
      foreach (var child in go.transformRef.children.ToArray()) Collect(child.gameObject, type, includeInactive, list);
    }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
    public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
    public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

    public Component GetComponentInParent(Type type) {
      for (var t = transformRef; t != null; t = t.parentRaw) {
        var c = t.gameObject.GetComponentRaw(type);
        if (c != null) return c;
      }
      return null;
    }
    public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
    /// <summary>
    /// includeInactive is ignored, so components on every ancestor are collected, active or not.
    /// Unity leaves out inactive objects unless includeInactive is true.
    /// </summary>
    public T[] GetComponentsInParent<T>(bool includeInactive = false) {
      var list = new List<T>();
      for (var t = transformRef; t != null; t = t.parentRaw) list.AddRange(t.gameObject.GetComponents<T>());
      return list.ToArray();
    }

    /// <summary>
    /// options is ignored, so nothing is reported when no component handles the message. Unity logs
    /// an error in that case under RequireReceiver.
    /// </summary>
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
      foreach (var c in components.ToArray()) if (c is MonoBehaviour mb) Engine.Invoke(mb, methodName, value);
    }

    // ---- find ----
    static GameObject FindIn(GameObject go, string name) {
      if (!go.activeInHierarchy) return null;
      if (go.name == name) return go;
      foreach (var c in go.transformRef.children) {
        var f = FindIn(c.gameObject, name);
        if (f != null) return f;
      }
      return null;
    }

    internal override void DestroyNow() {
      if (destroyed) return;
      if (activeInHierarchy) Engine.Propagate(this, false);
      foreach (var c in transformRef.children.ToArray()) c.gameObject.DestroyNow();
      foreach (var c in components.ToArray()) Engine.Destroyed(c);
      if (transformRef.parentRaw != null) transformRef.parentRaw.children.Remove(transformRef);
      if (sceneData != null) sceneData.roots.Remove(this);
      destroyed = true;
      foreach (var c in components) c.destroyed = true;
    }
  }

  public enum SendMessageOptions { RequireReceiver }

  public class Component : Object {
    internal GameObject gameObjectRef;
    public GameObject gameObject { get { return gameObjectRef; } }
    public Transform transform { get { return gameObjectRef?.transform; } }
    public override string name { get { return gameObjectRef != null ? gameObjectRef.name : base.name; } set { if (gameObjectRef != null) gameObjectRef.name = value; else base.name = value; } }
    public string tag { get { return gameObjectRef.tag; } set { gameObjectRef.tag = value; } }
    public bool CompareTag(string t) { return gameObjectRef.tag == t; }

    public Component GetComponent(Type type) { return gameObjectRef.GetComponent(type); }
    public T GetComponent<T>() { return gameObjectRef.GetComponent<T>(); }
    public T[] GetComponents<T>() { return gameObjectRef.GetComponents<T>(); }
    public Component GetComponentInChildren(Type type, bool includeInactive) { return gameObjectRef.GetComponentInChildren(type, includeInactive); }
    public T GetComponentInChildren<T>() { return gameObjectRef.GetComponentInChildren<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentInChildren<T>(includeInactive); }
    public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObjectRef.GetComponentsInChildren(type, includeInactive); }
    public Component[] GetComponentsInChildren(Type type) { return gameObjectRef.GetComponentsInChildren(type); }
    public T[] GetComponentsInChildren<T>() { return gameObjectRef.GetComponentsInChildren<T>(); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectRef.GetComponentsInChildren<T>(includeInactive); }
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { gameObjectRef.GetComponentsInChildren(includeInactive, results); }
    public void GetComponentsInChildren<T>(List<T> results) { gameObjectRef.GetComponentsInChildren(results); }
    public T GetComponentInParent<T>() { return gameObjectRef.GetComponentInParent<T>(); }
    public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObjectRef.GetComponentsInParent<T>(includeInactive); }
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObjectRef.SendMessage(methodName, value, options); }

    internal override void DestroyNow() {
      if (destroyed) return;
      if (this is Transform) { gameObjectRef.DestroyNow(); return; }
      if (this is Behaviour b && b.enabledRaw && gameObjectRef.activeInHierarchy) Engine.Disable(b);
      Engine.Destroyed(this);
      gameObjectRef.components.Remove(this);
      destroyed = true;
    }
  }

  public class Behaviour : Component {
    internal bool enabledRaw = true;
    public bool enabled {
      get { return enabledRaw; }
      set {
        if (enabledRaw == value) return;
        enabledRaw = value;
        if (gameObjectRef != null && gameObjectRef.activeInHierarchy) {
          if (value) Engine.Enable(this); else Engine.Disable(this);
        }
      }
    }
    public bool isActiveAndEnabled { get { return enabledRaw && gameObjectRef != null && gameObjectRef.activeInHierarchy && !(this is MonoBehaviour mb && !mb.live); } }
  }
}
