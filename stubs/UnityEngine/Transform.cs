// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy and the values the code
// sets and reads (positions, rotations, scales, anchors and sizes). Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public class Transform : Component, IEnumerable {
    internal Transform parentRaw;
    internal readonly List<Transform> children = new List<Transform>();
    /// <summary>
    /// These are public fields in this stub, where Unity has properties. For example,
    /// localPosition.x = 1 compiles here but not against Unity.
    /// </summary>
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    internal void CopyValuesFrom(Transform t) {
      localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale;
      if (this is RectTransform r && t is RectTransform s) r.CopyRect(s);
    }

    public Transform parent {
      get { return parentRaw; }
      set { SetParent(value, true); }
    }
    public Transform root { get { var t = this; while (t.parentRaw != null) t = t.parentRaw; return t; } }
    public int childCount { get { return children.Count; } }
    public Transform GetChild(int index) {
      if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
      return children[index];
    }
    public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

    public void SetParent(Transform p) { SetParent(p, true); }
    public void SetParent(Transform p, bool worldPositionStays) {
      Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
      var go = gameObject;
      bool was = go.activeInHierarchy;
      SetParentRaw(p);
      if (p == null) go.MoveToScene(go.sceneData ?? SceneManagement.SceneManager.GetActiveSceneData());
      if (worldPositionStays) {
        position = wp; rotation = wr;
        var ps = p != null ? p.lossyScale : Vector3.one;
        localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
      }
      bool now = go.activeInHierarchy;
      if (was != now) Engine.Propagate(go, now);
    }
    static float Div(float a, float b) { return b == 0 ? a : a / b; }

    internal void SetParentRaw(Transform p) {
      if (parentRaw == p) return;
      var go = gameObject;
      if (parentRaw != null) parentRaw.children.Remove(this);
      else if (go.sceneData != null) go.sceneData.roots.Remove(go);
      parentRaw = p;
      if (p != null) { p.children.Add(this); go.sceneData = null; }
      else if (go.sceneData != null) go.sceneData.roots.Add(go);
    }

    public Transform Find(string n) {
      var t = this;
      foreach (var part in n.Split('/')) {
        var parent = t;
        t = t.children.FirstOrDefault(c => c.gameObject.name == part);
        // A placeholder holds the children its scene would, made blank when first asked for.
        if (t == null && !parent.gameObject.placeholder) return null;
        if (t == null) {
          var go = new GameObject(part, true) { placeholder = true };
          (t = go.transform).SetParentRaw(parent);
          if (parent.gameObject.activeInHierarchy) Engine.Propagate(go, true);
        }
      }
      return t;
    }

    /// <summary>
    /// A root gives 0 here, and SetSiblingIndex does nothing for it. Unity orders root objects
    /// within their scene and reports their place there.
    /// </summary>
    public int GetSiblingIndex() { return parentRaw != null ? parentRaw.children.IndexOf(this) : 0; }
    public void SetSiblingIndex(int index) {
      if (parentRaw == null) return;
      var list = parentRaw.children; list.Remove(this);
      list.Insert(Mathf.Clamp(index, 0, list.Count), this);
    }
    public void SetAsFirstSibling() { SetSiblingIndex(0); }
    public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

    // ---- world values ----
    public Vector3 position {
      get { return parentRaw == null ? localPosition : parentRaw.TransformPoint(localPosition); }
      set { localPosition = parentRaw == null ? value : parentRaw.InverseTransformPoint(value); }
    }
    public Quaternion rotation {
      get { return parentRaw == null ? localRotation : parentRaw.rotation * localRotation; }
      set { localRotation = parentRaw == null ? value : Quaternion.Inverse(parentRaw.rotation) * value; }
    }
    public Vector3 lossyScale {
      get { var s = parentRaw == null ? Vector3.one : parentRaw.lossyScale; return Vector3.Scale(s, localScale); }
    }
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
    public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

    public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
    public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
    public Vector3 InverseTransformPoint(Vector3 p) {
      var s = lossyScale; var v = Quaternion.Inverse(rotation) * (p - position);
      return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
    }
    public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }
    /// <summary>
    /// Adds to localPosition directly, ignoring rotation and parent scale. Unity's
    /// Translate(Vector3) moves along the transform's own axes (Space.Self).
    /// </summary>
    public void Translate(Vector3 t) { localPosition += t; }
    public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
    public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
    public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
  }

  public sealed class RectTransform : Transform {
    public Vector2 anchoredPosition {
      // Here this is just localPosition's x and y, with anchors ignored. In Unity it is measured
      // from the anchor reference point, so the two differ when the anchors are not at the
      // parent's pivot.
      get { return new Vector2(localPosition.x, localPosition.y); }
      set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }
    public Vector2 sizeDelta = new Vector2(100, 100);
    public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
    public Vector2 pivot = new Vector2(0.5f, 0.5f);

    internal void CopyRect(RectTransform s) {
      sizeDelta = s.sizeDelta; anchorMin = s.anchorMin; anchorMax = s.anchorMax; pivot = s.pivot;
    }

    /// <summary>
    /// The size comes from sizeDelta alone. In Unity, stretched anchors (anchorMin differing from
    /// anchorMax) add the matching share of the parent's size.
    /// </summary>
    public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
    public Vector2 offsetMin {
      get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
      set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
    }
    public Vector2 offsetMax {
      get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
      set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
    }
    public void GetWorldCorners(Vector3[] corners) {
      var r = rect;
      corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
      corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
    }
  }

  public class UnityException : Exception {
    public UnityException() { }
    public UnityException(string message) : base(message) { }
  }
}
