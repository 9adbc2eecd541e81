/*
 * Plays a charge animation on the caster and, once PlayAnimationWithWait's wait ends, strikes
 * every target player at once. The strike reports the hit, applies the second status effect, and
 * gives each target its own sound and strike animation.
 */
#pragma warning disable 0168, 0219, 0414
using System.Collections.Generic;

namespace Skill
{
	public class ThunderPlayer : EffectPlayer
	{

		public override global::System.Collections.IEnumerator Play(global::SkillManager manager, global::RaceController controller, int[] targetIds, int fromId, int fromLane, global::UnityEngine.Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{


			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			this.fromPlayer.PlaySeVisible(this.master.se[0], false);

			// The wait runs as a separate coroutine, with param[0][0] passed as its wait value, so
			// Play ends without waiting for the strike.
			manager.StartCoroutine(manager.PlayAnimationWithWait(this.fromPlayer.transform, this.master.effectId[0], false, false, true, this.master.param[0][0], delegate
			{
				manager.OnHitSkill(fromPlayer, targetPlayers, master.type[1]);
				manager.SetSkillEffect(this.targetPlayers, this.master.type[1], this.master.param[1][0], this.master.param[1][1], this.master.param[1][2], this.fromRacer.info.skillLevel, this.master.paramLevelUp, 0, string.Empty);
				// Sound and animation index 1 are played once per target; the status effect above
				// is applied to the whole list in one call.
				this.targetPlayers.ForEach(delegate(global::Player p)
				{
					p.PlaySeVisible(this.master.se[1], false);
					manager.PlayAnimation(p.transform, this.master.effectId[1], false, false, true, null, 0, true, null, false, string.Empty);
				});
			}, null));


		}

	}
}
