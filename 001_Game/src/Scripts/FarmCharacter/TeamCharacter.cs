/*
 * Shows one member of a team: attribute, EXP gauge, leader mark, a notice badge, training timer,
 * and boost count digits. Setup reads the character from the team data at the given order and
 * fills in each part. It also replaces the click and long-press listeners, which are invoked with
 * the team id and order. Update checks every frame whether a press has lasted longer than
 * FarmScene.LONG_PRESS_TIME. The shake flag is kept so OnEnable can restart the shake after the
 * object is shown again.
 */
namespace Farm
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using Game.Sound;

	public class TeamCharacter : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField]
		private Image trainingImage = null;
		[SerializeField]
		private Image noticeImage = null;

		[SerializeField]
		private CharacterAttibute attribute = default;

		[SerializeField]
		private Button leaderButton = default;
		[SerializeField]
		private List<Sprite> leaderSprites = default;

		[SerializeField]
		private CharacterExpGauge expGauge = default;

		[SerializeField]
		private TrainingTimer trainingTimer = default;
		[SerializeField]
		private CharacterBoostPlus boostPlus = default;
		[SerializeField]
		private GameObject plusCount = default;
		[SerializeField]
		private Image plusCountImage10 = default;
		[SerializeField]
		private Image plusCountImage1 = default;
		[SerializeField]
		private Image plusCountImage1Center = default;
		[SerializeField]
		private Image plusCountMax = default;
		[SerializeField]
		private Sprite[] plusCountSprite = default;


		[NonSerialized]
		public CharacterData characterData;
		private TeamData teamData;
		private int teamOrder;
		private static readonly string IDLE_STATE_NAME = "Idle";
		private static readonly string SHAKE_STATE_NAME = "ShakeCharacter";

		private CustomEvent<int, int> onClick = new CustomEvent<int, int>();
		private CustomEvent<int, int> onLongPress = new CustomEvent<int, int>();
		/// <summary>
		/// Zero means not pressed. Any other value is the time the current press began.
		/// </summary>
		private float pressTime = 0f;

		private bool playSelectSe = true;

		/// <summary>
		/// Set by every Shake call, so the shake can start again in OnEnable.
		/// </summary>
		private bool isShake = false;

		/// <summary>
		/// Boost values above this show a single max image instead of digits.
		/// </summary>
		private static readonly int PLUS_MAX = 99;

		void Start()
		{
		}

		void Update()
		{
			CheckLongPress();
		}

		void OnEnable()
		{
			if (isShake)
			{
				Shake(true);
			}
		}

		public void Setup(int teamId, int order, UnityAction<int, int> call = null, UnityAction<int, int> onLongPress = null)
		{
			this.teamData = PlayerData.GetTeamData(teamId);
			this.teamOrder = order;

			// Order is an index into the team's character list and must be inside its range.
			this.characterData = teamData.characterList[this.teamOrder];

			this.attribute.Setup(this.characterData);
			this.expGauge.Init(characterData);

			this.SetLeader(this.teamData.leaderIndex == order);

			this.noticeImage.gameObject.SetActive(CheckBadge());

			bool isTraining = (this.characterData.trainingCourseId > 0);
			// The training image is always hidden. The timer is shown only while a training course
			// id above zero is set.
			this.trainingImage.gameObject.SetActive(false);
			this.trainingTimer.gameObject.SetActive(isTraining);
			if (isTraining)
			{
				this.trainingTimer.Setup(this.characterData.trainingEndTime);
			}

			if (this.boostPlus != null)
			{
				this.boostPlus.Setup(characterData);
			}
			if (this.plusCount != null)
			{
				SetBoostPlus();
			}

			// Old listeners are removed first, so calling Setup again on a reused item does not
			// fire earlier callbacks.
			this.onClick.RemoveAllListeners();
			if (call != null)
			{
				this.onClick.AddListener(call);
			}
			this.onLongPress.RemoveAllListeners();
			if (onLongPress != null)
			{
				this.onLongPress.AddListener(onLongPress);
			}
		}

		/// <summary>
		/// The badge is shown in four cases: training has reached its end time; the level is below
		/// max and CheckLevelUp returns 0; the skill level is below max and CheckSkillUp returns 0;
		/// or an evolution id exists, CheckEvolution returns 0 and the character is not training.
		/// </summary>
		private bool CheckBadge()
		{
			DateTime now = Game.Core.Net.ServerDateTime.Now;
			bool isTraining = this.characterData.trainingCourseId > 0;
			bool isTrainingComplete = isTraining && this.characterData.trainingEndTime <= now;
			if (isTrainingComplete)
			{
				return true;
			}
			bool isNotMaxLevel = this.characterData.level < this.characterData.master.levelMax;
			bool isLevelupSoulEnough = CharacterMenuContent.CheckLevelUp(characterData) == 0;
			if (isNotMaxLevel && isLevelupSoulEnough)
			{
				return true;
			}
			bool isNotMaxSkillLevel = characterData.skillLevel < characterData.skill.levelMax;
			bool isSkillUpRockEnough = SkillUpInfoPane.CheckSkillUp(characterData) == 0;
			if (isNotMaxSkillLevel && isSkillUpRockEnough)
			{
				return true;
			}
			bool isEvoNumberExists = this.characterData.master.evolutionId > 0;
			bool isEvoRockEnough = DetailWindow.CheckEvolution(this.characterData) == 0;
			if (isEvoNumberExists && isEvoRockEnough && !isTraining)
			{
				return true;
			}
			return false;
		}

		public void SetLeader(bool b)
		{
			// Sprite index 1 marks the leader and index 0 marks everyone else. The leader's button
			// is made non-interactable.
			this.leaderButton.image.sprite = this.leaderSprites[b ? 1 : 0];

			this.leaderButton.interactable = !b;
		}

		public void Shake(bool isShake)
		{
			this.isShake = isShake;
			Animator anim = GetComponent<Animator>();
			if (anim == null)
			{
				return;
			}
			if (isShake)
			{
				// Each item starts at a random point in the shake animation, so items do not move
				// in step.
				anim.Play(SHAKE_STATE_NAME, 0, UnityEngine.Random.Range(0f, 1f));
			}
			else
			{
				// When the object is inactive, the animator is not played; only the z angle is
				// reset to 0, so the item is upright when shown again.
				if (anim.gameObject.activeInHierarchy)
				{
					anim.Play(IDLE_STATE_NAME, 0, 0f);
				}
				else
				{
					Utility.SetLocalAngleZ(transform, 0f);
				}
			}
		}

		public void SetPlaySelectSe(bool flag)
		{
			playSelectSe = flag;
		}

		/// <summary>
		/// クリックしたとき
		/// </summary>
		public void OnClick()
		{
			if (playSelectSe)
			{
				SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
			}
			if (this.onClick != null)
			{
				this.onClick.Invoke(this.teamData.id, this.teamOrder);
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			pressTime = Time.timeSinceLevelLoad;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			pressTime = 0f;
		}

		/// <summary>
		/// The long-press callback fires once per press: pressTime is reset to 0 after it fires,
		/// and again when the pointer is lifted. Long presses are ignored during the tutorial.
		/// </summary>
		private void CheckLongPress()
		{
			if (this.onLongPress == null)
			{
				return;
			}

			if (Tutorial.TutorialScreen.Instance.GetIsTutorial())
			{
				return;
			}

			if (pressTime > 0f &&
				(Time.timeSinceLevelLoad - pressTime) > FarmScene.LONG_PRESS_TIME)
			{
				this.onLongPress.Invoke(this.teamData.id, this.teamOrder);
				pressTime = 0f;
			}
		}


		/// <summary>
		/// Values above 99 show the max image. Values from 10 to 99 show two digits; for example,
		/// 47 gives tens = 4 and ones = 47 - 40 = 7. Values from 1 to 9 show one centred digit.
		/// Zero hides the whole counter. plusCountSprite is indexed by digit value, 0 to 9.
		/// </summary>
		private void SetBoostPlus()
		{
			if (plusCount != null)
			{
				if (characterData.boostPlus == 0)
				{
					plusCount.gameObject.SetActive(false);
				}
				else
				{
					if (characterData.boostPlus > PLUS_MAX)
					{
						plusCountMax.gameObject.SetActive(true);
						plusCountImage10.gameObject.SetActive(false);
						plusCountImage1.gameObject.SetActive(false);
						plusCountImage1Center.gameObject.SetActive(false);
					}
					else
					{
						// All digit images are hidden first, so no digit from the last value stays
						// visible.
						plusCountMax.gameObject.SetActive(false);
						plusCountImage10.gameObject.SetActive(false);
						plusCountImage1.gameObject.SetActive(false);
						plusCountImage1Center.gameObject.SetActive(false);


						int ones = characterData.boostPlus;

						if (characterData.boostPlus > 9)
						{
							plusCountImage10.gameObject.SetActive(true);

							int tens = characterData.boostPlus / 10;
							plusCountImage10.sprite = plusCountSprite[tens];
							ones -= (tens * 10);

							plusCountImage10.gameObject.SetActive(true);
							plusCountImage1.gameObject.SetActive(true);
							plusCountImage1.sprite = plusCountSprite[ones];
						}
						else
						{
							plusCountImage1Center.gameObject.SetActive(true);
							plusCountImage1Center.sprite = plusCountSprite[ones];
						}
					}

					plusCount.gameObject.SetActive(true);
				}
			}
		}

	}
}
