/*
 * Places a bomb effect in the user's lane that counts down and then explodes. The counting effect
 * runs frames 3, 2, 1, 0 with 1f per step, and it is also registered as a trap, so a runner
 * touching it explodes it early. The shared isCount flag and countBomb field make sure only one of
 * those two paths reaches Explosion. Explosion hits every other player near the smoke and then
 * unregisters the trap.
 */
namespace Skill {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	public class BombPlayer : EffectPlayer {
		// エフェクト
		Effect setBomb;
		/// <summary>
		/// Set to null by Explosion, which makes any pending countdown callback return.
		/// </summary>
		Effect countBomb;

		// フラグ
		bool isCount = false;

		// パラメータ
		const float bombRangeFront = 9.5f;
		/// <summary>
		/// Explosion treats both ranges as strict, so a runner exactly 9.5 away on x is missed.
		/// </summary>
		const float bombRangeBack = 9.5f;


		/// <summary>
		/// スキル発動
		/// </summary>
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);
			// Instance fields survive between casts, so the flag and both effects are cleared
			// before each new placement.
			isCount = false;
			fromPlayer.PlaySeVisible(master.se[0]);
			setBomb = null;
			countBomb = null;
			// 設置モーション
			setBomb = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true,false,delegate {

				// 爆発までのカウント
				isCount = true;
				setBomb.PlaySeVisible(master.se[1]);
				if (!isCount) {
					return;
				}
				
				// The countdown is nested callbacks, and each one checks countBomb and isCount
				// again, because the trap may already have exploded the bomb.
				countBomb = manager.PlayAnimation(setBomb.transform, master.effectId[1] , false, false, false, delegate {

					// Nullチェック
					if (countBomb == null) {
						return;
					}
					if (!isCount) {
						return;
					}


					countBomb.PlaySeVisible(master.se[1]);
					countBomb.SetAnimation(3, false,false, delegate {

						// Nullチェック
						if (countBomb == null) {
							return;
						}
						if (!isCount) {
							return;
						}
						countBomb.PlaySeVisible(master.se[1]);
						countBomb.SetAnimation(2, false, false, delegate {
							
							// Nullチェック
							if (countBomb == null) {
								return;
							}
							if (!isCount) {
								return;
							}

							countBomb.PlaySeVisible(master.se[1]);
							countBomb.SetAnimation(1, false, false, delegate {
								
								// Nullチェック
								if (countBomb == null) {
									return;
								}
								if (!isCount) {
									return;
								}

								countBomb.PlaySeVisible(master.se[1]);
								countBomb.SetAnimation(0, false, false, delegate {

									// Nullチェック
									if (countBomb == null) {
										return;
									}
									if (!isCount) {
										return;
									}
									countBomb.PlaySeVisible(master.se[2]);
									manager.StartCoroutine(Explosion(manager, controller, fromPlayer, master.param[3][1]));

								},1f);
							},1f);
						},1f);
					},1f);
					
				},4, false);
				
				// The trap callback runs the same Explosion coroutine as the countdown end;
				// Explosion's isCount check decides which one acts.
				controller.trapManager.SetTrap(countBomb, fromLane, false, fromRacer, delegate (Player Player, Trap Trap) {
					manager.StartCoroutine(Explosion(manager, controller, fromPlayer, master.param[3][1]));
					return true;
				}, false, false);

				// Hides the placing effect one frame later by zero scale, not by deactivating it;
				// Explosion deactivates it.
				manager.StartCoroutine(HideSetBomb());

			}, 0, false);

			// スクロールの関係で位置をセット
			fromPosition.y = GameController.laneY[fromLane];
			setBomb.SetPosition(fromPosition);
		}

		IEnumerator HideSetBomb() {
			yield return null;
			setBomb.transform.localScale = Vector3.zero;

		}

		/// <summary>
		/// Order matters: isCount is cleared first, then the bomb is hidden and its end action
		/// reset, and smoke appears only after waitTime (param[3][1]).
		/// </summary>
		IEnumerator Explosion(SkillManager manager, RaceController controller, Player fromPlayer, float waitTime) {
			if (isCount) {


				isCount = false;
				setBomb.gameObject.SetActive(false);

				// 爆発
				manager.PlayAnimation(countBomb.transform, master.effectId[2], false, false, true, null, 0, false);
				countBomb.gameObject.SetActive(false);
				countBomb.ResetEndAct();
				yield return new WaitForSeconds(waitTime);
				// 煙
				Effect smoke = manager.PlayAnimation(countBomb.transform, master.effectId[3], false, true, true, null, 0, false);

				//演出がエフェクトトにより、煙の位置はエフェクトマスターでは表現しきれないので追加
				if(master.effectId[2] == 900104) {
					Utility.SetLocalPositionZ(smoke.transform, -1.2f);
					Utility.SetLocalPositionY(smoke.transform, -2.1f);
				}
				// 範囲内の走者
				// 自身の周り走者、爆発エフェクトの周り走者
				List<Player> targets = controller.GetPlayers().Where(delegate (Player target) {
					// Example: smoke at x=20, runner at x=28 gives 8 and -8, both below 9.5, so it
					// is hit. A runner at x=30 gives 10 and is missed.
					if(target.id != fromPlayer.id && target.transform.localPosition.x - smoke.transform.localPosition.x < bombRangeFront && smoke.transform.localPosition.x - target.transform.localPosition.x < bombRangeBack) {
						return true;
					}else {
						return false;
					}
				}).ToList();
				manager.OnHitSkill(fromPlayer, targets, master.type[3]);
				manager.SetSkillEffect(targets, master.type[3], master.param[3][0], master.param[3][1], master.param[3][2],fromRacer.info.skillLevel,master.paramLevelUp,master.effectId[4], master.se[3]);

				// 削除
				MonoBehaviour.Destroy(countBomb.GetComponent<Trap>());
				countBomb.tag = "Effect";
				countBomb = null;
			}
		}
	}
}
