/*
 * Puts a status on every target and shows a state effect on each one. An existing status effect on
 * a target is reused and its StateEffect re-initialised; when the state ends, only the slot is
 * cleared. The status itself is applied to all targets in one SetSkillEffect call, with no barrier
 * check.
 */
using System.Collections;
using Skill;
using UnityEngine;

namespace Skill {
    public class OwnStatusChangePlayer : EffectPlayer {
        
        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe: isPlayAuraSe);

            fromPlayer.PlaySeVisible(master.se[1]); //get_skill.se
            foreach (var target in targetPlayers) {                
                // Reusing the slot avoids a second status effect on a target that already has one.
                if (target.skillManager.statusEffect == null) {
                    target.skillManager.statusEffect = manager.PlayAnimation(target.transform, master.effectId[0], true, true, false);
                }
                var state = target.skillManager.statusEffect.GetComponent<StateEffect>();
                if (!state) {
                    state = target.skillManager.statusEffect.gameObject.AddComponent<StateEffect>();
                }

                // The end callback only frees the slot; it does not hide or destroy the effect
                // itself.
                state.Init(master.param[0][0], master.se[2], () => {
                    target.skillManager.statusEffect = null;
                }, true, false, null, true);
            }
            manager.SetSkillEffect(targetPlayers, master.type[0], master.param[0][0], master.param[0][1], master.param[0][2], fromRacer.info.skillLevel, master.paramLevelUp);
        }       
    }
}
