/*
 * Shows the boss HP gauge. BossManager sets the bar's vertical scale to the remaining HP fraction;
 * a blink bar appears at 30 percent or less, and reaching zero plays a one-shot Spine destruction
 * animation. Init hides everything and runs on Awake and from BossManager.Init.
 */
using Spine.Unity;
using System.Collections;
using UnityEngine;

namespace Race
{
	/// <summary>
	/// ボスキャラステータス
	/// </summary>
	public class BossStatus : MonoBehaviour
	{
		[SerializeField] private GameObject hpGauge;
		[SerializeField] RectTransform hpBar;
		[SerializeField] private GameObject blinkBar;
		[SerializeField] SkeletonGraphic destroyedAnimation;
		/// <summary>
		/// Prevents a second destroy animation from starting while one is playing.
		/// </summary>
		private bool playedAnimation = false;

		private static readonly string ANIMATION_NAME = "animation";

		void Awake()
		{
			this.Init();
		}

		void Start()
		{
		}

		void Update()
		{
		}

		public void Init()
		{
			hpGauge.SetActive(false);
			Utility.SetLocalScaleY(hpGauge.transform, 1f);
			blinkBar.SetActive(false);
			playedAnimation = false;
			destroyedAnimation.gameObject.SetActive(false);
		}

		public void SetActiveBar(bool b)
		{
			hpGauge.SetActive(b);
		}

		public void PlayDestroyAnimation()
		{
			StartCoroutine(this.DestroyAnimationRoutine());
		}

		private IEnumerator DestroyAnimationRoutine()
        {
			playedAnimation = true;
			destroyedAnimation.gameObject.SetActive(true);
			// Clearing the tracks and resetting to the setup pose restarts the animation from its
			// first frame, on track 1 without looping.
			destroyedAnimation.AnimationState.ClearTracks();
			destroyedAnimation.Skeleton.SetToSetupPose();
			destroyedAnimation.AnimationState.SetAnimation(1, ANIMATION_NAME, false);
			var time = destroyedAnimation.AnimationState.Data.SkeletonData.FindAnimation(ANIMATION_NAME).Duration;
			yield return new WaitForSeconds(time);
			destroyedAnimation.gameObject.SetActive(false);
			playedAnimation = false;
		}

		/// <summary>
		/// set hp bar
		/// </summary>
		/// <param name="rate"></param>
		public void SetHpRate(float rate)
		{
			Utility.SetLocalScaleY(hpBar.transform, rate);
			// The blink bar shows at 0.3 or below; at 0.25 it is visible, at 0.4 it is hidden.
			blinkBar.SetActive(rate <= 0.3f);
			if(!playedAnimation && rate == 0)
            {
				PlayDestroyAnimation();
            }
		}
	}
}
