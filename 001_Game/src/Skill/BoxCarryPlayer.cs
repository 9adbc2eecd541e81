/*
 * Drops a box trap in the user's lane with one of two outcomes, chosen by randNum. On first
 * contact it plays the matching hit effect, applies the chosen skill effect to the runner and
 * removes the trap.
 */
namespace Skill {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;

	public class BoxCarryPlayer : EffectPlayer {

		/// <summary>
		/// スキル発動
		/// </summary>
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			// randNum below 50 picks type and param index 3 with effects 0 and 1. Otherwise index
			// 4 with effects 2 and 3. Example: 72 gives skillTypeNum 4 and randNum 2. The closures
			// capture these reassigned values.
			int skillTypeNum = randNum < 50 ? 3 : 4;
			randNum = randNum < 50 ? 0 : 2;

			fromPlayer.PlaySeVisible(master.se[0]);

			Effect box = null;
			box = manager.PlayAnimation(RaceScene.GetGameController().effectManager.effectRoot, master.effectId[randNum], false, true, false, delegate {

				controller.trapManager.SetTrap(box, fromLane, true, fromRacer, delegate (Player target, Trap trap) {

					manager.PlayAnimation(box.transform, master.effectId[randNum + 1], false, false, true, null, 0, false);

					// Only the index 4 outcome reports a hit.
					if(skillTypeNum == 4) {
						manager.OnHitSkill(fromPlayer, target, master.type[skillTypeNum]);
					}

					target.PlaySeVisible(master.se[skillTypeNum == 3 ? 1 : 2]);


					// エフェクト
					if(randNum == 0 && master.effectId[4] != 0) {
						manager.PlayAnimation(target.transform, master.effectId[4],false,true,true, null, 0, true);
					}
					
					// 効果


					manager.SetSkillEffect(new List<Player>() { target }, master.type[skillTypeNum], master.param[skillTypeNum][0], master.param[skillTypeNum][1], master.param[skillTypeNum][2],fromRacer.info.skillLevel,master.paramLevelUp);

					// 削除
					manager.StartCoroutine(manager.deleteEffectOneFrame(trap.gameObject));
					MonoBehaviour.Destroy(trap.GetComponent<Trap>());
					trap.tag = "Effect";

					return true;
				}, false, false);
			}, 0, true);

			fromPosition.y = GameController.laneY[fromLane];
			box.SetPosition(fromPosition);
		}
	}
}
