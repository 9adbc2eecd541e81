// Stand-in for Unity's runtime services: Debug (printed to standard output), Application and its
// data paths (in the run's data folder), Screen, Input (keys set by the Player),
// Resources, and blank assets (ScriptableObject, Sprite, Texture...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
  public enum LogType { Error, Assert, Warning, Log, Exception }

  public interface ILogger {
    bool logEnabled { get; set; }
    LogType filterLogType { get; set; }
    void Log(object message);
  }

  public class Logger : ILogger {
    public bool logEnabled { get; set; } = true;
    public LogType filterLogType { get; set; } = LogType.Log;
    public void Log(object message) { Debug.Write(LogType.Log, message); }
  }

  public static class Debug {
    static readonly Logger defaultLogger = new Logger();
    public static ILogger logger { get { return defaultLogger; } }
    public static ILogger unityLogger { get { return defaultLogger; } }

    internal static void Write(LogType type, object message) {
      if (!defaultLogger.logEnabled) return;
      var text = message == null ? "Null" : message.ToString();
      Console.Out.WriteLine("[" + type + "] " + text);
      Application.Received(text, type);
    }
    public static void Log(object message) { Write(LogType.Log, message); }
    public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
    public static void LogWarning(object message) { Write(LogType.Warning, message); }
    public static void LogError(object message) { Write(LogType.Error, message); }
    public static void LogException(Exception e) { Write(LogType.Exception, e); }
  }

  public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

  public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    // A log raised while a handler runs is printed but not handed back to the handlers, so a handler that logs (the log view
    // starting a coroutine on its hidden window) does not call itself without end.
    static bool handing;
    internal static void Received(string text, LogType type) {
      if (handing) return;
      handing = true;
      try { logMessageReceived?.Invoke(text, "", type); } finally { handing = false; }
    }

    public static int targetFrameRate { get; set; } = -1;
    public static bool isEditor { get { return false; } }
    public static bool isPlaying { get { return true; } }
    public static string unityVersion { get { return "5.6.0f3"; } }
    public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
    public static string persistentDataPath { get { return Dir("persistent"); } }
    public static string temporaryCachePath { get { return Dir("cache"); } }
    static string Dir(string name) { var p = Path.Combine(Engine.DataPath, name); Directory.CreateDirectory(p); return p; }

    /// <summary>URLs the game opened (a browser or store); the Player prints them.</summary>
    public static readonly List<string> openedUrls = new List<string>();
    public static void OpenURL(string url) { openedUrls.Add(url); Console.Out.WriteLine("[OpenURL] " + url); }
    public static bool quitRequested;
    public static void Quit() { quitRequested = true; Console.Out.WriteLine("[Quit]"); }
  }

  public struct Resolution { public int width, height, refreshRate; }

  public static class Screen {
    /// <summary>The device's screen: a 1080 x 1920 portrait phone.</summary>
    public static int width { get; private set; } = 1080;
    public static int height { get; private set; } = 1920;
    public static float dpi { get { return 420f; } }
    public static bool fullScreen { get; set; } = true;
    public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
    public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
  }

  public enum TouchPhase { Began, Ended = 3, Canceled }
  public struct Touch {
    public Vector2 position;
    public TouchPhase phase;
  }

  public static class Input {
    static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
    public static bool multiTouchEnabled { get; set; } = true;
    public static Vector3 mousePosition { get; set; }
    public static int touchCount { get { return 0; } }
    public static Touch GetTouch(int i) { throw new ArgumentException("Index out of bounds."); }

    /// <summary>The key is down for the next frame (the Player's `key` command).</summary>
    public static void PressKey(KeyCode key) { down.Add(key); held.Add(key); }
    /// <summary>The key is up for the next frame (a finger lifted: the Player's `touch` and `flick`).</summary>
    public static void ReleaseKey(KeyCode key) { up.Add(key); }
    internal static void EndFrame() { down.Clear(); held.Clear(); up.Clear(); }
    public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
    public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
    /// <summary>The default input manager's "Fire1": mouse button 0 (the Player's `key Mouse0`).</summary>
    public static bool GetButtonDown(string name) { return name == "Fire1" && GetMouseButtonDown(0); }
  }

  public enum KeyCode { Escape = 27, Mouse0 = 323 }

  public class ScriptableObject : Object {
    public static ScriptableObject CreateInstance(Type t) { return (ScriptableObject)Activator.CreateInstance(t, true); }
  }

  /// <summary>A blank asset: the stand-in holds no art, sound or font data.</summary>
  public class Texture : Object {
    public int width { get; set; } = 1;
    public int height { get; set; } = 1;
  }
  public enum TextureFormat { RGB24 = 3 }
  public class Texture2D : Texture {
    byte[] data = new byte[0];
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
    public bool LoadImage(byte[] bytes) { data = bytes ?? new byte[0]; return true; }
    public byte[] EncodeToPNG() { return data; }
    public void Apply() { }
    public void ReadPixels(Rect source, int destX, int destY) { }
  }
  public class RenderTexture : Texture {
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    public static RenderTexture active { get; set; }
  }
  public sealed class Sprite : Object {
    public Texture2D texture { get; private set; } = new Texture2D(1, 1);
    public Rect rect { get; private set; } = new Rect(0, 0, 1, 1);
    public Vector2 pivot { get; private set; }
    public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0)); } }
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" }; }
  }
  public class Mesh : Object { public Bounds bounds { get; set; } }
  public class TextAsset : Object {
    readonly byte[] data;
    public TextAsset() : this(new byte[0]) { }
    public TextAsset(byte[] bytes) { data = bytes; }
    public byte[] bytes { get { return data; } }
  }

  public static class Resources {
    public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); Engine.AddPending(op); return op; }
    /// <summary>The asset at path, of its own type: a ScriptableObject asset is named after its class, anything else a prefab.</summary>
    public static Object Load(string path) {
      var name = Path.GetFileName(path);
      var t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Engine.SafeTypes).FirstOrDefault(x => x.Name == name && typeof(ScriptableObject).IsAssignableFrom(x));
      return Load(path, t ?? typeof(GameObject));
    }
    public static Object Load(string path, Type type) {
      var m = typeof(Placeholders).GetMethod("Blank").MakeGenericMethod(type);
      return (Object)m.Invoke(null, new object[] { Path.GetFileName(path) });
    }
  }

  public static class SystemInfo {
    public static string deviceUniqueIdentifier { get { return "stand-in-device-0001"; } }
    public static string deviceModel { get { return "Stand-in Phone"; } }
    public static string operatingSystem { get { return "Android OS 8.0.0 / API-26"; } }
    public static bool graphicsMultiThreaded { get { return false; } }
  }

}
