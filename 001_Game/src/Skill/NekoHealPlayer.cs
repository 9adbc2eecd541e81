/*
 * Plays the caster's heal animation, shows a hit animation on every other target, and applies the
 * heal status to all targets.
 */
using System.Collections;
using Skill;
using UnityEngine;

namespace Skill {
    public class NekoHealPlayer : EffectPlayer {
        
        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe: isPlayAuraSe);
            var clipId = 0;
            // Evolved racers (evolutionLevel above 0) use clip 1 of the caster animation instead
            // of clip 0.
            if (fromRacer.info.master.evolutionLevel > 0) clipId = 1;

            fromPlayer.PlaySeVisible(master.se[0]); //se.get_skill
            manager.PlayAnimation(fromPlayer.dependedTransform, master.effectId[0], false, true, true, () => { //normal
                foreach (var target in targetPlayers) {
                    // The caster gets no hit animation even when it is among the targets.
                    if (target != fromPlayer) {
                        manager.PlayAnimation(target.transform, master.effectId[1], false, false, true); //normal_hit
                    }
                }
            }, clipId);
            // This call sits outside the animation callback, so the status is applied as the
            // animation starts, to every listed target including the caster.
            manager.SetSkillEffect(targetPlayers, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
        }
    }
}
