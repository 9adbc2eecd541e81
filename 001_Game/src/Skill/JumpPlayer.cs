/*
 * Provides two jump skill variants. Play applies the first status entry to the targets right after
 * the aura step. PlayGentleman instead schedules three delayed steps through manager.actionDelay,
 * with delays that accumulate from param[0][0], param[1][0] and param[2][0]. Only the middle step
 * replays the skill animation and applies a status, using type[3] and param[3].
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class JumpPlayer : EffectPlayer
	{
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			manager.SetSkillEffect(targetPlayers, master.type[0], master.param[0][0], master.param[0][1], master.param[0][2], fromRacer.info.skillLevel, master.paramLevelUp);
			fromPlayer.PlaySeVisible(master.se[0]);
		}

		public IEnumerator PlayGentleman(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			// Calls base.Play directly rather than this class's override, so the immediate jump
			// status from Play is not applied.
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			manager.StartCoroutine(manager.actionDelay(()=> {
				fromPlayer.PlaySeVisible(master.se[0]);
				manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, true);
			}, master.param[0][0]));
			// Delays are measured from now and add up; param values of 0.5, 1 and 0.3 make the
			// steps fire at 0.5, 1.5 and 1.8 seconds.
			manager.StartCoroutine(manager.actionDelay(()=> {
				fromRacer.SetAnimation(Character.AnimationType.SKILL, ()=> {
					fromRacer.SetRunAnimation();
				});
				fromPlayer.PlaySeVisible(master.se[1]);
				manager.PlayAnimation(fromPlayer.transform, master.effectId[1], false, true, true);
				manager.SetSkillEffect(targetPlayers, master.type[3], master.param[3][0], master.param[3][1], master.param[3][2], fromRacer.info.skillLevel, master.paramLevelUp);
			}, master.param[0][0] + master.param[1][0]));
			manager.StartCoroutine(manager.actionDelay(()=> {
				fromPlayer.PlaySeVisible(master.se[2]);
				manager.PlayAnimation(fromPlayer.transform, master.effectId[2], false, true, true);
			}, master.param[0][0] + master.param[1][0] + master.param[2][0]));
		}
	}
}
