/*
 * Plays a three-stage fire ring ahead of the caster, with each stage started from the previous
 * one's end callback. The status is applied to the stored targets only when the last stage ends.
 * Each callback first checks that the caster's active racer is still the one that cast, so
 * switching racer mid-sequence cancels the rest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class FireRingPlayer : EffectPlayer
	{
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			// The ring's x position is proportional to speed; for example, a totalSpeed of 500
			// gives 500 * 0.008 = 4.
			float dist = (fromRacer.totalSpeed) * 0.008f;
			fromPlayer.PlaySeVisible(master.se[0]);
			Effect[] effects = new Effect[2];

			effects[0] = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, false, endAct:()=>{
				if(fromPlayer.GetActiveRacer() != fromRacer)
				{
					return;
				}
				effects[1] = manager.PlayAnimation(effects[0].transform, master.effectId[1], false, true, false, endAct:()=>{
					if(fromPlayer.GetActiveRacer() != fromRacer)
					{
						return;
					}
					manager.PlayAnimation(effects[1].transform, master.effectId[2], false, true, true, endAct:()=>{
						if(fromPlayer.GetActiveRacer() != fromRacer)
						{
							return;
						}
						manager.SetSkillEffect(targetPlayers, master.type[2], master.param[2][0], master.param[2][1], master.param[2][2], fromRacer.info.skillLevel, master.paramLevelUp);
					});
					manager.StartCoroutine(manager.deleteEffectOneFrame(effects[1].gameObject));
				});
				// The first stage's effect is deleted a frame after it ends, once the next stage
				// has been started from it.
				manager.StartCoroutine(manager.deleteEffectOneFrame(effects[0].gameObject));
			}, forcedPos: new Vector3(dist, fromPlayer.transform.localPosition.y));
		}
	}
}
