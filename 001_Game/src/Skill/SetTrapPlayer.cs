/*
 * Lays a trap on the caster's lane: a set effect plays, and in its callback the trap manager
 * registers it with a handler for the racer that trips it. The handler plays the hit effect and
 * sound, applies the configured status to that one racer, strips the Trap component, retags the
 * object "Effect" and deletes it a frame later. Play anchors the trap on the caster; AheadPlay
 * parents it under the shared effect root at the lane's y.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Skill
{
    public class SetTrapPlayer : EffectPlayer
    {
        public override IEnumerator Play(SkillManager manager, RaceController controller,
            int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, 
            int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane,
                                fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            //set sound
            fromPlayer.PlaySeVisible(master.se[0]);
            //play effect and trap
            Effect setEffect = null;
            // Declared first so the callbacks can capture it; it is placed at fromPosition right
            // after creation and again after SetTrap.
            setEffect = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, false, false, () =>
            {
                controller.trapManager.SetTrap(setEffect, fromLane, false, fromRacer, (target, trap) =>
                {
                    target.PlaySeVisible(master.se[1]);
                    manager.PlayAnimation(setEffect.transform, master.effectId[1], false, false, true);
                    manager.OnHitSkill(fromPlayer, target, master.type[1]);
                    //setlevel
                    manager.SetSkillEffect(new List<Player>() { target }, master.type[1],
                        master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
                    // Here the deleted object is the set effect itself.
                    GameObject.Destroy(setEffect.GetComponent<Trap>());
                    trap.tag = "Effect";
                    manager.StartCoroutine(manager.deleteEffectOneFrame(setEffect.gameObject));
                    return true;
                });
                //pos change
                setEffect.SetPosition(fromPosition);
            });
            setEffect.SetPosition(fromPosition);
        }

        public IEnumerator AheadPlay(SkillManager manager, RaceController controller,
            int[] targetIds, int fromId, int fromLane, Vector3 fromPosition,
            int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
        {
            yield return base.Play(manager, controller, targetIds, fromId, fromLane,
                                fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

            //set sound
            fromPlayer.PlaySeVisible(master.se[0]);
            //play effect
            Effect effect = null;
            // The effect sits under the effect root rather than the caster, and a hit only calls
            // SetSkillEffect, with the type[0] and param[0] row.
            effect = manager.PlayAnimation(RaceScene.GetGameController().effectManager.effectRoot, master.effectId[0], false, true, false, () =>
            {
                controller.trapManager.SetTrap(effect, fromLane, true, fromRacer, (target, trap) =>
                  {
                      manager.PlayAnimation(effect.transform, master.effectId[1], false, false, true);
                      target.PlaySeVisible(master.se[1]);
                      //setlevel
                      manager.SetSkillEffect(new List<Player>() { target }, master.type[0],
                          master.param[0][0], master.param[0][1], master.param[0][2], fromRacer.info.skillLevel, master.paramLevelUp);
                      manager.StartCoroutine(manager.deleteEffectOneFrame(trap.gameObject));
                      GameObject.Destroy(trap.GetComponent<Trap>());
                      trap.tag = "Effect";
                      return true;
                  });
            }, 0, true);
            // fromPosition is a Vector3 copy, so only the local value changes: x and z stay, y
            // becomes laneY for fromLane.
            fromPosition.y = GameController.laneY[fromLane];
            effect.SetPosition(fromPosition);
        }
    }
}
