// The Unity player loop of the stand-in: lifecycle messages in Unity's order, coroutines,
// timers, deferred destroys and a fixed time step of 1/60 s per frame, so runs repeat.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public static class Engine {
    static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    static readonly List<Coroutine> running = new List<Coroutine>();
    static readonly List<Object> destroyQueue = new List<Object>();
    static readonly List<Task> pendingTasks = new List<Task>();
    static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
    class Timer { public float at; public Action action; public MonoBehaviour owner; public string name; }
    static readonly List<Timer> timers = new List<Timer>();
    static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
    static string dataPath;

    /// <summary>The run's data folder (persistentDataPath, caches).</summary>
    public static string DataPath {
      get {
        // The stub makes a new temporary folder for each run unless one is set, whereas Unity's
        // persistentDataPath stays the same between launches, so saved data and cached bundles do
        // not carry over here.
        if (dataPath == null) DataPath = Path.Combine(Path.GetTempPath(), "unity-run-" + Guid.NewGuid().ToString("N"));
        return dataPath;
      }
      set { dataPath = value; Directory.CreateDirectory(value); }
    }

    /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of the given load type.</summary>
    public static void RunInitializeMethods(RuntimeInitializeLoadType type, params Assembly[] assemblies) {
      // Nothing calls this on its own: the caller picks when each load type fires and which
      // assemblies are searched, whereas Unity runs these methods itself at startup.
      foreach (var asm in assemblies)
        foreach (var t in SafeTypes(asm))
          foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
            var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
            if (a != null && a.loadType == type) m.Invoke(null, null);
          }
    }
    internal static IEnumerable<Type> SafeTypes(Assembly asm) {
      try { return asm.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }

    // ---- messages ----
    static MethodInfo FindMethod(Type type, string name, int argc) {
      var key = (type, name + "/" + argc);
      if (methodCache.TryGetValue(key, out var m)) return m;
      for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
        m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
          .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
        if (m != null) break;
      }
      methodCache[key] = m;
      return m;
    }

    /// <summary>Calls a message method by name, as Unity does (private methods included).</summary>
    public static object Invoke(MonoBehaviour mb, string name, object arg) {
      var m = FindMethod(mb.GetType(), name, 1);
      if (m != null && arg != null) return Call(mb, m, arg);
      m = FindMethod(mb.GetType(), name, 0);
      if (m != null) return Call(mb, m);
      m = FindMethod(mb.GetType(), name, 1);
      if (m != null) return Call(mb, m, (object)null);
      return null;
    }

    static object Call(MonoBehaviour mb, MethodInfo m, params object[] args) {
      try {
        return m.Invoke(mb, args);
      } catch (TargetInvocationException e) {
        Debug.LogException(e.InnerException ?? e);
        return null;
      }
    }

    static void Message(MonoBehaviour mb, string name) {
      var m = FindMethod(mb.GetType(), name, 0);
      if (m != null) {
        var r = Call(mb, m);
        // Any message that returns IEnumerator is started as a coroutine here, whereas Unity does
        // so for Start but not for Awake, OnEnable or Update.
        if (r is IEnumerator e && mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
      }
    }

    internal static void Awaken(Component c) {
      if (!(c is Behaviour b)) return;
      if (c is MonoBehaviour mb) {
        Wake(mb);
        if (mb.enabledRaw && mb.gameObject.activeInHierarchy && !mb.destroyed) { mb.live = true; Message(mb, "OnEnable"); }
      }
    }
    internal static void Wake(MonoBehaviour mb) {
      if (mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
      mb.awoken = true;
      behaviours.Add(mb);
      Message(mb, "Awake");
    }
    internal static void Enable(Behaviour b) {
      if (b is MonoBehaviour mb) { if (!mb.awoken) Awaken(mb); else { mb.live = true; Message(mb, "OnEnable"); } }
    }
    internal static void Disable(Behaviour b) {
      if (b is MonoBehaviour mb && mb.awoken) { mb.live = false; Message(mb, "OnDisable"); }
    }
    internal static void Destroyed(Component c) {
      if (c is MonoBehaviour mb) {
        mb.StopAllCoroutines();
        CancelTimers(mb, null);
        if (mb.awoken) Message(mb, "OnDestroy");
        behaviours.Remove(mb);
      }
    }

    /// <summary>A hierarchy became active or inactive: Awake/OnEnable or OnDisable, depth first.</summary>
    internal static void Propagate(GameObject go, bool active) {
      if (!go.activeSelfRaw && active) return;
      foreach (var c in go.components.ToArray()) {
        if (c.destroyed || !(c is Behaviour b)) continue;
        if (active) {
          if (!go.activeInHierarchy) return;
          Awaken(c);
        } else if (c is MonoBehaviour mb) {
          if (mb.awoken && mb.enabledRaw) { mb.live = false; Message(mb, "OnDisable"); }
          mb.StopAllCoroutines();
        }
      }
      foreach (var child in go.transform.children.ToArray()) {
        if (child.gameObject.activeSelfRaw) Propagate(child.gameObject, active);
      }
    }

    // ---- coroutines ----
    internal static void StartCoroutine(Coroutine co) {
      running.Add(co);
      Step(co);
    }

    static void Step(Coroutine co) {
      co.waitFor = null;
      while (!co.done) {
        if (co.stack.Count == 0) { Finish(co); return; }
        var top = co.stack.Peek();
        bool more;
        try {
          more = top.MoveNext();
        } catch (Exception e) {
          Debug.LogException(e);
          Finish(co);
          return;
        }
        if (co.done) return;
        if (!more) { co.stack.Pop(); continue; }
        var cur = top.Current;
        switch (cur) {
          case null:
            co.resumeFrame = Time.frameCount + 1; co.waitFor = null; return;
          case IEnumerator nested:
            co.stack.Push(nested); continue;
          case Coroutine child:
            if (child.done) continue;
            co.waitFor = child; return;
          case WaitForSeconds w:
            co.waitFor = w; co.waitUntil = Time.time + w.seconds; return;
          case AsyncOperation op:
            if (op.isDone) { co.resumeFrame = Time.frameCount + 1; return; }
            co.waitFor = op; return;
          default:
            co.waitFor = cur; co.resumeFrame = Time.frameCount + 1; return;
        }
      }
    }

    static void Finish(Coroutine co) {
      co.done = true;
      co.stack.Clear();
      co.owner.coroutines.Remove(co);
    }

    static bool Ready(Coroutine co, bool endOfFrame) {
      switch (co.waitFor) {
        case null: return !endOfFrame && Time.frameCount >= co.resumeFrame;
        case Coroutine child: return child.done;
        case WaitForSeconds _: return !endOfFrame && Time.time >= co.waitUntil;
        case AsyncOperation op: return op.isDone;
        case WaitForEndOfFrame _: return endOfFrame;
        default: return !endOfFrame && Time.frameCount >= co.resumeFrame;
      }
    }

    static void RunCoroutines(bool endOfFrame) {
      foreach (var co in running.ToArray()) {
        if (co.done) continue;
        if (Ready(co, endOfFrame)) Step(co);
      }
      running.RemoveAll(c => c.done);
    }

    // ---- timers, destroys, pending work ----
    internal static void After(float seconds, Action action, MonoBehaviour owner = null, string name = null) {
      timers.Add(new Timer { at = Time.time + seconds, action = action, owner = owner, name = name });
    }
    internal static void CancelTimers(MonoBehaviour owner, string name) {
      timers.RemoveAll(t => t.owner == (object)owner && (name == null || t.name == name));
    }
    internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }

    /// <summary>Work (such as an HTTP request) the frame waits for before it ends, so runs repeat.</summary>
    internal static void AddPending(Task t) { lock (pendingTasks) pendingTasks.Add(t); }
    internal static void AddPending(AsyncOperation op) { pendingOps.Add(op); }
    internal static void Complete(AsyncOperation op) { pendingOps.Remove(op); op.action?.Invoke(); op.Complete(); }

    // ---- the frame ----
    /// <summary>Runs one frame.</summary>
    public static void Frame() {
      Time.frameCount++;
      Time.unscaledDeltaTime = Time.FrameStep;
      Time.deltaTime = Time.FrameStep * Time.timeScale;
      Time.time += Time.deltaTime;
      Time.timeSinceLevelLoad += Time.deltaTime;
      Time.unscaledTime += Time.FrameStep;
      // Real time here grows by the fixed step, whereas Unity reads it from a clock, so it stays
      // the same across runs.
      Time.realtimeSinceStartup += Time.FrameStep;

      foreach (var op in pendingOps.ToArray()) {
        pendingOps.Remove(op);
        op.action?.Invoke();
        op.Complete();
      }

      // The layout rebuild Unity makes before it renders the last frame: what that frame and the calls since changed is laid out before this frame's code reads positions.
      foreach (var mb in behaviours.ToArray()) if (mb is UI.HorizontalLayoutGroup g && Live(g)) g.Rebuild();
      foreach (var mb in behaviours.ToArray()) {
        if (!mb.started && Live(mb)) { mb.started = true; Message(mb, "Start"); }
      }
      // Each frame runs only Start, Update, LateUpdate and the 2D trigger step; Unity's loop also
      // has FixedUpdate, physics, OnGUI and rendering, none of which run here.
      foreach (var mb in behaviours.ToArray()) if (mb.started && Live(mb)) Message(mb, "Update");
      Triggers2D.Step();

      foreach (var t in timers.ToArray()) {
        if (t.at <= Time.time && timers.Remove(t)) t.action();
      }
      RunCoroutines(false);
      foreach (var mb in behaviours.ToArray()) if (mb.started && Live(mb)) Message(mb, "LateUpdate");
      Input.EndFrame();
      RunCoroutines(true);

      foreach (var o in destroyQueue.ToArray()) { destroyQueue.Remove(o); o.DestroyNow(); }

      Task[] tasks;
      lock (pendingTasks) { tasks = pendingTasks.ToArray(); pendingTasks.Clear(); }
      if (tasks.Length > 0) Task.WaitAll(tasks.Select(t => t.ContinueWith(_ => { })).ToArray(), TimeSpan.FromSeconds(60));
    }

    static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabledRaw && mb.gameObject != null && mb.gameObject.activeInHierarchy; }

    /// <summary>Runs frames for that much game time (unscaled).</summary>
    public static void Run(float seconds) {
      int frames = (int)Math.Round(seconds / Time.FrameStep);
      for (int i = 0; i < frames; i++) Frame();
    }

    /// <summary>Runs frames until the condition holds; false when maxFrames pass first.</summary>
    public static bool RunUntil(Func<bool> condition, int maxFrames = 60 * 120) {
      for (int i = 0; i < maxFrames; i++) {
        if (condition()) return true;
        Frame();
      }
      return condition();
    }

    /// <summary>Pauses or resumes the application (OnApplicationPause to every behaviour).</summary>
    public static void ApplicationPause(bool paused) {
      foreach (var mb in behaviours.ToArray()) if (Live(mb)) Invoke(mb, "OnApplicationPause", paused);
    }

    /// <summary>Forgets every object, scene, coroutine and timer, and restarts the random sequence: a fresh player, for tests.</summary>
    public static void Reset() {
      foreach (var sd in SceneManager.AllScenes().ToArray()) SceneManager.Drop(sd);
      foreach (var go in SceneManager.DontDestroyScene.roots.ToArray()) go.DestroyNow();
      behaviours.Clear(); running.Clear(); destroyQueue.Clear(); timers.Clear(); pendingOps.Clear();
      lock (pendingTasks) pendingTasks.Clear();
      Time.timeScale = 1f;
      Random.rng = new System.Random(0);
    }
  }
}
