/*
 * Sets a trap at the caster's position. A first animation plays on the caster, then an appear
 * animation; when the appear animation completes, it is replaced by a new instance of the same
 * effect that serves as the wait effect, and that wait effect is registered with the trap manager.
 * When a racer touches the trap, the callback reports the hit, applies the first status effect,
 * plays the end animation and retires the trap object. Captured locals carry the effects between
 * these nested callbacks.
 */
#pragma warning disable 0168, 0219, 0414
using System;

namespace Skill
{
	public class TrapFallPlayer : EffectPlayer
	{

		public override global::System.Collections.IEnumerator Play(global::SkillManager manager, global::RaceController controller, int[] targetIds, int fromId, int fromLane, global::UnityEngine.Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{


			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			// Set true just before SetTrap; the touch callback acts only while it is true.
			bool puddingCollider = false;
			Effect appearEffect = null;
			Effect waitEffect = null;
			this.fromPlayer.PlaySeVisible(this.master.se[0], false);
			manager.PlayAnimation(this.fromPlayer.transform, this.master.effectId[0], false, true, true, null, 2, true, null, false, string.Empty);
			this.fromPlayer.PlaySeVisible(this.master.se[1], false);
			appearEffect = manager.PlayAnimation(this.fromPlayer.transform, this.master.effectId[1], false, false, false, delegate
			{
				waitEffect = manager.PlayAnimation(appearEffect.transform, this.master.effectId[1], true, false, false, null, 1, false, null, false, string.Empty);
				manager.StartCoroutine(manager.deleteEffectOneFrame(appearEffect.gameObject));
				puddingCollider = true;
				controller.trapManager.SetTrap(waitEffect, fromLane, false, fromRacer, (target, trap) => 
					{
						if (puddingCollider)
						{
							manager.OnHitSkill(fromPlayer, target, master.type[0]);
							target.PlaySeVisible(this.master.se[2], false);
							manager.SetSkillEffect(new System.Collections.Generic.List<Player>
							{
								target
							}, this.master.type[0], this.master.param[0][0], this.master.param[0][1], this.master.param[0][2], this.fromRacer.info.skillLevel, this.master.paramLevelUp, 0, string.Empty);
							manager.PlayAnimation(waitEffect.transform, this.master.effectId[1], false, false, true, delegate
							{
								// When the end animation completes, the trap object is disabled,
								// its Trap component is destroyed and it is retagged as Effect.
								trap.gameObject.SetActive(false);
								UnityEngine.Object.Destroy(trap.GetComponent<global::Trap>());
								trap.tag = "Effect";
							}, 2, false, null, false, string.Empty);
							manager.StartCoroutine(manager.deleteEffectOneFrame(waitEffect.gameObject));
						}
						// The callback returns true whether or not it acted.
						return true;
					}, true, false);
			}, 0, false, null, fromLane == 0, string.Empty);
			// Lane 0 copies only x from fromPosition, other lanes the whole position; the same
			// lane test is also passed to PlayAnimation.
			if (fromLane != 0)
			{
				appearEffect.SetPosition(fromPosition);
			}
			else
			{
				appearEffect.SetPositionX(fromPosition);
			}


		}

	}
}
