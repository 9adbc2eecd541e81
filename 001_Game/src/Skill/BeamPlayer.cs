/*
 * Fires a beam skill from the caster. After base Play it plays SE 0 and the first effect, then
 * attaches a Beam component to that effect object so it acts as a hitbox. Each hit reports to the
 * SkillManager, plays SE 1 on the struck player, applies the master's second skill effect and
 * shows the third effect on them. Delete hides the tracked effect object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Skill
{

    /// <summary>
    /// ビームスキル再生クラス
    /// </summary>
    public class BeamPlayer : EffectPlayer
    {
        Effect beamEffect;

        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            fromPlayer.PlaySeVisible(master.se[0]);

            // Cleared before firing so the completion callback sees null until PlayAnimation has
            // returned the new effect.
            beamEffect = null;

            // ビームを発射
            beamEffect = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, false, delegate
            {
                // If the caster's active racer has changed, the follow-up animation is skipped.
                if (fromPlayer.GetActiveRacer() != fromRacer)
                {
                    return;
                }

                // ビームのエフェクトが存在するなら
                if (beamEffect != null)
                {
                    // ビームのアニメーションを再開
                    fromPlayer.PlaySeVisible(master.se[1]);
                    // Plays the second effect at the beam's own transform once the first animation
                    // completes.
                    manager.PlayAnimation(beamEffect.transform, master.effectId[1], false, true, true, null, 0, false);
                }
            });

            // ビームにコンポーネントアタッチ
            Beam shootingBeam = beamEffect.gameObject.AddComponent<Beam>();
            // コンポーネント初期化
            shootingBeam.Init(master.param[0][0] == 1f, false, fromPlayer, delegate (Player target) {
                // スキルのヒット処理
                manager.OnHitSkill(fromPlayer, target, master.type[1]);
                // ヒットしたキャラにSEを鳴らす
                target.PlaySeVisible(master.se[1]);
                // エフェクト発生
                manager.SetSkillEffect(new List<Player>() { target }, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
                manager.PlayAnimation(target.transform, master.effectId[2], false, true, true);
            });
        }

        /// <summary>
        /// ビーム削除
        /// </summary>
        public void Delete()
        {
            if(beamEffect != null)
            {
                beamEffect.gameObject.SetActive(false);
                beamEffect = null;
            }
        }
    }
}
