/*
 * Attaches a Beam component to an effect on the caster and lets the beam report hits. Each
 * reported player gets the hit notification, a sound, the status effect and a hit animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class GlovePlayer : EffectPlayer
	{
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			fromPlayer.PlaySeVisible(master.se[0]);
			Effect effect = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, false);
			Beam shootingBeam = effect.gameObject.AddComponent<Beam>();
			// The two Beam flags come from param[0] and are true only when the value is exactly 1;
			// any other value counts as false.
			shootingBeam.Init(master.param[0][0] == 1, master.param[0][1] == 1, fromPlayer, delegate(Player target) {
				manager.OnHitSkill(fromPlayer, target, master.type[1]);
				target.PlaySeVisible(master.se[1]);
				manager.SetSkillEffect(new List<Player>(){target}, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
				manager.PlayAnimation(target.transform, master.effectId[1], false, true, true);
			});
		}
	}
}
