/*
 * Plays a tongue skill in two parts. Play starts the effect and records the start time.
 * UpdateFrog, called repeatedly by its owner, grows the tongue on each call until it touches a
 * player or param[0][1] seconds pass. Either way it plays an end effect, calls endAct once and
 * zeroes useSkillTime, which stops further updates until Play runs again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class FrogPlayer : EffectPlayer
	{
		float useSkillTime;
		float tongueX;

		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			manager.PlayAnimation(fromPlayer.transform, master.effectId[0], false, true, true);
			fromPlayer.PlaySeVisible(master.se[0]);
			useSkillTime = Time.time;
			tongueX = 0;
		}

		public void UpdateFrog(System.Action endAct)
		{
			if(master != null && useSkillTime > 0)
			{
				if(Time.time - useSkillTime < master.param[0][1])
				{
					// Growth happens per call, not per second; a param[0][0] of 50 adds 0.05 units
					// on each call.
					tongueX += master.param[0][0] / 1000;

					List<Player> targets = RaceScene.GetGameController().GetPlayers();
					foreach (Player target in targets)
					{
						if (target == fromPlayer)
							continue;
						Vector3 fromPos = fromPlayer.transform.localPosition;
						Vector3 targetPos = target.transform.localPosition;
						// A hit needs the target ahead of the caster, inside the tongue's reach,
						// and within 0.7 units vertically.
						if (targetPos.x > fromPos.x && (fromPos.x + tongueX) > targetPos.x && targetPos.y < fromPos.y + 0.7f && targetPos.y > fromPos.y - 0.7f)
						{
							manager.OnHitSkill(fromPlayer, target, master.type[1]);
							target.PlaySeVisible(master.se[1]);
							manager.SetSkillEffect(new List<Player>(){ target }, master.type[1], master.param[1][0], master.param[1][1], master.param[1][2], fromRacer.info.skillLevel, master.paramLevelUp);
							manager.PlayAnimation(manager.transform, master.effectId[1], false, true, true, forcedPos: new Vector3(tongueX - 3.5f, target.transform.localPosition.y));
							// Only the first matching player is hit, and zeroing the time ends the
							// skill.
							endAct();
							useSkillTime = 0;
							break;
						}
					}
				}
				else
				{
					// When time runs out with no hit, the miss effect is placed relative to how
					// far the tongue reached.
					manager.PlayAnimation(manager.transform, master.effectId[2], false, true, true, forcedPos: new Vector3(tongueX - 2f, fromPlayer.transform.localPosition.y));
					endAct();
					useSkillTime = 0;
				}
			}
		}
	}
}
