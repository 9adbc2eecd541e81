/*
 * After the base setup, plays the user's sound and at once applies the type[0] effect to every
 * target player. The effect uses the param[0] values and the user's skill level.
 */
namespace Skill {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;

	public class BoostPlayer : EffectPlayer {

		/// <summary>
		/// スキル発動
		/// </summary>
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			fromPlayer.PlaySeVisible(master.se[0]);

			manager.SetSkillEffect(targetPlayers, master.type[0], master.param[0][0], master.param[0][1], master.param[0][2], fromRacer.info.skillLevel, master.paramLevelUp);
		}
	}
}
