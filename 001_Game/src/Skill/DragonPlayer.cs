/*
 * Plays a meteor skill. After the shared aura step, it spawns an effect on the caster and attaches
 * a new Meteorite component to it. When that meteor lands, the callback plays an explosion at the
 * landing point. It then collects every other player within the explosion collider's radius and
 * applies the skill's hit and status effect to that one list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Skill;

namespace Skill
{
	public class DragonPlayer : EffectPlayer
	{
		public override IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			Effect effect = manager.PlayAnimation(fromPlayer.transform, master.effectId[0], true, true, false);
			effect.PlaySeVisible(master.se[1]);
			// Drops any Meteorite already on the effect object so that only the newly initialised
			// one drives the fall.
			if(effect.GetComponent<Meteorite>())
				GameObject.Destroy(effect.GetComponent<Meteorite>());
			Meteorite meteo = effect.gameObject.AddComponent<Meteorite>();
			meteo.Init(fromPlayer.transform.localPosition, effect, master.param[1][0], delegate(Effect falledMeteo){
				effect.PlaySeVisible(master.se[2]);
				Effect explosion = manager.PlayAnimation(falledMeteo.transform, master.effectId[1], false, true, true);
				float hitRadius = explosion.GetComponent<CircleCollider2D>().radius;

				List<Player> hitPlayers = new List<Player>();
				foreach (Player p in controller.GetPlayers())
				{
					if(fromPlayer == p)
						continue;
					// Only horizontal distance counts and y is ignored, so a radius of 1.5 catches
					// anyone within 1.5 units ahead or behind.
					if(Mathf.Abs(explosion.transform.localPosition.x - p.transform.localPosition.x) <= hitRadius)
					{
						p.PlaySeVisible(master.se[3]);
						hitPlayers.Add(p);
					}
				}
				
				// Hits are reported and applied once for the whole list, which may be empty.
				manager.OnHitSkill(fromPlayer, hitPlayers, master.type[2]);
				manager.SetSkillEffect(hitPlayers, master.type[2], master.param[2][0], master.param[2][1], master.param[2][2], fromRacer.info.skillLevel, master.paramLevelUp);
			});
		}
	}
}
