/*
 * Fires a projectile from the caster after two star animations play back to back. The first star's
 * completion starts the second star on clip 1. The second star's completion spawns an ammo effect
 * and hands it to the ammo manager, which aims at the first target or flies straight when there is
 * none. Each star is deleted one frame after it finishes. On impact the target hears the hit sound
 * and sees the hit effects, and unless it is in the coffin state it also takes the skill hit and
 * the status effect.
 */
using System.Collections;
using System.Collections.Generic;
using Skill;
using UnityEngine;

namespace Skill {
    public class MariaPlayer : EffectPlayer {

        public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false) {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe: isPlayAuraSe);

            var starEffect = new Effect[2];

            fromPlayer.PlaySeVisible(master.se[1]); //get_skill.se
            starEffect[0] = manager.PlayAnimation(fromPlayer.dependedTransform, master.effectId[0], false, true, false, () => {
                starEffect[1] = manager.PlayAnimation(fromPlayer.dependedTransform, master.effectId[0], false, true, false, () => {
                    // Only the first target is aimed at; with no targets the shot uses
                    // MoveType.RIGHT instead of FOLLOW.
                    var aimTarget = targetPlayers.Count > 0 ? targetPlayers[0] : null;
                    var type = aimTarget != null ? Ammo.MoveType.FOLLOW : Ammo.MoveType.RIGHT;
                    var ammoEffect = controller.effectManager.GetEffect(master.effectId[1], manager.transform, 0, true, true, false);
                    controller.ammoManager.ShootSkill(
                        ammoEffect.gameObject, GetFromPosition(), master.param[2][0], master.param[2][1], false, type, Ammo.AmmoType.SKILL, 0f, fromPlayer.transform, Vector3.zero, true, fromRacer, (target, ammo) => {
                            var targetRacer = target.GetActiveRacer();
                            target.PlaySeVisible(master.se[3]); //hit.se
                            // Racers in the coffin state get the sound and hit visuals but neither
                            // OnHitSkill nor SetSkillEffect.
                            if (!targetRacer.IsCoffinState) {
                                manager.OnHitSkill(fromPlayer, target, master.type[3]);
                            }
                            manager.PlayAnimation(ammo.transform, master.effectId[1], false, true, true, null, 1, false);
                            manager.PlayAnimation(target.transform, master.effectId[2], false, true, true, null, 0, false);
                            if (!targetRacer.IsCoffinState) {
                                manager.SetSkillEffect(new List<Player>() { target }, master.type[3], master.param[3][0], master.param[3][1], master.param[3][2], fromRacer.info.skillLevel, master.paramLevelUp);
                            }
                        }, aimTarget, 0, ammo => {
                            // This callback receives only the ammo and plays the same ammo clip as
                            // a hit, without touching any player.
                            manager.PlayAnimation(ammo.transform, master.effectId[1], false, true, true, null, 1, false);
                        }, 1.0f, master.se[2]);
                    manager.StartCoroutine(manager.deleteEffectOneFrame(starEffect[1].gameObject));
                }, 1);
                manager.StartCoroutine(manager.deleteEffectOneFrame(starEffect[0].gameObject));
            });
        }

        /// <summary>
        /// In single play, within 1.0 s of useTime, or for a caster under local control, the
        /// caster's current local position is used; otherwise the stored fromPosition. Example:
        /// used at 50.0 and now 50.4 gives 0.4 &lt; 1.0, so the live position is used; at 51.5 a
        /// remote caster's shot starts from fromPosition.
        /// </summary>
        private Vector3 GetFromPosition() {
            if (UserData.GetRaceData().IsSingle()) return fromPlayer.transform.localPosition;
            else if (PhotonNetwork.time - useTime < 1.0 || fromPlayer.IsMyControl()) return fromPlayer.transform.localPosition;
            else return fromPosition;
        }
    }
}
