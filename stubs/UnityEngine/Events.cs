// Stand-in for UnityEngine.Events: UnityEvent calls its listeners, as Unity's does.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);
  public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

  public abstract class UnityEventBase {
    /// <summary>The listeners the scene wires (scene data's "^path.Method"), counted apart from those added at run time.</summary>
    internal int persistent;
    public int GetPersistentEventCount() { return persistent; }
  }

  [Serializable]
  public class UnityEvent : UnityEventBase {
    readonly List<UnityAction> listeners = new List<UnityAction>();
    public void AddListener(UnityAction call) { listeners.Add(call); }
    public void RemoveListener(UnityAction call) { listeners.Remove(call); }
    public void RemoveAllListeners() { listeners.Clear(); }
    public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
  }

  [Serializable]
  public class UnityEvent<T0> : UnityEventBase {
    readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
    public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
    public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
    public void RemoveAllListeners() { listeners.Clear(); }
    public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
  }

  [Serializable]
  public class UnityEvent<T0, T1> : UnityEventBase {
    readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();
    public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
    /// <summary>
    /// This two-argument event has no RemoveListener, unlike Unity's.
    /// </summary>
    public void RemoveAllListeners() { listeners.Clear(); }
    public void Invoke(T0 arg0, T1 arg1) { foreach (var l in listeners.ToArray()) l(arg0, arg1); }
  }
}
