/*
 * Applies a numbing status to every target without a skill barrier once the caster's charge
 * animation ends. Each such target hears the hit sound and plays a smog hit. When that hit
 * finishes, the target gets or reuses a numb effect, and its StateEffect plays smog_out and frees
 * the slot when done. The status effect is set per target at that same point. OnHitSkill is
 * reported once, for the filtered list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Skill;
using UnityEngine;

namespace Skill  {    
    public class MushroomPlayer : EffectPlayer {       

        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe: isPlayAuraSe);
            fromPlayer.PlaySeVisible(master.se[1]); //get_skill.se
            manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, true, () => { //QRoot_charge
                
                // Barriered targets are dropped here, so they get no sound, no visuals, no status
                // and no hit report.
                var hitTargets = targetPlayers.Where(p => !p.skillManager.IsBarrierState(Barrier.Type.SKILL)).ToList();
                foreach (var target in hitTargets) {                    
                    target.PlaySeVisible(master.se[2]); //hit.se
                    manager.PlayAnimation(target.transform, master.effectId[1], false, true, true, () => { //smog_hit
                        // A numb effect already on the target is reused rather than creating a
                        // second one.
                        if (target.skillManager.numbEffect == null) {
                            target.skillManager.numbEffect = manager.PlayAnimation(target.transform, master.effectId[2], true, true, false);
                        }
                        var state = target.skillManager.numbEffect.GetComponent<StateEffect>();
                        if (!state) {
                            state = target.skillManager.numbEffect.gameObject.AddComponent<StateEffect>();
                        }
                        // param[3][0] is passed both as the StateEffect's first value and as the
                        // first SetSkillEffect parameter.
                        state.Init(master.param[3][0], master.se[3], () => {
                            manager.PlayAnimation(target.transform, master.effectId[3], false, true, true); //smog_out                            
                            target.skillManager.numbEffect = null;
                        });
                        manager.SetSkillEffect(new List<Player>() { target }, master.type[3], master.param[3][0], master.param[3][1], master.param[3][2], fromRacer.info.skillLevel, master.paramLevelUp);
                        hitTargets.Add(target);
                    });
                }
                // Called right after the per-target animations are started, not from their
                // callbacks.
                manager.OnHitSkill(fromPlayer, hitTargets, master.type[3]);                
            });
        }
    }
}
