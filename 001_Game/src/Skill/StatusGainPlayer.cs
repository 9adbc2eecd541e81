/*
 * Applies the skill's second status effect to the target players, after an optional intro
 * animation on the caster. When effectId[0] is nonzero, the effect waits for that animation's
 * completion callback; otherwise it runs at once. The callback first checks the caster's active
 * racer, so a racer swapped out in the meantime gives no effect.
 */
#pragma warning disable 0168, 0219, 0414
using System;
using UnityEngine;

namespace Skill
{
	public class StatusGainPlayer : EffectPlayer
	{

		public override global::System.Collections.IEnumerator Play(global::SkillManager manager, global::RaceController controller, int[] targetIds, int fromId, int fromLane, global::UnityEngine.Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{


			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			global::System.Action speedUpAct = delegate
			{
				if (this.fromPlayer.GetActiveRacer() != this.fromRacer)
				{
					return;
				}
				this.fromPlayer.PlaySeVisible(this.master.se[1], false);
                // Index 1 of type, param, se and effectId is used here; index 0 only drives the
                // intro sound and animation.
                manager.SetSkillEffect(this.targetPlayers, this.master.type[1], this.master.param[1][0], this.master.param[1][1], this.master.param[1][2], this.fromRacer.info.skillLevel, this.master.paramLevelUp, this.master.effectId[1], string.Empty);
			};
			if (this.master.effectId[0] != 0)
			{
				this.fromPlayer.PlaySeVisible(this.master.se[0], false);
				manager.PlayAnimation(this.fromPlayer.dependedTransform, this.master.effectId[0], false, true, true, speedUpAct, 0, true, null, false, string.Empty);
				yield break;
			}
			speedUpAct();
			yield break;
		}

	}
}
