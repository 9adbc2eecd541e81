/*
 * Plays the shooting skills: each coroutine first yields to the base EffectPlayer.Play, then uses
 * the master, fromPlayer, fromRacer and targetPlayers fields to play sounds and effects and to
 * hand a projectile effect to controller.ammoManager.ShootSkill. The delegate taking a Player and
 * an Ammo that is passed to ShootSkill is where a target is reported through manager.OnHitSkill
 * and given the skill effect through manager.SetSkillEffect, scaled by fromRacer.info.skillLevel.
 * The variants differ in move type, number of shots, lanes, and which master indices they read.
 * GetFromPosition picks the launch point for every shot.
 */
namespace Skill
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	//シュート系
	public class ShootPlayer : EffectPlayer
	{
		public ShootPlayer ()
		{
		}

		/// <summary>
		/// se[0] plays only when effectId[0] is nonzero, but the effectId[0] animation on the
		/// caster is started either way. The shot is fired from inside the delegate given to that
		/// PlayAnimation call, so se[1], the effectId[1] projectile and all later hits happen
		/// there. A hit uses se[3], the effectId[2] impact on the target, and type[2] with the
		/// three param[2] values.
		/// </summary>
		public override IEnumerator Play (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			// Yielding the base coroutine lets its work complete before the steps below read
			// master, fromPlayer and fromRacer.
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			if (this.master.effectId [0] != 0)
				this.fromPlayer.PlaySeVisible (this.master.se [0]);
			manager.PlayAnimation (this.fromPlayer.dependedTransform, this.master.effectId [0], false, true, true, delegate {
				this.fromPlayer.PlaySeVisible (this.master.se [1]);
				var effect = controller.effectManager.GetEffect (this.master.effectId [1], manager.transform, 0);
				// param[1][0] and param[1][1] feed the shot, which uses MoveType.RIGHT and a null
				// follow target.
				controller.ammoManager.ShootSkill (effect.gameObject, this.GetFromPosition (), master.param [1] [0], master.param [1] [1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0, this.fromPlayer.dependedTransform, Vector3.zero, true, this.fromRacer, delegate(Player target, Ammo ammo) {
					target.PlaySeVisible (this.master.se [3]);
					manager.OnHitSkill (fromPlayer, target, master.type [2]);
					manager.PlayAnimation (target.transform, master.effectId [2], false, true, true);
					manager.SetSkillEffect (new List<Player>{ target }, master.type [2], master.param [2] [0], master.param [2] [1], master.param [2] [2], fromRacer.info.skillLevel, master.paramLevelUp);
				}, null, 0, delegate(Ammo ammo) {
					// The delegate taking only an Ammo replays the effectId[2] impact on the
					// projectile effect, then removes that effect's object by starting
					// manager.deleteEffectOneFrame as a coroutine on the manager.
					manager.PlayAnimation (effect.transform, master.effectId [2], false, true, true, null, 0, false);
					manager.StartCoroutine(manager.deleteEffectOneFrame(effect.gameObject));
				}, 1, master.se [2]);
			});
		}

		public IEnumerator PlayHealShoot (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			// type[2] is applied to every player in targetPlayers at once, before any projectile
			// exists. The projectile's own hit later applies type[3] and param[3] separately, so
			// the two effects can be tuned independently.
			manager.SetSkillEffect (this.targetPlayers, master.type [2], master.param [2] [0], master.param [2] [1], master.param [2] [2], this.fromRacer.info.skillLevel, master.paramLevelUp);
			manager.PlayAnimation (this.fromPlayer.dependedTransform, master.effectId [2], false, true, true);

			this.fromPlayer.PlaySeVisible (this.master.se [1]);
			// There is no wind-up animation here: effectId[0] is the projectile itself and the
			// shot goes out straight away.
			var effect = controller.effectManager.GetEffect (this.master.effectId [0], manager.transform, 0);
			controller.ammoManager.ShootSkill (effect.gameObject, this.GetFromPosition (), master.param [1] [0], master.param [1] [1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0, this.fromPlayer.dependedTransform, Vector3.zero, true, this.fromRacer, delegate(Player target, Ammo ammo) {
				target.PlaySeVisible (this.master.se [3]);
				manager.OnHitSkill (fromPlayer, target, master.type [3]);
				manager.PlayAnimation (target.transform, master.effectId [2], false, true, true);
				manager.SetSkillEffect (new List<Player>{ target }, master.type [3], master.param [3] [0], master.param [3] [1], master.param [3] [2], fromRacer.info.skillLevel, master.paramLevelUp);
			}, null, 0, delegate(Ammo ammo) {
				manager.StartCoroutine (manager.deleteEffectOneFrame (effect.gameObject));
			}, 1, master.se [2]);
		}

		/// <summary>
		/// ウエーブ・両レーン射撃
		/// </summary>
		public IEnumerator PlayWaveShoot (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			this.fromPlayer.PlaySeVisible (this.master.se [0]);
			// Two instances of the same effectId[0] are fetched, one per direction, so the right
			// and left shots each carry their own game object.
			var ammoRight = controller.effectManager.GetEffect (this.master.effectId [0], manager.transform, 0);
			var ammoLeft = controller.effectManager.GetEffect (this.master.effectId [0], manager.transform, 0);
			// Both shots take their values from param[0], not param[1] as in Play. Hits apply
			// type[1] with param[1] and play se[2] on the target, while se[1] goes to ShootSkill.
			controller.ammoManager.ShootSkill (ammoRight.gameObject, this.GetFromPosition (), master.param [0] [0], master.param [0] [1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0, this.fromPlayer.transform, Vector3.zero, true, this.fromRacer, delegate(Player target, Ammo ammo) {
				target.PlaySeVisible (this.master.se [2]);
				manager.OnHitSkill (fromPlayer, target, master.type [1]);
				manager.PlayAnimation (target.transform, master.effectId [1], false, true, true);
				manager.SetSkillEffect (new List<Player>{ target }, master.type [1], master.param [1] [0], master.param [1] [1], master.param [1] [2], fromRacer.info.skillLevel, master.paramLevelUp);
			}, null, 0, null, 1, master.se [1]);

			// The left shot matches the right one except for MoveType.LEFT and the mirrored impact
			// below.
			controller.ammoManager.ShootSkill (ammoLeft.gameObject, this.GetFromPosition (), master.param [0] [0], master.param [0] [1], false, Ammo.MoveType.LEFT, Ammo.AmmoType.SKILL, 0, this.fromPlayer.transform, Vector3.zero, true, this.fromRacer, delegate(Player target, Ammo ammo) {
				target.PlaySeVisible (this.master.se [2]);
				manager.OnHitSkill (fromPlayer, target, master.type [1]);
				var effects = manager.PlayAnimation (target.transform, master.effectId [1], false, true, true);
				// The impact effect returned by PlayAnimation is mirrored by setting its local x
				// scale to -1. The change is deferred through ChangeScaleXDelay rather than made
				// here.
				manager.StartCoroutine (ChangeScaleXDelay (effects.transform, -1));
				manager.SetSkillEffect (new List<Player>{ target }, master.type [1], master.param [1] [0], master.param [1] [1], master.param [1] [2], fromRacer.info.skillLevel, master.paramLevelUp);
			}, null, 0, null, 1, master.se [1]);
		}

		/// <summary>
		/// Waits one yield, which is one frame under Unity's coroutine scheduler, then sets only
		/// the x component of tran's local scale through Utility.SetLocalScaleX. With x = -1 the
		/// transform is mirrored horizontally.
		/// </summary>
		private IEnumerator ChangeScaleXDelay (Transform tran, float x)
		{
			yield return null;
			Utility.SetLocalScaleX (tran, x);
		}

		/// <summary>
		/// ダブル射撃
		/// </summary>
		public IEnumerator PlayDoubleShoot (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			this.fromPlayer.PlaySeVisible (this.master.se [1]);
			// Fires two effectId[0] projectiles: i = 0 takes its shot values from param[1] and i =
			// 1 from param[2]. The delegates do not capture i, so both shots use se[3], type[3]
			// and param[3] on a hit.
			for (int i = 0; i < 2; i++) {
				var ammoRight = controller.effectManager.GetEffect (this.master.effectId [0], manager.transform, 0);
				controller.ammoManager.ShootSkill (ammoRight.gameObject, this.GetFromPosition (), master.param [1 + i] [0], master.param [1 + i] [1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0, this.fromPlayer.dependedTransform, Vector3.zero, false, this.fromRacer, delegate(Player target, Ammo ammo) {
					// A target with isSpin set is passed over entirely: no sound, no effect, and
					// the projectile stays active. Otherwise the ammo object is deactivated after
					// the effect is applied.
					if (!target.isSpin) {
						target.PlaySeVisible (this.master.se [3]);
						manager.OnHitSkill (fromPlayer, target, master.type [3]);
						manager.PlayAnimation (target.transform, master.effectId [1], false, true, true);
						manager.SetSkillEffect (new List<Player>{ target }, master.type [3], master.param [3] [0], master.param [3] [1], master.param [3] [2], fromRacer.info.skillLevel, master.paramLevelUp);
						ammo.gameObject.SetActive (false);
					}
				}, null, 0, delegate(Ammo ammo) {
					// Plays the effectId[1] impact on the projectile itself, without deleting it
					// as Play does.
					manager.PlayAnimation (ammo.transform, master.effectId [1], false, true, true, null, 0, false);
				}, 1, master.se [2]);
			}
		}

		/// <summary>
		/// フォローショット(Lanchaster系)
		/// </summary>
		public IEnumerator PlayFollowShoot (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			// With at least one target, the shot uses MoveType.FOLLOW and passes targetPlayers[0]
			// as the followed player. With an empty list it falls back to MoveType.RIGHT and null,
			// so index 0 is never read on an empty list. Apart from that, the two branches are
			// identical.
			if (this.targetPlayers.Count > 0) {
				if (this.master.effectId [0] != 0)
					this.fromPlayer.PlaySeVisible (this.master.se [0]);
				manager.PlayAnimation (this.fromPlayer.dependedTransform, master.effectId [0], false, true, true, delegate {
					this.fromPlayer.PlaySeVisible (this.master.se [1]);
					var effect = controller.effectManager.GetEffect (this.master.effectId [1], manager.transform, 0);
					controller.ammoManager.ShootSkill (effect.gameObject, this.GetFromPosition (), master.param [1] [0], master.param [1] [1], false, Ammo.MoveType.FOLLOW, Ammo.AmmoType.SKILL, 0, this.fromPlayer.transform, Vector3.zero, true, this.fromRacer, delegate(Player target, Ammo ammo) {
						target.PlaySeVisible (this.master.se [3]);
						manager.OnHitSkill (fromPlayer, target, master.type [2]);
						manager.PlayAnimation (target.transform, master.effectId [2], false, true, true);
						manager.SetSkillEffect (new List<Player>{ target }, master.type [2], master.param [2] [0], master.param [2] [1], master.param [2] [2], fromRacer.info.skillLevel, master.paramLevelUp);
					}, this.targetPlayers [0], 0, null, 1, master.se [2]);
				});
			} else {
				if (this.master.effectId [0] != 0)
					this.fromPlayer.PlaySeVisible (this.master.se [0]);
				manager.PlayAnimation (this.fromPlayer.dependedTransform, master.effectId [0], false, true, true, delegate {
					this.fromPlayer.PlaySeVisible (this.master.se [1]);
					var effect = controller.effectManager.GetEffect (this.master.effectId [1], manager.transform, 0);
					controller.ammoManager.ShootSkill (effect.gameObject, this.GetFromPosition (), master.param [1] [0], master.param [1] [1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0, this.fromPlayer.transform, Vector3.zero, true, this.fromRacer, delegate(Player target, Ammo ammo) {
						target.PlaySeVisible (this.master.se [3]);
						manager.OnHitSkill (fromPlayer, target, master.type [2]);
						manager.PlayAnimation (target.transform, master.effectId [2], false, true, true);
						manager.SetSkillEffect (new List<Player>{ target }, master.type [2], master.param [2] [0], master.param [2] [1], master.param [2] [2], fromRacer.info.skillLevel, master.paramLevelUp);
					}, null, 0, null, 1, master.se [2]);
				});
			}
		}

		public IEnumerator PlayRushShot (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			// This is the same follow-or-straight choice as PlayFollowShoot, made inline. For
			// example, targets [A, B] give FOLLOW toward A, and an empty list gives RIGHT with a
			// null target.
			var frontTarget = this.targetPlayers.Count > 0 ? this.targetPlayers [0] : null;
			var moveType = frontTarget != null ? Ammo.MoveType.FOLLOW : Ammo.MoveType.RIGHT;
			this.fromPlayer.PlaySeVisible (this.master.se [1]);
			var ammoEffect = controller.effectManager.GetEffect (this.master.effectId [0], manager.transform, 0);
			controller.ammoManager.ShootSkill (ammoEffect.gameObject, this.GetFromPosition (), master.param [1] [0], master.param [1] [1], false, moveType, Ammo.AmmoType.SKILL, 0, this.fromPlayer.transform, Vector3.zero, true, this.fromRacer, delegate(Player target, Ammo ammo) {
				target.PlaySeVisible (this.master.se [3]);
				// The active racer is fetched once and checked twice. The hit sound and the
				// effectId[1] impact on the projectile play for every hit, but OnHitSkill and
				// SetSkillEffect are skipped when that racer reports IsCoffinState.
				var character = target.GetActiveRacer ();
				if (!(character.IsCoffinState)) {
					manager.OnHitSkill (fromPlayer, target, master.type [2]);
				}
				manager.PlayAnimation (ammo.transform, master.effectId [1], false, true, true, null, 0, false);
				if (!(character.IsCoffinState)) {
					manager.SetSkillEffect (new List<Player>{ target }, master.type [2], master.param [2] [0], master.param [2] [1], master.param [2] [2], fromRacer.info.skillLevel, master.paramLevelUp);
				}
			}, frontTarget, 0, delegate(Ammo ammo) {
				manager.PlayAnimation (ammo.transform, master.effectId [1], false, true, true, null, 0, false);
			}, 1, master.se [2]);
		}

		public IEnumerator PlayTheifShoot (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			this.fromPlayer.PlaySeVisible (this.master.se [1]);
			var effect = controller.effectManager.GetEffect (this.master.effectId [0], manager.transform, 0);
			// Uses MoveType.WAVEFORM and passes fromLane where other shots pass 0, and param[1][2]
			// where they pass 1. The delegate taking only an Ammo plays the effectId[1] impact on
			// the projectile and removes its object through manager.deleteEffectOneFrame.
			controller.ammoManager.ShootSkill (effect.gameObject, this.GetFromPosition (), master.param [1] [0], master.param [1] [1], false, Ammo.MoveType.WAVEFORM, Ammo.AmmoType.SKILL, 0, this.fromPlayer.dependedTransform, Vector3.zero, true, this.fromRacer, delegate(Player target, Ammo ammo) {
				target.PlaySeVisible (this.master.se [3]);
				manager.OnHitSkill (fromPlayer, target, master.type [2]);
				manager.PlayAnimation (target.transform, master.effectId [1], false, true, true);
				manager.SetSkillEffect (new List<Player>{ target }, master.type [2], master.param [2] [0], master.param [2] [1], master.param [2] [2], fromRacer.info.skillLevel, master.paramLevelUp);
			}, null, fromLane, delegate(Ammo ammo) {
				manager.PlayAnimation (ammo.transform, master.effectId [1], false, true, true, null, 0, false);
				manager.StartCoroutine(manager.deleteEffectOneFrame(ammo.gameObject));
			}, master.param [1] [2], master.se [2]);
		}

		public IEnumerator PlayArcherShoot (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			this.fromPlayer.PlaySeVisible (this.master.se [1]);
			this.fromPlayer.PlaySeVisible (this.master.se [1]);
			var effect = controller.effectManager.GetEffect (this.master.effectId [0], manager.transform, 0);
			// A single shot with no wind-up, using effectId[1] as the impact instead of
			// effectId[2] as in Play. After Vector3.zero it passes false where Play passes true.
			controller.ammoManager.ShootSkill (effect.gameObject, this.GetFromPosition (), master.param [1] [0], master.param [1] [1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0, this.fromPlayer.dependedTransform, Vector3.zero, false, this.fromRacer, delegate(Player target, Ammo ammo) {
				target.PlaySeVisible (this.master.se [3]);
				manager.OnHitSkill (fromPlayer, target, master.type [2]);
				manager.PlayAnimation (target.transform, master.effectId [1], false, true, true);
				manager.SetSkillEffect (new List<Player>{ target }, master.type [2], master.param [2] [0], master.param [2] [1], master.param [2] [2], fromRacer.info.skillLevel, master.paramLevelUp);
			}, null, 0, delegate(Ammo ammo) {
				manager.PlayAnimation (ammo.transform, master.effectId [1], false, true, true, null, 0, false);
				manager.StartCoroutine(manager.deleteEffectOneFrame(ammo.gameObject));
			}, 1, master.se [2]);
		}

		/// <summary>
		/// ダブルレーンショット
		/// </summary>
		public IEnumerator PlayDoubleLaneShoot (SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false, bool isTopSet = true)
		{
			yield return base.Play (manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			this.fromPlayer.PlaySeVisible (this.master.se [1]);
			// Picks two adjacent lanes starting at fromLane. With isTopSet true it goes downward
			// (fromLane, fromLane - 1), unless fromLane is 0; with isTopSet false it goes upward
			// (fromLane, fromLane + 1), unless fromLane is 3. Traces: true with 2 gives lanes 2
			// and 1; true with 0 gives 0 and 1; false with 1 gives 1 and 2; false with 3 gives 3
			// and 2. Every case falls into one of the two branches.
			for (int i = 0; i < 2; i++) {
				var lane = fromLane - i;
				if ((fromLane == 3 && !isTopSet) || (fromLane != 0 && isTopSet)) {
					lane = fromLane - i;
				} else if ((fromLane == 0 && isTopSet) || (fromLane != 3 && !isTopSet)) {
					lane = fromLane + i;
				}
				// Only x comes from GetFromPosition. The y value is taken from
				// GameController.laneY for the chosen lane and z is 0, so each projectile starts
				// on its own lane.
				var position = new Vector3 (this.GetFromPosition ().x, GameController.laneY [lane]);
				var effect = controller.effectManager.GetEffect (this.master.effectId [0], manager.transform, 0);
				controller.ammoManager.ShootSkill (effect.gameObject, position, master.param [1] [0], master.param [1] [1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0, this.fromPlayer.dependedTransform, Vector3.zero, false, this.fromRacer, delegate(Player target, Ammo ammo) {
					// As in PlayDoubleShoot, a spinning target is passed over and the projectile
					// stays active. A hit here uses se[2], type[2] and param[2], and then
					// deactivates the ammo.
					if (!target.isSpin) {
						target.PlaySeVisible (this.master.se [2]);
						manager.OnHitSkill (fromPlayer, target, master.type [2]);
						manager.PlayAnimation (target.transform, master.effectId [1], false, true, true);
						manager.SetSkillEffect (new List<Player>{ target }, master.type [2], master.param [2] [0], master.param [2] [1], master.param [2] [2], fromRacer.info.skillLevel, master.paramLevelUp);
						ammo.gameObject.SetActive (false);
					}
				}, null, 0, delegate(Ammo ammo) {
					manager.PlayAnimation (ammo.transform, master.effectId [1], false, true, true, null, 0, false);
				}, 1, master.se [2]);
			}
		}

		/// <summary>
		/// Single-player races always use the caster's current local position. In other races the
		/// current position is also used when less than one second of PhotonNetwork.time has passed
		/// since useTime, or when IsMyControl is true; otherwise the fromPosition field is
		/// returned. For example, with useTime 10.0, a network time of 10.4 gives the live
		/// position, while 11.2 for a caster not under local control gives fromPosition.
		/// </summary>
		Vector3 GetFromPosition()
		{
			if (UserData.GetRaceData ().IsSingle ()) {
				return fromPlayer.transform.localPosition;
			}
			if ((PhotonNetwork.time - this.useTime) < 1 || this.fromPlayer.IsMyControl ()) {
				return fromPlayer.transform.localPosition;
			} else {
				return this.fromPosition;
			}
		}
	}
}
