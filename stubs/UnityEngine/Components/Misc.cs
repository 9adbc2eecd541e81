// Stand-in for Unity's immediate-mode debug GUI (GUI, GUILayout, GUIStyle), GL, DefaultExecutionOrder and UnityEngine.Assertions: they accept the calls and draw nothing.
using System;

namespace UnityEngine {
  public class GUIStyle {
    public int fontSize;
    public TextAnchor alignment;
    public GUIStyle() { }
    public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; }
  }
  public sealed class GUISkin : Object {
    public GUIStyle button { get; } = new GUIStyle();
  }
  public static class GUI {
    public static GUISkin skin { get; } = new GUISkin();
  }
  public static class GUILayout {
    public static void BeginArea(Rect screenRect) { }
    public static void EndArea() { }
    public static void BeginVertical() { }
    public static void EndVertical() { }
    public static void FlexibleSpace() { }
    public static void Label(string text, GUIStyle style) { }
  }

  public static class GL {
    public static void IssuePluginEvent(IntPtr callback, int eventID) { }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class DefaultExecutionOrder : Attribute {
    public DefaultExecutionOrder(int order) { }
  }
}

namespace UnityEngine.Assertions {
  /// <summary>Named by `using` lines only; no assertion is called.</summary>
  public static class Assert { }
}
