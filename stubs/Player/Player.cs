// Stand-in for the Unity player: starts the game server stand-in, runs the
// [RuntimeInitializeOnLoadMethod] methods, loads scene Boot with the persistent systems the boot
// scene holds, and runs frames on typed commands (see README.md).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class UnityPlayer {
  static readonly Assembly game = typeof(BootScene).Assembly;

  public static int Main(string[] args) {
    string data = null, script = null;
    for (int i = 0; i + 1 < args.Length; i += 2) {
      if (args[i] == "--data") data = args[i + 1];
      else if (args[i] == "--script") script = args[i + 1];
    }
    using (var server = Start(data)) {
      var input = script != null ? new StreamReader(script) : Console.In;
      string line;
      while ((line = input.ReadLine()) != null) {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) continue;
        Console.WriteLine("> " + line);
        if (line == "quit") break;
        try {
          Run(line);
        } catch (Exception e) {
          Console.WriteLine("! " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }
      }
    }
    return 0;
  }

  static bool started;

  /// <summary>Starts the server stand-in and loads scene Boot, as the player does at launch.</summary>
  public static GameServer.GameServer Start(string data) {
    Engine.DataPath = data ?? Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
    GameServer.GameServer server = null;
    try { server = GameServer.GameServer.Start(Engine.DataPath); } catch (ArgumentException e) { Console.WriteLine("! " + e.Message); Environment.Exit(1); }
    Environment.SetEnvironmentVariable("UNITY_HOST_MAP", HostMap(server.Url));
    if (!started) {
      started = true;
      LoadArrayCounts();
      SceneManager.sceneLoaded += (s, m) => Console.WriteLine("[scene] loaded " + s.name);
      SceneManager.sceneUnloaded += s => Console.WriteLine("[scene] unloaded " + s.name);
      SceneManager.activeSceneChanged += (a, b) => Console.WriteLine("[scene] active " + b.name);
    }
    Engine.RunInitializeMethods(RuntimeInitializeLoadType.BeforeSceneLoad, game);
    SceneManager.LoadScene("Boot");
    AddSystems();
    Engine.RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad, game);
    return server;
  }

  /// <summary>UNITY_HOST_MAP: the API and storage hosts the game's ServerSettings names (each server type's) mapped onto the server stand-in.</summary>
  static string HostMap(string url) {
    var type = Game.Core.Net.ServerSettings.type;
    var map = new System.Collections.Generic.List<string>();
    foreach (Game.Core.Net.ServerSettings.Type t in Enum.GetValues(typeof(Game.Core.Net.ServerSettings.Type))) {
      Game.Core.Net.ServerSettings.type = t;
      map.Add(Game.Core.Net.ServerSettings.API_SERVER + "=" + url);
      map.Add(Game.Core.Net.ServerSettings.STORAGE_SERVER + "=" + url + "/storage");
    }
    Game.Core.Net.ServerSettings.type = type;
    return string.Join(";", map.Distinct());
  }

  /// <summary>What the scene files hold in serialized arrays: scenes/*.txt, lines "Type.field count [Component [field=value]...]".</summary>
  static void LoadArrayCounts() {
    var dir = Path.Combine(AppContext.BaseDirectory, "scenes");
    if (!Directory.Exists(dir)) return;
    foreach (var line in Directory.GetFiles(dir, "*.txt").SelectMany(File.ReadAllLines)) {
      var p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      if (p.Length >= 2 && !p[0].StartsWith("#")) Placeholders.Arrays[p[0]] = p.Skip(1).ToArray();
    }
  }

  /// <summary>The persistent systems the boot scene holds, with their serialized references.</summary>
  static GameObject systemRoot;

  static void AddSystems() {
    var root = systemRoot = new GameObject("System");
    root.SetActive(false);
    Add(root, typeof(BaseSystem), typeof(SceneController), typeof(Base.Net.HttpConnector), typeof(SoundManager));
    Add(new GameObject("EventSystem"), typeof(SingleEventSystem), typeof(Base.Ui.ScreenEventSystem)).transform.SetParent(root.transform);
    Add(new GameObject("SystemView"), typeof(Game.Core.Ui.SystemView), typeof(Game.Core.Ui.ScreenView)).transform.SetParent(root.transform);
    Add(new GameObject("LoadingScreen"), typeof(Common.Ui.LoadingScreen)).transform.SetParent(root.transform);
    Add(new GameObject("IAPManager"), typeof(IAPManager)).transform.SetParent(root.transform);
    Add(new GameObject("PermissionManager"), typeof(PermissionManager)).transform.SetParent(root.transform);
    Add(new GameObject("NotificationManager"), typeof(NotificationManager)).transform.SetParent(root.transform);
    root.SetActive(true);
  }

  static GameObject Add(GameObject go, params Type[] types) {
    foreach (var t in types) Placeholders.Fill(go.AddComponent(t));
    return go;
  }

  static void Run(string line) {
    var parts = line.Split(new[] { ' ' }, 2);
    var rest = parts.Length > 1 ? parts[1].Trim() : "";
    switch (parts[0]) {
      case "wait": Engine.Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
      case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest)); Engine.Frame(); break;
      case "scene": ChangeScene(rest); break;
      case "click": Click(rest); break;
      case "input": SetInput(rest); break;
      case "host": Host.Command(rest); break;
      case "scenes": Scenes(); break;
      case "screen": Console.Write(Screen()); break;
      case "touch": case "flick": Touch(rest); break;
      case "pause": Engine.ApplicationPause(bool.Parse(rest)); Engine.Frame(); break;
      case "log": Debug.unityLogger.logEnabled = rest != "off"; break;
      default: Console.WriteLine("! unknown command " + parts[0]); break;
    }
  }

  /// <summary>A finger down at X Y and up the next frame (`touch X Y`), or down at X1 Y1, moved to X2 Y2 over six frames and
  /// up (`flick X1 Y1 X2 Y2`): Input's mouse button 0 and mousePosition, as a touch reaches the game on the device.</summary>
  public static void Touch(string rest) {
    var v = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
    Vector3 from = new Vector3(v[0], v[1]), to = v.Length > 3 ? new Vector3(v[2], v[3]) : from;
    Input.mousePosition = from;
    Input.PressKey(KeyCode.Mouse0);
    Engine.Frame();
    for (int i = 1; i <= 6 && to != from; i++) { Input.mousePosition = Vector3.Lerp(from, to, i / 6f); Engine.Frame(); }
    Input.ReleaseKey(KeyCode.Mouse0);
    Engine.Frame();
  }

  /// <summary>The change BaseGameScene.ChangeScene makes past its checks (its ChangeSceneRoutine): the name mapped by
  /// CheckNextScene (Farm opens Home in farm mode), the old scenes unloaded, Menu and the like opened over the current one.</summary>
  public static void ChangeScene(string name) {
    var scene = SceneController.GetActiveBaseScene() as BaseGameScene;
    if (scene == null) { SceneController.ChangeScene(name, BaseGameScene.IsUnloadScene(name)); return; }
    scene.StartCoroutine((System.Collections.IEnumerator)typeof(BaseGameScene).GetMethod("ChangeSceneRoutine", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scene, new object[] { name, false, false }));
  }

  static Type FindType(string name) {
    return game.GetTypes().FirstOrDefault(t => t.FullName == name) ?? game.GetTypes().FirstOrDefault(t => t.Name == name)
      ?? throw new ArgumentException("no type " + name);
  }

  /// <summary>The active, enabled component of the type, the active scene's first.</summary>
  public static Component Find(Type type, int index = 0) {
    var found = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>()
      .Where(c => !(c is Behaviour b) || b.isActiveAndEnabled)
      .OrderBy(c => c.gameObject.scene == SceneManager.GetActiveScene() ? 0 : 1).Skip(index).FirstOrDefault();
    return found ?? throw new ArgumentException("no active " + type.Name);
  }

  public static void Click(string rest) {
    var parts = rest.Split(new[] { ' ' }, 2);
    int dot = parts[0].LastIndexOf('.');
    var typeName = parts[0].Substring(0, dot).Split('#');
    var type = FindType(typeName[0]);
    var name = parts[0].Substring(dot + 1);
    var target = typeName.Length > 1 ? Find(type, int.Parse(typeName[1])) : Find(type);
    var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name).ToArray();
    // A field instead of a handler: a tap on the button that object holds (all its onClick listeners run, e.g. a tutorial's tap guidance).
    var tapped = methods.Length == 0 ? type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(target) : null;
    if (tapped != null) { ((tapped as GameObject)?.transform ?? ((Component)tapped).transform).GetComponentInChildren<Button>(true).onClick.Invoke(); return; }
    var method = methods.FirstOrDefault(m => m.GetParameters().Length == (parts.Length > 1 ? 1 : 0))
      ?? methods.FirstOrDefault() ?? throw new ArgumentException("no handler " + parts[0]);
    // "^path": a scene object (the scene data's form: the scene root's field, else the handler's own), as a button wired to the handler passes itself.
    var scene = parts.Length > 1 && parts[1].StartsWith("^") ? target.transform.root.GetComponents<Component>().Append(target)
      .Select(r => Placeholders.Walk(r, parts[1].Substring(1))).FirstOrDefault(x => x != null) ?? throw new ArgumentException("no object " + parts[1]) : null;
    var args = method.GetParameters().Select((p, i) => i > 0 && p.HasDefaultValue ? p.DefaultValue : scene ?? Convert(parts.Length > 1 ? parts[1] : null, p.ParameterType, target)).ToArray();
    method.Invoke(target, args);
  }

  internal static object Convert(string arg, Type type, Component target = null) {
    if (arg == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
    if (type.IsEnum) return Enum.Parse(type, arg);
    if (typeof(Component).IsAssignableFrom(type)) return target.GetComponentsInChildren(type)[int.Parse(arg)];
    if (type == typeof(string) || type == typeof(object)) return arg;
    return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
  }

  static void SetInput(string rest) {
    var parts = rest.Split(new[] { ' ' }, 2);
    int dot = parts[0].LastIndexOf('.');
    var type = FindType(parts[0].Substring(0, dot));
    var value = Placeholders.Walk(Find(type), parts[0].Substring(dot + 1)) ?? throw new ArgumentException("no field " + parts[0]);
    if (value is Slider slider) { slider.value = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture); return; }
    if (value is Toggle toggle) { toggle.isOn = bool.Parse(parts[1]); return; }
    var inputField = (InputField)value;
    inputField.text = parts.Length > 1 ? parts[1] : "";
    inputField.onEndEdit.Invoke(inputField.text);
  }

  static void Scenes() {
    var active = SceneManager.GetActiveScene();
    for (int i = 0; i < SceneManager.sceneCount; i++) {
      var s = SceneManager.GetSceneAt(i);
      Console.WriteLine((s == active ? "* " : "  ") + s.name);
    }
  }

  /// <summary>The loaded scenes' active objects, with what their UI components show.</summary>
  public static string Screen() {
    var sb = new StringBuilder();
    var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).ToList();
    if (systemRoot != null) scenes.Add(systemRoot.scene);
    foreach (var s in scenes) {
      sb.AppendLine("== " + s.name);
      foreach (var root in s.GetRootGameObjects()) Describe(root, 1, sb);
    }
    return sb.ToString();
  }

  static void Describe(GameObject go, int depth, StringBuilder sb) {
    if (!go.activeSelf) return;
    var shows = go.GetComponents<Component>().Select(Show).Where(x => x != null).ToArray();
    sb.Append(' ', depth * 2).Append(go.name);
    if (shows.Length > 0) sb.Append(": ").Append(string.Join(", ", shows));
    sb.AppendLine();
    foreach (Transform child in go.transform) Describe(child.gameObject, depth + 1, sb);
  }

  static string Show(Component c) {
    switch (c) {
      case Text t: return "Text \"" + t.text + "\"";
      case global::Player p: return "lane " + p.lane + (p.IsMine() ? " (mine)" : "");
      case InputField f: return "InputField \"" + f.text + "\"";
      case Toggle t: return "Toggle " + (t.isOn ? "on" : "off");
      case Slider s: return "Slider " + s.value;
      case Image i: return "Image " + (i.sprite != null ? i.sprite.name : "none") + (i.fillAmount < 1f ? " fill " + i.fillAmount : "");
      case AudioSource a: return a.isPlaying ? "AudioSource " + a.clip.name + (a.loop ? " loop" : "") + " volume " + a.volume : null;
      default: return null;
    }
  }
}
