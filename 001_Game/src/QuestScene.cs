/*
 * Runs the quest screen: loading its assets and data, the one-time introduction, starting a race
 * and returning to menus. LoadAssets chains the controller setup, character bundle loading and an
 * item-change request, then, for players who have not seen the introduction, reads up to two
 * areas' clear state to pick what the introduction shows. Starting a race goes through a run
 * check, a server start request, shared RaceData and SaveData, then a scene change; tutorial
 * stages take a separate path. Server failures record a generic exception for BaseSystem unless a
 * known bad-request message is shown as a popup instead.
 */
using Base.Ui;
using Base.Util;
using Game;
using Game.Core.Net;
using Game.Sound;
using Game.Util;
using Quest;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Tutorial;
using UnityEngine.UI;

public class QuestScene : BaseMenuScene, IEscapeHandler {

	[SerializeField]
	private QuestController questController;

	[SerializeField]
	private Wipe wipe;

	[SerializeField]
	private GameObject invalid;

	[SerializeField]
	private RaceRunCheck raceRunCheck;

	[SerializeField]
	private MerchandiseItem piyoCoin;

	[SerializeField]
	private MerchandiseItem characterExp;

	[SerializeField]
	private MerchandiseItem treasureBoxItem;

	[SerializeField]
	private YesNoDialog confirmTutorialDialog;

	[SerializeField]
	ImpossibleStartDialog impossibleStart;

	[SerializeField]
	private BlurOptimized blur;

	[SerializeField]
	private GameObject blurScreen;

	[SerializeField]
	private RawImage blurImage;

	/// <summary>
	/// Set in the constructor, so GetInstance and GetBlurCamera reach the most recently created
	/// scene object.
	/// </summary>
	private static QuestScene instance = null;

	// 出発ボタンを押した時にアニメーションを止める
	[SerializeField]
	private Animator[] departureButtonAnimators;

	[SerializeField]
	private QuestProduction questProduction;

	[SerializeField]
	private TitleBarAnimationController titleBarAnimationController;
	/// <summary>
	/// Defaults used by the introduction unless SetQuestAreaResponse replaces them with server
	/// values.
	/// </summary>
	private string areaName = "毒の島";
	private string difficultyName = "ふつう";

	[SerializeField]
	private GameObject openingQuest;

	private SkeletonGraphic openingAnim;

	/// <summary>
	/// Keeps the opening animation to one play until LoadAssets clears it again.
	/// </summary>
	private bool isPlayOpenAnim;

	/// <summary>
	/// Set by StartQuest and cleared by Init; while set, OnEscape does not go back.
	/// </summary>
	private bool isStartQuest;

	private AssetLoader loader;

	/// <summary>
	/// Counts how many introduction areas came back with all stages cleared; GetIsStart treats two
	/// as finished.
	/// </summary>
	private int clearCount = 0;

	private Camera blurCamera = null;

	public QuestScene()
	{
		instance = this;
	}

	public static QuestScene GetInstance()
	{
		return instance;
	}

	public void OnClickRace()
	{
		// The departure animators stay stopped for the whole confirm flow and are restarted by a
		// declined dialog or OnClickCancle.
		for (int i = 0; i < departureButtonAnimators.Length; ++i)
		{
			departureButtonAnimators[i].enabled = false;
		}

		int stageId = questController.RaceConfirmationInfo.stageId;

		// A player at step 29 or later who picks one of the three tutorial stages is asked first;
		// answer 1 replays it without a start request, any other answer restores the animators.
		if (UserData.GetPlayerData().step >= 29 &&
			(stageId == TutorialScreen.TUTORIAL_STAGE1_ID || stageId == TutorialScreen.TUTORIAL_STAGE2_ID || stageId == TutorialScreen.TUTORIAL_STAGE3_ID))
		{
			confirmTutorialDialog.Open(o => {
				if (o == 1)
				{
					StartTutorialSecondTime(stageId,
						questController.RaceConfirmationInfo.stageNumber,
						questController.RaceConfirmationInfo.areaId);
				}
				else
				{
					for (int i = 0; i < departureButtonAnimators.Length; ++i)
					{
						departureButtonAnimators[i].enabled = true;
					}
				}
			});
		}
		else
		{
			// StartQuest is passed to the run check as a callback together with the stage's cost.
			this.raceRunCheck.Run(delegate ()
				{
					this.StartQuest(
						stageId,
						this.questController.RaceConfirmationInfo.stageNumber,
						this.questController.RaceConfirmationInfo.areaId);
				},
				this.questController.RaceConfirmationInfo.costNumber
			);
		}
	}

	public void OnClickRaceMenu()
	{
		ChangeScene(Constants.SCENE_RACE_MENU);
	}

	public void OnClickFarm()
	{
		ChangeScene(Constants.SCENE_FARM);
		// The controller is put back to area selection after the scene change is requested.
		questController.scene = QuestController.Scene.AreaSelect;
	}

	public void OnClickReturn()
	{
		// When the controller reports a scene return, leaves for the race menu; otherwise the
		// controller handles the step back.
		if (this.questController.GetIsSceneReturn())
		{
			ChangeScene(Constants.SCENE_RACE_MENU);
		}
		else
		{
			this.questController.SetReturn();
		}
	}

	public void OnClickCancle()
	{
		for (int i = 0; i < departureButtonAnimators.Length; ++i)
		{
			departureButtonAnimators[i].enabled = true;
		}
	}

	public bool OnEscape()
	{
		if (!this.IsActiveAndFront())
		{
			return false;
		}
		if (!UserData.GetPlayerData().isShowQuestProduction)
		{
			return false;
		}
		MessageBox[] messageBoxes = base.GetComponentsInChildren<MessageBox>();
		// Any open dialog, running animation, blocking tutorial state or unfinished tutorial step
		// blocks going back; these cases also restart the departure animators, unlike the two
		// checks above.
		if (UserData.GetPlayerData().step < TutorialScreen.Instance.GetStepLength() ||
			messageBoxes.Length > 0 ||
			this.raceRunCheck.isOpenWindow() ||
			(this.openingAnim != null && this.openingAnim.gameObject.GetActive()) ||
			this.questController.IsAcitveNewAreaOpen() ||
			CommonScene.GetInstance().IsActiveEffect()||
			TutorialScreen.Instance.GetIsBlock())
		{
			this.OnClickCancle();
			return false;
		}
		// Once a start request is underway, going back is refused.
		if (this.isStartQuest)
		{
			return false;
		}
		this.OnClickReturn();
		return true;
	}

	public override IEnumerator LoadAssets()
	{
		yield return base.LoadAssets();

		ThrowException();

		yield return base.StartCoroutine(questController.Init(delegate (string sceneName) {

			ChangeScene(sceneName);
		}));

		ThrowException();

		yield return base.StartCoroutine(LoadBundles());

		ThrowException();

		yield return base.StartCoroutine(QuestScenario.ConnectChangeItem());

		ThrowException();

		if (UserData.GetPlayerData().isShowQuestProduction == false && !TutorialScreen.Instance.GetIsTutorial())
		{

			int characterId = 200081;
			string characterName = "とりゴーレム";

			titleBarAnimationController.gameObject.SetActive(false);

			// Reads the first introduction area; SetQuestAreaResponse adds one to clearCount when
			// all its stages are cleared.
			yield return GetQuestAreaInfo(102006, SetQuestAreaResponse);

			ThrowException();

			// Example: if the first area is fully cleared, clearCount is 1 and the second area is
			// read; if that one is cleared too, clearCount is 2 and the introduction is skipped.
			// The difficulty name set here stays only if the second read does not call back.
			if (this.clearCount > 0)
			{
				characterId = 200071;
				characterName = "とりエンジェル";
				difficultyName = this.questController.GetDifficultyName("3");
				yield return GetQuestAreaInfo(103006, SetQuestAreaResponse);

				ThrowException();
			}

			//----------
			//クエスト説明
			//----------
			if (this.clearCount < 2)
			{
				// Menu animation is held back while the introduction plays and restored in its
				// close callback, which also marks it seen and plays the opening animation.
				CommonMenuScene.IsNeedsAnimation = false;
				yield return base.StartCoroutine(questProduction.Show(difficultyName, areaName, characterId, characterName,
				delegate {
					CommonMenuScene.IsNeedsAnimation = true;
					UserData.GetPlayerData().isShowQuestProduction = true;
					StartCoroutine(PlayOpenAnim(delegate {
						CommonMenuScene.PlayInMenuAnim();
						titleBarAnimationController.gameObject.SetActive(true);
						titleBarAnimationController.SetTitleAnimState(true);
						this.questController.OnShow();
					}));
				}, 1.5f));
			}
			else
			{
				// With both areas cleared the introduction is marked seen without being shown.
				titleBarAnimationController.gameObject.SetActive(true);
				UserData.GetPlayerData().isShowQuestProduction = true;
			}
		}

		// Cleared so the opening animation can play again the next time PlayOpenAnim runs.
		isPlayOpenAnim = false;
		//アセットの準備ができてから表示する
		questController.Setup();
		SoundPlayer.PlayBgm(SoundConstants.BGM_RACE02);
	}

	private IEnumerator LoadBundles()
	{
		loader = new AssetLoader();
		// A set keeps each appearance id once even when a character sits in several teams.
		var ids = new HashSet<int>();
		foreach (var team in UserData.GetPlayerData().team)
		{
			foreach (var character in team.characterList)
			{
				ids.Add(character.GetAppearanceId());
			}
		}

		foreach (var id in ids)
		{
			loader.AddCharacterRequest(id);
		}
		// The loader is kept in a field so Dispose can release what it loaded.
		yield return base.StartCoroutine(loader.Load());
	}

	public override IEnumerator ActiveEffect()
	{
		yield return base.ActiveEffect();

		// The opening animation waits while the introduction is still pending.
		if (GetIsStart())
		{
			yield return base.StartCoroutine(PlayOpenAnim());
		}

	}

	public override IEnumerator InactiveEffect()
	{
		//デフォルトのエフェクトからブラー無効にする
		SetActiveBlur(false);

		// Blur is turned off before the base effect, and the base enumerator is returned as is
		// rather than wrapped.
		return base.InactiveEffect();
	}

	public override void OnShow()
	{
		base.OnShow();

		//QuestProductionが表示されているときはスルー
		if (GetIsStart())
		{
			this.questController.OnShow();
		}
	}

	public override void OnActivate()
	{
		base.OnActivate();

		this.questController.OnActivate();
	}

	private IEnumerator OpeningRoutine()
	{
		openingQuest.SetActive(true);

		// Plays the animation named animation once on track 0 and waits its full duration before
		// hiding the object; openingAnim must already be set, as PlayOpenAnim does.
		openingAnim.AnimationState.ClearTracks();
		openingAnim.AnimationState.SetAnimation(0, "animation", false);
		float animationTime =
			openingAnim.AnimationState.Data.SkeletonData.FindAnimation("animation").Duration;
		yield return new WaitForSeconds(animationTime);

		openingQuest.SetActive(false);
	}

	private void OnEnable()
	{
		this.raceRunCheck.Reset();
	}

	public override void Init()
	{
		base.Init();
		// Clearing the flag allows a new race start and lets OnEscape go back again.
		this.isStartQuest = false;
		TickerController.SetTickerMessage(TickerMaster.SCREEN_RACE_TOUR);
	}

	private void SetRaceData(QuestStartResponse response)
	{
		// Copies the confirmation info, current area number and difficulty into the shared
		// RaceData.
		Quest.RaceConfirmation.Info raceConfirmationInfo = questController.RaceConfirmationInfo;
		Quest.Area nowArea = questController.NowArea;

		RaceData raceData = UserData.GetRaceData();
		raceData.SetStageResponse(response);
		raceData.type = GameController.NetworkType.SINGLE;
		raceData.areaName = raceConfirmationInfo.areaName;
		raceData.stageName = raceConfirmationInfo.stageName;
		raceData.conditionName = raceConfirmationInfo.clearCondition;
		raceData.color = raceConfirmationInfo.areaColor;
		raceData.areaId = raceConfirmationInfo.areaId;
		raceData.areaNum = nowArea.Num;
		raceData.stageId = raceConfirmationInfo.stageId;
		raceData.difficulty = questController.NowDifficulty;
		raceData.gold = raceConfirmationInfo.gold;
		raceData.silver = raceConfirmationInfo.silver;
		raceData.copper = raceConfirmationInfo.copper;
		raceData.isStaminaZeroCampaign = raceConfirmationInfo.isCampaign;
	}

	private void SetRaceDataTutorial(QuestDetailResponse response)
	{
		Quest.RaceConfirmation.Info raceConfirmationInfo = questController.RaceConfirmationInfo;
		Quest.Area nowArea = questController.NowArea;

		RaceData raceData = UserData.GetRaceData();
		// Same copy as SetRaceData but from a detail response, and without the campaign flag.
		raceData.SetTutorialStageResponse(response);
		raceData.type = GameController.NetworkType.SINGLE;
		raceData.areaName = raceConfirmationInfo.areaName;
		raceData.stageName = raceConfirmationInfo.stageName;
		raceData.conditionName = raceConfirmationInfo.clearCondition;
		raceData.color = raceConfirmationInfo.areaColor;
		raceData.areaId = raceConfirmationInfo.areaId;
		raceData.areaNum = nowArea.Num;
		raceData.difficulty = questController.NowDifficulty;
		raceData.stageId = raceConfirmationInfo.stageId;
		raceData.gold = raceConfirmationInfo.gold;
		raceData.silver = raceConfirmationInfo.silver;
		raceData.copper = raceConfirmationInfo.copper;
	}

	public override void Dispose()
	{
		base.Dispose();

		// Frees the texture made by the last blur capture.
		Destroy(blurImage.texture);

		if (loader != null)
		{
			loader.Dispose();
		}
		loader = null;
	}

	private IEnumerator PlayOpenAnim(Action onClose = null)
	{
		// The animation plays only once until isPlayOpenAnim is cleared, but the route effect and
		// onClose run on every call.
		if (!isPlayOpenAnim)
		{
			openingAnim = openingQuest.GetComponentInChildren<SkeletonGraphic>();
			yield return OpeningRoutine();
			isPlayOpenAnim = true;
		}
		questController.SetRoutesEffect();

		if (onClose != null)
		{
			onClose();
		}
	}

	private void SetQuestAreaResponse(QuestAreaResponse questAreaResponse) {
		areaName = questAreaResponse.area.name;
		difficultyName = questController.GetDifficultyName(questAreaResponse.area.difficulty);

		//ーーーーーー
		//クリア回数取る
		//ーーーーーー
		bool isClear = true;
		// An empty stage list leaves isClear true and still counts as cleared.
		for (int j = 0; j < questAreaResponse.stages.Length; j++)
		{
			if (questAreaResponse.stages[j].flg_clear == "0")
			{
				isClear = false;
			}
		}
		if (isClear)
		{
			this.clearCount++;
		}
	}

	private IEnumerator GetQuestAreaInfo(int areaId = 0, Action<QuestAreaResponse> onComplete = null)
	{
		QuestAreaConnection connection;

		// An area id of 0 uses the connection without an area argument.
		if (areaId == 0)
		{
			connection = new QuestAreaConnection();
		}
		else
		{
			connection = new QuestAreaConnection(areaId);
		}
		connection.Connect(isLoading: true);

		while (!connection.isDone)
		{
			yield return null;
		}

		QuestAreaResponse response = connection.GetResponse();
		if (String.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
		{
			if (onComplete != null)
			{
				onComplete(response);
			}
		}
		else if (connection.responseCode == HttpStatus.BAD_REQUEST && response.message == "cant play this area")
		{
			// A bad request saying the area cannot be played ends quietly, with no callback and no
			// exception.
			yield break;
		}
		else
		{
			if (BaseSystem.GetException() == null)
			{
				BaseSystem.SetException(new Exception());
			}
		}
	}

	private bool GetIsStart()
	{
		// True when the introduction is seen, both introduction areas are cleared, or the tutorial
		// is running.
		return UserData.GetPlayerData().isShowQuestProduction || this.clearCount >= 2 || TutorialScreen.Instance.GetIsTutorial();
	}

	private void StartQuest(int stageId, int stageNumber, int areaId)
	{
		//再度のクリックを抑制
		isStartQuest = true;

		base.StartCoroutine(ConnectStartQuest(stageId, stageNumber, areaId));
	}

	private void SetBoostItemKpi(int piyoCoinId, int characterExpId, int treasureBoxItemId)
	{
		string boostItemId = string.Empty;
		// Later ids overwrite earlier ones, so at most one event is sent, preferring the treasure
		// box, then character exp, then coin. Example: coin 5 and treasure box 9 both set gives
		// "9".
		if (piyoCoinId != 0)
		{
			boostItemId = piyoCoinId.ToString();
		}
		if (characterExpId != 0)
		{
			boostItemId = characterExpId.ToString();
		}
		if (treasureBoxItemId != 0)
		{
			boostItemId = treasureBoxItemId.ToString();
		}
		if (!string.IsNullOrEmpty(boostItemId))
		{
			StartCoroutine(Analytics.TrackEvent(Analytics.RACE_ITEM, boostItemId, 1));
		}
	}

	private IEnumerator ConnectStartQuest(int stageId, int stageNumber, int areaId)
	{
		int unitNo = UserData.GetPlayerData().selectTeamId;
		// Each boost item is sent by id only while it is in the set; otherwise 0 is sent.
		int piyoCoinId = this.piyoCoin.GetIsInSet() ? this.piyoCoin.Id : 0;
		int characterExpId = this.characterExp.GetIsInSet() ? this.characterExp.Id : 0;
		int treasureBoxItemId = this.treasureBoxItem.GetIsInSet() ? this.treasureBoxItem.Id : 0;

		QuestStartConnection connection = new QuestStartConnection(stageId, unitNo, piyoCoinId, characterExpId, treasureBoxItemId);
		connection.Connect(isLoading: true);

		while (!connection.isDone)
		{
			yield return null;
		}

		if (String.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
		{
			//レースデータ取得処理
			QuestStartResponse response = connection.GetResponse();
			MasterData.GetInstance().SetStageMaster(response);
			StartCoroutine(Analytics.TrackEvent(Analytics.RACE_SINGLE, response.stage.id, 1));

			//ブーストアイテム使用分を減らす
			if (response.unit.item != null)
			{
				// The local count is set to the returned item_num minus one; for example 3 becomes
				// 2.
				UserData.GetRaceData().myItemId = StringUtil.ToInt(response.unit.item.item_id);
				PlayerData.SetRaceItemCount(StringUtil.ToInt(response.unit.item.item_id), StringUtil.ToInt(response.unit.item.item_num) - 1);
				StartCoroutine(Analytics.TrackEvent(Analytics.RACE_ITEM, UserData.GetRaceData().myItemId.ToString(), 1));
			}
			else
			{
				UserData.GetRaceData().myItemId = 0;
			}

			//結果表示用データのセット
			SetRaceData(response);

			//試験的KPI取得
			SetBoostItemKpi(piyoCoinId, characterExpId, treasureBoxItemId);

			// Stage and area are saved to SaveData, persisted, then mirrored onto PlayerData.
			SaveData saveData = SaveData.GetInstance();
			saveData.questNowStage = stageNumber;
			saveData.questNowAreaId = areaId;
			saveData.Save();

			PlayerData playerData = UserData.GetPlayerData();
			playerData.questNowStage = saveData.questNowStage;
			playerData.questNowAreaId = saveData.questNowAreaId;

			//チュートリアル中レース開始時に２つ目以降の発声を行う
			switch (UserData.GetPlayerData().step) {
			// At steps 4, 7 and 10 the scene change is handed to TutorialScreen.AddStep as a
			// callback instead of running directly.
			case 4:
			case 7:
			case 10:
				TutorialScreen.Instance.AddStep(delegate {
					this.ChangeScene(Constants.SCENE_RACE, isUnload: true);
				}, true);
				break;
			default:
				this.ChangeScene(Constants.SCENE_RACE, isUnload: true);
				break;
			}
		}
		else if (connection.responseCode == HttpStatus.BAD_REQUEST)
		{
			// Known bad-request messages show their own popups; any other message records a
			// generic exception.
			switch (connection.GetResponse().message)
			{
				case "dont met conditions":
					{
						impossibleStart.Setup(questController.RaceConfirmationInfo.leavingConditions);
						impossibleStart.gameObject.SetActive(true);
						SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
						break;
					}
				case "cant play this area":
					{
						SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
						this.raceRunCheck.openEndPeriod();
						break;
					}
				default:
					{
						if (BaseSystem.GetException() == null)
						{
							BaseSystem.SetException(new Exception());
						}
						break;
					}
			}
		}
		else
		{
			if (BaseSystem.GetException() == null)
			{
				BaseSystem.SetException(new Exception());
			}
		}
		// Runs on every path: after success, handled bad requests and failures alike.
		BaseSystem.HandlingException();
	}

	private void StartTutorialSecondTime(int stageId, int stageNumber, int areaId)
	{
		base.StartCoroutine(ConnectStartTutorialSecondTime(stageId, stageNumber, areaId));
	}

	private IEnumerator ConnectStartTutorialSecondTime(int stageId, int stageNumber, int areaId)
	{
		// Replays a tutorial stage from a detail request: no boost items, no item in use, and
		// PlayerData's quest fields are not updated, unlike ConnectStartQuest.
		QuestDetailConnection connection = new QuestDetailConnection(stageId);
		connection.Connect(isLoading: true);

		while (!connection.isDone)
		{
            yield return null;
        }

		if (String.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
        {
			//レースデータ取得処理
			QuestDetailResponse response = connection.GetResponse();
			MasterData.GetInstance().SetStageMasterTutorial(response);

			//”なし”状態を入れる
			UserData.GetRaceData().myItemId = 0;

			//結果表示用データのセット
			SetRaceDataTutorial(response);
			
			SaveData saveData = SaveData.GetInstance();
			saveData.questNowStage = stageNumber;
			saveData.questNowAreaId = areaId;
			saveData.Save();

			this.ChangeScene(Constants.SCENE_RACE, isUnload: true);
		}
		else
		{
			if (BaseSystem.GetException() == null)
			{
				BaseSystem.SetException(new Exception());
			}
		}
		BaseSystem.HandlingException();
	}

	public void SetActiveBlur(bool b)
	{
		if (b)
		{
			//古いテクスチャは解放する
			if (blurImage.texture != null)
			{
				// Destroying the previous capture before taking a new one stops textures piling up
				// on repeated calls; turning blur off keeps the texture until the next capture or
				// Dispose.
				Destroy(blurImage.texture);
			}

			blurImage.texture = ScreenUtil.CaptureScreen(blur, GetBlurCamera());
		}
		blurScreen.SetActive(b);
	}

	public static Camera GetBlurCamera()
	{
		// The blur camera is looked up once from the blur component and cached on the current
		// instance.
		if (instance.blurCamera == null)
		{
			instance.blurCamera = instance.blur.GetComponent<Camera>();
		}
		return instance.blurCamera;
	}

}
