/*
 * After the base setup, plays the caster's sound, applies the skill's first status effect to the
 * target players and plays the first animation on the caster. No completion callback is passed, so
 * the effect is applied without waiting for the animation.
 */
#pragma warning disable 0168, 0219, 0414

namespace Skill
{
	public class StatusReleasePlayer : EffectPlayer
	{

		public override global::System.Collections.IEnumerator Play(global::SkillManager manager, global::RaceController controller, int[] targetIds, int fromId, int fromLane, global::UnityEngine.Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{


			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			// Sound slot 1 is used here, while type, param and effectId use slot 0.
			this.fromPlayer.PlaySeVisible(this.master.se[1], false);

			manager.SetSkillEffect(this.targetPlayers, this.master.type[0], this.master.param[0][0], this.master.param[0][1], this.master.param[0][2], this.fromRacer.info.skillLevel, this.master.paramLevelUp, 0, string.Empty);
			manager.PlayAnimation(this.fromPlayer.transform, this.master.effectId[0], false, false, false, null, 0, true, null, false, string.Empty);

			yield break;


		}

	}
}
