/*
 * After the base setup, plays the user's sound and an effect on the user, then runs a chain for
 * each target player. The chain plays three nested animations with sounds on that target, then
 * applies the skill effect to it and removes the looping bird effect. The hit is reported for all
 * targets together.
 */
namespace Skill {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;

	public class BirdPlayer : EffectPlayer {

		/// <summary>
		/// スキル発動
		/// </summary>
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);
			fromPlayer.PlaySeVisible(master.se[0]);

			// Everything after the user's effect lives in this delegate, so an empty target list
			// plays only the user's effect and sound.
			manager.StartCoroutine(manager.PlayAnimationWithWait(fromPlayer.transform, master.effectId[0], false, true, true, master.param[0][0], delegate {
				if(targetPlayers.Count > 0) {
					targetPlayers.ForEach(delegate (Player p) {
						p.PlaySeVisible(master.se[1]);
						// Declared null first because the delegate below reads birdEffect, and C#
						// rejects a captured local that is not yet definitely assigned.
						Effect birdEffect = null;
						birdEffect = manager.PlayAnimation(p.dependedTransform, master.effectId[1], false, true, false, delegate {
							p.PlaySeVisible(master.se[2]);
							manager.PlayAnimation(p.dependedTransform, master.effectId[2], false, true, true, delegate {
								p.PlaySeVisible(master.se[3]);
								p.PlaySeVisible(master.se[4]);

								manager.PlayAnimation(p.dependedTransform, master.effectId[3], false, true, true, null, 0, true);
								// This sits inside the per-target loop, so the effect is applied
								// only to the target whose animation chain has just ended.
								manager.SetSkillEffect(new List<Player> { p }, master.type[3], master.param[3][0], master.param[3][1], master.param[3][2], fromRacer.info.skillLevel, master.paramLevelUp);
								manager.StartCoroutine(manager.deleteEffectOneFrame(birdEffect.gameObject));

							}, 0, true);
						}, 0, true);
					});

					// This runs as soon as the chains are started, not when they end, so hit
					// reporting comes before the effects are applied.
					manager.OnHitSkill(fromPlayer, targetPlayers, master.type[3]);
				}
			}, null));
		}
	}
}
