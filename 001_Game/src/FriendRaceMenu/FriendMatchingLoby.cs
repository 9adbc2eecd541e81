/*
 * Runs the friend-race matching lobby on Photon (PUN), using a connection state machine that
 * Update advances and that Photon callbacks push forward. A creating client joins the "Friend"
 * lobby and opens a room whose name and "passWard" are the same random five-digit ID. A joining
 * client scans the room list for that password, or for any open random room. Players are told
 * apart by a "playerNum" player property: the host is 1, and the host gives each newcomer that has
 * 0 the lowest free slot. Buffered SetPlayer RPCs build each avatar. A buffered StartRace RPC then
 * drives startRaceConnection, which syncs every client, asks the server to start, and hands over
 * to the race.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Game.Core.Net;
using Game.Core.Data;
using FriendRaceMenu;
using Game.Sound;

namespace FriendRaceMenu {

/// <summary>
/// Photon calls the callback methods below (OnJoinedLobby, OnJoinedRoom, OnPhotonPlayerDisconnected
/// and so on) by name on this component. Nothing inside the class calls them directly.
/// </summary>
public class FriendMatchingLoby : Photon.MonoBehaviour
{
	/// <summary>
	/// Supplies the stamp sprites, the rule parameters for a new room, closeMainMenu,
	/// OnClickCloseStamp and changeRace. It must be assigned before setUp runs, because LoadStamp
	/// reads stampSprites straight away.
	/// </summary>
	[SerializeField]
	private FriendRaceMenu parent;						// 親

	[SerializeField]
	private PhotonView view;

	/// <summary>
	/// This text and the next two always get the same value: the new password on the host in
	/// OnJoinedLobby, or the room's "passWard" on a joiner in createPlayer.
	/// </summary>
	[SerializeField]
	private UnityEngine.UI.Text roomIDText;								// ルームID表示用のテキスト
	[SerializeField]
	private UnityEngine.UI.Text roomIDTextTeamDetail;					// ルームID表示用のテキスト
	[SerializeField]
	private UnityEngine.UI.Text roomIDTextInvite;						// ルームID表示用のテキスト

	[SerializeField]
	private GameObject titleFree;				// フリーマッチ
	[SerializeField]
	private GameObject titleRoomEntry;			// ルーム入室

	[SerializeField]
	private UnityEngine.UI.Button exitButton;							// 抜ける用のボタン
	[SerializeField]
	private UnityEngine.UI.Button exitMenuButton;						// 抜ける用のボタン

	/// <summary>
	/// Chooses between the CREATE and JOIN paths in setUp, OnJoinedLobby and OnJoinedRoom.
	/// </summary>
	private FriendRaceMenu.MATCHING_TYPE		meMatchType;			// マッチタイプ
	/// <summary>
	/// Stays null until OnReceivedRoomListUpdate stores the lobby list. setUp resets it so that a
	/// joiner waits for a fresh list before it scans.
	/// </summary>
	private RoomInfo[]							roomInfos = null;
	/// <summary>
	/// Upper bound on random draws when OnJoinedLobby looks for an ID that no listed room already
	/// uses.
	/// </summary>
	private const int							searchUsefulRoomIdCount = 300;

	// PlayerNumTag 関連
	private const int							roomPlayerMax = 4;						//ルーム最大人数
	[SerializeField]
	private UnityEngine.UI.Image[]										playerNumTag;	// 1Pから4Pの番号
	[SerializeField]
	private UnityEngine.UI.Button teamCheckBtn;											// チーム情報を表示ボタン

	// キャラクター表示関連
	[SerializeField]
	private List<Profile.ProfileCharacter> topCharacterInfo;	// Userのキャラクター情報データリスト

	[SerializeField]
	private List<Animator> topCharacterAnimators;				// Userのキャラクターアニメーション

	[SerializeField]
	private UnityEngine.UI.Image[]										playerTag;		// Playerのタグ
	[SerializeField]
	private UnityEngine.UI.Image[]										otherTag;		// 他Playerのタグ

	/// <summary>
	/// Avatar objects keyed by player number. The dictionary is passed into IEnumSetPlayer, which
	/// fills it. An entry can hold null after its player leaves, so readers check both the key and
	/// the value.
	/// </summary>
	private	Dictionary<int, GameObject>									createdCharacters = new Dictionary<int, GameObject>();

	[SerializeField]
	private GameObject stampPrefab;												// スタンプのPrefab
	[SerializeField]
	private List<GameObject> createdStampList;									// スタンプ
	[SerializeField]
	private RectTransform stampScrollArea;										// スタンプのスクロールエリア
	[SerializeField]
	private UnityEngine.UI.ScrollRect stampScrollView;							// スクロール表示の制御
	[SerializeField]
	private ScrollEdgeArrow stampScrollEdgeArrowUp;								// 上矢印
	[SerializeField]
	private ScrollEdgeArrow stampScrollEdgeArrowDown;							// 下矢印

	[SerializeField]
	private GameObject		mainView;											// 画面遷移用
	[SerializeField]
	private GameObject		initBackGround;										// ロード画面、ワールドスタンドが出てくるまでの間

	// ローダー
	[System.NonSerialized]
	public Dictionary<int, Game.Core.Net.AssetLoader> loaders = new Dictionary<int, Game.Core.Net.AssetLoader>();

	// マッチングキャラクター動画
	[SerializeField]
	private List<Arena.MatchingWaitCharacter>									matchingWaitCharacters;		// 動画制御用
	[SerializeField]
	private List<GameObject>													matchingWaitCharacterRoot;					// 動画の親

	//クラス内で外部引数保持
	private TypedLobby lobbyName = new TypedLobby();

	//待機キャラクター
	[SerializeField]
	private Sprite vsPlayerWait;			// バトルしようぜ！吹き出し
	[SerializeField]
	private Sprite matchingNow;				// マッチング中吹き出し

	// えらびぬき
	[SerializeField]
	private UnityEngine.UI.Image[]		balloons;					// 選び抜きの吹き出し
	[SerializeField]
	private GameObject textTimerObj;		// 時間表示用のテキストを表示すかどうか
	[SerializeField]
	private UnityEngine.UI.Text textTimer;						// 時間表示用テキスト
	[SerializeField]
	private UnityEngine.UI.Button randomMatchButton;			// ランダムマッチボタン

	// レース開始
	[SerializeField]
	private UnityEngine.UI.Button raceStartButton;			// レース開始ボタン
	[SerializeField]
	private UnityEngine.UI.Button	inviteButton;					// 友だち誘う

	// 親
	[SerializeField]
	private SelectMode parentSelectMode;		// 親のSelectMode.cs

	/// <summary>
	/// Seconds the pre-race countdown starts from whenever it is (re)started.
	/// </summary>
	private const float							startCount = 30.0f;
	/// <summary>
	/// Applied as PhotonNetwork.BackgroundTimeout in OnConnectedToMaster.
	/// </summary>
	private const float							startCountMin = 10.0f;
	/// <summary>
	/// Only the host decrements this value. Other clients show the synced "timer" room property,
	/// and SetPlayer resets it to startCount.
	/// </summary>
	private float								mfStartTimeCount = 0.0f;	// 開始時間
	/// <summary>
	/// Two uses: the parity offset that OnClickStamp adds to stamp IDs, and the base added to each
	/// actor ID for the "viewId_" room properties.
	/// </summary>
	private const int							stampIdOffset = 10000;		// スタンプ識別用の番号
	/// <summary>
	/// Time.time when the joiner began connecting. It is compared with ARENA_RANDOM_ROOM_TIMEOUT
	/// while the room search runs.
	/// </summary>
	private float								randomJoinStartTime = 0;

	/// <summary>
	/// Seconds a stamp stays shown before UpdateStamp clears it. Read from SettingMaster in setUp.
	/// </summary>
	private float								stampLimit = 0;				// スタンプ表示時間
	private float								stampStartTime = 0;			// スタンプを出した時間
	/// <summary>
	/// Its parity picks whether OnClickStamp adds stampIdOffset, so consecutive stamps alternate
	/// between the two ID ranges.
	/// </summary>
	private int									stampCount = 0;				// 出した数

	public bool IsStartRace{
		get{ return mbStartRace; }
	}

	/// <summary>
	/// Static, so disconnect (itself static) can set it. OnDisconnectedFromPhoton skips the
	/// error-back navigation when it is true.
	/// </summary>
	private static bool		mbCallCommonClose = false;		// commonシーン側から抜けたかどうか

	/// <summary>
	/// setUp stores "-1" when no room ID was given, which marks free (random) matching.
	/// </summary>
	public bool IsMatchModeFree()
	{
		return mInputID == "-1";
	}

	/// <summary>
	/// Resets all lobby state for a new session and selects the first connection step for Update.
	/// Call it before the lobby is shown. It also clears avatars, rebuilds the stamp buttons and
	/// shows the loading background until a room is joined.
	/// </summary>
	public void setUp(FriendRaceMenu.MATCHING_TYPE type, int inputID = -1)
	{
		mbHost = false;
		mbStartRace = false;
		meMatchType = type;
		roomInfos = null;
		if(inputID == -1){
			mInputID = "-1";
			titleFree.SetActive(true);
			titleRoomEntry.SetActive(false);
		}else{
			// Zero-pads to five digits to match passWard strings made by OnJoinedLobby, for
			// example 42 -> "00042".
			mInputID = string.Format("{0:D5}", inputID);
			titleFree.SetActive(false);
			titleRoomEntry.SetActive(true);
		}
		
		// UIの初期化
		randomMatchButton.gameObject.SetActive(false);
		randomMatchButton.interactable = true;
		inviteButton.interactable = true;
		for (int i=0; i<balloons.Length; i++) {
			balloons[i].sprite = vsPlayerWait;
		}

		// レース開始ボタン初期化
		raceStartButton.gameObject.SetActive(false);
		raceStartButton.interactable = false;
		SetStartButtonAnimation(false);

		// 友だち招く
		inviteButton.gameObject.SetActive(false);

		// 部屋作成時
		if(meMatchType == FriendRaceMenu.MATCHING_TYPE.CREATE){
			titleRoomEntry.SetActive(false);
			meConnectSeq = SEQ.SEQ_START;
		}else if(meMatchType == FriendRaceMenu.MATCHING_TYPE.JOIN){
			meConnectSeq = SEQ.SEQ_JOIN_START_CHILD;
		}

		// ロビーネームを決める
		lobbyName.Name = "Friend";

		// 部屋名の初期化
		for(int i=0; i<playerNumTag.Length; i++){
			playerNumTag[i].gameObject.SetActive(false);
		}

		for(int i=0; i<playerTag.Length; i++){
			playerTag[i].gameObject.SetActive(false);
		}
		for(int i=0; i<otherTag.Length; i++){
			otherTag[i].gameObject.SetActive(false);
		}
		// destroyChar destroys the avatars, removes their keys and their receivedSetPlayerRpcIds
		// entries, and resets every wait character.
		destroyChar();
		if(createdCharacters != null) {
			foreach(KeyValuePair<int, GameObject> d in createdCharacters)
			{
				GameObject.Destroy(d.Value.gameObject);
			}
		}
		createdCharacters = new Dictionary<int, GameObject>();
		foreach(var matchingWaitChara in matchingWaitCharacters){
			if(matchingWaitChara != null){
				matchingWaitChara.Setup(false, false);
				matchingWaitChara.SetActiveTimer();
			}
		}

		// Old stamp buttons are destroyed before LoadStamp adds new ones, so repeated setUp calls
		// don't stack duplicates.
		foreach(var stamp in createdStampList){
			GameObject.Destroy(stamp);
		}
		createdStampList.Clear();

		StartCoroutine(LoadStamp());

		stampLimit = SettingMaster.Get<float>("LOBBY_STAMP_TIME");

		loaders.Clear();
		// The main view stays hidden and exit stays disabled until OnJoinedRoom (host) or
		// createPlayer (joiner) swaps the views in.
		mainView.SetActive(false);
		initBackGround.SetActive(true);
		exitButton.interactable = false;

		textTimerObj.SetActive(false);
	}

	/// <summary>
	/// Creates one stamp button per parent sprite, then sizes the scroll area for a grid of four
	/// per row where two rows fit without scrolling. All work happens before its single yield, so
	/// the buttons exist after the first step.
	/// </summary>
	public IEnumerator LoadStamp()
	{
		int num = parent.stampSprites().Length;
		for(int i=0; i<num; ++i)
		{
			// Copies the index per iteration. A for-loop variable is shared across iterations, so
			// capturing i would give every listener the final value.
			int cnt = i;
			var stamp = Utility.CreateGameObject(stampPrefab, stampScrollArea);
			stamp.GetComponent<UnityEngine.UI.Image>().sprite = parent.stampSprites()[i];
			stamp.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => OnClickStamp(cnt));
			createdStampList.Add(stamp);
		}

		// Eight or fewer stamps fit in the visible two rows of four, so scrolling and the arrows
		// are turned off.
		if(8 >= num)
		{
			stampScrollView.enabled = false;
			stampScrollEdgeArrowUp.gameObject.SetActive(false);
			stampScrollEdgeArrowDown.gameObject.SetActive(false);
		}
		else
		{
			// Extra rows beyond the visible two. Example: 13 stamps -> CeilToInt(3.25) = 4 rows,
			// minus 2 = 2, so the height grows by 2 × (cell height + grid spacing).
			int cntY = UnityEngine.Mathf.CeilToInt(num / 4.0f) - 2;

			Vector2 sz = stampScrollArea.sizeDelta;
			float szOffsetY = sz.y;

			sz.y += stampPrefab.GetComponent<RectTransform>().sizeDelta.y * cntY
				+ stampScrollArea.GetComponent<UnityEngine.UI.GridLayoutGroup>().spacing.y * cntY;
    		stampScrollArea.sizeDelta = sz;

			stampScrollEdgeArrowUp.limitup = 0;
			// The arrows use the added height as the scroll range, from 0 at the top down to the
			// growth.
			stampScrollEdgeArrowDown.limitDown = sz.y - szOffsetY;
		}
		yield return null;
	}

	#region COMMON

	/// <summary>
	/// Caches the animator on the start button's parent. SetStartButtonAnimation uses it, so it
	/// must run before setUp.
	/// </summary>
	void Awake()
	{
		// えらびぬき
		parentRaceStartButtonAnimator = raceStartButton.transform.parent.GetComponent<Animator>();
	}

	void Start()
	{
	}

	void Update()
	{
		// Checked on every frame. Once the error dialog is open, the guard below returns early so
		// the reset, dialog and back navigation are not repeated each frame.
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			// ネットワークに繋がっていない場合ダイアログを出す
			// 処理が完了しているかチェックを行い、開始可能な状態に出ないなら戻るボタンだけを有効にする。
			// 戻るとすべてのデータを無効化させる
			if (FriendRaceMenu.GetMatchingLobby().IsActiveErrorDialog()) {
				// 開いている状態で無限ループされてしまうのでスルー
				return;
			}
			ResetStartRaceStatus();
			FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.CONNECT_ERROR);
			FriendRaceMenu.GetMatchingLobby().OnClickBack();
		}

		// Connection state machine. Photon callbacks move it between waiting states: OnJoinedLobby
		// sets SEQ_CREATE_ROOM, and OnPhotonJoinRoomFailed or OnPhotonCreateRoomFailed set error
		// or retry states.
		switch (meConnectSeq) 
		{
		case SEQ.SEQ_START: 
		{
			// Host path. The next step comes from OnConnectedToMaster, which joins the lobby, and
			// then OnJoinedLobby, which creates the room.
			PhotonNetwork.ConnectUsingSettings(Game.Core.Net.ServerSettings.GetServerName());
			meConnectSeq = SEQ.SEQ_JOIN_LOBBY_WAIT;
			break;
		}
		case SEQ.SEQ_JOIN_LOBBY_WAIT:
			break;

		// Moves to SEQ_WAIT on the frame after CreateRoom was issued, without waiting for
		// OnCreatedRoom.
		case SEQ.SEQ_CREATE_ROOM:
		{
			meConnectSeq = SEQ.SEQ_WAIT;
			break;
		}
		case SEQ.SEQ_WAIT:
		{
			UpdateStamp();

			// ホストはフリーIDを検索し、プレイヤー番号を付与する
			if(true == IsHost(PhotonNetwork.player)) {
				var playerList = PhotonNetwork.playerList;
				foreach(var photonPlayer in playerList) {
					if (photonPlayer.IsLocal == false && photonPlayer.CustomProperties.ContainsKey("playerNum")) {
						int playerNum = (int)photonPlayer.CustomProperties["playerNum"];
						if(0 == playerNum) {
							int playerIndex = getFreePlayerIndex();
							if(1 < playerIndex)
								photonPlayer.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){{"playerNum", playerIndex}});
						}
					}
				}
			}
			break;
		}
		// Joiner path. It connects and starts the room-search timeout clock. OnConnectedToMaster
		// joins the lobby, and OnReceivedRoomListUpdate fills roomInfos.
		case SEQ.SEQ_JOIN_START_CHILD:
		{
			PhotonNetwork.ConnectUsingSettings(Game.Core.Net.ServerSettings.GetServerName());
			meConnectSeq = SEQ.SEQ_JOIN_ROOM_WAIT_CHILD;
			randomJoinStartTime = Time.time;
			break;
		}
		case SEQ.SEQ_JOIN_ROOM_WAIT_CHILD:
		{
			// ルーム検索中でタイムアウトしたら戻る
			if(Time.time - randomJoinStartTime > SettingMaster.Get<float>("ARENA_RANDOM_ROOM_TIMEOUT"))
			{
				FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_TIMEOUT);
				FriendRaceMenu.GetMatchingLobby().OnClickBack();
			}

			// ルーム情報を検索中ならコネクトする
			if (roomInfos != null) 
			{
				bool isRoom = false;

				//部屋作成
				for(int i=0; i<roomInfos.Length; i++)
				{
					RoomInfo roomInfo = roomInfos[i];
					string key = roomInfo.Name;
					ExitGames.Client.Photon.Hashtable roomProperties = roomInfo.CustomProperties;

					// Skips rooms that show no lobby-listed properties. The host lists
					// matchingState, passWard and isRandom in OnJoinedRoom.
					if (roomProperties.Count == 0) 
					{
						continue;
					}

					ROOM_SEQ roomSeq = (ROOM_SEQ)roomProperties["matchingState"];

					string passWard = (string)roomProperties["passWard"];

					//ルーム確認
					if (roomSeq == ROOM_SEQ.SEQ_JOIN && roomInfo.PlayerCount >= 1 && roomInfo.IsOpen) 
					{
						// Exact password match. It joins if there are fewer than four players, and
						// otherwise marks the room as found but full. The break ends the scan
						// either way.
						if(passWard == mInputID) {
							if(roomInfo.PlayerCount < roomPlayerMax)
							{
								bool ret = PhotonNetwork.JoinRoom(key);
								Debug.Log("Room Find()");
								if(ret)
								{
									meConnectSeq = SEQ.SEQ_JOIN_ROOM_IN_CHILD;
								}else{
									isRoom = true;
								}
							}else{
								isRoom = true;
							}
							break;
						}else if(int.Parse(mInputID) == -1 && roomInfo.PlayerCount < roomPlayerMax){
							bool roomIsRandom = (bool)roomProperties["isRandom"];

							if(roomIsRandom){
								bool ret = PhotonNetwork.JoinRoom(key);
								Debug.Log("Room Find()");
								if(ret)
								{
									meConnectSeq = SEQ.SEQ_JOIN_ROOM_IN_CHILD;
								}
								break;
							}
						}
					}else{
						// A room with the entered password that is closed or already starting
						// counts as found, so the message reports it as full rather than missing.
						if(passWard == mInputID) 
						{	
							isRoom = true;
							break;
						}
					}
				}

				// Only an entered ID (parsed value above 0, for example "00042" -> 42) fails right
				// after the scan. Free mode keeps waiting for list updates until the timeout.
				if(meConnectSeq != SEQ.SEQ_JOIN_ROOM_IN_CHILD && int.Parse(mInputID) > 0){
					if(isRoom){
						FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_MEMBER_MAX);
					}else{
						FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_ROOM_UNFIND);
					}
					FriendRaceMenu.GetMatchingLobby().OnClickBack();
				}
			}
			break;
		}
		case SEQ.SEQ_JOIN_ROOM_IN_CHILD:
		{
			// Joiner in the room. Stamps are synced, and exit is enabled once an avatar entry
			// exists for this client's assigned number.
			UpdateStamp();

			if(PhotonNetwork.room != null && PhotonNetwork.player != null && PhotonNetwork.player.CustomProperties.ContainsKey("playerNum"))
			{
				int playerNum = (int)PhotonNetwork.player.CustomProperties["playerNum"];
				if(playerNum > 1){
					if (createdCharacters.ContainsKey(playerNum - 1) && createdCharacters[playerNum - 1] != null) {
						exitButton.interactable = true;
					}
				}
			}
			break;
		}
		}

		// Each frame, hides the children of every wait-character root from index 2 up to, but not
		// including, the last one. Example: with 5 children, indices 2 and 3 are hidden and 0, 1
		// and 4 are left alone.
		for(int i = 0; i < matchingWaitCharacterRoot.Count; i++){
			for(int l = matchingWaitCharacterRoot[i].transform.childCount, j = 2; j < l -1; j++){
				Transform trans = matchingWaitCharacterRoot[i].transform.GetChild(j);
				trans.gameObject.SetActive(false);
			}
		}
		// ルームが有る時のみ表示
		if(PhotonNetwork.room != null){
			ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.room.CustomProperties;

			// えらびぬきボタン表示
			if(mbHost) {
				if(!(bool)PhotonNetwork.room.CustomProperties["isRandom"]){
					if(PhotonNetwork.room.PlayerCount >= 4){
						randomMatchButton.interactable = false;
						inviteButton.interactable = false;
					}else{
						randomMatchButton.interactable = true;
						inviteButton.interactable = true;
					}
				}
			}
			if(PhotonNetwork.room.PlayerCount > 1) {
				if(mbHost) {
					raceStartButton.gameObject.SetActive(true);
					raceStartButton.interactable = true;
					// isStart is set by OnClickStart and cleared by SetPlayer or
					// ResetStartRaceStatus. It stops the start-button animation from coming back
					// after a press.
					if(isStart == false) {
						SetStartButtonAnimation(true);
					}
				}

				// The first frame with two or more players shows the timer, resets it to
				// startCount and has the host publish it. The timer is hidden again below two
				// players, so each new gathering restarts from startCount.
				if(textTimerObj.activeInHierarchy == false){
					textTimerObj.gameObject.SetActive(true);
					mfStartTimeCount = startCount;
					textTimer.text = "" + mfStartTimeCount;
					if(mbHost){
						PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){{"timer", (int)mfStartTimeCount}});
					}
				}else if(PhotonNetwork.room.CustomProperties.ContainsKey("timer")){
					int syncTime = (int)PhotonNetwork.room.CustomProperties["timer"];
					//待ち時間経過処理
					if(mbHost){
						int beforeTime = (int)mfStartTimeCount;
						mfStartTimeCount = mfStartTimeCount - Time.deltaTime;
						int nowTime = (int)mfStartTimeCount;
						if(beforeTime != nowTime){
							PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){{"timer", (int)mfStartTimeCount}});
						}
					}

					//時間表示
					if(syncTime < 0)
						syncTime = 0;
					textTimer.text = syncTime.ToString();

					//タイムアウトで開始処理へ
					if(syncTime == 0){
						RaceStart();
					}
				}
			}else{
				// Dropping to one player hides the timer, which makes the next frame with two
				// players restart the countdown.
				textTimerObj.gameObject.SetActive(false);
				raceStartButton.interactable = false;
				SetStartButtonAnimation(false);
			}

			// This is not switched back here. setUp restores vsPlayerWait.
			bool random = (bool)roomProperties["isRandom"];
			if(random){
				for (int i=0; i<balloons.Length; i++) {
					balloons[i].sprite = matchingNow;
				}
			}
		}
	}
	#endregion COMMON

	#region Raceスタートに関わる処理

	/// <summary>レース開始ボタンが押されたら</summary>
	public void OnClickStart()
	{
		SetStartButtonAnimation(false);
		isStart = true;

		RaceStart();
	}

	// レース開始時に呼び出される関数
	public void RaceStart()
	{
		if(mbHost){
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
				{"matchingState", FriendMatchingLoby.ROOM_SEQ.SEQ_JOIN_END}
			});
		}
		if(mbStartRace){
			return;
		}

		// Closing the room keeps new players from joining in the middle of the start sequence.
		PhotonNetwork.room.IsOpen = false ;

		view.RPC("StartRace", PhotonTargets.AllBuffered);
	}

	/// <summary>場所更新処理</summary>
	[PunRPC]
	public void StartRace() {
		// Hostの状態変化でBufferされた命令が来た場合止める
		if((ROOM_SEQ)PhotonNetwork.room.CustomProperties["matchingState"] != ROOM_SEQ.SEQ_JOIN_END) {
			return;
		}
		// レース開始ボタンを押せないようにする
		exitButton.interactable = false;

		Debug.Log("StartRace");

		// すでにレースを開始していたらすぐに戻る
		if(mbStartRace){
			return;
		}

		mbStartRace = true;

		ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.room.CustomProperties;

		// Cleared because startRaceConnection refills it with one entry per player.
		FriendRaceData.GetData().customPropaties.Clear();

		//レースへ移行
		if((int)PhotonNetwork.player.CustomProperties["playerNum"] == 1){
			if((int)roomProperties["rule"] == 0){
				UserData.GetRaceData().type = GameController.NetworkType.FRIEND_BATTLE_SERVER;
			}else if((int)roomProperties["rule"] == 1){
				UserData.GetRaceData().type = GameController.NetworkType.FRIEND_CHICKEN_SERVER;
			}
		}else{
			if((int)roomProperties["rule"] == 0){
				UserData.GetRaceData().type = GameController.NetworkType.FRIEND_BATTLE_CLIANT;
			}else if((int)roomProperties["rule"] == 1){
				UserData.GetRaceData().type = GameController.NetworkType.FRIEND_CHICKE_CLIANT;
			}
		}

		// 本来はサーバーから受け取る情報
		if((int)roomProperties["rule"] == 0){
			UserData.GetRaceData().conditionName = "1位でゴールしたら勝利!!";
		}else if((int)roomProperties["rule"] == 1){
			UserData.GetRaceData().conditionName = "制限時間ギリギリでゴールしたら勝利!!";
		}

		FriendRaceData.GetData().ruleID = (int)roomProperties["rule"];
		FriendRaceData.GetData().lvCrrectID = (int)roomProperties["lvCrrect"];
		FriendRaceData.GetData().ruleText = (string)roomProperties["ruleText"];
		FriendRaceData.GetData().lvCrrectText = (string)roomProperties["lvCrrectText"];
		FriendRaceData.GetData().courseName = (string)roomProperties["stageName"];
		FriendRaceData.GetData().col = (string)roomProperties["col"];
		
		int lvCorrectNum = (int)roomProperties["lvCrrectNum"];
		// The handle is also checked by OnPhotonPlayerDisconnected to tell whether a race start is
		// in progress.
		startRaceCoroutine = StartCoroutine(startRaceConnection((int)roomProperties["courseId"], lvCorrectNum));
	}

	/// <summary>
	/// Phases: wait until every player's SetPlayer has been handled, snapshot all player
	/// properties, mark this client ready, wait for everyone to be ready, call the start API, wait
	/// out character swaps, then write per-player data into the room and change to the race. Each
	/// wait checks CheckStartRaceStatus, which ends the coroutine if the host's room state is no
	/// longer SEQ_JOIN_END.
	/// </summary>
	private System.Collections.IEnumerator startRaceConnection(int courseId, int charaLevelAdjustId)
	{
		yield return null;
		
		// 全員分の見た目取得が終了していたら先読み処理へ移行

		while (receivedSetPlayerRpcIds.Count < PhotonNetwork.playerList.Length) {
			if (CheckStartRaceStatus() == false) {
				// 中断処理されたので処理を終了
				yield break;
			}
			yield return null;
		}


		// プレイヤーの番号を決める※ホストからの命令が来る事もある
		int newPlayerID = (int)PhotonNetwork.player.CustomProperties["playerNum"];
		UserData.GetRaceData().playerId = newPlayerID;

		// 本番制御のためにプレイヤー情報を
		PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
			{"playerNum", newPlayerID}
		});

		//レース時パラメータ保持
		FriendRaceData FriendData = FriendRaceData.GetData();
		
		int	playerCount = 0;

		var userIdList = new List<int>();

		var myData = UserData.GetPlayerData();
		foreach(PhotonPlayer photonPlayer in PhotonNetwork.playerList) 
		{
			//他クライアントのデータセット
			
			ExitGames.Client.Photon.Hashtable pro = new ExitGames.Client.Photon.Hashtable();
			foreach(System.Collections.DictionaryEntry entry in photonPlayer.CustomProperties){
				pro.Add(entry.Key, entry.Value);
			}
			
			int playerNum = (int)photonPlayer.CustomProperties["playerNum"];
			
			string _playerNum = "" + playerNum;
			
			FriendData.customPropaties.Add(_playerNum, pro);

			// IDs that are not this user's are parsed as integers and become up to three
			// opponents, with 0 for empty seats. Example: three players give two IDs and a 0.
			// Int32.Parse throws on a non-numeric ID.
			string userId = (string)photonPlayer.CustomProperties["userID"];
			if (userId != myData.id) {
				userIdList.Add(Int32.Parse(userId));
			}

			playerCount++;
		}

		FriendData.playerCount = playerCount;
		Debug.Log("startRaceConnection");

		int opponent1MemberId = userIdList.Count > 0 ? userIdList[0] : 0;
		int opponent2MemberId = userIdList.Count > 1 ? userIdList[1] : 0;
		int opponent3MemberId = userIdList.Count > 2 ? userIdList[2] : 0;

		FriendRaceMenu.GetMatchingLobby().SetExitButtonEnabled(false);

		// If the menu has already left the matching-lobby mode, it is sent back before the race
		// sync continues.
		if (FriendRaceMenu.GetMatchingLobby().getMode() != SelectMode.MODE.MATCHING_LOBBY) {
			FriendRaceMenu.GetMatchingLobby().OnClickBack();
		}

		yield return null;

		// レース開始前に見た目を作り終わったら同期状態に入れておく
		PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
			{"matchingState", FriendMatchingLoby.SEQ.SEQ_READY_RACE}
		});


		// Waits until every player reports SEQ_READY_RACE. The cast assumes each player has the
		// key, which GetPhotonPlayer sets on joining.
		while (PhotonNetwork.playerList.Count(p => (FriendMatchingLoby.SEQ)p.CustomProperties["matchingState"] == FriendMatchingLoby.SEQ.SEQ_READY_RACE) < PhotonNetwork.playerList.Count()) {
			if (CheckStartRaceStatus() == false) {
				// 中断処理されたので処理を終了
				yield break;
			}
			yield return null;
		}


		
		var con = new FriendRaceStartConnection(
			courseId,
			charaLevelAdjustId,
			opponent1MemberId,
			opponent2MemberId,
			opponent3MemberId
			);
		con.Connect(true);
		while(false == con.isDone) {
			yield return null;
		}
		FriendRaceStartResponse response = con.GetResponse();
		Debug.Log("FriendRaceStartConnection");

		//レスポンス
		if(true == string.IsNullOrEmpty(con.error) &&
		   con.responseCode == HttpStatus.OK) {
			RaceData raceData = UserData.GetRaceData();
			
			// Master更新
			MasterData.GetInstance().SetGimmickMaster(response.gimmicks);
			MasterData.GetInstance().SetAttributeMaster(response.lanes);
			
			// 受け取ったデータは事前に参照したい
			raceData.SetFriendRaceStageResponse(response);
			
			// The item's stored count is set to the server's item_num minus one.
			if(response.unit.item != null) {
				raceData.myItemId = Base.Util.StringUtil.ToInt(response.unit.item.item_id);
				PlayerData.SetRaceItemCount(Base.Util.StringUtil.ToInt(response.unit.item.item_id), Base.Util.StringUtil.ToInt(response.unit.item.item_num) -1 );
			} else {
				raceData.myItemId = 0;
			}
			
			FriendRaceData.GetData().response = response;
			FriendRaceData.GetData().thumnail = AssetData.GetFriendRaceThumbnail(response.course.image_path);

			// Waits until no player has "isSwap" set, so a swap in progress has published its new
			// charaId values before they are copied into the room.
			while (true) {
				bool isOk = true;
				foreach (var p in PhotonNetwork.playerList) {
					if (p.CustomProperties.ContainsKey("isSwap") && ((bool)p.CustomProperties["isSwap"])) {
						isOk = false;
						break;
					}
				}

				if (isOk) {
					break;
				}
				yield return null;
			}

			if(PhotonNetwork.connectionStateDetailed != ClientState.Joined)
			{
				mbStartRace = false;
				OnDisconnectedFromPhoton();
				yield break;
			}

			// If everyone else left during the request, this client reverts to a waiting lobby:
			// its own state goes back to SEQ_NONE, the room returns to SEQ_JOIN and reopens, exit
			// is re-enabled, and the coroutine ends without starting the race.
			if(PhotonNetwork.playerList.Count() == 1){
				// キャンセルしかけた時とかも無視
				if(PhotonNetwork.connectionStateDetailed == ClientState.Joined){
					PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
						{"matchingState", FriendMatchingLoby.SEQ.SEQ_NONE}
					});
					
					PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
						{"matchingState", FriendMatchingLoby.ROOM_SEQ.SEQ_JOIN}
					});
					PhotonNetwork.room.IsOpen = true;
				}

				FriendRaceMenu.GetMatchingLobby().SetExitButtonEnabled(true);
				mbStartRace = false;

				exitButton.interactable = true;

				yield break;
			}

			yield return null;

			if(PhotonNetwork.room == null)
			{
				mbStartRace = false;
				OnDisconnectedFromPhoton();
				yield break;
			}

			ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.room.CustomProperties;

			// Writes each player's data under keys suffixed with that player's number, for example
			// "charaId1_3" for player 3. "viewId_" is stampIdOffset plus the Photon actor ID, such
			// as 10000 + 2 = 10002.
			foreach (PhotonPlayer p in PhotonNetwork.playerList)
			{
				int playerNum = (int)p.CustomProperties["playerNum"];
				roomProperties = new ExitGames.Client.Photon.Hashtable(){
					{"viewId_" + playerNum, stampIdOffset+p.ID},
					{"charaId1_" + playerNum, p.CustomProperties["charaId1"]},
					{"charaId2_" + playerNum, p.CustomProperties["charaId2"]},
					{"charaId3_" + playerNum, p.CustomProperties["charaId3"]},
					{"userId_" + playerNum, p.CustomProperties["userID"]},
					{"name_" + playerNum, p.CustomProperties["name"]}
				};
				PhotonNetwork.room.SetCustomProperties(roomProperties);
			}
			DailyFriendBattleAdjust();

			StartCoroutine(Analytics.TrackEvent(Analytics.RACE_FRIEND, raceData.stageId.ToString(), 1));
			// Avatars are destroyed before changeRace hands control to the race.
			destroyChar();
			parent.changeRace();
		}else{
			// リクエストでエラーが発生した場合

			if(response != null){
				if(response.message == "not found course"){
					FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_START_ERROR);
				}else if(response.message == "not found stage"){
					FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_START_ERROR);
				}else if(response.message == "not found chara level adjust"){
					FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_START_ERROR);
				}else if(response.message == "dont met conditions"){
					FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_START_ERROR);
				}else if(response.message == "shortage unit item"){
					FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_START_ERROR);
				}else if(response.message == "not found opponent1 member"){
					FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_START_ERROR);
				}else if(response.message == "not found opponent2 member"){
					FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_START_ERROR);
				}else if(response.message == "not found opponent3 member"){
					FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_START_ERROR);
				}else{
					if(null == BaseSystem.GetException()) {
						BaseSystem.SetException(new System.Exception(con.error));
					}
				}
			}
			// On failure the client clears its start flag, resets its own state to SEQ_NONE if
			// still joined, disconnects, and passes any pending exception to BaseSystem.
			mbStartRace = false;

			// キャンセルしかけた時とかも無視
			if(PhotonNetwork.connectionStateDetailed == ClientState.Joined){
				PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
					{"matchingState", FriendMatchingLoby.SEQ.SEQ_NONE}
				});
			}

			disconnect();

			BaseSystem.HandlingException();
		}
	}

	/// <summary>
	/// Returns false when the room is gone or its state has left SEQ_JOIN_END, and in that case
	/// resets the start status. Calling it from inside startRaceConnection also stops that
	/// coroutine through its stored handle.
	/// </summary>
	private bool CheckStartRaceStatus() {
		if (PhotonNetwork.room == null || (ROOM_SEQ)PhotonNetwork.room.CustomProperties["matchingState"] != ROOM_SEQ.SEQ_JOIN_END) {
			// 中断処理
			ResetStartRaceStatus();
			return false;
		}
		return true;
	}

	/// <summary>
	/// True only while connected and with this player's "matchingState" at SEQ_READY_RACE.
	/// </summary>
	public bool IsReadyChangeRace() {
		if (!PhotonNetwork.connected) {
			// 接続されていない場合抜ける
			return false;
		}
		var cp = PhotonNetwork.player.CustomProperties;
		if (!cp.ContainsKey("matchingState")) {
			return false;
		}
		return (FriendMatchingLoby.SEQ)cp["matchingState"] == FriendMatchingLoby.SEQ.SEQ_READY_RACE;
	}

	#endregion


	/// <summary>
	/// Sends the daily friend-battle analytics event at most once per session, guarded by
	/// Analytics.isPlayFriendBattleSend. The first recorded play only stores the time. Later plays
	/// send the event when the day of month differs from the stored one and then update it, for
	/// example last on the 5th and now on the 6th.
	/// </summary>
	private void DailyFriendBattleAdjust()
	{
		if(Analytics.isPlayFriendBattleSend) return;

		//	起動日付が記録されていない場合
		if(SaveData.GetInstance().lastPlayFriendBattleTime == 0)
		{
			SaveData.GetInstance().lastPlayFriendBattleTime = Base.Util.TimeUtil.GetUnixTime(ServerDateTime.Now);
			Analytics.isPlayFriendBattleSend = true;
		}
		else
		{
			DateTime now 		= Game.Core.Net.ServerDateTime.Now;
			DateTime lastLaunch = Base.Util.TimeUtil.GetDateTime(SaveData.GetInstance().lastPlayFriendBattleTime);

			Debug.Log("now = " + now.Day);
			
			Debug.Log("last = " + lastLaunch.Day);
			
			if(now.Day != lastLaunch.Day)
			{
				Analytics.AdjustTrackEvent("daily_play_friendbattle");
				
				SaveData.GetInstance().lastPlayFriendBattleTime = Base.Util.TimeUtil.GetUnixTime(ServerDateTime.Now);
			}
			
			Analytics.isPlayFriendBattleSend = true;
		}
	}

	#region 通信処理

	/// <summary>
	/// Photon callback after the JoinLobby in OnConnectedToMaster. It resets the handled-SetPlayer
	/// list. Only the CREATE path acts here, while joiners wait for room lists in Update.
	/// </summary>
	void OnJoinedLobby()
	{
		receivedSetPlayerRpcIds = new List<int>();
		raceStartButton.gameObject.SetActive(false);
		SetStartButtonAnimation(false);
		// ロビーネームを作る処理
		if(meMatchType == FriendRaceMenu.MATCHING_TYPE.CREATE) {
			// 初期データを渡す
			PhotonNetwork.player.SetCustomProperties (new ExitGames.Client.Photon.Hashtable(){});

			PhotonNetwork.autoCleanUpPlayerObjects = false;

			// ランダムに確認用のパスワードを決める
			string newPassWard = "";
			if(roomInfos != null){
				for(int i=0; i<searchUsefulRoomIdCount; i++)
				{
					bool isOverLap = false;
					int newRandomID = UnityEngine.Random.Range(0,100000); //ID作成

					//検索した
					foreach(RoomInfo roomInfo in roomInfos) {
						if(roomInfo.Name == String.Format("{0:D5}", newRandomID)){
							isOverLap = true;
							break;
						}
					}

					if(isOverLap == false){
						newPassWard = String.Format("{0:D5}", newRandomID);
						break;
					}
				}
			}else{
				int newRandomID = UnityEngine.Random.Range(0,100000); //ID作成
				newPassWard = String.Format("{0:D5}", newRandomID);
			}

			// ルームを作成する処理
			RoomOptions roomOptions = new RoomOptions();

			// The rule parameters become room properties, which StartRace and getRoomStageDetail
			// read back.
			DetailParam detailParam = parent.getRuleParam();//ルールパラメータもらう
			Debug.Log("detailParam.mLvCorrectText" + detailParam.mLvCorrectText);
			
			roomOptions.MaxPlayers = roomPlayerMax;
			roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable(){
				{"matchingState", FriendMatchingLoby.ROOM_SEQ.SEQ_JOIN},
				{"passWard", newPassWard},
				{"isRandom", false},
				{"courseId", detailParam.miCourseID},
				{"stage", detailParam.miStageID},
				{"rule", detailParam.miRule},
				{"lvCrrect", detailParam.miLvCorrect},
				{"ruleText", detailParam.mRuleText},
				{"lvCrrectText", detailParam.mLvCorrectText},
				{"lvCrrectNum", detailParam.miLvCorrectNum},
				{"stageName", detailParam.mStageName},
				{"col", detailParam.mColor}
			};

			//部屋作成
			PhotonNetwork.CreateRoom(newPassWard, roomOptions, lobbyName);
			
			meConnectSeq = SEQ.SEQ_CREATE_ROOM;
			
			roomIDText.text = newPassWard;
			roomIDTextTeamDetail.text = newPassWard;
			roomIDTextInvite.text = newPassWard;


		}
	}

	void OnCreatedRoom()
	{
		Debug.Log("OnCreatedRoom()");
	}

	// ルームが生成された時に呼び出される関数
	void OnJoinedRoom()
	{
		Debug.Log("OnJoinedRoom()");
		
		// プレイヤー情報の初期化
		GetPhotonPlayer();
		
		int playerNum = 0;
		
		exitButton.gameObject.SetActive(true);
		exitMenuButton.gameObject.SetActive(false);
		Utility.SetLocalScale(exitMenuButton.transform, 1, 1);
		exitButton.interactable = false;
		teamCheckBtn.gameObject.SetActive(false);

		titleFree.SetActive(false);
		titleRoomEntry.SetActive(false);
		parentSelectMode.stopBalloon();

		PhotonNetwork.player.SetCustomProperties( new ExitGames.Client.Photon.Hashtable(){
			{"matchingState", FriendMatchingLoby.SEQ.SEQ_NONE}
		});

		if(meMatchType == FriendRaceMenu.MATCHING_TYPE.CREATE) {
			TickerController.SetTickerMessage(TickerMaster.SCREEN_RACE_FRIEND_RACE_ROOM, 0, 0);
			// Photonが使うプロパティが指定される
			PhotonNetwork.room.SetPropertiesListedInLobby(new string[]{"matchingState", "passWard", "isRandom"});
			// SetPlayerIsHost and SetPlayerNum write only when the key already exists, and
			// GetPhotonPlayer has just added both keys.
			SetPlayerIsHost(PhotonNetwork.player, true);
			playerNum = 1;
			SetPlayerNum (PhotonNetwork.player, playerNum);
			randomMatchButton.gameObject.SetActive(true);

			inviteButton.gameObject.SetActive(mbListCall);
			raceStartButton.gameObject.SetActive(true);
			SetStartButtonAnimation(true);

			mbHost = true;

			initBackGround.SetActive(false);
			mainView.SetActive(true);
			parent.closeMainMenu();

			// 生成したアバターの情報を使う処理
			view.RPC("SetPlayer", PhotonTargets.AllBuffered, playerNum);
			exitButton.interactable = true;
		}else if(meMatchType == FriendRaceMenu.MATCHING_TYPE.JOIN) {
			StartCoroutine(createPlayer());	
		}
	}

	/// <summary>
	/// Polls each frame until the host has given this client a number above 1 (done in the host's
	/// SEQ_WAIT step), then shows the room ID and main view and sends its own buffered SetPlayer.
	/// This loop has no timeout.
	/// </summary>
	private System.Collections.IEnumerator createPlayer()
	{
		int playerNum = 0;
		raceStartButton.gameObject.SetActive(false);
		SetStartButtonAnimation(false);

		while (true) {
			// プレイヤー番号を取得
			var cp = PhotonNetwork.player;
			playerNum = (int)cp.CustomProperties["playerNum"];

			if (playerNum > 1) {
				break;
			}

			yield return null;
		}

		Debug.Log("*** playerNum : " + playerNum);

		SetPlayerIsHost(PhotonNetwork.player, false);

		ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.room.CustomProperties;
		roomIDText.text = (string)roomProperties["passWard"];
		roomIDTextTeamDetail.text = (string)roomProperties["passWard"];
		roomIDTextInvite.text = (string)roomProperties["passWard"];

		initBackGround.SetActive(false);
		mainView.SetActive(true);
		parent.closeMainMenu();
		
		view.RPC("SetPlayer", PhotonTargets.AllBuffered, playerNum);
	}

	// プレイヤーにホストかどうかを設定する処理
	private void SetPlayerIsHost(PhotonPlayer player, bool isHost) {
		ExitGames.Client.Photon.Hashtable cp = player.CustomProperties;
		
		if(!cp.ContainsKey("isHost")){ return; }
		
		player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){{"isHost", isHost}});
		Debug.Log("SetPlayerIsHost()");
	}

	/// <summary>
	/// A player without the "isHost" key counts as not host.
	/// </summary>
	private bool IsHost(PhotonPlayer player) {
		ExitGames.Client.Photon.Hashtable cp = player.CustomProperties;
		return cp.ContainsKey("isHost") && (bool)cp["isHost"];
	}

	// プレイヤーにプレイヤー番号を付ける
	private void SetPlayerNum(PhotonPlayer player, int num) {
		ExitGames.Client.Photon.Hashtable cp = player.CustomProperties;
		
		if(!cp.ContainsKey("playerNum")){ return; }
		
		player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){{"playerNum", num}});
		Debug.Log("SetPlayerNum()");
	}

	/// <summary>
	/// Defaults to the local player and returns 0 when the key is missing.
	/// </summary>
	private int GetPlayerNum(PhotonPlayer player = null) {
	    PhotonPlayer lpayer = player != null ? player : PhotonNetwork.player;
		ExitGames.Client.Photon.Hashtable cp = lpayer.CustomProperties;
		
		if(!cp.ContainsKey("playerNum")){ return 0; }
		
		return (int)cp["playerNum"];
	}

	// フリーなプレイヤー番号を指定する処理
	private int getFreePlayerIndex(){
		// 全プレイヤー分
		bool[] idLists = new bool[roomPlayerMax];
		for(int i=0; i<roomPlayerMax; i++) {
			idLists[i] = false;
		}
		
		foreach(var photonPlayer in PhotonNetwork.playerList) {
			if(photonPlayer.CustomProperties.ContainsKey("playerNum")) {
				int playerNum = (int)photonPlayer.CustomProperties["playerNum"];

				if(playerNum > 0 && playerNum <= roomPlayerMax) {
					idLists[playerNum-1] = true;
				}
			}else{
				return -1;
			}
		}
		
		for(int i=0; i<roomPlayerMax; i++) {
			if(idLists[i] == false) {
				return i+1;
			}
		}

		return -1;
	}

	/// <summary>
	/// Player numbers whose SetPlayer has been processed. startRaceConnection compares its count
	/// with the player count. Entries are removed on leave and in destroyChar so that an avatar can
	/// be rebuilt.
	/// </summary>
	private List<int> receivedSetPlayerRpcIds = new List<int>();

	// playerごとに処理を分ける
	[PunRPC]
	private void SetPlayer(int sendPlayerNum) {
		Debug.Log("*** SetPlayer(" + sendPlayerNum + ")");
		StartCoroutine(SetPlayerCoroutine(sendPlayerNum));

		Debug.Log("■(SetPlayer PhotonNetwork.room.PlayerCount:" + PhotonNetwork.room.PlayerCount);

		if (GetPlayerNum() > 0 && Time.time - startAlertTime >= 1.0f) {			//開始1秒処理
			SoundPlayer.PlaySe(SoundConstants.SE_HOME_ALERT01);		// スマブラ風SEを鳴らす
			startAlertTime = Time.time;
		}
		mfStartTimeCount = startCount;
		isStart = false;
	}

	/// <summary>
	/// Waits until a player with this number appears in the list, since properties can arrive after
	/// the RPC. The received-list check then makes repeated calls for the same number do nothing.
	/// </summary>
	private System.Collections.IEnumerator SetPlayerCoroutine(int sendPlayerNum)
	{
		PhotonPlayer player = null;

		while (player == null) {
			foreach (var p in PhotonNetwork.playerList) {
				if (p == null) {
					continue;
				}

				if (!p.CustomProperties.ContainsKey("playerNum")) {
					continue;
				}

				int playerNum = (int)p.CustomProperties["playerNum"];
				if(playerNum > 0 && playerNum == sendPlayerNum) {
					player = p;
					break;
				}
			}

			yield return null;
		}

		if (player != null && !receivedSetPlayerRpcIds.Contains(sendPlayerNum)) {
			receivedSetPlayerRpcIds.Add(sendPlayerNum);
			yield return CreateCharacter(player, sendPlayerNum, 1);

			// Refreshes this client's own team panel without the swap animation.
			SetTeamData(true);
		}
		else if (!receivedSetPlayerRpcIds.Contains(sendPlayerNum)) {
			receivedSetPlayerRpcIds.Add(sendPlayerNum);
		}
		yield return null;
	}

	/// <summary>キャラクターを生成する</summary>
	/// <param name="photonPlayer">プレーヤー</param>
	/// <param name="playerNum">プレーヤー番号</param>
	/// <param name="characterNum">キャラクター番号</param>
	/// <returns>なし</returns>
	private IEnumerator CreateCharacter(PhotonPlayer photonPlayer, int playerNum, int characterNum) 
	{
		Debug.Log("CreateCharacter() playerNum : " + playerNum);
		if (playerNum < 1 || playerNum > matchingWaitCharacters.Count || playerNum > playerTag.Length) {
			yield break;
		}
		var propaties = photonPlayer.CustomProperties;

		yield return StartLoadCharacter(playerNum,  (int)propaties[string.Format("charaId{0}", characterNum)]);

		var charaObj = GetUiCharacterPrefab( playerNum, (int)propaties[string.Format("charaId{0}", characterNum)]);

		// View用見た目作成
		if (createdCharacters.ContainsKey(playerNum))
		{
			GameObject.Destroy(createdCharacters[playerNum]);
			createdCharacters.Remove(playerNum);
		}

		int trophy	= (int)propaties["trophy"];
		var playerName	= (string)propaties["name"];
		var rank	= (int)propaties["rank"];

		int index = playerNum - 1;

		// 生成を開始する前に見た目を加工だけしておく
		GameObject createCharacter = null;
		matchingWaitCharacters[index].Setup(false, false);
		Debug.Log("*** matchingWaitCharacters[" + index + "].IEnumSetPlayer(" + playerName + ", " + rank + ", " + trophy + ")");
		yield return StartCoroutine(matchingWaitCharacters[index].IEnumSetPlayer (playerName, rank, "" + trophy, createdCharacters, playerNum, charaObj, false, false));
		createCharacter = matchingWaitCharacters[index].PlayerObj;

		//ロードリストから除外
		if(loaders.ContainsKey(playerNum)){
			loaders.Remove(playerNum);
		}

		var curData = UserData.GetPlayerData();
		if((string)propaties["userID"] == curData.id){
			playerTag[index].gameObject.SetActive(true);
		}else{
			playerTag[index].gameObject.SetActive(false); 
		}
	}

	/// <summary>
	/// If another load for the same slot finished first, that loader is kept and this one is
	/// discarded, so GetUiCharacterPrefab uses the earlier asset.
	/// </summary>
	private IEnumerator StartLoadCharacter(int playerNum, int characterId)
	{
		// リソース読み込み
		var loader = new AssetLoader();
		loader.AddUiCharacterRequest(characterId);
		yield return StartCoroutine(loader.Load());
		if(loaders.ContainsKey(playerNum)){
			yield break;
		}
		loaders.Add(playerNum, loader);

	}

	/// <summary>
	/// Returns null when no loader is stored for the slot.
	/// </summary>
	private GameObject GetUiCharacterPrefab(int playerNum, int id)
	{
		if (!loaders.ContainsKey(playerNum))	{
			return null;
		}

		return loaders[playerNum].GetUiCharacter<GameObject>(id);
	}

	/// <summary>
	/// Writes this user's name, rank, trophies and the appearance IDs of the selected team's first
	/// three characters into the defaultPlayerPropaties instance itself (assignment copies the
	/// reference), then publishes them. playerNum 0 marks the player as waiting for the host's
	/// assignment. selectTeamId is 1-based.
	/// </summary>
	private PhotonPlayer GetPhotonPlayer(){
		PhotonPlayer player = PhotonNetwork.player;

		ExitGames.Client.Photon.Hashtable myProperties = player.CustomProperties;

		// 色々初期化
		var playerData = UserData.GetPlayerData();
		var createParam = defaultPlayerPropaties;
		createParam["matchingState"] = SEQ.SEQ_NONE;
		createParam["name"]					= playerData.name;
		createParam["rank"]					= playerData.arenaRank;
		createParam["trophy"]				= playerData.arenaTrophy;
		createParam["charaId1"]				= playerData.team[playerData.selectTeamId - 1].characterList[0].GetAppearanceId();
		createParam["charaId2"]				= playerData.team[playerData.selectTeamId - 1].characterList[1].GetAppearanceId();
		createParam["charaId3"]				= playerData.team[playerData.selectTeamId - 1].characterList[2].GetAppearanceId();
		createParam["isHost"]				= false;
		createParam["userID"]				= playerData.id;
		createParam["playerNum"]			= 0;
		createParam["init"]					= false;
		createParam["setPlayerObject"]		= false;
		createParam["startSetting"]			= false;
		createParam["connecting"]			= true;
		createParam["stampId"]				= (int)-1;
		createParam["isSwap"]				= false;
	
		player.SetCustomProperties( createParam );

		return player;
	}

	/// <summary>
	/// Returns the player's live property table, not a copy.
	/// </summary>
	private ExitGames.Client.Photon.Hashtable GetPhotonPropaties(PhotonPlayer player)
	{
		ExitGames.Client.Photon.Hashtable cp = player.CustomProperties;
		
		return cp;
	}

	// チーム編成を入れ替える処理
	public void OnClickSwapButton(bool isTopList) {
		var player = PhotonNetwork.player;

		// レース開始していたら見た目を変えられなくする
		// また、入れ替え処理をしている場合でも入れ替えられないようにする
		if (!mbStartRace && !(bool)player.CustomProperties["isSwap"]) {
			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON02);
			player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { "isSwap", true } });
			StartCoroutine(SwapCharacter());
		}
	}

	/// <summary>
	/// Rotates the team right by one, [A,B,C] -&gt; [C,A,B], publishes the new appearance IDs and
	/// saves the order on the server. On success it plays the swap animation and tells every client
	/// to rebuild this slot. "isSwap" is cleared only on success, and a failure goes to
	/// BaseSystem's exception handling.
	/// </summary>
	private IEnumerator SwapCharacter() {
		var teamData = PlayerData.GetSelectTeamData();
		var temp = teamData.characterList[2];
		teamData.characterList[2] = teamData.characterList[1];
		teamData.characterList[1] = teamData.characterList[0];
		teamData.characterList[0] = temp;

		var player = PhotonNetwork.player;
		player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
			{"charaId1", teamData.characterList[0].GetAppearanceId()},
			});
		player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
			{"charaId2", teamData.characterList[1].GetAppearanceId()},
			});
		player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
			{"charaId3", teamData.characterList[2].GetAppearanceId()},
			});

		// サーバーにレスポンス
		var con = new UnitChangeConnection(
			teamData.id,
			teamData.characterList[0].id.ToString(),
			teamData.characterList[1].id.ToString(),
			teamData.characterList[2].id.ToString(),
			null , null);
		con.Connect(true);
		while (con.isDone == false) {
			yield return null;
		}


		if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
			UserData.GetPlayerData().SetUnitResponse(con.GetResponse().unit);
			SetTeamData(false);

			// 全プレイヤーに入れ替えを通知する
			view.RPC("ChangeWaitCharacter", PhotonTargets.All, (int)player.CustomProperties["playerNum"]);

			player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { "isSwap", false } });
		} else {
			if (BaseSystem.GetException() == null) {
				BaseSystem.SetException(new System.Exception());
			}
		}
		BaseSystem.HandlingException();
	}

	[PunRPC]
	private void SetTeamData(bool firstSet) {
		var team = PlayerData.GetSelectTeamData();

		var infomationList = topCharacterInfo;
		for (int i = 0; i < infomationList.Count; i++) {
			infomationList[i].Setup(team.characterList[i], team.leaderIndex == i);
			infomationList[i].gameObject.SetActive(true);
		}

		if (firstSet) {
			return;
		}

		var animators = topCharacterAnimators;
		foreach (Animator animator in animators) {
			animator.Play("Swap");
		}
	}

	[PunRPC]
	// playerごとに処理を分ける
	private void ChangeWaitCharacter(int posId){
		// Searches the player list once for the player with this number; if no player holds it,
		// nothing is rebuilt.
		PhotonPlayer player = null;
		foreach (var p in PhotonNetwork.playerList) {
			int playerNum = (int)p.CustomProperties["playerNum"];
			if (playerNum == posId) {
				player = p;
				break;
			}
		}
		// View用見た目作成
		if (player != null) {
			// CreateCharacter reads the player's current "charaId1", so the rebuilt avatar shows
			// the rotated leader.
			StartCoroutine(CreateCharacter(player, posId, 1));
		}
	}

	/// <summary>
	/// Rebuilds the room's stage and rule settings from the properties written when the room was
	/// created.
	/// </summary>
	public DetailParam getRoomStageDetail(){ //情報取得
		DetailParam detailParam = new DetailParam();

		ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.room.CustomProperties;

		detailParam.miStageID		= (int)roomProperties["stage"];
		detailParam.miRule			= (int)roomProperties["rule"];
		detailParam.miLvCorrect		= (int)roomProperties["lvCrrect"];
		detailParam.mStageName		= (string)roomProperties["stageName"];
		detailParam.mColor			= (string)roomProperties["col"];
		detailParam.mLvCorrectText	= (string)roomProperties["lvCrrectText"];
		detailParam.mRuleText		= (string)roomProperties["ruleText"];
		detailParam.miLvCorrectNum	= (int)roomProperties["lvCrrectNum"];
		
		return detailParam;
	}

	/// <summary>プレイヤーが削除されたら</summary>
	/// <param name="player">削除されたプレーヤー</param>
	/// <returns>なし</returns>
	void OnPhotonPlayerDisconnected(PhotonPlayer player) {
		ExitGames.Client.Photon.Hashtable cp = player.CustomProperties;
		SoundPlayer.PlaySe(SoundConstants.SE_LOBBY_OUT);

		if((bool)cp["isHost"]) {
			parentSelectMode.InactiveRuleDetail();
			FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_RACE_HOST_DOWN);
			disconnect();
		}else{
			int playerNum = (int)cp["playerNum"];
			Debug.Log("playerNum" + playerNum);
			Debug.Log("createdCharacters" + createdCharacters.Count);

			// ノードを操作する
			if(createdCharacters.ContainsKey(playerNum) && createdCharacters[playerNum] != null && createdCharacters[playerNum].gameObject != null) {
				createdCharacters[playerNum].gameObject.SetActive(false);
				GameObject.Destroy(createdCharacters[playerNum].gameObject);
				createdCharacters[playerNum] = null;
				if (receivedSetPlayerRpcIds.Contains(playerNum)) {
					receivedSetPlayerRpcIds.Remove(playerNum);
				}
			}

			if(playerNum >= 1 && playerNum <= playerTag.Length){
				playerTag[playerNum - 1].gameObject.SetActive(false);
			}

            // MatchingWaitCharacterの番号はUIの並びに合わせているので-1
			if(playerNum >= 1 && playerNum <= matchingWaitCharacters.Count && matchingWaitCharacters[playerNum - 1] != null){
				matchingWaitCharacters[playerNum - 1].Setup(false, false);
				matchingWaitCharacters[playerNum - 1].SetActiveTimer();
			}

			//プレイヤーひとりの場合のみ部屋を復帰させる getPlayerCountだと他のプレイヤーの更新が走る可能性あり
			if(PhotonNetwork.room.PlayerCount == 1 && startRaceCoroutine != null){
				// 待ちの場合だけ元の状態に
				// 準備処理中の場合、Stateを見て戻る
				// キャンセルしかけた時とかも無視
				PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
					{"matchingState", FriendMatchingLoby.SEQ.SEQ_NONE}
				});
					
				PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
					{"matchingState", FriendMatchingLoby.ROOM_SEQ.SEQ_JOIN}
				});
				PhotonNetwork.room.IsOpen = true;

				ResetStartRaceStatus();
			}
		}
	}

	/// <summary>
	/// Stops the start coroutine if one is running and restores the lobby controls, so a new start
	/// can begin.
	/// </summary>
	private void ResetStartRaceStatus() {
		if (startRaceCoroutine != null) {
			StopCoroutine(startRaceCoroutine);
		}
		startRaceCoroutine = null;

		FriendRaceMenu.GetMatchingLobby().SetExitButtonEnabled(true);
		mbStartRace = false;

		isStart = false;
		exitButton.interactable = true;
	}

	/// <summary>
	/// Does nothing before a Photon peer exists. Once stampLimit seconds have passed since this
	/// client's last stamp, it publishes -1 to clear it. It then matches each player's
	/// wait-character stamp to that player's "stampId", where -1 removes the stamp and other IDs
	/// select a sprite by remainder, for example 10003 -&gt; sprite 3.
	/// </summary>
	private void UpdateStamp()
	{
		if(PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated)
		{
			return;
		}

		if(stampStartTime > 0 && Time.time - stampStartTime > stampLimit)
		{
			PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){{"stampId", -1}});
		}

		var playerList = PhotonNetwork.playerList;
		foreach(var photonPlayer in playerList) {
			if(photonPlayer.CustomProperties.ContainsKey("playerNum") == false) { continue; }
			if(photonPlayer.CustomProperties.ContainsKey("stampId") == false) { continue; }

			int playerNum = (int)photonPlayer.CustomProperties["playerNum"];
			if(playerNum < 1 || playerNum > matchingWaitCharacters.Count) { continue; }

			int newStampId = matchingWaitCharacters[playerNum - 1].nowStampId;
			int	currStampId = (int)photonPlayer.CustomProperties["stampId"];

			if(newStampId != currStampId)
			{
				if(currStampId == -1)
				{
					matchingWaitCharacters[playerNum - 1].DeleteStampSprite ();
				}else{
					int idx = currStampId % stampIdOffset;
					var sprites = parent.stampSprites();
					if(idx < 0 || idx >= sprites.Length) { continue; }
					matchingWaitCharacters[playerNum - 1].SetStampSprite (idx, sprites[idx], null);
					matchingWaitCharacters[playerNum - 1].nowStampId = currStampId;
				}
			}
		}
	}

	// Stampボタンを押した時
	public void OnClickStamp(int spriteId)
	{
		int _spriteId = spriteId + 1;
		StartCoroutine(Analytics.TrackEvent(Analytics.STAMP_FRIEND,  _spriteId.ToString(), 1));

		// Stampを閉じる処理を行う
		parent.OnClickCloseStamp();

		// 1回1回IDを変えて同じ周期が存在しないようにする
		// 例：一番理想的なスタンプはreset1, reset1, reset2......
		spriteId = spriteId + stampIdOffset * (stampCount % 2);

		PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){{"stampId", spriteId}});

		stampStartTime = Time.time;
		stampCount ++;
	}

	/// <summary>ランダムマッチボタンが押されたら</summary>
	public void OnClickRandomMatch()
	{
		PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){
			{"isRandom", true}
		});
		Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON02);
		inviteButton.interactable = false;
		randomMatchButton.interactable = false;
	}

	#endregion 通信処理

	#region 削除処理

	/// <summary>
	/// Destroys every avatar, removes all keys (through a copy, since the dictionary can't be
	/// changed while it is enumerated) along with their handled-SetPlayer entries, and resets every
	/// wait character.
	/// </summary>
	public void destroyChar() {
		foreach (KeyValuePair<int, GameObject> d in createdCharacters)
		{
			if (d.Value != null && null != d.Value.gameObject) 
			{
				d.Value.gameObject.SetActive(false);
				GameObject.Destroy(d.Value.gameObject);
			}
		}

		List<KeyValuePair<int, GameObject>> copyCharacters = createdCharacters.ToList();
		foreach(KeyValuePair<int, GameObject> d in copyCharacters) {
			createdCharacters.Remove(d.Key);

			if (receivedSetPlayerRpcIds.Contains(d.Key)) {
				receivedSetPlayerRpcIds.Remove(d.Key);
			}
		}

		foreach(var item in matchingWaitCharacters)
		{
			if(item != null){ 
				item.Setup(false, false);
				item.SetActiveTimer();
			}
		}
	}
	#endregion 削除処理


	#region Photon本体通信処理

	/// <summary>ルームに入れる処理に失敗したら</summary>
	/// <param name="codeAndMsg">失敗したエラーコードとメッセージ</param>
	/// <returns>なし</returns>
	protected void OnPhotonJoinRoomFailed (object[] codeAndMsg) 
	{
		switch((short)codeAndMsg[0]) { // エラー番号
		case (short)ErrorCode.GameDoesNotExist:
		{
			FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_MEMBER_MAX);
			FriendRaceMenu.GetMatchingLobby().OnClickBack();
			break;
		}

		case (short)ErrorCode.GameClosed:
			meConnectSeq = SEQ.SEQ_JOIN_ROOM_WAIT_CHILD;
			break;

		default:
		{
			FriendRaceMenu.GetMatchingLobby().showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_ROOM_UNFIND);
			disconnect();
			break;
		}
		}
	}

	/// <summary>
	/// Clears this client's stamp, destroys avatars and records whether the close came from the
	/// common scene before disconnecting. OnDisconnectedFromPhoton reads that flag afterwards.
	/// </summary>
	public static void disconnect(bool callCommon=false){
		
		PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable(){{"stampId", -1}});
		FriendRaceMenu.GetMatchingLobby().GetFriendMatchingLoby().destroyChar();
		mbCallCommonClose = callCommon;

		Debug.Log("disconnect()");
		PhotonNetwork.Disconnect();
	}

	void OnReceivedRoomListUpdate() 
	{
		Debug.Log("OnReceivedRoomListUpdate()");
		// This is the only place roomInfos is filled. Update's join scan and the host's password
		// search read it.
		roomInfos = PhotonNetwork.GetRoomList();
	}

	void OnConnectedToMaster()
	{
		Debug.Log("OnConnectedToMaster()");

		PhotonNetwork.JoinLobby(lobbyName);
        // Sets how long Photon keeps the connection while the app is in the background, using
        // startCountMin (10 seconds).
        PhotonNetwork.BackgroundTimeout = startCountMin;
    }

	/// <summary>
	/// Marks the state as a create error and disconnects, and disconnect then sends the menu back.
	/// </summary>
	void OnPhotonCreateRoomFailed (object[] codeAndMsg) 
	{
		meConnectSeq = SEQ.SEQ_CREATE_ROOM_ERROR;
		Debug.Log("OnPhotonCreateRoomFailed()");

		disconnect();
	}

	// 切断処理
	void OnDisconnectedFromPhoton()
	{
		Debug.Log("OnDisconnectedFromPhoton()");
		FriendRaceMenu.GetMatchingLobby().GetFriendMatchingLoby().destroyChar();
		if(mbCallCommonClose == false){
			Debug.LogWarning("切断中");
			FriendRaceMenu.GetMatchingLobby().OnClickErrorBack();
		}
	}

	void OnConnectionFail(DisconnectCause cause) 
	{
		Debug.Log("OnConnectionFail : " + cause);
		OnDisconnectedFromPhoton();
	}
	#endregion Photon本体通信処理

	#region Enumration

	/// <summary>ConnectSequenceラベル</summary>
	private enum SEQ
	{
		SEQ_NONE = 0,
		SEQ_START,
		SEQ_JOIN_LOBBY_WAIT,
		SEQ_CREATE_ROOM,
		SEQ_WAIT,
		SEQ_JOIN_START_CHILD,
		SEQ_JOIN_ROOM_WAIT_CHILD,
		SEQ_JOIN_ROOM_IN_CHILD,
		SEQ_CREATE_ROOM_ERROR,
		SEQ_JOIN_ROOM_ERROR,
		SEQ_READY_RACE,
	}

	/// <summary>
	/// The room's "matchingState": SEQ_JOIN while the lobby is open to joiners, SEQ_JOIN_END once
	/// the host starts the race.
	/// </summary>
	private enum ROOM_SEQ
	{
		SEQ_NONE = 0,
		SEQ_JOIN,
		SEQ_JOIN_END,
	}


	private SEQ								meConnectSeq = SEQ.SEQ_NONE;		// PhotonNetworkへの通信方法保持用
	private string							mInputID = "";						// 入室時の入力ID 


	private UnityEngine.Animator		parentRaceStartButtonAnimator;	// レース開始ボタンアニメーション
	private bool							mbHost = false;						// ホストかどうか
	/// <summary>
	/// Set when the start button is pressed. It keeps Update from replaying the button animation.
	/// </summary>
	private bool							isStart = false;					// web通信中かどうか
	/// <summary>
	/// Time of the last arrival alert. SetPlayer compares it to allow at most one sound per second.
	/// </summary>
	private float							startAlertTime;						// 開始時アラートを鳴らすまでの時間
	private bool							mbListCall = false;					// だれかリスト表示ボタンを押したか
	/// <summary>
	/// Non-null while startRaceConnection runs. Disconnect handling uses it to decide whether to
	/// revert the room.
	/// </summary>
	private Coroutine						startRaceCoroutine = null;
	/// <summary>
	/// Set once StartRace accepts a start. RaceStart and StartRace ignore repeat calls while it is
	/// true, and swaps are blocked.
	/// </summary>
	private bool							mbStartRace = false;				// レースを始まったかどうか

	/// <summary>
	/// Template for the initial player properties. GetPhotonPlayer overwrites its values in place
	/// before publishing.
	/// </summary>
	private ExitGames.Client.Photon.Hashtable defaultPlayerPropaties = new ExitGames.Client.Photon.Hashtable()
	{
		{"matchingState", FriendMatchingLoby.SEQ.SEQ_NONE},
		{"name", string.Empty},
		{"rank", 0},
		{"trophy", 0},
		{"charaId1", 0},
		{"charaId2", 0},
		{"charaId3", 0},
		{"isHost", false},
		{"userID", "0"},
		{"playerNum", 0},
		{"stampId", -1},
	};

	#endregion

	#region Expansion

	/// <summary>
	/// Turns the start button's parent animator and highlight image on or off together. It needs
	/// the animator cached in Awake.
	/// </summary>
	private void SetStartButtonAnimation(bool value) {
		parentRaceStartButtonAnimator.enabled = value;
		raceStartButtonImage.enabled = value;
	}

	[SerializeField]
	private UnityEngine.UI.Image					raceStartButtonImage;
	#endregion Expansion
}

}
