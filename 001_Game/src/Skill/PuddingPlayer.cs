/*
 * Drops a single trap on the caster's lane. The appear clip plays on the caster; a wait clip is
 * then spawned on it, the appear effect is deleted a frame later, and the wait effect is
 * registered as a trap on fromLane. A racer touching the trap takes the skill hit, the sound and
 * status type[0], plus type[1] when that is non-zero, and the hit clip then disables the trap. The
 * effect's position is set differently for lane 0 than for other lanes.
 */
using System.Collections;
using System.Collections.Generic;
using Skill;
using UnityEngine;

namespace Skill {
    public class PuddingPlayer : EffectPlayer {        

        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe: isPlayAuraSe);

            // These locals are captured by the callbacks; waitEffect is assigned only when the
            // appear clip ends, before the trap is registered.
            var puddingCollider = false;
            Effect appearEffect = null;
            Effect waitEffect = null;

            fromPlayer.PlaySeVisible(master.se[0]); //get_skill.se

            appearEffect = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, false, false, () => { //Appear_skill

                            
                // Clip 1 of the same effectId[0]; appear is clip 0 and the hit below is clip 2.
                waitEffect = manager.PlayAnimation(appearEffect.transform, master.effectId[0], true, false, false, null, 1, false); //Wait_skill
                manager.StartCoroutine(manager.deleteEffectOneFrame(appearEffect.gameObject));

                puddingCollider = true;

                controller.trapManager.SetTrap(waitEffect, fromLane, false, fromRacer, (target, trap) => {

                    if (puddingCollider) {
                        manager.OnHitSkill(fromPlayer, target, master.type[0]);
                        target.PlaySeVisible(master.se[1]); //stay.se
                        manager.SetSkillEffect(new List<Player>() { target }, master.type[0], master.param[0][0], master.param[0][1], master.param[0][2], fromRacer.info.skillLevel, master.paramLevelUp);
                        // A zero type[1] means no second status; otherwise param[1] supplies its
                        // values.
                        if (master.type[1] != 0) {
                            Debug.Log("master.type[1]  = " + master.type[1] );
                            manager.SetSkillEffect(new List<Player>() { target }, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
                        }

                        manager.PlayAnimation(waitEffect.transform, master.effectId[0], false, false, true, () => { //hit_skill
                            trap.gameObject.SetActive(false);                            
                            Object.Destroy(trap.GetComponent<Trap>());
                            trap.tag = "Effect";
                        }, 2, false);

                        manager.StartCoroutine(manager.deleteEffectOneFrame(waitEffect.gameObject));
                    }

                    // Returned whether or not the flag was set.
                    return true;
                }, true, false);

            }, 0, false, default, fromLane == 0);
            // For lane 0 only x is copied, so the effect keeps the y it was created with; other
            // lanes take the full fromPosition.
            if (fromLane != 0) appearEffect.SetPosition(fromPosition); //全レーン1つの表示なので固定
            else            
                appearEffect.SetPositionX(fromPosition);
        }
    }
}
