/*
 * A thrown rain cloud driven by a small state machine. In Flying, it moves along x at a fixed
 * speed until deleteTime passes, then plays its delete animation. Hit moves the cloud onto a
 * struck player's transform, drains their boost gauge and switches to Cling. In Cling, after
 * attachingTime the rain ends with a leave animation at the enemy's x. startTime is reset on
 * entering each phase, so each timer counts from that phase's start.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

namespace Race.Item
{
	public class GuerillaHeavyRain : MonoBehaviour
	{
		/// <summary>
		/// None means idle: Update does nothing until Use sets Flying.
		/// </summary>
		public enum State {
			None = 0,
			Flying,
			Cling,
		}
		
		private Vector3 flyOffset = new Vector3 (0f, 0f, 0f);
		/// <summary>
		/// The move and rain animations sit 0.4 below the enemy's z once they are attached.
		/// </summary>
		private Vector3 trackingOffset = new Vector3 (0f,0f,-0.4f);
		private float speedX;
		private float attachingTime;
		private float deleteTime;
		private float decreaseRate;
		private Player player;
		private Player enemy;
		private float startTime;
		private State state;
		
		private SkeletonAnimation flyAnimation;
		private SkeletonAnimation moveAnimation;
		private SkeletonAnimation rainAnimation;
		private SkeletonAnimation leaveAnimation;
		private SkeletonAnimation deleteAnimation;
		private string flyAnimationName;
		private string moveAnimationName;
		private string rainAnimationName;
		private string leaveAnimationName;
		private string deleteAnimationName;
		private GameController gameController;
		private string contactSoundId;

		public void SetUp (SkeletonAnimation flyAnimation, SkeletonAnimation moveAnimation, SkeletonAnimation rainAnimation, SkeletonAnimation leaveAnimation, SkeletonAnimation deleteAnimation) {
			this.flyAnimation = flyAnimation;
			this.moveAnimation = moveAnimation;
			this.rainAnimation = rainAnimation;
			this.leaveAnimation = leaveAnimation;
			this.deleteAnimation = deleteAnimation;

			flyAnimationName = flyAnimation.AnimationName;
			moveAnimationName = moveAnimation.AnimationName;
			rainAnimationName = rainAnimation.AnimationName;
			leaveAnimationName = leaveAnimation.AnimationName;
			deleteAnimationName = deleteAnimation.AnimationName;

			gameController = RaceScene.GetGameController ();
		}

		/// <summary>
		/// Binds copies by finding children named like the template's under this object, then
		/// reinitializes each one before caching its animation name.
		/// </summary>
		public void SetUp (GuerillaHeavyRain baseObject) {
			flyAnimation = transform.Find (baseObject.flyAnimation.gameObject.name).GetComponent<SkeletonAnimation> ();
			moveAnimation = transform.Find (baseObject.moveAnimation.gameObject.name).GetComponent<SkeletonAnimation> ();
			rainAnimation = transform.Find (baseObject.rainAnimation.gameObject.name).GetComponent<SkeletonAnimation> ();
			leaveAnimation = transform.Find (baseObject.leaveAnimation.gameObject.name).GetComponent<SkeletonAnimation> ();
			deleteAnimation = transform.Find (baseObject.deleteAnimation.gameObject.name).GetComponent<SkeletonAnimation> ();

			flyAnimation.Initialize (true);
			moveAnimation.Initialize (true);
			rainAnimation.Initialize (true);
			leaveAnimation.Initialize (true);
			deleteAnimation.Initialize (true);

			flyAnimationName = flyAnimation.AnimationName;
			moveAnimationName = moveAnimation.AnimationName;
			rainAnimationName = rainAnimation.AnimationName;
			leaveAnimationName = leaveAnimation.AnimationName;
			deleteAnimationName = deleteAnimation.AnimationName;

			gameController = RaceScene.GetGameController ();
		}

		public void Use (Transform target, Player player, float speedX, float decreaseRate, float attachingTime, float deleteTime, string useSoundId, string contactSoundId)
		{
			this.player = player;
			// The speed is scaled by ten. For example, 5 gives 50 units per second.
			this.speedX = speedX * 10f;
			this.decreaseRate = decreaseRate;
			this.attachingTime = attachingTime;
			this.deleteTime = deleteTime;
			this.contactSoundId = contactSoundId;

			gameController.PlaySe (transform, useSoundId);

			flyAnimation.gameObject.SetActive (true);
			flyAnimation.AnimationState.ClearTracks ();
			flyAnimation.AnimationState.SetAnimation(0, flyAnimationName, true);

			Vector3 p = transform.localPosition;
			p.x += flyOffset.x;
			p.y = GameController.gimmickY [player.targetLane] + flyOffset.y;
			p.z = GameController.gimmickZ [player.targetLane] + flyOffset.z;
			transform.localPosition = p;

			p = transform.position;
			p.x = target.position.x;
			transform.position = p;

			// The flight timer starts here and is measured against deleteTime in UpdateFlying.
			startTime = Time.time;

			state = State.Flying;
		}

		/// <summary>
		/// The thrower is ignored. With an item barrier, the fly animation is hidden but the state
		/// stays Flying, so the cloud keeps moving and later plays the delete animation.
		/// </summary>
		public void Hit (Player player)
		{
			if (this.player == player) {
				return;
			}

			flyAnimation.gameObject.SetActive (false);

			if (player.skillManager.IsBarrierState (Skill.Barrier.Type.ITEM, true)) {
				return;
			}

			moveAnimation.gameObject.SetActive (true);
			moveAnimation.AnimationState.ClearTracks ();
			moveAnimation.AnimationState.SetAnimation (0, moveAnimationName, false);
			moveAnimation.AnimationState.Complete += OnMoveComplete;

			// Reparenting makes the move animation ride along with the struck player.
			moveAnimation.transform.parent = player.transform;
			moveAnimation.transform.localPosition = trackingOffset;

			gameController.PlaySe (transform, contactSoundId);
			gameController.AddCommentary (CommentaryMaster.Condition.USE_ENEMY_ITEM);

			enemy = player;
			player.DecreaseBoostGauge (decreaseRate);

			// The clock restarts so attachingTime counts from contact rather than from the throw.
			startTime = Time.time;

			state = State.Cling;

			if (this.player.IsMine ()) {
                UserData.GetRaceData().stat.itemHitCount++;
                this.player.StatusBalloon.PlayNoteAnimation();
			}
		}

		/// <summary>
		/// The rain animation takes the move animation's parent, which is the struck player, so the
		/// rain keeps following them.
		/// </summary>
		private void OnMoveComplete (TrackEntry trackEntry)
		{
			moveAnimation.AnimationState.Complete -= OnMoveComplete;
			moveAnimation.gameObject.SetActive (false);

			rainAnimation.gameObject.SetActive (true);
			rainAnimation.AnimationState.ClearTracks ();
			rainAnimation.AnimationState.SetAnimation (0, rainAnimationName, true);

			rainAnimation.transform.parent = moveAnimation.transform.parent;
			rainAnimation.transform.localPosition = trackingOffset;
		}

		private void OnLeaveComplete (TrackEntry trackEntry)
		{
			leaveAnimation.AnimationState.Complete -= OnLeaveComplete;
			leaveAnimation.gameObject.SetActive (false);
		}

		private void OnDeleteComplete (TrackEntry trackEntry)
		{
			deleteAnimation.AnimationState.Complete -= OnDeleteComplete;
			deleteAnimation.gameObject.SetActive (false);
		}

		private void Update ()
		{
			// None and any other value fall through, leaving the object idle.
			switch (state) {
			case State.Flying:
				UpdateFlying ();
				break;
			case State.Cling:
				UpdateCling ();
				break;
			}
		}

		private void UpdateFlying ()
		{
			// The x step below still runs on the frame the cloud expires. State None then stops
			// further movement.
			if (Time.time - startTime >= deleteTime) {
				flyAnimation.gameObject.SetActive (false);

				deleteAnimation.gameObject.SetActive (true);
				deleteAnimation.AnimationState.ClearTracks ();
				deleteAnimation.AnimationState.SetAnimation (0, deleteAnimationName, false);
				deleteAnimation.AnimationState.Complete += OnDeleteComplete;

				state = State.None;
			}

			Vector3 p = transform.position;
			// At 50 units per second and 60 frames per second, this moves about 0.83 units per
			// frame.
			p.x += speedX * Time.deltaTime;

			transform.position = p;
		}

		private void UpdateCling ()
		{
			if (Time.time - startTime >= attachingTime) {
				rainAnimation.gameObject.SetActive (false);

				leaveAnimation.gameObject.SetActive (true);
				leaveAnimation.AnimationState.ClearTracks ();
				leaveAnimation.AnimationState.SetAnimation (0, leaveAnimationName, false);
				leaveAnimation.AnimationState.Complete += OnLeaveComplete;

				// Only this object's root moves to the enemy's x. The move and rain objects stay
				// parented to the enemy.
				Vector3 p = transform.position;
				p.x = enemy.transform.position.x;
				transform.position = p;

				state = State.None;
			}
		}

		/// <summary>
		/// The move and rain objects may be parented under another player, so every animation
		/// object is destroyed explicitly. The null checks make a second disable harmless.
		/// </summary>
		public void OnDisable ()
		{
			if (flyAnimation != null) {
				Destroy (flyAnimation.gameObject);
				flyAnimation = null;
			}
			if (moveAnimation != null) {
				Destroy (moveAnimation.gameObject);
				moveAnimation = null;
			}
			if (rainAnimation != null) {
				Destroy (rainAnimation.gameObject);
				rainAnimation = null;
			}
			if (leaveAnimation != null) {
				Destroy (leaveAnimation.gameObject);
				leaveAnimation = null;
			}
			if (deleteAnimation != null) {
				Destroy (deleteAnimation.gameObject);
				deleteAnimation = null;
			}
		}
	}
}
