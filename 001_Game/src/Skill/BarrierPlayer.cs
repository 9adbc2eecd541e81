/*
 * Puts a hit-count barrier from the skill's master data on each target player after the base
 * EffectPlayer.Play has resolved the targets. Play gives a plain barrier. HealPlay adds an end
 * callback that, when the barrier ends with Type.SKILL, plays a second effect on the caster and
 * applies the master's second skill effect. Both first Reset any existing barrier, and both add a
 * barrier commentary for the local player's target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Skill
{
    /// <summary>
    /// バリア再生
    /// </summary>
    public class BarrierPlayer : EffectPlayer
    {
        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            int effectId = master.effectId[0];
            foreach (var p in targetPlayers)
            {
                // Resetting first ends any previous barrier, calling its end callback with the
                // default NEW_BARRIER type.
                p.skillManager.barrier.Reset();
                // The hit count is param[0][0] + (skillLevel - 1) * paramLevelUp, truncated; base
                // 2, level 3 and 0.5 per level give 3. se[1] is kept as the removal sound.
                p.skillManager.barrier.SetBarrier(effectId, (int)(master.param[0][0] + (fromRacer.info.skillLevel - 1) * master.paramLevelUp), null, master.se[1]);
                p.PlaySeVisible(master.se[0]);

                // バリアを使ったのが自分なら
                if (p.IsMine())
                {
                    // バリアを使ったコメントを追加
                    controller.AddCommentary(CommentaryMaster.Condition.USE_BARRIER);
                }
            }
        }

        /// <summary>
        /// A separate method rather than an override, so callers must call it directly.
        /// </summary>
        public IEnumerator HealPlay(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            foreach (var p in targetPlayers)
            {
                p.skillManager.barrier.Reset();
                // The callback uses the current targetPlayers list, so one target's barrier ending
                // with SKILL applies the effect to every listed target.
                p.skillManager.barrier.SetBarrier(master.effectId[0], (int)(master.param[0][0] + (fromRacer.info.skillLevel - 1) * master.paramLevelUp), delegate (Barrier.Type type)
                {
                    // ヒールバリアならスキルを発動させる
                    if (type == Barrier.Type.SKILL)
                    {
                        manager.PlayAnimation(fromPlayer.transform, master.effectId[1], false, true, true);
                        manager.SetSkillEffect(targetPlayers, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
                    }
                }, master.se[1]);
                p.PlaySeVisible(master.se[0]);

                // バリアを使ったのが自分なら
                if (p.IsMine())
                {
                    // バリアを使ったコメントを追加
                    controller.AddCommentary(CommentaryMaster.Condition.USE_BARRIER);
                }
            }
        }
    }
}
