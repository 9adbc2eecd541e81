/*
 * Heals the targets once the caster's heal animation finishes. Targets with a skill barrier are
 * skipped. Each other target hears the hit sound, takes the skill hit, gets a heart effect driven
 * by a StateEffect, and is collected into a list. The status effect is then applied to that whole
 * list in one SetSkillEffect call. When a heart's StateEffect ends, the heart clears, hides, loses
 * its StateEffect, and its slot is freed.
 */
using System.Collections;
using System.Collections.Generic;
using Skill;
using UnityEngine;

namespace Skill {
    public class MaryPlayer : EffectPlayer {       

        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe: isPlayAuraSe);
            fromPlayer.PlaySeVisible(master.se[1]); //get_skill.se
            manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, true, () => { //heal
                var skillTargets = new List<Player>();
                foreach (var target in targetPlayers) {
                    if (target.skillManager.IsBarrierState(Barrier.Type.SKILL)) continue;
                    target.PlaySeVisible(master.se[2]); //hit.se
                    manager.OnHitSkill(fromPlayer, target, master.type[2]);
                    // An existing heart is reused, so a repeat heal re-initialises the same
                    // StateEffect rather than stacking a second heart.
                    if (target.skillManager.heartEffect == null) {
                        target.skillManager.heartEffect = manager.PlayAnimation(target.transform, master.effectId[1], true, true, false);
                    }
                    var stateEffect = target.skillManager.heartEffect.GetComponent<StateEffect>();
                    if (!stateEffect) {
                        stateEffect = target.skillManager.heartEffect.gameObject.AddComponent<StateEffect>();
                    }
                    // The first argument is param[2][0], the same value passed first to
                    // SetSkillEffect below.
                    stateEffect.Init(master.param[2][0], master.se[3], () => {
                        // The slot is read again when the state ends, so if it was already cleared
                        // nothing happens.
                        if (target.skillManager.heartEffect == null) return;
                        target.skillManager.heartEffect.SetIsClear(() => {
                            target.skillManager.heartEffect.gameObject.SetActive(false);
                            if (target.skillManager.heartEffect.GetComponent<StateEffect>()) Object.Destroy(target.skillManager.heartEffect.GetComponent<StateEffect>());
                            target.skillManager.heartEffect = null;
                        });
                    });
                    skillTargets.Add(target);
                }
                // This runs even when every target was barriered, in which case it receives an
                // empty list.
                manager.SetSkillEffect(skillTargets, master.type[2], master.param[2][0], master.param[2][1], master.param[2][2], fromRacer.info.skillLevel, master.paramLevelUp);
            });
        }
    }
}
