// Stand-in for the UI parts of UnityEngine: Canvas, CanvasGroup, RectOffset, UIVertex, the text
// layout (TextGenerator: a plain metric, half a font size per ASCII character, a full one otherwise)
// and RectTransformUtility (screen and world coordinates are the same: nothing is projected).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine {
  public enum RenderMode { ScreenSpaceCamera = 1 }

  public sealed class Canvas : Behaviour {
    public RenderMode renderMode;
    public Camera worldCamera { get; set; }
    public float planeDistance = 100f;
  }

  public sealed class CanvasGroup : Behaviour {
    float groupAlpha = 1f;
    public float alpha { get { return groupAlpha; } set { groupAlpha = Mathf.Clamp01(value); } }
    public bool interactable = true;
    public bool blocksRaycasts = true;
  }

  [Serializable]
  public class RectOffset { public int left, right, top, bottom; }

  public enum TextAnchor { MiddleCenter = 4, LowerLeft = 6 }

  [Serializable]
  public struct UIVertex {
    public Vector3 position;
    public Color32 color;
    public static UIVertex simpleVert { get { return new UIVertex { color = new Color32(255, 255, 255, 255) }; } }
  }

  public struct UILineInfo { public int startCharIdx; public float height; }

  public struct TextGenerationSettings {
    internal int fontSize;
    internal float lineSpacing;
    internal Vector2 extents;
  }

  public sealed class TextGenerator {
    static readonly Regex Tag = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>");
    readonly List<UIVertex> vertList = new List<UIVertex>();
    readonly List<UILineInfo> lineList = new List<UILineInfo>();
    internal float width;
    public IList<UIVertex> verts { get { return vertList; } }
    public IList<UILineInfo> lines { get { return lineList; } }

    // Four vertices per character (rich-text tags and line breaks get empty quads), laid out from
    // the top left of the extents, wrapping at their width when it is above 0.
    public bool Populate(string str, TextGenerationSettings s) {
      str = str ?? "";
      vertList.Clear(); lineList.Clear(); width = 0;
      var inTag = new bool[str.Length];
      foreach (Match m in Tag.Matches(str)) for (int k = 0; k < m.Length; k++) inTag[m.Index + k] = true;
      float lh = s.fontSize * s.lineSpacing, left = -s.extents.x / 2, top = s.extents.y / 2, x = 0, y = 0;
      lineList.Add(new UILineInfo { startCharIdx = 0, height = lh });
      for (int i = 0; i < str.Length; i++) {
        char c = str[i];
        float w = c == '\n' || inTag[i] ? 0 : (c < 0x80 || (c >= 0xFF61 && c <= 0xFF9F) ? s.fontSize * 0.5f : s.fontSize);
        if (w > 0 && s.extents.x > 0 && x > 0 && x + w > s.extents.x) { x = 0; y -= lh; lineList.Add(new UILineInfo { startCharIdx = i, height = lh }); }
        float l = left + x, t = top + y;
        foreach (var p in new[] { new Vector3(l, t), new Vector3(l + w, t), new Vector3(l + w, t - lh), new Vector3(l, t - lh) }) {
          var v = UIVertex.simpleVert; v.position = p; vertList.Add(v);
        }
        x += w;
        width = Math.Max(width, x);
        if (c == '\n') { x = 0; y -= lh; lineList.Add(new UILineInfo { startCharIdx = i + 1, height = lh }); }
      }
      return true;
    }
    public float GetPreferredWidth(string str, TextGenerationSettings s) { s.extents.x = 0; Populate(str, s); return width; }
  }

  public static class RectTransformUtility {
    public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return worldPoint; }
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
      localPoint = rect.InverseTransformPoint(screenPoint);
      return true;
    }
  }
}
