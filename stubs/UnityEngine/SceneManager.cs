// Stand-in for UnityEngine.SceneManagement: loading scene "X" builds it as one root GameObject
// "X" holding the scene's root component, the class named "XScene", else "X", in any namespace
// (the convention of the game's BaseGameScene.GetGameSubScenes). "Empty", or a name with no
// class, holds nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
  public enum LoadSceneMode { Single, Additive }

  internal sealed class SceneData {
    static int nextHandle = 1;
    public readonly string name;
    public readonly int handle = nextHandle++;
    public readonly List<GameObject> roots = new List<GameObject>();
    public bool isLoaded;
    public SceneData(string name) { this.name = name; }
  }

  public struct Scene {
    internal readonly SceneData data;
    internal Scene(SceneData data) { this.data = data; }
    public string name { get { return data?.name; } }
    public bool isLoaded { get { return data != null && data.isLoaded; } }
    public int handle { get { return data?.handle ?? 0; } }
    public bool IsValid() { return data != null && (data.isLoaded || SceneManager.Contains(data)); }
    public GameObject[] GetRootGameObjects() { return data == null ? new GameObject[0] : data.roots.Where(g => !g.destroyed).ToArray(); }
    public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
    public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
    public override bool Equals(object o) { return o is Scene s && s.data == data; }
    public override int GetHashCode() { return handle; }
  }

  public static class SceneManager {
    static readonly List<SceneData> scenes = new List<SceneData>();
    static SceneData active;
    internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad") { isLoaded = true };
    static Dictionary<string, Type> sceneTypes;
    static int assemblyCount;

    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    public static event UnityAction<Scene> sceneUnloaded;
    public static event UnityAction<Scene, Scene> activeSceneChanged;

    internal static bool Contains(SceneData sd) { return scenes.Contains(sd); }
    internal static IEnumerable<SceneData> AllScenes() { return scenes; }
    internal static IEnumerable<GameObject> AllRootObjects() {
      return scenes.Where(s => s.isLoaded).Concat(new[] { DontDestroyScene }).SelectMany(s => s.roots.ToArray()).Where(g => !g.destroyed);
    }

    internal static SceneData GetActiveSceneData() {
      if (active == null) {
        active = new SceneData("Untitled") { isLoaded = true };
        scenes.Add(active);
      }
      return active;
    }

    public static int sceneCount { get { return scenes.Count; } }
    public static Scene GetSceneAt(int index) { return new Scene(scenes[index]); }
    /// <summary>
    /// Before any scene is loaded, or after the last one is unloaded, active is null, so this
    /// returns an invalid Scene. In Unity some scene is always active.
    /// </summary>
    public static Scene GetActiveScene() { return new Scene(active); }
    public static Scene GetSceneByName(string name) { return new Scene(scenes.FirstOrDefault(s => s.name == name)); }
    public static bool SetActiveScene(Scene scene) {
      if (scene.data == null || !scene.data.isLoaded) return false;
      var old = active;
      active = scene.data;
      if (old != active) activeSceneChanged?.Invoke(new Scene(old), scene);
      return true;
    }

    public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
    public static void LoadScene(string sceneName, LoadSceneMode mode) {
      var op = LoadSceneAsync(sceneName, mode);
      Engine.Complete(op);
    }
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
      var op = new AsyncOperation();
      op.action = () => Load(sceneName, mode);
      Engine.AddPending(op);
      return op;
    }

    static void Load(string sceneName, LoadSceneMode mode) {
      if (mode == LoadSceneMode.Single) {
        foreach (var s in scenes.ToArray()) Unload(s);
        active = null;
      }
      var sd = new SceneData(sceneName);
      scenes.Add(sd);
      var type = FindSceneType(sceneName);
      // An unknown name still loads here, as an empty scene. Unity refuses to load a scene that is
      // not in the build and logs an error.
      if (type != null) {
        var root = new GameObject(sceneName, true);
        root.activeSelfRaw = false;
        root.sceneData = sd;
        sd.roots.Add(root);
        var c = root.AddComponent(type);
        Placeholders.FillRoot(c);
        sd.isLoaded = true;
        // A loaded scene's objects all get Awake before any OnEnable.
        root.activeSelfRaw = true;
        foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(false)) Engine.Wake(mb);
        Engine.Propagate(root, true);
      }
      sd.isLoaded = true;
      if (mode == LoadSceneMode.Single || active == null) SetActiveScene(new Scene(sd));
      sceneLoaded?.Invoke(new Scene(sd), mode);
    }

    public static AsyncOperation UnloadSceneAsync(string sceneName) {
      var sd = scenes.FirstOrDefault(s => s.name == sceneName);
      return UnloadSceneAsync(new Scene(sd));
    }
    public static AsyncOperation UnloadSceneAsync(Scene scene) {
      var sd = scene.data;
      // Any scene held here can be unloaded, including the last one, unlike Unity, which refuses
      // to unload the last loaded scene.
      if (sd == null || !scenes.Contains(sd)) return null;
      var op = new AsyncOperation();
      op.action = () => Unload(sd);
      Engine.AddPending(op);
      return op;
    }

    static void Unload(SceneData sd) {
      if (!scenes.Contains(sd)) return;
      foreach (var go in sd.roots.ToArray()) go.DestroyNow();
      sd.isLoaded = false;
      scenes.Remove(sd);
      if (active == sd) {
        active = scenes.FirstOrDefault();
      }
      sceneUnloaded?.Invoke(new Scene(sd));
    }

    internal static void Drop(SceneData sd) { Unload(sd); active = null; }

    /// <summary>The root class of scene "X": "XScene", else "X", in any namespace.</summary>
    public static Type FindSceneType(string sceneName) {
      int count = AppDomain.CurrentDomain.GetAssemblies().Length;
      if (sceneTypes == null || count != assemblyCount) {
        assemblyCount = count;
        sceneTypes = new Dictionary<string, Type>();
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
          foreach (var t in Engine.SafeTypes(asm))
            if (typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !sceneTypes.ContainsKey(t.Name)) sceneTypes[t.Name] = t;
      }
      if (sceneTypes.TryGetValue(sceneName + "Scene", out var type)) return type;
      if (sceneTypes.TryGetValue(sceneName, out type)) return type;
      return null;
    }
  }
}
