/*
 * A green potion effect. Use changes the character's stamina by the recovery amount right away and
 * plays a one-shot heal animation. Update keeps this object on the target, just off its z, until
 * OnComplete clears target and hides the animation.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

namespace Race.Item
{
	public class GreenPotion : MonoBehaviour
	{
		private Transform target;
		private float offsetZ = 0.005f;
		private GameController gameController;
		private SkeletonAnimation useAnimation;
		private string useAnimationName;
		
		public void SetUp (SkeletonAnimation useAnimation) {
			this.useAnimation = useAnimation;
			// The animation name is fixed here rather than read from the SkeletonAnimation, unlike
			// the other items.
			this.useAnimationName = "Heel_effect";
			
			gameController = RaceScene.GetGameController ();
		}

		public void Use (Transform target, Character character, float recoveryAmount, string soundId)
		{
			useAnimation.gameObject.SetActive (true);
			this.target = target;
			character.FluctuationStamina (recoveryAmount, true);

			useAnimation.AnimationState.Complete += OnComplete;
			useAnimation.AnimationState.ClearTracks ();
			useAnimation.AnimationState.SetAnimation (0, useAnimationName, false);

			SetPosition ();

			gameController.PlaySe (transform, soundId);
		}
		
		/// <summary>
		/// Removing the handler keeps a later Use from adding a second one.
		/// </summary>
		private void OnComplete(TrackEntry trackEntry)
		{
			useAnimation.AnimationState.Complete -= OnComplete;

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
			p.z = target.position.z - offsetZ;
			transform.position = p;
		}
	}
}
