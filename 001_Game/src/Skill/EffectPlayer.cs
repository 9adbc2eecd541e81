/*
 * Base class for skill playback. Play resolves the caster, its racer, the skill master and the
 * target players from ids. It stores them in protected fields that subclasses read after yielding
 * on base.Play, starts the skill animation and, when auraEffectId is non-zero, chains a three-clip
 * aura. Subclasses need base.Play to run first, because every field they use is filled there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Skill;

namespace Skill
{
	public class EffectPlayer
	{
		protected SkillManager manager;
		protected SkillMaster master;
		protected Player fromPlayer;
		protected Character fromRacer;
		protected List<Player> targetPlayers;
		protected int fromLane;
		protected Vector3 fromPosition;
		protected float useTime;

		public EffectPlayer()
		{
		}

		public virtual IEnumerator Play(SkillManager manager, RaceController controller, int[] targetIds, int fromId, int fromLane, Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{
			this.manager = manager;
			fromPlayer = controller.GetPlayer(fromId);
			fromRacer = fromPlayer.racerList[racerIndex];
			master = fromRacer.info.skill;
			// Targets are the players whose id appears in targetIds; ids with no matching player
			// are dropped, and an empty array gives an empty list.
			targetPlayers = controller.GetPlayers().Where(p => targetIds.Contains(p.id)).ToList();
			this.fromLane = fromLane;
			this.fromPosition = fromPosition;
			this.useTime = useTime;
			fromPlayer.useSkillTime = Time.time;

			fromRacer.SetAnimation(Character.AnimationType.SKILL, () => {
				fromRacer.SetRunAnimation();
			});

			int auraId = master.auraEffectId;
			if(isPlayAuraSe)
			{
				fromPlayer.PlaySeVisible(master.se[0]);
			}
			if (auraId != 0)
			{
				Effect[] auraEffect = new Effect[3];
				// The appear, wait and dead clips run in order. Each clip's end callback starts
				// the next clip and then deletes the previous effect one frame later.
				auraEffect[0] = manager.PlayAnimation(fromPlayer.transform, auraId, false, true, false, clipName:"appear", endAct:()=> {
					auraEffect[1] = manager.PlayAnimation(fromPlayer.transform, auraId, false, true, false, clipName:"wait", endAct:()=> {
						auraEffect[2] = manager.PlayAnimation(fromPlayer.transform, auraId, false, true, true, clipName:"dead");
						if (auraEffect[1] != null) manager.StartCoroutine(manager.deleteEffectOneFrame(auraEffect[1].gameObject));
					});
					if (auraEffect[0] != null) manager.StartCoroutine(manager.deleteEffectOneFrame(auraEffect[0].gameObject));
				});
			}

			// The caller waits auraLength seconds whether or not an aura plays, so subclass
			// effects always start after this delay.
			yield return new WaitForSeconds(master.auraLength);
		}
	}
}
