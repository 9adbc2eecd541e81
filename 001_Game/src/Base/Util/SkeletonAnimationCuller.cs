/*
 * Keeps a Spine SkeletonAnimation switched off until its renderer becomes visible to a camera, and
 * switches it off again once it is no longer visible. Reset fills in the reference when the
 * component is added in the editor.
 */
namespace Base.Util {
	using UnityEngine;

	using Spine.Unity;

	public class SkeletonAnimationCuller: MonoBehaviour {
		public SkeletonAnimation skeletonAnimation;
	

		void Reset() {
			skeletonAnimation = GetComponent<SkeletonAnimation>();
		}

		void Start() {
			if (skeletonAnimation == null) {
				skeletonAnimation = GetComponent<SkeletonAnimation>();
			}

			skeletonAnimation.enabled = false;//多分SkeletonRendererからActiveチェックされてるから不要
		}

		//Activeだとコールバック呼ばれなくなるからタブレットの開封ＵＩ未対応
		void OnBecameVisible() {
			skeletonAnimation.enabled = true;
		}

		void OnBecameInvisible() {
			skeletonAnimation.enabled = false;
		}

	}
}
