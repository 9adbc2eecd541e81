/*
 * A blue potion effect. Use starts the player's recover-boost effect with the given amount and
 * plays a one-shot animation. While the animation runs, Update snaps this object to the target
 * each frame. OnComplete clears target, which stops the tracking, and hides the animation object.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

namespace Race.Item
{
	public class BluePotion : MonoBehaviour
	{
		private Transform target;
		private float offsetZ = 0.005f;
		private GameController gameController;
		private SkeletonAnimation useAnimation;
		private string useAnimationName;

		public void SetUp (SkeletonAnimation useAnimation) {
			this.useAnimation = useAnimation;
			this.useAnimationName = useAnimation.AnimationName;

			gameController = RaceScene.GetGameController ();
		}

		/// <summary>
		/// SetUp must have run first, because useAnimation and gameController come from it.
		/// </summary>
		public void Use (Transform target, Player player, float recoveryAmount, string soundId)
		{
			useAnimation.gameObject.SetActive (true);
			this.target = target;
			player.StartRecoverBoostEffect (recoveryAmount);

			useAnimation.enabled = true;
			useAnimation.AnimationState.Complete += OnComplete;
			useAnimation.AnimationState.SetAnimation (0, useAnimationName, false);

			SetPosition ();

			gameController.PlaySe (transform, soundId);
		}

		/// <summary>
		/// Unsubscribing here keeps repeated uses from stacking handlers. Clearing target ends the
		/// per-frame follow in Update.
		/// </summary>
		private void OnComplete(TrackEntry trackEntry)
		{
			useAnimation.AnimationState.ClearTracks ();
			useAnimation.AnimationState.Complete -= OnComplete;
			useAnimation.enabled = true;

			target = null;
			useAnimation.gameObject.SetActive (false);
		}

		private void Update ()
		{
			if (target == null) {
				return;
			}

			SetPosition ();
		}

		private void SetPosition ()
		{
			Vector3 p = transform.position;
			p.x = target.position.x;
			p.y = target.position.y;
			// For example, a target at z 1.0 puts the effect at z 0.995.
			p.z = target.position.z - offsetZ;
			transform.position = p;
		}
	}
}
