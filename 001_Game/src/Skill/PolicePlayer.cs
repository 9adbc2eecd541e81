/*
 * Fires a skill projectile from the caster. When it hits a racer, it either reserves, ignores or
 * confines the target. Play waits for the base playback, then launches the shot with a hit
 * callback that runs EnterCoffin and a removal callback that plays the effect and deletes the
 * projectile. GetFromPosition picks the launch point. All three methods read the inherited master,
 * fromPlayer, fromRacer, fromPosition and useTime, so base.Play must finish before any of them are
 * used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Skill
{
	/// <summary>
	/// スキル効果：ポリス
	/// </summary>
	public class PolicePlayer : EffectPlayer
	{
		#region function

        /// <summary>
        /// 効果再生
        /// </summary>
        public override IEnumerator Play(SkillManager manager,RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            // Runs the base playback first, so the inherited fields read below are set before use.
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            // This single effect instance is later moved to the hit point by the hit callback.
            Effect effect = controller.effectManager.GetEffect(master.effectId[0], manager.transform, 0);
            controller.ammoManager.ShootSkill(
                effect.gameObject,
                GetFromPosition(),
                master.param[1][0], // ミサイルの速さ
                master.param[1][1], // ミサイルの制限時間
                false,    // 位置を固定するかどうか
                Ammo.MoveType.RIGHT,    // ミサイルの移動の種類
                Ammo.AmmoType.SKILL,    // ミサイルの種類
                0,//用途なし
                fromPlayer.dependedTransform,
                Vector3.zero, false, fromRacer,
                // ヒットしたときの処理
                (target, ammo) =>
                {
                    // This sound and hit notification run on every hit, before EnterCoffin decides
                    // whether the target is actually affected.
                    target.PlaySeVisible(master.se[1]);
                    manager.OnHitSkill(fromPlayer, target, master.type[2]);
                    EnterCoffin(target, ammo, master, fromPlayer, fromRacer, fromLane);

                    // ヒットした位置にエフェクトを移動
                    effect.SetPosition(target.transform.position);
                },
                null,
                0,
                // 弾が消えるときの処理
                (ammo) =>
                {
                    // Runs when the projectile is removed; the effect is played at the
                    // projectile's last position before it is deleted.
                    manager.PlayAnimation(ammo.transform, master.effectId[0], false, true, true);
                    manager.StartCoroutine(manager.deleteEffectOneFrame(ammo.gameObject));
                }
                );
        }

		/// <summary>
		/// 棺桶の状態へ遷移
		/// </summary>
		private void EnterCoffin(Player target, Ammo ammo, SkillMaster skill, Player fromPlayer, Character fromRacer, int coffinLane)
		{
            // 予約状態
			if(target.isEnterAntLion && target.skillManager.isEnterConfine == false && ammo.gameObject.activeInHierarchy == true)
			{
                // A target already in the EnterAntLion state but not confined is only marked as
                // reserved while the projectile is still active. The early return leaves the
                // projectile alive.
                target.isReservedCoffin = true;
                return;
			}

            // 予約状態解除
			target.isReservedCoffin = false;
            // バリア中、棺桶状態、跳んでいる場合はスキル無効
            if (target.skillManager.IsBarrierState(Barrier.Type.SKILL) || target.isEnterAntLion || target.isJump)
            {
                // Barrier, existing EnterAntLion state or jumping cancels the effect, but the
                // reservation flag has already been cleared above.
                return;
            }

			// Deactivating and retagging the projectile happens only once the hit is accepted.
			ammo.gameObject.SetActive(false);
			ammo.tag = "Effect";

			target.PlaySeVisible(skill.se[2]);

			// 棺桶に入る
			manager.OnHitSkill(fromPlayer, target, skill.type[2]);

            // 棺桶スキルの場合は対象を隠す
            if (skill.type[2] == 13)
            {
                // For type 13 the target is hidden. Its renderers are disabled, each racer gets
                // the coffin flag, and its transform is scaled to zero. The callback below
                // reverses all of these steps.
                target.skillManager.isEnterConfine = true;

				fromPlayer.StatusBalloon.PlayNoteAnimation();

                foreach (var racer in target.racerList)
				{
                    racer.GetComponent<MeshRenderer>().enabled = false;
                    racer.IsCoffinState = true;
				}
                target.dependedTransform.localScale = Vector3.zero;
            }

            // ポリスのスキル
            manager.PlayAnimation(target.transform, skill.effectId[1], false, false, true, () =>
            {
                // 棺桶の揺れエフェクト
                var shakeCoffinEffect = manager.PlayAnimation(target.transform, skill.effectId[2], skill.type[2] == 13, false, false);

                if (skill.type[2] == 13)
                {
                    AudioSource shakeSe = target.PlaySeVisible(skill.se[3], true);

                    // Duration is param[2][0] plus one paramLevelUp per level above 1. For
                    // example, 5 with level 3 and paramLevelUp 2 gives 5 + 2 × 2 = 9. paramLevelUp
                    // is truncated to an int first.
                    target.EnterAntLion(Vector3.zero, (int)skill.param[2][0] + (fromRacer.info.skillLevel - 1) * (int)skill.paramLevelUp, skill.se[4], coffinLane, -1, false, () =>
                    {
                        // On release, the looping shake sound is stopped and the shake effect is
                        // hidden. Scale resets to 1,1,1 rather than to any earlier value.
                        if (shakeSe != null) shakeSe.Stop();
                        target.PlaySeVisible(skill.se[3]);
                        shakeCoffinEffect.gameObject.SetActive(false);
                        manager.PlayAnimation(target.transform, skill.effectId[3], false, true, true);

                        target.dependedTransform.localScale = new Vector3(1, 1, 1);
                        foreach (var racer in target.racerList)
                        {
                            racer.GetComponent<MeshRenderer>().enabled = true;
                            racer.IsCoffinState = false;
                        }
                        target.skillManager.isEnterConfine = false;
                    });
                }
                else
                {
                    // Any other type applies its effect directly, with the three param[2] values
                    // scaled by skill level.
                    manager.SetSkillEffect(new List<Player>() { target }, skill.type[2], skill.param[2][0], skill.param[2][1], skill.param[2][2], fromRacer.info.skillLevel, skill.paramLevelUp);
                }
            });
		}

        /// <summary>
        /// 発射地点を取得する
        /// </summary>
        private Vector3 GetFromPosition()
        {
            // ソロプレイ時
            if (UserData.GetRaceData().IsSingle())
            {
                return fromPlayer.transform.localPosition;
            }

            // 他人はポリスを保存しておいた座標に出現させる
            if (PhotonNetwork.time - useTime < 1 || fromPlayer.IsMine())
            {
                return fromPlayer.transform.localPosition;//出現
            }
            else
            {
                return fromPosition;//発射
            }
        }

		#endregion
	}

}
