/*
 * A banana hazard dropped in a lane. Use places it at the target's x on the placing player's
 * target lane and plays the put animation, with the collider off until that animation completes.
 * Hit is called with a player who touched it. It ignores the player who placed it, swaps to the
 * fly animation, and spins the victim unless that player has an item barrier. When the placer is
 * local, it also records hit and spin stats. One of the two SetUp overloads must run before Use.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

namespace Race.Item
{
	public class Banana : MonoBehaviour
	{
		private Vector3 offset = Vector3.zero;
		private Player player;
		private float spinTime;
		private SkeletonAnimation putAnimation;
		private SkeletonAnimation flyAnimation;
		private string putAnimationName;
		private string flyAnimationName;
		private Collider2D putCollider;
		private GameController gameController;
		private string contactSoundId;

		/// <summary>
		/// Binds the given animations directly and caches their configured animation names, the
		/// collider on the put object and the game controller.
		/// </summary>
		public void SetUp (SkeletonAnimation putAnimation, SkeletonAnimation flyAnimation) {
			this.putAnimation = putAnimation;
			this.flyAnimation = flyAnimation;

			putAnimationName = putAnimation.AnimationName;
			flyAnimationName = flyAnimation.AnimationName;

			putCollider = putAnimation.GetComponent<Collider2D> ();

			gameController = RaceScene.GetGameController ();
		}

		/// <summary>
		/// Finds the children named like the template's animation objects under this object's own
		/// transform, so a copy binds to its own children rather than the template's. Each is
		/// reinitialized before its AnimationName is read.
		/// </summary>
		public void SetUp (Banana baseObject) {
			putAnimation = transform.Find (baseObject.putAnimation.gameObject.name).GetComponent<SkeletonAnimation> ();
			flyAnimation = transform.Find (baseObject.flyAnimation.gameObject.name).GetComponent<SkeletonAnimation> ();

			putAnimation.Initialize (true);
			flyAnimation.Initialize (true);

			putAnimationName = putAnimation.AnimationName;
			flyAnimationName = flyAnimation.AnimationName;

			putCollider = putAnimation.GetComponent<Collider2D> ();

			gameController = RaceScene.GetGameController ();
		}

		public void Use (Player player, Transform target, float spinTime, string useSoundId, string contactSoundId)
		{
			this.player = player;
			this.spinTime = spinTime;
			this.contactSoundId = contactSoundId;

			putAnimation.gameObject.SetActive (true);
			// The put object starts at zero scale while its track is cleared and its setup pose
			// restored. SetPutAnimationScale returns it to full scale one frame later.
			Utility.SetLocalScale (putAnimation.transform, 0f, 0f);
			StartCoroutine (SetPutAnimationScale ());

			putAnimation.state.ClearTrack (0);
			putAnimation.Skeleton.SetToSetupPose ();
			// The handler is added on every Use and removed by OnPutComplete, so it fires once per
			// placement.
			putAnimation.AnimationState.Complete += OnPutComplete;
			putAnimation.AnimationState.SetAnimation(0, putAnimationName, false);

			// The collider stays off during the put animation and is turned back on in
			// OnPutComplete, so a banana can't be hit while it is still being placed.
			putCollider.enabled = false;

			Vector3 p = transform.localPosition;
			// The y and z values come from per-lane tables indexed by player.targetLane. The x
			// value is then set separately in world space from the target.
			p.y = GameController.gimmickY [player.targetLane] + offset.y;
			p.z = GameController.gimmickZ [player.targetLane];
			transform.localPosition = p;

			p = transform.position;
			p.x = target.position.x;
			transform.position = p;

			gameController.PlaySe (transform, useSoundId);
		}

		private IEnumerator SetPutAnimationScale () {
			yield return null;
			Utility.SetLocalScale (putAnimation.transform, 1f, 1f);
		}

		public void Hit (Player player)
		{
			// The player who placed the banana can't trigger it.
			if (this.player == player) {
				return;
			}

			putAnimation.gameObject.SetActive (false);

			flyAnimation.gameObject.SetActive (true);
			flyAnimation.AnimationState.ClearTracks ();
			flyAnimation.AnimationState.Complete += OnFlyComplete;
			flyAnimation.AnimationState.SetAnimation(0, flyAnimationName, false);

			gameController.PlaySe (transform, contactSoundId);

			// The break animation and contact sound have already played, so a barrier only cancels
			// the commentary, the spin and the stats.
			if (player.skillManager.IsBarrierState (Skill.Barrier.Type.ITEM, true)) {
				return;
			}

			// Commentary is added only when the player hit is the local one.
			if (player.IsMine ()) {
				gameController.AddCommentary (CommentaryMaster.Condition.USE_ENEMY_ITEM);
			}

			player.StartSpin (spinTime);

            // Hit and spin counts are credited only when the banana's owner is the local player.
            if (this.player.IsMine() && player != this.player)
            {
                UserData.GetRaceData().stat.itemHitCount++;
                UserData.GetRaceData().stat.spinCount++;
                this.player.StatusBalloon.PlayNoteAnimation();
            }
		}

		private void OnPutComplete (TrackEntry trackEntry)
		{
            putAnimation.AnimationState.Complete -= OnPutComplete;
			putCollider.enabled = true;
		}

		private void OnFlyComplete (TrackEntry trackEntry)
		{
			flyAnimation.AnimationState.Complete -= OnFlyComplete;

			flyAnimation.gameObject.SetActive (false);
		}
	}
}
