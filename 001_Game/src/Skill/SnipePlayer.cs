/*
 * Runs a targeting skill in stages. Play picks a rival near the caster, starts a search sound and
 * puts a marker effect on that rival; when the marker animation completes, the state switches to
 * LOCKON. Each call to UpdateSnipe then advances the state. In SEARCH it re-picks the target and
 * moves the marker onto it, or cancels and calls endAct when no rival qualifies. In LOCKON it
 * stops the sound, plays the hit animation on the target and, when that finishes, applies the
 * skill's second effect and calls endAct. Delete hides the marker and resets the state.
 */
#pragma warning disable 0168, 0219, 0414
using System.Linq;

namespace Skill
{
	public class SnipePlayer : EffectPlayer
	{

		public override global::System.Collections.IEnumerator Play(global::SkillManager manager, global::RaceController controller, int[] targetIds, int fromId, int fromLane, global::UnityEngine.Vector3 fromPosition, int randNum, int racerIndex, float useTime, bool isPlayAuraSe = false)
		{


			yield return base.Play(manager, controller, targetIds, fromId, fromLane, fromPosition, randNum, racerIndex, useTime, isPlayAuraSe);

			this.snipeSkill = this.master;
			this.snipeTarget = null;
			this.snipeEffect = null;
			this.snipeAudioSource = null;
			this.snipeFromRacer = fromRacer;
			this.controller = controller;

			// Candidates are other players whose x lies between 10 units behind and 18 units ahead
			// of the caster; a caster at x=5 admits targets with -5 < x < 23.
			var targets = controller.GetPlayers().Where<global::Player>((global::Player target) => target.id != fromPlayer.id && target.transform.localPosition.x - fromPlayer.transform.localPosition.x < 18f && target.transform.localPosition.x > fromPlayer.transform.localPosition.x - 10f).ToList<global::Player>();
			// Sorting by descending offset puts the candidate farthest ahead at index 0.
			var orderTargets = targets.OrderByDescending((global::Player target) => target.transform.localPosition.x - fromPlayer.transform.localPosition.x).ToList<global::Player>();

			this.snipeState = SnipePlayer.SnipeState.NONE;
			// With no candidate the state stays NONE and no marker exists, so UpdateSnipe does
			// nothing.
			if (orderTargets.Count > 0)
			{
				this.snipeAudioSource = fromPlayer.PlaySeVisible(this.master.se[0], true);
				this.snipeEffect = manager.PlayAnimation(orderTargets[0].transform, this.master.effectId[0], false, true, false, delegate
				{
					// ?? keeps a target already chosen by UpdateSnipe during the search and falls
					// back to the first pick only if none was chosen.
					this.snipeTarget = this.snipeTarget ?? orderTargets[0];
					this.snipeState = SnipePlayer.SnipeState.LOCKON;
				}, 0, true, null, false, string.Empty);
				this.snipeState = SnipePlayer.SnipeState.SEARCH;
			}
		}

		public void UpdateSnipe(System.Action endAct)
		{
			if (this.snipeEffect != null && this.snipeState == SnipePlayer.SnipeState.SEARCH)
			{
				var targets = controller.GetPlayers().Where<global::Player>((global::Player target) => target.id != fromPlayer.id && target.transform.localPosition.x - fromPlayer.transform.localPosition.x < 18f && target.transform.localPosition.x > fromPlayer.transform.localPosition.x - 10f).ToList<global::Player>();
				var orderTargets = targets.OrderByDescending((global::Player target) => target.transform.localPosition.x - fromPlayer.transform.localPosition.x).ToList<global::Player>();

				if (orderTargets.Count > 0)
				{
					this.snipeTarget = orderTargets[0];
					// Reparenting to the target and zeroing x and y keeps the marker on the target
					// as it moves.
					this.snipeEffect.transform.SetParent(this.snipeTarget.transform);
					this.snipeEffect.transform.SetLocalPosition(0f, 0f, -0.01f);
				}
				else
				{
					// Losing every candidate cancels the skill: the sound stops, the marker is
					// hidden, the state is reset and endAct still reports completion.
					if (this.snipeAudioSource != null)
					{
						this.snipeAudioSource.Stop();
					}
					this.snipeEffect.gameObject.SetActive(false);
					this.snipeTarget = null;
					this.snipeEffect = null;
					this.snipeState = SnipePlayer.SnipeState.NONE;
					endAct();
				}
			}
			else if (this.snipeEffect != null && this.snipeState == SnipePlayer.SnipeState.LOCKON)
			{
				if (this.snipeAudioSource != null)
				{
					this.snipeAudioSource.Stop();
				}
				// Moving to SHOT at once stops later calls from firing again, since neither branch
				// matches SHOT.
				this.snipeState = SnipePlayer.SnipeState.SHOT;
				this.snipeTarget.PlaySeVisible(this.snipeSkill.se[1], false);

				manager.PlayAnimation(this.snipeTarget.transform, this.snipeSkill.effectId[1], false, true, true, delegate
				{
					// The hit is reported and the second type and param row are applied only when
					// the hit animation ends.
					manager.OnHitSkill(this.snipeFromRacer.player, this.snipeTarget, this.snipeSkill.type[1]);
					manager.SetSkillEffect(new global::System.Collections.Generic.List<global::Player>
					{
						this.snipeTarget
					}, this.snipeSkill.type[1], this.snipeSkill.param[1][0], this.snipeSkill.param[1][1], this.snipeSkill.param[1][2], this.snipeFromRacer.info.skillLevel, this.snipeSkill.paramLevelUp, 0, string.Empty);
					// The state stays SHOT until this callback has run.
					this.snipeTarget = null;
					this.snipeEffect = null;
					this.snipeState = SnipePlayer.SnipeState.NONE;

					endAct();
				}, 0, true, null, false, string.Empty);

				// The lock-on marker is removed through the manager's coroutine once the hit
				// animation has started.
				manager.StartCoroutine(manager.deleteEffectOneFrame(this.snipeEffect.gameObject));
			}
		}

		public void Delete()
		{
			// Does nothing when no marker exists, as after a search that found no one or a
			// finished shot.
			if (this.snipeEffect != null)
			{
				this.snipeEffect.gameObject.SetActive(false);
				this.snipeTarget = null;
				this.snipeEffect = null;
				this.snipeState = SnipePlayer.SnipeState.NONE;
			}
		}


		private SnipePlayer.SnipeState snipeState;
		private global::UnityEngine.AudioSource snipeAudioSource;
		private global::RaceController controller;
		private global::Player snipeTarget;
		private global::Effect snipeEffect;
		private global::Character snipeFromRacer;
		private global::SkillMaster snipeSkill;
		/// <summary>
		/// SEARCH follows the best target, LOCKON waits for UpdateSnipe to shoot, SHOT waits for
		/// the hit animation.
		/// </summary>
		private enum SnipeState
		{
			NONE,
			SEARCH,
			LOCKON,
			SHOT
		}
	}
}
