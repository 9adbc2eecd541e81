/*
 * Shows one team racer's skill slot: portrait, level digits, attribute icon, leader flag,
 * skill-wait gauge and two disabled marks, plus an optional StaminaGauge and break animation. Init
 * binds the racer and sets button.interactable, so it relies on Start having fetched the Button.
 * Each frame, Update resizes the gauge from the remaining wait, toggles the ready effect, chooses
 * the red or normal disabled mark and ends the timed lock. The Start effect methods restart the
 * Spine decrease, recovery and stamina stop animations on demand.
 */
using Game.Sound;
using Game.Core.Data;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Race.Ui
{
	public class SkillButton : MonoBehaviour
	{
		[SerializeField]
		private Image characterImage;

		[SerializeField]
		private RectTransform skillGauge;

		[SerializeField]
		private float skillGaugeMax;

		[SerializeField]
		private GameObject skillEffect;

		[SerializeField]
		private GameObject skillOff;

		[SerializeField]
		private SkeletonGraphic skillDecreaseEffect;

		[SerializeField]
		private SkeletonGraphic skillRecoveryEffect;

		[SerializeField]
		private SkeletonGraphic staminaStopEffect;

		[SerializeField]
		private Image[] levelImages = new Image[2];

		[SerializeField]
		private Image attributeImage;

		[SerializeField]
		private Sprite[] attributeSprites = new Sprite[6];

		[SerializeField]
		private Sprite[] levelNumberSprites = new Sprite[10];

		[SerializeField]
		private GameObject leaderFlag;

		[SerializeField]
		private GameObject disabledMark;

		[SerializeField]
		private GameObject disabledMarkRed;

		[SerializeField]
		private StaminaGauge staminaGauge;

		[SerializeField]
		private SkeletonGraphic breakAnimation;

		[NonSerialized]
		public Character racer;

		private GameController gameController;

		private SkeletonGraphic skillAnimation;

		private Button button;

		private float unusableStartTime;

		private float unavailableTime;

		private Action unavailabilityEnd;

		private float staminaStopStartTime;

		private float staminaStopEndTime;

		private bool isActivePenalty;

		private void Awake()
		{
			skillAnimation = skillEffect.GetComponent<SkeletonGraphic>();
		}

		private void Start()
		{
			gameController = transform.root.GetComponent<RaceScene>().gameController;
			button = GetComponent<Button>();
		}

		private void Update()
		{
			if (!(racer == null))
			{
				UpdateSkillGauge();
				UpdateDisabled();
				if (unusableStartTime > 0f && Time.time - unusableStartTime >= unavailableTime)
				{
					EndUnusable();
				}
			}
		}

		public void Init(Character racer)
		{
			this.racer = racer;
			SetVisibleCharacter(b: true);
			SetCharacter(racer.info.characterId);
			SetLevel(racer.info.level);
			SetAttribute(racer.info.master.attribute);
			leaderFlag.SetActive(IsLeader());
			disabledMark.SetActive(value: false);
			disabledMarkRed.SetActive(value: false);
			if ((bool)staminaGauge)
			{
				staminaGauge.Setup(racer);
			}
			if ((bool)breakAnimation)
			{
				SetVisibleBreak(b: false);
			}
			button.interactable = false;
		}

		private bool IsLeader()
		{
			TeamData selectTeamData = PlayerData.GetSelectTeamData();
			// The racer is the leader if its id matches the selected team's character at
			// leaderIndex.
			return racer.info.id == selectTeamData.characterList[selectTeamData.leaderIndex].id;
		}

		private void SetCharacter(int id)
		{
			characterImage.sprite = AssetData.GetCharacterIcon(id);
		}

		private void SetLevel(int level)
		{
			// The level is clamped to two digits, e.g. 47 shows 4 and 7, and 5 hides the tens
			// image and shows 5.
			if (level > 99)
			{
				level = 99;
			}
			levelImages[0].gameObject.SetActive(level > 9);
			levelImages[0].sprite = levelNumberSprites[level / 10 % 10];
			levelImages[1].sprite = levelNumberSprites[level % 10];
		}

		private void SetAttribute(int attribute)
		{
			// Attributes are 1-based; an out-of-range value leaves the current sprite in place.
			if (attribute >= 1 && attribute <= attributeSprites.Length)
			{
				attributeImage.sprite = attributeSprites[attribute - 1];
			}
		}

		private void UpdateSkillGauge()
		{
			float skillWaitTime = racer.GetSkillWaitTime();
			float chargeTime = ((racer.info.master.evolutionLevel > 0) ? racer.info.skill.chargeTime : 0f);
			// The full wait shrinks per skill level and, once evolved, by chargeTime, e.g.
			// waitTime 20, level 3, levelUp 2, charge 4 gives 12; with 6 left the ratio is 0.5, so
			// half of skillGaugeMax.
			float fullWaitTime = racer.info.skill.waitTime - (racer.info.skillLevel - 1) * racer.info.skill.waitTimeLevelUp - chargeTime;
			float remainingRatio = skillWaitTime / fullWaitTime;
			Utility.SetAnchoredOffset(skillGauge, float.NaN, float.NaN, float.NaN, skillGaugeMax * remainingRatio);
			bool isReady = Mathf.Approximately(skillWaitTime, 0f);
			// The ready sound plays only on the frame the effect turns on, for the local player's
			// racer before goal.
			if (racer.player.IsMine() && !skillEffect.gameObject.activeSelf && isReady && !racer.player.isGoaled)
			{
				SoundPlayer.PlaySe(SoundConstants.SE_RACE_FULL);
			}
			skillEffect.SetActive(isReady);
			skillOff.SetActive(!isReady);
		}

		public void SetActiveRacer(bool b)
		{
			if (!(skillAnimation == null))
			{
				if (b)
				{
					skillAnimation.AnimationState.GetCurrent(0).TrackTime = 0f;
					skillAnimation.AnimationState.GetCurrent(0).TimeScale = 1f;
				}
				else
				{
					// StartCoroutine runs the body up to yield break at once, so the track is
					// rewound and frozen in this call.
					StartCoroutine(StopSkillAnimation());
				}
			}
		}

		private IEnumerator StopSkillAnimation()
		{
			skillAnimation.AnimationState.GetCurrent(0).TrackTime = 0f;
			skillAnimation.AnimationState.GetCurrent(0).TimeScale = 0f;
			yield break;
		}

		private void UpdateDisabled()
		{
			// The button becomes pressable once the race starts and stays so.
			if (gameController.isStarted && !button.interactable)
			{
				button.interactable = true;
			}
			if (!gameController.isStarted)
			{
				return;
			}
			if (racer.IsActive())
			{
				// For the active racer, the red mark follows penalties or a pending lock. It is
				// cleared only when SetPenaltyActive is not holding it.
				if (racer.player.isEnterAntLion || racer.player.isEnterConfine || unavailableTime > 0f)
				{
					disabledMarkRed.SetActive(value: true);
				}
				else if (!isActivePenalty)
				{
					disabledMarkRed.SetActive(value: false);
				}
				// The normal mark appears only when the red one, set just above, is not showing.
				disabledMark.SetActive(!disabledMarkRed.activeInHierarchy && racer.ViewDisabledSkillMark());
			}
			else if (!racer.player.GetActiveRacer().IsEnabledChangeUnusual())
			{
				disabledMarkRed.SetActive(value: true);
				disabledMark.SetActive(value: false);
			}
			else if (!racer.player.GetActiveRacer().IsEnabledChangeUsual())
			{
				disabledMark.SetActive(value: true);
				disabledMarkRed.SetActive(value: false);
			}
			else
			{
				disabledMark.SetActive(value: false);
				disabledMarkRed.SetActive(value: false);
			}
		}

		public void SetVisibleCharacter(bool b)
		{
			characterImage.gameObject.SetActive(b);
		}

		public void StartSkillDecreaseEffect()
		{
			skillDecreaseEffect.AnimationState.ClearTracks();
			skillDecreaseEffect.AnimationState.SetAnimation(0, skillDecreaseEffect.startingAnimation, loop: false);
		}

		public void StartSkillRecoveryEffect()
		{
			skillRecoveryEffect.AnimationState.ClearTracks();
			skillRecoveryEffect.AnimationState.SetAnimation(0, skillRecoveryEffect.startingAnimation, loop: false);
		}

		public void StartStaminaStopEffect(float time)
		{
			staminaStopEffect.gameObject.SetActive(value: true);
			staminaStopStartTime = Time.time;
			staminaStopEndTime = time;
			staminaStopEffect.AnimationState.ClearTracks();
			staminaStopEffect.AnimationState.SetAnimation(0, staminaStopEffect.startingAnimation, loop: true);
			// The check runs at each loop completion, so the effect hides at the first loop end
			// after time seconds, e.g. a 1 s loop and time 2.5 hides at about 3 s.
			staminaStopEffect.AnimationState.Complete += EndStaminaStopEffect;
		}

		private void EndStaminaStopEffect(Spine.TrackEntry trackEntry)
		{
			if (staminaStopStartTime > 0f && Time.time - staminaStopStartTime >= staminaStopEndTime)
			{
				staminaStopStartTime = 0f;
				staminaStopEndTime = 0f;
				staminaStopEffect.AnimationState.ClearTracks();
				staminaStopEffect.gameObject.SetActive(value: false);
			}
		}

		public void StartUnusable(float unavailableTime, Action unavailabilityEnd)
		{
			// Unlike the other buttons, the start time resets on every call while the duration
			// still adds up, e.g. 3 s at t=10, then 2 s at t=11, ends at t>=16.
			this.unavailabilityEnd = unavailabilityEnd;
			this.unavailableTime += unavailableTime;
			SetPenaltyActive(isActive: true);
			unusableStartTime = Time.time;
		}

		public void EndUnusable()
		{
			if (unavailabilityEnd != null)
			{
				unavailabilityEnd();
				unavailabilityEnd = null;
			}
			unavailableTime = 0f;
			unusableStartTime = 0f;
			SetPenaltyActive(isActive: false);
		}

		public bool GetIsUnavailable()
		{
			return (unusableStartTime > 0f) ? true : false;
		}

		public void SetPenaltyActive(bool isActive)
		{
			// The penalty state is only recorded when a red mark exists.
			if (!(disabledMarkRed == null))
			{
				isActivePenalty = isActive;
				disabledMarkRed.SetActive(isActive);
			}
		}

		public void SetVisibleBreak(bool b)
		{
			if ((bool)breakAnimation)
			{
				breakAnimation.gameObject.SetActive(b);
				// The break animation is rewound to the start of track 0 each time it is shown or
				// hidden.
				breakAnimation.AnimationState.GetCurrent(0).TrackTime = 0f;
			}
		}
	}
}
