/*
 * Uses one wind effect stored on the manager. If none exists, one is started on the caster and
 * switched to animation 1 when its intro ends. A StateEffect component on the wind effect is
 * created or reused and initialised with param[1][0], the second sound, an end callback and a
 * touch callback. The end callback plays the closing animation, removes the component and clears
 * manager.windEffect so the next use starts fresh. The touch callback hits another racer's player
 * while the caster is not jumping and applies the third status effect.
 */
#pragma warning disable 0168, 0219, 0414
using System;

namespace Skill
{
	public class TsukkomiRoboPlayer : EffectPlayer
	{

		public override global::System.Collections.IEnumerator Play(global::SkillManager manager, global::RaceController controller, int[] targetIds, int fromId, int fromLane, global::UnityEngine.Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{


			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			if (manager.windEffect == null)
			{
				manager.windEffect = manager.PlayAnimation(this.fromPlayer.transform, this.master.effectId[0], false, true, false, delegate
				{
					// The Unity null test skips the switch if the wind effect was cleared or
					// destroyed before the intro ended.
					if(manager.windEffect)
						manager.windEffect.SetAnimation(1, true, false, null, 1f, false);
				}, 0, true, null, false, string.Empty);
			}
			// A repeated use while the wind is active reuses the same component and calls Init on
			// it again.
			StateEffect stateEffect = manager.windEffect.GetComponent<StateEffect>();
			if (!stateEffect)
			{
				stateEffect = manager.windEffect.gameObject.AddComponent<StateEffect>();
			}
			stateEffect.Init((float)this.master.param[1][0], this.master.se[1], delegate
			{
				manager.PlayAnimation(this.fromPlayer.transform, this.master.effectId[1], false, true, true, null, 0, true, null, false, string.Empty);
				if (manager.windEffect.GetComponent<StateEffect>())
				{
					UnityEngine.Object.Destroy(manager.windEffect.GetComponent<StateEffect>());
				}
				manager.StartCoroutine(manager.deleteEffectOneFrame(manager.windEffect.gameObject));
				manager.windEffect = null;
			}, false, true, delegate(Character target)
			{
				if (target.player != this.fromPlayer && !this.fromPlayer.isJump)
				{
					manager.OnHitSkill(fromPlayer, target.player, master.type[2]);
					target.player.PlaySeVisible(this.master.se[2], false);
					manager.PlayAnimation(target.transform, this.master.effectId[2], false, true, true, null, 0, true, null, false, string.Empty);
					manager.SetSkillEffect(new System.Collections.Generic.List<Player>
					{
						target.player
					}, this.master.type[2], this.master.param[2][0], this.master.param[2][1], this.master.param[2][2], this.fromRacer.info.skillLevel, this.master.paramLevelUp, 0, string.Empty);
				}
			}, false);


		}

	}
}
