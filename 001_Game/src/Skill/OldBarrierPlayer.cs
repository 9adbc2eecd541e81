/*
 * Gives each target an old-style barrier, with a second path for Tori3D. Play resets the new
 * barrier and sets an old barrier that carries its own effect and sound. PlayTori3D sets the
 * barrier with no effect or sound, plays the barrier effect on the target's body, and keeps that
 * effect in effectTori3D; the barrier's callback raises deleteTori3D. UpdateTori3D plays the end
 * clip once that flag is set, then hides the effect and calls endAct. HitGimmickTori3D plays a hit
 * clip and returns to clip 2 while the barrier is active.
 */
using System.Collections;
using Skill;
using UnityEngine;

namespace Skill {
    public class OldBarrierPlayer : EffectPlayer {
        
        private bool isTori3D;
        private bool deleteTori3D;
        private Effect effectTori3D;
        private string hitSeTori3D;

        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            // isPlayAuraSe is always passed as false here, whatever the caller gave.
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, false);
            var effectId = master.effectId[0];
            // Evolved racers use effectId[1] when one is configured (non-zero).
            if (master.effectId[1] != 0 && fromRacer.info.master.evolutionLevel > 0) effectId = master.effectId[1];
            foreach (var target in targetPlayers) {
                target.skillManager.barrier.Reset(Barrier.Type.NEW_BARRIER);
                // The third argument grows with skill level: with param[0][0] = 5, skill level 3
                // and paramLevelUp 0.5 it is 5 + 2 × 0.5 = 6.
                target.skillManager.barrier.SetBarrierOld(effectId, (int)master.param[0][1], master.param[0][0] + ((fromRacer.info.skillLevel - 1) * master.paramLevelUp), null, master.se[1]);
                target.PlaySeVisible(master.se[0]); //se.get_skill
            }
        }

        //直接バリアを設置すると手先あたりに表示されてしまうのを防ぐため、本体に直接Playエフェクトを追加
        public IEnumerator PlayTori3D(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);
            // Stored before the early exit, so a repeat call still updates the sound that
            // HitGimmickTori3D plays.
            hitSeTori3D = master.se[1];

            // Only one Tori3D effect exists at a time; while one is alive, the barrier is not set
            // again.
            if (effectTori3D != null) yield break;
            isTori3D = true;
            deleteTori3D = false;

            var effectId = (master.effectId[1] != 0 && fromRacer.info.master.evolutionLevel > 0) ? master.effectId[1] : master.effectId[0];
            foreach (var target in targetPlayers) {
                target.skillManager.barrier.Reset(Barrier.Type.NEW_BARRIER);
                target.skillManager.barrier.SetBarrierOld(0, (int)master.param[0][1], master.param[0][0] + ((fromRacer.info.skillLevel - 1) * master.paramLevelUp), type => { deleteTori3D = true; }, string.Empty);
                target.PlaySeVisible(master.se[0]); //se.get_skill
                // With several targets, the field keeps only the last target's effect.
                effectTori3D = manager.PlayAnimation(target.transform, effectId, false, true, false, () => { //get_skill
                    effectTori3D.SetAnimation(2, true, false); //に継続
                });
            }
        }      

        public void UpdateTori3D(System.Action endAct) {
            // Clearing isTori3D first makes this run once per removal and stops HitGimmickTori3D
            // from acting during the end clip.
            if (effectTori3D != null && isTori3D && deleteTori3D) {
                isTori3D = false;
                effectTori3D.SetAnimation(1, false, true, () => { //get_skillからの遷移
                    if(!isTori3D){
                        // endAct runs only here, after the end clip has finished and the effect is
                        // hidden and released, so a later PlayTori3D can create a new one.
                        if (effectTori3D != null) {
                            effectTori3D.gameObject.SetActive(false);
                            effectTori3D = null;
                            endAct();
                        }
                    }
                });                
            }
        }

        public void HitGimmickTori3D() {
            if (effectTori3D != null && isTori3D) {
                fromPlayer.PlaySeVisible(hitSeTori3D);
                effectTori3D.SetAnimation(3, false, false, () => { //get_skillからの遷移
                    // Returns to clip 2 only if the barrier is still active when the hit clip
                    // ends.
                    if(isTori3D){
                        effectTori3D.SetAnimation(2, true, false); //に継続
                    }
                });                
            }
        }
    }
}
