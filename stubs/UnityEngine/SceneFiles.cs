// What the game's scene and prefab files hold that their code cannot tell the stand-in: the
// serialized objects (Type.field) that start inactive there. Placeholders for them start inactive.
using System.Collections.Generic;

namespace UnityEngine {
  static class SceneFiles {
    internal static readonly HashSet<string> Inactive = new HashSet<string> {
      "Race.Ui.DashButton.sandstormMark", "Tutorial.MessageWindow.flickAnimation",
    };
  }
}
