/*
 * Fires a projectile skill. After the base aura step, it takes an effect from the effect manager
 * and shoots it rightward from fromPosition through the ammo manager. On a hit, the callback plays
 * a sound and an effect at the ammo and applies the skill's status to the one player struck.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class EggPlayer : EffectPlayer
	{
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			fromPlayer.PlaySeVisible(master.se[0]);

			Effect effect = controller.effectManager.GetEffect(master.effectId[0], manager.transform, 0, endAct:null);
			// param[0] supplies the two values passed to ShootSkill, while param[1] holds the
			// status values applied on hit.
			controller.ammoManager.ShootSkill(effect.gameObject, fromPosition, master.param[0][0], master.param[0][1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0f, fromPlayer.transform, Vector3.zero, true, fromRacer, (Player target, Ammo ammo)=> {
				target.PlaySeVisible(master.se[2]);
				manager.OnHitSkill(fromPlayer, target, master.type[1]);
				manager.PlayAnimation(ammo.transform, master.effectId[1], false, true, true);
				manager.SetSkillEffect(new List<Player>(){ target }, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
			}, seName: master.se[1]);
		}
	}
}
