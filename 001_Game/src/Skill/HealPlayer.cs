/*
 * Plays a heal. After the base aura step, it plays a sound, plays an effect on each target and
 * applies the skill's first status entry to all targets in one call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class HealPlayer : EffectPlayer
	{
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			fromPlayer.PlaySeVisible(master.se[0]);

			foreach (Player target in targetPlayers)
			{
				manager.PlayAnimation(target.transform, master.effectId[0], false, false, true);
			}
			// With no targets, only the sound plays and SetSkillEffect gets an empty list.
			manager.SetSkillEffect(targetPlayers, master.type[0], master.param[0][0], master.param[0][1], master.param[0][2], fromRacer.info.skillLevel, master.paramLevelUp);
		}
	}
}
