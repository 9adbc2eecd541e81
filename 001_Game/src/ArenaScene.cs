/*
 * Runs the arena lobby screen. While loading, it fetches arena data from the server, preloads
 * character and icon bundles, then connects to Photon and joins the "Arena" lobby. When the screen
 * shows, dialogs run in a fixed chain: the reward dialog, the coin animation and trophy reset, a
 * rank animation, and the rank transition dialog. The chain ends in CheckDirectJoinRoom, which may
 * enter a room by a stored id. A private screenState chooses which canvases are shown and what the
 * return button and escape key do, and a static instance lets other classes reach the menu, lobby
 * and tap blocker while the scene exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Arena;
using Game;
using Game.Sound;
using Game.Util;
using Game.Core.Net;
using Quest;
using Tutorial;
using Base.Ui;

/// <summary>
/// Implements IEscapeHandler, so the back key is routed to OnEscape.
/// </summary>
public class ArenaScene : BaseMenuScene , IEscapeHandler
{
	/// <summary>
	/// Set at the start of LoadAssets and cleared in Dispose; the static accessors below return
	/// null, false or do nothing while it is unset.
	/// </summary>
	static ArenaScene instance = null;

	enum ScreenState
	{
		MAIN_MENU,
		MATCHING,
		INPUT_ROOMID
	}

	/// <summary>
	/// Read by the return button, the escape key, the room id dialog close and IsMatching; each
	/// switch of canvases sets it to match.
	/// </summary>
	ScreenState screenState;

	[SerializeField] GameObject MenuCanvas;
	[SerializeField] GameObject TeamCanvas;
	[SerializeField] GameObject TableCanvas;
	[SerializeField] GameObject MatchingCanvas;
	[SerializeField] UnityStandardAssets.ImageEffects.BlurOptimized blur;
	[SerializeField] GameObject blurScreen;
	[SerializeField] UnityEngine.UI.RawImage blurImage;
	[SerializeField] GameObject InputRoomIdCanvas;
	[SerializeField] GameObject StampCanvas;
	[SerializeField] GameObject VsCanvas;
	[SerializeField] GameObject followList;

	[SerializeField] Arena.MainMenu mainMenu;
	[SerializeField] GameObject returnButton;
	[SerializeField] Quest.TeamConfirmation teamConfirmation;
	[SerializeField] Quest.QuestFarmScene questFarmScene;
	[SerializeField] MatchingLobby matchingLobby;
	[SerializeField] InputRoomId inputRoomId;
	[SerializeField] Arena.ItemCount itemCount;
	[SerializeField] GameObject trainingDialog;
	public MessageBox notFoundRoomDialog;
	public MessageBox errorRoomDialog;
	[SerializeField] MessageBox connectErrorDialog;
	[SerializeField] Arena.RankUpDialog rankUpDialog;
	[SerializeField] Arena.GetRewardDialog getRewardDialog;
	[SerializeField] Arena.TrophyResetDialog trophyResetDialog;
	[SerializeField] RewardWarning rewardWarning;
	[SerializeField] MessageBox arenaClosedDialog;
	[SerializeField] MessageBox arenaOverTimeDialog;
	[SerializeField] GameObject ArenaInfo;
	[SerializeField] GameObject tapBlocker;

	/// <summary>
	/// Filled by the Photon room list callback and searched by IsStartRace; it stays null until the
	/// first update arrives.
	/// </summary>
	[System.NonSerialized] public RoomInfo[] roomInfos;
	[System.NonSerialized] public TypedLobby arenaLobby;
	/// <summary>
	/// Seconds left until the reward count recovers; Update counts it down and asks the main menu
	/// to recover once it crosses zero.
	/// </summary>
	[System.NonSerialized] public float rewardCountRemain;
	/// <summary>
	/// Set in Dispose when leaving without a race; while it is true, the disconnect callbacks leave
	/// firstConnect alone, so Update does not reconnect.
	/// </summary>
	[System.NonSerialized] public bool isRemove;
	/// <summary>
	/// Reset to false on load; Dispose forces a Photon disconnect only while it is false.
	/// </summary>
	[System.NonSerialized] public bool isReadyRace;
	[System.NonSerialized] public bool isConnectingChangeTeam;
	[System.NonSerialized] public bool isConnectingChangeLeader;
	[System.NonSerialized] public bool isConnectingSwapChara;
	

	// Teaming
	[SerializeField] ArenaQuestTeamingPanel teamingPanel;
	[SerializeField] Quest.QuestRaceItemWindow raceItemWindow;
	[SerializeField] ArenaQuestTeamTab questTeamTab;
	[SerializeField] GameObject titleTeam;
	[SerializeField] GameObject titleItem;

	// コイン獲得演出
	[SerializeField] GameObject compRewardObject;
	[SerializeField] UnityEngine.UI.Text compRewardNum;

	// オープニングアニメーション
	[SerializeField] GameObject openingArena;
	Spine.Unity.SkeletonGraphic openingAnim;
	float OpeninganimTime = 0f;
	/// <summary>
	/// Static, so the opening animation plays only once across scene loads; DirectJoinRoom also
	/// sets it, so a direct join skips the animation later.
	/// </summary>
	static bool isOpenAnimation = false;
	// アリーナクエストとの同期に使用
	TeamConfirmation.Info teamConfirmationInfo = new TeamConfirmation.Info();

	/// <summary>
	/// True while any of the three team change requests is in flight; leaving matching clears all
	/// three.
	/// </summary>
	public bool IsConnectingTeam { get { return isConnectingChangeLeader || isConnectingChangeTeam || isConnectingSwapChara; } }

	/// <summary>
	/// Limits Update's reconnect to one attempt per disconnect; it is cleared by the disconnect
	/// callbacks and by leaving matching.
	/// </summary>
	private bool firstConnect = false;
	AssetLoader loader;

	/// <summary>
	/// Seconds the "+coins" label stays up; OpenMatchingWindowDelay reuses the value as its wait
	/// before running the held action.
	/// </summary>
	const float compRewardNumViewTime = 1.5f;
	[SerializeField] GameObject rankPromation;
	[SerializeField] GameObject rankRelegation;
	/// <summary>
	/// prevRank is the rank before the last transition and nowRank is the current one;
	/// ShowRankAnimation compares them to choose promotion or demotion.
	/// </summary>
	private int prevRank;
	private int nowRank;

	bool isOpenStamp = false;

	/// <summary>
	/// Holds the matching action while the reward warning is open; it runs when the player confirms
	/// or after stamina recovery.
	/// </summary>
	System.Action beforeWarningAction;

	/// <summary>
	/// True when no win reward is pending, so a direct room join does not have to wait behind the
	/// reward dialog.
	/// </summary>
	bool IsNoneDialog()
	{
		ArenaData arenaData = ArenaData.GetInstance();
		return arenaData.winReward == null;
	}

	/// <summary>
	/// The steps run in order, and ThrowException after each one stops the load on a stored error;
	/// arena data must be fetched before Setup and the rank check read it.
	/// </summary>
	public override IEnumerator LoadAssets()
	{
		instance = this;

		yield return base.LoadAssets();
		ThrowException();

		yield return StartCoroutine(LoadCharacterBundles());
		ThrowException();

		Game.Sound.SoundPlayer.PlayBgm(SoundConstants.BGM_MAIN);

		isReadyRace = false;
		yield return ConnectArena();
		ThrowException();
		yield return StartCoroutine(LoadBundles());
		ThrowException();

		Setup();

		ArenaData arenaData = ArenaData.GetInstance();
		// Both ranks start at the current rank. With a transition, prevRank becomes the rank of
		// the arena named by before_arena_id: for example, 2 before and 3 now leads to the
		// promotion animation later.
		prevRank = nowRank = ArenaData.GetCurrentArenaRank();
		if (arenaData.transition != null)
		{
			prevRank = Base.Util.StringUtil.ToInt(ArenaData.GetArenaData(Base.Util.StringUtil.ToInt(arenaData.transition.before_arena_id)).rank);
		}
		if (prevRank != nowRank)
		{
			// Reports the new rank to analytics only when it changed.
			Analytics.SetTapjoyCohortVariable(Analytics.ARENA_RANK, nowRank.ToString());
		}

		//バトルシーンから帰ってきた直後でまだダイアログが処理されてない時はまつ
		while (arenaData.directRoomId != 0 && IsNoneDialog())
		{
			// Holds loading open while a direct room id is set and no win reward has arrived; the
			// loop ends as soon as either condition changes.
			yield return null;
		}
	}

	IEnumerator OpeningRoutine()
	{
		openingArena.SetActive(true);
		openingAnim.AnimationState.ClearTracks();
		openingAnim.AnimationState.SetAnimation(0, "animation", false);
		// Waits the full length of the clip named "animation", so the overlay hides exactly when
		// the clip ends.
		OpeninganimTime = openingAnim.AnimationState.Data.skeletonData.FindAnimation("animation").Duration;
		yield return new WaitForSeconds(OpeninganimTime);
		openingArena.SetActive(false);
	}

	/// <summary>
	/// Puts every canvas and dialog into the main menu layout before the first Photon connect
	/// attempt; the stamp canvas goes through SetActiveStampCanvas so isOpenStamp stays in step.
	/// </summary>
	void Setup()
	{
		StartCoroutine(mainMenu.Setup());
		matchingLobby.Setup();
		SetActiveBlur(false);
		getRewardDialog.gameObject.SetActive(false);
		tapBlocker.SetActive(false);
		MenuCanvas.SetActive(true);
		TeamCanvas.SetActive(false);
		TableCanvas.SetActive(false);
		MatchingCanvas.SetActive(false);
		InputRoomIdCanvas.SetActive(false);
		SetActiveStampCanvas(false);
		VsCanvas.SetActive(true);
		notFoundRoomDialog.gameObject.SetActive(false);
		errorRoomDialog.gameObject.SetActive(false);
		rewardWarning.gameObject.SetActive(false);
		connectErrorDialog.gameObject.SetActive(false);
		titleTeam.SetActive(true);
		titleItem.SetActive(false);
		compRewardObject.gameObject.SetActive(false);

		screenState = ScreenState.MAIN_MENU;
		ConnectPhotonServer();
	}

	IEnumerator LoadBundles()
	{
		Game.Core.Net.AssetLoader loader = new Game.Core.Net.AssetLoader();
		loader.AddWeatherIconRequest();
		loader.AddLobbyStampIconRequest();
		loader.AddArenaKeyVisualIconRequest();
		// Errors from the icon load are stored rather than thrown, so the ThrowException after
		// this step in LoadAssets reports them.
		yield return StartThrowingCoroutine(loader.Load(), delegate(System.Exception e)
		{
			BaseSystem.SetException(e);
		});
	}

	IEnumerator LoadCharacterBundles()
	{
		// Kept in a field because Dispose frees it; the character assets stay loaded while the
		// scene lives.
		loader = new Game.Core.Net.AssetLoader();

		// A set, so a character used in several teams is requested only once, keyed by appearance
		// id.
		HashSet<int> ids = new HashSet<int>();
		foreach (TeamData team in UserData.GetPlayerData().team)
		{
			foreach (CharacterData chara in team.characterList)
			{
				ids.Add(chara.GetAppearanceId());
			}
		}

		foreach (int id in ids)
		{
			loader.AddCharacterRequest(id);
		}

		yield return StartCoroutine(loader.Load());
	}

	public override IEnumerator ActiveEffect()
	{
		yield return base.ActiveEffect();

		// Fetched here rather than in LoadAssets; isOpen also reads it, so escape handling relies
		// on ActiveEffect having run.
		openingAnim = openingArena.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();

		// オープニングアニメーション再生
		if (!isOpenAnimation
			&& ArenaData.GetInstance().directRoomId == 0)
		{
			// Skipped on a direct room join and after it has played once.
			yield return OpeningRoutine();
			isOpenAnimation = true;
		}
	}

	public override void OnShow()
	{
		base.OnShow();

		// A closed arena opens only its own dialog, and the reward chain never starts.
		if (CheckArenaClosedDialog())
		{
			return;
		}

		SetDialog();
	}

	public override void OnActivate()
	{
		base.OnActivate();

		UpdateCommonButton();

		// Any message box under the scene, the room id canvas or the info panel keeps the blur on;
		// only a clear screen shows the help popup and the arena ticker.
		MessageBox[] messageBoxs = GetComponentsInChildren<MessageBox>();
		if (InputRoomIdCanvas.activeInHierarchy
			|| ArenaInfo.activeInHierarchy
			|| messageBoxs.Length > 0)
		{
			SetActiveBlur(true);
		}
		else
		{
			SetActiveBlur(false);
			HelpScreen.Instance.Open(HelpScreen.Timing.Arena, null , true);
			TickerController.SetTickerMessage(TickerMaster.SCREEN_RACE_ARENA, 0, 0);
		}
	}

	/// <summary>
	/// Starts the dialog chain and retries the Photon connect, which acts only when no connection
	/// exists yet.
	/// </summary>
	void SetDialog()
	{
		CheckRewardDialog();
		ConnectPhotonServer();
	}

	public override void OnHide()
	{
		base.OnHide();
		VsCanvas.SetActive(false);
	}

	public override void OnDeactivate()
	{
		base.OnDeactivate();
		SetActiveBlur(true);
	}

	public override void Dispose()
	{
		base.Dispose();

		// Frees the character bundles loaded in LoadCharacterBundles.
		if (loader != null)
		{
			loader.Dispose();
		}
		loader = null;

		//戻る以外で遷移した場合は強制的に切断(パーティ情報クリア用)
		if (!isReadyRace)
		{
			// Marks the disconnect as intended so the callbacks do not reset firstConnect; the
			// PeerCreated state means there is no connection to close.
			isRemove = true;
			if (PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated)
			{
				PhotonNetwork.Disconnect();
			}
		}

		// テクスチャ破棄
		Destroy(blurImage.texture);

		// Cleared last, so the static accessors stop returning this scene.
		instance = null;
	}

	void UpdateCommonButton()
	{
		CommonMenuScene.UpdateShopButton();
		CommonMenuScene.UpdateHomeButton();
	}

	/// <summary>
	/// 週末闘技場が閉じているかのチェック
	/// </summary>
	public bool CheckArenaClosedDialog()
	{
		// The dialog sends the player to the race menu when it closes; the true result lets
		// callers stop.
		if (ArenaData.GetInstance().IsClosedArena())
		{
			arenaClosedDialog.Open((int n) =>
				{
					ChangeScene(Constants.SCENE_RACE_MENU);
				});
			return true;
		}

		return false;
	}

	void CheckRewardDialog()
	{
		// 報酬ダイアログ
		ArenaData arenaData = ArenaData.GetInstance();
		// With a win reward, the chain continues only when the reward dialog closes; its animation
		// runs alongside it.
		if (arenaData.winReward != null)
		{
			getRewardDialog.Open((int n) =>
				{
					CheckTrophyResetDialog();
				});
			StartCoroutine(getRewardDialog.AnimationDialog(arenaData.winReward));
		}
		else
		{
			CheckTrophyResetDialog();
		}
	}

	/// <summary>
	/// Second link of the chain: plays the coin animation, then shows the trophy reset dialog if a
	/// conversion exists and moves on to ShowRankAnimation when it closes, or at once when there is
	/// none.
	/// </summary>
	public void CheckTrophyResetDialog()
	{
		PlayCoinAcquisitionAnimation();

		ArenaData arenaData = ArenaData.GetInstance();
		if (arenaData.trophyConvert != null)
		{
			trophyResetDialog.Open((int n) =>
				{
					ShowRankAnimation();
				});
			trophyResetDialog.Setup(arenaData.trophyConvert);
		}
		else
		{
			ShowRankAnimation();
		}
	}

	void CheckTransitionRankDialog()
	{
		// ランク昇格/降格ダイアログ
		ArenaData arenaData = ArenaData.GetInstance();
		// is_first is compared as the string "1"; any other value, or no transition, skips the
		// dialog and goes straight to CheckDirectJoinRoom.
		if (arenaData.transition != null && arenaData.transition.is_first == "1")
		{
			rankUpDialog.Open((int o) =>
				{
					StartCoroutine(CheckDirectJoinRoom());
				});
			rankUpDialog.Setup(arenaData.transition);
		}
		else
		{
			StartCoroutine(CheckDirectJoinRoom());
		}
	}

	void ShowRankAnimation()
	{
		// A prevRank below 1 skips the animation. Both animations lead to
		// CheckTransitionRankDialog through SetRankAnim, while an unchanged rank skips that dialog
		// and goes straight to CheckDirectJoinRoom.
		if (prevRank >= 1)
		{
			//降格演出
			if (prevRank > nowRank)
			{
				SoundPlayer.PlaySe(SoundConstants.JINGLE_DEMOTED_01_TAKE_2);
				StartCoroutine(SetRankAnim(rankRelegation));
			}
			//昇格演出
			else if (prevRank < nowRank)
			{
				SoundPlayer.PlaySe(SoundConstants.JINGLE_PROMOTION_01);
				StartCoroutine(SetRankAnim(rankPromation));
			}
			else
			{
				StartCoroutine(CheckDirectJoinRoom());
			}
		}
		else
		{
			StartCoroutine(CheckDirectJoinRoom());
		}
	}

	/// <summary>コイン演出</summary>
	void PlayCoinAcquisitionAnimation()
	{
		ArenaData arenaData = ArenaData.GetInstance();
		// data_num is a string parsed with int.Parse, which throws on text that is not a number; a
		// value of zero or less shows nothing.
		if (arenaData.compReward != null
			&& int.Parse(arenaData.compReward.data_num) > 0)
		{
			SoundPlayer.PlaySe(SoundConstants.SE_SHOP_COIN);
			CommonMenuScene.PlayCoinAcquisitionAnimation();
			StartCoroutine(ViewGetCoinNum(int.Parse(arenaData.compReward.data_num)));
		}
	}
	/// <summary>コイン数表示</summary>
	IEnumerator ViewGetCoinNum(int num)
	{
		compRewardObject.gameObject.SetActive(true);

		// For 250 coins the label reads "+250".
		System.Text.StringBuilder builder = new System.Text.StringBuilder("+");
		builder.Append(num);
		compRewardNum.text = builder.ToString();

		yield return new WaitForSeconds(compRewardNumViewTime);
		compRewardObject.gameObject.SetActive(false);
	}

	IEnumerator SetRankAnim(GameObject RankAnim)
	{
		// The UI stays locked only while the animation plays; the rank dialog opens after the lock
		// is released.
		using (new UiLocker())
		{
			RankAnim.SetActive(true);
			Spine.Unity.SkeletonGraphic Anim = RankAnim.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();
			Anim.AnimationState.ClearTracks();
			Anim.AnimationState.SetAnimation(0, "animation", false);
			float animtionTime = Anim.AnimationState.Data.skeletonData.FindAnimation("animation").Duration;
			yield return new WaitForSeconds(animtionTime);
			RankAnim.SetActive(false);
		}

		CheckTransitionRankDialog();
	}

	IEnumerator CheckDirectJoinRoom()
	{
		// Last link of the dialog chain.
		SetActiveBlur(false);

		// ダイレクト部屋入室のチェック
		ArenaData arenaData = ArenaData.GetInstance();

		// Reads the stored id before the over-time check opens its dialog.
		int directId = arenaData.directRoomId;

		// アリーナの期限チェック
		CheckOpenArenaOverTime();

		// Without a direct id, the tap blocker is cleared and nothing else happens.
		if (directId == 0)
		{
			SetTapBlocker(false);
			yield break;
		}

		// Taps stay blocked while waiting for the lobby; the success callback in DirectJoinRoom
		// clears the blocker.
		tapBlocker.SetActive(true);

		// 入室してNull参照例外が起こる場合があるのでここで待つ
		while (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby)
		{
			// Polls once per frame until Photon reports the lobby as joined, with no time limit.
			yield return null;
		}

		DirectJoinRoom();
	}

	void Update()
	{
		ArenaData arenaData = ArenaData.GetInstance();
		// 部屋IDからのマッチングに入室失敗している場合のみ、処理をとおる
		if (arenaData.directRoomId == 0 && firstConnect == false)
		{
			// firstConnect makes this a single attempt per disconnect; a pending direct room id
			// suppresses it.
			if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated)
			{
				ConnectPhotonServer();
				firstConnect = true;
			}
		}

		// Counts down by frame time; the recovery request fires once, on the frame the value first
		// reaches zero or below.
		if (rewardCountRemain > 0)
		{
			rewardCountRemain -= Time.deltaTime;

			if (rewardCountRemain <= 0)
			{
				StartCoroutine(mainMenu.RecoverRewardTime());
			}
		}
	}

	void ConnectPhotonServer()
	{
		// Connects only from the fresh PeerCreated state, so repeated calls while connecting or
		// connected do nothing. On success the player gets empty custom properties, and its
		// network objects are kept when it leaves a room.
		if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated)
		{
			bool isSuccess = PhotonNetwork.ConnectUsingSettings(ServerSettings.GetServerName());
			if (isSuccess == true)
			{
				PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable());
				PhotonNetwork.autoCleanUpPlayerObjects = false;
			}
		}
	}

	public void OnClickHelp()
	{
		HelpScreen.Instance.Open(HelpScreen.Timing.Arena, null , false);
	}

	public void OnClickReturnButton()
	{
		StartCoroutine(Inactivebtm());
	}

	bool isOpen()
	{
		MessageBox[] messageBox = GetComponentsInChildren<MessageBox>();

		// Any open message box, the info panel, the opening animation or either rank animation
		// blocks the escape key.
		return messageBox.Length > 0
			|| ArenaInfo.GetActive()
			|| openingAnim.gameObject.GetActive()
			|| rankPromation.GetActive()
			|| rankRelegation.GetActive()
			;
	}

	/// <summary>
	/// Returns false to leave the key unhandled when the scene is not in front, during the
	/// tutorial, while a popup or animation is up, while matching with the swap button locked, or
	/// while the team canvas or follow list is open. An open stamp canvas closes first; otherwise
	/// the key acts as the return button unless matching forbids it.
	/// </summary>
	public bool OnEscape()
	{
		if (!IsActiveAndFront() || CommonScene.GetInstance().IsActiveEffect())
		{
			return false;
		}
		// A step count below the tutorial length means the tutorial is unfinished.
		if (UserData.GetPlayerData().step < TutorialScreen.Instance.GetStepLength()
			|| isOpen())
		{
			return false;
		}
		if (MatchingCanvas.activeSelf && !matchingLobby.TopSwapButton.GetComponent<UnityEngine.UI.Button>().interactable)
		{
			return false;
		}
		if (TeamCanvas.activeSelf
			|| followList.activeSelf)
		{
			return false;
		}

		if (isOpenStamp)
		{
			OnClickCloseStampButton();
		}
		else
		{
			if (!matchingLobby.IsEnabledReturnButton() && screenState == ScreenState.MATCHING)
			{
				return false;
			}
			OnClickReturnButton();
		}
		return true;
	}

	/// <summary>
	/// Undoes the current screen. The main menu hands back to its own return handler, matching
	/// disconnects the lobby and restores the main menu layout, and room id input plays its closing
	/// animation before hiding.
	/// </summary>
	public IEnumerator Inactivebtm()
	{
		if (screenState == ScreenState.MAIN_MENU)
		{
			mainMenu.ReturnButton();
		}
		else if (screenState == ScreenState.MATCHING)
		{
			SetActiveStampCanvas(false);
			SetActiveBlur(false);
			MatchingLobby.Disconnect();
			matchingLobby.Setup();
			MenuCanvas.gameObject.SetActive(true);
			TableCanvas.gameObject.SetActive(false);
			MatchingCanvas.gameObject.SetActive(false);
			InputRoomIdCanvas.gameObject.SetActive(false);
			screenState = ScreenState.MAIN_MENU;
			UpdateCommonButton();
			// Lets Update try the Photon connect again once the state is back to PeerCreated.
			firstConnect = false;

			// Any team change still waiting for an answer is dropped.
			isConnectingChangeLeader = false;
			isConnectingChangeTeam = false;
			isConnectingSwapChara = false;
		}
		else if (screenState == ScreenState.INPUT_ROOMID)
		{
			SetActiveBlur(false);

			yield return inputRoomId.InactiveAnim();

			InputRoomIdCanvas.gameObject.SetActive(false);
			screenState = ScreenState.MAIN_MENU;
			UpdateCommonButton();
		}
	}

	public void OnClickFarm()
	{
		ChangeScene("Farm", true);
	}

	void OnReceivedRoomListUpdate()
	{
		// Called by Photon when the room list changes; the snapshot is replaced whole.
		roomInfos = PhotonNetwork.GetRoomList();
	}

	public void SetTeamDialog(bool flag)
	{
		SetActiveBlur(flag);
		TeamCanvas.gameObject.SetActive(flag);

		// Opening syncs the quest scene's data with this scene before the team confirmation is
		// filled; closing only hides the canvas and the blur.
		if (flag)
		{
			// クエスト用のデータに、このシーンで扱っているデータを合わせておく
			questFarmScene.Setup();
			questFarmScene.SetPlaySelectSe(false);
		}

		if (!flag)
		{
			return;
		}

		teamConfirmation.SetDialog(teamConfirmationInfo);
	}

	bool CheckOpenArenaOverTime()
	{
		// Opens the over-time dialog, which leads to the race menu on close, and returns true so
		// callers can stop.
		if (ArenaData.GetInstance().IsArenaOverTime())
		{
			Debug.Log("OpenArenaOverTime");
			arenaOverTimeDialog.Open((int o) =>
				{
					ChangeScene(Constants.SCENE_RACE_MENU);
				});
			return true;
		}

		return false;
	}

	/// <summary>
	/// The guards run in order and the first failure stops the click: over time, no network,
	/// training check, then stamina. The stamina check keeps RandomMatchingAction so it can run
	/// later from the warning.
	/// </summary>
	public void OnClickRandomMatchingButton()
	{
		if (CheckOpenArenaOverTime())
		{
			return;
		}

		if (!CheckConnect())
		{
			return;
		}

		if (!CheckCharacterTraining())
		{
			return;
		}

		if (!CheckRewardCount(RandomMatchingAction))
		{
			return;
		}

		RandomMatchingAction();
	}

	void RandomMatchingAction()
	{
		// Hides the main menu and shows the table and matching canvases before the lobby starts in
		// random mode.
		screenState = ScreenState.MATCHING;
		UpdateCommonButton();

		MenuCanvas.gameObject.SetActive(false);
		TableCanvas.gameObject.SetActive(true);
		MatchingCanvas.gameObject.SetActive(true);
			
		matchingLobby.Init(MatchingLobby.MatchingMode.RANDOM);
	}

	public void OnClickCreateRoomButton()
	{
		if (CheckOpenArenaOverTime())
		{
			return;
		}

		if (!CheckConnect())
		{
			return;
		}

		if (!CheckCharacterTraining())
		{
			return;
		}

		if (!CheckRewardCount(CreateRoomAction))
		{
			return;
		}

		CreateRoomAction();
	}

	void CreateRoomAction()
	{
		screenState = ScreenState.MATCHING;
		UpdateCommonButton();

		MenuCanvas.gameObject.SetActive(false);
		TableCanvas.gameObject.SetActive(true);
		MatchingCanvas.gameObject.SetActive(true);

		matchingLobby.Init(MatchingLobby.MatchingMode.CREATE_ROOM);
	}

	/// <summary>
	/// Unlike random matching and room creation, joining by id skips the network check.
	/// </summary>
	public void OnClickJoinRoomButton()
	{
		if (CheckOpenArenaOverTime())
		{
			return;
		}

		if (!CheckCharacterTraining())
		{
			return;
		}

		if (!CheckRewardCount(JoinRoomAction))
		{
			return;
		}

		JoinRoomAction();
	}

	void JoinRoomAction()
	{
		screenState = ScreenState.INPUT_ROOMID;
		InputRoomIdCanvas.gameObject.SetActive(true);
		// Uses full scale here; the direct join path shrinks the same canvas to zero so it works
		// unseen.
		Utility.SetLocalScale(InputRoomIdCanvas.gameObject.transform, 1.0f, 1.0f);
		// The callback runs once an id has been accepted. It moves to matching in join mode and
		// clears the blur that is turned on right after this call.
		inputRoomId.Setup(() =>
			{
				screenState = ScreenState.MATCHING;
				UpdateCommonButton();

				MenuCanvas.gameObject.SetActive(false);
				TableCanvas.gameObject.SetActive(true);
				MatchingCanvas.gameObject.SetActive(true);

				InputRoomIdCanvas.gameObject.SetActive(false);

				matchingLobby.Init(MatchingLobby.MatchingMode.JOIN_ROOM);

				SetActiveBlur(false);
			});
		SetActiveBlur(true);
	}

	public void DirectJoinRoom()
	{
		// Marking the opening as played keeps it from showing once a direct join has been tried.
		isOpenAnimation = true;
		ArenaData arenaData = ArenaData.GetInstance();

		if (arenaData.directRoomId == 0)
		{
			return;
		}

		// A failed training check drops the stored id so it is not retried.
		if (!CheckCharacterTraining())
		{
			arenaData.directRoomId = 0;
			return;
		}

		InputRoomIdCanvas.gameObject.SetActive(true);
		// Zero scale keeps the room id canvas active but invisible while the join runs.
		Utility.SetLocalScale(InputRoomIdCanvas.gameObject.transform, 0f, 0f);
		inputRoomId.DirectJoinRoom(arenaData.directRoomId.ToString(), () =>
			{
				tapBlocker.SetActive(false);
				screenState = ScreenState.MATCHING;
				UpdateCommonButton();

				MenuCanvas.gameObject.SetActive(false);
				TableCanvas.gameObject.SetActive(true);
				MatchingCanvas.gameObject.SetActive(true);

				InputRoomIdCanvas.gameObject.SetActive(false);

				// The id is cleared only on success, so the lobby callback and Update treat the
				// join as pending until then.
				arenaData.directRoomId = 0;
				matchingLobby.Init(MatchingLobby.MatchingMode.JOIN_ROOM);
			});
	}

	/// <summary>
	/// Returns true and sets flagReward when arena stamina is left. At zero it stores act, opens
	/// the warning and returns false; choosing button 1 runs the stored action with flagReward
	/// false, and any other choice drops it.
	/// </summary>
	bool CheckRewardCount(System.Action act)
	{
		beforeWarningAction = act;

		PlayerData playerData = UserData.GetPlayerData();
		ArenaData arenaData = ArenaData.GetInstance();
		if (playerData.arenaStamina == 0)
		{
			rewardWarning.Open((int n) =>
				{
					if (n == 1)
					{
						if (beforeWarningAction != null)
						{
							arenaData.flagReward = false;
							beforeWarningAction();
							beforeWarningAction = null;
						}
					}
					else
					{
						beforeWarningAction = null;
					}
				});
			return false;
		}
		else
		{
			arenaData.flagReward = true;
		}

		return true;
	}

	bool CheckCharacterTraining()
	{
		return true;
	}

	bool CheckConnect()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			OpenConnectErrorDialog();
			return false;
		}

		return true;
	}

	public void OnClickUseCreditCardButton()
	{
		StartCoroutine(RecoverStaminaConnect(900401));
	}

	public void OnClickUseDiamondButton()
	{
		StartCoroutine(RecoverStaminaConnect(900101));
	}

	/// <summary>
	/// Sends the recovery request for the given item id and polls each frame until it is done. On
	/// success it refreshes the open status, reward count and warning text, then runs the held
	/// matching action after a delay unless the arena has closed. On failure it stores a generic
	/// exception if none is stored yet.
	/// </summary>
	IEnumerator RecoverStaminaConnect(int itemId)
	{
		ArenaRecoverStaminaConnection con = new ArenaRecoverStaminaConnection(itemId.ToString());
		con.Connect();

		while (con.isDone == false)
		{
			yield return null;
		}

		if (string.IsNullOrEmpty(con.error) == true && con.responseCode == HttpStatus.OK)
		{
			ArenaData arenaData = ArenaData.GetInstance();
			ArenaRecoverStaminaResponse response = con.GetResponse();
			arenaData.openStatus = (ArenaData.ArenaOpenStatus)Base.Util.StringUtil.ToInt(response.arena_open_status);
			arenaData.flagReward = true;
			mainMenu.SetupRewardCount();
			rewardWarning.UpdateText();

			if (CheckArenaClosedDialog())
			{
				yield break;
			}

			StartCoroutine(OpenMatchingWindowDelay());
		}
		else if (BaseSystem.GetException() == null)
		{
			BaseSystem.SetException(new System.Exception());
		}

		// Reached after a failure and after starting the delayed open, but not when the
		// closed-arena dialog ends the coroutine.
		HandlingException();
	}

	IEnumerator OpenMatchingWindowDelay()
	{
		// Copied before the warning closes, so the action survives any change to the field during
		// the wait.
		System.Action tempbeforeWarningAction = beforeWarningAction;
		rewardWarning.OnClickClose();
		// The menu stays locked for the wait so no second action starts.
		mainMenu.ScreenLock(true);

		yield return new WaitForSeconds(compRewardNumViewTime);
		if (tempbeforeWarningAction != null)
		{
			tempbeforeWarningAction();
			tempbeforeWarningAction = null;
		}
		mainMenu.ScreenLock(false);
	}

	public void OnClickStampButton()
	{
		SetActiveStampCanvas(true);
	}

	public void OnClickCloseStampButton(bool isSelectStamp = false)
	{
		SetActiveStampCanvas(false);
	}

	/// <summary>
	/// Keeps isOpenStamp in step with the canvas; OnEscape closes the stamp canvas first when the
	/// flag is set.
	/// </summary>
	void SetActiveStampCanvas(bool b)
	{
		StampCanvas.gameObject.SetActive(b);
		isOpenStamp = b;
	}

	public void OpenConnectErrorDialog()
	{
		connectErrorDialog.Open(null);
	}

	public void OnClickDialogCloseButton()
	{
		// Acts only during room id input: hides the not-found and error dialogs and brings back
		// the input canvas under the blur.
		if (screenState == ScreenState.INPUT_ROOMID)
		{
			UpdateCommonButton();
			InputRoomIdCanvas.gameObject.SetActive(true);
			SetActiveBlur(true);
			notFoundRoomDialog.gameObject.SetActive(false);
			errorRoomDialog.gameObject.SetActive(false);
		}
	}

	public void OnClickItemChangeButton()
	{
		titleTeam.SetActive(false);
		titleItem.SetActive(true);
		teamingPanel.OnClickChangeItem();
	}

	public void OnClickCloseItemWindowButton()
	{
		titleTeam.SetActive(true);
		titleItem.SetActive(false);
		raceItemWindow.OnClickClose();
	}

	public void OnClickArrow(int addIndex)
	{
		// Team edits are ignored once the lobby is ready to race; the swap and leader handlers
		// below use the same check.
		if (matchingLobby.IsReadyRaceState())
		{
			return;
		}

		// 1 moves right; any other value moves left.
		if (addIndex == 1)
		{
			questTeamTab.OnClickRight();
		}
		else
		{
			questTeamTab.OnClickLeft();
		}
	}

	public void OnClickSwap(int index)
	{
		if (matchingLobby.IsReadyRaceState())
		{
			return;
		}
		teamingPanel.OnClickSwap(index);
	}

	public void OnClickLeader(int index)
	{
		if (matchingLobby.IsReadyRaceState())
		{
			return;
		}
		teamingPanel.OnClickLeader(index);
	}

	//***********************************************
	// PhotonNetworkコールバック

	void OnConnectedToMaster()
	{
		// Called by Photon after reaching the master server: joins the lobby named "Arena" and
		// sets a 10 second background timeout.
		arenaLobby = new TypedLobby();
		arenaLobby.Name = "Arena";
		PhotonNetwork.JoinLobby(arenaLobby);
		PhotonNetwork.BackgroundTimeout = 10.0f;
	}

	/// <summary>
	/// An intended disconnect keeps firstConnect set; any other disconnect lets Update reconnect.
	/// </summary>
	void OnDisconnectedFromPhoton()
	{
		// 戻る以外のシーン遷移で切断が発生するため、それを対策する
		if (!isRemove)
			firstConnect = false;
	}

	void OnConnectionFail()
	{
		// 戻る以外のシーン遷移で切断が発生するため、それを対策する
		if (!isRemove)
			firstConnect = false;
	}


	/// <summary>
	/// Returns null outside the scene's lifetime.
	/// </summary>
	public static ArenaScene GetInstance()
	{
		if (instance == null)
		{
			return null;
		}

		return instance;
	}

	public static Arena.MainMenu GetMainMenu()
	{
		if (instance == null)
		{
			return null;
		}

		return instance.mainMenu;
	}

	public static MatchingLobby GetMatchingLobby()
	{
		if (instance == null)
		{
			return null;
		}

		return instance.matchingLobby;
	}

	public static void SetTapBlocker(bool flag)
	{
		if (instance == null)
		{
			return;
		}

		instance.tapBlocker.SetActive(flag);
	}

	public static bool IsMatching()
	{
		if (instance == null)
		{
			return false;
		}

		return instance.screenState == ScreenState.MATCHING;
	}

	IEnumerator ConnectArena()
	{
		// Polls each frame until the request is done; a failed request changes no data here.
		ArenaConnection con = new ArenaConnection();
		con.Connect();

		while (con.isDone == false)
		{
			yield return null;
		}

		if (string.IsNullOrEmpty(con.error) == true && con.responseCode == HttpStatus.OK)
		{
			ArenaResponse response = con.GetResponse();

			ArenaData arenaData = ArenaData.GetInstance();
			// Init runs before the response is applied; the same response also adds its item
			// master entries to the player data.
			arenaData.Init();
			arenaData.SetArenaDataResponse(response);
			arenaData.openStatus = (ArenaData.ArenaOpenStatus)Base.Util.StringUtil.ToInt(response.arena_open_status);

			MemberItemsResponse memberItemsResponse = new MemberItemsResponse();
			memberItemsResponse.items = con.GetResponse().items;
			UserData.GetPlayerData().AddItemMaster(memberItemsResponse);
		}
	}

	void OnJoinedLobby()
	{
		ArenaData arenaData = ArenaData.GetInstance();

		// dialog表示中はスルーされてしまうので表示後roomidで部屋に入れるようになってますがroomidで入室失敗時再度AutomatchingはContinueを呼ぶから呼べます
		if (arenaData.directRoomId != 0 && IsNoneDialog())
		{
			// Joins at once only when no win reward is pending; otherwise CheckDirectJoinRoom
			// joins at the end of the dialog chain.
			DirectJoinRoom();
		}
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// Going to the background drops a lobby connection; coming back reconnects only from a
		// fresh state.
		if (pauseStatus == true)
		{
			if (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby)
			{
				PhotonNetwork.Disconnect();
			}
		}
		else
		{
			if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated)
			{
				ConnectPhotonServer();
			}
		}
	}

	/// <summary>
	/// Searches the latest room list for the room named id and returns true when its matchingState
	/// property is MATCHED_OPPONENT; no list or no matching room gives false.
	/// </summary>
	public bool IsStartRace(string id)
	{
		if (roomInfos != null)
		{
			for (int i = 0; i < roomInfos.Length; i++)
			{
				RoomInfo roomInfo = roomInfos[i];
				string roomId = roomInfo.Name;
				if (id == roomId)
				{
					ExitGames.Client.Photon.Hashtable customProperties = roomInfo.CustomProperties;
					// The property is cast straight to the lobby's matching state enum.
					MatchingLobby.PlayerMatchingState state = (MatchingLobby.PlayerMatchingState)customProperties["matchingState"];
					
					//レースが開始した状態
					if (state == MatchingLobby.PlayerMatchingState.MATCHED_OPPONENT)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	public void SetActiveBlur(bool b)
	{
		// ダイアログ切替時、ぼかしカメラの更新
		if (b && !blurScreen.activeInHierarchy)
		{
			// A new capture is taken only when the blur turns on from off, and the old texture is
			// destroyed first so captures do not pile up.
			if (blurImage.texture != null)
			{
				Destroy(blurImage.texture);
			}
			blurImage.texture = ScreenUtil.CaptureScreen(blur, GetBlurCamera());
		}

		// The main menu and return button hide behind the blur, but the return button stays up
		// while the room id input is active so that screen can be closed.
		mainMenu.gameObject.SetActive(!b);

		returnButton.SetActive(!b);
		if (inputRoomId.gameObject.activeInHierarchy)
		{
			returnButton.SetActive(true);
		}
		blurScreen.SetActive(b);
	}

	/// <summary>
	/// Cached by GetBlurCamera on first use.
	/// </summary>
	UnityEngine.Camera blurCamera;
	/// <summary>
	/// Reads the static instance, so it works only while the scene exists.
	/// </summary>
	public static UnityEngine.Camera GetBlurCamera()
	{
		if (instance.blurCamera == null)
		{
			instance.blurCamera = instance.blur.GetComponent<UnityEngine.Camera>();
		}
		return instance.blurCamera;
	}
}
