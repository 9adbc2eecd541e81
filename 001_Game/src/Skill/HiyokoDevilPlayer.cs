/*
 * Fires a projectile that, on an unblocked hit, puts the target into a timed devil state shown by
 * a looping effect. UpdateDevilState, polled by the owner, ends that state after devilLimitTime
 * seconds. It does so by playing the closing effect, deleting the loop and calling endAct. The hit
 * and the state share devilTargetPlayer, devilEffect and the timers, so one instance tracks one
 * devil target at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class HiyokoDevilPlayer : EffectPlayer
	{
		bool isStateDevil;
		float devilStartTime, devilLimitTime;
		Effect devilEffect;
		int devilEffectId;
		Player devilTargetPlayer;

		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			devilEffectId = master.effectId[3];
			devilStartTime = 0;
			devilLimitTime = 0;

			fromPlayer.PlaySeVisible(master.se[1]);
			Effect effect = controller.effectManager.GetEffect(master.effectId[0], manager.transform, 0, endAct:null);
			controller.ammoManager.ShootSkill(effect.gameObject, fromPosition, master.param[1][0], master.param[1][1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0f, fromPlayer.dependedTransform, Vector3.zero, true, fromRacer, (Player target, Ammo ammo)=> {
				// A skill barrier on the target marks the hit as blocked. The hit is still
				// reported and its sound and effect still play, but no devil state or status is
				// applied.
				bool isBlock = false;
				if(target.skillManager.IsBarrierState(Barrier.Type.SKILL, true))
				{
					isBlock = true;
				}
				manager.OnHitSkill(fromPlayer, target, master.type[2]);
				if(!isBlock)
				{
					devilTargetPlayer = target;
				}

				target.PlaySeVisible(master.se[3]);
				manager.PlayAnimation(target.transform, master.effectId[1], false, true, true, endAct:()=>{
					if(isBlock) return;

					isStateDevil = true;
					devilStartTime = Time.time;
					// The duration grows with skill level; for example, base 5, level 3 and
					// paramLevelUp 0.5 give 5 + 2 * 0.5 = 6 seconds.
					devilLimitTime = master.param[2][0] + (fromRacer.info.skillLevel - 1) * master.paramLevelUp;
					manager.SetSkillEffect(new List<Player>(){ target }, master.type[2], master.param[2][0], master.param[2][1], master.param[2][2], fromRacer.info.skillLevel, master.paramLevelUp);
					Effect devilAppearEffect = null;
					// The appear clip plays first, and its end starts the looping devil effect
					// that UpdateDevilState waits for.
					devilAppearEffect = manager.PlayAnimation(target.transform, master.effectId[2], false, false, false, endAct:()=> {
						devilEffect = manager.PlayAnimation(target.transform, master.effectId[2], true, false, false);
						manager.StartCoroutine(manager.deleteEffectOneFrame(devilAppearEffect.gameObject));
					}, clipId:1);
				});
			}, seName:master.se[2]);
		}

		/// <summary>
		/// Zeroing the limit lets the next UpdateDevilState end the state as soon as the looping
		/// effect exists.
		/// </summary>
		public void DevilLimitTimeReset()
		{
			devilLimitTime = 0;
		}

		public void UpdateDevilState(System.Action endAct)
		{
			if(isStateDevil && Time.time - devilStartTime > devilLimitTime && devilEffect != null)
			{
				manager.PlayAnimation(devilTargetPlayer.transform, devilEffectId, false, false, false);
				manager.StartCoroutine(manager.deleteEffectOneFrame(devilEffect.gameObject));
				devilEffect = null;
				devilLimitTime = 0;
				devilStartTime = 0;
				endAct();
			}
		}
	}
}
