// Stand-in for UnityEngine.UI's ScrollRect, layout components and CanvasScaler. ScrollRect moves
// its content for drags, normalized positions and inertia (bounds are not enforced); the layout
// components keep their settings, and only a horizontal group arranges (its children in a row).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
    public enum MovementType { Unrestricted, Elastic, Clamped }
    [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
    public RectTransform content;
    public RectTransform viewport;
    public bool horizontal = true, vertical = true, inertia = true;
    public MovementType movementType = MovementType.Elastic;
    public float elasticity = 0.1f, decelerationRate = 0.135f;
    public ScrollRectEvent onValueChanged = new ScrollRectEvent();
    public Vector2 velocity { get; set; }
    Vector2 stored, reported, prevMin;
    bool dragging;

    RectTransform View { get { return viewport != null ? viewport : (RectTransform)transform; } }

    // The view's rect and the content's rect, both in the view's space.
    void Bounds(out Rect view, out Rect cont) {
      var v = View;
      view = v.rect;
      var c = new Vector3[4];
      content.GetWorldCorners(c);
      Vector2 a = v.InverseTransformPoint(c[0]), b = v.InverseTransformPoint(c[2]);
      cont = new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
    }
    void Move(Vector2 viewDelta) { content.position += View.TransformVector(viewDelta); }
    Vector2 ContentMin() { Bounds(out _, out var c); return c.min; }

    // 0 when the content's left (bottom) edge meets the view's, 1 at its right (top) edge. When
    // the content does not overflow the view, the value last set is kept.
    float GetNormalized(int axis) {
      if (content == null) return stored[axis];
      Bounds(out var view, out var cont);
      float hidden = cont.size[axis] - view.size[axis];
      return hidden <= 0 ? stored[axis] : (view.min[axis] - cont.min[axis]) / hidden;
    }
    void SetNormalized(float value, int axis) {
      stored[axis] = value;
      if (content == null) return;
      Bounds(out var view, out var cont);
      float hidden = cont.size[axis] - view.size[axis];
      if (hidden <= 0) return;
      var d = Vector2.zero;
      d[axis] = view.min[axis] - value * hidden - cont.min[axis];
      Move(d);
    }
    public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }
    public Vector2 normalizedPosition {
      get { return new Vector2(GetNormalized(0), GetNormalized(1)); }
      set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
    }

    public void StopMovement() { velocity = Vector2.zero; }

    public virtual void OnBeginDrag(PointerEventData eventData) {
      if (!isActiveAndEnabled) return;
      dragging = true;
      velocity = Vector2.zero;
    }
    public virtual void OnDrag(PointerEventData eventData) {
      if (!dragging || !isActiveAndEnabled || content == null) return;
      var d = eventData.delta;
      if (!horizontal) d.x = 0;
      if (!vertical) d.y = 0;
      Move(d);
    }
    public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

    protected override void OnEnable() {
      if (content == null) return;
      prevMin = ContentMin();
      reported = normalizedPosition;
    }

    // While dragged, velocity follows the content's motion; after, inertia carries the content on
    // and decelerates. onValueChanged fires when the normalized position has changed.
    protected virtual void LateUpdate() {
      if (content == null) return;
      float dt = Time.unscaledDeltaTime;
      if (dragging) {
        if (inertia && dt > 0) velocity = Vector2.Lerp(velocity, (ContentMin() - prevMin) / dt, dt * 10);
      } else if (velocity != Vector2.zero) {
        if (inertia) {
          var v = velocity;
          if (!horizontal) v.x = 0;
          if (!vertical) v.y = 0;
          Move(v * dt);
          velocity = velocity * Mathf.Pow(decelerationRate, dt);
          if (velocity.magnitude < 1) velocity = Vector2.zero;
        } else velocity = Vector2.zero;
      }
      prevMin = ContentMin();
      var n = normalizedPosition;
      if (n != reported) { reported = n; onValueChanged.Invoke(n); }
    }
  }

  public class LayoutElement : UIBehaviour {
    public float preferredWidth = -1, preferredHeight = -1;
  }

  public abstract class LayoutGroup : UIBehaviour {
    public RectOffset padding = new RectOffset();
  }
  public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
    public float spacing;
  }
  public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup {
    int laidOut;
    /// <summary>When its active children change, lays them out in a row (left padding, widths, spacing): the canvas's layout rebuild, which the engine runs before each frame.</summary>
    internal void Rebuild() {
      var row = new System.Collections.Generic.List<RectTransform>();
      for (int i = 0; i < transform.childCount; i++) if (transform.GetChild(i) is RectTransform c && c.gameObject.activeSelf) row.Add(c);
      if (row.Count == laidOut) return;
      laidOut = row.Count;
      float x = padding.left;
      foreach (var c in row) { c.localPosition = new Vector3(x + c.sizeDelta.x * c.pivot.x, c.localPosition.y, c.localPosition.z); x += c.sizeDelta.x + spacing; }
    }
  }
  public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
  public class GridLayoutGroup : LayoutGroup {
    public Vector2 spacing;
  }

  public class CanvasScaler : UIBehaviour {
    public Vector2 referenceResolution = new Vector2(800, 600);
    public float matchWidthOrHeight;
  }
}
