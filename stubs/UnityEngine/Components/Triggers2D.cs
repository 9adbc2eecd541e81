// Stand-in for Unity's 2D trigger contacts: after each frame's Update, each two active, enabled 2D colliders of
// different objects whose world shapes overlap (position and lossy scale applied to offset and size or radius;
// rotation left out) send OnTriggerEnter2D, then OnTriggerStay2D while they overlap, and OnTriggerExit2D when that
// ends, to every MonoBehaviour of both objects, the other's collider as the argument. The stand-in has no
// Rigidbody2D and the game only handles triggers: every collider is taken as a trigger on a body.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  internal static class Triggers2D {
    internal static readonly List<Collider2D> all = new List<Collider2D>();
    static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

    static bool Live(Collider2D c) { return !c.destroyed && c.enabledRaw && c.gameObject != null && c.gameObject.activeInHierarchy; }

    // Center and half size (radius < 0: a box) in world space.
    static (Vector2 c, Vector2 h, float r) Shape(Collider2D col) {
      var t = col.transform; var s = t.lossyScale;
      Vector2 center = t.TransformPoint(new Vector3(col.offset.x, col.offset.y, 0f));
      if (col is CircleCollider2D cc) return (center, Vector2.zero, cc.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)));
      var size = col is BoxCollider2D b ? b.size : Vector2.zero;
      return (center, new Vector2(Mathf.Abs(size.x * s.x) / 2f, Mathf.Abs(size.y * s.y) / 2f), -1f);
    }

    static bool Overlap(Collider2D a, Collider2D b) {
      var x = Shape(a); var y = Shape(b);
      if (x.r >= 0 && y.r >= 0) return (x.c - y.c).magnitude < x.r + y.r;
      if (x.r < 0 && y.r < 0) return Mathf.Abs(x.c.x - y.c.x) < x.h.x + y.h.x && Mathf.Abs(x.c.y - y.c.y) < x.h.y + y.h.y;
      var box = x.r < 0 ? x : y; var circle = x.r < 0 ? y : x;
      var near = new Vector2(Mathf.Clamp(circle.c.x, box.c.x - box.h.x, box.c.x + box.h.x), Mathf.Clamp(circle.c.y, box.c.y - box.h.y, box.c.y + box.h.y));
      return (near - circle.c).magnitude < circle.r;
    }

    static void Send(Collider2D to, Collider2D other, string message) {
      if (to.destroyed || !to.gameObject.activeInHierarchy) return;
      foreach (var mb in to.gameObject.GetComponents<MonoBehaviour>()) if (!mb.destroyed) Engine.Invoke(mb, message, other);
    }

    /// <summary>One frame's contacts: Enter for new overlaps, Stay for lasting ones, Exit for ended ones.</summary>
    internal static void Step() {
      all.RemoveAll(c => c.destroyed);
      var live = all.Where(Live).ToArray();
      var now = new HashSet<(Collider2D, Collider2D)>();
      for (int i = 0; i < live.Length; i++)
        for (int j = i + 1; j < live.Length; j++)
          if (live[i].gameObject != live[j].gameObject && Overlap(live[i], live[j])) now.Add((live[i], live[j]));
      var before = touching;
      touching = now;
      foreach (var p in now) {
        var m = before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
        Send(p.Item1, p.Item2, m); Send(p.Item2, p.Item1, m);
      }
      foreach (var p in before) if (!now.Contains(p)) { Send(p.Item1, p.Item2, "OnTriggerExit2D"); Send(p.Item2, p.Item1, "OnTriggerExit2D"); }
    }
  }
}
