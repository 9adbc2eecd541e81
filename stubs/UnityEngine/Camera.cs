// Stand-in for UnityEngine.Camera: keeps the values the code sets and maps points as an unrotated orthographic camera does; nothing is rendered.
namespace UnityEngine {
  public class Camera : Behaviour {
    public float orthographicSize { get; set; } = 5f;
    public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
    public RenderTexture targetTexture { get; set; }

    public static Camera main {
      get {
        foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
        return null;
      }
    }

    /// <summary>
    /// Draws nothing in this stub, whereas Unity's Camera.Render draws the camera's view once into
    /// its target.
    /// </summary>
    public void Render() { }

    float Width { get { return Screen.width * rect.width; } }
    float Height { get { return Screen.height * rect.height; } }
    float HalfWidth { get { return Height > 0 ? orthographicSize * Width / Height : 0f; } }

    public Vector3 ViewportToWorldPoint(Vector3 p) {
      var c = transform.position;
      return new Vector3(c.x + (p.x - 0.5f) * 2f * HalfWidth, c.y + (p.y - 0.5f) * 2f * orthographicSize, c.z + p.z);
    }
    public Vector3 WorldToViewportPoint(Vector3 p) {
      var c = transform.position;
      return new Vector3(HalfWidth > 0 ? (p.x - c.x) / (2f * HalfWidth) + 0.5f : 0.5f, orthographicSize > 0 ? (p.y - c.y) / (2f * orthographicSize) + 0.5f : 0.5f, p.z - c.z);
    }
    public Vector3 ScreenToWorldPoint(Vector3 p) {
      return ViewportToWorldPoint(new Vector3((p.x - Screen.width * rect.x) / Width, (p.y - Screen.height * rect.y) / Height, p.z));
    }
  }
}
