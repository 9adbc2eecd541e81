/*
 * A placed trap that blocks character changing. Use puts it at the target's position with a small
 * z offset and plays the put animation, with the collider off until that animation completes. Hit
 * plays the contact sound and swaps to the break animation, which hides itself on its first
 * completion. Unless the player has an item or sign barrier, Hit then blocks that player's
 * character change for noTime and passes the display animation object along.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

namespace Race.Item
{
	public class ChangeDisableIndicator : MonoBehaviour
	{
		/// <summary>
		/// Only z is non-zero, so the trap sits 0.005 below the target's z on the same x and y.
		/// </summary>
		private Vector3 offset = new Vector3 (0, 0, -0.005f);
		private float noTime;
		private Player player;
		private SkeletonAnimation putAnimation;
		private SkeletonAnimation breakAnimation;
		private SkeletonAnimation displayAnimation;
		private string putAnimationName;
		private string breakAnimationName;
		private GameController gameController;
		private string contactSoundId;
		private Collider2D putCollider;

		public void SetUp (SkeletonAnimation putAnimation, SkeletonAnimation breakAnimation, SkeletonAnimation displayAnimation) {
			this.putAnimation = putAnimation;
			this.breakAnimation = breakAnimation;
			this.displayAnimation = displayAnimation;

			putCollider = putAnimation.GetComponent<Collider2D> ();

			putAnimationName = putAnimation.AnimationName;
			breakAnimationName = breakAnimation.AnimationName;

			gameController = RaceScene.GetGameController ();
		}
		
		public void Use (Player player, Transform target, float noTime, string useSoundId, string contactSoundId)
		{
			this.player = player;
			this.noTime = noTime;
			this.contactSoundId = contactSoundId;

			// The collider is disabled before the object activates, so the trap can't be hit until
			// OnPutComplete turns it back on.
			putCollider.enabled = false;
			putAnimation.gameObject.SetActive (true);
			putAnimation.AnimationState.ClearTracks ();
			putAnimation.AnimationState.Complete += OnPutComplete;
			putAnimation.AnimationState.SetAnimation(0, putAnimationName, false);
			
			Vector3 p = transform.position;
			p.x = target.position.x + offset.x;
			p.y = target.position.y + offset.y;
			p.z = target.position.z + offset.z;
			transform.position = p;

			gameController.PlaySe (transform, useSoundId);
		}

		public void Hit (Player player)
		{
			gameController.PlaySe (transform, contactSoundId);
			putAnimation.gameObject.SetActive (false);
			
			breakAnimation.gameObject.SetActive (true);
			breakAnimation.AnimationState.Complete += OnBreakComplete;
			// The animation is set to loop, but OnBreakComplete clears the tracks and hides the
			// object at the first completion.
			breakAnimation.AnimationState.SetAnimation(0, breakAnimationName, true);

			// Either barrier type cancels the effect, though the break animation and sound have
			// already started.
			if (player.skillManager.IsBarrierState (Skill.Barrier.Type.ITEM, true) || player.skillManager.IsBarrierState (Skill.Barrier.Type.SIGN, true)) {
				return;
			}

			gameController.AddCommentary (CommentaryMaster.Condition.USE_ENEMY_ITEM);

			player.StartCharaChangeNotPossible (noTime, displayAnimation.gameObject);

			// The hit is counted when the trap's owner is local, whoever was hit.
			if (this.player.IsMine ()) {
				UserData.GetRaceData ().stat.itemHitCount++;
			}
		}

		private void OnBreakComplete (TrackEntry trackEntry)
		{
			breakAnimation.AnimationState.ClearTracks ();
			breakAnimation.AnimationState.Complete -= OnBreakComplete;
			breakAnimation.gameObject.SetActive (false);
		}

		private void OnPutComplete (TrackEntry trackEntry)
		{
			putAnimation.AnimationState.Complete -= OnPutComplete;
			putCollider.enabled = true;
		}
	}
}
