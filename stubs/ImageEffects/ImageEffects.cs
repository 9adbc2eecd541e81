// Stand-in for UnityStandardAssets.ImageEffects: the blur camera effect, a component that never draws.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
  [RequireComponent(typeof(Camera))]
  public class BlurOptimized : MonoBehaviour { }
}
