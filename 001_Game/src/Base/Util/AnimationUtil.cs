/*
 * Finds the first clip with the given name in an animator controller and returns its length plus
 * one frame, or 0 when no clip matches; a 1-second clip at 60 fps gives about 1.0167 seconds.
 */
namespace Base.Util {
	using UnityEngine;
	using UnityEngine.Rendering;

	public class AnimationUtil {
		public AnimationUtil () {
		}
		public static float GetAnimationLength(RuntimeAnimatorController controller, string clipName) {
			var clips = controller.animationClips;
			for (int i = 0; i < clips.Length; i++) {
				var clip = clips[i];
				if (clip.name == clipName) {
					//最終フレームは次のアニメと重なって( 0.01666...s )ループ始が
					//何重にも挿入されてしまって不安定だから
					return clip.length + 1f/clip.frameRate;
				}
			}
			return 0;
		}
	}
}
