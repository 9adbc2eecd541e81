// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem (current = the first enabled
// one; RaycastAll finds the UI graphics under a screen point, topmost first), the event data,
// the handler interfaces and EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
  public abstract class UIBehaviour : MonoBehaviour {
    protected virtual void OnEnable() { }
    protected virtual void OnDisable() { }
  }

  public class EventSystem : UIBehaviour {
    static readonly List<EventSystem> systems = new List<EventSystem>();
    public int pixelDragThreshold = 10;

    public static EventSystem current {
      get { systems.RemoveAll(s => s == null); return systems.Count > 0 ? systems[0] : null; }
      set { if (value == null) return; systems.Remove(value); systems.Insert(0, value); }
    }
    protected override void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
    protected override void OnDisable() { systems.Remove(this); }

    // Graphics later in the scenes' hierarchy are drawn over earlier ones, so they come first.
    public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
      raycastResults.Clear();
      // Unlike Unity, which asks each active raycaster and sorts the hits by depth and sorting
      // order, this stub tests every Graphic it finds and fills only the result's gameObject.
      var graphics = FindObjectsOfType<Graphic>();
      for (int i = graphics.Length - 1; i >= 0; i--) {
        if (graphics[i].Hit(eventData.position)) raycastResults.Add(new RaycastResult { gameObject = graphics[i].gameObject });
      }
    }
  }

  public class BaseEventData {
    /// <summary>
    /// The event system argument is dropped here, while Unity's BaseEventData keeps it.
    /// </summary>
    public BaseEventData(EventSystem eventSystem) { }
  }

  public class PointerEventData : BaseEventData {
    public Vector2 position;
    public Vector2 delta;
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
  }

  public struct RaycastResult { public GameObject gameObject; }

  public interface IEventSystemHandler { }
  public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
  public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
  public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
  public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

  public enum EventTriggerType { PointerDown = 2, PointerUp = 3, PointerClick = 4, BeginDrag = 13, EndDrag = 14 }

  public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IEndDragHandler {
    [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
    [Serializable]
    public class Entry {
      public EventTriggerType eventID = EventTriggerType.PointerClick;
      public TriggerEvent callback = new TriggerEvent();
    }
    public List<Entry> triggers = new List<Entry>();

    void Execute(EventTriggerType id, BaseEventData eventData) {
      foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(eventData);
    }
    public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
    public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
    public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
    public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
    public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
  }
}
