/*
 * Plays a lane attack. Every player, not only the targets, is told to show the lane effect for the
 * given lane. Each target then gets a hit effect, and the first status entry is applied to all
 * targets together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class LaneDamagePlayer : EffectPlayer
	{
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);
			fromPlayer.PlaySeVisible(master.se[0]);

			foreach(Player p in controller.GetPlayers())
			{
				// fromLane here is the lane passed into Play, not one read from the caster.
				p.SetLaneSkillEffect(master.effectId[1], fromLane);
			}
			foreach (Player target in targetPlayers)
			{
				manager.PlayAnimation(target.transform, master.effectId[0], false, false, true);
			}
			manager.SetSkillEffect(targetPlayers, master.type[0], master.param[0][0], master.param[0][1], master.param[0][2], fromRacer.info.skillLevel, master.paramLevelUp);
		}
	}
}
