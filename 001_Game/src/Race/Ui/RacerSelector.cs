using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.Sound;

namespace Race.Ui
{
	/// <summary>
	/// Skill buttons for a player's racers. Tapping the active racer uses its skill; tapping
	/// another racer switches to it.
	/// </summary>
	public class RacerSelector : MonoBehaviour
	{
		[SerializeField]
		private List<SkillButton> skillButtons = new List<SkillButton>(3);

		private Player player;
		private Coroutine mistCoroutine;
		private int activeIndex;

        //個体差のタイミングでキャラクターを切り替えをする。
        private bool isStartCharaSwitching;
        private SkillButton charaSwitchingButton;

        //コンボで勝手に切り替えされないようにする為の対策
        private bool isCharaChangeNotPossible;

		void Start()
		{
		}

		void Update()
		{
            var racescene = RaceScene.GetGameController();
            if (racescene == null || !racescene.isStarted) return;

            // A pending switch waits until the active racer allows a forced change.
            if (isStartCharaSwitching)
            {
                if (player.GetActiveRacer().IsEnabledForcedChange())
                {
                    player.SetActiveRacerInfo(charaSwitchingButton.racer.index);
                    PlayChangeAnimation(charaSwitchingButton);
                    isStartCharaSwitching = false;
                }
            }
        }

		public List<SkillButton> SkillButtons
		{
			get
			{
				return skillButtons;
			}
		}

		public void Init(Player player)
		{
			this.player = player;

			// skillButtons must have at least racerList.Count entries. The warm-up below also
			// needs at least three.
			for (int i = 0; i < player.racerList.Count; i++)
			{
				var skillButton = skillButtons[i];
				skillButton.Init(player.racerList[i]);
				skillButton.SetActiveRacer(i == 0);
			}

			// 不具合があるらしいのでアプリ起動時にアニメーションを一度ずつ動かしとく
			SetChangeAnimationState(skillButtons[0], "MoveSubCharacter", false);
			SetChangeAnimationState(skillButtons[1], "MoveMainCharacter", false);
			SetChangeAnimationState(skillButtons[2], "MoveMainCharacter", false);

			activeIndex = 0;
		}

		public void OnClick(SkillButton button)
		{
			var raceInfo = button.racer.info;

			var isUnavailable = false;
			// If any button is unavailable, skill use is blocked for all of them.
			for (int i = 0; i < skillButtons.Count; i++)
			{
				var skillButton = skillButtons[i];
				if (skillButton.GetIsUnavailable()) isUnavailable = true;
			}

			// スキルを使用
			if (raceInfo.id == player.GetActiveRacerInfo().id)
			{
				SkillMaster skill = button.racer.player.GetActiveRacerInfo().skill;
				//武蔵スキル判定
				//スキルが使用可能かチェック
				if (skill.animationType == 41 || (button.racer.IsEnabledSkill() && !isUnavailable) )
				{
					Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);

					button.racer.info.player.UseSkill();
					SetChangeAnimationState(skillButtons[activeIndex], "UseSkill", true);
				}
                else Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON_CANCEL);
			}
			// キャラクター切替
            else if (player.GetActiveRacer().IsEnabledChange() && !isCharaChangeNotPossible)
			{
				Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
				ChangeCharacter(button.racer);
			}
		}

		public void ChangeCharacter(Character character)
		{
			player.SetActiveRacerInfo(character.index);

			SkillButton button = GetButton(character);
			// The active racer is already changed even if no button matches.
			if (button == null) return;
			PlayChangeAnimation(button);
			RaceScene.GetGameController().AddCommentary(CommentaryMaster.Condition.CHANGE_CHARACTER);
			UserData.GetRaceData().stat.changeCount++;
		}

		private SkillButton GetButton(Character character)
		{
			return skillButtons.Find(b => b.racer.index == character.index);
		}

		public Vector3 GetButtonPosition(int id)
		{
			foreach(SkillButton sb in skillButtons)
			{
				if(sb.racer.info.id == id) 
				{
					return sb.transform.position;
				}
			}
			
			// Returns zero when no button's racer has this id.
			return Vector3.zero;
		}

		private void PlayChangeAnimation(SkillButton button)
		{
			var index = skillButtons.IndexOf(button);
			// The old button animates to the sub position and the new one to the main position.
			SetChangeAnimationState(true, activeIndex, false);
			SetChangeAnimationState(true, index, true);
			// 切り替え済みの場合は切替えられないので無効化
			//	※常時チェックにすると一瞬切替えられてしまうので切替時にチェックする
			skillButtons[activeIndex].SetActiveRacer(false);
			skillButtons[index].SetActiveRacer(true);
			activeIndex = index;
		}

		public void SetChangeAnimationState(bool isPlay, int index, bool isSelect)
		{
			var state = isSelect ? "MoveMainCharacter" : "MoveSubCharacter";
			SetChangeAnimationState(skillButtons[index], state, isPlay);
		}

		private void SetChangeAnimationState(SkillButton button, string state, bool isPlay)
		{
			Animator anim = button.GetComponent<Animator>();
			anim.speed = (isPlay ? 1 : 0);
			anim.Play(state, 0, 0f);
		}

		public void SetVisibleBreak(bool b)
		{
			if (b)
			{
				// Restarts the break display instead of stacking coroutines.
				if (mistCoroutine != null) StopCoroutine(mistCoroutine);
				mistCoroutine = StartCoroutine(StartBreakAnimation());
			}
			else
			{
				skillButtons[activeIndex].SetVisibleBreak(false);
			}
		}

        public void StartCharaSwitching(SkillButton button)
        {
            // Random.Range with ints excludes the maximum, so rand is 0 or 1. This picks one of
            // the other buttons in list order.
            var rand = Random.Range(0, 2);
            var count = 0;
            for (int i = 0; i < skillButtons.Count; ++i)
            {
                if (button == skillButtons[i]) continue;

                if (rand == count)
                {
                    charaSwitchingButton = skillButtons[i];
                    isStartCharaSwitching = true;
                    break;
                }
                ++count;
            }
        }

        public bool IsCharaChangeNotPossible
        {
            set
            {
                isCharaChangeNotPossible = value;
            }
        }

		private IEnumerator StartBreakAnimation()
		{
			// Shows the break on the active button, then clears it on every button after one
			// second.
			skillButtons[activeIndex].SetVisibleBreak(true);
			yield return new WaitForSeconds(1.0f);

			for (int i = 0; i < skillButtons.Count; i++)
			{
				skillButtons[i].SetVisibleBreak(false);
			}
		}

		public void StartSkillDecreaseEffect()
		{
			skillButtons[activeIndex].StartSkillDecreaseEffect();
		}

		public void StartSkillRecoveryEffect()
		{
			skillButtons[activeIndex].StartSkillRecoveryEffect();
		}

		public void StartStaminaStopEffect(float time)
		{
			skillButtons.ForEach(s => s.StartStaminaStopEffect(time));
		}
	}
}
