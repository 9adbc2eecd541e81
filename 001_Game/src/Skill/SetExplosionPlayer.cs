/*
 * Implements three explosion skills that each run the base setup, show an explosion, collect every
 * player except the caster inside the effect's collider extent, and pass that list to the
 * manager's hit and status calls. Play detonates in the first animation's callback, SetCenterPlay
 * waits and tests a box, and SetAimPlay marks the first target and hands off to SetWaitAction for
 * a delayed radius test. The master se, effectId, type and param arrays are read by fixed index,
 * so they must hold those entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Skill
{
    public class SetExplosionPlayer : EffectPlayer
    {
        public override IEnumerator Play(SkillManager manager, RaceController controller,
            int[] targetIds, int fromId, int fromLane, Vector3 fromPosition,
            int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane,
                fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            // Declared first so the callback lambda can capture it, because the variable is only
            // assigned once PlayAnimation returns.
            Effect explosion = null;
            // After this call, se[1] plays and the effect is placed 11 units behind the caster in
            // x, at a local y that cancels its parent's y minus 1, e.g. parent y 3 gives y -4.
            explosion = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, false,
                () =>
                {
                    explosion.PlaySeVisible(master.se[2]);
                    Effect explosion2 = manager.PlayAnimation(explosion.transform, master.effectId[1], false, true, true);
                    // The hit test is horizontal only: with radius 4 and the explosion at x 10,
                    // players from x 6 to 14 are caught whatever their lane.
                    float radius = explosion2.GetComponent<CircleCollider2D>().radius;
                    explosion.gameObject.SetActive(false);

                    var targets = new List<Player>();
                    foreach (Player player in controller.GetPlayers())
                    {
                        if (fromPlayer == player)
                        {
                            continue;
                        }
                        if (Mathf.Abs(explosion2.transform.localPosition.x - player.transform.localPosition.x) <= radius)
                        {
                            player.PlaySeVisible(master.se[3]);
                            targets.Add(player);
                        }
                    }
                    // The list may be empty when nobody is in range; the status uses the type[2]
                    // and param[2] row with the caster's skill level and master.paramLevelUp.
                    manager.OnHitSkill(fromPlayer, targets, master.type[2]);
                    //setlevel
                    manager.SetSkillEffect(targets, master.type[2], master.param[2][0], master.param[2][1], master.param[2][2], fromRacer.info.skillLevel, master.paramLevelUp);
                });
            //sound
            explosion.PlaySeVisible(master.se[1]);
            //anchor position
            Utility.SetLocalPosition(explosion.transform, fromPlayer.transform.localPosition.x - 11f,
                -explosion.transform.parent.localPosition.y - 1f);
        }

        public IEnumerator SetCenterPlay(SkillManager manager, RaceController controller,
            int[] targetIds, int fromId, int fromLane, Vector3 fromPosition,
            int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane,
                                fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            //explosion effect
            Effect explosion = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, false, true);
            // Positions and collider size are read after this param[0][0] second delay, so targets
            // are judged where they stand then, not at cast time.
            float waitTime = master.param[0][0];
            yield return new WaitForSeconds(waitTime);

            // Half extents are used, so a box 6 wide and 2 high catches players within 3 units in
            // x and 1 unit in y.
            float width = explosion.GetComponent<BoxCollider2D>().size.x;
            float height = explosion.GetComponent<BoxCollider2D>().size.y;
            explosion.PlaySeVisible(master.se[1]);

            var targets = new List<Player>();
            foreach (Player player in controller.GetPlayers())
            {
                if (fromPlayer == player)
                {
                    continue;
                }
                if (Mathf.Abs(explosion.transform.localPosition.x - player.transform.localPosition.x) <= width / 2f)
                {
                    if (Mathf.Abs(explosion.transform.localPosition.y - player.transform.localPosition.y) <= height / 2f)
                    {
                        player.PlaySeVisible(master.se[2]);
                        targets.Add(player);
                    }
                }
            }
            //hit skill
            manager.OnHitSkill(fromPlayer, targets, master.type[2]);
            //setlevel
            manager.SetSkillEffect(targets, master.type[2], master.param[2][0], master.param[2][1], master.param[2][2], fromRacer.info.skillLevel, master.paramLevelUp);
        }

        public IEnumerator SetAimPlay(SkillManager manager, RaceController controller,
            int[] targetIds, int fromId, int fromLane, Vector3 fromPosition,
            int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane,
                                fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            // targetPlayers needs at least one entry or the index throws; only the first target
            // gets the warning.
            targetPlayers[0].PlaySeVisible(master.se[1]);
            // Started on the manager and not awaited, so SetAimPlay ends at once; the callback
            // starts SetWaitAction with the player list fetched when it runs.
            manager.StartCoroutine(manager.PlayAnimationWithWait(targetPlayers[0].transform, master.effectId[0],
                false, true, false, master.param[0][0], () =>
                {
                    manager.StartCoroutine(SetWaitAction(controller.GetPlayers()));
                }));
        }

        /// <summary>
        /// Spawns effectId[1] on the first target, waits param[1][0] seconds, then runs Play's
        /// horizontal radius test around that effect.
        /// </summary>
        private IEnumerator SetWaitAction(List<Player> players)
        {
            //explosion effect
            Effect explosion = manager.PlayAnimation(targetPlayers[0].transform, master.effectId[1], false, false, true);
            float waitTime = master.param[1][0];
            yield return new WaitForSeconds(waitTime);

            float radius = explosion.GetComponent<CircleCollider2D>().radius;

            var targets = new List<Player>();
            foreach (Player player in players)
            {
                if (fromPlayer == player)
                {
                    continue;
                }
                if (Mathf.Abs(explosion.transform.localPosition.x - player.transform.localPosition.x) <= radius)
                {
                    player.PlaySeVisible(master.se[3]);
                    targets.Add(player);
                }
            }
            //hit skill
            manager.OnHitSkill(fromPlayer, targets, master.type[2]);
            //setlevel
            manager.SetSkillEffect(targets, master.type[2], master.param[2][0], master.param[2][1], master.param[2][2], fromRacer.info.skillLevel, master.paramLevelUp);
        }
    }
}
