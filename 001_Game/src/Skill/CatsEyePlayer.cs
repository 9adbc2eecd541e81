/*
 * After the base setup, plays an effect on the user. When it ends, gives each target an old-style
 * barrier, unless the user's active racer has changed meanwhile. Each target first has its lane
 * shadow reset and any new-type barrier cleared.
 */
namespace Skill {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using DG.Tweening;

	public class CatsEyePlayer : EffectPlayer {

	

		/// <summary>
		/// スキル発動
		/// </summary>
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);
			if(master.se[0] != null) {
				fromPlayer.PlaySeVisible(master.se[0]);
			}
			manager.PlayAnimation(fromPlayer.dependedTransform, master.effectId[0], false, true, true, delegate {

				if(fromPlayer.GetActiveRacer() != fromRacer) {
					// 切り替わってしまった場合は実行しない
					return;
				}

				foreach(Player player in targetPlayers) {
					player.ResetLaneShadow();
					player.skillManager.barrier.Reset(Barrier.Type.NEW_BARRIER);
					player.PlaySeVisible(master.se[1]);
					// The barrier takes effectId[1], param[1][1] cast to int, param[1][0], and
					// se[2] as its sound.
					player.skillManager.barrier.SetBarrierOld(master.effectId[1], (int)master.param[1][1], master.param[1][0], null, master.se[2]);
				}
			}, 0, true);
		}
	}
}
