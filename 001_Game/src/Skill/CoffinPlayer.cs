/*
 * Places coffin traps that confine a runner. Play sets one coffin in the user's lane. PlayMultiple
 * spreads several across lanes. AimConffinPlay puts targets straight into a coffin. All three
 * paths go through EnterCoffin, which may delay entry by one frame while a runner is in the ant
 * lion. It refuses barriers, runners already trapped, and jumping runners, except when aimed. With
 * type[2] 13 the runner is hidden until Escape restores it.
 */
namespace Skill {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using DG.Tweening;

	public class CoffinPlayer : EffectPlayer {

		/// <summary>
		/// Indexed by PlayMultiple's loop counter through TrapSet, so at most four coffins fit per
		/// cast.
		/// </summary>
		Effect[] appearEffectList = new Effect[4];
		Effect[] waitEffectList = new Effect[4];

		/// <summary>
		/// スキル発動
		/// </summary>
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);
			Effect setCoffinEffect = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, false, false, null, 0, true);
			fromPlayer.PlaySeVisible(master.se[0]);
			
			// 棺桶ルート
			controller.trapManager.SetTrap(setCoffinEffect, fromLane, false, fromRacer, delegate (Player target, Trap trap) {
				return EnterCoffin(target, trap.gameObject, master, fromPlayer, fromRacer, fromLane);
			}, false, false);

			// スクロールの関係で位置をセット
			fromPosition.y = GameController.laneY[fromLane];
			setCoffinEffect.SetPosition(fromPosition);
		}

		/// <summary>
		/// スキル発動
		/// </summary>
		public IEnumerator PlayMultiple(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false,bool isTopSet = true) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);
			// Lane example with isTopSet true: fromLane 1 and three coffins gives lane 1, then 0,
			// then -1, which falls back to i (2). fromLane 0 goes upward: 0, 1, 2.
			int verticalNum = (int)master.param[0][0];
			for(int i = 0; i < verticalNum; i++) {
				int nowLane = 0;
				// && binds tighter than ||, so each side of || is one lane/isTopSet pairing.
				if (fromLane == 3 && isTopSet == false || fromLane != 0 && isTopSet == true) {
					//落下方向　下
					nowLane = fromLane - i;
					if(nowLane < 0) {
						nowLane = i;
					}
				}
				else if (fromLane == 0 && isTopSet == true || fromLane != 3 && isTopSet == false) {
				//落下方向　上
					nowLane = fromLane + i;
					// Going upward past lane 3 falls back to the lane just under fromLane.
					if (nowLane > 3) {
						nowLane = fromLane - 1;
					} 
				}

				TrapSet(controller, i, nowLane);
			}
		}

		/// <summary>
		/// When the appearing effect ends, a second effectId[0] effect starts in its place and
		/// becomes the trap. The appearing effect is deleted a frame later. The effects, master and
		/// fromPosition are shared fields, so every call overwrites fromPosition.y.
		/// </summary>
		void TrapSet(RaceController controller, int number, int waitLane) {
			appearEffectList[number] = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, false, delegate {
				Effect waitEffect = manager.PlayAnimation(appearEffectList[number].transform, master.effectId[0], true, true, false,null,1, false);
				waitEffectList[number] = waitEffect;
				waitEffect = null;
				manager.StartCoroutine(manager.deleteEffectOneFrame(appearEffectList[number].gameObject));
				controller.trapManager.SetTrap(waitEffectList[number], waitLane, false, fromRacer, delegate (Player target, Trap trap) {
					return EnterCoffin(target, trap.gameObject, master, fromPlayer, fromRacer, waitLane);
				}, false, false);

			}, 0, false);

			// スクロールの関係で位置をセット
			fromPosition.y = GameController.laneY[waitLane];
			appearEffectList[number].SetPosition(fromPosition);
		}

		/// <summary>
		/// isAim lets EnterCoffin accept jumping targets. Passing null as obj skips the ant lion
		/// delay and the trap cleanup.
		/// </summary>
		public IEnumerator AimConffinPlay(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);
			isAim = true;
			targetPlayers.ForEach(delegate (Player p) {
				p.PlaySeVisible(master.se[1]);
				EnterCoffin(p, null, master, fromPlayer, fromRacer, p.lane);
			});
		}

		bool isAim;
		/// <summary>
		/// Returns false when entry is delayed or refused and true when the runner enters. Play and
		/// TrapSet hand this result back to the trap manager.
		/// </summary>
		bool EnterCoffin(Player target, GameObject obj, SkillMaster skill, Player fromPlayer, Character fromRacer, int coffinLane) {

			// 他の場所へ行く前だったら予約入れて、省く
			if(target.isEnterAntLion && !target.skillManager.isEnterConfine && obj !=null && obj.activeInHierarchy) {
				manager.StartCoroutine(WaitEnterCoffin(target,obj, skill, fromPlayer, fromRacer, coffinLane));
				target.isReservedConfine = true;
				return false;
			}
			else {
				target.isReservedConfine = false;

				// 棺桶に入れるモーション
				// バリア時は入らない
				// 蟻地獄時と棺桶入ってるときは入らない
				if(target.skillManager.IsBarrierState(Barrier.Type.SKILL) || target.isEnterAntLion || target.isEnterConfine || ( isAim == false && target.isJump == true)) {
					return false;
				} else {

					target.skillManager.ConfineLane = coffinLane;

					// 棺桶の位置情報を元に生成
					if(obj != null) {
						obj.SetActive(false);
						MonoBehaviour.Destroy(obj.GetComponent<Trap>());
						obj.tag = "Effect";
					}

					target.PlaySeVisible(skill.se[1]);
					manager.OnHitSkill(fromPlayer, target, skill.type[2]);
					
					// バリアがなければ。。。入る！！

					if (skill.type[2] == 13) {
						// 捕獲
						target.skillManager.isEnterConfine = true;
						// ステータスバルーン表示
						fromPlayer.StatusBalloon.PlayNoteAnimation();
						foreach(Character character in target.racerList) {
							character.GetComponent<MeshRenderer>().enabled = false;
							character.IsCoffinState = true;
						}
						target.dependedTransform.localScale = Vector3.zero;
					}

					// 扉を開けて入る演出
					manager.PlayAnimation(target.transform, skill.effectId[1],false,false,true, delegate {
						// 揺れる
						Effect shakeCoffinEffect = manager.PlayAnimation(target.transform, skill.effectId[2], skill.type[2] == 13 ? true : false, false, false, null, 0, true);
						if(skill.type[2] == 13) {
							AudioSource shakeSe = target.PlaySeVisible(skill.se[2], true);
							// Confinement length is param[2][0] + (skillLevel - 1) * paramLevelUp.
							// Example: 5 + (3 - 1) * 2 = 9. Escape runs when it ends.
							target.EnterConfine(Vector3.zero, (int)skill.param[2][0] + (fromRacer.info.skillLevel - 1) * (int)skill.paramLevelUp, skill.se[4],coffinLane,-1,false,delegate {
								// 脱出
								//脱出モーション
								Escape(shakeCoffinEffect,target,shakeSe, skill);
							});
						} else {
							manager.SetSkillEffect(new List<Player>() { target }, skill.type[2], skill.param[2][0], skill.param[2][1], skill.param[2][2], fromRacer.info.skillLevel, skill.paramLevelUp);
						}
					}, 0, true);
				}
				return true;
			}
		}

		/// <summary>
		/// Undoes the capture: stops the shaking sound, hides the shaking effect, plays the escape
		/// effect, restores scale and meshes, and clears isAim and isEnterConfine.
		/// </summary>
		void Escape(Effect shakeCoffinEffect, Player target, AudioSource shakeSe, SkillMaster skill) {
			if (shakeSe != null) {
				shakeSe.Stop();
			}
			target.PlaySeVisible(skill.se[3]);
			shakeCoffinEffect.gameObject.SetActive(false);
			manager.PlayAnimation(target.transform, skill.effectId[3], false, false, true, null, 0, false);
			target.dependedTransform.localScale = new Vector3(1f, 1f, 1f);

			isAim = false;
			foreach(Character character in target.racerList) {
				character.GetComponent<MeshRenderer>().enabled = true;
				character.IsCoffinState = false;
			}
			target.skillManager.isEnterConfine = false;
		}

		/// <summary>
		/// Waits one frame, then tries EnterCoffin again. If the condition still holds, it
		/// reschedules itself.
		/// </summary>
		IEnumerator WaitEnterCoffin(Player target,GameObject obj, SkillMaster skill, Player fromPlayer, Character fromRacer, int coffinLane) {
			yield return null;
			EnterCoffin(target,obj, skill, fromPlayer, fromRacer, coffinLane);
		}
	}
}
