/*
 * Charms a random subset of the targets. The target list is shuffled in place, a count from 1 to
 * param[0][0] is drawn, and that many targets are taken from the front. Each chosen target plays a
 * charm animation. When it ends, a target without a skill barrier hears the sound, gets or reuses
 * a charm effect with a StateEffect, and receives two statuses, type[1] and type[2]. OnHitSkill is
 * reported right away for all chosen targets.
 */
using System.Collections;
using System.Collections.Generic;
using Skill;
using UnityEngine;

namespace Skill {
    public class RandomCharmPlayer : EffectPlayer {

        /// <summary>
        /// Play appends its chosen targets to this field.
        /// </summary>
        private List<Player> targetList = new List<Player>();
                
        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe: isPlayAuraSe);


            List<Player> randTargetList = Shaffle(targetPlayers);          
            // Random.Range with ints excludes the maximum, so param[0][0] = 3 gives max 4 and a
            // count of 1 to 3; with one or no candidates the count is 1.
            var max = (int)master.param[0][0] + 1;
            int targetNum = randTargetList.Count > 1 ? Random.Range(1, max) : 1;

            for (int i = 0; i < targetNum; i++) {
                // This caps the count at the candidates available: drawing 3 with 2 candidates
                // adds both, and with no candidates nothing is added.
                if(i < randTargetList.Count){
                    targetList.Add (randTargetList[i]);
                }
            }

            foreach (var target in targetList) {
                
                manager.PlayAnimation(target.transform, master.effectId[0], false, false, false, () => {
                    // Barriered targets still see the charm animation but get no sound, no state
                    // and no status.
                    if (target.skillManager.IsBarrierState(Barrier.Type.SKILL)) return;
                    target.PlaySeVisible(master.se[1]);
                    if (target.skillManager.charmEffect == null) {
                        target.skillManager.charmEffect = manager.PlayAnimation(target.transform, master.effectId[1], true, true, false);
                    }
                    var state = target.skillManager.charmEffect.GetComponent<StateEffect>();
                    if (!state) {
                        state = target.skillManager.charmEffect.gameObject.AddComponent<StateEffect>();
                    }
                    state.Init(master.param[1][0], master.se[2], () => {
                        target.skillManager.charmEffect = null;
                    });
                    // Runs for each target's callback, so only that target gets these effects.
                    manager.SetSkillEffect(new List<Player> { target }, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
                    manager.SetSkillEffect(new List<Player> { target }, master.type[2], master.param[2][0], master.param[2][1], master.param[2][2], fromRacer.info.skillLevel, master.paramLevelUp);
                });
            }
            // This includes barriered targets, since the barrier check only happens inside the
            // callbacks.
            manager.OnHitSkill(fromPlayer, targetList, master.type[1]);
        }

        /// <summary>
        /// Each index is swapped with a random index drawn from the whole list. The passed list is
        /// reordered in place, so targetPlayers is shuffled too, and the returned list is the same
        /// instance.
        /// </summary>
        private List<Player> Shaffle(List<Player> targets){
            for (int i = 0;i < targets.Count;i++) {
                Player temp = targets[i];
                int randomIndex = Random.Range(0, targets.Count );
                targets[i] = targets[randomIndex];
                targets[randomIndex] = temp;
            }
            return targets;
        }
    }
}
