/*
 * Fires a projectile rightward from the user. On hit, it confines the runner in the same way as
 * the coffin skill. With type[2] 13 the runner is hidden until Escape restores it; other types
 * only apply the skill effect. The shaking effect, its sound and the door effect are kept in
 * fields, so Escape and HideSetBConfine act on the most recent confinement. GetFromPosition picks
 * the launch point from the race mode and network time.
 */
namespace Skill {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using DG.Tweening;

	public class ConfineShootPlayer : EffectPlayer {

		private Ammo ammo;
		/// <summary>
		/// Shared with Escape, so it must be set by a type 13 confinement before Escape runs.
		/// </summary>
		private Effect shakeCoffinEffect;
		private AudioSource shakeSe;
		private Effect confineEffect;

		/// <summary>
		/// スキル発動
		/// </summary>
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			// エフェクトを打ち出す Ammo.Type.SKILL
			Effect effect = controller.effectManager.GetEffect(master.effectId[0], manager.transform, 0);
			// param[1] values and MoveType.RIGHT drive the shot. The first delegate handles a hit.
			// The second gets the ammo alone, plays effectId[0] there and deletes the ammo a frame
			// later.
			controller.ammoManager.ShootSkill(effect.gameObject, GetFromPosition(), master.param[1][0], master.param[1][1], false, Ammo.MoveType.RIGHT, Ammo.AmmoType.SKILL, 0f, fromPlayer.dependedTransform, Vector3.zero, false, fromRacer, delegate (Player target, Ammo ammo) {

				Hit(target, ammo);
					effect.SetPosition(target.transform.position);
			},null,0,delegate (Ammo ammo) {

				manager.PlayAnimation(ammo.transform, master.effectId[0], false, true, true, null, 0, false);
				manager.StartCoroutine(manager.deleteEffectOneFrame(ammo.gameObject));
			}, 1f);
		}

		public void Hit(Player target,Ammo ammo) {
			target.PlaySeVisible(master.se[1]);
			manager.OnHitSkill(fromPlayer, target, master.type[2]);
			EnterConfine(target, ammo.gameObject, master, fromPlayer, fromRacer, fromLane);
		}

		void EnterConfine(Player target, GameObject obj, SkillMaster skill, Player fromPlayer, Character fromRacer, int coffinLane) {

			// 他の場所へ行く前だったら予約入れて、省く
			if(target.isEnterAntLion && !target.skillManager.isEnterConfine && obj != null && obj.activeInHierarchy) {
				target.isReservedConfine = true;
				return;
			}
			else {
				target.isReservedConfine = false;

				// 棺桶に入れるモーション
				// バリア時は入らない
				// 蟻地獄時と棺桶入ってるときは入らない
				if(target.skillManager.IsBarrierState(Barrier.Type.SKILL) || target.isEnterConfine || target.isEnterAntLion) {
					return;
				} else {

					target.skillManager.ConfineLane = coffinLane;

					// 棺桶の位置情報を元に生成
					if(obj != null) {
						obj.SetActive(false);
						obj.tag = "Effect";
					}

					target.PlaySeVisible(skill.se[2]);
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

					confineEffect = null;

					// 扉を開けて入る演出
					confineEffect = manager.PlayAnimation(target.transform, skill.effectId[1],false,false,true, delegate {
						// 揺れる
						shakeCoffinEffect = manager.PlayAnimation(target.transform, skill.effectId[2], skill.type[2] == 13 ? true : false, false, false, null, 0, true);
						if(skill.type[2] == 13) {
							shakeSe = target.PlaySeVisible(skill.se[3], true);
							// Length is param[2][0] + (skillLevel - 1) * paramLevelUp, e.g. 4 + (2
							// - 1) * 3 = 7.
							target.EnterConfine(Vector3.zero, (int)skill.param[2][0] + (fromRacer.info.skillLevel - 1) * (int)skill.paramLevelUp, skill.se[4],coffinLane,-1,false,delegate {
								Escape(target);
							});
						} else {
							manager.SetSkillEffect(new List<Player>() { target }, skill.type[2], skill.param[2][0], skill.param[2][1], skill.param[2][2], fromRacer.info.skillLevel, skill.paramLevelUp);
						}
						// One frame after the door animation ends, the door effect is shrunk to
						// zero scale.
						manager.StartCoroutine(HideSetBConfine());
					}, 0, true);
				}
			}
		}
		/// <summary>
		/// Uses the fields set by the last EnterConfine. It stops the shaking sound, hides the
		/// shaking effect, restores scale and meshes, and clears isEnterConfine.
		/// </summary>
		public void Escape(Player target) {
			if (shakeSe != null) {
				shakeSe.Stop();
			}
			target.PlaySeVisible(master.se[3]);
			shakeCoffinEffect.gameObject.SetActive(false);
			manager.PlayAnimation(target.transform, master.effectId[3], false, false, true, null, 0, false);
			target.dependedTransform.localScale = new Vector3(1f, 1f, 1f);

			foreach(Character character in target.racerList) {
				character.GetComponent<MeshRenderer>().enabled = true;
				character.IsCoffinState = false;
			}
			target.skillManager.isEnterConfine = false;
		}

		IEnumerator HideSetBConfine() {
			yield return null;
			confineEffect.transform.localScale = Vector3.zero;
		}

		/// <summary>
		/// Multiplayer example: useTime 100.0 and network time 100.4 is under 1 second, so the live
		/// local position is used. At 101.5, without local control, the caller's fromPosition is
		/// used instead.
		/// </summary>
		Vector3 GetFromPosition() {
			if(UserData.GetRaceData().IsSingle()) {
				return fromPlayer.transform.localPosition;
			}
			else {
				if(PhotonNetwork.time - useTime < 1d) {
					// 相手が使ったか１秒 かつ 相手が自身でコントロールしていないか
					return fromPlayer.transform.localPosition;
				} else if(fromPlayer.IsMyControl()) {
					// 今使った 相手のコントロールを取ってる
					return fromPlayer.transform.localPosition;
				} else {
					return fromPosition;
				}
			}
		}

	}
}
