/*
 * Shows the outcome of a finished training session. Setup stores its inputs, fills both exp gauges
 * with the values from before training, hides the result widgets, disables OK, and restarts the
 * StartShowResult coroutine. That coroutine loads the character model behind a loading screen and
 * plays a looping drum sound for half a second. It then shows the gain balloon, feeds the gain to
 * afterGauge, picks a result tier with its sprite, jingle and animation, and finally enables OK.
 * Dispose, which OnDisable also calls, releases the model, loader, loading screen and sound.
 */
namespace Farm
{
	using Base.Ui;
	using Common.Ui;
	using Game;
	using Game.Core.Data;
	using Game.Core.Net;
	using Game.Sound;
	using Base.Util;
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;

	public class TrainingFinishDialog : MessageBox
	{
		[SerializeField]
		private DialogManager dialogManager;

		[SerializeField]
		private Transform characterParent;

		[SerializeField]
		private Text characterName;

		[SerializeField]
		private Image campaignImage;

		[SerializeField]
		private Image[] courseImages = new Image[3];

		[SerializeField]
		private Image resultImage;

		[SerializeField]
		private Sprite[] resultSprites = new Sprite[4];

		[SerializeField]
		private CharacterExpGauge beforeGauge;

		[SerializeField]
		private CharacterExpGauge afterGauge;

		[SerializeField]
		private Button okButton;

		[SerializeField]
		private GameObject plusEffect;

		[SerializeField]
		private GameObject plusBalloon;

		[SerializeField]
		private Text plusText;

		[SerializeField]
		private GameObject titleBoard;

		private DetailCharacter character;

		private Coroutine showRoutine;

		private TrainingCourseMaster master;

		private TrainingEndResponse.TrainingResult result;

		private CharacterData data;

		private int campaignParam;

		private int prevExp;

		private AssetLoader loader;

		private LoadingScreen loadingScreen;

		private AudioSource seSource;

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Setup(string imagePath, int prevExp, CharacterData data, TrainingCourseMaster master, TrainingEndResponse.TrainingResult result, int campaignParam = 0)
		{
			Init();

			// In home mode the dialog is moved one screen width to the left and the title board is
			// hidden.
			var is_home = HomeScene.GetCurrentMode() == HomeScene.Mode.HOME;
			titleBoard.SetActive(!is_home);
			var x = is_home ? -1 * Constants.SCREEN_WIDTH : 0;
			Utility.SetAnchoredPosition(transform as RectTransform, x);

			this.master = master;
			this.result = result;
			this.campaignParam = campaignParam;
			this.prevExp = prevExp;
			this.data = data;
			this.campaignImage.gameObject.SetActive(false);
			// The campaign label is shown only when an image path is given; otherwise it stays
			// hidden.
			if (!String.IsNullOrEmpty(imagePath))
			{
				this.campaignImage.gameObject.SetActive(true);
				this.campaignImage.GetComponent<Image>().sprite = AssetData.GetCampaignLabel(imagePath);
			}

			// 周回/天下一武道会判定用に画像をセットする
			for (int i = 0; i < courseImages.Length; i++)
			{
				// Only the course image at index kind−1 is active; a kind outside 1..length leaves
				// them all hidden.
				courseImages[i].gameObject.SetActive(i == (int)master.kind - 1);
			}

			// チャージ中の経験値
			var chargeExp = (data.master.expPerLevel * (data.level - 1)) + prevExp;
			var isEvo = data.master.evolutionLevel > 0;
			// Both gauges start from the same values; only afterGauge later receives the gain.
			beforeGauge.Init(data.level, data.master.levelMax, prevExp, data.master.expPerLevel, chargeExp, (data.master.levelMax * data.master.expPerLevel), data.master.rarity, isEvolutioin: isEvo);
			afterGauge.Init(data.level, data.master.levelMax, prevExp, data.master.expPerLevel, chargeExp, (data.master.levelMax * data.master.expPerLevel), data.master.rarity, isEvolutioin: isEvo);

			this.resultImage.gameObject.SetActive(false);
			this.plusEffect.SetActive(false);
			this.plusBalloon.SetActive(false);
			this.okButton.interactable = false;

			gameObject.SetActive(true);

			// An earlier run is stopped so that calling Setup again does not leave two result
			// sequences running.
			if (showRoutine != null)
			{
				StopCoroutine(showRoutine);
			}

			showRoutine = StartCoroutine(StartShowResult(data));

			onClose = (error) =>
			{
				dialogManager.Close();
			};
		}

		public void Dispose()
		{
			// Each field is set to null after it is released, so later calls skip what is already
			// gone.
			DestroyCharacter();
			if (loadingScreen != null)
			{
				loadingScreen.Dispose();
			}
			loadingScreen = null;
			if (seSource != null)
			{
				SoundManager.StopSe(seSource);
			}
			seSource = null;
		}

		private void OnDisable()
		{
			Dispose();
		}

		/// <summary>
		/// キャラクターを削除する
		/// </summary>
		private void DestroyCharacter()
		{
			// This destroys every child placed under characterParent, not only the model that was
			// last loaded.
			foreach (Transform n in characterParent)
			{
				Destroy(n.gameObject);
			}
			character = null;
			if (loader != null)
			{
				loader.Dispose();
			}
			loader = null;
		}

		private IEnumerator StartLoadCharacter()
		{
			// The loading screen is also stored in the field so that Dispose can release it if
			// loading is cut short.
			using (LoadingScreen ls = this.loadingScreen = LoadingScreen.SetEnabled())
			{
				int appearanceId = data.GetAppearanceId();

				loader = new AssetLoader();
				loader.AddUiCharacterRequest(appearanceId);
				yield return StartCoroutine(loader.Load());

				// If loading fails, everything is released and character stays null, which makes
				// StartShowResult stop early.
				if (BaseSystem.GetException() != null)
				{
					this.Dispose();
					BaseSystem.HandlingException();
					yield break;
				}

				GameObject prefab = loader.GetUiCharacter<GameObject>(appearanceId);
				var go = Utility.CreateGameObject(prefab, characterParent);
				character = go.AddComponent<DetailCharacter>();
				characterName.text = data.name;
			}
			this.loadingScreen = null;
		}

		/// <summary>
		/// トレーニング結果を開始する
		/// </summary>
		private IEnumerator StartShowResult(CharacterData data)
		{
			yield return StartLoadCharacter();

			if (character == null)
			{
				yield break;
			}

			// data holds the values after training. For example, with prevExp 40 and data.exp 90,
			// the gain is 50.
			var resultExp = data.exp - prevExp;
			// This checks exp against the room left to the level cap. For example, with levelMax
			// 10, level 8 and expPerLevel 100, it is true when exp is at least 200.
			bool isExpMax = data.exp >= ((data.master.levelMax - data.level) * data.master.expPerLevel);

			// SE再生
			this.seSource = SoundPlayer.PlaySe(SoundConstants.SE_RESULT_DRUM, isLoop: true);
			// The drum sound loops for 0.5 seconds and is then stopped.
			yield return new WaitForSeconds(0.5f);
			SoundManager.StopSe(this.seSource);
			// 吹き出し～成果物表示までのディレイ

			SetBaloon(isExpMax, resultExp);
			afterGauge.SetGainExp(resultExp);
			SetResult(isExpMax);
			okButton.interactable = true;
		}

		/// <summary>
		/// The balloon shows when there is a gain or the cap is reached. "+N" takes priority, and
		/// MAX is shown only when the gain is 0 and the cap is reached.
		/// </summary>
		private void SetBaloon(bool isExpMax, int resultExp)
		{
			// 吹き出し＆エフェクト表示
			var isPlusExp = isExpMax || resultExp > 0;
			this.plusEffect.SetActive(isPlusExp);
			this.plusBalloon.SetActive(isPlusExp);

			// 文字を変更
			if (resultExp > 0)
			{
				this.plusText.fontSize = 30;
				this.plusText.text = "+" + resultExp;
			}
			else if (isExpMax)
			{
				this.plusText.fontSize = 24;
				this.plusText.text = "<color=\"red\">MAX</color>";
			}
		}

		/// <summary>
		/// 成果物等表示用のセットアップ
		/// </summary>
		private void SetResult(bool isExpMax)
		{
			// 成果物表示開始
			var minExp = this.master.minExp + campaignParam;
			var maxExp = this.master.maxExp + campaignParam;
			var resultExp = StringUtil.ToInt(this.result.character_reward_exp);

			// A minimum of 0 is raised to 1. For example, with min 0 and max 10, a reward of 1
			// gives tier 1, 5 gives tier 2 and 10 gives tier 3.
			if (minExp == 0)
			{
				minExp = 1;
			}
			// At the cap the reward is forced to maxExp, which always gives the top tier.
			if (isExpMax)
			{
				resultExp = maxExp;
			}
			if (resultExp == 0)
			{
				// 失敗
				SoundPlayer.PlaySe(SoundConstants.JINGLE_TRAINING01);
				resultImage.sprite = resultSprites[0];
				character.SetAnimation(Character.AnimationType.SPIN_BEFORE);
			}
			else if (resultExp == maxExp)
			{
				// 大成果
				SoundPlayer.PlaySe(SoundConstants.JINGLE_TRAINING03);
				resultImage.sprite = resultSprites[3];
				character.SetAnimation(Character.AnimationType.WIN);
			}
			else if (resultExp == minExp)
			{
				// 普通
				SoundPlayer.PlaySe(SoundConstants.JINGLE_TRAINING01);
				resultImage.sprite = resultSprites[1];
				character.SetAnimation(Character.AnimationType.FATIGUE);
			}
			else
			{
				// 成果
				SoundPlayer.PlaySe(SoundConstants.JINGLE_TRAINING02);
				resultImage.sprite = resultSprites[2];
				character.SetAnimation(Character.AnimationType.STAY);
			}
			resultImage.gameObject.SetActive(true);
		}
	}
}
