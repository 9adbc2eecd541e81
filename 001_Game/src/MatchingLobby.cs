/*
 * Runs the doubles arena matching lobby. It first pairs the local player with a teammate, either
 * through a random room matched by trophies, through a friend room named by a five-digit number,
 * or through a rented partner picked from the follow list. It then leaves that two-player room and
 * finds or creates a four-player room for the opposing pair, and starts the race once every seat
 * is filled and ready. Progress is kept as a PlayerMatchingState under "matchingState" in both the
 * local player's and the room's Photon custom properties, and Update polls those values every
 * tryConnectInterval to search, widen the rate window, count down and time out. Joins are
 * asynchronous, so each search leaves its next step in JoinedRoomAction, FailedJoinRoomAction or
 * LeftRoomAction, which the Photon callbacks run once and then clear. Seats 1 and 2 form one pair
 * and seats 3 and 4 the other, and players in seats 3 and 4 see every seat mirrored so that their
 * own pair sits on the near side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Ui;
using Base.Util;
using Friend;
using Game;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using Profile;
using Quest;
using UnityEngine;
using UnityEngine.UI;
using Arena;


/// <summary>
/// アリーナロビークラス
/// </summary>
public class MatchingLobby : MonoBehaviour, IEscapeHandler
{
    /// <summary>
    /// ステッカーIDのオフセット
    /// </summary>
    private static readonly int STAMP_ID_OFFSET = 10000;
    /// <summary>
    /// マッチング状態
    /// </summary>
    public enum PlayerMatchingState
    {
        /// <summary>
        /// Values travel through Photon properties as this enum and are compared by value;
        /// SEARCH_TEAMMATE is pinned to 1 and each later member counts up from it.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// Pair phase: SEARCH_TEAMMATE looks for a random teammate, WAIT_TEAMMATE means this player
        /// created a two-player room and waits in it, MATCHED_TEAMMATE means both pair seats are
        /// filled (a rental counts), and LEAVE_TEAMMATE is set just before leaving the pair room.
        /// </summary>
        SEARCH_TEAMMATE = 1,
        WAIT_TEAMMATE,
        MATCHED_TEAMMATE,
        LEAVE_TEAMMATE,

        /// <summary>
        /// Opponent phase: SEARCH_OPPONENT is set once the pair room has been left, WAIT_OPPONENT
        /// marks a four-player room waiting for the other pair, and MATCHED_OPPONENT marks a player
        /// who joined such a room, or the room once all four seats are in.
        /// </summary>
        SEARCH_OPPONENT,
        WAIT_OPPONENT,
        MATCHED_OPPONENT,

        /// <summary>
        /// Friend-room phase: NOT_CREATED_FRIENDROOM is the starting state for the CREATE_ROOM and
        /// JOIN_ROOM modes, and CREATED_FRIENDROOM marks the host's room. SEARCH_FRIENDROOM is only
        /// passed as a default value in SetupJoinRoom.
        /// </summary>
        NOT_CREATED_FRIENDROOM,
        CREATED_FRIENDROOM,
        SEARCH_FRIENDROOM,

        /// <summary>
        /// Set by StartArenaRaceCoroutine once the race sequence begins; IsReadyRaceState reports
        /// it to other code.
        /// </summary>
        READY_RACE,
    }

    /// <summary>
    /// Chosen by Init. RANDOM matches by trophies and arena rank. CREATE_ROOM opens a room under a
    /// random five-digit name. JOIN_ROOM is used after the player has already entered such a room.
    /// NONE stops all work in Update.
    /// </summary>
    public enum MatchingMode { NONE, RANDOM, CREATE_ROOM, JOIN_ROOM }
    /// <summary>
    /// 準備開始状態の格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_PREPARED = "prepared";
    /// <summary>
    /// レンタルプレイヤーのユーザーIDの格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_RENTAL_ID = "rentalId";
    /// <summary>
    /// レンタルプレイヤーのキャラID1の格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_RENTAL_CHARA1_ID = "rentalCharaId1";
    /// <summary>
    /// レンタルプレイヤーのキャラID2の格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_RENTAL_CHARA2_ID = "rentalCharaId2";
    /// <summary>
    /// レンタルプレイヤーのキャラID3の格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_RENTAL_CHARA3_ID = "rentalCharaId3";
    /// <summary>
    /// レンタルプレイヤーの名前の格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_RENTAL_NAME = "rentalName";
    /// <summary>
    /// レンタルプレイヤーのアリーナランクの格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_RENTAL_RANK = "rentalRank";
    /// <summary>
    /// レンタルプレイヤーのトロフィーの格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_RENTAL_TROPHY = "rentalTrophy";
    /// <summary>
    /// レンタルプレイヤーが利用するステッカーIDの格納キー
    /// </summary>
    public static readonly string PLAYER_KEY_RENTAL_STAMP_ID = "rentalStampId";

    /// <summary>
    /// ルームプロパティ格納キー：プレイヤーID
    /// </summary>
    public static readonly string ROOM_KEY_PLAYER_ID = "playerId";
    /// <summary>
    /// ルームプロパティ格納キー：レンタルカウント
    /// </summary>
    public static readonly string ROOM_KEY_RENTAL_COUNT = "rentalCount";

    /// <summary>
    /// チーム確認状態に戻った際の誤操作防止用間隔
    /// </summary>
    public const float ALERT_INTERVAL = 1f;

    /// <summary>
    /// フォローリストのフォロー順文言
    /// </summary>
    private static readonly string FOLLOW_SORT_LOGIN = "最終プレイ";

    /// <summary>
    /// フォローリストのフォロー順文言
    /// </summary>
    private static readonly string FOLLOW_SORT_FOLLOW = "フォロー順";

    /// <summary>
    /// マッチング画面
    /// </summary>
    [SerializeField]
    private PhotonView view;

    /// <summary>
    /// 対戦相手検索ボタン
    /// </summary>
    [SerializeField]
    private Button searchOpponentButton;

    /// <summary>
    /// 自分側チーム情報
    /// </summary>
    [SerializeField]
    private GameObject myTeamInfo;

    /// <summary>
    /// 相手側チーム情報
    /// </summary>
    [SerializeField]
    private GameObject opponentInfo;

    /// <summary>
    /// 上部キャラ選択ボタン
    /// </summary>
    [SerializeField]
    private GameObject topSwapButton;

    /// <summary>
    /// 下部キャラ選択ボタン
    /// </summary>
    [SerializeField]
    private GameObject bottomSwapButton;

    /// <summary>
    /// 上部キャラ選択ボタンイメージ
    /// </summary>
    [SerializeField]
    private Image topSwapButtonImage;

    /// <summary>
    /// 下部キャラ選択ボタンイメージ
    /// </summary>
    [SerializeField]
    private Image bottomSwapButtonImage;

    /// <summary>
    /// レンタル取消ボタン
    /// </summary>
    [SerializeField]
    private GameObject rentalCancelButton;

    /// <summary>
    /// 上部カバーアニメーター
    /// </summary>
    [SerializeField]
    private Animator opponentCoverAnimator;

    /// <summary>
    /// VSオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject vsImage;

    /// <summary>
    /// 自分側の自己キャラクタータグ
    /// </summary>
    [SerializeField]
    private Sprite characterMyTag;

    /// <summary>
    /// 自分側の相方キャラクタータグ
    /// </summary>
    [SerializeField]
    private Sprite characterPartnerTag;

    /// <summary>
    /// 左側のキャラクタータグ
    /// </summary>
    [SerializeField]
    private Image leftCharacterTag;

    /// <summary>
    /// 右側のキャラクタータグ
    /// </summary>
    [SerializeField]
    private Image rightCharacterTag;

    /// <summary>
    /// 自分側の自己チームタグ
    /// </summary>
    [SerializeField]
    private Sprite teamInfoMyTag;

    /// <summary>
    /// 自分側の相方チームタグ
    /// </summary>
    [SerializeField]
    private Sprite teamInfoPartnerTag;

    /// <summary>
    /// 上部のチームタグ
    /// </summary>
    [SerializeField]
    private Image topInfoTag;

    /// <summary>
    /// 下部のチームタグ
    /// </summary>
    [SerializeField]
    private Image bottomInfoTag;

    /// <summary>
    /// 上部チーム情報
    /// </summary>
    [SerializeField]
    private List<ProfileCharacter> topCharacterInfo;

    /// <summary>
    /// 下部チーム情報
    /// </summary>
    [SerializeField]
    private List<ProfileCharacter> bottomCharacterInfo;

    /// <summary>
    /// 上部キャラクターアニメーター
    /// </summary>
    [SerializeField]
    private List<Animator> topCharacterAnimators;

    /// <summary>
    /// 下部キャラクターアニメーター
    /// </summary>
    [SerializeField]
    private List<Animator> bottomCharacterAnimators;

    /// <summary>
    /// チーム待機画面
    /// </summary>
    [SerializeField]
    private GameObject waitOpponentView;

    /// <summary>
    /// 対戦相手を待つタイマー
    /// </summary>
    [SerializeField]
    private ConnectTimer waitOpponentTimer;

    /// <summary>
    /// マッチング時にステッカー送信できないようにするもの
    /// </summary>
    [SerializeField]
    private List<MatchingWaitCharacter> matchingWaitCharacters;

    /// <summary>
    /// 開始待機タイマー
    /// </summary>
    [SerializeField]
    private ConnectTimer firstTimer;

    /// <summary>
    /// 時間表示オブジェクト
    /// </summary>
    [SerializeField]
    private GameObject textTimerObj;

    /// <summary>
    /// マッチング完了時処理中テキスト
    /// </summary>
    [SerializeField]
    private Text raceStartTimerText;

    /// <summary>
    /// 対戦相手検索時処理中テキスト
    /// </summary>
    [SerializeField]
    private Text searchStartTimerText;

    /// <summary>
    /// 対戦相手の選択確認表示
    /// </summary>
    [SerializeField]
    private GameObject opponentConfirmText;

    /// <summary>
    /// 準備開始ボタン
    /// </summary>
    [SerializeField]
    private Button readyButton;

    /// <summary>
    /// 準備開始取消ボタン
    /// </summary>
    [SerializeField]
    private Button readyCancelButton;

    /// <summary>
    /// ステッカーのプレハブ
    /// </summary>
    [SerializeField]
    private GameObject stampPrefab;

    /// <summary>
    /// 作成対象のステッカーオブジェクトリスト
    /// </summary>
    [SerializeField]
    private List<GameObject> createdStampList;

    /// <summary>
    /// ステッカーのスクロール領域
    /// </summary>
    [SerializeField]
    private RectTransform stampScrollArea;

    /// <summary>
    /// ステッカーのスクロールビュー
    /// </summary>
    [SerializeField]
    private ScrollRect stampScrollView;

    /// <summary>
    /// ステッカースクロールUP矢印
    /// </summary>
    [SerializeField]
    private ScrollEdgeArrow stampScrollEdgeArrowUp;

    /// <summary>
    /// ステッカースクロールDOWN矢印
    /// </summary>
    [SerializeField]
    private ScrollEdgeArrow stampScrollEdgeArrowDown;

    /// <summary>
    /// ステッカーボタン
    /// </summary>
    [SerializeField]
    private Button stampButton;

    /// <summary>
    /// 戻るボタン
    /// </summary>
    [SerializeField]
    private GameObject returnButton;

    /// <summary>
    /// マッチング完了時処理中テキスト
    /// </summary>
    [SerializeField]
    private GameObject preparationText;

    /// <summary>
    /// コールボタン
    /// </summary>
    [SerializeField]
    private Button callListButton;

    /// <summary>
    /// ルーム検索ウィンドウ
    /// </summary>
    [SerializeField]
    private GameObject roomIdWindow;

    /// <summary>
    /// ルーム検索テキスト
    /// </summary>
    [SerializeField]
    private Text roomId;

    /// <summary>
    /// タイムアウトダイアログ
    /// </summary>
    [SerializeField]
    private MessageBox timeoutDialog;

    /// <summary>
    /// ホスト退出ダイアログ
    /// </summary>
    [SerializeField]
    private MessageBox hostRemoveDialog;

    /// <summary>
    /// パートナー退出ダイアログ
    /// </summary>
    [SerializeField]
    private MessageBox partnerRemoveDialog;

    /// <summary>
    /// 対戦相手退出ダイアログ
    /// </summary>
    [SerializeField]
    private MessageBox opponentRemoveDialog;

    /// <summary>
    /// クローズダイアログ
    /// </summary>
    [SerializeField]
    private MessageBox arenaClosedDialog;

    /// <summary>
    /// 開催時間オーバーダイアログ
    /// </summary>
    [SerializeField]
    private MessageBox arenaOverTimeDialog;

    /// <summary>
    /// レンタル確認ダイアログ
    /// </summary>
    [SerializeField]
    private YesNoDialog rentalConfirmDialog;

    /// <summary>
    /// 左側プレイヤーのランク警告
    /// </summary>
    [SerializeField]
    private GameObject higherRankWarningLeft;

    /// <summary>
    /// 右側プレイヤーのランク警告
    /// </summary>
    [SerializeField]
    private GameObject higherRankWarningRight;

    /// <summary>
    /// マッチング中表記
    /// </summary>
    [SerializeField]
    private GameObject titleMatchingText;

    /// <summary>
    /// フレンドリスト表記
    /// </summary>
    [SerializeField]
    private GameObject titleFriendListText;

    /// <summary>
    /// プレイヤー番号のタグ
    /// </summary>
    [SerializeField]
    private Image[] playerNumTags = new Image[4];

    /// <summary>
    /// Indexed by seat number minus one; Update picks index (i + 2) % 4 for players in seats 3 and
    /// 4 so the sprites follow the mirrored layout.
    /// </summary>
    [SerializeField]
    private Sprite[] playerNumTagSprites = new Sprite[4];

    /// <summary>
    /// VS時のエフェクト
    /// </summary>
    [SerializeField]
    private GameObject vsEffect;

    /// <summary>
    /// レースを開始するタイミングのレース表示ウインドウ
    /// </summary>
    [SerializeField]
    private GameObject raceNameWindow;

    /// <summary>
    /// レース開始時のレース名
    /// </summary>
    [SerializeField]
    private Text raceNameText;

    /// <summary>
    /// レース開始時アトリビュート
    /// </summary>
    [SerializeField]
    private Image raceNameAttribute;

    /// <summary>
    /// レース開始時天候
    /// </summary>
    [SerializeField]
    private Image raceWeather;

    /// <summary>
    /// アセットローダー
    /// </summary>
    [NonSerialized]
    public Dictionary<int, AssetLoader> loaders = new Dictionary<int, AssetLoader>();

    /// <summary>
    /// フレンド再検索インターバル
    /// </summary>
    private float arenaExtendMatchingRateInterval = 0f;

    /// <summary>
    /// ランダムルーム作成時間
    /// </summary>
    private float randomRoomCreateTime;

    /// <summary>
    /// 開始告知音の再生時間
    /// </summary>
    private float startAlertTime = 0;

    /// <summary>
    /// マッチングモード
    /// </summary>
    [NonSerialized]
    public MatchingMode matchingMode = MatchingMode.NONE;

    /// <summary>
    /// PhotonPlayerのデフォルト値
    /// </summary>
    private ExitGames.Client.Photon.Hashtable defaultPlayerPropaties = new ExitGames.Client.Photon.Hashtable()
    {
        { "id", 0 },
        { "matchingState", PlayerMatchingState.NONE },
        { "name", string.Empty },
        { "rank", 0 },
        { "trophy", 0 },
        { "charaId1", 0 },
        { "charaId2", 0 },
        { "charaId3", 0 },
        { "charaLevel1", 0 },
        { "charaLevel2", 0 },
        { "charaLevel3", 0 },
        { "charaAttr1", 0 },
        { "charaAttr2", 0 },
        { "charaAttr3", 0 },
        { "charaRarity1", 0 },
        { "charaRarity2", 0 },
        { "charaRarity3", 0 },
        { "charaWeight1", 0 },
        { "charaWeight2", 0 },
        { "charaWeight3", 0 },
        { "leaderId", 0 },
        { "teamHash", string.Empty },
        { "isHost", false },
        { "playerNum", 0 },
        { "stampId", -1 },
        { "readyRace", false },
        { PLAYER_KEY_PREPARED, false },
        { PLAYER_KEY_RENTAL_ID, string.Empty },
        { PLAYER_KEY_RENTAL_STAMP_ID, -1 },
    };

    /// <summary>
    /// ウィンドウの戻るボタンが操作可能か
    /// </summary>
    public bool IsEnabledReturnButton()
    {
        // The button counts as usable only while its object is active and its Button component is
        // interactable; both are toggled in several places during matching.
        return returnButton.GetActive() && returnButton.GetComponent<Button>().interactable;
    }

    /// <summary>
    /// 作成されているキャラクタ情報
    /// x：プレイヤー番号y：キャラ番号
    /// </summary>
    private Dictionary<int, GameObject> createdCharacters = new Dictionary<int, GameObject>();

    /// <summary>
    /// ルーム入室時の処理
    /// </summary>
    private Action JoinedRoomAction;

    /// <summary>
    /// ルーム入室失敗時の処理
    /// </summary>
    private Action FailedJoinRoomAction;

    /// <summary>
    /// ルーム退室時の処理
    /// </summary>
    private Action LeftRoomAction;

    /// <summary>
    /// スワップした時間
    /// </summary>
    private float swapTime;

    /// <summary>
    /// 入室試行中か
    /// </summary>
    private bool tryJoin;

    /// <summary>
    /// チームメイト待機開始時間
    /// </summary>
    private float teammateWaitTime;

    /// <summary>
    /// チームメイトが参加したか
    /// </summary>
    private bool joinedTeammate;

    /// <summary>
    /// 相手ペアの自動検索を行ったか
    /// </summary>
    private bool isAutoSearchOpponent;

    /// <summary>
    /// ステッカー表示時間
    /// </summary>
    private float stampLimit;

    /// <summary>
    /// ステッカー表示開始時間
    /// </summary>
    private float stampStartTime;

    /// <summary>
    /// ステッカー送信回数
    /// </summary>
    private int stampCount;

    /// <summary>
    /// レンタルステッカー表示開始時間
    /// </summary>
    private float rentalStampStartTime;

    /// <summary>
    /// VSエフェクトの雷
    /// </summary>
    [SerializeField]
    private ParticleSystem thunder;

    /// <summary>
    /// VSエフェクトのパーティクル
    /// </summary>
    [SerializeField]
    private ParticleSystem par;

    /// <summary>
    /// Start-size ranges saved by ParticleSet(false) so that ParticleSet(true) can put them back;
    /// they hold zero until the first hide.
    /// </summary>
    private float thunderX;
    private float thunderY;
    private float parX;
    private float parY;

    /// <summary>
    /// 自動開始の基準時間
    /// </summary>
    private float autoStartTime;

    /// <summary>
    /// レース開始済みか
    /// </summary>
    private bool isStart;

    /// <summary>
    /// キャラクター読み込み中か
    /// </summary>
    private bool isLoadingCharacter;

    /// <summary>
    /// ルーム情報の取得
    /// </summary>
    private RoomInfo[] roomInfos
    {
        // Room list kept by ArenaScene from lobby updates; it can be null, and SearchRoom checks
        // for that before reading it.
        get { return ArenaScene.GetInstance().roomInfos; }
    }

    /// <summary>
    /// 独自メソッド：初期化
    /// </summary>
    public void Setup()
    {
        // Emptying the local properties makes the next GetPhotonPlayer call rebuild them from the
        // defaults, which also resets failedJoinRoomCount and the rate window for a new match.
        PhotonNetwork.player.CustomProperties.Clear();

        // Destroys the wait-slot character objects left from the previous match before the
        // dictionary is replaced.
        if (createdCharacters != null)
        {
            foreach (KeyValuePair<int, GameObject> c in createdCharacters)
            {
                if (c.Value != null)
                {
                    Destroy(c.Value.gameObject);
                }
            }
        }
        createdCharacters = new Dictionary<int, GameObject>();

        // Resets every wait slot with both flags false, the same values RemovePartner uses when a
        // partner slot is emptied.
        foreach (MatchingWaitCharacter matchingWaitCharacter in matchingWaitCharacters)
        {
            if (matchingWaitCharacter != null)
            {
                matchingWaitCharacter.Setup(false, false);
            }
        }

        // The search button stays visible but disabled until UpdatePairRoom enables it once the
        // pair is complete.
        searchOpponentButton.gameObject.SetActive(true);
        searchOpponentButton.interactable = false;

        callListButton.gameObject.SetActive(false);
        roomIdWindow.gameObject.SetActive(false);
        followList.SetActive(false);

        // Loaders are keyed by displayed slot; StartLoadCharacter does not store a new loader for
        // a slot that already has one, so old entries must go.
        loaders.Clear();

        myTeamInfo.SetActive(true);
        opponentInfo.SetActive(false);

        leftCharacterTag.gameObject.SetActive(false);
        rightCharacterTag.gameObject.SetActive(false);

        topInfoTag.gameObject.SetActive(false);
        bottomInfoTag.gameObject.SetActive(false);

        waitOpponentView.SetActive(false);
        vsImage.SetActive(false);
        vsEffect.SetActive(false);

        preparationText.SetActive(false);
        teamConfirmationButton.SetActive(false);

        titleMatchingText.SetActive(true);
        titleFriendListText.SetActive(false);

        topSwapButton.SetActive(false);
        bottomSwapButton.SetActive(false);

        rentalCancelButton.SetActive(false);

        higherRankWarningLeft.SetActive(false);
        higherRankWarningRight.SetActive(false);

        raceNameWindow.SetActive(false);

        timeoutDialog.gameObject.SetActive(false);
        hostRemoveDialog.gameObject.SetActive(false);
        partnerRemoveDialog.gameObject.SetActive(false);
        opponentRemoveDialog.gameObject.SetActive(false);
        rentalConfirmDialog.gameObject.SetActive(false);

        // isTryCreateRoom blocks SearchRoom from starting another room creation while one is
        // pending; resetting it here keeps a value left from the last match from blocking
        // creation.
        isTryCreateRoom = false;
        isLoadingCharacter = false;
        foreach (ProfileCharacter profileCharacter in topCharacterInfo)
        {
            profileCharacter.gameObject.SetActive(false);
        }

        foreach (ProfileCharacter profileCharacter in bottomCharacterInfo)
        {
            profileCharacter.gameObject.SetActive(false);
        }

        firstTimer.gameObject.SetActive(true);

        foreach (GameObject stamp in createdStampList)
        {
            Destroy(stamp);
        }

        foreach (var matchingWaitCharacter in matchingWaitCharacters)
        {
            matchingWaitCharacter.SetBgDefault();
        }

        createdStampList.Clear();
        callFriendIdList.Clear();

        returnButton.SetActive(true);
        // Seconds between widenings of the room's rate window in UpdateRoomRateRange.
        arenaExtendMatchingRateInterval = SettingMaster.Get<float>("ARENA_EXTEND_MATCHING_RATE_INTERVAL");

        // One button is created per stamp; copying i into cnt gives each listener its own index
        // instead of the loop's final value.
        ArenaResponse.StampData[] stamps = ArenaData.GetInstance().stamps;
        int stampLength = stamps.Length;
        // Base size of the stamp area, used again below as the starting height for the scroll
        // calculation.
        stampScrollArea.sizeDelta = new Vector2(1162, 409);
        for (int i = 0; i < stampLength; ++i)
        {
            int cnt = i;
            GameObject stamp = Utility.CreateGameObject(stampPrefab, stampScrollArea);
            stamp.GetComponent<Image>().sprite = AssetData.GetLobbyStampIcon(stamps[i].image_path);
            stamp.GetComponent<Button>().onClick.AddListener(() => { OnClickStamp(cnt); });
            createdStampList.Add(stamp);
        }

        // The sizing below treats the area as rows of four with two rows visible, so up to eight
        // stamps need no scrolling and the arrows are hidden.
        if (stampLength <= 8)
        {            
            stampScrollView.enabled = false;
            stampScrollEdgeArrowUp.gameObject.SetActive(false);
            stampScrollEdgeArrowDown.gameObject.SetActive(false);
        }
        else
        {            
            // Rows beyond the two visible ones: for 13 stamps, ceil(13 / 4) - 2 = 2, so the area
            // grows by two prefab heights plus two row spacings, and the down arrow's limit is
            // that growth.
            int asa = Mathf.CeilToInt((float)stampLength / 4.0f) - 2;
            Vector2 temp = stampScrollArea.sizeDelta;
            var tempY = temp.y;
            temp.y += stampPrefab.GetComponent<RectTransform>().sizeDelta.y*asa + stampScrollArea.GetComponent<GridLayoutGroup>().spacing.y*asa;

            stampScrollArea.sizeDelta = temp;
            stampScrollEdgeArrowUp.limitup = 0f;
            stampScrollEdgeArrowDown.limitDown = temp.y - tempY;
        }
        
        // Seconds a sent stamp stays shown before UpdateStamp resets it to -1.
        stampLimit = SettingMaster.Get<float>("LOBBY_STAMP_TIME");
        foreach (Image playerNumTag in playerNumTags)
        {
            playerNumTag.gameObject.SetActive(false);
        }

        textTimerObj.SetActive(false);
        raceStartTimerText.gameObject.SetActive(false);
        searchStartTimerText.gameObject.SetActive(false);

        // Restores the scales that OnClickTeamConfirmationButton sets to zero, in case the last
        // match ended with the team dialog open.
        Utility.SetLocalScale(transform, 1f);
        Utility.SetLocalScale(backObj.transform, 1f);
        Utility.SetLocalScale(myTable.transform, 1f);
        Utility.SetLocalScale(opponentTable.transform, 1f);

        teammateWaitTime = 0;
        joinedTeammate = false;

        isAutoSearchOpponent = false;

        opponentConfirmText.SetActive(false);

        // Hides both ready buttons; Update shows the ready button again once all four seats are
        // matched.
        InitReadyButton();
        isStart = false;

        matchingMode = MatchingMode.NONE;
    }

    /// <summary>
    /// 上部のスワップボタン取得
    /// </summary>
    public GameObject TopSwapButton
    {
        get
        {
            return topSwapButton;
        }
    }

    /// <summary>
    /// マッチング開始
    /// </summary>
    /// <param name="mode">マッチングモード</param>
    public void Init(MatchingMode mode)
    {
        // Return and stamp buttons start disabled; CreateCharacter re-enables the return button
        // after a character loads and UpdateStampButton enables stamps once the player has
        // properties. RANDOM needs no setup here because Update starts its search.
        matchingMode = mode;
        returnButton.GetComponent<Button>().interactable = false;
        stampButton.interactable = false;
        if (matchingMode == MatchingMode.CREATE_ROOM)
        {
            SetupCreateRoom();
        }
        if (matchingMode == MatchingMode.JOIN_ROOM)
        {
            SetupJoinRoom();
        }
    }

    /// <summary>
    /// 独自メソッド:ルームをつくる
    /// </summary>
    private void SetupCreateRoom()
    {
        // The room ID shows "-" until the room-created action in SearchRoom writes the real name.
        searchOpponentButton.interactable = false;

        roomIdWindow.gameObject.SetActive(true);
        roomId.text = "-";
    }

    /// <summary>
    /// 独自メソッド:ルームに入る
    /// </summary>
    private void SetupJoinRoom()
    {
        // Runs after the player has already entered the friend room. GetPhotonPlayer fills the
        // local properties if they are empty, so the state change below finds the "matchingState"
        // key and moves straight to MATCHED_TEAMMATE.
        Debug.Log("SetupJoinRoom() room.MaxPlayers : " + PhotonNetwork.room.MaxPlayers);
        bottomSwapButton.SetActive(true);
        bottomSwapButtonImage.color = Color.white;
        searchOpponentButton.interactable = false;

        roomIdWindow.gameObject.SetActive(true);
        var hostPlayer = GetPhotonPlayer(PlayerMatchingState.SEARCH_FRIENDROOM);
        firstTimer.gameObject.SetActive(false);
        roomId.text = PhotonNetwork.room.Name.ToString();
        SetPlayerMatchingState(hostPlayer, PlayerMatchingState.MATCHED_TEAMMATE);
        searchOpponentButton.gameObject.SetActive(false);
        teamConfirmationButton.SetActive(false);

        preparationText.SetActive(true);

        // Announces seat 2 to every client, buffered so later arrivals also run SetPlayer; the
        // playerNum property is set after the call, and SetPlayerCoroutine waits until some player
        // shows that seat.
        view.RPC("SetPlayer", PhotonTargets.AllBuffered, 2);
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"playerNum", 2},
        });
        // Sends this player's arena rank and rate limits so the host can show a rank warning and
        // narrow its own limits in SetHigherRankWarning.
        view.RPC("SetHigherRankWarning", PhotonTargets.Others, ArenaData.GetCurrentArenaRank(), StringUtil.ToInt(ArenaData.GetCurrentArenaData().matching_upper), StringUtil.ToInt(ArenaData.GetCurrentArenaData().matching_lower));
        Debug.Log("チームメイト　マッチング成功");
    }

    /// <summary>
    /// エフェクト表示設定
    /// </summary>
    /// <param name="isShow"></param>
    private void ParticleSet(bool isShow)
    {
        // Hiding saves each system's current start-size range and sets the size to zero; showing
        // puts the saved ranges back. The saved fields start at zero.
        var Tman = thunder.main;
        if (isShow == false)
        {
            thunderX = Tman.startSize.constantMin;
            thunderY = Tman.startSize.constantMax;
            Tman.startSize = 0;

            Tman = par.main;
            parX = Tman.startSize.constantMin;
            parY = Tman.startSize.constantMax;
            Tman.startSize = 0;
        }
        else
        {
            Tman.startSize = new ParticleSystem.MinMaxCurve(thunderX,thunderY);
            Tman = par.main;
            Tman.startSize = new ParticleSystem.MinMaxCurve(parX,parY);
        }
    }

    /// <summary>
    /// 描画更新
    /// </summary>
    private void Update()
    {
        // Nothing runs until Init sets a mode; OnDisconnectedFromPhoton sets it back to NONE.
        if (matchingMode == MatchingMode.NONE) return;

        // A JOIN_ROOM guest whose host has shrunk the room to one player leaves here, and the rest
        // of this frame is skipped.
        if (CheckHostRentaled()) return;

        // Losing the device's network is handled the same way as a Photon disconnect.
        if (Application.internetReachability == NetworkReachability.NotReachable) OnDisconnectedFromPhoton();

        // マッチング
        if (PhotonNetwork.connectionStateDetailed == ClientState.JoinedLobby)
        {
            // Throttles room searches to one attempt per tryConnectInterval while the client sits
            // in the lobby between rooms.
            if (CheckInterval())
            {
                // GetPhotonPlayer only applies SEARCH_TEAMMATE when the properties are empty;
                // after leaving a pair room the stored SEARCH_OPPONENT state sends SearchRoom to
                // its opponent branch instead.
                if (matchingMode == MatchingMode.RANDOM)
                {
                    var myPlayer = GetPhotonPlayer(PlayerMatchingState.SEARCH_TEAMMATE);
                    ExitGames.Client.Photon.Hashtable myPropaties = GetPhotonPropaties(myPlayer);
                    SearchRoom(myPlayer, myPropaties);
                }
                else if (matchingMode == MatchingMode.CREATE_ROOM || matchingMode == MatchingMode.JOIN_ROOM)
                {
                    // Friend modes start from NOT_CREATED_FRIENDROOM, which makes SearchRoom
                    // create a numbered room.
                    var myPlayer = GetPhotonPlayer(PlayerMatchingState.NOT_CREATED_FRIENDROOM);
                    ExitGames.Client.Photon.Hashtable myPropaties = GetPhotonPropaties(myPlayer);
                    SearchRoom(myPlayer, myPropaties);
                }
            }
        }
        else if (PhotonNetwork.connectionStateDetailed == ClientState.Joined)
        {
            // Inside a room the lobby timer is hidden, and the swap buttons come back once
            // ARENA_SWAP_INTERVAL seconds have passed since the last swap.
            firstTimer.gameObject.SetActive(false);
            if (Time.time - swapTime > SettingMaster.Get<float>("ARENA_SWAP_INTERVAL"))
            {
                swapTime = 0;
                topSwapButton.GetComponent<Button>().interactable = true;
                topSwapButtonImage.color = Color.white;
                bottomSwapButton.GetComponent<Button>().interactable = true;
                bottomSwapButtonImage.color = Color.white;
            }

            // The remaining room checks share the same throttle as the lobby search.
            if (CheckInterval())
            {
                UpdateStamp();
                var myPlayer = GetPhotonPlayer(PlayerMatchingState.SEARCH_TEAMMATE);
                ExitGames.Client.Photon.Hashtable myPropatie = GetPhotonPropaties(myPlayer);

                // A random-room host still alone after ARENA_RANDOM_ROOM_TIMEOUT seconds, counted
                // from randomRoomCreateTime, resets room and player state, disconnects and shows
                // the timeout dialog, whose close returns to the previous screen.
                if ((PlayerMatchingState)myPropatie["matchingState"] == PlayerMatchingState.WAIT_TEAMMATE &&
                    Time.time - randomRoomCreateTime > SettingMaster.Get<float>("ARENA_RANDOM_ROOM_TIMEOUT"))
                {
                    PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                    {
                        {"matchingState", PlayerMatchingState.NONE},
                    });

                    SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.NONE);
                    Disconnect();
                    timeoutDialog.Open((o) =>
                    {
                        ArenaScene.GetInstance().OnClickReturnButton();
                    });
                }
                else if ((PlayerMatchingState)myPropatie["matchingState"] == PlayerMatchingState.WAIT_TEAMMATE ||
                         (PlayerMatchingState)myPropatie["matchingState"] == PlayerMatchingState.WAIT_OPPONENT)
                {
                    // While still waiting for a teammate or opponents, the room's listed rate
                    // window may be widened.
                    UpdateRoomRateRange();
                }

                // A complete pair room runs the countdown to the automatic opponent search.
                if (IsRoomMatchingState(PlayerMatchingState.MATCHED_TEAMMATE))
                {
                    UpdatePairRoom();
                }

                // The opponent room checks whether the host's partner has arrived in time.
                if (IsRoomMatchingState(PlayerMatchingState.WAIT_OPPONENT))
                {
                    UpdateWaitOpponent();
                }

                // Four matched seats, counting a rental partner and leaving out seat 3 or 4
                // players not yet MATCHED_OPPONENT; for example three players plus one rental
                // counts as four.
                if (GetMatchedPlayerCount() == 4)
                {
                    var cp = PhotonNetwork.player.CustomProperties;
                    if (cp.ContainsKey("matchingState"))
                    {
                        if ((PlayerMatchingState)cp["matchingState"] == PlayerMatchingState.MATCHED_OPPONENT ||
                            (PlayerMatchingState)cp["matchingState"] == PlayerMatchingState.WAIT_OPPONENT)
                        {
                            // The race countdown text doubles as a once-only flag: the first pass
                            // builds the VS screen and starts the countdown, and later passes only
                            // update it.
                            if (!raceStartTimerText.gameObject.activeSelf)
                            {
                                raceNameWindow.SetActive(true);
                                // The race shown is the arena for the lowest arena rank among the
                                // players in the room.
                                raceNameText.text = ArenaData.GetArenaDataRank(GetMinArenaRank()).name;
                                raceNameAttribute.sprite = AssetData.GetArenaAttribute(ArenaData.GetArenaDataRank(GetMinArenaRank()).icon_path);
                                raceWeather.sprite = AssetData.GetWeatherIcon(ArenaData.GetArenaDataRank(GetMinArenaRank()).weather.image_path);
                                teamConfirmationButton.SetActive(true);
                                roomIdWindow.SetActive(false);

                                textTimerObj.gameObject.SetActive(true);
                                readyButton.transform.parent.gameObject.SetActive(true);
                                readyCancelButton.gameObject.SetActive(false);
                                preparationText.SetActive(false);

                                vsImage.SetActive(true);
                                vsEffect.SetActive(true);
                                waitOpponentView.SetActive(false);
                                returnButton.SetActive(false);

                                // Marking the room MATCHED_OPPONENT stops the WAIT_OPPONENT checks
                                // above on later passes.
                                PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                                {
                                    {"matchingState", PlayerMatchingState.MATCHED_OPPONENT},
                                });

                                searchStartTimerText.gameObject.SetActive(false);
                                raceStartTimerText.gameObject.SetActive(true);
                                // First display shows the full ARENA_LOBBY_AUTO_START_TIME value
                                // from the master settings.
                                raceStartTimerText.text = string.Format("開始まであと {0} 秒...", StringUtil.ToFloat(MasterData.GetInstance().settingMaster["ARENA_LOBBY_AUTO_START_TIME"].value));

                                autoStartTime = Time.time;

                                // For a viewer in seat 3 or 4 each tag is shifted by two so that
                                // slot 0 shows the seat-3 sprite and slot 2 the seat-1 sprite,
                                // matching the mirrored layout.
                                for (int i = 0; i < playerNumTags.Length; i++)
                                {
                                    var index = (i + 2) % 4;
                                    var tagIndex = (int)PhotonNetwork.player.CustomProperties["playerNum"] >= 3 ? index : i;
                                    playerNumTags[i].gameObject.SetActive(true);
                                    playerNumTags[i].sprite = playerNumTagSprites[tagIndex];
                                }

                                // Seats 1 and 2 always get the red background and seats 3 and 4
                                // blue on every client: for a seat-3 or seat-4 viewer the mirrored
                                // layout places seats 1 and 2 in slots 2 and 3.
                                int playerNum = (int)PhotonNetwork.player.CustomProperties["playerNum"];
                                for (int i = 0; i < matchingWaitCharacters.Count; i++)
                                {
                                    if (((i <= 1) && (playerNum <= 2)) || ((i >= 2) && (playerNum >= 3)))
                                    {
                                        matchingWaitCharacters[i].SetBgRed();
                                    }
                                    else
                                    {
                                        matchingWaitCharacters[i].SetBgBlue();
                                    }
                                }                                

                                // A host with a rental partner shows a stamp for the rental once
                                // the VS screen appears.
                                SetRentalStamp();
                                
                            }
                            else
                            {
                                // Whole seconds left, rounded up by the +1: with a 10 second limit
                                // and 3.4 seconds elapsed, (int)6.6 + 1 gives 7; negative values
                                // show as 0.
                                int leftTime = (int) (StringUtil.ToFloat(MasterData.GetInstance().settingMaster["ARENA_LOBBY_AUTO_START_TIME"].value) - (Time.time - autoStartTime)) + 1;
                                if (leftTime < 0) leftTime = 0;
                                raceStartTimerText.text = string.Format("開始まであと {0} 秒...", leftTime);
                                // When time runs out, a player who has not pressed ready is marked
                                // prepared, so the race starts without further input.
                                if (!IsPreparePlayer(PhotonNetwork.player) && StringUtil.ToFloat(MasterData.GetInstance().settingMaster["ARENA_LOBBY_AUTO_START_TIME"].value) - (Time.time - autoStartTime) < 0)
                                {
                                    PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
                                    {
                                        {PLAYER_KEY_PREPARED, true},
                                    });
                                }
                                // Every client makes this check and may send the RPC;
                                // StartArenaRace ignores repeats because isStart is set by the
                                // first call.
                                if (CheckPreparedAll())
                                {
                                    view.RPC("StartArenaRace", PhotonTargets.All);
                                }
                            }
                        }
                    }
                }
            }
        }
        // Runs every frame regardless of mode branch, so the stamp button unlocks as soon as
        // properties exist.
        UpdateStampButton();
    }

    /// <summary>
    /// ルームの検索範囲を拡張
    /// </summary>
    private void UpdateRoomRateRange()
    {
        // Every arenaExtendMatchingRateInterval seconds the window widens by
        // ARENA_BASE_MATCHING_RATE on each side, clamped to centerRate + roomRangeMax and
        // centerRate - roomRangeMin. With center 1000, step 50 and limits 200 up and 100 down,
        // 950–1050 becomes 900–1100, then 900–1150, and stays at 900–1200.
        if (Time.time - setRoomRateTime > arenaExtendMatchingRateInterval)
        {
            setRoomRateTime = Time.time;
            var roomCp = PhotonNetwork.room.CustomProperties;
            int nowRateMax = (int)roomCp["nowRateMax"] + SettingMaster.Get<int>("ARENA_BASE_MATCHING_RATE");
            int nowRateMin = (int)roomCp["nowRateMin"] - SettingMaster.Get<int>("ARENA_BASE_MATCHING_RATE");
            if (nowRateMax > centerRate + roomRangeMax)
            {
                nowRateMax = centerRate + roomRangeMax;
            }
            if (nowRateMin < centerRate - roomRangeMin)
            {
                nowRateMin = centerRate - roomRangeMin;
            }
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"nowRateMax", nowRateMax},
                {"nowRateMin", nowRateMin},
            });
        }
    }
    /// <summary>
    /// RPC announcing that a seat is taken; the work runs in a coroutine because it must wait for
    /// the seat's properties and for asset loading.
    /// </summary>
    [PunRPC]
    /// <summary>
    /// プレイヤー情報をセットする
    /// </summary>
    /// <param name="playerId">送信者のプレイヤー番号</param>
    private void SetPlayer(int sendPlayerNum)
    {
        if (PhotonNetwork.room != null)
            Debug.Log("SetPlayer() matchingMode : " + matchingMode + ", MaxPlayers : " + PhotonNetwork.room.MaxPlayers);
        StartCoroutine(SetPlayerCoroutine(sendPlayerNum));
    }
    /// <summary>
    /// プレイヤー情報をセットする
    /// </summary>
    /// <param name="playerId">送信者のプレイヤー番号</param>
    private IEnumerator SetPlayerCoroutine(int sendPlayerNum)
    {
        // Seat as displayed on this client: for a viewer in seat 3 or 4, (n + 2) % 4 with 0 turned
        // into 4 maps 1 to 3, 2 to 4, 3 to 1 and 4 to 2; other viewers keep n.
        var index = (sendPlayerNum + 2) % 4;
        if (index == 0)
        {
            index = 4;
        }
        var reversePlayerNum = (int)PhotonNetwork.player.CustomProperties["playerNum"] >= 3 ? index : sendPlayerNum;
        PhotonPlayer player = null;

        // Waits frame by frame until some player's playerNum property shows the sent seat, because
        // the RPC can arrive before that property update.
        while (player == null)
        {
            foreach (var p in PhotonNetwork.playerList)
            {
                var playerNumCP = (int)p.CustomProperties["playerNum"];
                if (playerNumCP == sendPlayerNum)
                {
                    player = p;
                    break;
                }
            }
            yield return null;
        }

        if (player == null) yield break;
        if (PhotonNetwork.room == null) yield break;

        Debug.Log("*** SetPlayerCoroutine(" + player.CustomProperties["name"] + ") : matchingState : " + PhotonNetwork.player.CustomProperties["matchingState"]);
        // A local player in seat 3 or 4 that has not reached MATCHED_OPPONENT does not draw others
        // yet.
        if (IsMatchingFailedPlayer(PhotonNetwork.player)) yield break;

        // In the four-player room, another player with the same team hash means the teammate has
        // arrived, which stops UpdateWaitOpponent's timeout.
        if (PhotonNetwork.room.MaxPlayers == 4)
        {
            if (player != null)
            {
                if ((string)PhotonNetwork.player.CustomProperties["teamHash"] == (string)player.CustomProperties["teamHash"])
                {
                    // チームメイトを発見して参加に成功した
                    if (PhotonNetwork.player != player)
                    {
                        joinedTeammate = true;
                    }
                }
            }
        }

        // Each displayed slot is created once here; later redraws for swaps and team changes go
        // through ChangeWaitCharacter and ChangeWaitCharacterAfterMatching.
        if (!createdCharacters.ContainsKey(reversePlayerNum) && player != null)
        {
            yield return CreateCharacter(player, sendPlayerNum, 1, false);

            // The arrival sound plays at most once per ALERT_INTERVAL seconds.
            if (Time.time - startAlertTime >= ALERT_INTERVAL)
            {
                SoundPlayer.PlaySe(SoundConstants.SE_HOME_ALERT01);
                startAlertTime = Time.time;
            }
            // With more than two players, rentals counted, the wait view, return button and call
            // button are hidden.
            if (GetRoomPlayerCount() > 2)
            {
                waitOpponentView.SetActive(false);
                returnButton.SetActive(false);
                callListButton.gameObject.SetActive(false);
            }
            Debug.Log("room.MaxPlayers : " + PhotonNetwork.room.MaxPlayers);
            // In the two-player pair room the tags mark which side is the local player: seat 1 is
            // shown on the left and top.
            if (PhotonNetwork.room.MaxPlayers == 2)
            {
                int playerNum = (int)PhotonNetwork.player.CustomProperties["playerNum"];

                leftCharacterTag.sprite = playerNum == 1 ? characterMyTag : characterPartnerTag;
                rightCharacterTag.sprite = playerNum == 1 ? characterPartnerTag : characterMyTag;

                topInfoTag.sprite = playerNum == 1 ? teamInfoMyTag : teamInfoPartnerTag;
                bottomInfoTag.sprite = playerNum == 1 ? teamInfoPartnerTag : teamInfoMyTag;

                leftCharacterTag.gameObject.SetActive(true);
                rightCharacterTag.gameObject.SetActive(true);

                topInfoTag.gameObject.SetActive(true);
                bottomInfoTag.gameObject.SetActive(true);

                // The announced player's team is sent to every client, buffered, into the top list
                // when that player holds seat 1 and the bottom list otherwise; firstSet is true,
                // so no swap animation plays.
                int[] characterIds = new int[3] { (int)player.CustomProperties["charaId1"], (int)player.CustomProperties["charaId2"], (int)player.CustomProperties["charaId3"] };
                int[] characterLevels = new int[3] { (int)player.CustomProperties["charaLevel1"], (int)player.CustomProperties["charaLevel2"], (int)player.CustomProperties["charaLevel3"] };
                int[] characterAttrs = new int[3] { (int)player.CustomProperties["charaAttr1"], (int)player.CustomProperties["charaAttr2"], (int)player.CustomProperties["charaAttr3"] };
                int[] characterRarities = new int[3] { (int)player.CustomProperties["charaRarity1"], (int)player.CustomProperties["charaRarity2"], (int)player.CustomProperties["charaRarity3"] };
                int[] characterWeights = new int[3] { (int)player.CustomProperties["charaWeight1"], (int)player.CustomProperties["charaWeight2"], (int)player.CustomProperties["charaWeight3"] };

                view.RPC("SetTeamData", PhotonTargets.AllBuffered, ((int)player.CustomProperties["playerNum"] == 1), true, playerNum, characterIds, characterLevels, characterAttrs, characterRarities, characterWeights, (int)player.CustomProperties["leaderId"]);
            }
        }
    }

    /// <summary>
    /// 参加したルームのホストがレンタル中かの確認
    /// </summary>
    /// <returns>true:ルームから戻る</returns>
    private bool CheckHostRentaled()
    {
        // OnClickFriendList sets MaxPlayers to 1 while the host picks a partner; a JOIN_ROOM guest
        // seeing that returns to the previous screen with an error dialog. A true result ends
        // Update for this frame.
        if (matchingMode != MatchingMode.JOIN_ROOM) return false;
        if (PhotonNetwork.room == null || PhotonNetwork.room.MaxPlayers > 1) return false;

        ArenaScene.GetInstance().OnClickReturnButton();
        ArenaScene.GetInstance().errorRoomDialog.Open(null);
        return true;
    }

    /// <summary>
    /// RPC redrawing one side of the pair room after a swap: posId 1 is the host's side and 2 the
    /// guest's, and the other side is taken as the room's single other player.
    /// </summary>
    [PunRPC]
    /// <summary>
    /// 待機キャラクターを更新する
    /// </summary>
    /// <param name="posId">表示位置</param>
    private void ChangeWaitCharacter(int posId)
    {
        PhotonPlayer player = null;
        if ((bool)PhotonNetwork.player.CustomProperties["isHost"])
        {
            player = posId == 1 ? PhotonNetwork.player : PhotonNetwork.otherPlayers.First();
        }
        else
        {
            player = posId == 2 ? PhotonNetwork.player : PhotonNetwork.otherPlayers.First();
        }
        if (player == null) return;

        StartCoroutine(CreateCharacter(player, posId, 1, true));
    }

    /// <summary>
    /// RPC filling one side's character cards. firstSet is true for the first fill and false after
    /// a swap, which also plays the swap animation.
    /// </summary>
    [PunRPC]
    /// <summary>
    /// チーム情報をセットする
    /// </summary>
    /// <param name="isTopList"></param>
    /// <param name="firstSet"></param>
    /// <param name="playerNum"></param>
    /// <param name="characterIds"></param>
    /// <param name="characterLevels"></param>
    /// <param name="characterRarities"></param>
    /// <param name="characterWeights"></param>
    private void SetTeamData(bool isTopList, bool firstSet, int playerNum, int[] characterIds, int[] characterLevels,
        int[] characterAttrs, int[] characterRarities, int[] characterWeights, int leaderIndex)
    {
        // Filling the bottom list means the non-host side is taken, so the call-list button is
        // hidden.
        if (!isTopList)
        {
            callListButton.gameObject.SetActive(false);
        }
        List<ProfileCharacter> characterInfoList = isTopList ? topCharacterInfo : bottomCharacterInfo;
        int count = characterInfoList.Count;
        // Arrays shorter than the number of card slots are ignored as a whole, so no side is left
        // half updated.
        if (characterIds == null || characterIds.Length < count ||
            characterLevels == null || characterLevels.Length < count ||
            characterAttrs == null || characterAttrs.Length < count ||
            characterRarities == null || characterRarities.Length < count ||
            characterWeights == null || characterWeights.Length < count)
        {
            return;
        }
        for (int i = 0; i < characterInfoList.Count; i++)
        {
            // leaderIndex is zero-based: the card whose index equals it is marked as leader.
            characterInfoList[i].Setup(characterIds[i], characterAttrs[i], characterLevels[i], characterRarities[i], characterWeights[i], leaderIndex == i);
            characterInfoList[i].gameObject.SetActive(true);
        }

        // スワップアニメーション
        if (firstSet) return;
        // Later fills, from swaps, play the Swap animation on every card of that side.
        List<Animator> animatorList = isTopList ? topCharacterAnimators : bottomCharacterAnimators;
        foreach (Animator characterAnimator in animatorList)
        {
            characterAnimator.Play("Swap");
        }
    }

    /// <summary>
    /// プレイヤー情報からキャラクターを生成する（MasterAndMultiply）
    /// </summary>
    /// <param name="photonPlayer">キャラクター情報を持つプレイヤー情報</param>
    /// <param name="playerNum">色が変わるキャラクターを指定するプレイヤー番号</param>
    /// <param name="characterNum">キャラクター番号</param>
    /// <param name="isLockStamp">ステッカー送付可能に変更するか</param>
    private IEnumerator CreateCharacter(PhotonPlayer photonPlayer, int playerNum, int characterNum, bool isLockStamp)
    {
        // Draws the player's own slot first, then, when the player has a rented partner, a second
        // slot at the next seat from a small table holding only the fields the slot displays.
        yield return CreateCharacter(photonPlayer.CustomProperties, playerNum, characterNum, isLockStamp);

        var properties = photonPlayer.CustomProperties;
        if (IsRentalPartner(photonPlayer))
        {
            var rp = new ExitGames.Client.Photon.Hashtable()    //レンタルキャラの生成用(ID以外ダミー)
            {
                { "charaId1", properties[PLAYER_KEY_RENTAL_CHARA1_ID] },
                { "name", properties[PLAYER_KEY_RENTAL_NAME] },
                { "rank", properties[PLAYER_KEY_RENTAL_RANK] },
                { "trophy", properties[PLAYER_KEY_RENTAL_TROPHY] },
                { "playerNum", playerNum + 1 },
            };
            yield return CreateCharacter(rp, playerNum + 1, characterNum, isLockStamp);
        }
    }

    /// <summary>
    /// プレイヤー情報からキャラクターを生成する（MasterAndMultiply）
    /// </summary>
    /// <param name="propaties">キャラクター情報を持つプレイヤー情報</param>
    /// <param name="playerNum">色が変わるキャラクターを指定するプレイヤー番号</param>
    /// <param name="characterNum">キャラクター番号</param>
    /// <param name="isLockStamp">ステッカー送付可能に変更するか</param>
    private IEnumerator CreateCharacter(ExitGames.Client.Photon.Hashtable propaties, int playerNum, int characterNum, bool isLockStamp, bool isAuto = false)
    {
        // Every caller in this class passes characterNum 1, so each slot shows the team's leading
        // character.
        Debug.Log("*** CreateCharacter(" + playerNum + ", "  + characterNum + ")");
        var index = (playerNum + 2) % 4;
        if (index == 0)
        {
            index = 4;
        }
        var reversePlayerNum = (int)PhotonNetwork.player.CustomProperties["playerNum"] >= 3 ? index : playerNum;
        // Slot index is the displayed seat minus one; seats outside the wait-character list end
        // the coroutine.
        if (!IsWaitCharacterIndex(reversePlayerNum - 1))
        {
            yield break;
        }
        // Reserving the key with null marks the slot as taken, so SetPlayerCoroutine will not
        // start another creation for it while assets load.
        if (!createdCharacters.ContainsKey(reversePlayerNum))
        {
            createdCharacters.Add(reversePlayerNum, null);
        }

        // Waits for the character's UI asset to finish loading; loads are serialized across all
        // slots by StartLoadCharacter.
        yield return StartLoadCharacter(reversePlayerNum, (int)propaties[string.Format("charaId{0}", characterNum)]);

        // Null when no loader was stored for the slot.
        GameObject charaObj = GetUiCharacterPrefab(reversePlayerNum, (int)propaties[string.Format("charaId{0}", characterNum)]);

        if (createdCharacters.ContainsKey(reversePlayerNum))
        {
            // Replaces whatever was shown before, so repeated calls for swaps leave one object per
            // slot.
            Destroy(createdCharacters[reversePlayerNum]);

            // The first flag is true only when the drawn seat is the local player's own seat,
            // compared by raw seat numbers.
            matchingWaitCharacters[reversePlayerNum - 1].Setup((int)PhotonNetwork.player.CustomProperties["playerNum"] == playerNum ? true : false, isLockStamp);
            var result = matchingWaitCharacters[reversePlayerNum - 1].SetPlayer(
                (string)propaties["name"],
                (int)propaties["rank"],
                ((object)propaties["trophy"]).ToString(),
                charaObj, false, (reversePlayerNum >= 3));
            if (isAuto)
            {
                matchingWaitCharacters[reversePlayerNum - 1].SetActiveAutoMark(isAuto);
            }
            createdCharacters[reversePlayerNum] = result;
        }

        // The loader is dropped once the prefab is placed, so the next load for this slot can
        // store a fresh one.
        if (loaders.ContainsKey(reversePlayerNum))
        {
            loaders.Remove(reversePlayerNum);
        }

        // The return button becomes usable after the first character is drawn; Init disabled it.
        returnButton.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// ステッカー選択時
    /// </summary>
    /// <param name="spriteId">クリックしたスプライト番号</param>
    public void OnClickStamp(int spriteId)
    {
        // The analytics event uses the 1-based stamp number; the property carries the 0-based
        // index plus STAMP_ID_OFFSET on every other send, so sending the same stamp twice still
        // changes the value and SetStamp redraws it. For index 3 the sends are 3, 10003, 3.
        ArenaScene.GetInstance().OnClickCloseStampButton(true);
        var stampId = spriteId + 1;

        // ステッカー選択ボタンログID
        StartCoroutine(Analytics.TrackEvent(Analytics.STAMP_ARENA, stampId.ToString(), 1));

        spriteId += STAMP_ID_OFFSET * (stampCount % 2);
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            { "stampId", spriteId },
        });

        // Starts the display period that UpdateStamp measures against stampLimit.
        stampStartTime = Time.time;
        stampCount++;
    }

    /// <summary>
    /// ステッカー更新
    /// </summary>
    private void UpdateStamp()
    {
        // Stamps stop updating once the race has started.
        if (isStart) return;
        if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated) return;

        // After stampLimit seconds the local stamp resets to -1, meaning none; the reset is
        // re-sent on each later check until a new stamp is chosen.
        if (Time.time - stampStartTime > stampLimit)
        {
            PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                { "stampId", -1 },
            });
        }

        // The rental partner's stamp, started by SetRentalStamp, expires the same way; a start
        // time of 0 means no rental stamp is running.
        if (rentalStampStartTime > 0 && Time.time > rentalStampStartTime + stampLimit)
        {
            PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                { PLAYER_KEY_RENTAL_STAMP_ID, -1 },
            });
            rentalStampStartTime = 0;
        }

        foreach (PhotonPlayer p in PhotonNetwork.playerList)
        {
            if (!p.CustomProperties.ContainsKey("stampId")) continue;

            //  プレイヤー番号を取得してプレイヤー情報表示欄番号に変換
            int playerId = (int)p.CustomProperties["playerNum"];
            // GetPlayerIndex gives a 0-based slot; adding 1 and testing for 0 skips a player whose
            // seat is still 0 when the viewer sits in seat 1 or 2.
            int playerIndex = GetPlayerIndex(playerId) + 1;
            if (playerIndex == 0) continue;

            int StampId = (int)p.CustomProperties["stampId"];
            SetStamp(playerIndex - 1, StampId);

            // A rental partner's stamp goes in the slot right after its owner's.
            if (IsRentalPartner(p))
            {
                int rentalStampId = (int)p.CustomProperties[PLAYER_KEY_RENTAL_STAMP_ID];
                SetStamp(playerIndex, rentalStampId);
            }
        }
    }

    private void SetStamp(int playerIndex, int newStampId)
    {
        // Redraws only when the id changed; -1 clears the slot, and other ids lose the offset
        // through % STAMP_ID_OFFSET to find the stamp. Ids outside the stamp list are ignored and
        // nowStampId is left unchanged.
        if (!IsWaitCharacterIndex(playerIndex)) return;
        var matchingWaitCharacter = matchingWaitCharacters[playerIndex];
        int nowStampId = matchingWaitCharacter.nowStampId;

        if (nowStampId != newStampId)
        {
            if (newStampId == -1)
            {
                matchingWaitCharacter.DeleteStampSprite();
            }
            else
            {
                int id = newStampId % STAMP_ID_OFFSET;
                ArenaResponse.StampData[] stamps = ArenaData.GetInstance().stamps;
                if (stamps == null || id < 0 || id >= stamps.Length) return;
                matchingWaitCharacter.SetStampSprite(id, AssetData.GetLobbyStampIcon(stamps[id].image_path));
                matchingWaitCharacter.nowStampId = newStampId;
            }
        }
    }

    /// <summary>
    /// ステッカーボタンの操作可不可
    /// </summary>
    private void UpdateStampButton()
    {
        // 操作可ならreturn
        if (stampButton.interactable == true) return;
        // 操作不可なら
        if (PhotonNetwork.player.CustomProperties.Count > 0)
        {
            // 操作可に
            stampButton.interactable = true;
        }
    }

    [PunRPC]
    /// <summary>
    /// アリーナのレース開始
    /// </summary>
    private void StartArenaRace()
    {
        // The guard makes the RPC run once per client even when several clients send it after
        // CheckPreparedAll.
        if (isStart) return;
        isStart = true;
        // The format argument has no placeholder to fill, so the text is shown as written.
        raceStartTimerText.text = string.Format("レースを開始します...", 0);
        // Both ready buttons are hidden so nothing changes the prepared flag during the race
        // start.
        InitReadyButton();
        teamConfirmationButton.SetActive(false);

        StartCoroutine(StartArenaRaceCoroutine());
    }

    /// <summary>
    /// アリーナのレース開始通信
    /// </summary>
    /// <returns></returns>
    private IEnumerator StartArenaRaceCoroutine()
    {
        // Race data is filled from the server response further down, once the request succeeds.
        var raceData = UserData.GetRaceData();

        // Sorted by seat so the collected race data follows seat order.
        var sortedPlayerList = PhotonNetwork.playerList.OrderBy(p => p.CustomProperties["playerNum"]).ToList();
        int myPlayerNum = (int)PhotonNetwork.player.CustomProperties["playerNum"];
        SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.READY_RACE);
        // Pauses two seconds after setting READY_RACE before the race data is built.
        yield return new WaitForSeconds(2);

        string partnerId = "0";
        List<string> opponentId = new List<string>();
        string partnerTrophy = "0";
        List<string> opponentTrophy = new List<string>();

        bool isRentalPartner = false;
        bool isRentalOpponent = false;

        ArenaData arenaData = ArenaData.GetInstance();

        // Starts at int.MaxValue so the first player's rank always replaces it.
        arenaData.minMemberArenaRank = int.MaxValue;
        foreach (var p in sortedPlayerList)
        {
            var chara1 = (int)p.CustomProperties["charaId1"];
            var chara2 = (int)p.CustomProperties["charaId2"];
            var chara3 = (int)p.CustomProperties["charaId3"];

            // useCharacterIds collects each distinct character id, while frontCharacterIds takes
            // each player's leading character and may hold duplicates.
            if (!arenaData.useCharacterIds.Contains(chara1)) arenaData.useCharacterIds.Add(chara1);
            if (!arenaData.useCharacterIds.Contains(chara2)) arenaData.useCharacterIds.Add(chara2);
            if (!arenaData.useCharacterIds.Contains(chara3)) arenaData.useCharacterIds.Add(chara3);

            //アリーナの選手側の最小ランクを取得
            if (arenaData.minMemberArenaRank > (int)p.CustomProperties["rank"])
            {
                arenaData.minMemberArenaRank = (int)p.CustomProperties["rank"];
            }

            arenaData.frontCharacterIds.Add(chara1);
            // The properties are copied entry by entry into a new table, so the stored record is a
            // separate table from the player's live properties.
            ExitGames.Client.Photon.Hashtable propaties = new ExitGames.Client.Photon.Hashtable();
            foreach (DictionaryEntry obj in p.CustomProperties)
            {
                propaties.Add(obj.Key, obj.Value);
            }
            arenaData.customPropaties.Add(propaties);

            int playerNum = (int)p.CustomProperties["playerNum"];
            int rentalCharaId = 0;

            //レースに出場する選手のプロパティを保存
            if (p.ID == PhotonNetwork.player.ID)
            {
                arenaData.myPropatie = propaties;
                if (IsRentalPartner(p))
                {
                    rentalCharaId = (int)p.CustomProperties[PLAYER_KEY_RENTAL_CHARA1_ID];
                    partnerId = ((object)p.CustomProperties[PLAYER_KEY_RENTAL_ID]).ToString();
                    partnerTrophy = ((object)p.CustomProperties[PLAYER_KEY_RENTAL_TROPHY]).ToString();
                    isRentalPartner = true;
                }
            }
            else
            {
                if ((myPlayerNum <= 2 && playerNum <= 2) || (myPlayerNum >= 3 && playerNum >= 3))
                {
                    partnerId = ((object)p.CustomProperties["id"]).ToString();
                    partnerTrophy = ((object)p.CustomProperties["trophy"]).ToString();


                }
                else
                {
                    opponentId.Add(((object)p.CustomProperties["id"]).ToString());
                    opponentTrophy.Add(((object)p.CustomProperties["trophy"]).ToString());

                    // An opposing host's rental counts as the second opponent, so opponentId
                    // always has two entries when the opposing pair is one player plus a rental.
                    if (IsRentalPartner(p))
                    {
                        rentalCharaId = (int)p.CustomProperties[PLAYER_KEY_RENTAL_CHARA1_ID];
                        opponentId.Add(((object)p.CustomProperties[PLAYER_KEY_RENTAL_ID]).ToString());
                        opponentTrophy.Add(((object)p.CustomProperties[PLAYER_KEY_RENTAL_TROPHY]).ToString());
                        isRentalOpponent = true;
                    }
                }
            }

            // A rental's leading character is added to the race character lists like a player's.
            if (rentalCharaId > 0)
            {
                if (!arenaData.useCharacterIds.Contains(rentalCharaId)) arenaData.useCharacterIds.Add(rentalCharaId);
                arenaData.frontCharacterIds.Add(rentalCharaId);
            }
        }

        // Seat 1 runs the race as the server and every other seat as a client.
        if ((int)PhotonNetwork.player.CustomProperties["playerNum"] == 1)
        {
            UserData.GetRaceData().type = GameController.NetworkType.ARENA_SERVER;
        }
        else
        {
            UserData.GetRaceData().type = GameController.NetworkType.ARENA_CLIANT;
        }

        // The arena id is the one whose rank equals the lowest player rank. opponentId[0] and [1]
        // require two opponents, either two players or one player and that player's rental.
        ArenaStartConnection con = new ArenaStartConnection(arenaData.arenaList.First(a => a.Value.rank == arenaData.minMemberArenaRank.ToString()).Value.id,
            partnerId, opponentId[0], opponentId[1], partnerTrophy, opponentTrophy[0], opponentTrophy[1], arenaData.flagReward ? "1" : "0",
            isRentalPartner ? "1" : "0", isRentalOpponent ? "1" : "0");

        // Polls isDone each frame until the request ends.
        con.Connect(true);
        while (!con.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            ArenaStartResponse response = con.GetResponse();

            // The server can report the arena closed; CheckArenaClosedDialog then disconnects and
            // shows its dialog.
            arenaData.openStatus = (ArenaData.ArenaOpenStatus)StringUtil.ToInt(response.arena_open_status);
            if (CheckArenaClosedDialog())
            {
                yield break;
            }

            MasterData.GetInstance().SetGimmickMaster(response.gimmicks);
            MasterData.GetInstance().SetAttributeMaster(response.lanes);

            if (response.unit.item != null)
            {
                // The held count is lowered by one to account for the item taken into the race.
                UserData.GetRaceData().myItemId = StringUtil.ToInt(response.unit.item.item_id);
                //アイテムの個数 - 1
                PlayerData.SetRaceItemCount(StringUtil.ToInt(response.unit.item.item_id), StringUtil.ToInt(response.unit.item.item_num) - 1);
            }
            else
            {
                UserData.GetRaceData().myItemId = 0;
            }

            raceData.SetArenaStageResponse(response);
            arenaData.response = response;

            // Sends the once-per-day arena play event if it has not been sent.
            DailyArenaAdjust();

            // レース開始ログID
            StartCoroutine(Analytics.TrackEvent(Analytics.RACE_ARENA, response.stage.id, 1));

            // Tapjoyイベント送信 : 「ダブルスアリーナ」「ルーム対戦」「アイテムID」
            Analytics.TrackTapjoyEvent("ダブルスアリーナ", "ルーム対戦", raceData.myItemId);
        }
        else
        {
            // This exact error string shows the overtime dialog, which returns to the race menu,
            // and skips the generic handler below.
            if (con.error == "arena held overtime")
            {
                arenaOverTimeDialog.Open((o) =>
                {
                    ArenaScene.GetInstance().ChangeScene(Constants.SCENE_RACE_MENU, false);
                });
                yield break;
            }
            else if (BaseSystem.GetException() == null)
            {
                // Any other failure records a generic exception so HandlingException below reports
                // it.
                BaseSystem.SetException(new Exception());
            }
        }

        if (BaseSystem.GetException() != null)
        {
            BaseSystem.HandlingException();
            yield break;
        }

        // Waits while the scene is still connecting for the team screen.
        while (ArenaScene.GetInstance().IsConnectingTeam)
        {
            yield return null;
        }

        // Each client marks itself readyRace and then waits until every player in the room shows
        // the same flag.
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"readyRace", true},
        });

        while (PhotonNetwork.playerList.Count(p =>
        {
            var result = true;
            return (bool)p.CustomProperties["readyRace"] == result;
        }) < PhotonNetwork.playerList.Length)
        {
            yield return null;
        }

        // If the local state was reset to NONE during the wait, the race is not started.
        if ((PlayerMatchingState)PhotonNetwork.player.CustomProperties["matchingState"] == PlayerMatchingState.NONE)
        {
            yield break;
        }

        // Writes per-seat room keys: view id 10000 + actor id, the three character ids, user id
        // and name, each suffixed with the seat; actor 2 in seat 3 writes viewId_3 = 10002.
        var roomCp = PhotonNetwork.room.CustomProperties;
        foreach (PhotonPlayer p in PhotonNetwork.playerList)
        {
            int playerNum = (int)p.CustomProperties["playerNum"];
            roomCp = new ExitGames.Client.Photon.Hashtable()
            {
                { "viewId_" + playerNum, 10000 + p.ID },
                { "charaId1_" + playerNum, p.CustomProperties["charaId1"] },
                { "charaId2_" + playerNum, p.CustomProperties["charaId2"] },
                { "charaId3_" + playerNum, p.CustomProperties["charaId3"] },
                { "userId_" + playerNum, p.CustomProperties["id"] },
                { "name_" + playerNum, p.CustomProperties["name"] },
            };
            PhotonNetwork.room.SetCustomProperties(roomCp);

            if (IsRentalPartner(p))
            {
                // A rental takes the seat after its owner with view id 11000 + the owner's actor
                // id; an owner in seat 1 with actor 1 gives viewId_2 = 11001.
                int rentalPlayerNum = playerNum + 1;
                roomCp = new ExitGames.Client.Photon.Hashtable()
                {
                    { "viewId_" + rentalPlayerNum, 11000 + p.ID },
                    { "charaId1_" + rentalPlayerNum, p.CustomProperties[PLAYER_KEY_RENTAL_CHARA1_ID] },
                    { "charaId2_" + rentalPlayerNum, p.CustomProperties[PLAYER_KEY_RENTAL_CHARA2_ID] },
                    { "charaId3_" + rentalPlayerNum, p.CustomProperties[PLAYER_KEY_RENTAL_CHARA3_ID] },
                    { "userId_" + rentalPlayerNum, p.CustomProperties[PLAYER_KEY_RENTAL_ID] },
                    { "name_" + rentalPlayerNum, p.CustomProperties[PLAYER_KEY_RENTAL_NAME] },
                };
                PhotonNetwork.room.SetCustomProperties(roomCp);
            }
        }

        vsEffect.SetActive(false);
        ArenaScene.GetInstance().isReadyRace = true;
        ArenaScene.GetInstance().ChangeScene(Constants.SCENE_RACE, true);

        //プレイヤー0or3を関連づける
        UserData.GetRaceData().playerId = (int)PhotonNetwork.player.CustomProperties["playerNum"];
        // Seats 3 and 4 are flagged as reversed, matching the mirrored lobby layout.
        if ((UserData.GetRaceData().playerId) >= 3)
            arenaData.isReversePlayerNum = true;
        else
            arenaData.isReversePlayerNum = false;
    }

    /// <summary>
    /// アリーナクローズダイアログチェック
    /// </summary>
    public bool CheckArenaClosedDialog()
    {
        // When the arena is closed this leaves Photon, opens the closed dialog and hides the other
        // matching dialogs so only it remains; true tells the caller to stop.
        if (ArenaData.GetInstance().IsClosedArena())
        {
            Disconnect();
            arenaClosedDialog.Open((o) =>
            {
                ArenaScene.GetInstance().ChangeScene(Constants.SCENE_RACE_MENU, false);
            });
            timeoutDialog.gameObject.SetActive(false);
            hostRemoveDialog.gameObject.SetActive(false);
            opponentRemoveDialog.gameObject.SetActive(false);
            partnerRemoveDialog.gameObject.SetActive(false);
            rentalConfirmDialog.gameObject.SetActive(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// ユーザー毎にその日最初のアリーナ利用が行われていたかを送信する
    /// </summary>
    private void DailyArenaAdjust()
    {
        // Sends the daily play event at most once per session, tracked by isPlayArenaSend.
        if (Analytics.isPlayArenaSend)
        {
            return;
        }

        // A saved time of 0 means no arena play was recorded, so the event is sent and the time
        // saved.
        if (SaveData.GetInstance().lastPlayArenaTime == 0)
        {
            // ユーザー毎にその日最初のアリーナ遊んでいたかどうか送信
            Analytics.AdjustTrackEvent("daily_play_arena");

            SaveData.GetInstance().lastPlayArenaTime = TimeUtil.GetUnixTime(ServerDateTime.Now);
            Analytics.isPlayArenaSend = true;
        }
        else
        {
            DateTime now = ServerDateTime.Now;

            DateTime arenaDateTime = TimeUtil.GetDateTime(SaveData.GetInstance().lastPlayArenaTime);

            // Otherwise the event is sent when the day-of-month of the server's current time
            // differs from that of the saved time.
            if (now.Day != arenaDateTime.Day)
            {
                // ユーザー毎にその日最初のアリーナ遊んでいたかどうか送信
                Analytics.AdjustTrackEvent("daily_play_arena");

                SaveData.GetInstance().lastPlayArenaTime = TimeUtil.GetUnixTime(ServerDateTime.Now);
            }
            Analytics.isPlayArenaSend = true;
        }
    }

    private IEnumerator StartLoadCharacter(int playerNum, int characterId)
    {
        // Loads run one at a time: isLoadingCharacter works as a lock that later callers wait on
        // frame by frame.
        Debug.Log("*** StartLoadCharacter(" + playerNum + ", " + characterId + ")");
        while (isLoadingCharacter)
        {
            yield return null;
        }
        isLoadingCharacter = true;

        AssetLoader loader = new AssetLoader();
        loader.AddUiCharacterRequest(characterId);
        yield return StartCoroutine(loader.Load());
        // If a loader for the slot was stored while this one loaded, the new loader is not kept
        // and the stored one stays.
        if (loaders.ContainsKey(playerNum))
        {
            isLoadingCharacter = false;
            yield break;
        }
        loaders.Add(playerNum, loader);

        isLoadingCharacter = false;
    }

    /// <summary>
    /// AssetLoaderからキャラクター情報を呼び出して返す
    /// </summary>
    /// <param name="playerNum">プレイヤー番号</param>
    /// <param name="id">キャラクター</param>
    /// <returns>キャラクター情報</returns>
    private GameObject GetUiCharacterPrefab(int playerNum, int id)
    {
        // Null when no loader was stored for the slot.
        if (!loaders.ContainsKey(playerNum)) return null;
        return loaders[playerNum].GetUiCharacter<GameObject>(id);
    }

    /// <summary>
    /// マッチングのダイアログが開かれているか
    /// </summary>
    private bool IsOpenMatchingDialog()
    {
        // The timeout dialog is not part of this check.
        return hostRemoveDialog.gameObject.activeInHierarchy ||
            partnerRemoveDialog.gameObject.activeInHierarchy ||
            opponentRemoveDialog.gameObject.activeInHierarchy ||
            arenaClosedDialog.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// パートナーを除外する
    /// </summary>
    /// <param name="playerNum">キャラクター番号</param>
    private void RemovePartner(int playerNum)
    {
        // Returns to waiting for a teammate: random mode restarts the room timeout with state
        // WAIT_TEAMMATE, and create-room mode returns to CREATED_FRIENDROOM with the call button
        // shown again.
        Debug.Log("RemovePartner(" + playerNum + ")");
        if (matchingMode == MatchingMode.RANDOM)
        {
            randomRoomCreateTime = Time.time;
            SetMatchingState(PlayerMatchingState.WAIT_TEAMMATE);
        }
        else if (matchingMode == MatchingMode.CREATE_ROOM)
        {
            SetMatchingState(PlayerMatchingState.CREATED_FRIENDROOM);
            rentalCancelButton.SetActive(false);
            callListButton.gameObject.SetActive(true);
        }
        higherRankWarningLeft.SetActive(false);
        higherRankWarningRight.SetActive(false);

        // The emptied slot is reset and shows its waiting timer.
        matchingWaitCharacters[playerNum - 1].Setup(false, false);
        matchingWaitCharacters[playerNum - 1].SetActiveTimer();
        foreach (ProfileCharacter profileCharacter in bottomCharacterInfo)
        {
            profileCharacter.gameObject.SetActive(false);
        }

        searchOpponentButton.interactable = false;

        textTimerObj.gameObject.SetActive(false);
        searchStartTimerText.gameObject.SetActive(true);
        raceStartTimerText.gameObject.SetActive(false);

        // Removing the key lets SetPlayerCoroutine draw the next partner who takes the seat.
        if (createdCharacters.ContainsKey(playerNum))
        {
            Destroy(createdCharacters[playerNum]);
            createdCharacters.Remove(playerNum);
        }

        SoundPlayer.PlaySe(SoundConstants.SE_LOBBY_OUT);
    }

    /// <summary>
    /// 準備開始ボタン押下
    /// </summary>
    public void OnClickReady()
    {
        // The prepared flag is what CheckPreparedAll counts; the ready button is swapped for the
        // cancel button.
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
        {
            {PLAYER_KEY_PREPARED, true}
        });

        readyButton.transform.parent.gameObject.SetActive(false);
        readyCancelButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// 準備開始取消ボタン押下
    /// </summary>
    public void OnClickReadyCancel()
    {
        // Clears the prepared flag and swaps the buttons back.
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
        {
            {PLAYER_KEY_PREPARED, false}
        });

        readyButton.transform.parent.gameObject.SetActive(true);
        readyCancelButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// 準備開始取消ボタンの初期化
    /// </summary>
    private void InitReadyButton()
    {
        // The ready button is hidden through its parent object, the same object Update shows.
        readyButton.transform.parent.gameObject.SetActive(false);
        readyCancelButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// 準備完了状態化の判別
    /// </summary>
    /// <param name="p"></param>
    /// <returns>true:準備完了</returns>
    private bool IsPreparePlayer(PhotonPlayer p)
    {
        // A missing key counts as not ready.
        return p.CustomProperties.ContainsKey(PLAYER_KEY_PREPARED) && (bool) p.CustomProperties[PLAYER_KEY_PREPARED];
    }

    /// <summary>
    /// プレイヤー全員の準備完了チェック
    /// </summary>
    /// <returns>true:全員の準備ができている</returns>
    private bool CheckPreparedAll()
    {
        // Also refreshes each slot's ready mark, always on for a rental. Only real players are
        // counted against the room's PlayerCount, so three players plus a rental need three ready
        // players.
        if (isStart) return false;
        var isPreparedCount = 0;
        foreach (var player in PhotonNetwork.playerList)
        {
            var isPrepared = IsPreparePlayer(player);
            var playerIndex = GetPlayerIndex((int) player.CustomProperties["playerNum"]);
            if (IsWaitCharacterIndex(playerIndex))
            {
                matchingWaitCharacters[playerIndex].SetActiveReadyMark(isPrepared);
            }
            if (IsRentalPartner(player) && IsWaitCharacterIndex(playerIndex + 1))
            {
                matchingWaitCharacters[playerIndex + 1].SetActiveReadyMark(true);
            }
            if (isPrepared)
            {
                isPreparedCount++;
            }
        }
        return isPreparedCount >= PhotonNetwork.room.PlayerCount;
    }

    /// <summary>
    /// 自分の番号から見て相方が1/相手が2のプレイヤー番号を取得
    /// </summary>
    /// <param name="playerId"></param>
    /// <returns></returns>
    private int GetPlayerIndex(int playerId)
    {
        // Seat to 0-based slot. A viewer in seat 1 or 2 gets seat − 1. A viewer in seat 3 or 4
        // gets (seat + 1) % 4, so 3 gives 0, 4 gives 1, 1 gives 2 and 2 gives 3.
        int myPlayerId = (int)PhotonNetwork.player.CustomProperties["playerNum"];
        if (myPlayerId < 3)
        {
            return playerId - 1;
        }
        return (playerId + 1) % 4;
    }

    /// <summary>
    /// 待機キャラクター表示欄の番号が範囲内か
    /// </summary>
    /// <param name="index">表示欄番号</param>
    private bool IsWaitCharacterIndex(int index)
    {
        return index >= 0 && index < matchingWaitCharacters.Count;
    }

    /// <summary>
    /// 接続制御用のインターバル確認
    /// </summary>
    /// <returns></returns>
    private bool CheckInterval()
    {
        // True at most once per tryConnectInterval; a true result restarts the wait.
        bool myResult = false;
        if (Time.time - successConnectTime > tryConnectInterval)
        {
            myResult = true;
            successConnectTime = Time.time;
        }
        return myResult;
    }

    /// <summary>
    /// PhotonLobbyを退室して自身のPropatiesを初期化する
    /// </summary>
    public static void Disconnect()
    {
        // Skipped while the client is only created and not connected. Clearing the local
        // properties first means GetPhotonPlayer rebuilds the defaults on the next match.
        if (PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated)
        {
            Debug.Log("MatchingLobby.Disconnect()");
            PhotonNetwork.player.CustomProperties.Clear();
            PhotonNetwork.Disconnect();
        }
    }

    #region Matching

    /// <summary>
    /// Throttle period in seconds for CheckInterval.
    /// </summary>
    private const float tryConnectInterval = 0.25f; /// < 接続制御用のラップ間隔
    private float successConnectTime; /// < 接続に成功した際の時間
    /// <summary>
    /// Counts search passes that found no room; GetPhotonPlayer and successful room creation reset
    /// it.
    /// </summary>
    private int failedJoinRoomCount; /// < 接続失敗回数

    /// <summary>
    /// With a limit of 1, the first search pass that finds no room creates one.
    /// </summary>
    private const int searchJoinRoomLimit = 1; /// < 空室確認可能回数
    /// <summary>
    /// True while a room creation is pending; cleared on success, failure or Setup.
    /// </summary>
    private bool isTryCreateRoom;

    /// <summary>
    /// Start of the guest's wait for its host's opponent room, set when the pair room is left.
    /// </summary>
    private float searchHostRoomTime; /// < ホストのルーム探索開始時間
    private float setRoomRateTime; /// < ルームのレート範囲を更新した時間
    /// <summary>
    /// The player's trophies during the pair search, then the pair's lowest trophies from
    /// SetMatchedState during the opponent search.
    /// </summary>
    private int centerRate; /// < 検索の中心レート
    private int roomRank; /// < ルームのアリーナランク
    /// <summary>
    /// Start from the current arena's limits and are narrowed by SetHigherRankWarning to the
    /// smaller of the two players' values.
    /// </summary>
    private int roomRangeMax; /// < レート範囲の上限幅
    private int roomRangeMin; /// < レート範囲の下限幅

    /// <summary>
    /// ルームのステータス確認
    /// </summary>
    /// <param name="checkState"></param>
    /// <returns></returns>
    private bool IsRoomMatchingState(PlayerMatchingState checkState)
    {
        // False when there is no room or the room lacks the key.
        var roomCP = PhotonNetwork.room;
        if (roomCP == null) return false;
        if (!roomCP.CustomProperties.ContainsKey("matchingState")) return false;
        
        return (PlayerMatchingState) roomCP.CustomProperties["matchingState"] == checkState;
    }

    /// <summary>
    /// プレイヤーにステータスを設定(他プレイヤーの情報を更新する場合のみ使用する)
    /// </summary>
    /// <param name="player"></param>
    /// <param name="nextState"></param>
    private void SetPlayerMatchingState(PhotonPlayer player, PlayerMatchingState nextState)
    {
        // Does nothing when the player has no "matchingState" key, that is before GetPhotonPlayer
        // has filled the defaults.
        var cp = player.CustomProperties;
        if (!cp.ContainsKey("matchingState"))
        {
            return;
        }
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"matchingState", nextState},
        });
    }

    /// <summary>
    /// ルームとプレイヤーにステータスを設定
    /// </summary>
    /// <param name="state"></param>
    private void SetMatchingState(PlayerMatchingState state)
    {
        // Sets the same state on the local player and on the room.
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"matchingState", state},
        });

        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
        {
            {"matchingState", state},
        });
    }

    /// <summary>
    /// 自プレイヤーのステータス確認
    /// </summary>
    /// <param name="checkState"></param>
    /// <returns></returns>
    private bool IsPlayerMatchingState(PlayerMatchingState checkState, PhotonPlayer player = null)
    {
        // Checks the local player when no player is given.
        var cp = player == null ? PhotonNetwork.player : player;
        if (cp == null) return false;
        if (!cp.CustomProperties.ContainsKey("matchingState")) return false;
        return (PlayerMatchingState) cp.CustomProperties["matchingState"] == checkState;
    }

    /// <summary>
    /// マッチングに失敗しているプレイヤーか
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    private bool IsMatchingFailedPlayer(PhotonPlayer player)
    {
        // A player in seat 3 or 4 who has not reached MATCHED_OPPONENT, such as an opposing host
        // whose join has not yet run its JoinedRoomAction, is treated as not yet matched.
        if (player == null) return false;
        if (!player.CustomProperties.ContainsKey("playerNum")) return false;

        var playerNum = (int) player.CustomProperties["playerNum"];
        return playerNum >= 3 && !IsPlayerMatchingState(PlayerMatchingState.MATCHED_OPPONENT, player);
    }

    /// <summary>
    /// レース前ロード
    /// </summary>
    public bool IsReadyRaceState()
    {
        // False when the key is missing.
        var cp = PhotonNetwork.player.CustomProperties;
        if (!cp.ContainsKey("matchingState"))
        {
            return false;
        }
        return (PlayerMatchingState) cp["matchingState"] == PlayerMatchingState.READY_RACE;
    }

    /// <summary>
    /// ローカルプレイヤーのホスト設定
    /// </summary>
    /// <param name="player"></param>
    /// <param name="isHost"></param>
    private void SetPlayerIsHost(PhotonPlayer player, bool isHost)
    {
        // Does nothing when the player has no "isHost" key.
        var cp = player.CustomProperties;
        if (!cp.ContainsKey("isHost"))
        {
            return;
        }
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"isHost", isHost},
        });
    }

    /// <summary>
    /// プレイヤーのランク取得
    /// </summary>
    private int GetMinArenaRank()
    {
        // Returns -1 when there are no players or none has a "rank" entry.
        var players = PhotonNetwork.playerList;
        if (players.Length == 0) return -1;

        var result = -1;
        foreach (var player in players)
        {
            if (!player.CustomProperties.ContainsKey("rank")) continue;
            var rank = (int)player.CustomProperties["rank"];
            if (rank < result || result == -1)
            {
                result = rank;
            }
        }
        return result;
    }

    private PhotonPlayer GetPhotonPlayer(PlayerMatchingState defaultMatchingState)
    {
        // Returns the local player; the argument is used only when the local properties are empty,
        // as the starting matchingState.
        var player = PhotonNetwork.player;
        var cp = player.CustomProperties;
        if (PhotonNetwork.player.CustomProperties.Count == 0)
        {
            PlayerData p = UserData.GetPlayerData();
            // Writes into the defaults table itself rather than a copy, so it keeps the values
            // from the last fill.
            var defaulCP = defaultPlayerPropaties;
            defaulCP["id"] = p.id;
            defaulCP["matchingState"] = defaultMatchingState;
            defaulCP["name"] = p.name;
            defaulCP["rank"] = ArenaData.GetCurrentArenaRank();
            defaulCP["trophy"] = p.trophy;
            // Uses the selected team (selectTeamId is 1-based) and its first three characters.
            defaulCP["charaId1"] = p.team[p.selectTeamId - 1].characterList[0].GetAppearanceId();
            defaulCP["charaId2"] = p.team[p.selectTeamId - 1].characterList[1].GetAppearanceId();
            defaulCP["charaId3"] = p.team[p.selectTeamId - 1].characterList[2].GetAppearanceId();
            defaulCP["charaLevel1"] = p.team[p.selectTeamId - 1].characterList[0].level;
            defaulCP["charaLevel2"] = p.team[p.selectTeamId - 1].characterList[1].level;
            defaulCP["charaLevel3"] = p.team[p.selectTeamId - 1].characterList[2].level;
            defaulCP["charaAttr1"] = p.team[p.selectTeamId - 1].characterList[0].master.attribute;
            defaulCP["charaAttr2"] = p.team[p.selectTeamId - 1].characterList[1].master.attribute;
            defaulCP["charaAttr3"] = p.team[p.selectTeamId - 1].characterList[2].master.attribute;
            defaulCP["charaRarity1"] = p.team[p.selectTeamId - 1].characterList[0].master.rarity;
            defaulCP["charaRarity2"] = p.team[p.selectTeamId - 1].characterList[1].master.rarity;
            defaulCP["charaRarity3"] = p.team[p.selectTeamId - 1].characterList[2].master.rarity;
            defaulCP["charaWeight1"] = p.team[p.selectTeamId - 1].characterList[0].weightType;
            defaulCP["charaWeight2"] = p.team[p.selectTeamId - 1].characterList[1].weightType;
            defaulCP["charaWeight3"] = p.team[p.selectTeamId - 1].characterList[2].weightType;
            defaulCP["leaderId"] = p.team[p.selectTeamId - 1].leaderIndex;
            defaulCP["teamHash"] = string.Empty;
            defaulCP["isHost"] = false;
            defaulCP["playerNum"] = 0;
            // These extra keys are not in the initial defaults table and are added on the first
            // fill.
            defaulCP["init"] = false;
            defaulCP["setPlayerObject"] = false;
            defaulCP["startSetting"] = false;
            defaulCP["connecting"] = true;
            defaulCP["stampId"] = -1;
            defaulCP["readyRace"] = false;
            defaulCP[PLAYER_KEY_PREPARED] = false;
            defaulCP[PLAYER_KEY_RENTAL_ID] = string.Empty;
            defaulCP[PLAYER_KEY_RENTAL_STAMP_ID] = -1;
            player.SetCustomProperties(defaulCP);

            // Filling the defaults also resets the failed-search count and centers the rate window
            // on the player's trophies with the current arena's limits.
            failedJoinRoomCount = 0;
            centerRate = p.trophy;
            roomRangeMax = StringUtil.ToInt(ArenaData.GetCurrentArenaData().matching_upper);
            roomRangeMin = StringUtil.ToInt(ArenaData.GetCurrentArenaData().matching_lower);
    }
        return player;
    }

    private ExitGames.Client.Photon.Hashtable GetPhotonPropaties(PhotonPlayer player)
    {
        // Returns the player's live property table, not a copy.
        var cp = player.CustomProperties;
        return cp;
    }

    /// <summary>
    /// 独自メソッド：部屋を探して入室する
    /// </summary>
    /// <param name="myPlayer"></param>
    /// <param name="myPropaties"></param>
    private void SearchRoom(PhotonPlayer myPlayer, ExitGames.Client.Photon.Hashtable myPropaties)
    {
        PlayerData playerData = UserData.GetPlayerData();

        // Random teammate search: join a waiting room or create one.
        if ((PlayerMatchingState) myPropaties["matchingState"] == PlayerMatchingState.SEARCH_TEAMMATE)
        {
            if (roomInfos != null)
            {
                // Open rooms that list playerRate, nearest in trophies first; with 1000 trophies,
                // rooms at 1020, 950 and 1100 are tried in that order.
                List<RoomInfo> mySortedRoomList = roomInfos
                    .Where(r => r.IsOpen && r.CustomProperties.ContainsKey("playerRate"))
                    .OrderBy(r => Mathf.Abs((int) r.CustomProperties["playerRate"] - playerData.trophy)).ToList();
                int playerRank = (int) myPropaties["rank"];
                for (int i = 0; i < mySortedRoomList.Count; i++)
                {
                    RoomInfo roomInfo = mySortedRoomList[i];
                    var name = roomInfo.Name;
                    var roomCp = roomInfo.CustomProperties;
                    var state = (PlayerMatchingState) roomCp["matchingState"];
                    // The player's own room is skipped.
                    if ((string) roomCp[ROOM_KEY_PLAYER_ID] == playerData.id)
                    {
                        continue;
                    }
                    if (matchingMode == MatchingMode.RANDOM)
                    {
                        // In random mode the room's arena rank must equal this player's.
                        int roomRank = (int) roomCp["arenaRank"];
                        if (roomRank != playerRank)
                        {
                            continue;
                        }
                    }
                    // Joins the first room that waits for a teammate, holds exactly one player
                    // with rentals counted, and whose current window covers this player's
                    // trophies.
                    if (state == PlayerMatchingState.WAIT_TEAMMATE && GetRoomPlayerCount(roomInfo) == 1 &&
                        CheckRoomRate(roomCp, true))
                    {
                        PhotonNetwork.JoinRoom(name);
                        returnButton.GetComponent<Button>().interactable = false;
                        // Runs from OnJoinedRoom: takes seat 2, announces it, and sends this
                        // player's rank limits to the host.
                        JoinedRoomAction = () =>
                        {
                            SetPlayerMatchingState(myPlayer, PlayerMatchingState.MATCHED_TEAMMATE);
                            bottomSwapButton.SetActive(true);
                            bottomSwapButtonImage.color = Color.white;
                            searchOpponentButton.gameObject.SetActive(false);

                            preparationText.SetActive(true);

                            view.RPC("SetPlayer", PhotonTargets.AllBuffered, 2);
                            this.tryJoin = false;
                            view.RPC("SetHigherRankWarning", PhotonTargets.Others, ArenaData.GetCurrentArenaRank(),
                                StringUtil.ToInt(ArenaData.GetCurrentArenaData().matching_upper),
                                StringUtil.ToInt(ArenaData.GetCurrentArenaData().matching_lower));
                            PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                            {
                                {"playerNum", 2},
                            });

                            Debug.Log("チームメイト　マッチング成功");
                        };
                        FailedJoinRoomAction = () =>
                        {
                            Debug.Log("チームメイト　マッチング失敗");
                            this.tryJoin = false;
                        };
                        // While a join is pending, later passes return here without counting a
                        // failure.
                        this.tryJoin = true;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            if (this.tryJoin)
            {
                return;
            }

            // Each pass without a join counts as a failure.
            failedJoinRoomCount++;
            Debug.Log("チームメイト　マッチング失敗");
            // ルーム作成
            if (failedJoinRoomCount >= searchJoinRoomLimit && !isTryCreateRoom)
            {
                // Two-player room under a random GUID name, listing the keys other searchers
                // filter on; the window starts at trophies ± ARENA_BASE_MATCHING_RATE.
                RoomOptions roomOptions = new RoomOptions { MaxPlayers = 2 };
                roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable()
                {
                    { "matchingState", PlayerMatchingState.WAIT_TEAMMATE }, 
                    { "arenaRank", ArenaData.GetCurrentArenaRank() },
                    { ROOM_KEY_PLAYER_ID, playerData.id },
                    { "playerRate", playerData.trophy },
                    { "nowRateMax", playerData.trophy + SettingMaster.Get<int>("ARENA_BASE_MATCHING_RATE") },
                    { "nowRateMin", playerData.trophy - SettingMaster.Get<int>("ARENA_BASE_MATCHING_RATE") },

                };
                PhotonNetwork.CreateRoom(Guid.NewGuid().ToString("N"), roomOptions, ArenaScene.GetInstance().arenaLobby);
                isTryCreateRoom = true;
                // On creation: state WAIT_TEAMMATE, listed keys published, host flag set, seat 1
                // taken, and the ARENA_RANDOM_ROOM_TIMEOUT clock started.
                JoinedRoomAction = () =>
                {
                    isTryCreateRoom = false;
                    failedJoinRoomCount = 0;
                    setRoomRateTime = Time.time;
                    SetPlayerMatchingState(myPlayer, PlayerMatchingState.WAIT_TEAMMATE);
                    PhotonNetwork.room.SetPropertiesListedInLobby(new string[] { "matchingState", "arenaRank",
                        ROOM_KEY_PLAYER_ID, "playerRate", "nowRateMax", "nowRateMin" });
                    SetPlayerIsHost(PhotonNetwork.player, true);
                    topSwapButton.SetActive(true);
                    topSwapButtonImage.color = Color.white;
                    // The partner slot shows its waiting timer while seat 2 is empty.
                    matchingWaitCharacters[1].SetActiveTimer();

                    view.RPC("SetPlayer", PhotonTargets.AllBuffered, 1);
                    PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                    {
                        {"playerNum", 1},
                    });
                    randomRoomCreateTime = Time.time;

                    Debug.Log("ペア待機ルーム作成　成功 ");
                };
            }
        }
        else if ((PlayerMatchingState) myPropaties["matchingState"] == PlayerMatchingState.NOT_CREATED_FRIENDROOM &&
                 !isTryCreateRoom)
        {
            // Picks a zero-padded five-digit name not in the room list, trying up to 300 random
            // numbers from 0 to 99999; 42 becomes "00042". If all 300 collide, createRoomId stays
            // empty and no room is made this pass.
            string createRoomId = string.Empty;
            if (roomInfos != null)
            {
                const int searchUsefulRoomIdCount = 300;
                bool isHit = false;
                for (int i = 0; i < searchUsefulRoomIdCount; ++i)
                {
                    int roomId = UnityEngine.Random.Range(0, 100000);
                    isHit = false;

                    foreach (RoomInfo roomInfo in roomInfos)
                    {
                        if (roomInfo.Name == string.Format("{0:D5}", roomId))
                        {
                            isHit = true;
                            break;
                        }
                    }

                    if (!isHit)
                    {
                        createRoomId = string.Format("{0:D5}", roomId);
                        break;
                    }
                }
            }
            else
            {
                // Without a room list the number is used without a collision check.
                int roomId = UnityEngine.Random.Range(0, 100000);
                createRoomId = string.Format("{0:D5}", roomId);
            }
            if (createRoomId != string.Empty)
            {
                RoomOptions roomOptions = new RoomOptions { MaxPlayers = 2 };
                roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable()
                {
                    { "matchingState", PlayerMatchingState.CREATED_FRIENDROOM },
                };
                // The name is the ID shown in the window; only matchingState is listed in the
                // lobby.
                PhotonNetwork.CreateRoom(createRoomId, roomOptions, ArenaScene.GetInstance().arenaLobby);
                isTryCreateRoom = true;
                JoinedRoomAction = () =>
                {
                    roomId.text = createRoomId;
                    isTryCreateRoom = false;
                    SetPlayerMatchingState(myPlayer, PlayerMatchingState.CREATED_FRIENDROOM);
                    PhotonNetwork.room.SetPropertiesListedInLobby(new string[] { "matchingState" });
                    SetPlayerIsHost(PhotonNetwork.player, true);
                    topSwapButton.SetActive(true);
                    topSwapButtonImage.color = Color.white;
                    matchingWaitCharacters[1].SetActiveTimer();

                    view.RPC("SetPlayer", PhotonTargets.AllBuffered, 1);
                    PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                    {
                        {"playerNum", 1},
                    });
                    Debug.Log("フレンドルーム作成　成功 ");
                    callListButton.gameObject.SetActive(true);
                };
            }
        }
        else if ((PlayerMatchingState) myPropaties["matchingState"] == PlayerMatchingState.SEARCH_OPPONENT)
        {
            // Only the pair's host searches by rate; the partner follows by team hash.
            if ((bool)myPropaties["isHost"])
            {
                bool tryJoin = false;
                if (roomInfos != null)
                {
                    // A host with a rental adds one to the room's rental count on joining.
                    int rentalCount = IsRentalPartner(PhotonNetwork.player) ? 1 : 0;

                    for (int i = 0; i < roomInfos.Length; i++)
                    {
                        var roomInfo = roomInfos[i];
                        var name = roomInfo.Name;
                        var roomCp = roomInfo.CustomProperties;
                        // Rooms with no properties are skipped.
                        if (roomCp.Count == 0) continue;
                        var state = (PlayerMatchingState) roomCp["matchingState"];

                        // Joins a room waiting for opponents that holds exactly two, rentals
                        // counted, with a window covering the pair's centerRate.
                        if (state == PlayerMatchingState.WAIT_OPPONENT && GetRoomPlayerCount(roomInfo) == 2 &&
                            CheckRoomRate(roomCp, false))
                        {
                            PhotonNetwork.JoinRoom(name);
                            // Seat 3 is claimed before the join completes.
                            PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                            {
                                {"playerNum", 3},
                            });

                            JoinedRoomAction = () =>
                            {
                                // More than three after joining, rentals counted, means the room
                                // is already full, so the client leaves it.
                                if (GetRoomPlayerCount() > 3)
                                {
                                    Debug.Log("*** 既に満室 *** -> LeaveRoom()");
                                    PhotonNetwork.LeaveRoom();
                                    LeftRoomAction = () =>
                                    {
                                        tryJoin = false;
                                    };
                                    return;
                                }

                                SetPlayerMatchingState(myPlayer, PlayerMatchingState.MATCHED_OPPONENT);

                                // "hashes" holds the creator pair's hash and an empty second
                                // entry; the second is filled with this pair's hash so the partner
                                // can find the room.
                                var hash = PhotonNetwork.room.CustomProperties["hashes"];

                                // The room's rental count becomes the sum of both pairs' rentals.
                                int rentalOpponentCount = rentalCount + GetRoomRentalCount();
                                PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                                {
                                    {"matchingState", PlayerMatchingState.WAIT_OPPONENT},
                                    {"hashes", new string[] {((string[])hash)[0], (string)PhotonNetwork.player.CustomProperties["teamHash"]}},
                                    {ROOM_KEY_RENTAL_COUNT, rentalOpponentCount},
                                });
                                // Starts the timeout within which this host's partner must arrive.
                                teammateWaitTime = Time.time;
                                view.RPC("SetPlayer", PhotonTargets.AllBuffered, 3);
                                tryJoin = false;
                                Debug.Log("対戦相手　マッチング成功　【 PlayerNum:" + 3 + " 】");
                            };
                            FailedJoinRoomAction = () =>
                            {
                                tryJoin = false;
                            };
                            tryJoin = true;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                if (tryJoin)
                {
                    return;
                }

                // Each pass without a join counts as a failure, as in the pair search.
                failedJoinRoomCount++;
                Debug.Log("対戦相手　マッチング失敗");
                // ルーム作成
                if (failedJoinRoomCount >= searchJoinRoomLimit && !isTryCreateRoom)
                {
                    // Four-player room holding this pair's hash first and an empty second entry;
                    // rank and rate are the pair's lowest values from SetMatchedState.
                    RoomOptions roomOptions = new RoomOptions { MaxPlayers = 4 };
                    roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable()
                    {
                        {"matchingState", PlayerMatchingState.WAIT_OPPONENT},
                        {"hashes", new string[] {(string)PhotonNetwork.player.CustomProperties["teamHash"], string.Empty}},
                        {"arenaRank", roomRank},
                        {"playerRate", centerRate},
                        {"nowRateMax", centerRate + SettingMaster.Get<int>("ARENA_BASE_MATCHING_RATE")},
                        {"nowRateMin", centerRate - SettingMaster.Get<int>("ARENA_BASE_MATCHING_RATE")},
                        {ROOM_KEY_RENTAL_COUNT, IsRentalPartner(PhotonNetwork.player) ? 1 : 0},
                    };

                    PhotonNetwork.CreateRoom(Guid.NewGuid().ToString("N"), roomOptions,
                        ArenaScene.GetInstance().arenaLobby);
                    isTryCreateRoom = true;
                    // On creation the host takes seat 1, starts the partner timeout and publishes
                    // the listed keys.
                    JoinedRoomAction = () =>
                    {
                        isTryCreateRoom = false;
                        failedJoinRoomCount = 0;
                        SetPlayerMatchingState(myPlayer, PlayerMatchingState.WAIT_OPPONENT);
                        PhotonNetwork.room.SetPropertiesListedInLobby(new string[]
                        {
                            "matchingState", "hashes", "arenaRank", "playerRate", "nowRateMax", "nowRateMin",
                            ROOM_KEY_RENTAL_COUNT
                        });

                        teammateWaitTime = Time.time;

                        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                        {
                            {"playerNum", 1},
                        });

                        view.RPC("SetPlayer", PhotonTargets.AllBuffered, 1);
                        Debug.Log("対戦ルーム作成　成功　【 PlayerNum:" + 1 + " 】");
                    };
                }
            }
            else
            {
                // The partner does not search by rate: it joins a waiting room with one to three
                // players whose hashes include its own team hash.
                if (roomInfos != null)
                {
                    for (int i = 0; i < roomInfos.Length; i++)
                    {
                        string myHash = (string) PhotonNetwork.player.CustomProperties["teamHash"];
                        RoomInfo roomInfo = roomInfos[i];
                        string name = roomInfo.Name;
                        ExitGames.Client.Photon.Hashtable roomCP = roomInfo.CustomProperties;
                        if (!roomCP.ContainsKey("hashes"))
                        {
                            continue;
                        }
                        PlayerMatchingState state = (PlayerMatchingState) roomCP["matchingState"];
                        string hash_1 = ((string[]) roomCP["hashes"])[0];
                        string hash_2 = ((string[]) roomCP["hashes"])[1];

                        if (state == PlayerMatchingState.WAIT_OPPONENT && roomInfo.PlayerCount < 4 &&
                            roomInfo.PlayerCount > 0)
                        {
                            if (hash_1 == myHash || hash_2 == myHash)
                            {
                                PhotonNetwork.JoinRoom(name);
                                JoinedRoomAction = () =>
                                {
                                    SetPlayerMatchingState(myPlayer, PlayerMatchingState.MATCHED_OPPONENT);
                                    // Matching the first hash means the creator's partner, seat 2;
                                    // the second hash means the joining host's partner, seat 4.
                                    int playerNum = hash_1 == myHash ? 2 : 4;
                                    PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                                    {
                                        {"playerNum", playerNum},
                                    });
                                    view.RPC("SetPlayer", PhotonTargets.AllBuffered, playerNum);
                                    Debug.Log("対戦相手　マッチング成功　【 PlayerNum:" + playerNum + " 】");
                                };
                                break;
                            }
                        }
                    }
                }
                // The partner gives up after ARENA_TEAMMATE_WAIT_LIMIT seconds from leaving the
                // pair room and opens the host-left dialog.
                if (Time.time - searchHostRoomTime > SettingMaster.Get<float>("ARENA_TEAMMATE_WAIT_LIMIT"))
                {
                    SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.NONE);
                    OpenHostRemoveDialog();
                }
            }
        }
    }

    /// <summary>
    /// ルームの参加可能レート確認
    /// </summary>
    /// <param name="roomCp"></param>
    private bool CheckRoomRate(ExitGames.Client.Photon.Hashtable roomCp, bool isPairMatching)
    {
        // Missing keys reject the room. Pair search tests the player's trophies and opponent
        // search tests centerRate; a window of 900–1100 accepts 1000 and rejects 1150.
        if (!roomCp.ContainsKey("arenaRank") || !roomCp.ContainsKey("nowRateMax") || !roomCp.ContainsKey("nowRateMin"))
        {
            return false;
        }
        PlayerData playerData = UserData.GetPlayerData();

        int myPlayerRank = isPairMatching ? playerData.trophy : centerRate;
        return (int)roomCp["nowRateMax"] >= myPlayerRank && (int)roomCp["nowRateMin"] <= myPlayerRank;
    }

    /// <summary>
    /// RPC to both members of the pair room: switches to the opponent view, stores the shared team
    /// hash and leaves the room to search for opponents.
    /// </summary>
    [PunRPC]
    /// <summary>
    /// ルームのステータスでチームが確定した際に相手を探索可能なステータスに変更する
    /// </summary>
    /// <param name="hash">ハッシュID</param>
    private void SetMatchedState(string hash)
    {
        // Closes the follow list if open; this also resets MaxPlayers to 2.
        OnClickFriendListBackButton();

        callListButton.gameObject.SetActive(false);
        searchOpponentButton.gameObject.SetActive(false);

        textTimerObj.SetActive(false);
        matchingWaitCharacters[1].SetActiveAutoMark(false);

        myTeamInfo.SetActive(false);
        opponentInfo.SetActive(true);

        opponentCoverAnimator.Play("move");

        // Lowest trophies and rank of the pair; trophies of 1200 and 980 center the opponent
        // search on 980.
        centerRate = PhotonNetwork.playerList.Min(p => (int) p.CustomProperties["trophy"]);
        roomRank = PhotonNetwork.playerList.Min(p => (int)p.CustomProperties["rank"]);

        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"teamHash", hash},
            {"matchingState", PlayerMatchingState.LEAVE_TEAMMATE},
        });
        Debug.Log("teamHash:" + PhotonNetwork.player.CustomProperties["teamHash"]);

        // Leaving the room returns the client to the lobby, where Update resumes the search.
        PhotonNetwork.LeaveRoom();

        waitOpponentView.SetActive(true);
        // After leaving, the state becomes SEARCH_OPPONENT and the partner's wait clock starts.
        LeftRoomAction = () =>
        {
            searchHostRoomTime = Time.time;
            PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                { "matchingState", PlayerMatchingState.SEARCH_OPPONENT },
            });
        };
    }

    /// <summary>
    /// RPC sent by the partner: shows a warning when this player's rank is above the partner's, and
    /// keeps the smaller of each limit; own limits 300 and 200 with the partner's 200 and 250 give
    /// 200 and 200.
    /// </summary>
    [PunRPC]
    /// <summary>
    /// ランク差が大きいプレイヤー存在時に警告を表示する
    /// </summary>
    /// <param name="rank">パートナーのランク</param>
    private void SetHigherRankWarning(int partnerRank, int partnerRangeMax, int partnerRangeMin)
    {
        int myRank = ArenaData.GetCurrentArenaRank();
        if (myRank > partnerRank)
        {
            // Seat 1 shows the warning on the left, any other seat on the right.
            GameObject warning = (int)PhotonNetwork.player.CustomProperties["playerNum"] == 1 ? higherRankWarningLeft : higherRankWarningRight;
            warning.SetActive(true);
        }
        if (roomRangeMax > partnerRangeMax)
        {
            roomRangeMax = partnerRangeMax;
        }
        if (roomRangeMin > partnerRangeMin)
        {
            roomRangeMin = partnerRangeMin;
        }
    }

    /// <summary>
    /// ペア待機ルームの更新
    /// </summary>
    private void UpdatePairRoom()
    {
        // The first pass after pairing enables the search button and starts the countdown from
        // now.
        if (!searchOpponentButton.interactable)
        {
            searchOpponentButton.interactable = true;
            textTimerObj.SetActive(true);
            searchStartTimerText.gameObject.SetActive(true);
            raceStartTimerText.gameObject.SetActive(false);

            autoStartTime = Time.time;
            var autoSearchTime = StringUtil.ToFloat(
                MasterData.GetInstance().settingMaster["ARENA_LOBBY_AUTO_START_TIME"].value);
        }
        
        // Both clients show the countdown, but only the host starts the opponent search
        // automatically, once, guarded by isAutoSearchOpponent.
        if (textTimerObj.activeInHierarchy)
        {
            int leftTime = (int)(StringUtil.ToFloat(MasterData.GetInstance().settingMaster["ARENA_LOBBY_AUTO_START_TIME"].value) - (Time.time - autoStartTime)) + 1;
            if (leftTime < 0)
            {
                leftTime = 0;
            }
            searchStartTimerText.text = string.Format("相手ペア検索開始まであと {0} 秒...", leftTime);
            if (StringUtil.ToFloat(MasterData.GetInstance().settingMaster["ARENA_LOBBY_AUTO_START_TIME"].value) - (Time.time - autoStartTime) < 0 && 
                (bool) PhotonNetwork.player.CustomProperties["isHost"] && !isAutoSearchOpponent)
            {
                isAutoSearchOpponent = true;
                OnClickSearchOpponentButton();
            }
        }
    }

    /// <summary>
    /// 対戦相手探索中の更新
    /// </summary>
    private void UpdateWaitOpponent()
    {
        var myCP = PhotonNetwork.player.CustomProperties;
        // A room with a rental never times out here.
        if (GetRoomRentalCount() > 0) return;
        // The host gives up when its partner has not reached the opponent room within
        // ARENA_TEAMMATE_WAIT_LIMIT seconds of the room's creation or join.
        if ((bool) myCP["isHost"] && !joinedTeammate && teammateWaitTime > 0 &&
            Time.time - teammateWaitTime > SettingMaster.Get<float>("ARENA_TEAMMATE_WAIT_LIMIT"))
        {
            SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.NONE);
            partnerRemoveDialog.Open((o) =>
            {
                ArenaScene.GetInstance().OnClickReturnButton();
            });
            teammateWaitTime = 0;
            Disconnect();
        }
    }

    /// <summary>
    /// 対戦相手検索ボタン押下時の挙動
    /// </summary>
    public void OnClickSearchOpponentButton()
    {
        // Only with a complete pair room of exactly two, rentals counted; one new GUID is sent to
        // both members so they share the same team hash.
        if (IsRoomMatchingState(PlayerMatchingState.MATCHED_TEAMMATE) && GetRoomPlayerCount() == 2)
        {
            //ルーム情報を更新する
            view.RPC("SetMatchedState", PhotonTargets.All, Guid.NewGuid().ToString("N"));
        }
    }

    #endregion

    #region スワップ処理

    /// <summary>
    /// スワップボタン押下時の挙動
    /// </summary>
    /// <param name="isTopList">上か下か</param>
    public void OnClickSwapButton(bool isTopList)
    {
        // The pressed button is disabled and greyed; Update re-enables it after
        // ARENA_SWAP_INTERVAL seconds.
        StartCoroutine(SwapCharacter(isTopList));

        swapTime = Time.time;
        if (isTopList)
        {
            topSwapButton.GetComponent<Button>().interactable = false;
            topSwapButtonImage.color = Color.gray;
        }
        else
        {
            bottomSwapButton.GetComponent<Button>().interactable = false;
            bottomSwapButtonImage.color = Color.gray;
        }
    }

    /// <summary>
    /// スワップ処理
    /// </summary>
    /// <param name="isTopList"></param>
    /// <returns></returns>
    private IEnumerator SwapCharacter(bool isTopList)
    {
        // CharacterDataのスワップ処理
        TeamData teamData = PlayerData.GetSelectTeamData();
        // Rotates the team right by one, so [A, B, C] becomes [C, A, B], before the server call.
        CharacterData temp = teamData.characterList[2];
        teamData.characterList[2] = teamData.characterList[1];
        teamData.characterList[1] = teamData.characterList[0];
        teamData.characterList[0] = temp;

        // 通信処理
        UnitChangeConnection con = new UnitChangeConnection(teamData.id,
            teamData.characterList[0].id.ToString(), teamData.characterList[1].id.ToString(),
            teamData.characterList[2].id.ToString(), null, null);
        // Polls isDone each frame until the change request ends.
        con.Connect(true);
        while (!con.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            UnitChangeResponse response = con.GetResponse();
            // On success the server's unit data replaces the local copy.
            UserData.GetPlayerData().SetUnitResponse(response.unit);

            // プレイヤー情報のスワップ処理
            var player = PhotonNetwork.player;

            // Each property is sent in a separate call.
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaId1", teamData.characterList[0].GetAppearanceId()},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaId2", teamData.characterList[1].GetAppearanceId()},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaId3", teamData.characterList[2].GetAppearanceId()},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaLevel1", teamData.characterList[0].level},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaLevel2", teamData.characterList[1].level},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaLevel3", teamData.characterList[2].level},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaAttr1", teamData.characterList[0].master.attribute},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaAttr2", teamData.characterList[1].master.attribute},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaAttr3", teamData.characterList[2].master.attribute},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaRarity1", teamData.characterList[0].master.rarity},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaRarity2", teamData.characterList[1].master.rarity},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaRarity3", teamData.characterList[2].master.rarity},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaWeight1", teamData.characterList[0].weightType},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaWeight2", teamData.characterList[1].weightType},
            });
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"charaWeight3", teamData.characterList[2].weightType},
            });
            // The leader index moves with the rotation: 0 becomes 1, 1 becomes 2 and 2 becomes 0.
            player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                {"leaderId", (teamData.leaderIndex + 1) % 3},
            });

            // 複数体情報同期
            int[] characterIds = new int[3] { (int)player.CustomProperties["charaId1"], (int)player.CustomProperties["charaId2"], (int)player.CustomProperties["charaId3"] };
            int[] characterLevels = new int[3] { (int)player.CustomProperties["charaLevel1"], (int)player.CustomProperties["charaLevel2"], (int)player.CustomProperties["charaLevel3"] };
            int[] characterAttrs = new int[3] { (int)player.CustomProperties["charaAttr1"], (int)player.CustomProperties["charaAttr2"], (int)player.CustomProperties["charaAttr3"] };
            int[] characterRarities = new int[3] { (int)player.CustomProperties["charaRarity1"], (int)player.CustomProperties["charaRarity2"], (int)player.CustomProperties["charaRarity3"] };
            int[] characterWeights = new int[3] { (int)player.CustomProperties["charaWeight1"], (int)player.CustomProperties["charaWeight2"], (int)player.CustomProperties["charaWeight3"] };
            // Sent buffered to every client with firstSet false so each plays the swap animation,
            // then every client redraws this side's wait character.
            view.RPC("SetTeamData", PhotonTargets.AllBuffered, isTopList, false, (int)player.CustomProperties["playerNum"], characterIds, characterLevels, characterAttrs, characterRarities, characterWeights, (int)player.CustomProperties["leaderId"]);
            view.RPC("ChangeWaitCharacter", PhotonTargets.All, isTopList ? 1 : 2);
        }
        else if (BaseSystem.GetException() == null)
        {
            // A failure without a recorded exception records a generic one.
            BaseSystem.SetException(new Exception());
        }
        // Reports any recorded exception; it runs on both paths.
        BaseSystem.HandlingException();
    }

    #endregion

    #region フレンドリスト

    public void OnClickFriendList()
    {
        // MaxPlayers 1 closes the pair room to newcomers while a partner is picked and is the
        // signal CheckHostRentaled reacts to; OnClickFriendListBackButton and OnClickRentalCancel
        // restore 2.
        PhotonNetwork.room.MaxPlayers = 1;
        titleMatchingText.SetActive(false);
        titleFriendListText.SetActive(true);
        noneText.SetActive(false);

        // A list left from an earlier open is destroyed before a new one is built.
        if (mFriendListManagerInstance != null)
        {
            Destroy(mFriendListManagerInstance.gameObject);
            mFriendListManagerInstance = null;
        }
        mFriendListManagerInstance = null;
        callFriendIdList.Clear();
        callButton.interactable = false;
        callListButton.gameObject.SetActive(false);
        returnButton.SetActive(false);
        followList.SetActive(true);
        StartCoroutine(followListDialog.Active());
        Vector2 sizeDelta = followScrollViewSize.GetComponent<RectTransform>().sizeDelta;
        // The new list is sized to the scroll view and starts sorted by follow time.
        mFriendListManagerInstance = Utility.CreateGameObject(mFriendListManager.gameObject, followScrollViewSize.transform).GetComponent<FriendListManager>();
        FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
        param.sizeDelta = sizeDelta;
        param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME;
        mFriendListManagerInstance.Init(ArenaScene.GetInstance());
        mFriendListManagerInstance.changeFriendList(arenaFriendList);
        mFriendListManagerInstance.setUpFollow(ref param);
        mFriendListManagerInstance.setArrow(followListUpArrow, followListDownArrow);
        // Arrow start positions are captured on the first open and reapplied on later opens.
        if (followDialogCreateFirst == false)
        {
            upArrowDefaultPos = mFriendListManagerInstance.getUpArrowPosDefault();
            downArrowDefaultPos = mFriendListManagerInstance.getDownArrowPosDefault();
            followDialogCreateFirst = true;
        }
        else
        {
            mFriendListManagerInstance.setUpArrowPosDefault(upArrowDefaultPos);
            mFriendListManagerInstance.setDownArrowPosDefault(downArrowDefaultPos);
        }
        // Shows the empty-list text once the list request ends.
        StartCoroutine(WaitRequestEnd());
        SetSortText();
    }

    public void OnClickFollowSort()
    {
        // Toggles between follow-time and login-time order; any other mode is left alone.
        if (mFriendListManagerInstance == null)
        {
            return;
        }

        if (mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME)
        {
            mFriendListManagerInstance.sortAndCreate(FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME);
        }
        else if (mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME)
        {
            mFriendListManagerInstance.sortAndCreate(FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME);
        }
        SetSortText();
    }

    private void SetSortText()
    {
        // Label shows the current sort; requires a list instance.
        if (mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME)
        {
            followSortText.text = FOLLOW_SORT_FOLLOW;
        }
        else if (mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME)
        {
            followSortText.text = FOLLOW_SORT_LOGIN;
        }
    }

    public void OnClickFriendListBackButton()
    {
        // MaxPlayers goes back to 2 at once while the list closes in a coroutine.
        StartCoroutine(CloseFriendList());
        PhotonNetwork.room.MaxPlayers = 2;
    }

    private IEnumerator CloseFriendList()
    {
        // Does nothing when the list is not open.
        if (!followList.activeSelf)
        {
            yield break;
        }
        ArenaFriendList[] arenaFriends = GetComponentsInChildren<ArenaFriendList>();
        foreach (ArenaFriendList arenaFriend in arenaFriends)
        {
            Destroy(arenaFriend.gameObject);
        }

        // In a friend room the call button comes back as mbListCall allows, and the return button
        // only while the room holds at most two.
        if (IsRoomMatchingState(PlayerMatchingState.CREATED_FRIENDROOM))
        {
            callListButton.gameObject.SetActive(mbListCall);
        }
        if (PhotonNetwork.room.PlayerCount <= 2)
        {
            returnButton.SetActive(true);
        }
        // フレンドリストを制御するアニメーションが終了するまで待つ
        yield return SetFriendListBackButton();
    }

    private IEnumerator SetFriendListBackButton()
    {
        // Waits for the close animation before hiding the list.
        yield return followListInactive();
        followList.SetActive(false);
        titleMatchingText.SetActive(true);
        titleFriendListText.SetActive(false);
        callFriendIdList.Clear();
    }

    IEnumerator WaitRequestEnd()
    {
        // Waits for the list to exist and its request to end, then shows the empty text when it
        // has no entries.
        while (mFriendListManagerInstance == null)
        {
            yield return null;
        }

        while (mFriendListManagerInstance.isRequestEnd() == false)
        {
            yield return null;
        }
        noneText.SetActive(mFriendListManagerInstance.getListNum() == 0);
    }

    private IEnumerator followListInactive()
    {
        // Starts the close animation and waits for its stated length.
        float inactivetime = followListDialog.GetInactiveTime();
        StartCoroutine(followListDialog.Inactive());
        yield return new WaitForSeconds(inactivetime);
    }

    private IEnumerator ConnectCallFriend()
    {
        // Joins the selected ids with commas, so ["12", "34"] becomes "12,34", and sends them with
        // the room name.
        string callIds = string.Empty;
        for (int i = 0; i < callFriendIdList.Count; i++)
        {
            callIds += callFriendIdList[i];
            if (i + 1 < callFriendIdList.Count)
            {
                callIds += ",";
            }
        }
        RecruitStartConnection con = new RecruitStartConnection("1", callIds, PhotonNetwork.room.Name);
        con.Connect(true);
        while (!con.isDone)
        {
            yield return null;
        }
        // Records the time of the last recruit request.
        UserData.GetPlayerData().lastArenaRecruit = ServerDateTime.Now;
    }

    public void SelectCallPlayer(FRIEND_LIST_PARAM param)
    {
        // Picking a follow-list entry rents that player as the partner.
        SetCpuPartner(param);
    }

    public void OnClickCallButton()
    {
        // Sends the recruit request and closes the list without waiting for the reply.
        StartCoroutine(ConnectCallFriend());
        OnClickFriendListBackButton();
    }

    #endregion

    #region PhotonEvent

    /// <summary>
    /// ルーム入室完了時通知
    /// </summary>
    private void OnJoinedRoom()
    {
        // Runs and clears the pending action once, then sends this player's team so the others
        // draw its character.
        if (JoinedRoomAction != null)
        {
            JoinedRoomAction.Invoke();
            JoinedRoomAction = null;

            // nameとmatchingStateを全体に送る
            SendMyTeamData(PhotonTargets.Others);
        }
    }


    /// <summary>
    /// ルーム作成に失敗した際の通知
    /// </summary>
    private void OnPhotonCreateRoomFailed()
    {
        // Lets SearchRoom try creating a room again.
        isTryCreateRoom = false;
    }

    /// <summary>
    /// ルーム入室に失敗した際の通知
    /// </summary>
    private void OnPhotonJoinRoomFailed()
    {
        // Runs and clears the pending failure action.
        if (FailedJoinRoomAction != null)
        {
            FailedJoinRoomAction.Invoke();
            FailedJoinRoomAction = null;
        }
    }


    /// <summary>
    /// 空室探索に失敗した際の通知
    /// </summary>
    private void OnPhotonRandomJoinFailed()
    {
        // Same handling as a failed join.
        if (FailedJoinRoomAction != null)
        {
            FailedJoinRoomAction.Invoke();
            FailedJoinRoomAction = null;
        }
    }

    /// <summary>
    /// ルーム退室時通知
    /// </summary>
    private void OnLeftRoom()
    {
        // Runs and clears the pending action once after leaving a room.
        if (LeftRoomAction != null)
        {
            LeftRoomAction.Invoke();
            LeftRoomAction = null;
        }
    }

    /// <summary>
    /// Photonとの接続が切れた際に発生
    /// </summary>
    private void OnDisconnectedFromPhoton()
    {
        // Stops Update, then shows nothing more if a matching dialog is open.
        matchingMode = MatchingMode.NONE;
        Debug.Log("Photon 切断");
        if (IsOpenMatchingDialog()) return;
        // The connection-error path is taken unless the room state reads NONE, the arena is closed
        // or over time, or the timeout dialog is open.
        if (!IsRoomMatchingState(PlayerMatchingState.NONE) && !ArenaData.GetInstance().IsClosedArena() &&
            !timeoutDialog.gameObject.activeInHierarchy && !ArenaData.GetInstance().IsArenaOverTime())
        {
            // Restores the lobby scale and particles if the team dialog was open.
            if (TeamCanvas.activeSelf)
            {
                ParticleSet(true);
                Utility.SetLocalScale(transform, 1f);
                Utility.SetLocalScale(backObj.transform, 1f);
                Utility.SetLocalScale(myTable.transform, 1f);
                Utility.SetLocalScale(opponentTable.transform, 1f);
                ArenaScene.GetInstance().SetTeamDialog(false);
            }

            ArenaScene scene = ArenaScene.GetInstance();
            if (scene != null)
            {
                // Only the scene in front returns and shows the connection error.
                if (!scene.IsFront())
                {
                    return;
                }
                scene.OnClickReturnButton();
                scene.OpenConnectErrorDialog();
            }
        }
    }

    /// <summary>
    /// プレイヤー退室時通知
    /// </summary>
    /// <param name="player">退室したプレイヤーの情報</param>
    private void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        // Ignored after the race starts or while a matching dialog is open.
        if (isStart) return;
        if (hostRemoveDialog.gameObject.activeInHierarchy ||
            partnerRemoveDialog.gameObject.activeInHierarchy ||
            opponentRemoveDialog.gameObject.activeInHierarchy ||
            arenaClosedDialog.gameObject.activeInHierarchy)
        {
            return;
        }

        // In a complete pair room, the host leaving closes the room and opens the host-left
        // dialog; the partner leaving frees their seat through RemovePartner.
        if (IsRoomMatchingState(PlayerMatchingState.MATCHED_TEAMMATE))
        {
            if (player.CustomProperties.ContainsKey("isHost") &&
                player.CustomProperties.ContainsKey("matchingState") &&
                (PlayerMatchingState) player.CustomProperties["matchingState"] ==
                PlayerMatchingState.MATCHED_TEAMMATE)
            {

                if ((bool) player.CustomProperties["isHost"])
                {
                    SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.NONE);
                    PhotonNetwork.room.IsOpen = false;
                    OpenHostRemoveDialog();
                }
                else
                {
                    Debug.Log("OnPhotonPlayerDisconnected() ContainsKey(playerNum) : " +
                              player.CustomProperties.ContainsKey("playerNum"));
                    RemovePartner((int) player.CustomProperties["playerNum"]);
                }
            }
        }
        // In a friend room, the host leaving closes the room for the guest.
        if (IsRoomMatchingState(PlayerMatchingState.CREATED_FRIENDROOM))
        {
            if (player.CustomProperties.ContainsKey("isHost") &&
                player.CustomProperties.ContainsKey("matchingState") &&
                (PlayerMatchingState) player.CustomProperties["matchingState"] ==
                PlayerMatchingState.CREATED_FRIENDROOM &&
                (bool) player.CustomProperties["isHost"])
            {
                SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.NONE);
                PhotonNetwork.room.IsOpen = false;
                OpenHostRemoveDialog();
            }
        }

        // In the opponent phase, a seat 3 or 4 player not yet matched is ignored; a partner
        // leaving opens the partner dialog, an opponent leaving the opponent dialog, and both
        // paths disconnect.
        if (IsRoomMatchingState(PlayerMatchingState.MATCHED_OPPONENT) || IsRoomMatchingState(PlayerMatchingState.WAIT_OPPONENT) ||
            IsRoomMatchingState(PlayerMatchingState.SEARCH_OPPONENT))
        {
            Debug.Log("*** OnPhotonPlayerDisconnected() playerNum : " + (int) player.CustomProperties["playerNum"] + " - " + player.CustomProperties["name"] + ", matchingState : " +
                (PlayerMatchingState) player.CustomProperties["matchingState"]);
            if (IsMatchingFailedPlayer(player))
            {
                return;
            }
            var myPlayerNumCP = (int) PhotonNetwork.player.CustomProperties["playerNum"];
            var playerNumCP = (int)player.CustomProperties["playerNum"];
            if ((myPlayerNumCP <= 2 && playerNumCP <= 2) || (myPlayerNumCP >= 3 && playerNumCP >= 3))
            {
                SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.NONE);
                //ペア待機プレイヤー退出ダイアログ
                partnerRemoveDialog.Open((o) =>
                {
                    ArenaScene.GetInstance().OnClickReturnButton();
                });
            }
            else
            {
                SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.NONE);
                //ペア対戦プレイヤー退出ダイアログ
                opponentRemoveDialog.Open((o) =>
                {
                    ArenaScene.GetInstance().OnClickReturnButton();
                });
            }
            Disconnect();
        }
    }

    /// <summary>
    /// プレイヤー入室時通知
    /// </summary>
    /// <param name="player">プレイヤーの情報</param>
    private void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        // A waiting host whose room now holds two marks player and room MATCHED_TEAMMATE and sends
        // its rank limits to the newcomer.
        var myCP = PhotonNetwork.player.CustomProperties;
        PlayerMatchingState myState = (PlayerMatchingState) myCP["matchingState"];

        if (myState == PlayerMatchingState.WAIT_TEAMMATE || myState == PlayerMatchingState.CREATED_FRIENDROOM)
        {
            if (PhotonNetwork.room.PlayerCount == 2)
            {
                PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                {
                    {"matchingState", PlayerMatchingState.MATCHED_TEAMMATE},
                });

                PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                {
                    {"matchingState", PlayerMatchingState.MATCHED_TEAMMATE},
                });

                view.RPC("SetHigherRankWarning", PhotonTargets.Others, ArenaData.GetCurrentArenaRank(), StringUtil.ToInt(ArenaData.GetCurrentArenaData().matching_upper), StringUtil.ToInt(ArenaData.GetCurrentArenaData().matching_lower));
            }
        }

        //チーム情報交換
        SendMyTeamData(player);
    }

    #endregion

    #region チーム情報背景

    /// <summary>
    /// Team-check canvas; OnDisconnectedFromPhoton and OnEscape read whether it is active.
    /// </summary>
    [SerializeField]
    private GameObject TeamCanvas;
    [SerializeField]
    private GameObject MiddleCanvas;
    [SerializeField]
    private Quest.TeamConfirmation teamConfirmation;
    [SerializeField]
    private Arena.ItemCount itemCount;
    [SerializeField]
    private GameObject teamConfirmationButton;
    /// <summary>
    /// These transforms are scaled to zero while the team dialog is open and back to one when it
    /// closes.
    /// </summary>
    [SerializeField]
    private Transform backObj;
    [SerializeField]
    private Transform myTable;
    [SerializeField]
    private Transform opponentTable;

    /// <summary>
    /// チーム情報確認ボタン押下時の挙動
    /// </summary>
    public void OnClickTeamConfirmationButton()
    {
        // Hides the lobby by scaling it to zero instead of deactivating it, and zeroes particle
        // sizes.
        ParticleSet(false);
        Utility.SetLocalScale(transform, 0f);
        Utility.SetLocalScale(backObj.transform, 0f);
        Utility.SetLocalScale(myTable.transform, 0f);
        Utility.SetLocalScale(opponentTable.transform, 0f);
        ArenaScene.GetInstance().SetTeamDialog(true);

    }

    /// <summary>
    /// チーム情報選択画面戻るボタン押下時の挙動
    /// </summary>
    public void OnClickTeamReturnButton()
    {
        // Sends the team to every client on return so each redraws this player's character.
        ParticleSet(true);
        SendMyTeamData(PhotonTargets.All);
        Utility.SetLocalScale(transform, 1f);
        Utility.SetLocalScale(backObj.transform, 1f);
        Utility.SetLocalScale(myTable.transform, 1f);
        Utility.SetLocalScale(opponentTable.transform, 1f);
        ArenaScene.GetInstance().SetTeamDialog(false);
    }

    /// <summary>
    /// Photon送信処理
    /// </summary>
    private void SendMyTeamData(PhotonTargets targets)
    {
        // Properties are written first; the RPC carries only the user id, which receivers use to
        // find the player.
        UpdateMyTeamData();

        // チームキャラクター更新情報を送る
        view.RPC("ChangeWaitCharacterAfterMatching", targets, StringUtil.ToInt(UserData.GetPlayerData().id));
    }

    /// <summary>
    /// Photon送信処理
    /// </summary>
    private void SendMyTeamData(PhotonPlayer target)
    {
        UpdateMyTeamData();

        // チームキャラクター更新情報を送る
        view.RPC("ChangeWaitCharacterAfterMatching", target, StringUtil.ToInt(UserData.GetPlayerData().id));
    }

    /// <summary>
    /// Photonプレイヤー情報のチーム情報更新
    /// </summary>
    private void UpdateMyTeamData()
    {
        // Writes the selected team; unlike the swap path, leaderId is the team's leaderIndex as
        // stored.
        TeamData teamData = PlayerData.GetSelectTeamData();
        var player = PhotonNetwork.player;

        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaId1", teamData.characterList[0].GetAppearanceId()},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaId2", teamData.characterList[1].GetAppearanceId()},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaId3", teamData.characterList[2].GetAppearanceId()},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaLevel1", teamData.characterList[0].level},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaLevel2", teamData.characterList[1].level},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaLevel3", teamData.characterList[2].level},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaAttr1", teamData.characterList[0].master.attribute},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaAttr2", teamData.characterList[1].master.attribute},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaAttr3", teamData.characterList[2].master.attribute},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaRarity1", teamData.characterList[0].master.rarity},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaRarity2", teamData.characterList[1].master.rarity},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaRarity3", teamData.characterList[2].master.rarity},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaWeight1", teamData.characterList[0].weightType},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaWeight2", teamData.characterList[1].weightType},
        });
        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"charaWeight3", teamData.characterList[2].weightType},
        });

        player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"leaderId", teamData.leaderIndex},
        });
    }

    /// <summary>
    /// マッチング後のチーム情報読み込み
    /// </summary>
    [PunRPC]
    private void ChangeWaitCharacterAfterMatching(int playerId)
    {
        // Skipped on a seat 3 or 4 client not yet matched. The sender is found by the id property
        // parsed as a number; no match means nothing is drawn.
        if (IsMatchingFailedPlayer(PhotonNetwork.player)) return;
        
        var playerList = PhotonNetwork.playerList.Where(p => p.CustomProperties.ContainsKey("id")).ToList();
        if (playerList.Count == 0) return;

        var firstOrDefault = playerList.FirstOrDefault(p => playerId == StringUtil.ToInt((string) p.CustomProperties["id"]));
        if (firstOrDefault == null) return;

        StartCoroutine(CreateCharacter(firstOrDefault, (int) firstOrDefault.CustomProperties["playerNum"], 1, false));
    }

    #endregion

    #region Escape

    /// <summary>
    /// エスケープキー押下時の挙動
    /// </summary>
    public bool OnEscape()
    {
        // Returns true when it handled the key: closes the team dialog unless an item window is
        // open, or closes the follow list.
        if (ArenaScene.GetInstance().IsActiveAndFront() == false)
        {
            return false;
        }

        if (CommonScene.GetInstance().IsActiveEffect())
        {
            return false;
        }

        if (TeamCanvas.activeSelf)
        {
            QuestRaceItemWindow questRaceItemWindow = TeamCanvas.GetComponentInChildren<QuestRaceItemWindow>();
            if (questRaceItemWindow != null)
            {
                return false;
            }
            OnClickTeamReturnButton();
            return true;
        }

        if (followList.activeSelf)
        {
            OnClickFriendListBackButton();
            return true;
        }
        return false;
    }

    #endregion

    #region 相手退出判定

    /// <summary>
    /// ホスト退出ダイアログを開く
    /// </summary>
    private void OpenHostRemoveDialog()
    {
        // Closes the stamp panel before showing the host-left dialog, whose close returns to the
        // previous screen.
        ArenaScene.GetInstance().OnClickCloseStampButton(false);
        hostRemoveDialog.Open((o) =>
        {
            ArenaScene.GetInstance().OnClickReturnButton();
        });
    }

    [SerializeField]
    private GameObject followList;
    [SerializeField]
    private GameObject followScrollViewSize;
    [SerializeField]
    private Text followSortText;
    [SerializeField]
    private UnityEngine.UI.Button callButton;
    [SerializeField]
    private ButtonAnimationController followListDialog;
    [SerializeField]
    private FriendListManager mFriendListManager;
    [SerializeField]
    private GameObject noneText;
    [SerializeField]
    private GameObject WaitTexts;
    [SerializeField]
    private Text WaitText2;
    [SerializeField]
    private ArenaFriendList arenaFriendList;
    [SerializeField]
    private GameObject followListUpArrow;
    [SerializeField]
    private GameObject followListDownArrow;

    private FriendListManager mFriendListManagerInstance;
    /// <summary>
    /// Whether CloseFriendList shows the call-list button again; only read there.
    /// </summary>
    private bool mbListCall = true;
    /// <summary>
    /// Set after the first follow-list open so arrow positions are captured once.
    /// </summary>
    private bool followDialogCreateFirst;
    private Vector3 upArrowDefaultPos;
    private Vector3 downArrowDefaultPos;
    /// <summary>
    /// Friend ids joined in ConnectCallFriend; cleared on Setup and on each open and close of the
    /// list.
    /// </summary>
    private List<string> callFriendIdList = new List<string>();


    /// <summary>
    /// CPUパートナーを設定
    /// </summary>
    private void SetCpuPartner(FRIEND_LIST_PARAM param)
    {
        // Rents a followed player into the seat after the host's. The rental is stored in the
        // host's own properties, the room rental count is set to 1 so counts treat it as a player,
        // and joinedTeammate skips the partner timeout.
        rentalCancelButton.SetActive(true);
        int playerNum = (int)PhotonNetwork.player.CustomProperties["playerNum"]+1;
        ExitGames.Client.Photon.Hashtable myCp = PhotonNetwork.player.CustomProperties;
        // Writes directly into the local property table rather than through SetCustomProperties;
        // IsRentalPartner reads the id from there.
        myCp[PLAYER_KEY_RENTAL_ID] = param.stUserID;

        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
        {
                { ROOM_KEY_RENTAL_COUNT, 1},
        });

        joinedTeammate = true;

        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
        {
                { PLAYER_KEY_RENTAL_CHARA1_ID, param.teamCharaId[0] },
                { PLAYER_KEY_RENTAL_CHARA2_ID, param.teamCharaId[1] },
                { PLAYER_KEY_RENTAL_CHARA3_ID, param.teamCharaId[2] },
                { PLAYER_KEY_RENTAL_NAME, param.stName },
                { PLAYER_KEY_RENTAL_RANK, param.iArenaRank },
                { PLAYER_KEY_RENTAL_TROPHY, param.iTrophyPoint },
        });
        var rp = new ExitGames.Client.Photon.Hashtable()    //レンタルキャラの生成用(ID以外ダミー)
        {
            { "charaId1", myCp[PLAYER_KEY_RENTAL_CHARA1_ID] },
            { "name", myCp[PLAYER_KEY_RENTAL_NAME] },
            { "rank", myCp[PLAYER_KEY_RENTAL_RANK] },
            { "trophy", myCp[PLAYER_KEY_RENTAL_TROPHY] },
            { "playerNum", playerNum },
        };
        // The rental's slot is drawn locally with the auto mark.
        StartCoroutine(CreateCharacter(rp, playerNum, 1, false, true));

        int[] characterIds = new int[3] { param.teamCharaId[0], param.teamCharaId[1], param.teamCharaId[2] };
        int[] characterLevels = new int[3] { param.teamCharaLevel[0], param.teamCharaLevel[1], param.teamCharaLevel[2] };
        int[] characterAttrs = new int[3] { param.teamCharaAttribute[0], param.teamCharaAttribute[1], param.teamCharaAttribute[2] };
        int[] characterRarities = new int[3] { param.teamCharaRarity[0], param.teamCharaRarity[1], param.teamCharaRarity[2] };
        int[] characterWeights = new int[3] { param.teamCharaWeight[0], param.teamCharaWeight[1], param.teamCharaWeight[2] };
        int leaderIndex = param.teamLeaderIndex;
        // Called directly, not as an RPC, so only this client fills the bottom list here.
        SetTeamData(false, true, playerNum, characterIds, characterLevels, characterAttrs, characterRarities, characterWeights, leaderIndex);

        // Marks the pair complete, so UpdatePairRoom starts the opponent-search countdown.
        SetPlayerMatchingState(PhotonNetwork.player, PlayerMatchingState.MATCHED_TEAMMATE);
        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            {"matchingState", PlayerMatchingState.MATCHED_TEAMMATE},
        });
        
        StartCoroutine(CloseFriendList());
    }

    /// <summary>
    /// 取消ボタン押下時
    /// </summary>
    public void OnClickRentalCancel()
    {
        // Clears the rental id, frees the seat after the host's, reopens the room to two and sets
        // the rental count to 0.
        int playerNum = (int) PhotonNetwork.player.CustomProperties["playerNum"] + 1;
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
        {
                { PLAYER_KEY_RENTAL_ID, string.Empty },
        });
        RemovePartner(playerNum);
        PhotonNetwork.room.MaxPlayers = 2;
        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
        {
                { ROOM_KEY_RENTAL_COUNT, 0},
        });
    }

    /// <summary>
    /// レンタルステッカーを設定する
    /// </summary>
    private void SetRentalStamp()
    {
        // Shows stamp index 0 for the rental; the value carries STAMP_ID_OFFSET, which SetStamp
        // removes with %.
        if (!IsRentalPartner(PhotonNetwork.player)) return;
        var stampId = STAMP_ID_OFFSET;
        PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
        {
            { PLAYER_KEY_RENTAL_STAMP_ID, stampId },
        });

        rentalStampStartTime = Time.time;
    }

    /// <summary>
    /// レンタルプレイヤーか
    /// </summary>
    /// <param name="p">プレイヤー</param>
    public static bool IsRentalPartner(PhotonPlayer p)
    {
        // A player counts as having a rental only when the id is present and not empty.
        return p.CustomProperties.ContainsKey(PLAYER_KEY_RENTAL_ID) && !string.IsNullOrEmpty((string)p.CustomProperties[PLAYER_KEY_RENTAL_ID]);
    }

    private int GetRoomPlayerCount(RoomInfo room = null)
    {
        // Players plus rentals, for the joined room or a listed one; one player with one rental
        // gives 2.
        var roomPlayerCount = room != null ? room.PlayerCount : PhotonNetwork.room.PlayerCount;
        return roomPlayerCount + GetRoomRentalCount(room);
    }

    private int GetMatchedPlayerCount()
    {
        // Players not yet matched in seats 3 and 4 are left out before rentals are added.
        var playerCount = PhotonNetwork.room.PlayerCount;
        foreach (var p in PhotonNetwork.playerList)
        {
            if (IsMatchingFailedPlayer(p))
            {
                playerCount -= 1;
            }
        }
        return playerCount + GetRoomRentalCount(PhotonNetwork.room);
    }

    private int GetRoomRentalCount(RoomInfo room = null)
    {
        // Returns 0 when there is no room or the key is missing.
        var roomCP = room != null ? room.CustomProperties : PhotonNetwork.room != null ? PhotonNetwork.room.CustomProperties : null;
        if (roomCP == null || !roomCP.ContainsKey(ROOM_KEY_RENTAL_COUNT)) return 0;

        return (int) roomCP[ROOM_KEY_RENTAL_COUNT];
    }
    #endregion
}
