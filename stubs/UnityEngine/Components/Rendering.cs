// Stand-in for Unity's renderers, particle systems and 2D colliders: they keep what the code sets (sprite, enabled, sorting, sizes, playing); nothing is drawn; the colliders' only physics is their trigger contacts (Triggers2D).
namespace UnityEngine {
  public class Renderer : Component {
    public bool enabled { get; set; } = true;
    public int sortingOrder { get; set; }
    public string sortingLayerName { get; set; } = "Default";
    protected virtual Vector3 LocalSize { get { return Vector3.zero; } }
    /// <summary>World bounds: the drawn size (none for a mesh the stand-in does not build) around the transform.</summary>
    public Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale)); } }
  }

  public class MeshRenderer : Renderer { }

  public sealed class SpriteRenderer : Renderer {
    public Sprite sprite;
    public Color color { get; set; } = Color.white;
    protected override Vector3 LocalSize { get { return sprite != null ? sprite.bounds.size : Vector3.zero; } }
  }

  public sealed class ParticleSystem : Component {
    bool playing;
    MinMaxCurve startSizeValue = new MinMaxCurve(1f);

    public MainModule main { get { return new MainModule(this); } }

    /// <summary>Plays this system and its child systems, as Unity does.</summary>
    public void Play() { foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = true; }

    public struct MainModule {
      readonly ParticleSystem system;
      internal MainModule(ParticleSystem system) { this.system = system; }
      public MinMaxCurve startSize { get { return system.startSizeValue; } set { system.startSizeValue = value; } }
    }

    public struct MinMaxCurve {
      public float constantMin, constantMax;
      public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
      public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
      public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
    }
  }

  public class Collider2D : Behaviour {
    public Vector2 offset { get; set; }
    public Collider2D() { Triggers2D.all.Add(this); }
  }
  public sealed class BoxCollider2D : Collider2D {
    public Vector2 size { get; set; } = Vector2.one;
  }
  public sealed class CircleCollider2D : Collider2D {
    public float radius { get; set; } = 0.5f;
  }
}

namespace UnityEngine.Rendering {
  public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
