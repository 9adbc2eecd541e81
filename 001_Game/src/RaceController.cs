/*
 * Runs one race scene on top of GameController, for single play and for Photon network play. Setup
 * is a coroutine that resets race flags, camera, UI and managers in a fixed order and waits on
 * several asynchronous loads. It is used for the first start and again by RestartRoutine, where
 * isRestart moves some steps earlier. Dash, start dash and player-state sync go through PhotonView
 * RPCs in multiplayer and run locally in single play. Manual lane changes record a time that makes
 * ChangeLaneAuto hold off for the player's own racers. The retry, restart and result handlers
 * choose the next coroutine or scene from the race type and networkType.
 */
using System.Linq;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using Race.Ui;

public class RaceController : GameController
{
	/// <summary>
	/// Roots for the single-play and multiplayer player objects; SetPlayerObject hides the first
	/// and shows the second.
	/// </summary>
	public GameObject singlePlayers;
	public GameObject multiPlayers;
	public GameObject[] playerObjects;

	public GameObject debugButton;

	/// <summary>
	/// Skill buttons for multiplayer, handed to the own player through SetMultiPlayerUi in
	/// InitPlayersOnNetwork.
	/// </summary>
	[SerializeField] SkillButton mainSkillButtonMulti;
	[SerializeField] SkillButton[] subSkillButtonsMulti;

	/// <summary>
	/// Minimum seconds between two start-dash releases; CheckStartDash ignores a release that comes
	/// sooner than this after the previous one.
	/// </summary>
	static readonly float START_DASH_TAP_INTERVAL = 3f;

	void Start()
	{
		// Dash and StartDash send their RPCs through this view, so it must be set before either is
		// called.
		view = GetComponent<PhotonView>();
	}

	public void SetPlayerObject()
	{
		singlePlayers.SetActive (false);
		multiPlayers.SetActive (true);
		StartCoroutine(multiRaceManager.CreatePlayerObject());
	}

	/// <summary>
	/// Coroutine that callers must run to completion, since it yields on gimmick, item,
	/// retry-character and effect loading. On a restart, itemButton.Setup and SetupCourse run
	/// early; otherwise they run near the end, after the managers are initialised.
	/// </summary>
	public IEnumerator Setup ()
	{
		RaceData raceData = UserData.GetRaceData();
		raceData.InitResult();

		// サウンド
		if (signalSe != null) {
			// Stops and rewinds the previous signal sound before the reference is dropped, so it
			// does not keep playing into the new race.
			signalSe.Stop ();
			signalSe.timeSamples = 0;
		}
		ranking = 1;
		signalSe = null;
		isStarted = false;
		isGoaled = false;
		isLastSpart = false;
		isInUI = false;
		isRetired = false;
		IsTimeUp = false;
		isConnectingOnPause = false;
		SortPlayer ();

		// ui表示設定
		
		gameScene.SetUiAnimationState (false);
		SetCountdownAnimationState (false, 0, 0);
		tapBalloon.SetActive (false);
		MenuButton.interactable = true;
		startDashButton.gameObject.SetActive (false);
		if (raceData.IsMulti())
		{
			MenuButton.gameObject.SetActive(false);
		}

		if (raceData.IsArena())
		{
			ArenaResultData.Init();
		}

		// 進路変更/スタートダッシュの操作方法
		raceData.SetEventType ();
		SetNextStageInfo();
		// 制限時間
		limitTime = raceData.limitTime;

		// 効果音
		SoundManager.GetInstance().StopAllSe();

		// ブロックの初期化
		currentBlock = 0;

		// メニューを閉じている場合があるため リザルト用に時間を進行する
		Time.timeScale = 1f;

		// コース情報
		courseManager.InitCourse();
		// カメラ情報
		distanceConvValue = float.Parse(MasterData.GetInstance().settingMaster ["DISTANCE_CONV"].value);
		// Target zoom size is the default size minus the setting; for example, a default of 5 and
		// a setting of 1.5 give 3.5.
		zoomCameraValue = defaultCameraValue - SettingMaster.Get<float>("ZOOM_CAMERA");
		moveBoostCameraTime = SettingMaster.Get<float>("ZOOM_TIME");
		// Read by ChangeLaneAuto to hold off automatic lane changes after a manual one.
		autoLaneChangeWaitTime = SettingMaster.Get<float>("AUTO_LANE_CHANGE_WAIT_TIME");
		isDefaultZoom = true;
		isMoveCamera = false;

		firstStartDash = false;

		// タイマー
		timerView.Init (limitTime, enabledTimeLimit);

		// 3カウント
		startDashButtonImage.raycastTarget = true;
		Utility.SetLocalScale (startDashButton.transform, 1, 1, 1);

		RaceResultData.SetResetData ();

		// The racers must exist before the speed view, racer selector, dash button and other UI
		// below are bound to myPlayer.
		if (IsSingle()) {
			InitPlayers ();
		} else {
			InitPlayersOnNetwork ();
		}

		// アイテム効果で再表示のケースがある、生成されていない場合に対処
		if (isRestart)
			itemButton.Setup (false);

		// カメラのサイズを戻す
		mainCamera.orthographicSize = defaultCameraValue;

		// 背景の初期化
		bgController.Init ();

		// ズーム
		SetDefaultZoom();

		// コース情報
		if (isRestart)
			SetupCourse ();

		// カウント初期化
		goaledPlayerCount = 0;

		// 目標タイム判定
		SetJudgeText(false);

		// スピードメータ
		speedView.SetTarget (myPlayer);

		// レーサー選択
		racerSelector.Init (myPlayer);

		// プレイヤー情報UI
		raceInfoPanel.Init ();

		// ダッシュボタン
		dashButton.SetPlayer (myPlayer);
		dashButton.Init ();

		SetupBoss ();
		// Waits until the gimmicks are ready before the tags and ranker view are built from the
		// players.
		yield return gimmickManager.Init (this);

		tagController.Setup(GetPlayers());

		// タイムアップ
		timeupView.Init ();

		// 最後のひと踏ん張り
		lastSpurt.SetActive(false);

		// テロップ
		if (commentary.gameObject.activeSelf)
		{
			commentary.Init();
		}

		rankerView.Init(GetPlayers());

		// お宝マネージャの生成
		treasureManager.Setup();
		countItemManager.Setup();

		// ゴールエフェクトマネージャの初期化
		goalEffectManager.Init();

		// アイテム効果で再表示のケースがある、生成されていない場合に対処
		if (!isRestart)
			itemButton.Setup (false);

		yield return itemCreator.Init (GetPlayers());

		// 残距離
		SetTranslucentTimer(false);

		// 観客
		SetupAudience();

		// カウントダウンのアニメーション非表示
		SetVisibleCountDown (false);

		// リーダースキル発動エフェクト表示
		SetupLeaderSkill ();

		// カウントダウン
		SetupCountDown ();

		// スタミナ回復
		RecoverStaminaAllRacer();

		// チェックポイント
		checkPointView.Init();

		// スリップストリームを初期化
		slipStreamEffect.Init();

		// オート設定
		autoSetting.Init();

		// リタイア用
		yield return RetryMenu.GetInstance().LoadCharacter(myPlayer.racerList);

		// エフェクトを事前ロード
		yield return effectManager.LoadEffect();

		// アモマネージャ 作成確認後に初期化
		ammoManager.Init(this);

		// 落とし穴マネージャの初期化
		trapManager.Init();

		// リスタート以外は最後に実施する
		if (!isRestart)
			SetupCourse ();

		// Runs after SetupCourse in the non-restart path.
		SetupBossDefaultAttackId();

		// マルチならオート初期化
		if (!IsSingle()) {
			// In multiplayer, zeroes every multiCheat entry before the controls are set.
			for (int i = 0; i < UserData.GetRaceData().stat.multiCheat.Length; i++) {
				UserData.GetRaceData().stat.multiCheat [i] = 0;
			}

			// 操作を設定
			multiRaceManager.ReadyStartSetting();
		}
	}

	/// <summary>
	/// Clears the next-stage ids and the go-to-next-race flag at the start of each race.
	/// </summary>
	private void SetNextStageInfo()
	{
		var playerData = UserData.GetPlayerData();
		playerData.nextRaceStageId = 0;
		playerData.nextRaceAreaId = 0;
		playerData.oldRaceAreaId = 0;
		playerData.isGotoNextRace = false;
	}

	public void SetRankerWeight()
	{
		// Refreshes the weight shown by both the ranker view and the tag icons from the current
		// players.
		rankerView.SetWeight(GetPlayers());
		tagController.SetWeightIcon(GetPlayers());
	}

	/// <summary>
	/// ネットワーク対戦プレイヤーを初期化
	/// </summary>
	public void InitPlayersOnNetwork()
	{
		// Players take lanes in GetPlayers order: the k-th player gets lane k and rank k+1. More
		// than four players would index past this array.
		var lanes = new int[] { 0, 1, 2, 3 };

		int index = 0;
		// Each player is first set to manual control; an arena rental partner is switched to CPU
		// further down.
		foreach (Player p in GetPlayers()) {
			// 先にタイプ設定 Startで初期化や生成を行うので最初に行う
			p.type = Player.ControlType.PLAYER;

			// 元の子供を削除
			ClearRacers (p);

			// The own player takes its leader and item from local data and gets the multiplayer UI
			// bound to it.
			if (p.IsMine ()) {
				// リーダー
				var playerTeam = PlayerData.GetSelectTeamData();
				p.leaderIndex = playerTeam.leaderIndex;

				p.itemId = UserData.GetRaceData().myItemId;

				p.SetMultiPlayerUi(mainSkillButtonMulti,subSkillButtonsMulti, dashButton, racerSelector, itemButton);

				// シングルの処理にあるのでここだけ記載！
				myPlayer = p;

				if (UserData.GetRaceData().IsArena())
				{
					ArenaData.GetInstance().player = p;
				}
				
			} 
			else if (UserData.GetRaceData().IsFriendBattle() || UserData.GetRaceData().IsFriendChickenBattle())
			{
				// リーダー
				var response = FriendRaceData.GetData().response;
				string id = string.Empty;

				// エラーが発生するのでObjectで取得
				id = (string)(object)PhotonNetwork.room.CustomProperties["userId_" + p.id];

				// The three checks are independent, so a later match overrides an earlier one. If
				// none match, leaderIndex keeps its previous value.
				if (response.opponent1 != null && response.opponent1.profile.id == id)
					p.leaderIndex = GetLeaderCharacterIndex(response.opponent1.unit);

				if (response.opponent2 != null && response.opponent2.profile.id == id)
					p.leaderIndex = GetLeaderCharacterIndex(response.opponent2.unit);

				if (response.opponent3 != null && response.opponent3.profile.id == id)
					p.leaderIndex = GetLeaderCharacterIndex(response.opponent3.unit);
			}
			else if (UserData.GetRaceData().IsArena())
			{
				// カスタムプロパティから知り合いのプレイヤーを見つけて、設定する
				ArenaData data = ArenaData.GetInstance();
				// Ids at or below 2 form one side and ids 3 and up the other. For example, with
				// playerNum 1, id 2 is the partner, id 3 (odd) is opponent1 and id 4 is opponent2.
				var playerNum = (int)data.myPropatie["playerNum"];

				// パートナー
				if ((playerNum <= 2 && p.id <= 2) || (playerNum >= 3 && p.id >= 3))
				{
					data.partner = p;
					data.existPartner = (data.partner != null);
				}
				// 相手１
				else if ((p.id % 2) == 1)
				{
					data.opponent1 = p;
					data.existOpponent1 = (data.opponent1 != null);
				}
				// 相手2
				else
				{
					data.opponent2 = p;
					data.existOpponent2 = (data.opponent2 != null);
				}

				string playerID = string.Empty;

				// Finds the network player whose playerNum equals p.id. A rental partner has no
				// network player of its own, so it is matched as its owner's playerNum plus one.
				foreach (var photonPlayer in PhotonNetwork.playerList)
				{
					// 対応するプレイヤーを見つける
					var photonPlayerProperties = photonPlayer.CustomProperties;

					var playerNumKey = (int)photonPlayerProperties["playerNum"];

					if (p.id == playerNumKey)
					{
						playerID = (string)photonPlayerProperties["id"];
						break;
					}

					else if (MatchingLobby.IsRentalPartner(photonPlayer) && p.id == playerNumKey + 1)
					{
						playerID = (string)photonPlayerProperties[MatchingLobby.PLAYER_KEY_RENTAL_ID];

						// 対象が自分のパートナーであれば操作をCPUに変更する
						if(playerNumKey == myPlayer.id)
						{
							p.type = Player.ControlType.CPU;
							myPartner = p;
						}
						
						break;
					}
				}

				// リーダー
				var response = data.response;

				// The leader slot comes from whichever response entry has the profile id found
				// above.
				if (response.partner != null && response.partner.profile.id == playerID)
				{
					p.leaderIndex = GetLeaderCharacterIndex(response.partner.unit);
				}
					
				if (response.opponent1 != null && response.opponent1.profile.id == playerID)
				{
					p.leaderIndex = GetLeaderCharacterIndex(response.opponent1.unit);
				}
					
				if (response.opponent2 != null && response.opponent2.profile.id == playerID)
				{
					p.leaderIndex = GetLeaderCharacterIndex(response.opponent2.unit);
				}
			}

			// Common to all three branches: the display name from the room property "name_" plus
			// id, then lane, zero speed, rank, racers and the starting x position.
			p.multiName = PhotonNetwork.room.CustomProperties["name_" + p.id].ToString ();
			p.lane = lanes [index];
			p.speed = 0f;
			p.rank = index + 1;

			p.racerList = CreateRacersOnNetwork (p);
			p.InitState ();
			p.SetActiveIndex (0);

			// プレイヤー位置
			Utility.SetLocalPositionX (p.transform, initialPlayerX);

			index++;
		}
	}

	/// <summary>
	/// Returns the slot (0 to 2) of the character whose id equals the leader's id, or 0 when none
	/// matches.
	/// </summary>
	private int GetLeaderCharacterIndex(Game.Core.Net.UnitListResponse.UnitData data)
	{
		var characterArray = new Game.Core.Net.CharacterResponseData[]
		{
			data.character1,
			data.character2,
			data.character3,
		};

		int index = 0;

		for (int i = 0; i < 3; i ++)
		{
			if (characterArray[i].id == data.leader.id)
			{
				index = i;
				break;
			}
		}

		return index;
	}

	/// <summary>
	/// ネットワーク対戦向けにレーサーを作成
	/// </summary>
	/// <param name="player"></param>
	/// <returns></returns>
	public List<Character> CreateRacersOnNetwork (Player player)
	{
		var racerList = new List<Character> ();
		// Builds racerMax racers for the player, each with enemy AI attached, in index order.
		for (int i = 0; i < racerMax; i++) {
			var racerInfo = CreateRacerInfo (i, player);
			var racer = SetupRacer (racerInfo, player.transform, i);
			SetEnemyAi (racer);
			racerList.Add (racer);
		}
		return racerList;
	}

	[PunRPC]
	void TimeUpRPC ()
	{
		goaledPlayerCount++;
	
	}

	/// <summary>
	/// 自分のレーンを変更する（スタミナ不足などの条件を確認）
	/// </summary>
	/// <param name="dir"></param>
	/// <param name="enabledReserve"></param>
	public bool ChangeLane(int dir, bool enabledReserve = false)
	{
		// Refuses when the player cannot change lane, or when already moving and no reservation is
		// allowed; otherwise records a manual change.
		if (!myPlayer.IsEnabledChangeLane())
			return false;

		if (!enabledReserve && myPlayer.IsMovingLane ())
			return false;

		ChangeLaneManual(dir, enabledReserve);
		return true;
	}

	/// <summary>
	/// Each check is separate, so a single tap can trigger lane change, jump, ant-lion and confine
	/// handling together.
	/// </summary>
	public void OnPointerDown(Vector2 v)
	{
		// お手伝い中はタップ地点のレーンに進路変更
		if (SaveData.GetInstance().isTouchLaneChange)
			OnTapLane(v);

		if (myPlayer.isEnterJumpStand)
			myPlayer.StartJump();

		if (myPlayer.isEnterAntLion)
			myPlayer.OnClickAntLion();

		if (myPlayer.isEnterConfine)
			myPlayer.OnClickConfine ();
	}

	public void OnPointerUp(Vector2 v)
	{
	}

	public void OnTapLane (Vector2 v)
	{
		// Converts the tap to world space. Only its y decides the lane direction, and a direction
		// of 0 means no change.
		var wp = mainCamera.ScreenToWorldPoint (v);
		float y = wp.y;
		int direction = GetTapLaneDirection (y);
		if (direction == 0)
			return;

		ChangeLaneManual (direction);
	}

	/// <summary>
	/// 指定したプレイヤーがダッシュする
	/// </summary>
	/// <param name="id"></param>
	/// <param name="syncTime"></param>
	[PunRPC]
	public void DashPlayerRPC (int id, float syncTime)
	{
		// Looks up the player by id and dashes its active racer, passing the race time sent by the
		// caller.
		var p = GetPlayers().Where (n => n.id == id).FirstOrDefault();
		p.GetActiveRacer().Dash(syncTime);
	}

	/// <summary>
	/// ダッシュ
	/// </summary>
	/// <param name="player"></param>
	public void Dash (Player player)
	{
		// In multiplayer the RPC targets All, so the sender's own dash also runs through
		// DashPlayerRPC.
		if (IsSingle ()) {
			player.GetActiveRacer ().Dash (0);
		} else {
			var time = GetRaceTime();
			view.RPC ("DashPlayerRPC", PhotonTargets.All, new object[]{ 
				player.id, time
			});
		}
	}

	/// <summary>
	/// 自分を変更する
	/// </summary>
	/// <param name="p">P.</param>
	public void SetMyPlayer (Player p)
	{
		myPlayer = p;
	}

	protected override void Update()
	{
		base.Update ();

		// Network sync runs every frame after the base update and throttles itself.
		SyncGame ();
	}

	public void OnClickRetry ()
	{
		// First waits for the time-up view to go inactive and hides it, then fetches the unit list
		// before showing the retry menu.
		StartCoroutine (SetOnClickRetry ());
	}

	IEnumerator SetOnClickRetry()
	{
		yield return timeupView.Inactive ();
		timeupView.Hide ();
		StartCoroutine (ShowRetryMenu ());
	}

	IEnumerator ShowRetryMenu()
	{
		var con = new Game.Core.Net.UnitListConnection();
		con.Connect(true);

		// Polls the connection once per frame until it finishes.
		while (!con.isDone)
			yield return null;

		if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
		{
			var response = con.GetResponse();

			UserData.GetPlayerData().SetUnitResponse(response);
			
			// ショップ表示
			timeupView.gameObject.SetActive(false);
			RetryMenu.GetInstance().ShowRetry(delegate() {
				OnClickRestart();
			});
		}
		else if (BaseSystem.GetException() == null)
		{
			BaseSystem.SetException(new Exception());
		}

		BaseSystem.HandlingException();
	}

	/// <summary>
	/// Excluded from Unity serialization; view is filled in Start.
	/// </summary>
	[NonSerialized] public PhotonView view;
	[NonSerialized] public int myId;
	[NonSerialized] public int myViewId;

	/// <summary>
	/// 　リスタート
	/// </summary>
	public void OnClickRestart ()
	{
		// 実行中のエフェクトをストップ
		foreach(var player in GetPlayers())
		{
			// Stops the coroutines of each player and its skill effects, then this controller's
			// own, including a Setup that may still be running.
			player.skillManager.StopEffectCoroutines();
			player.StopAllCoroutines();
		}
		StopAllCoroutines();
		
		effectManager.RemoveAll();
		gimmickManager.Clear();

		StartCoroutine( RestartRoutine() );
	}

	IEnumerator RestartRoutine()
	{
		// リスタート
		isRestart = true;

		yield return Setup();
		SoundManager.StopBgm ();
		StartGame ();
	}

	public void OnClickResultNext ()
	{
		// Ignored while a system dialog is open.
		if (Game.Core.Ui.SystemView.IsOpenedDialog())
			return;

		// Cleared here and set back to true only in the two friend-battle branches.
		FriendRaceData.GetData().playFriendRace = false;

		// どのチュートリアルも次のクエストに遷移する
		if (UserData.GetRaceData().IsTutorialSecondTime())
		{
			SceneController.ChangeScene (Constants.SCENE_QUEST, true, false, 1);
		}
		else if (networkType == NetworkType.SINGLE)
		{
			SceneController.ChangeScene (Constants.SCENE_RACE_RESULT, true, false, 1);
		}
		else if (networkType == NetworkType.FRIEND_BATTLE_SERVER || networkType == NetworkType.FRIEND_BATTLE_CLIANT)
		{
			FriendRaceData.GetData().playFriendRace = true;

			networkType = NetworkType.NONE;
			multiRaceManager.Disconnect();

			SceneController.ChangeScene (Constants.SCENE_RACE_RESULT, true, false, 1);
		}
		else if (networkType == NetworkType.FRIEND_CHICKEN_SERVER || networkType == NetworkType.FRIEND_CHICKE_CLIANT)
		{
			FriendRaceData.GetData().playFriendRace = true;

			networkType = NetworkType.NONE;
			multiRaceManager.Disconnect();

			SceneController.ChangeScene(Constants.SCENE_RACE_RESULT, true, false, 1);
		}
		else if (networkType == NetworkType.ARENA_CLIANT || networkType == NetworkType.ARENA_SERVER)
		{
			networkType = NetworkType.NONE;
			multiRaceManager.Disconnect();

			SceneController.ChangeScene(Constants.SCENE_ARENA_RESULT, true, false, 1);
		}
		else
		{
			networkType = NetworkType.NONE;
			multiRaceManager.Disconnect();

			SceneController.ChangeScene (Constants.SCENE_HOME, true, false, 1);
		}
	}

	/// <summary>
	/// 自動でレーンを変更する
	/// 
	/// 手動で（プレイヤー操作で）レーン変更した直後は処理しない
	/// </summary>
	/// <param name="dir"></param>
	float lastManualLaneChangeTime;
	float autoLaneChangeWaitTime;

	void ChangeLaneManual (int dir, bool enabledReserve = false)
	{
		lastManualLaneChangeTime = Time.timeSinceLevelLoad;
		myPlayer.ChangeLaneDirection (dir, enabledReserve);
	}

	/// <summary>
	/// For the own player, automatic changes are skipped inside the wait window. For example, with
	/// a wait of 2 and a manual change at 10.0, an auto change at 11.5 is dropped and one at 12.1
	/// goes through. Other players always change.
	/// </summary>
	public void ChangeLaneAuto (Player player, int dir)
	{
		// 自分の場合、自動レーン変更をスキップ
		if (player.IsMine())
		{
			float time = Time.timeSinceLevelLoad - lastManualLaneChangeTime;
			if (time < autoLaneChangeWaitTime)
				return;
		}
			
		player.ChangeLaneDirection (dir);
	}

	/// <summary>
	/// Aiの場合、アイテム使用
	/// </summary>
	/// <param name="player"></param>
	public void UseItemAuto(Player player)
	{
		if (player.IsMine ()){
			itemButton.UseItem ();
		}
		// Cpuの場合表示が無いのでカウントを減らす
		else {
			player.UseItem ();
			// A CPU player has no item button to update, so its count is reset directly.
			player.itemCount = 0;
		}
	}

	public void ChangeCharacterAuto (Character character)
	{
		var player = character.player;
		// The own player switches through the selector UI; others switch the active racer
		// directly.
		if (player.IsMine ())
			racerSelector.ChangeCharacter(character);
		else
			player.SetActiveRacerInfo(character.index);
	}

	void SyncGame()
	{
		// Networkの準備ができていなら処理しない
		if (networkType == NetworkType.SINGLE || networkType == NetworkType.NONE)
			return;

		// Sync needs a network mode, a started race and a joined Photon room.
		if (!isStarted)
			return;

		if (PhotonNetwork.connectionStateDetailed != ClientState.Joined)
			return;

		// 同期間隔 ファイル余裕で回す
		var now = Time.timeSinceLevelLoad;
		var t = now - lastSyncTime;

		// With syncInterval at 0.5, state is sent at most twice per second.
		if (t < syncInterval)
			return;

		// Sends the own player and, in the arena, its CPU rental partner.
		SyncPlayer (myPlayer);

		// 自分のパートナーの座標をアップデートする
		if (myPartner != null)
		{
			SyncPlayer(myPartner);
		}

		lastSyncTime = now;
	}

	float lastSyncTime;
	float syncInterval = 0.5f;

	/// <summary>
	/// Skipped while the player is changing lanes. Otherwise sends timer time, local position,
	/// speed, active racer stamina, lane and the ant-lion flag to the other clients.
	/// </summary>
	void SyncPlayer (Player p)
	{
		// レーン移動中は処理せず停止
		if (p.isChange)
			return;

		// stateを回したいが運用中の機器で不安要素を減らすため
		// 座標位置だけはタイミングが外れていくので常に運用
		var pos = p.transform.localPosition;
		var stamina = p.GetActiveRacer().stamina;
		var time = timerView.GetTime ();

		p.view.RPC("SetPlayerState", PhotonTargets.Others, 
			new object[] {time, pos, p.speed, stamina, p.lane, p.isEnterAntLion});
	}

	float dashDownTime;
	float dashUpTime;

	public void OnPointerDownStartDash(UnityEngine.EventSystems.BaseEventData eventData)
	{
		SetStartDashDown();
	}

	public void OnPointerUpStartDash(UnityEngine.EventSystems.BaseEventData eventData)
	{
		// Turns off raycasts after the first release, so the button stops taking further presses.
		startDashButtonImage.raycastTarget = false;
		CheckStartDash();
	}

	protected void SetStartDashDown ()
	{
		dashDownTime = Time.timeSinceLevelLoad;
	}

	/// <summary>
	/// スタートダッシュ判定
	/// </summary>
	protected void CheckStartDash()
	{
		// スタートダッシュ連打を無効
		var nowTime = Time.timeSinceLevelLoad;
		// dashUpTime is updated before the interval check, so a rejected release also restarts the
		// window. Because it starts at 0, a release in the first three seconds after the level
		// loads is ignored as well.
		var passTime = dashUpTime;
		dashUpTime = nowTime;

		if (nowTime - passTime < START_DASH_TAP_INTERVAL)
			return;
		
		if (!isStarted)
			return;

		var limitTime = timerView.GetTime();
		var thresholdTime = START_DASH_THRESHOLD +
							myPlayer.GetLeaderSkillEffectValue(
								myPlayer.GetActiveRacer().index ,
								LeaderSkillMaster.EffectType.START_DASH_EASING);

		// The start dash only counts while the timer value is at or below the threshold plus the
		// leader-skill easing value.
		if (limitTime > thresholdTime)
			return;

		// The press must not come before nowTime minus the timer value. For example, with now 20
		// and timer 0.3, the limit is 19.7: a press at 19.8 passes and one at 19.5 fails.
		var elapsed = nowTime - limitTime;
		if (dashDownTime < elapsed)
			return;
		
		StartDash (myPlayer);
	}

	/// <summary>
	/// スタートダッシュ
	/// </summary>
	/// <param name="player"></param>
	public void StartDash (Player player)
	{
		// スタートダッシュ
		if (IsSingle ())
			player.GetActiveRacer ().StartDash ();
		else
			view.RPC ("StartDashPlayerRPC", PhotonTargets.All, new object[]{ 
				player.id 
			});

		// 回想をスキップ
		gameScene.RaceScenario.StartDash();
	}

	/// <summary>
	/// スタートダッシュ
	/// </summary>
	/// <param name="id"></param>
	[PunRPC]
	public void StartDashPlayerRPC (int id)
	{
		// Looks up the player by id and starts the dash of its active racer.
		var p = GetPlayer (id);
		p.GetActiveRacer ().StartDash ();
	}

}
