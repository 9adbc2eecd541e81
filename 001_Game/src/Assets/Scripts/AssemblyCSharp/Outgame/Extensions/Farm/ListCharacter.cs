/*
 * Drives one character cell in a scrolling list. It fills the icon, badges, status bars and team
 * marking from CharacterData, and switches which single status widget is visible. Each frame it
 * turns the cell's button, animator and mask off while the cell lies past the right, top or bottom
 * edge of the view. It also turns on the training badge once training ends and fires a long-press
 * callback. A click plays a press animation under a UI lock before reporting the character id.
 */
using Base.Ui;
using Base.Util;
using Game.Core.Net;
using Game.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using Tutorial;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Farm 
{
	public class ListCharacter : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
		[SerializeField] GameObject maskTarget; // カラー変更
		[SerializeField] Image setImage; // チーム内アイコン
		[SerializeField] Image characterImage; // キャラクターアイコン
		[SerializeField] CharacterAttibute attibute; // 属性
		[SerializeField] CharacterExpGauge expGauge; // ゲージ
		[SerializeField] Image lockImage; // ロック
		[SerializeField] GameObject newMark; // NEW
		[SerializeField] Image noticeImage; // 通知バッジ
		[SerializeField] TrainingTimer trainingTimer;
		[SerializeField] CharacterBoostPlus boostPlus;

		// ステータス
		[SerializeField] GameObject expBar;
		[SerializeField] CharacterStatusBar staminaBar;
		[SerializeField] CharacterStatusBar speedBar;
		[SerializeField] CharacterDashBar dashBar;
		[SerializeField] CharacterPocketBar pocketBar;
		[SerializeField] Animator button;
		[SerializeField] Text personalityName;

		private static readonly string IDLE_STATE_NAME = "Idle";
		private static readonly string SHAKE_STATE_NAME = "ShakeCharacter";

		public enum StatusMode
		{
			EXP,
			STAMINA,
			SPEED,
			DASH,
			POCKET,
			CONSTITUTION
		}
		[NonSerialized] public CharacterData characterData;
		Animator animator;

		CustomEvent<int> onClick = new CustomEvent<int>();
		CustomEvent<int> onLongPress = new CustomEvent<int>();

		/// <summary>
		/// Mirrors the state last applied by SetActive, so repeated calls with the same value do
		/// nothing.
		/// </summary>
		bool isActive; // 作成済みかどうか
		StatusMode statusMode;

		/// <summary>
		/// Time the pointer went down; 0 means no press is being tracked.
		/// </summary>
		float pressTime;
		/// <summary>
		/// Remembered so that OnEnable can restart the shake after the object is re-enabled.
		/// </summary>
		bool isShake;

		/// <summary>
		/// Pairs by index with setColorCode: SetTeaming swaps each image between the two entries at
		/// the same index.
		/// </summary>
		string[] initialColorCode = new string[]{"#FF7A03FF","#FDD036FF","#FFEC81FF","#89F14BFF","#D2FF9CFF","#FFFFFFFF","#835839FF","#4A2C15FF"};
		string[] setColorCode = new string[]{"#7F3C02FF","#7F681CFF","#7F7541FF","#4A7F28FF","#697F4FFF","#7F7F7FFF","#4C3321FF","#25160AFF"};

		void Start() {
			animator = GetComponent<Animator>();
			// Set to true first so the following SetActive(false) is not skipped and really
			// disables the button, animator and mask.
			isActive = true;
			SetActive(false);
		}

		void Update() {
			CheckPositon();
			UpdateBadge();
			CheckLongPress();
		}

		void OnEnable()
		{
			if(isShake)
			{
				Shake(true);
			}
		}

		void CheckPositon()
		{
			// Half the cell size is converted to viewport units, using a reference height derived
			// from SCREEN_WIDTH and the screen aspect ratio. The cell counts as visible until its
			// position is more than half its size past the top, bottom or right edge; the left
			// edge is not tested.
			Vector3 p = Camera.main.WorldToViewportPoint(transform.position);
			Vector2 s = transform.GetComponent<RectTransform>().sizeDelta;
			int W = Game.Constants.SCREEN_WIDTH;
			int H = Game.Constants.SCREEN_WIDTH * Screen.height / Screen.width;

			float w = s.x / W * 0.5f;
			float h = s.y / H * 0.5f;

			var b = ((p.x < 1f + w) && (0f - h < p.y) && (p.y < 1f + h));

			SetActive(b);
		}

		void SetActive(bool b)
		{
			// Skipped when nothing changes, so the components are toggled only on transitions.
			if (b == isActive)
			{
				return;
			}

			GetComponent<Button>().enabled = b;
			GetComponent<Animator>().enabled = b;

			if (maskTarget != null)
			{
				maskTarget.SetActive(b);
			}

			isActive = b;
		}

		public void Setup(CharacterData data, UnityAction<int> call = null,UnityAction<int> onLongPress = null) {
			characterData = data;
			characterImage.sprite = FarmScene.GetCharacterIcon(data.GetAppearanceId());
			Refresh();

			isShake = false;
			// statusMode starts at EXP, so on the first Setup this call returns early and leaves
			// the widgets as authored.
			SetMode(StatusMode.EXP);


			// Listeners are replaced, not added to, so a reused cell reports only to the latest
			// callbacks.
			onClick.RemoveAllListeners();
			if (call != null) {
				onClick.AddListener(call);
			}
			this.onLongPress.RemoveAllListeners();
			if (onLongPress != null) {
				this.onLongPress.AddListener(onLongPress);
			}
		}

		/// <summary>
		/// Re-reads everything from characterData, so Setup must have run first.
		/// </summary>
		public void Refresh() {
			characterImage.sprite = FarmScene.GetCharacterIcon(characterData.GetAppearanceId());
			attibute.Setup(characterData);
			expGauge.Init(characterData);
			lockImage.gameObject.SetActive(characterData.favorite);
			newMark.gameObject.SetActive(characterData.isNew);
			if(noticeImage!=null)
			{
				noticeImage.gameObject.SetActive(CheckBadge());
			}

			staminaBar.Setup(characterData.staminaMax,characterData.master.staminaMax, SettingMaster.Get<float>("max_character_stamina"));
			speedBar.Setup(characterData.speedMax, characterData.master.speedMax, SettingMaster.Get<float>("max_character_speed"));
			dashBar.Setup(characterData.dash);
			pocketBar.Setup(characterData.master.pocket);

			if(personalityName != null)
			{
				personalityName.text = characterData.master.personality.name;
			}

			bool isTraining = characterData.trainingCourseId > 0;
			trainingTimer.gameObject.SetActive(isTraining);
			if (isTraining)
			{
				trainingTimer.Setup(characterData.trainingEndTime);
			}

			boostPlus.Setup(characterData);

			if(setImage != null)
			{
				SetTeaming(Game.Util.CharacterUtil.IsSetTeam(UserData.GetPlayerData().selectTeamId, characterData.id));
			}
		}

		bool CheckBadge()
		{
			// ステータス見てバッジ付ける
			DateTime now = ServerDateTime.Now;

			// 育成中でバッジ
			bool isTainingNow = characterData.trainingCourseId > 0;
			// Checks run in order and the first match wins: finished training, then a possible
			// level up, skill up and evolution; each check helper counts as passing when it
			// returns 0.
			bool isEndTraining = isTainingNow && characterData.trainingEndTime <= now;

			if (isEndTraining)
			{
				return true;
			}

			// レベルアップ可能
			bool isLevelMax = characterData.level >= characterData.master.levelMax;
			bool isLevelUp = CharacterMenuContent.CheckLevelUp(characterData) == 0;

			if (!isLevelMax && isLevelUp)
			{
				return true;
			}

			// スキルレベルUP可能
			bool isSkillLevelMax = characterData.skillLevel >= characterData.skill.levelMax;
			bool isSkillLevelUp = SkillUpInfoPane.CheckSkillUp(characterData) == 0;

			if (!isSkillLevelMax && isSkillLevelUp)
			{
				return true;
			}

			// 進化可能
			bool isEvelutionMaster = characterData.master.evolutionId > 0;
			bool isEvolveUp = DetailWindow.CheckEvolution(characterData) == 0;

			// Evolution is not flagged while the character is still in training.
			if (isEvelutionMaster && isEvolveUp && !isTainingNow)
			{
				return true;
			}
			

			return false;
		}

		/// <summary>
		/// Per-frame catch-up for training that finishes while the list is shown. It only ever
		/// turns the badge on, and does nothing if the badge is already on or no data is set.
		/// </summary>
		void UpdateBadge()
		{
			if(characterData == null)
			{
				return;
			}

			if (noticeImage != null && noticeImage.gameObject.activeSelf)
			{
				return;
			}
			if (characterData.trainingCourseId == 0)
			{
				return;
			}
			if (characterData.trainingEndTime > Game.Core.Net.ServerDateTime.Now)
			{
				return;
			}
			if (noticeImage != null)
			{
				noticeImage.gameObject.SetActive(true);
			}
		}

		public void Shake(bool isShake)
		{
			this.isShake = isShake;

			if (animator == null)
			{
				return;
			}
			if (isShake)
			{
				// A random normalized start time keeps list cells from shaking in step.
				animator.Play(SHAKE_STATE_NAME, 0, UnityEngine.Random.Range(0f, 1f));
			}
			else if(animator.gameObject.activeInHierarchy)
			{
				// Idle is played only while the object is active in the hierarchy; otherwise the
				// local Z angle is reset through SetLocalAngleZ.
				animator.Play(IDLE_STATE_NAME, 0, 0);
			}
			else{
				transform.SetLocalAngleZ(0);
			}
		}

		public void SetTeaming(bool b)
		{
			if (setImage != null)
			{
				setImage.gameObject.SetActive(b);
			}

			if (maskTarget == null) // 白背景でなければ
				return;

			var imgs = maskTarget.GetComponentsInChildren<Image>(true);
			foreach (var img in imgs)
			{
				// Colors are compared as exact RGBA hex strings, so images whose colors are in
				// neither list are left untouched.
				var colorCode = "#" + ColorUtility.ToHtmlStringRGBA(img.color);

				for (int i = 0;i < initialColorCode.Length; i++)
				{
					if (colorCode == initialColorCode[i] || colorCode == setColorCode[i])
					{
						img.color = b ? Utility.GetColor(setColorCode[i]) : Utility.GetColor(initialColorCode[i]);
					}
				}
			}
			
			if(personalityName != null)
			{
				personalityName.color = Utility.GetColor(b ? "#7E8000FF" : "#FCFF00FF");
			}
		}

		public bool GetIsInSet()
		{
			if(setImage == null)
			{
				return false;
			}

			// Team membership is read back from the visibility of the set image, which SetTeaming
			// controls.
			return setImage.gameObject.activeSelf;
		}

		public void SetMode(StatusMode mode)
		{
			if (mode == statusMode)
			{
				return;
			}

			// At most one widget matches the mode; CONSTITUTION shows the personality name's
			// parent instead.
			expBar.SetActive(mode == StatusMode.EXP);
			staminaBar.gameObject.SetActive(mode == StatusMode.STAMINA);
			speedBar.gameObject.SetActive(mode == StatusMode.SPEED);
			dashBar.gameObject.SetActive(mode == StatusMode.DASH);
			pocketBar.gameObject.SetActive(mode == StatusMode.POCKET);

			if(personalityName != null)
			{
				personalityName.transform.parent.gameObject.SetActive(mode == StatusMode.CONSTITUTION);
			}

			statusMode = mode;
		}

		//-------------------------------------

		public IEnumerator Pressed()
		{
			// The lock is held through the press animation wait until the click callback has run,
			// blocking other input meanwhile.
			using (new UiLocker()) // 一番最初に操作ロック
            {
				if (onClick != null) {
                    SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
	    			button.Play("ButtonPressed", 0, 0);
	    			float activeTime = AnimationUtil.GetAnimationLength(button.runtimeAnimatorController, "ButtonPressed");
	    			yield return new WaitForSeconds(activeTime);

					onClick.Invoke(characterData.id);
                }
			}
		}

		public void OnClick() {
			StartCoroutine(Pressed());
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			pressTime = Time.timeSinceLevelLoad;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			pressTime = 0;
		}

		void CheckLongPress()
		{
			if (onLongPress == null) {
				return;
			}

			if(TutorialScreen.Instance.GetIsTutorial())
			{
				return;
			}

			var t = Time.timeSinceLevelLoad;
			// Fires once per hold, because pressTime is cleared after invoking; holding longer
			// does not repeat it. Long press is ignored during the tutorial.
			if ( pressTime > 0 && t - pressTime > FarmScene.LONG_PRESS_TIME)
			{
				onLongPress.Invoke(characterData.id);
				pressTime = 0;
			}
		}
	}
}
