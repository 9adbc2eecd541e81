/*
 * Plays a shadow effect on the caster, sets a lane shadow on each target and reports the hit. When
 * at least one target was affected, it also plays a note on the caster's status balloon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class LaneShadowPlayer : EffectPlayer
	{
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			fromPlayer.PlaySeVisible(master.se[0]);
			manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, true);
			targetPlayers.ForEach(delegate(Player p) {
				// The first value scales with level as param[1][0] + (skillLevel - 1) *
				// paramLevelUp, and param[1][1] is truncated to an int.
				p.SetLaneShadow(master.effectId[1], master.param[1][0] + (fromRacer.info.skillLevel - 1) * master.paramLevelUp, (int)master.param[1][1], master.param[1][2], master.se[1]);
			});
			manager.OnHitSkill(fromPlayer, targetPlayers, 2);
			// OnHitSkill is called even for an empty list, but the balloon note plays only when
			// there were targets.
			if(targetPlayers.Count > 0)
			{
				fromPlayer.StatusBalloon.PlayNoteAnimation();
			}
		}
	}
}
