/*
 * Drives the training panel for one character. It lets the player pick one of three courses, shows
 * each course's time, exp range, coin cost and early-return diamond price, starts or ends
 * training, and handles completion. Setup stores the character. Refresh works out the training
 * count limit, whether exp is full and whether a course is running, then SetMode fills the panel
 * for the current course kind. Once set up, Update checks each frame whether a running course has
 * ended and updates the countdown and return price. While no course is running, it instead
 * re-evaluates which time-limited campaign applies. When training ends, FinishTraining clears the
 * set-up flag to pause these checks, runs the static ConnectEndTraining, and sets up again with
 * fresh data.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

using Base.Util;
using Game.Core.Net;
using Game.Core.Data;
using Game.Util;

namespace Farm
{

/// <summary>
/// 訓練情報ペイン
/// </summary>
public class TrainingInfoPane : MonoBehaviour
{
	/* ref start */
	[SerializeField] FarmScene farmScene;
	[SerializeField] DialogManager dialogManager;
	/* ref end */

	/* param start */
	[SerializeField] Text trainingCountText;
	[SerializeField] GameObject trainingMaxMessage;
	[SerializeField] GameObject expMaxMessage; // 経験値がいっぱいの場合は、訓練が開始できない
	[SerializeField] Image trainingBgImage;
	[SerializeField] Text trainingTimeLabel;
	[SerializeField] Text trainingTimeText;
	[SerializeField] Text trainingExpText;
	[SerializeField] Text trainingCoinText;
	[SerializeField] Text returnDiamondText;
	[SerializeField] Image trainingImage;
	[SerializeField] Button startButton;
	[SerializeField] Button startFreeButton;
	[SerializeField] Button returnButton;
	[SerializeField] Image campaignImage;

	/// <summary>
	/// The three course buttons, highlights and colors are all indexed by (kind - 1) % 3.
	/// </summary>
	[SerializeField] Button[] trainingButtons = new Button[3];
	[SerializeField] GameObject[] trainingActives = new GameObject[3];
	[SerializeField] Color[] trainingColors = new Color[3];

	bool setuped;
	CharacterData characterData;
	TrainingCourseMaster master;
	/// <summary>
	/// Refresh resets this to VERY_FAST unless the tutorial or a running course dictates another
	/// kind. OnClickCourse sets it from the button.
	/// </summary>
	TrainingCourseMaster.Kind mode = TrainingCourseMaster.Kind.VERY_FAST;
	bool isTraining;

	private CampaignMaster.CampaignType campaignType;
	/// <summary>
	/// Effect value of the last matched campaign, e.g. seconds cut from the course time under
	/// TRAINING_SHORTENING. It is also passed to the return and finish dialogs.
	/// </summary>
	public int campaignParam;

	/// <summary>
	/// Captured from the exp text on the first SetMode call, so text not in a campaign can return
	/// to it.
	/// </summary>
	Color? defaultTextColor;
	/// <summary>
	/// Campaign label path for the running course, set in Refresh and handed to the return and
	/// finish dialogs.
	/// </summary>
	private string imagePath;
	/* param end */

	void Start() {
	}

	void Update() {
		// Nothing runs before Setup, or while an end-of-training request clears the flag.
		if (!setuped) return;

		CheckFinishTraining();
		UpdateRemaining();

		// キャンペーン表記
		if (!isTraining) {
			// Only idle panels use the time-limited master campaigns. A running course keeps the
			// campaign found by CheckCampaignMode.
			UpdateCampaign(master);
		}
	}

	public void Setup(CharacterData data) {
		this.characterData = data;
		Refresh();
		setuped = true;
	}

	public void Refresh() {
		int limit = UserData.GetPlayerData().trainingLimit;
		int count = CharacterUtil.GetTrainingCount();
		bool isMax = count >= limit;
		// Exp is full once it covers every remaining level, e.g. max level 50, level 48 and 1000
		// exp per level needs 2000 exp.
		bool isExpMax = characterData.exp >= (characterData.master.levelMax - characterData.level) * characterData.master.expPerLevel;
		isTraining = (characterData.trainingCourseId > 0);

		string countText = count.ToString();
		if (isMax) {
			countText = string.Format("<color=\"red\">{0}</color>", countText);
		}
		trainingCountText.text = countText + "/" + limit;
		// Both warnings show only when no course is running.
		trainingMaxMessage.gameObject.SetActive(isMax && !isTraining);
		expMaxMessage.gameObject.SetActive(isExpMax && !isTraining); // 経験値がいっぱいの場合は、訓練が開始できない
		trainingImage.gameObject.SetActive(isTraining);

		// model
		mode = TrainingCourseMaster.Kind.VERY_FAST;
		// The tutorial takes priority over a running course when picking the kind.
		if (farmScene.FarmScenario.GetIsFarmTutorial()) {
			mode = TrainingCourseMaster.Kind.TUTORIAL;
		} else if (isTraining) {
			master = MasterData.GetInstance().trainingCourseMaster[characterData.trainingCourseId];
			mode = master.kind;
		}

		SetMode(mode);

		// 訓練終了用画像
		if (isTraining) {
			// Recomputed only while training. Otherwise imagePath keeps its earlier value.
			TrainingCourseMaster kindTypeMaster = TrainingCourseMaster.Get(mode);
			imagePath = CampaignImagePath(kindTypeMaster, characterData);
		}

	}

	private void CheckFinishTraining() {
		if (!isTraining) {
			return;
		}

		// The scene decides whether finish checks may run at this moment.
		if (!farmScene.CanCheckFinishTraining()) {
			return;
		}

		// Finishes once server time reaches or passes the end time.
		if (characterData.trainingEndTime > ServerDateTime.Now) {
			return;
		}

		FinishTraining();
	}

	private void UpdateRemaining() {
		if (!isTraining) {
			return;
		}
		SetTrainingRemaining();
		// The return price depends on time left, so it is recomputed every frame.
		SetReturnDiamond(CharacterUtil.GetReturnDiamond(master, characterData.trainingEndTime));
	}

	private void SetMode(TrainingCourseMaster.Kind mode) {
		master = TrainingCourseMaster.Get(mode);
		// Recomputed here because OnClickCourse reaches SetMode without going through Refresh.
		isTraining = characterData.trainingCourseId > 0;

		CheckCampaignMode(master);

		if (defaultTextColor == null) defaultTextColor = trainingExpText.color;

		for (int i = 0; i < trainingActives.Length; ++i) {
			Button button = trainingButtons[i];
			// Kinds map to slots by (kind - 1) % 3, e.g. kind 1 selects slot 0, and a value of 4
			// would wrap back to slot 0.
			bool isActive = (i == ((int)mode - 1) % 3);
			trainingActives[i].SetActive(isActive);
			// While training every course button is disabled. Otherwise only the selected one is.
			button.interactable = !isTraining && !isActive;

			ColorBlock block = button.colors;
			// The selected button's disabled tint stays white so it reads as chosen, while other
			// disabled buttons turn grey.
			block.disabledColor = isActive ? Color.white : Color.gray;
			button.colors = block;
		}

		trainingBgImage.color = trainingColors[((int)mode - 1) % 3];

		bool isCampaign = campaignType == CampaignMaster.CampaignType.TRAINING_SHORTENING;

		if (isTraining) {
			// Writes course time, exp and coin text. The call that follows then replaces the label
			// and time with the live countdown.
			SetCampaignParam(isCampaign);
			trainingTimeLabel.text = "残り時間";
			SetTrainingRemaining();
		}

		// Shows the full course price. While training, UpdateRemaining replaces it each frame with
		// the price for the time left.
		SetReturnDiamond(master.diamond);

		// A course costing zero coins shows the free start button instead.
		startButton.gameObject.SetActive(!isTraining && master.coin > 0);
		startFreeButton.gameObject.SetActive(!isTraining && master.coin == 0);
		returnButton.gameObject.SetActive(isTraining);
	}

	private void SetTrainingRemaining() {
		TimeSpan remaining = characterData.trainingEndTime - ServerDateTime.Now;
		if (remaining < TimeSpan.Zero) remaining = TimeSpan.Zero;
		// Formats the span as a time of day, so only spans under 24 hours read correctly, e.g. 1 h
		// 5 min 3 s shows 01:05:03.
		trainingTimeText.text = "あと " + new DateTime(0).Add(remaining).ToString("HH:mm:ss");
	}

	private void SetReturnDiamond(long diamond) {
		returnDiamondText.text = diamond.ToString();
		// Red when the player holds fewer diamonds than the price.
		if (UserData.GetPlayerData().diamond < diamond) {
			returnDiamondText.text = "<color=\"red\">" + returnDiamondText.text + "</color>";
		}
	}

	public bool IsShortageCoin() {
		return UserData.GetPlayerData().coin < master.coin;
	}

	public bool IsShortageDiamond() {
		return UserData.GetPlayerData().diamond < CharacterUtil.GetReturnDiamond(master, characterData.trainingEndTime);
	}

	/// <summary>
	/// For a running course, it takes the first campaign in the character's own course data whose
	/// string target ids, converted with StringUtil.ToInt, include this course id. It uses that
	/// campaign's kind, label path and effect value. When no course is running, the campaign is
	/// just cleared.
	/// </summary>
	private void CheckCampaignMode(TrainingCourseMaster master) {

		campaignImage.gameObject.SetActive(false);
		campaignType = CampaignMaster.CampaignType.NONE;

		bool isCampaign = false;
		string imagePath = string.Empty;

		if (isTraining) {
			for (int i=0;i<characterData.trainingCourse.campaigns.Count;i++){
				string[] targetIds = characterData.trainingCourse.campaigns[i].target_ids;
				for (int j=0;j<targetIds.Length;j++){
					if (StringUtil.ToInt(targetIds[j]) == master.id) {
						campaignType = (CampaignMaster.CampaignType)StringUtil.ToInt(characterData.trainingCourse.campaigns[i].kind);
						imagePath = characterData.trainingCourse.campaigns[i].image_path;
						campaignParam = StringUtil.ToInt(characterData.trainingCourse.campaigns[i].effect_value);
						isCampaign = true;
						break;
					}
				}
				if (isCampaign){
					break;
				}
			}
		}

		if (campaignType != CampaignMaster.CampaignType.NONE ) {
			campaignImage.gameObject.SetActive(true);

			campaignImage.GetComponent<Image>().sprite = Game.Core.Data.AssetData.GetCampaignLabel(imagePath);
		}
	}

	/// <summary>
	/// For the shown course, picks the first campaign in its master list that targets this course
	/// and is strictly within its start and end time by server time. Missing or unparsable times
	/// never match. The result sets the label and, through SetCampaignParam, the time, exp and coin
	/// text.
	/// </summary>
	private void UpdateCampaign(TrainingCourseMaster master) {

		campaignImage.gameObject.SetActive(false);
		campaignType  = CampaignMaster.CampaignType.NONE;

		var campaigns = master.campaigns;
		bool isCampaign = false;
		string imagePath = string.Empty;
		DateTime now = ServerDateTime.Now;

		for (int i=0;i<campaigns.Count; i++){
			for (int j=0;j<campaigns[i].targetIds.Count;j++){
				DateTime? startOn = ServerDateTime.ToDateTime(campaigns[i].startOn);
				DateTime? endOn = ServerDateTime.ToDateTime(campaigns[i].endOn);
				bool isTime = ( startOn != null && startOn < now && endOn != null && endOn > now );
				if (campaigns[i].targetIds[j] == master.id && isTime) {
					campaignType  = campaigns[i].kind;
					imagePath = campaigns[i].imagePath;
					campaignParam = campaigns[i].effectValue;					
					isCampaign = true;
					break;
				}
			}
			if (isCampaign){
				break;
			}
		}

		if (campaignType != CampaignMaster.CampaignType.NONE ) {
			campaignImage.gameObject.SetActive(true);
			campaignImage.GetComponent<Image>().sprite = Game.Core.Data.AssetData.GetCampaignLabel(imagePath);
		}

		bool isCampaignParams = campaignType == CampaignMaster.CampaignType.TRAINING_SHORTENING;
		SetCampaignParam(isCampaignParams);
	}

	/// <summary>
	/// Time shortening subtracts campaignParam seconds, with a floor of one second, e.g. 3600 minus
	/// 600 shows 00:50:00 and 300 minus 600 shows 00:00:01. TRAINING_SUCCESS shows only the maximum
	/// exp, and TRAINING_EXP_BONUS appends +campaignParam after the range.
	/// </summary>
	private void SetCampaignParam(bool isCampaign) {
		trainingTimeLabel.text = "所要時間";
		long time = master.time;
		if (isCampaign) {
			time = master.time - campaignParam;
			if (time <= 0) {
				time = 1;
			}
		}
		trainingTimeText.text = new DateTime(0).AddSeconds(time).ToString("HH:mm:ss");
		trainingTimeText.color = isCampaign ? Game.Constants.CAMPAIGN_BONUS_COLOR : defaultTextColor.GetValueOrDefault();

		if (campaignType == CampaignMaster.CampaignType.TRAINING_SUCCESS) {
			trainingExpText.text = string.Format("{0}", master.maxExp);
			trainingExpText.color = Game.Constants.CAMPAIGN_BONUS_COLOR;
		} else {
			trainingExpText.text = string.Format("{0}～{1}", master.minExp, master.maxExp);
			trainingExpText.color = defaultTextColor.GetValueOrDefault();
			if (campaignType == CampaignMaster.CampaignType.TRAINING_EXP_BONUS) {
				trainingExpText.text += string.Format("<color=\"{0}\"> +{1}</color>", Game.Constants.CAMPAIGN_BONUS_COLOR_NAME, campaignParam);			
			}

		}
		trainingCoinText.text = master.coin.ToString();
		if (UserData.GetPlayerData().coin < master.coin) {
			trainingCoinText.text = "<color=\"red\">" + trainingCoinText.text + "</color>";
		}
	}

	public void OnClickCourse(int mode) {
		// The int comes from the button event and is cast straight to a course kind.
		this.mode = (TrainingCourseMaster.Kind)mode;
		SetMode(this.mode);
	}

	public void OnClickStart() {
		// Only coins are checked here before the confirm dialog opens.
		if (UserData.GetPlayerData().coin < master.coin) {
			dialogManager.OpenErrorMessage(ErrorMessage.Title.TRAINING, ErrorMessage.ERROR_COIN);
			return;
		}
		dialogManager.OpenTrainingConfirmDialog(characterData, master);
	}

	public void OnClickReturn() {
		// The price depends on the time left, so it is computed when the button is tapped.
		int diamond = CharacterUtil.GetReturnDiamond(master, characterData.trainingEndTime);
		if (UserData.GetPlayerData().diamond < diamond) {
			dialogManager.OpenErrorMessage(ErrorMessage.Title.TRAINING_RETURN, ErrorMessage.ERROR_DIAMOND);
			return;
		}

		TrainingCourseMaster kindTypeMaster =  MasterData.GetInstance().trainingCourseMaster[characterData.trainingCourseId];

		dialogManager.OpenTrainingReturnDialog(imagePath, master, characterData, campaignParam);
	}

	/// <summary>
	/// Returns the label path of the first campaign in the character's course data that targets
	/// master's id, or an empty string when none matches.
	/// </summary>
	public static string CampaignImagePath(TrainingCourseMaster master, CharacterData characterData) {
		bool isCampaign = false;
		CampaignMaster.CampaignType campaignType = CampaignMaster.CampaignType.NONE;
		CharacterData chara = characterData;
		string imagePath = string.Empty;

		if (chara.trainingCourse.campaigns.Count < 0) {
			return imagePath;
		}

		for (int i=0;i<chara.trainingCourse.campaigns.Count;i++){
			string[] targetIds = chara.trainingCourse.campaigns[i].target_ids;
			for (int j=0;j<targetIds.Length;j++){
				if (StringUtil.ToInt(targetIds[j]) == master.id) {
					campaignType = (CampaignMaster.CampaignType)StringUtil.ToInt(characterData.trainingCourse.campaigns[i].kind);
					imagePath = characterData.trainingCourse.campaigns[i].image_path;
					isCampaign = true;
					break;
				}
			}
			if (isCampaign){
				break;
			}
		}

		if (campaignType == CampaignMaster.CampaignType.TRAINING_EXP_BONUS ||
			campaignType == CampaignMaster.CampaignType.TRAINING_SHORTENING ||
			campaignType == CampaignMaster.CampaignType.TRAINING_SUCCESS)
		{
			return imagePath;
		}

		return imagePath;

	}


	/* 訓練終了処理 start */
	private void FinishTraining() {
		setuped = false; // 通信を行っている間は別の画面での訓練終了表示を行わない。
		// Started on the scene object, so the routine is tied to FarmScene rather than this pane
		// being active.
		farmScene.StartCoroutine(FinishTrainigRoutine());
	}

	private IEnumerator FinishTrainigRoutine() {
		// 訓練終了
		yield return ConnectEndTraining(characterData, imagePath, campaignParam);

		// 失敗時
		if (BaseSystem.GetException() != null) {
			// setuped stays false, so Update stays idle until Setup is called again.
			BaseSystem.HandlingException();
			yield break;
		}

		// 新しいキャラクターデータを取得してUIを更新
		CharacterData newData = PlayerData.GetCharacterData(characterData.id);
		Setup(newData);
		farmScene.Refresh();
	}

	/// <summary>
	/// Captures the character's exp, posts the end-training call and stores the returned character.
	/// It then opens the finish dialog with that earlier exp and waits until the dialog object is
	/// inactive. On failure it only records an exception and leaves handling to the caller.
	/// </summary>
	public static IEnumerator ConnectEndTraining(CharacterData characterData, string imagePath, int campaignParam) {
		int prevExp = PlayerData.GetCharacterData(characterData.id).exp;
		TrainingCourseMaster master = MasterData.GetInstance().trainingCourseMaster[characterData.trainingCourseId];
		TrainingEndConnection con = new TrainingEndConnection(characterData.id.ToString());
		con.Connect(true);
		while (!con.isDone) {
			yield return null;
		}

		if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
			TrainingEndResponse response = con.GetResponse();
			UserData.GetPlayerData().SetCharacterResponse(response.character);

			var pair = FarmScene.OpenTrainingFinishDialog(imagePath, prevExp, characterData, master, response.training_result, campaignParam);

			// Without a dialog there is nothing to wait for.
			if (pair == null) {
				yield break;
			}

			// Polls once per frame until the dialog's object is deactivated.
			while (pair.gameObject.activeSelf) {
				yield return null;
			}

		} else {
			// Records a generic exception when none is pending, so the caller's GetException check
			// sees the failure.
			if (BaseSystem.GetException() == null) {
				BaseSystem.SetException(new Exception());
			}
		}
	}
	/* 訓練終了処理 end */

}

} // end namespace
