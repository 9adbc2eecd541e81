// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Text, Image, RawImage,
// VertexHelper): they keep what the code sets and reads; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  public abstract class Graphic : UIBehaviour {
    Color graphicColor = Color.white;
    public virtual Color color { get { return graphicColor; } set { graphicColor = value; } }
    public bool raycastTarget = true;
    public RectTransform rectTransform { get { return (RectTransform)transform; } }
    public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

    protected virtual void OnPopulateMesh(VertexHelper vh) {
      var r = rectTransform.rect;
      var quad = new UIVertex[4];
      var corners = new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
      for (int i = 0; i < 4; i++) { quad[i] = UIVertex.simpleVert; quad[i].position = corners[i]; quad[i].color = color; }
      vh.Clear();
      vh.AddUIVertexQuad(quad);
    }

    // Whether a raycast at this screen point stops here: an active target under an enabled canvas,
    // not inside a group that lets rays through, whose rect holds the point.
    internal bool Hit(Vector2 screenPoint) {
      if (!raycastTarget || !isActiveAndEnabled) return false;
      var c = canvas;
      if (c == null || !c.isActiveAndEnabled) return false;
      foreach (var g in GetComponentsInParent<CanvasGroup>()) if (g.enabled && !g.blocksRaycasts) return false;
      return rectTransform.rect.Contains((Vector2)rectTransform.InverseTransformPoint(screenPoint));
    }
  }

  public abstract class MaskableGraphic : Graphic { }

  public class VertexHelper {
    readonly List<UIVertex> vertices = new List<UIVertex>();
    readonly List<int> indices = new List<int>();
    public void Clear() { vertices.Clear(); indices.Clear(); }
    public void AddUIVertexQuad(UIVertex[] verts) {
      int b = vertices.Count;
      vertices.AddRange(verts);
      indices.AddRange(new[] { b, b + 1, b + 2, b + 2, b + 3, b });
    }
    public void AddUIVertexTriangleStream(List<UIVertex> verts) {
      for (int i = 0; i < verts.Count; i++) { indices.Add(vertices.Count); vertices.Add(verts[i]); }
    }
  }

  public class Text : MaskableGraphic {
    string content = "";
    readonly TextGenerator generator = new TextGenerator();
    public virtual string text { get { return content; } set { content = value ?? ""; } }
    public int fontSize = 14;
    public TextAnchor alignment;
    /// <summary>
    /// Always 1 in this stub. Unity's Text returns 1 only without a canvas, and otherwise derives
    /// it from the canvas's scale factor or the font's size.
    /// </summary>
    public float pixelsPerUnit { get { return 1f; } }
    public TextGenerationSettings GetGenerationSettings(Vector2 extents) {
      return new TextGenerationSettings { fontSize = fontSize, lineSpacing = 1f, extents = extents };
    }
    public TextGenerator cachedTextGenerator {
      get { generator.Populate(content, GetGenerationSettings(rectTransform.rect.size)); return generator; }
    }
    public float preferredWidth { get { return new TextGenerator().GetPreferredWidth(content, GetGenerationSettings(Vector2.zero)); } }
    public float preferredHeight {
      get { var g = cachedTextGenerator; float h = 0; foreach (var l in g.lines) h += l.height; return content.Length == 0 ? 0 : h; }
    }
  }

  public class Image : MaskableGraphic {
    float fill = 1f;
    public Sprite sprite;
    public bool preserveAspect;
    public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
    public float preferredWidth { get { return sprite == null ? 0 : sprite.rect.width; } }
    public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
  }

  public class RawImage : MaskableGraphic {
    public Texture texture;
  }
}
