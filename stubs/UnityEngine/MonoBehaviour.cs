// Stand-in for UnityEngine.MonoBehaviour and the coroutine types. The loop that calls them is
// UnityEngine.Engine (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
  public class MonoBehaviour : Behaviour {
    internal bool awoken, started, live;
    internal readonly List<Coroutine> coroutines = new List<Coroutine>();

    public Coroutine StartCoroutine(IEnumerator routine) {
      if (routine == null) throw new NullReferenceException("routine is null");
      if (gameObjectRef == null || !gameObjectRef.activeInHierarchy) {
        Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
        return null;
      }
      var co = new Coroutine(this, routine);
      coroutines.Add(co);
      Engine.StartCoroutine(co);
      return co;
    }
    public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
    public void StopCoroutine(IEnumerator routine) {
      foreach (var co in coroutines.ToArray()) if (co.Root == routine) co.Stop();
    }
    public void StopAllCoroutines() { foreach (var co in coroutines.ToArray()) co.Stop(); }

    public void Invoke(string methodName, float time) {
      Engine.After(time, () => { if (this) Engine.Invoke(this, methodName, null); }, this, methodName);
    }
    public void CancelInvoke() { Engine.CancelTimers(this, null); }

  }

  public class YieldInstruction { }

  public sealed class Coroutine : YieldInstruction {
    internal readonly MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal IEnumerator Root;
    internal bool done;
    internal object waitFor;
    internal float waitUntil;
    internal int resumeFrame;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
      this.owner = owner; Root = routine; stack.Push(routine);
    }
    internal void Stop() {
      done = true;
      stack.Clear();
      owner.coroutines.Remove(this);
    }
    public bool IsDone { get { return done; } }
  }

  public sealed class WaitForSeconds : YieldInstruction {
    internal float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }
  public sealed class WaitForEndOfFrame : YieldInstruction { }

  public abstract class CustomYieldInstruction : IEnumerator {
    public abstract bool keepWaiting { get; }
    public object Current { get { return null; } }
    public bool MoveNext() { return keepWaiting; }
    public virtual void Reset() { }
  }
  public sealed class WaitForSecondsRealtime : CustomYieldInstruction {
    float until;
    public float waitTime { get; set; }
    public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
    public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
  }
  public sealed class WaitUntil : CustomYieldInstruction {
    readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting { get { return !predicate(); } }
  }
  public sealed class WaitWhile : CustomYieldInstruction {
    readonly Func<bool> predicate;
    public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting { get { return predicate(); } }
  }

  /// <summary>A scene load or other job that completes on a later frame.</summary>
  public class AsyncOperation : YieldInstruction {
    internal bool done;
    internal Action action;
    public bool isDone { get { return done; } }
    /// <summary>
    /// progress is only ever 0 or 1 in this stub, unlike Unity, which reports intermediate values
    /// while an operation runs.
    /// </summary>
    public float progress { get { return done ? 1f : 0f; } }
    public event Action<AsyncOperation> completed;
    internal void Complete() { done = true; completed?.Invoke(this); }
  }

  public static class Time {
    public const float FrameStep = 1f / 60f;
    static float scale = 1f;
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
    public static float timeSinceLevelLoad { get; internal set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static int frameCount { get; internal set; }
    public static float timeScale {
      get { return scale; }
      set { if (value < 0) throw new ArgumentException("Time.timeScale is out of range."); scale = value; }
    }
  }
}
