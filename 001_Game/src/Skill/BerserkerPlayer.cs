/*
 * Runs a timed berserker state on the caster. Play applies the master's second skill effect to the
 * targets, saves the racer's weightType and sets it to 4, has the controller recompute ranker
 * weights and starts a looping effect. It stops early if the caster's active racer has changed.
 * UpdateBerserkerState, when polled, ends the state after param[1][1] seconds: it restores the
 * weight, deletes the effect a frame later and calls endAct. BerserkerLimitTimeReset zeroes the
 * limit so the next update ends it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Skill
{

    /// <summary>
    /// バーサーカー再生クラス
    /// </summary>
    public class BerserkerPlayer : EffectPlayer
    {
        bool isStateBerserker = false;
        float BerserkerStartTime;
        float BerserkerLimitTime;
        int BerserkerEffectId;
        Effect BerserkerEffect;
        int weightType;

        RaceController controller;

        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            this.controller = controller;
            BerserkerEffectId = master.effectId[0];
            // Saved before the early exit so UpdateBerserkerState has the value to restore.
            weightType = fromRacer.info.weightType;

            if (fromPlayer.GetActiveRacer() != fromRacer)
            {
                yield break;
            }

            manager.SetSkillEffect(targetPlayers, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
            fromRacer.info.weightType = 4;
            // Ranker weights are recomputed after each weightType change.
            controller.SetRankerWeight();
            isStateBerserker = true;
            BerserkerStartTime = Time.time;
            // The duration in seconds is the same param[1][1] that is passed to SetSkillEffect.
            BerserkerLimitTime = master.param[1][1];
            BerserkerEffect = manager.PlayAnimation(fromPlayer.transform, BerserkerEffectId, true, false, false);
        }

        /// <summary>
        /// バーサーカー終了
        /// </summary>
        public void BerserkerLimitTimeReset()
        {
            // With a limit of 0, the next UpdateBerserkerState call after any elapsed time ends
            // the state.
            BerserkerLimitTime = 0f;
        }
        
        public void UpdateBerserkerState(System.Action endAct)
        {
            // Requires the looping effect, so nothing happens if Play exited before starting the
            // state.
            if (isStateBerserker && Time.time - BerserkerStartTime > BerserkerLimitTime && BerserkerEffect != null)
            {
                manager.PlayAnimation(fromPlayer.transform, BerserkerEffectId, false, false, false);
                manager.StartCoroutine(manager.deleteEffectOneFrame(BerserkerEffect.gameObject));
                BerserkerEffect = null;
                BerserkerLimitTime = 0f;
                BerserkerStartTime = 0f;
                isStateBerserker = false;
                fromRacer.info.weightType = weightType;
                controller.SetRankerWeight();

                // endAct is called without a null check, so callers must pass one.
                endAct();
            }
        }
    }
}
