/*
 * Places one trap on each of the four lanes after the shared setup in base.Play. For each lane,
 * SetTrapObject plays an appear clip on the caster. When that clip finishes, a wait effect is
 * spawned on it, the appear effect is deleted a frame later, and the wait effect is registered
 * with the race's trap manager for that lane. A racer that touches a trap takes the skill hit and
 * sound, gets the status effect unless boosting, and then the hit clip disables the trap. Each
 * lane's effects are kept in the two four-slot arrays, indexed by lane.
 */
using System.Collections;
using System.Collections.Generic;
using Skill;
using UnityEngine;

namespace Skill {
    public class LumberjackPlayer : EffectPlayer {
        /// <summary>
        /// Slot i holds lane i's effect; the loop in Play fills indices 0 to 3, matching the array
        /// size of 4.
        /// </summary>
        private Effect[] appearEffectList = new Effect[4];
        private Effect[] waitEffectList = new Effect[4];

        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe: isPlayAuraSe); //親のPlayを呼んだあとに処理を記述する

            int laneCount = 4;

            for (int i = 0; i < laneCount; i++) {
                SetTrapObject(controller, i);
            }

        }

        private void SetTrapObject(RaceController controller, int num) {
           
            // This flag is a local captured per call, so each lane's trap callback reads its own
            // flag; it becomes true before SetTrap registers the trap.
            var logCollider = false;

            fromPlayer.PlaySeVisible(master.se[1]); //get_skill.se

            appearEffectList[num] = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, false, () => { //appear

                

                // Appear, wait and hit all use effectId[0] and differ only by the clip number
                // passed after the callback: 0, 1 and 2.
                Effect wait = manager.PlayAnimation(appearEffectList[num].transform, master.effectId[0], true , true, false, null, 1, false); //wait
                waitEffectList[num] = wait;
                manager.StartCoroutine(manager.deleteEffectOneFrame(appearEffectList[num].gameObject));

                logCollider = true;

                controller.trapManager.SetTrap(waitEffectList[num], num, false, fromRacer, (target, trap) => {


                    if (logCollider) {
                        manager.OnHitSkill(fromPlayer, target, master.type[0]);
                        target.PlaySeVisible(master.se[2]); //stay.se
                        var targetRacer = target.GetActiveRacer();
                        // Boosting racers still take the hit, the sound and the hit animation, but
                        // they skip the status effect.
                        if (!targetRacer.isBoost) {
                            manager.SetSkillEffect(new List<Player>() { target }, master.type[0], master.param[0][0], master.param[0][1], master.param[0][2], fromRacer.info.skillLevel, master.paramLevelUp);
                        }

                        manager.PlayAnimation(waitEffectList[num].transform, master.effectId[0], false, false, true, () => { //hit
                            // This runs when the hit clip ends, so the trap object stays visible
                            // until the hit animation is over.
                            trap.gameObject.SetActive(false);
                            Object.Destroy(trap.GetComponent<Trap>());
                            trap.tag = "Effect";
                        }, 2, false);
                        manager.StartCoroutine(manager.deleteEffectOneFrame(waitEffectList[num].gameObject));

                    }

                    return true;
                }, false, true);
            }, 0, false, new Vector3(0, GameController.laneCenterY[num] - GameController.laneY[fromLane]));
            // fromPosition is an inherited field, so each call overwrites its y with this lane's
            // centre before the appear effect is placed; x and z are left as they were.
            fromPosition.y = GameController.laneCenterY[num];
            appearEffectList[num].SetPosition(fromPosition);
        }
    }
}
