/*
 * Runs one race scene. Awake collects the manager components on the same GameObject, and protected
 * setup steps such as InitPlayers build players with racerMax racers each from tutorial, single,
 * arena or friend data. StartGame then plays the entrance and the signal countdown before it sets
 * isStarted. After that, each Update recomputes ranks, checks time limits, the local goal,
 * checkpoints, the last spurt and position commentary, moves the boost camera and toggles the
 * low-stamina warning. The local player crossing goalX, or time running out, sets isGoaled, which
 * halts most per-frame checks and starts result work. Multiplayer modes coordinate through Photon
 * custom properties (CountDownReady, startTime, userId_, endPlayer, subGoalTime, goalTime) and a
 * buffered TimeUpRPC.
 */
using Base.Util;
using Game;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using Race.Ui;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tutorial;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Game.Core;

/// <summary>
/// Awake reads the BgController from this GameObject, so Unity adds one when it is missing; the
/// other managers fetched in Awake are not enforced and stay null when absent.
/// </summary>
[RequireComponent(typeof(BgController))]
public class GameController : MonoBehaviour
{
    /// <summary>
    /// Role of this client in the race. Within this class only SINGLE is tested, by IsSingle, and
    /// leaving an arena or friend race resets the value to NONE just before disconnecting.
    /// </summary>
    public enum NetworkType
    {
        NONE = 0,
        SINGLE,
        SERVER,
        CLIENT,
        ARENA_SERVER,
        ARENA_CLIANT,
        FRIEND_BATTLE_SERVER,
        FRIEND_BATTLE_CLIANT,
        FRIEND_CHICKEN_SERVER,
        FRIEND_CHICKE_CLIANT,
    }
    public NetworkType networkType = NetworkType.NONE;
    [SerializeField]
    protected Race.Ui.TimerView timerView;
    [SerializeField]
    protected Race.Ui.SpeedView speedView;
    [SerializeField]
    protected Race.Ui.RaceBar raceBar;
    [SerializeField]
    protected RankerView rankerView;
    [SerializeField]
    protected Race.Ui.RacerSelector racerSelector;
    [SerializeField]
    protected Race.Ui.DashButton dashButton;
    [SerializeField]
    protected PlayerTagController tagController;
    [SerializeField]
    protected TimeUpView timeupView;
    /// <summary>
    /// Banner shown for 1.5 seconds by ShowLastSpurt; its child SkeletonGraphic is restarted from
    /// track time 0 each time it is shown.
    /// </summary>
    [SerializeField]
    protected GameObject lastSpurt;
    [SerializeField]
    protected Animator countDownAnimator;
    /// <summary>
    /// Separate two-digit countdown used after another player finishes first in arena and friend
    /// battles; its digits come from countDownImages through forcedCountLeftImage (tens) and
    /// forcedCountRightImage (ones).
    /// </summary>
    [SerializeField]
    protected Animator forcedCountDownAnimator;
    [SerializeField]
    protected Image forcedCountLeftImage;
    [SerializeField]
    protected Image forcedCountRightImage;
    [SerializeField]
    protected Race.Commentary commentary;
    [SerializeField]
    protected Race.ItemButton itemButton;
    [SerializeField]
    private GameObject raceScreen;
    [SerializeField]
    protected GameObject tapBalloon;
    /// <summary>
    /// Spine start sign played by StartStartAnimation; CountDown also reads its ui_start and
    /// ui_start_out durations so its own waits match the animation.
    /// </summary>
    [SerializeField]
    private SkeletonGraphic startAnimation;
    [SerializeField]
    protected Button MenuButton;
    [SerializeField]
    protected RaceInfoPanel raceInfoPanel;
    [SerializeField]
    protected GoalEffectManager goalEffectManager;
    [SerializeField]
    protected SlipStreamEffect slipStreamEffect;
    [SerializeField]
    protected Transform laneSkillEffectTransform;
    [SerializeField]
    protected GameObject laneSkillEffectPrefab;
    [SerializeField]
    protected CheckPointView checkPointView;
    [SerializeField]
    private AudienceController startAudience;
    [SerializeField]
    private AudienceController goalAudience;
    [SerializeField]
    protected Button startDashButton;
    [SerializeField]
    protected Image startDashButtonImage;
    [SerializeField]
    protected RectTransform weatherTransform;
    /// <summary>
    /// Activated by CheckStamina while the local active racer has less than a tenth of its maximum
    /// stamina, and hidden otherwise.
    /// </summary>
    [SerializeField]
    protected GameObject warningScreen;
    [SerializeField]
    protected Race.Item.ItemCreator itemCreator;
    [SerializeField]
    protected Text tapBalloonCount;
    [SerializeField]
    protected Camera mainCamera;
    [SerializeField]
    protected GameObject timerText;
    [SerializeField]
    protected GameObject judgeText;
    /// <summary>
    /// Scene Player objects. InitPlayers uses the first playerMax entries with index 0 as the local
    /// player, while GetTeamPlayer and setResultChiklenInfo index this list by id minus one, which
    /// holds once SortPlayer has ordered it by id.
    /// </summary>
    [SerializeField]
    private List<Player> players = new List<Player>();
    [SerializeField]
    protected MessageBox arenaClosedDialog;
    /// <summary>
    /// Digit sprites indexed 0 to 9; SetVisibleForcedCountDown picks one for the tens place and one
    /// for the ones place, so a shown value has to stay below 100.
    /// </summary>
    [SerializeField]
    private Sprite[] countDownImages = new Sprite[10];
    [SerializeField]
    protected Race.AutoSetting autoSetting;
    /// <summary>
    /// Sibling components assigned in Awake rather than through the inspector.
    /// </summary>
    [NonSerialized]
    public BgController bgController;
    [NonSerialized]
    public MultiRaceManager multiRaceManager;
    [NonSerialized]
    public CourseManager courseManager;
    [NonSerialized]
    public GimmickManager gimmickManager;
    [NonSerialized]
    public EffectManager effectManager;
    [NonSerialized]
    public AmmoManager ammoManager;
    [NonSerialized]
    public TrapManager trapManager;
    [NonSerialized]
    public Race.TreasureManager treasureManager;
    [NonSerialized]
    public Race.CountItemManager countItemManager;
    [NonSerialized]
    public Race.BossManager bossManager;
    /// <summary>
    /// Set true at the end of CountDown; together with isGoaled it gates nearly every per-frame
    /// check in Update.
    /// </summary>
    [NonSerialized]
    public bool isStarted = false;
    /// <summary>
    /// Set by CheckGoal when the local player passes goalX and by TimeUp; once true, the boost
    /// camera, checkpoint and position commentary, the timers and the fog target stop updating.
    /// </summary>
    [NonSerialized]
    public bool isGoaled = false;
    /// <summary>
    /// Latched by CheckLastSpurt so the last-spurt banner, commentary and BGM pitch change happen
    /// once per race.
    /// </summary>
    [NonSerialized]
    public bool isLastSpart = false;
    [NonSerialized]
    public bool isInUI = false;
    /// <summary>
    /// Course x where the race ends, assigned by SetupCourse; CheckGoal compares the local player's
    /// local x against it, and UpdateRanking compares every player's.
    /// </summary>
    [NonSerialized]
    public float goalX;
    [NonSerialized]
    public float distanceConvValue = 1f;
    /// <summary>
    /// Race length in seconds; CheckTimeLimit and AddGoalCommentaryChiken take the remaining time
    /// as limitTime minus the timer's elapsed time.
    /// </summary>
    [NonSerialized]
    public float limitTime;
    [NonSerialized]
    public bool isRetired = false;
    [NonSerialized]
    public bool isConnectingOnPause = false;
    [NonSerialized]
    public int laneNum = 4;
    [NonSerialized]
    public int characterNum = 4;
    [NonSerialized]
    public float lastSpartStaminaScale = 1f;
    [NonSerialized]
    public float lastSpartSkillScale = 3f;
    [NonSerialized]
    public float boostTime = 1.5f;
    [NonSerialized]
    public float boostAccelScale = 50.0f;
    [NonSerialized]
    public float startSpeed = 180f;
    [NonSerialized]
    public float boostMinSpeed = 180f;
    /// <summary>
    /// Lane spacing: laneCenterY and laneY below each step down by exactly 1.92 per lane.
    /// </summary>
    [NonSerialized]
    public const float oneTileX = 1.92f;
    /// <summary>
    /// Besides the run-through distance past goalX in IsGoalRunThrough, the same 10 serves as the
    /// ten-second threshold in CheckTimeLimit and AddGoalCommentaryChiken and as the shake
    /// amplitude in StartBoostCamera.
    /// </summary>
    [NonSerialized]
    public const float goalRunThroughLength = 10f;
    /// <summary>
    /// Per-lane tables indexed 0 to 3 from the top lane down; their four entries match laneNum and
    /// the four lanes InitPlayers hands out.
    /// </summary>
    [NonSerialized]
    public static readonly float[] laneCenterY = { 1.32f, -0.6f, -2.52f, -4.44f };
    [NonSerialized]
    public static readonly float[] laneY = { 0.940f, -0.98f, -2.9f, -4.82f };
    /// <summary>
    /// Gimmick rows sit 0.07 below each lane line: lane 1 gives -0.98 - 0.07 = -1.05.
    /// </summary>
    [NonSerialized]
    public static readonly float[] gimmickY = { laneY[0] - 0.07f, laneY[1] - 0.07f, laneY[2] - 0.07f, laneY[3] - 0.07f };
    [NonSerialized]
    public static readonly float[] gimmickGroundY = { 0.52f, -1.38f, -3.30f, -5.22f };
    /// <summary>
    /// Each lower lane's z is 0.01 smaller than the lane above it.
    /// </summary>
    [NonSerialized]
    public static readonly float[] gimmickZ = { 0.005f, -0.005f, -0.015f, -0.025f };
    public static readonly float laneChangeSpeed = 0.2f;
    [NonSerialized]
    public SkeletonAnimation fogAnimation;
    /// <summary>
    /// Bottom of the background view rect built in SetupCourse; the rect's height is the negated
    /// value, 1.82.
    /// </summary>
    protected float viewBottom = -1.82f;
    /// <summary>
    /// Normal left edge of the background view. VIEW_BOOST_LEFT is 2.4 less, i.e. 1.7, and
    /// UpdateBgView treats the camera as being in boost position only when viewRect.xMin equals
    /// that value exactly.
    /// </summary>
    protected static readonly float VIEW_LEFT = 4.1f;
    private static readonly float VIEW_BOOST_LEFT = (VIEW_LEFT - 2.4f);
    /// <summary>
    /// Start x of each player; EnterPlayer later slides every player from here to x 0 over one
    /// second.
    /// </summary>
    protected float initialPlayerX = -13.0f;
    [NonSerialized]
    public int[] nowEnemyAiId = {1, 1, 1};
    /// <summary>
    /// Commentary parameter for AddAilmentCommentary, indexed by the integer value of
    /// Player.Status; index 0 is the empty string.
    /// </summary>
    private static readonly string[] STATUS_TEXT = { "", "暗闇", "スピン" };
    /// <summary>
    /// Next finishing place handed out by UpdateRanking; it starts at 1 and goes up once for each
    /// player that crosses goalX.
    /// </summary>
    protected int ranking = 1;
    [NonSerialized]
    public float moveBoostCameraTime = 0.75f;
    [NonSerialized]
    public float moveBackCameraTime = 0.35f;
    [NonSerialized]
    public float boostShakeTime = 0.02f;
    /// <summary>
    /// Sample position of the signal SE saved on pause, used by restartSignal to resume at the same
    /// point.
    /// </summary>
    private int restartSignalFrame;
    private bool isRankSet = false;
    private bool isTimeUp = false;
    protected RaceScene gameScene;
    protected float fogAlpha;
    /// <summary>
    /// Background view area. SetBgLeft moves its xMin; Unity's Rect.xMin setter keeps xMax fixed,
    /// so the right edge stays at goalX while only the left edge shifts.
    /// </summary>
    private Rect viewRect;
    /// <summary>
    /// Orthographic size of the unzoomed camera; the zoom routines clamp the size between
    /// zoomCameraValue and this value.
    /// </summary>
    protected float defaultCameraValue = 700f;
    [SerializeField]
    protected List<int> currentBlockChikenWait = new List<int>();
    [SerializeField]
    protected List<int> currentBlockChiken = new List<int>();
    /// <summary>
    /// Chicken block width in course units: a player at x 40 is in block 40 / 16 = 2.
    /// </summary>
    protected int currentBlockChikenSeparate = 16;
    /// <summary>
    /// Number of ChikenComment calls, one per Update frame, that players must spend together in a
    /// block before the stand-off commentary can fire.
    /// </summary>
    protected int blockWaitoCountMax = 180;
    /// <summary>
    /// Maximum x distance from the local player at which another player's chicken counter still
    /// advances.
    /// </summary>
    protected int currentBlockChikenSeparateMeter = 3;
    /// <summary>
    /// Seconds after the start during which the start dash counts; CountDown and UpdateRanking both
    /// add the leader skill START_DASH_EASING value on top.
    /// </summary>
    protected static readonly float START_DASH_THRESHOLD = 0.5f;
    protected bool isRestart = false;
    [NonSerialized]
    public AudioSource signalSe;
    /// <summary>
    /// Latest sample position of the signal SE, refreshed each frame before the start so an
    /// application pause can resume from it.
    /// </summary>
    private int SignalFrame;
    /// <summary>
    /// One-shot request: UpdateBgView starts StartZoomOut when it sees this and clears the flag in
    /// the same call.
    /// </summary>
    protected bool isDefaultZoom = false;
    /// <summary>
    /// True while a StartMoveCamera is running; UpdateBgView returns early meanwhile, so camera
    /// moves never overlap.
    /// </summary>
    protected bool isMoveCamera = false;
    protected float zoomCameraValue;
    protected bool firstStartDash = false;
    private float debugGoalX;
    protected int currentBlock;
    protected bool currentBlockChikenComment = false;
    protected bool enabledTimeLimit = true;
    /// <summary>
    /// Remaining seconds at which the countdown animation appears; 0 means the value has not yet
    /// been read from the settings.
    /// </summary>
    private float countDownStartBorder;
    private bool isCountDown = false;
    /// <summary>
    /// Seconds left in the forced countdown; NaN means it has not been armed, which
    /// CheckForcedTimeLimit tests with float.IsNaN.
    /// </summary>
    private float forcedCountDownTimer = float.NaN;
    private float forcedCountDownViewNum = 0;
    private float lastForcedCountDownViewNum = 0;
    /// <summary>
    /// Remaining time from the previous CheckTimeLimit call, so each threshold fires only on the
    /// frame it is crossed.
    /// </summary>
    private float lastRemainingTime;
    /// <summary>
    /// Number of players InitPlayers sets up; players must hold at least this many entries and the
    /// race data at least playerMax - 1 enemy teams.
    /// </summary>
    private int playerMax = 4;
    /// <summary>
    /// The value 10 is also compared as a personality type in GetWeatherParam, where type 10 maps
    /// to weather kind 3 just like type 4.
    /// </summary>
    private const int enemyDashBonus = 10;
    private const int enemySpeedBonus = 20;
    private const int enemyStaminaBonus = 30;
    protected Player myPlayer;
    protected Player myPartner;
    protected int racerMax = 3;
    [NonSerialized]
    public int goaledPlayerCount;
    /// <summary>
    /// Latch for the lead or behind by one block commentary: set while the gap exceeds one block so
    /// the line is added once, cleared when the gap closes.
    /// </summary>
    private bool isValidPositionCommentary = false;
    /// <summary>
    /// Fraction of a skill's base wait time that RecoverSkillBreakGimmick removes.
    /// </summary>
    private float itemSkillBonus = 0.3f;
    private BossMaster boss;
    /// <summary>
    /// Whether SetupBoss builds the boss; SetupBoss itself overrides the value for friend races and
    /// other non-single races.
    /// </summary>
    protected bool enabledBoss = true;
    private BossMaster custumBoss;
    /// <summary>
    /// Reused buffer of commentary indexes filled by AddHitSkillCommentary; it is cleared before
    /// each use.
    /// </summary>
    private List<int> targetIndexes = new List<int>();
    public Transform itemCreatorTransform { get { return itemCreator.transform; } }
    public SlipStreamEffect SlipStreamEffect { get { return slipStreamEffect; } }
    public Transform LaneSkillEffectTransform { get { return laneSkillEffectTransform; } }

    /// <summary>
    /// Every manager is looked up on this same GameObject; any component that is not present stays
    /// null.
    /// </summary>
    void Awake()
    {
        gameScene = GetComponent<RaceScene>();
        bgController = GetComponent<BgController>();
        courseManager = GetComponent<CourseManager>();
        multiRaceManager = GetComponent<MultiRaceManager>();
        gimmickManager = GetComponent<GimmickManager>();
        effectManager = GetComponent<EffectManager>();
        ammoManager = GetComponent<AmmoManager>();
        trapManager = GetComponent<TrapManager>();
        treasureManager = GetComponent<Race.TreasureManager>();
        countItemManager = GetComponent<Race.CountItemManager>();
        bossManager = GetComponent<Race.BossManager>();

    }

    void Start()
    {

    }

    /// <summary>
    /// Order matters: UpdateRanking runs first, so the goal, last-spurt and position commentary
    /// checks in the same frame read fresh ranks, and CountTime runs before CheckGoal, so a time-up
    /// in this frame has already set isGoaled.
    /// </summary>
    protected virtual void Update()
    {
        UpdateRanking();
        CountTime();
        CheckGoal();
        CheckCheckPoint();
        ChikenComment();
        CheckLastSpurt();
        CheckPositionCommentary();
        CheckTapView();
        UpdateBgView();
        CheckStamina();
        // Runs every frame, before and after the race, unlike the checks above that are gated on
        // isStarted.
        multiRaceManager.CheckLastConnectTime();
        UpdateSignalFrame();
    }

    /// <summary>
    /// Drops the scene transition timer and starts the countdown coroutine, which sets isStarted
    /// when it ends.
    /// </summary>
    public void StartGame()
    {
        CommonScene.GetInstance().DeleteRaceTransitionTimer();
        StartCoroutine(CountDown());
    }

    public Race.Ui.RacerSelector RacerSelector { get { return racerSelector; } }
    public Race.Ui.DashButton DashButton { get { return dashButton; } }
    public Race.Commentary Commentary { get { return commentary; } }
    public Race.ItemButton ItemButton { get { return itemButton; } }
    public RaceInfoPanel RaceInfoPanel { get { return raceInfoPanel; } }
    public Button menuButton { get { return MenuButton; } }
    public PlayerTagController PlayerTagController { get { return tagController; } }
    public CheckPointView CheckPointView { get { return checkPointView; } }
	public bool IsTimeUp { get { return isTimeUp; } set { isTimeUp = value; }}
	public bool IsRankSet { get { return isRankSet; } set { isRankSet = value; }}
    /// <summary>
    /// Start sequence: wait until every room player has flagged CountDownReady, run the entrance,
    /// play the start sign, wait through three one-second signal beats, then start the race and
    /// keep the start-dash window open.
    /// </summary>
    private IEnumerator CountDown()
    {
        // Marks this client ready through its Photon player properties; the loop below waits for
        // the other clients' flags.
        PhotonPlayer photonPlayer = PhotonNetwork.player;
        ExitGames.Client.Photon.Hashtable t = new ExitGames.Client.Photon.Hashtable();
        t.Add("CountDownReady", true);
        photonPlayer.SetCustomProperties(t);
        // Re-evaluated each frame until the number of players whose CountDownReady is true equals
        // the room's player count.
        while (PhotonNetwork.playerList.Count(p => {
                bool ready = true;
                return (bool)p.CustomProperties["CountDownReady"] == ready;
            }) < PhotonNetwork.playerList.Count()) {
            yield return null;
        }
        autoSetting.SetVisible(true);
        yield return StartCoroutine(EnterPlayers());
        isInUI = true; 
        gameScene.SetUiAnimationState(true);
        startAnimation.gameObject.SetActive(true);
        // Durations of the in and out animations, read from the Spine skeleton data so the waits
        // below match them.
        float inAnimationTime = startAnimation.AnimationState.Data.SkeletonData.FindAnimation("ui_start").Duration;
        float outAnimationTime = startAnimation.AnimationState.Data.SkeletonData.FindAnimation("ui_start_out").Duration;
        // On restart the sign plays faster, so the wait shrinks too: with RESTART_SIGNAL_SPEED 2,
        // a 3-second ui_start wait becomes 1.5 seconds. StartStartAnimation applies the same speed
        // as the animation's timeScale.
        if (isRestart) {
            inAnimationTime /= SettingMaster.Get<float>("RESTART_SIGNAL_SPEED");
        }
        SetCountdownAnimationState(true, inAnimationTime, outAnimationTime);
        SoundPlayer.PlaySe(SoundConstants.SE_RACE_HIYOKO_IN);
        yield return new WaitForSeconds(inAnimationTime);
        autoSetting.SetVisible(false);
        yield return new WaitForSeconds(0.66666f);
        // The start-dash button appears greyed out and disabled during the signal, and is made
        // interactable only once the race has started.
        startDashButton.interactable = false;
        startDashButton.image.color = Utility.GetColor("#C8C8C880"); 
        startDashButton.gameObject.SetActive(true);
        // The returned AudioSource is kept so the pause and restart handlers can pause, seek and
        // replace the signal.
        signalSe = SoundPlayer.PlaySe(SoundConstants.SE_RACE_SIGNAL);
        // Three one-second signal beats before the start.
        yield return new WaitForSeconds(1f);
        yield return new WaitForSeconds(1f);
        yield return new WaitForSeconds(1f);
        SoundPlayer.PlaySe(SoundConstants.SE_RACE_HIYOKO_OUT);
        gameScene.PlayBgm();

        RaceData data = UserData.GetRaceData();
        // Only the first client to reach this point writes the room's startTime (Photon server
        // time), since later clients find the key already present.
        if(data.IsMulti() && !PhotonNetwork.room.CustomProperties.ContainsKey("startTime"))
        {
            Room room = PhotonNetwork.room;
            ExitGames.Client.Photon.Hashtable raceProperties = new ExitGames.Client.Photon.Hashtable();
            raceProperties.Add("startTime", (float)PhotonNetwork.time);
            room.SetCustomProperties(raceProperties);
        }
        // From here the race is live: Update's gated checks begin to run, and the signal sound is
        // stopped and rewound.
        ChangeAnimationAll(Character.AnimationType.DASH);
        isStarted = true;
        isGoaled = false;
        isLastSpart = false;
		signalSe.Stop();
        signalSe.timeSamples = 0;

        // The timer starts together with the dash button, so GetRaceTime counts from this moment.
        timerView.StartTime();
        startDashButton.interactable = true;
        gameScene.RaceScenario.SetL7(startDashButton.transform);

        // The start-dash window lasts START_DASH_THRESHOLD plus the active racer's leader skill
        // bonus, e.g. 0.5 + 0.2 = 0.7 seconds. After it, commentary reports whether isStartDash
        // was achieved and the button is hidden.
        yield return new WaitForSeconds(START_DASH_THRESHOLD + myPlayer.GetLeaderSkillEffectValue(myPlayer.GetActiveRacer().index, LeaderSkillMaster.EffectType.START_DASH_EASING));

        AddCommentary(myPlayer.isStartDash ? CommentaryMaster.Condition.START_SUCCESS : CommentaryMaster.Condition.START);
        startDashButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// An application pause saves and pauses the signal. On resume it is replayed only when the
    /// game is not in an in-game pause (timeScale 0), which pauseSignal and restartSignal handle
    /// instead.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            ApplicationPauseSignal();
        }
        else if(Time.timeScale !=0)
        {
            restartSignal();
        }
    }

    private void UpdateSignalFrame()
    {
        // Sample positions are tracked only before the start, while the signal may still be
        // playing.
        if (!isStarted && signalSe != null)
        {
            SignalFrame = signalSe.timeSamples;
        }
    }

    void ApplicationPauseSignal()
    {
        // Skipped during an in-game pause (timeScale 0), where pauseSignal has already saved the
        // position.
        if (!isStarted && signalSe != null && Time.timeScale != 0)
        {
            restartSignalFrame = SignalFrame;
            signalSe.Pause();
        }
    }

    /// <summary>
    /// Menu pause: saves the current sample position, rewinds and pauses; restartSignal later
    /// resumes from the saved position.
    /// </summary>
    public void pauseSignal()
    {
        if (!isStarted && signalSe != null)
        {
            restartSignalFrame = signalSe.timeSamples;
            signalSe.timeSamples = 0;
            signalSe.Pause();
        }
    }

    /// <summary>
    /// Starts a fresh signal SE, seeks it to the saved sample, and replaces the stored AudioSource
    /// reference with the new one.
    /// </summary>
    public void restartSignal()
    {
        if (!isStarted && signalSe != null)
        {
            signalSe = SoundPlayer.PlaySe(SoundConstants.SE_RACE_SIGNAL);
            signalSe.timeSamples = restartSignalFrame;
        }
    }

    /// <summary>
    /// Leaving mid-race. Arena and friend races clear the network role and disconnect before
    /// changing scene; the friend branch also sets playFriendRace and goes to the race result
    /// through SceneController. Every other race restores timeScale to 1 and returns home.
    /// </summary>
    public void OnClickBack()
    {
        RaceData data = UserData.GetRaceData();
        if (data.IsArena()) {

            networkType = NetworkType.NONE;
            multiRaceManager.Disconnect();
            gameScene.ChangeScene(Constants.SCENE_ARENA_RESULT);
			
        } else if (data.IsFriendBattle() || data.IsFriendChickenBattle()) {

            FriendRaceData.GetData().playFriendRace = true;
            networkType = NetworkType.NONE;
            multiRaceManager.Disconnect();
            SceneController.ChangeScene(Constants.SCENE_RACE_RESULT);
        } else {
            Time.timeScale = 1f;
            gameScene.ChangeScene(Constants.SCENE_HOME);
        }
    }

    /// <summary>
    /// Tests against the background controller's view rect; the Transform overloads below pass
    /// localPosition, so positions are compared in local coordinates.
    /// </summary>
    public bool ContainsCamera(Vector3 v)
    {
        return bgController.GetViewRect().Contains(v);
    }

    /// <summary>
    /// Plays the sound only for positions inside the visible area, so off-screen events stay
    /// silent.
    /// </summary>
    public void PlaySe(Vector3 v, int index)
    {
        if (!ContainsCamera(v))
        {
            return;
        }
        SoundPlayer.PlaySe(index);
    }

    public void PlaySe(Transform transform, int index)
    {
        PlaySe(transform.localPosition, index);
    }

    public void PlaySe(Vector3 v, string fileName)
    {
        if (!ContainsCamera(v))
        {
            return;
        }
        SoundPlayer.PlaySe(fileName);
    }

    public void PlaySe(Transform transform, string fileName)
    {
        PlaySe(transform.localPosition, fileName);
    }

    public bool IsSingle()
    {
        return networkType == NetworkType.SINGLE;
    }

    /// <summary>
    /// Arena races take the weather of the arena rank given by minMemberArenaRank, other races the
    /// race data's weather. No weather, or an animation id of 0, means no effect. The loaded effect
    /// loops its Normal animation; kind 3 is kept as fogAnimation for UpdateFog and kind 7 is
    /// turned 180 degrees on Y.
    /// </summary>
    public IEnumerator SetupWeather()
    {
        RaceData raceData = UserData.GetRaceData();
        WeatherData weatherData = raceData.IsArena() ?
            ArenaData.GetArenaDataRank(ArenaData.GetInstance().minMemberArenaRank).weather :
            raceData.weather;

        if (weatherData == null)
        {
            yield break;
        }

        int effectId = StringUtil.ToInt(weatherData.animation_id);
        int typeId = StringUtil.ToInt(weatherData.effect_kind);
        if (effectId == 0) {
            yield break;
        }
        var loader = new Game.Core.Net.AssetLoader();
        loader.AddWeatherEffectRequest(effectId);
        yield return StartCoroutine(loader.Load());

        // When the asset did not load, nothing is created and fogAnimation stays unset.
        GameObject weatherObj = loader.GetWeatherEffect<GameObject>(effectId);
        if (weatherObj != null)
        {
            GameObject obj = Utility.CreateGameObject(weatherObj, weatherTransform);
            SkeletonAnimation weatherAnimation = obj.GetComponent<SkeletonAnimation>();
            weatherAnimation.state.SetAnimation(1, "Normal", true);
            if (typeId == 3)
            {
                fogAnimation = weatherAnimation;
            }
            else if (typeId == 7) {

                Utility.SetAngleY(weatherAnimation.transform, 180f);
            }
            obj.GetComponent<MeshRenderer>().sortingOrder = 1;
        }
    }

    /// <summary>
    /// Same weather source as SetupWeather; returns false when there is no weather, otherwise
    /// compares effect_kind as an integer with the enum value.
    /// </summary>
    public bool CheckWeather(WeatherData.Type type)
    {
        RaceData raceData = UserData.GetRaceData();
        WeatherData weatherData = raceData.IsArena() ?
            ArenaData.GetArenaDataRank(ArenaData.GetInstance().minMemberArenaRank).weather :
            raceData.weather;

        if (weatherData == null)
        {
            return false;
        }

        return StringUtil.ToInt(weatherData.effect_kind) == (int)type;
    }

    /// <summary>
    /// Two parts. Each call first moves the fog alpha 0.02 toward fogAlpha without overshooting:
    /// 0.50 toward 0.55 goes 0.52, 0.54, then 0.55 instead of 0.56. Then, before the goal and only
    /// in fog weather, it sets the target to effParam / 100 and, when isManualSet, applies it at
    /// once.
    /// </summary>
    public void UpdateFog(bool isManualSet, float effParam)
    {
        if (fogAnimation != null)
        {
            float alpha = fogAnimation.skeleton.GetColor().a;
            if (fogAlpha != alpha)
            {

                float changeValue = fogAlpha > alpha ? 0.02f : -0.02f;
                float nowAlpha = alpha + changeValue;

                if (fogAlpha > alpha && nowAlpha > fogAlpha)
                {
                    nowAlpha = fogAlpha;
                }
                if (fogAlpha < alpha && nowAlpha < fogAlpha)
                {
                    nowAlpha = fogAlpha;
                }

                Color color = new Color(1f, 1f, 1f, nowAlpha);
                fogAnimation.skeleton.SetColor(color);
            }
        }

        // After the goal the fade still finishes, but the target no longer changes.
        if (isGoaled) {
            return;
        }

        // 天候判定
        if (CheckWeather(WeatherData.Type.FOG))
        {
            if (fogAnimation == null)
            {
                return;
            }

            // effParam is a percentage: 40 gives a target alpha of 0.4.
            fogAlpha = effParam / 100;

            if (isManualSet)
            {
                Color color = new Color(1f, 1f, 1f, fogAlpha);
                fogAnimation.skeleton.SetColor(color);
            }
        }
    }


    /// <summary>
    /// Weather modifier for a personality: starts from effect_value and adds the adjustment of
    /// every personality slot whose mapped kind equals the weather's effect_kind. Returns 0 when
    /// there is no weather or when a type-1 slot names this kind.
    /// </summary>
    public float GetWeatherParam(PersonalityData personality)
    {
        RaceData raceData = UserData.GetRaceData();
        WeatherData weatherData = raceData.IsArena() ?
            ArenaData.GetArenaDataRank(ArenaData.GetInstance().minMemberArenaRank).weather :
            raceData.weather;

        if (weatherData == null)
        {
            return 0f;
        }

        // 行動補正値
        int sign = 0;
        // 補正値の計算に使う変数
        float effvalue = StringUtil.ToFloat(weatherData.effect_value);

        for (int i = 0; i < personality.type.Length; i++)
        {
            // 行動補正0はスキップ
            if (personality.type[i] == 0)
            {
                // Type 0 marks an unused slot.
                continue;
            }
            // 行動補正1は無効になる性格上書きがあるので、その場合リターン
            if (personality.type[i] == 1 && personality.param[i].ToString() == weatherData.effect_kind)
            {
                // A type-1 slot naming this weather kind cancels the whole modifier, whatever the
                // other slots say.
                return 0f;
            }
            // 行動変更2は影響がお互い無くなるので、sign反対に
            if (personality.type[i] == 2 && personality.param[i].ToString() == weatherData.effect_kind)
            {
                // Type 2 flips the adjustment gathered so far; since sign starts at 0, it affects
                // only adjustments from earlier slots.
                sign *= -1;
            }
            // Types 3 to 8 map to kinds 2 to 7 in order, and types 9 to 14 map to the same kinds;
            // -1 means the slot names no kind.
            int weatherTypes = -1;
            // 行動補正3、9
            if (personality.type[i] == 9 || personality.type[i] == 3)
            {
                weatherTypes = 2;
            }
            // 行動補正4、10
            if (personality.type[i] == enemyDashBonus || personality.type[i] == 4)
            {
                weatherTypes = 3;
            }
            // 行動補正5、11
            if (personality.type[i] == 11 || personality.type[i] == 5)
            {
                weatherTypes = 4;
            }
            // 行動補正6、12
            if (personality.type[i] == 12 || personality.type[i] == 6)
            {
                weatherTypes = 5;
            }
            // 行動補正7、13
            if (personality.type[i] == 13 || personality.type[i] == 7)
            {
                weatherTypes = 6;
            }
            // 行動補正8、14
            if (personality.type[i] == 14 || personality.type[i] == 8)
            {
                weatherTypes = 7;
            }

            // effect_kind is a string, so the mapped kind is compared as text.
            if (weatherTypes.ToString() == weatherData.effect_kind)
            {
                int tmpEffJudge = personality.param[i]; // 仮置きの補正値
                // Types 9 to 14 are the negative versions: their param is subtracted instead of
                // added.
                if (personality.type[i] >= 9) // 行動補正が0以下
                {
                    tmpEffJudge = tmpEffJudge * -1; // 符号を反転
                }

                // Kind 5 is a percentage of the base and replaces any earlier adjustment: base 20
                // with a type-6 param 50 gives 20 * 0.5 = 10, so 30 is returned; type 12 with
                // param 50 gives -10 and returns 10. The int cast truncates toward zero.
                if (weatherTypes == 5) {
                    sign = (int)(effvalue * (tmpEffJudge / 100f));
                } else {
                    // Every other kind adds the param directly, accumulating over slots.
                    sign = sign + tmpEffJudge;
                }
            }
        }

        // The running adjustment is added to effvalue once, after every slot has been read.
        // A single matching type-4 slot with param 5 on kind "3" and a base of
        // 10 gives 15.
        effvalue = effvalue + sign;

        return effvalue; // 天候補正値
    }

    // BG位置の更新
    private void UpdateBgView()
    {
        // The camera follows the boost state: when the racer starts boosting, after-jump boosting
        // or start dashing, the view shakes and shifts left to VIEW_BOOST_LEFT; when that ends, it
        // slides back to VIEW_LEFT. A pending zoom-out request is also served here.
        if (!isStarted || isGoaled)
        {
            return;
        }

        // No new move starts until the running one clears isMoveCamera.
        if (isMoveCamera)
        {
            return;
        }

        bool isBoost = myPlayer.GetActiveRacer().isBoost ||
                       myPlayer.GetActiveRacer().isAfterJumpBoost ||
                       myPlayer.isStartDash;

        // Exact equality holds only after StartMoveCamera has finished at VIEW_BOOST_LEFT, because
        // SetBgLeft ends the move on the exact target value.
        bool isCameraBoost = viewRect.xMin == VIEW_BOOST_LEFT;

        if (isBoost != isCameraBoost)
        {
            // Set before the coroutine starts so the next frame's call returns early;
            // StartMoveCamera clears it when done.
            isMoveCamera = true;
            if (isBoost != isCameraBoost)
            {
                if (isBoost)
                {
                    StartCoroutine(StartBoostCamera());
                }
                else
                {
                    StartCoroutine(StartMoveCamera(VIEW_LEFT, moveBackCameraTime));
                }
            }
        }

        // Served once per request: the flag is cleared right after StartZoomOut is started.
        if (isDefaultZoom)
        {
            StartCoroutine(StartZoomOut(moveBackCameraTime));
            isDefaultZoom = false;
        }
    }

    /// <summary>
    /// Shakes raceScreen for boostShakeTime seconds (0.02) with random offsets of up to 10 in x and
    /// y, then recentres it and slides the view to the boost position over moveBoostCameraTime.
    /// </summary>
    IEnumerator StartBoostCamera()
    {
        float time = boostShakeTime;
        float d = goalRunThroughLength;
        while (time > 0f)
        {
            time -= Time.deltaTime;
            // With deltaTime 0 (game paused) the shake waits without moving; the timer was reduced
            // by 0, so the pause uses up none of the shake time.
            if (Time.deltaTime == 0f)
            {
                yield return null;
                continue;
            }

            // Only x and y get random offsets.
            Utility.SetLocalPosition(raceScreen.transform, UnityEngine.Random.Range(-d, d), UnityEngine.Random.Range(-d, d), float.NaN);
            yield return null;
        }
        Utility.SetLocalPosition(raceScreen.transform, 0f, 0f);

        StartCoroutine(StartMoveCamera(VIEW_BOOST_LEFT, moveBoostCameraTime));
    }

    /// <summary>
    /// Moves the view's left edge linearly from its current xMin to targetX over time seconds of
    /// level time, then snaps to the exact target so UpdateBgView's equality check works, and
    /// clears isMoveCamera. With time 0.35, a frame 0.1 seconds after the start gives t of about
    /// 0.29.
    /// </summary>
    IEnumerator StartMoveCamera(float targetX, float time)
    {
        float startTime = Time.timeSinceLevelLoad;
        float startX = viewRect.xMin;
        float t = 0f;
        while (t <= 1f)
        {
            SetBgLeft(Mathf.Lerp(startX, targetX, t));

            yield return null;

            // t comes from elapsed level time rather than summed deltaTime, so a slow frame jumps
            // ahead instead of stretching the move.
            t = (Time.timeSinceLevelLoad - startTime) / time;
        }

        SetBgLeft(targetX);

        isMoveCamera = false;
    }

    /// <summary>
    /// Returns the camera to the defaultCameraValue size and y 0 over time seconds. Each frame adds
    /// the full size difference times deltaTime / time, clamped to the zoom range; y moves by the
    /// clamped offset the same way and stops at 0 once it would cross it. Reaching the goal breaks
    /// the loop, leaving the camera to GoalMoveCamera, which CheckGoal starts.
    /// </summary>
    IEnumerator StartZoomOut(float time)
    {
        float startTime = Time.timeSinceLevelLoad;
        float t = 0f;
        float cameraZoomValue = defaultCameraValue - mainCamera.orthographicSize;

        // Offset that brings y back to 0, clamped to plus or minus (defaultCameraValue -
        // zoomCameraValue - 1); with 700 and a zoom size of 500 that is ±199.
        float cameraZoomY = 0f - mainCamera.transform.position.y;
        if (cameraZoomY < zoomCameraValue - defaultCameraValue + 1f) {
            cameraZoomY = zoomCameraValue - defaultCameraValue + 1f;
        }
        if (cameraZoomY > defaultCameraValue - zoomCameraValue - 1f) {
            cameraZoomY = defaultCameraValue - zoomCameraValue - 1f;
        }

        while (t <= 1f)
        {
            if (isGoaled) {
                break;
            }
            mainCamera.orthographicSize += cameraZoomValue * Time.deltaTime / time;
            if (mainCamera.orthographicSize < zoomCameraValue) {
                mainCamera.orthographicSize = zoomCameraValue;
            }
            if (mainCamera.orthographicSize > defaultCameraValue) {
                mainCamera.orthographicSize = defaultCameraValue;
            }

            Vector3 newCameraPos = new Vector3();
            newCameraPos.x = mainCamera.transform.position.x;
            newCameraPos.y = mainCamera.transform.position.y;
            newCameraPos.z = mainCamera.transform.position.z;
            newCameraPos.y += cameraZoomY * Time.deltaTime / time;

            if (newCameraPos.y > 0f && cameraZoomY > 0f) {
                newCameraPos.y = 0f;
            }
            if (newCameraPos.y < 0f && cameraZoomY < 0f) {
                newCameraPos.y = 0f;
            }

            mainCamera.transform.position = newCameraPos;
            yield return null;
            t = (Time.timeSinceLevelLoad - startTime) / time;
        }
    }


    void LaneChangeMoveCamera()
    {   
    }

    /// <summary>
    /// Goal camera: zooms in toward zoomCameraValue and moves y toward the given lane over
    /// moveBoostCameraTime. The y step per frame is capped at 8 units, and y is held inside the
    /// band where the zoomed view stays within the default view, one unit from its edge.
    /// </summary>
    public IEnumerator GoalMoveCamera(int lane)
    {
        float startTime = Time.timeSinceLevelLoad;

        float beforeOrthograpicSize = mainCamera.orthographicSize;
        float cameraZoomValue = zoomCameraValue - mainCamera.orthographicSize;

        // World y of the point on the target lane's line in the player's space, used as the total
        // y shift and then clamped as in StartZoomOut.
        float cameraZoomY = myPlayer.transform.TransformPoint(0f, laneY[lane] - myPlayer.transform.localPosition.y, 0f).y;
        if (cameraZoomY < zoomCameraValue - defaultCameraValue + 1f) {
            cameraZoomY = zoomCameraValue - defaultCameraValue + 1f;
        }
        if (cameraZoomY > defaultCameraValue - zoomCameraValue - 1f) {
            cameraZoomY = defaultCameraValue - zoomCameraValue - 1f;
        }

        float t = 0f;
        while (t <= 1f) {
            mainCamera.orthographicSize += cameraZoomValue * Time.deltaTime / moveBoostCameraTime;
            if (mainCamera.orthographicSize < zoomCameraValue) {
                mainCamera.orthographicSize = zoomCameraValue;
            }
            if (mainCamera.orthographicSize > defaultCameraValue) {
                mainCamera.orthographicSize = defaultCameraValue;
            }

            Vector3 newCameraPos = new Vector3();
            newCameraPos.x = mainCamera.transform.position.x;
            newCameraPos.y = mainCamera.transform.position.y;
            newCameraPos.z = mainCamera.transform.position.z;
            newCameraPos.y += cameraZoomY * Time.deltaTime / moveBoostCameraTime;

            // Limits the per-frame jump to 8 units in either direction: a 12-unit step becomes 8.
            if (Mathf.Abs(newCameraPos.y - mainCamera.transform.position.y) > 8f) {
                int plusFlg = ((newCameraPos.y - mainCamera.transform.position.y) > 0) ? 1 : -1;
                newCameraPos.y -= (Mathf.Abs(newCameraPos.y - mainCamera.transform.position.y) - 8f) * plusFlg;
            }

            if (newCameraPos.y > defaultCameraValue - mainCamera.orthographicSize - 1f && cameraZoomY > 0f) {
                newCameraPos.y = defaultCameraValue - mainCamera.orthographicSize - 1f;
            }
            if (newCameraPos.y < mainCamera.orthographicSize - defaultCameraValue + 1f && cameraZoomY < 0f) {
                newCameraPos.y = mainCamera.orthographicSize - defaultCameraValue + 1f;
            }

            mainCamera.transform.position = newCameraPos;
            yield return null;
            t = (Time.timeSinceLevelLoad - startTime) / moveBoostCameraTime; 
        }
    }

    /// <summary>
    /// Instant version of the goal zoom: resets to the default size at y 0, then applies the whole
    /// zoom to zoomCameraValue and shifts y by the player's y, clamped to the zoom band, in one
    /// step.
    /// </summary>
    protected void SetDefaultZoom()
    {
        mainCamera.orthographicSize = defaultCameraValue;
        mainCamera.transform.position = new Vector3(mainCamera.transform.position.x, 0, mainCamera.transform.position.z);

        float cameraZoomValue = zoomCameraValue - mainCamera.orthographicSize;

        float cameraZoomY = myPlayer.transform.position.y - mainCamera.transform.position.y;
        if (cameraZoomY < zoomCameraValue - defaultCameraValue + 1f) {
            cameraZoomY = zoomCameraValue - defaultCameraValue + 1f;
        }
        if (cameraZoomY > defaultCameraValue - zoomCameraValue - 1f) {
            cameraZoomY = defaultCameraValue - zoomCameraValue - 1f;
        }


        // Adding the whole difference lands exactly on zoomCameraValue; the clamps act only when
        // the two sizes are out of order.
        mainCamera.orthographicSize += cameraZoomValue;
        if (mainCamera.orthographicSize < zoomCameraValue) {
            mainCamera.orthographicSize = zoomCameraValue;
        }
        if (mainCamera.orthographicSize > defaultCameraValue) {
            mainCamera.orthographicSize = defaultCameraValue;
        }

        Vector3 newCameraPos = new Vector3();
        newCameraPos.x = mainCamera.transform.position.x;
        newCameraPos.y = mainCamera.transform.position.y;
        newCameraPos.z = mainCamera.transform.position.z;
        newCameraPos.y += cameraZoomY;

        mainCamera.transform.position = newCameraPos;
    }

    /// <summary>
    /// Single path for moving the view; BgController receives the updated rect each time.
    /// </summary>
    private void SetBgLeft(float x)
    {
        viewRect.xMin = x;
        bgController.SetRect(viewRect);
    }

    /// <summary>
    /// Shows or hides the start sign; showing it also starts StartStartAnimation with the durations
    /// measured by CountDown.
    /// </summary>
    protected void SetCountdownAnimationState(bool isPlay, float inAnimationTime, float outAnimationTime)
    {
        startAnimation.gameObject.SetActive(isPlay);
        if (!isPlay)
        {
            return;
        }

        StartCoroutine(
            StartStartAnimation(inAnimationTime, outAnimationTime)
        );
    }

    /// <summary>
    /// Plays ui_start at the restart speed (or 1), waits for it, plays ui_start_out at normal
    /// speed, then hides the sign one second after that animation's length and sets its timeScale
    /// to 0.
    /// </summary>
    IEnumerator StartStartAnimation(float inAnimationTime, float outAnimationTime)
    {
        startAnimation.timeScale = isRestart ? SettingMaster.Get<float>("RESTART_SIGNAL_SPEED") : 1f;

        startAnimation.AnimationState.ClearTracks();
        startAnimation.AnimationState.SetAnimation(1, "ui_start", false);

        // HideOneFrame keeps the sign off-screen for the first frame after the new animation is
        // set.
        yield return StartCoroutine(
            HideOneFrame(startAnimation.transform)
        );

        yield return new WaitForSeconds(inAnimationTime);

        startAnimation.timeScale = 1f;

        startAnimation.AnimationState.ClearTracks();
        startAnimation.AnimationState.SetAnimation(1, "ui_start_out", false);

        yield return new WaitForSeconds(outAnimationTime + 1f);

        startAnimation.gameObject.SetActive(false);

        startAnimation.timeScale = 0f;
    }

    /// <summary>
    /// Moves the transform 2000 units up for exactly one frame and then back, so it is not visible
    /// in that frame; both callers run it right after setting a Spine animation.
    /// </summary>
    IEnumerator HideOneFrame(Transform trans)
    {
        trans.Translate(Vector3.up * 2000);
        yield return null;
        trans.Translate(Vector3.down * 2000);
    }

    /// <summary>
    /// Per-frame goal check for the local player only. Once its x reaches goalX, the BGM and timer
    /// stop, the countdown and count items are hidden, the goal camera starts, goal commentary is
    /// added and the result flow begins; isGoaled makes this happen once.
    /// </summary>
    public void CheckGoal()
    {
        if (isStarted == false || isGoaled == true || isRetired == true)
        {
            return;
        }
        float playerX = myPlayer.transform.localPosition.x;
        if (playerX < goalX)
        {
            return;
        }
        SoundManager.StopBgm();
        isGoaled = true;
        timerView.StopTime();
        SetVisibleCountDown(false);
        countItemManager.Hide();
        RaceData data = UserData.GetRaceData();
        StartCoroutine(GoalMoveCamera(myPlayer.targetLane));
        // Chicken races comment on how much time was left; other races comment on the local
        // finishing place.
        if(data.IsFriendChickenBattle()) {

            AddGoalCommentaryChiken();
        } else {

            AddRankCommentary(CommentaryMaster.Condition.GOAL_1ST, myPlayer.rank);
        }
        SoundPlayer.PlaySe(SoundConstants.SE_RACE_FINISH_01_TAKE_2A);
        CallRaceResult();
    }

    /// <summary>
    /// Locks the menu and starts FinishRace, which chooses the result flow by race type.
    /// </summary>
    private void CallRaceResult()
    {
        raceInfoPanel.ChangeToRaceEndState();
        MenuButton.interactable = false;
        gameScene.SetUiRaceEndAnimationState(true);
        StartCoroutine(FinishRace());
    }

    /// <summary>
    /// True once the local player is more than 10 units past the goal, e.g. goalX 400 and x 410.5.
    /// </summary>
    public bool IsGoalRunThrough()
    {
        float playerX = myPlayer.transform.localPosition.x;
        return playerX - goalX > goalRunThroughLength;
    }

    public bool IsShowNextButton()
    {
        return goalEffectManager.isShowNextButton;
    }

    /// <summary>
    /// True when either the goal effect or the time-up view has reached the point where it shows
    /// its next button.
    /// </summary>
    public bool IsShowResultStats()
    {
        return goalEffectManager.isShowNextButton || timeupView.isShowNextButton;
    }

    /// <summary>
    /// Debug override: any positive x replaces the course goal, and the course is set up again.
    /// </summary>
    public void SetDebugGoal(float x)
    {
        debugGoalX = x;
        SetupCourse();
    }

    /// <summary>
    /// Fixes goalX, builds the view rect from VIEW_LEFT to goalX and hands it to the course,
    /// background and race bar; myPlayer must already be set, as InitPlayers does.
    /// </summary>
    protected void SetupCourse()
    {
        goalX = debugGoalX > 0 ? debugGoalX : courseManager.goalX;
        // The width is goalX - 4.1, so the rect's right edge lies exactly on goalX; y starts at
        // -1.82 with height 1.82.
        viewRect = new Rect(VIEW_LEFT, viewBottom, goalX - VIEW_LEFT, -viewBottom);
        courseManager.SetGoalPosition(goalX);
        bgController.Setup(myPlayer.transform, viewRect, laneY[1]);
        raceBar.Setup(players, goalX);
    }

    /// <summary>
    /// メインコースのボスの初期定義攻撃を設定する
    /// </summary>
    protected void SetupBossDefaultAttackId()
    {
        // Runs only in multiplayer, only on the client whose local player id is 1, and only when
        // SetupBoss loaded a boss from BossMaster.
        if (!UserData.GetRaceData().IsMulti())
        {
            return;
        }

        if (myPlayer.id != 1)
        {
            return;
        }

        if (boss == null)
        {
            return;
        }

        bossManager.SetDefaultAttackId();
    }

    /// <summary>
    /// チェックポイントの通過
    /// </summary>
    public void CheckCheckPoint()
    {
        // Adds commentary when the local player enters a later checkpoint block; the condition is
        // PASSAGE_1ST offset by rank - 1, so rank 3 picks the third passage condition. Chicken
        // races skip it.
        if (!isStarted || isGoaled)
        {
            return;
        }
        int block = courseManager.GetCheckPointBlock(myPlayer.transform.localPosition.x);

        // Crossing several blocks in one frame still adds one comment; currentBlock is updated
        // every frame either way.
        if (block > currentBlock)
        {
            RaceData data = UserData.GetRaceData();

            if (!data.IsFriendChickenBattle()) {
                AddCommentary(CommentaryMaster.Condition.PASSAGE_1ST + myPlayer.rank - 1);
            }

        }
        // currentBlock also gates ChikenComment, which waits until it is at least 1.
        currentBlock = block;
    }

    // チキンレースチェックポイントの通過
    public void ChikenComment()
    {
        // Chicken stand-off detection. Each player's block is its truncated x divided by 16. The
        // local counter counts frames spent in its current block; another player's counter counts
        // frames spent in the same block within 3 units of the local player. When both reach 180,
        // commentary names them, numbered GetIndex + 1.
        RaceData data = UserData.GetRaceData();

        if (!data.IsFriendChickenBattle()) {
            return;
        }

        if (currentBlock < 1)
        {
            return;
        }

        if (!isStarted || isGoaled)
        {
            return;
        }

        int playerNo;

        // 1ブロックごとにカウンターを足していく処理;
        List<int> blockCnt = new List<int>();
        float myPlayerPos = 0;
        int myNo = myPlayer.GetIndex();
        // Entering a new block resets that player's counter; for the local player it also clears
        // currentBlockChikenComment.
        foreach (Player player in players)
        {
            float playerPos = player.transform.localPosition.x;
            playerNo = player.GetIndex();

            // 次のブロックに進んだらカウンタをリセット
            int ch = ((int)playerPos / currentBlockChikenSeparate);
            // ch uses the truncated x: x 47.9 gives 47 / 16 = 2.
            if(currentBlockChiken[playerNo] < ch)
            {

                currentBlockChikenWait[playerNo] = 0;
                currentBlockChiken[playerNo] = ch;

                if (player.IsMine())
                {
                    currentBlockChikenComment = false;
                }
            }
            else
            {
                // Only the local player's counter grows in this loop; other counters grow in the
                // next one. myPlayerPos is recorded on frames where the local player stayed in its
                // block.
                if (player.IsMine()) {
                    currentBlockChikenWait[playerNo]++;
                    myPlayerPos = playerPos;
                }
            }
        }
        foreach(Player player in players) {

            if (!player.IsMine()) { 

                playerNo = player.GetIndex();
                if(currentBlockChiken[myNo] == currentBlockChiken[playerNo]) {
                    // Closeness compares the truncated local x with the other player's unrounded
                    // x.
                    if (Math.Abs((int)myPlayerPos - player.transform.localPosition.x) <= currentBlockChikenSeparateMeter) {

                        currentBlockChikenWait[playerNo]++;
                    }
                }
            }
        }
        // Candidates are the local player plus every same-block player whose counter has reached
        // the limit; those players' counters are reset as they are added.
        if (currentBlockChikenWait[myNo] >= blockWaitoCountMax) {
            blockCnt.Add(myNo + 1);
            foreach (Player player in players) {
                playerNo = player.GetIndex();
                if (!player.IsMine())
                {
                    if (currentBlockChiken[myNo] == currentBlockChiken[playerNo])
                    {
                        if (currentBlockChikenWait[playerNo] >= blockWaitoCountMax)
                        {
                            currentBlockChikenWait[playerNo] = 0;
                            blockCnt.Add(playerNo + 1);
                        }
                    }
                }
            }

            // A stand-off needs at least two names. With only the local player listed, its counter
            // is not reset, so it stays at or above the limit and the check repeats next frame.
            if (blockCnt.Count() > 1) {
                // 自分のカウントをリセット
                currentBlockChikenWait[myNo] = 0;

                AddBlockCommentaryChiken(blockCnt);
                currentBlockChikenComment = true;
            }
        }
        blockCnt.Clear();
    }

    // 特定位置でのラストスパート
    public void CheckLastSpurt()
    {
        // Triggers once, when the first-ranked player reaches three quarters of the course, e.g. x
        // 300 with goalX 400: shows the banner, switches the background to last-spurt mode, adds
        // commentary for all race types and sets the BGM pitch to LAST_SPURT_BGM_SPEED.
        if (!isStarted || isGoaled || isLastSpart)
        {
            return;
        }
        float fPos = GetPlayerInfoOnRank(1).transform.localPosition.x;
        if (fPos < goalX * 0.75f)
        {
            return;
        }
        isLastSpart = true;
        bgController.SetLastSpart(true);

        StartCoroutine(ShowLastSpurt());
        AddCommentary(CommentaryMaster.Condition.LAST_SPURT, null, CommentaryMaster.RaceType.ALL);

        float pitch = SettingMaster.Get<float>("LAST_SPURT_BGM_SPEED");
        SoundManager.GetInstance().SetBgmPitch(pitch);
        SoundPlayer.PlaySe(SoundConstants.SE_RACE_LAST_SPURT);
    }

    private IEnumerator ShowLastSpurt()
    {
        lastSpurt.SetActive(true);
        Spine.Unity.SkeletonGraphic animation = lastSpurt.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();
        animation.AnimationState.SetAnimation(1, "normal", false);
        // Resetting the track time makes the banner play from its start every time.
        animation.AnimationState.GetCurrent(1).TrackTime = 0;
        yield return StartCoroutine(
            HideOneFrame(animation.transform)
        );
        yield return new WaitForSeconds(1.5f);
        lastSpurt.SetActive(false);
    }

    /// <summary>
    /// Resets time-limit state for a new race: the border is reloaded on first use, the forced
    /// countdown is unarmed and no threshold counts as crossed.
    /// </summary>
    protected void SetupCountDown()
    {
        countDownStartBorder = 0;
        forcedCountDownTimer = float.NaN;
        forcedCountDownViewNum = 0;
        lastForcedCountDownViewNum = 0;
        lastRemainingTime = 0;
        isCountDown = false;
    }

    /// <summary>
    /// Mode 2 uses the regular time limit; arena and friend battles also run the forced countdown,
    /// so an arena race in mode 2 runs both.
    /// </summary>
    public void CountTime()
    {
        RaceData data = UserData.GetRaceData();
        int mode = data.mode;
        if ((int)mode == 2) {
            CheckTimeLimit();
        }
        if (data.IsArena())
        {
            CheckForcedTimeLimit();
        }
        if (data.IsFriendBattle())
        {
            CheckForcedTimeLimit();
        }
    }

    /// <summary>
    /// Regular limit: adds one commentary per threshold (60, 30, 10 and 5 seconds left) on the
    /// frame it is crossed, shows the countdown animation once the remaining time reaches the
    /// border, and calls TimeUp at 0.
    /// </summary>
    private void CheckTimeLimit()
    {
        if (!enabledTimeLimit) {
            return;
        }
        if (!isStarted || isGoaled)
        {
            return;
        }

        RaceData data = UserData.GetRaceData();

        // The border is loaded lazily from ARENA_COUNTDOWN_BORDER or SINGLE_COUNTDOWN_BORDER.
        if (countDownStartBorder == 0f)
        {
            countDownStartBorder = data.IsArena() ?
                float.Parse(MasterData.GetInstance().settingMaster["ARENA_COUNTDOWN_BORDER"].value) :
                float.Parse(MasterData.GetInstance().settingMaster["SINGLE_COUNTDOWN_BORDER"].value);
        }

        float t = limitTime - timerView.GetTime();
        // Crossing means below the threshold this frame and at or above it in the previous one.
        // Because lastRemainingTime starts at 0, nothing fires on the first frame: with a
        // 45-second limit the 60-second line never fires and the 30-second line fires when it is
        // crossed. The else-if chain adds at most one line per frame.
        if (t < 60f && lastRemainingTime >= 60f)
        {
            AddCommentary(CommentaryMaster.Condition.REMAINING_60SEC, null, CommentaryMaster.RaceType.ALL);
        }
        else if (t < 30f && lastRemainingTime >= 30f)
        {
            AddCommentary(CommentaryMaster.Condition.REMAINING_30SEC, null, CommentaryMaster.RaceType.ALL);
        }
        else if (t < goalRunThroughLength && lastRemainingTime >= goalRunThroughLength)
        {
            AddCommentary(CommentaryMaster.Condition.REMAINING_10SEC, null, CommentaryMaster.RaceType.ALL);
        }
        else if (t < 5f && lastRemainingTime >= 5f)
        {
            if (data.IsFriendChickenBattle()) {
                AddCommentary(CommentaryMaster.Condition.REMAINING_5SEC, null, CommentaryMaster.RaceType.CHICKEN);
            } else {
                AddCommentary(CommentaryMaster.Condition.REMAINING_5SEC, null, CommentaryMaster.RaceType.ALL);
            }
        }

        // Shown once: isCountDown stays true, and UpdateRanking reads it so no forced countdown
        // starts on top of it.
        if (t <= countDownStartBorder &&
            lastRemainingTime > countDownStartBorder &&
            !isCountDown)
        {
            isCountDown = true;
            // SetVisibleCountDown starts the animation at the point matching the border.
            SetVisibleCountDown(true, countDownStartBorder);
        }

        lastRemainingTime = t;

        // A retired player does not trigger time up.
        if (t <= 0f && !isRetired) {
            TimeUp();
        }
    }

    /// <summary>
    /// Forced countdown, armed by UpdateRanking when another player finishes first: counts
    /// forcedCountDownTimer down by frame time and updates the digits, then hides the animator and
    /// calls TimeUp once the timer is at or below 0. TimeUp sets isGoaled, which stops further
    /// calls.
    /// </summary>
    private void CheckForcedTimeLimit()
    {
        if (!enabledTimeLimit) {
            return;
        }
        if (!isStarted || isGoaled)
        {
            return;
        }

        if (!float.IsNaN(forcedCountDownTimer))
        {
            if (forcedCountDownTimer > 0f)
            {
                forcedCountDownTimer -= Time.deltaTime;
                SetVisibleForcedCountDown(forcedCountDownTimer);
            }
            else
            {
                forcedCountDownAnimator.gameObject.SetActive(false);
                TimeUp();
            }
        }
    }

    /// <summary>
    /// Ends the race on time: notifies other clients in online modes, freezes the UI and players,
    /// marks this player's end in the room, re-ranks chicken results, records results for everyone
    /// who had not finished, and shows the time-up view.
    /// </summary>
    private void TimeUp()
    {
        RaceData data = UserData.GetRaceData();
        isTimeUp = true;

        // AllBuffered also stores the call for players who join the room later.
        if (data.IsArena() || data.IsFriendBattle() || data.IsFriendChickenBattle()) {
            RaceScene.GetGameController().view.RPC("TimeUpRPC", PhotonTargets.AllBuffered);
        }
        MenuButton.interactable = false;
        timerView.SetLimitTime(0);
        isGoaled = true;
        SetTranslucentTimer(true);
        SetVisibleCountDown(false);
        gameScene.SetUiRaceEndAnimationState(true);
        tagController.SetActiveTags(false);
        bossManager.Init();

        AddCommentary(CommentaryMaster.Condition.TIME_UP, null, CommentaryMaster.RaceType.ALL);
        countItemManager.Hide();

        // Every player's coroutines are stopped and it is set spinning; when a next racer exists,
        // that racer plays the spin-before animation and the current racer is deactivated from an
        // animation callback.
        foreach (Player player in players)
        {
            player.StopAllCoroutines();
            player.isSpin = true;
            Character racer = player.GetActiveRacer();
            Character nextRacer = player.GetNextRacer();
            if (nextRacer)
            {
                nextRacer.SetAnimation(Character.AnimationType.SPIN_BEFORE);
                racer.SetAnimationCallBack(delegate
                {
                    racer.SetActive(false);
                });
            }
            else
            {
                racer.SetAnimation(Character.AnimationType.SPIN_BEFORE);
            }
        }


        // Sets endPlayer<id> to 1 in the room properties for the local player's id.
        if (data.IsMulti()) {
            ExitGames.Client.Photon.Hashtable raceProperties = (ExitGames.Client.Photon.Hashtable)PhotonNetwork.room.CustomProperties;

            Room room = PhotonNetwork.room;
            ExitGames.Client.Photon.Hashtable t = new ExitGames.Client.Photon.Hashtable();
            t.Add("endPlayer" + GetMyPlayer().id, 1);
            room.SetCustomProperties(t);
        }

        // Chicken ranks are settled before the unfinished players are recorded below.
        if (data.IsFriendChickenBattle()) {
            setResultChiklenInfo();
        }

        // そして表示
        for (int i = 0; i < GetPlayers().Count; i++)
        {
            Player player = GetPlayers()[i];
            // Finished players were already recorded by UpdateRanking with their goal time.
            if (player.isGoaled)
            {                
                // ゴール済みならスキップ
                continue;
            }
            // The arena records unfinished players with rank 0; other modes keep their current
            // running rank. No goal time is passed.
            int rank = (data.IsArena()) ? 0 : player.rank;

            RaceResultData.SetData(player.IsMine(), player.GetIndex() + 1, player.multiName, player.racerList.Select(r => r.info.characterId).ToArray(),
                player.leaderIndex, rank, null, !isRankSet);
        }


        timeupView.gameObject.SetActive(true);
        raceInfoPanel.setTimeUp(true);
        StartCoroutine(timeupView.Show(IsSingle()));

    }

    /// <summary>
    /// Also tells the timer view, so its display matches.
    /// </summary>
    public void SetEnabledTimeLimit(bool enabled)
    {
        enabledTimeLimit = enabled;
        timerView.SetEnabledLimit(enabled);
    }

    public bool GetEnabledTimeLimit()
    {
        return enabledTimeLimit;
    }

    /// <summary>
    /// Stores the limit used by CheckTimeLimit and shows it in the timer view.
    /// </summary>
    public void SetLimitTime(float limitTime)
    {
        this.limitTime = limitTime;
        timerView.SetLimitTime(limitTime);
    }

    public void ForcedSetTimer(float time)
    {
        timerView.ForcedSetTime(time);
    }


    /// <summary>
    /// Shows either the judge text or the timer text, never both.
    /// </summary>
    public void SetJudgeText(bool flag)
    {
        judgeText.gameObject.SetActive(flag);
        timerText.gameObject.SetActive(!flag);
    }

    /// <summary>
    /// タイマーの半透明処理
    /// </summary>
    /// <param name="forcedOn">trueで半透明にしない</param>
    public void SetTranslucentTimer(bool forcedOn = false)
    {
        // forcedOn true keeps the timer opaque; otherwise it turns translucent while the local
        // player's target lane is 0.
        if (forcedOn)
        {
            timerView.SetTranslucent(false);
        }
        else
        {
            timerView.SetTranslucent(myPlayer.targetLane == 0);
        }
    }

    protected void SetVisibleCountDown(bool b, float countTime = 0)
    {
        countDownAnimator.gameObject.SetActive(b);
        if (b)
        {
            // Starts the CountDown state at normalized time 1 - countTime / 3: 3 seconds starts at
            // 0, 1.5 at 0.5, and 0 at the end.
            countDownAnimator.Play("CountDown", 0, 1f - countTime / 3);
        }
    }

    protected void SetVisibleForcedCountDown(float countTime = 0)
    {
        // Rounds up, so 27.3 seconds shows 28; at 0 it returns without changing the digits.
        forcedCountDownViewNum = Mathf.CeilToInt(countTime);

        if (forcedCountDownViewNum == 0) {
            return;
        }

        // 28 splits into tens 2 and ones 8; the tens image is disabled when its digit is 0, so 7
        // shows as a single digit.
        int forcedCountDownLEFT = (int)forcedCountDownViewNum / 10;
        int forcedCountDownRIGHT = (int)forcedCountDownViewNum % 10;

        forcedCountLeftImage.sprite = countDownImages[forcedCountDownLEFT];
        forcedCountRightImage.sprite = countDownImages[forcedCountDownRIGHT];

        forcedCountLeftImage.enabled = forcedCountDownLEFT != 0;

        // The pulse animation restarts only when the shown number changes, which happens once per
        // second.
        if(lastForcedCountDownViewNum != forcedCountDownViewNum) {
            lastForcedCountDownViewNum = forcedCountDownViewNum;
            forcedCountDownAnimator.Play("CountDown", 0, 0f);
		}
    }

    /// <summary>
    /// The warning shows while the local active racer has stamina below 10% of its maximum (below
    /// 20 for a maximum of 200), and only between the start and the goal.
    /// </summary>
    private void CheckStamina()
    {
        bool flag = false;
        if (myPlayer != null && isStarted && !isGoaled)
        {
            Character character = myPlayer.GetActiveRacer();
            if (character != null)
            {
                flag = character.stamina < (character.staminaMax * 0.1f);
            }
        }
        // SetActive is called only when the state changes.
        if (flag != warningScreen.activeSelf)
        {
            warningScreen.SetActive(flag);
        }
    }

    /// <summary>
    /// Sets up playerMax players: id 1 is the local PLAYER, ids 2 to 4 are CPUs taking leader index
    /// and item from enemies[id - 2]. Lanes are shuffled, except when the scenario allows starting.
    /// Each player gets fresh racers, a rank equal to its id, zero speed and x -13.
    /// </summary>
    protected void InitPlayers()
    {
        int[] lanes = { 0, 1, 2, 3 }; // 初期レーン
        // Swapping the first two entries gives player 1 lane 1 and player 2 lane 0.
        if (gameScene.RaceScenario.GetCanStart())
        {
            // プレイヤーを 2 番目のレーンにする
            int t = lanes[0];
            lanes[0] = lanes[1];
            lanes[1] = t;
        }
        else
        {
            Utility.Shuffle(lanes);
        }
        for (int i = 0; i < playerMax; i++)
        {
            Player player = players[i];
            player.id = i + 1;
            player.type = i == 0 ? Player.ControlType.PLAYER : Player.ControlType.CPU;
            if (player.type == Player.ControlType.CPU)
            {
                // Player id 2 uses enemies[0] and id 4 uses enemies[2].
                TeamData teamData = UserData.GetRaceData().enemies[player.id - 2];
                player.leaderIndex = teamData.leaderIndex;
                player.itemId = teamData.itemId;
            }
            // Old racer objects are destroyed before new ones are created under the player.
            ClearRacers(player);
            player.lane = lanes[i];
            player.speed = 0f;
            player.rank = i + 1;
            player.racerList = CreateRacers(player);
            player.InitState();
            player.SetActiveIndex(0);
            Utility.SetLocalPositionX(player.transform, initialPlayerX);
        }
        myPlayer = players[0];
        TeamData data = PlayerData.GetSelectTeamData();
        // The second tutorial run uses leader index 0 instead of the selected team's leader.
        if (UserData.GetRaceData().IsTutorialSecondTime())
        {
            myPlayer.leaderIndex = 0;
        }
        else
        {
            myPlayer.leaderIndex = data.leaderIndex;
        }
        myPlayer.itemId = UserData.GetRaceData().myItemId;
    }

    protected void ClearPlayers()
    {
        foreach (Player player in players)
        {
            ClearRacers(player);
        }
    }

    /// <summary>
    /// Creates racerMax racers, indexes 0 to 2, in order; an AI is attached only when the scenario
    /// does not allow starting.
    /// </summary>
    private List<Character> CreateRacers(Player player)
    {
        List<Character> racerList = new List<Character>();
        for (int i = 0; i < racerMax; i++)
        {
            CharacterData racerInfo = CreateRacerInfo(i, player);
            Character racer = SetupRacer(racerInfo, player.transform, i);
            if (!gameScene.RaceScenario.GetCanStart())
            {
                SetEnemyAi(racer);
            }
            racerList.Add(racer);
        }
        return racerList;
    }

    /// <summary>
    /// Chooses an AI. The local player gets the player AI when autoLevel is above 0, with skill,
    /// racer change, dash, item and start-dash use switched off in semi-auto. CPUs get the partner
    /// AI in the arena and their own EnemyMaster otherwise. Every other case leaves enemyAi null,
    /// replacing any earlier AI.
    /// </summary>
    protected void SetEnemyAi(Character character)
    {
        Player player = character.player;
        EnemyAi enemyAi = null;
        if (player.IsMine())
        {
            SaveData saveData = SaveData.GetInstance();
            if (saveData.autoLevel > 0)
            {
                // プレイヤー自身のAI設定値
                PartnerAiMaster playerAi = new PartnerAiMaster(
                    MasterData.GetInstance().partnerAiMaster[PartnerAiMaster.ID_PLAYER_AI]);
                if (saveData.autoLevel == SaveData.ASSIST_SEMIAUTO) {

                    playerAi.aiSkill = 0;
                    playerAi.aiChangeChara = 0;
                    playerAi.aiDash = 0;
                    playerAi.aiUseItem = 0;
                    playerAi.aiStartDash = 0;
                }
                enemyAi = new EnemyAi(character, playerAi);
            }
        }
        else if (player.type == Player.ControlType.CPU)
        {
            if (UserData.GetRaceData().IsArena())
            {
                PartnerAiMaster partnerAi =
                    MasterData.GetInstance().partnerAiMaster[PartnerAiMaster.ID_PARTNER_AI];
                enemyAi = new EnemyAi(character, partnerAi);
            }
            else
            {
                enemyAi = new EnemyAi(character, character.info.master as EnemyMaster);
            }
        }
        character.enemyAi = enemyAi;
    }

    /// <summary>
    /// Reapplies SetEnemyAi to the local racers, skipping it when the scenario allows starting, as
    /// CreateRacers does.
    /// </summary>
    public void ResetPlayerAi()
    {
        if (gameScene.RaceScenario.GetCanStart())
        {
            return;
        }

        foreach (Character racer in myPlayer.racerList)
        {
            SetEnemyAi(racer);
        }
    }

    /// <summary>
    /// Builds one racer's stats for a player slot. The local PLAYER takes them from the arena or
    /// friend start response, the selected team, or tutorial master tables in the second tutorial
    /// run; CPUs in single races take them from enemies[id - 2]. Non-local players in arena and
    /// friend races are then overwritten from the server response when one matches.
    /// </summary>
    protected CharacterData CreateRacerInfo(int index, Player player)
    {
        RaceData data = UserData.GetRaceData();

        CharacterData character = new CharacterData();
        character.player = player;

        bool isNormalStage = true;
        if (UserData.GetRaceData().IsTutorialSecondTime())
        {
            isNormalStage = false;
        }

        if (player.type == Player.ControlType.PLAYER && player.IsMine())
        {
            if (isNormalStage)
            {
                CharacterData data2;
                if (UserData.GetRaceData().IsArena())
                {
                    ArenaStartResponse response2 = ArenaData.GetInstance().response;
                    QuestStartResponse.UnitData unit = response2.unit;
                    // Racer indexes 0, 1 and 2 map to character1, character2 and character3; any
                    // other index falls to character3.
                    CharacterResponseData character1 = (index == 0) ? unit.character1 : ((index == 1) ? unit.character2 : unit.character3);
                    data2 = new CharacterData(character1)
                    {
                        master = CharacterMaster.Get(StringUtil.ToInt(character1.master_character_id))
                    };
                }
                else if (UserData.GetRaceData().IsFriendBattle() || UserData.GetRaceData().IsFriendChickenBattle())
                {
                    FriendRaceStartResponse response = FriendRaceData.GetData().response;
                    QuestStartResponse.UnitData unit = response.unit;
                    CharacterResponseData character1 = (index == 0) ? unit.character1 : ((index == 1) ? unit.character2 : unit.character3);
                    data2 = new CharacterData(character1)
                    {
                        master = CharacterMaster.Get(StringUtil.ToInt(character1.master_character_id))
                    };
                }
                else
                {
                    data2 = PlayerData.GetSelectTeamData().characterList[index];
                }
                character.id = data2.id;
                character.characterId = data2.GetAppearanceId();
                character.level = data2.level;
                character.speedMax = data2.speedMax;
                character.staminaMax = data2.staminaMax;
                //専用レベルアップボーナス考慮
                character.speedMax += data2.plusSpeed;
                // plusSpeed and plusStamina are added on top of the base maximums.
                character.staminaMax += data2.plusStamina;

                character.skill = data2.skill;
                character.skillLevel = data2.skillLevel;
                character.boostPlus = data2.boostPlus;
                character.weightType = data2.weightType;
                character.dash = data2.dash;
                character.master = data2.master;
            }
            else
            {
                CharacterData teamCharacter = PlayerData.GetSelectTeamData().characterList[index];

                // The tutorial tables are indexed by racer index, so entries 0 to 2 must exist.
                System.Collections.Generic.Dictionary<int, TutorialCharacterMaster> tutorailCharaMst = MasterData.GetInstance().tutorialCharacterMaster;
                character.id = tutorailCharaMst[index].id;
                character.characterId = tutorailCharaMst[index].characterId;
                character.level = 1;
                character.speedMax = tutorailCharaMst[index].speed;
                character.staminaMax = tutorailCharaMst[index].stamina;

                character.skillLevel = 1;
                character.boostPlus = 0;
                character.weightType = tutorailCharaMst[index].weight;

                System.Collections.Generic.Dictionary<int, TutorialSkillMaster> tutorailSkillMst = MasterData.GetInstance().tutorialSkillMaster;
                // The tutorial skill is assembled field by field: five effect ids, types and SE
                // entries, five rows of three params, two targets and a wait time.
                SkillMaster skillmst = new SkillMaster();
                skillmst.id = tutorailSkillMst[index].id.ToString();
                skillmst.animationType = tutorailSkillMst[index].animationId;

                skillmst.effectId.Add(tutorailSkillMst[index].effectId1);
                skillmst.effectId.Add(tutorailSkillMst[index].effectId2);
                skillmst.effectId.Add(tutorailSkillMst[index].effectId3);
                skillmst.effectId.Add(tutorailSkillMst[index].effectId4);
                skillmst.effectId.Add(tutorailSkillMst[index].effectId5);

                skillmst.type.Add(tutorailSkillMst[index].effect1Type);
                skillmst.type.Add(tutorailSkillMst[index].effect2Type);
                skillmst.type.Add(tutorailSkillMst[index].effect3Type);
                skillmst.type.Add(tutorailSkillMst[index].effect4Type);
                skillmst.type.Add(tutorailSkillMst[index].effect5Type);

                //param[5][3]　二次元配列なので、スキル効果数テキストから作る動的のを
                skillmst.param.Add(new List<float>(3));
                // One list of three values per effect, filled row by row below.
                skillmst.param.Add(new List<float>(3));
                skillmst.param.Add(new List<float>(3));
                skillmst.param.Add(new List<float>(3));
                skillmst.param.Add(new List<float>(3));

                skillmst.param[0].Add(tutorailSkillMst[index].effect1Value1);
                skillmst.param[0].Add(tutorailSkillMst[index].effect1Value2);
                skillmst.param[0].Add(tutorailSkillMst[index].effect1Value3);
                skillmst.param[1].Add(tutorailSkillMst[index].effect2Value1);
                skillmst.param[1].Add(tutorailSkillMst[index].effect2Value2);
                skillmst.param[1].Add(tutorailSkillMst[index].effect2Value3);
                skillmst.param[2].Add(tutorailSkillMst[index].effect3Value1);
                skillmst.param[2].Add(tutorailSkillMst[index].effect3Value2);
                skillmst.param[2].Add(tutorailSkillMst[index].effect3Value3);
                skillmst.param[3].Add(tutorailSkillMst[index].effect4Value1);
                skillmst.param[3].Add(tutorailSkillMst[index].effect4Value2);
                skillmst.param[3].Add(tutorailSkillMst[index].effect4Value3);
                skillmst.param[4].Add(tutorailSkillMst[index].effect5Value1);
                skillmst.param[4].Add(tutorailSkillMst[index].effect5Value2);
                skillmst.param[4].Add(tutorailSkillMst[index].effect5Value3);

                skillmst.targetChara.Add(tutorailSkillMst[index].target1);
                skillmst.targetChara.Add(tutorailSkillMst[index].target2);
                skillmst.waitTime = tutorailSkillMst[index].waitTime;
                skillmst.chargeTime = 0;

                skillmst.se.Add(tutorailSkillMst[index].se1);
                skillmst.se.Add(tutorailSkillMst[index].se2);
                skillmst.se.Add(tutorailSkillMst[index].se3);
                skillmst.se.Add(tutorailSkillMst[index].se4);
                skillmst.se.Add(tutorailSkillMst[index].se5);

                character.skill = skillmst;

                // A master built only from the tutorial row's attribute, stamina, speed, dash and
                // leader skill.
                CharacterMaster charamst = new CharacterMaster();
                charamst.attribute = tutorailCharaMst[index].attribute;
                charamst.staminaMax = tutorailCharaMst[index].stamina;
                charamst.speedMax = tutorailCharaMst[index].speed;
                charamst.dash = tutorailCharaMst[index].dash;

                System.Collections.Generic.Dictionary<int, TutorialLeaderSkillMaster> tutorailLeaderMst = MasterData.GetInstance().tutorialLeaderSkillMaster;
                LeaderSkillMaster leadermst = new LeaderSkillMaster();
                leadermst.id = tutorailLeaderMst[index].id;
                leadermst.kind = tutorailLeaderMst[index].kind;

                leadermst.condition.Add(tutorailLeaderMst[index].condition1);
                leadermst.condition.Add(tutorailLeaderMst[index].condition2);

                leadermst.conditionValue.Add(tutorailLeaderMst[index].conditionValue1);
                leadermst.conditionValue.Add(tutorailLeaderMst[index].conditionValue2);
                leadermst.target = tutorailLeaderMst[index].target;
                leadermst.effectValue = tutorailLeaderMst[index].effectValue;

                charamst.leaderSkill = leadermst;

                character.master = charamst;

                // The dash value comes from the tutorial row through that master.
                character.dash = charamst.dash;
            }
        }
        else if (player.type == Player.ControlType.CPU && data.IsSingle())
        {
            // Same enemies[id - 2] mapping as InitPlayers.
            CharacterData enemyCharacter = UserData.GetRaceData().enemies[player.id - 2].characterList[index];
            character.id = enemyCharacter.id;
            character.characterId = enemyCharacter.characterId;
            character.level = enemyCharacter.level;
            character.speedMax = enemyCharacter.speedMax;
            character.staminaMax = enemyCharacter.staminaMax;

            character.skill = enemyCharacter.skill;
            character.skillLevel = enemyCharacter.skillLevel;
            character.master = enemyCharacter.master;
            character.weightType = enemyCharacter.weightType;
            character.dash = enemyCharacter.master.dash;
        }

        // アリーナ対戦相手は毎回違う情報が入ってくるので分岐
        if (UserData.GetRaceData().IsArena() && !player.IsMine())
        {
            // Arena opponents: the partner uses the partner's unit, otherwise odd ids use
            // opponent1 and even ids opponent2.
            ArenaStartResponse response = ArenaData.GetInstance().response;
            UnitListResponse.UnitData unit = (player.IsPartner()) ?
                response.partner.unit : ((player.id % 2 == 1) ? response.opponent1.unit : response.opponent2.unit);
            CharacterResponseData character1 = (index == 0) ? unit.character1 : ((index == 1) ? unit.character2 : unit.character3);
            CharacterData charadata = new CharacterData(character1);
            charadata.master = CharacterMaster.Get(StringUtil.ToInt(character1.master_character_id));

            character.id = charadata.id;
            character.characterId = charadata.GetAppearanceId();
            character.level = charadata.level;
            character.speedMax = charadata.speedMax;
            character.staminaMax = charadata.staminaMax;
            character.skill = charadata.skill;
            character.skillLevel = charadata.skillLevel;
            character.master = charadata.master;
            character.boostPlus = charadata.boostPlus;
            character.weightType = charadata.weightType;
            character.dash = charadata.dash;
            character.speedMax += charadata.plusSpeed;
            character.staminaMax += charadata.plusStamina;
        }

        //フレンド対戦相手は周回ごとに違う情報が入る
        if (UserData.GetRaceData().IsFriendBattle() || UserData.GetRaceData().IsFriendChickenBattle()) {

            if (!player.IsMine()) {

                FriendRaceStartResponse response = FriendRaceData.GetData().response;
                UnitListResponse.UnitData unit = null;
                string userId = string.Empty;

                // The room stores each player's user id under userId_<id>; the opponent whose
                // profile id matches provides the unit and dash_time. Without a match, nothing
                // from the response is copied.
                userId = (string)PhotonNetwork.room.CustomProperties["userId_" + player.id];

                if (response.opponent1 != null && response.opponent1.profile.id == userId) {
                    unit = response.opponent1.unit;
                    character.friendStartDashRate = response.opponent1.profile.dash_time;
                }
                if (response.opponent2 != null && response.opponent2.profile.id == userId) {
                    unit = response.opponent2.unit;
                    character.friendStartDashRate = response.opponent2.profile.dash_time;
                }
                if (response.opponent3 != null && response.opponent3.profile.id == userId) {
                    unit = response.opponent3.unit;
                    character.friendStartDashRate = response.opponent3.profile.dash_time;
                }
                if (unit != null) {

                    CharacterResponseData characterData = (index == 0) ? unit.character1 : ((index == 1) ? unit.character2 : unit.character3);
                    CharacterData charaData = new CharacterData(characterData);
                    charaData.master = CharacterMaster.Get(StringUtil.ToInt(characterData.master_character_id));

                    character.id = charaData.id;
                    character.characterId = charaData.GetAppearanceId();
                    character.level = charaData.level;
                    character.speedMax = charaData.speedMax;
                    character.staminaMax = charaData.staminaMax;
                    character.skill = charaData.skill;
                    character.skillLevel = charaData.skillLevel;
                    character.boostPlus = charaData.boostPlus;
                    character.master = charaData.master;
                    character.weightType = charaData.weightType;
                    character.dash = charaData.dash;
                    character.speedMax += charaData.plusSpeed;
                    character.staminaMax += charaData.plusStamina;
                }
            }
        }

        // Every racer gets a fresh DebugInfo.
        character.debug = new DebugInfo();

        return character;
    }


    /// <summary>
    /// Only PLAYER-controlled players get a LeaderSkill component, initialised from the racer at
    /// leaderIndex.
    /// </summary>
    protected void SetupLeaderSkill()
    {
        for (int i = 0; i < GetPlayers().Count; i++)
        {
            Player player = GetPlayers()[i];
            if (player.type == Player.ControlType.PLAYER)
            {
                Race.LeaderSkill leaderSkill = player.gameObject.AddComponent<Race.LeaderSkill>();
                leaderSkill.Init(player.racerList[player.leaderIndex]);
                player.leaderSkill = leaderSkill;
            }
        }
    }

    /// <summary>
    /// Adds float.MaxValue stamina to every racer of every player, flagged as automatic recovery.
    /// </summary>
    protected void RecoverStaminaAllRacer()
    {
        var players = GetPlayers();
        for (var j = 0; j < players.Count; j++)
        {
            var list = players[j].racerList;
            for (var i = 0; i < list.Count; i++)
            {
                list[i].AddStamina(float.MaxValue, isAutoRecover: true);
            }
        }
    }

    /// <summary>
    /// 入場演出
    /// </summary>
    private IEnumerator EnterPlayers()
    {
        // Entrance: shows the battle tips once (area 1, stage 7, until the flag is saved), plays
        // the entry SE, sends the local player in first, waits PLAYER_APPEAR_INTERVAL, then sends
        // the others lane by lane 0.3 seconds apart, and finally waits for every entrance
        // coroutine.
        RaceData raceData = UserData.GetRaceData();
        SaveData saveData = SaveData.GetInstance();

        if (raceData.areaNum == 1 && raceData.stageNum == 7 && !saveData.isBattleTipsFlag) {
            bool isDoneBattleTips = false;
            TutorialScreen.Instance.OpenTips(Tips.Timing.Battle, () => {
                saveData.isBattleTipsFlag = true;
                saveData.Save();
                isDoneBattleTips = true;
            });
            // Waits each frame until the tips callback has saved the flag.
            while (!isDoneBattleTips) {
                yield return null;
            }
        }

        SoundPlayer.PlaySe(SoundConstants.SE_RACE_ENTER);
        // Indexed by lane; the local player's slot stays null, so yielding it waits a single
        // frame.
        Coroutine[] coroutines = new Coroutine[players.Count];

        StartCoroutine(EnterPlayer(GetMyPlayer()));
        yield return new WaitForSeconds(SettingMaster.Get<float>("PLAYER_APPEAR_INTERVAL"));

        for (int i = 0; i < players.Count; i++)
        {
            if (GetPlayerOnLane(i).IsMine())
                continue;
            coroutines[i] = StartCoroutine(EnterPlayer(GetPlayerOnLane(i)));
            yield return new WaitForSeconds(0.3f);
        }

        // Waits for each lane's entrance in turn.
        foreach (Coroutine coroutine in coroutines)
            yield return coroutine;
    }

    /// <summary>
    /// Slides a player from its start x to 0 over one second of level time while dashing, then
    /// snaps to 0. The local racer then plays its skill animation with the tag hop before standing;
    /// others stand at once.
    /// </summary>
    private IEnumerator EnterPlayer(Player player)
    {
        Character racer = player.GetActiveRacer();
        racer.SetAnimation(Character.AnimationType.DASH);

        Vector3 start = player.transform.localPosition;
        Vector3 end = new Vector3(0f, start.y, start.z);
        float startTime = Time.timeSinceLevelLoad;
        float t = 0f;
        while (t <= 1f)
        {
            player.transform.localPosition = Vector3.Lerp(start, end, t);
            yield return null;
            t = (Time.timeSinceLevelLoad - startTime) / 1f;
        }
        player.transform.localPosition = end;
        if (player.IsMine())
        {
            float waitTime = racer.GetAnimationTime(Character.AnimationType.SKILL);
            racer.SetAnimation(Character.AnimationType.SKILL);
            tagController.PlayHopAnimation();
            yield return new WaitForSeconds(waitTime);
            racer.SetAnimation(Character.AnimationType.STAY);
        }
        else
        {
            racer.SetAnimation(Character.AnimationType.STAY);
        }
    }

    /// <summary>
    /// First player on the lane, or null when none is there.
    /// </summary>
    private Player GetPlayerOnLane(int lane)
    {
        foreach (Player player in players)
        {
            if (player.lane == lane)
            {
                return player;
            }
        }
        return null;
    }

    public List<Player> GetPlayers()
    {
        return players;
    }

    /// <summary>
    /// Linear search by id; null when no player has it.
    /// </summary>
    public Player GetPlayer(int id)
    {
        foreach (Player player in players)
        {
            if (player.id == id)
            {
                return player;
            }
        }
        return null;
    }

    public Player GetMyPlayer()
    {
        return myPlayer;
    }

    /// <summary>
    /// Replaces the list with a copy sorted by id, so index id - 1 finds a player.
    /// </summary>
    public void SortPlayer()
    {
        List<Player> list = players.OrderBy(p => p.id).ToList();
        players = list;
    }

    public GameObject CreateLaneSkillEffect()
    {
        return Utility.CreateGameObject(laneSkillEffectPrefab, laneSkillEffectTransform);
    }

    /// <summary>
    /// Assigns finishing places to players past goalX, syncs goal times in online modes, then ranks
    /// the others by x. Does nothing before the start, after the timer passes the limit, or once
    /// every player has finished.
    /// </summary>
    private void UpdateRanking()
    {
        if (!isStarted || GetRaceTime() > timerView.GetLimitTime() || (goaledPlayerCount >= players.Count)) {
            return;
        }
        RaceData data = UserData.GetRaceData();

        foreach (Player player in players) {

            // Each player is handled once here: isGoaled is set below and counted in
            // goaledPlayerCount.
            if (goalX < player.transform.localPosition.x && !player.isGoaled) {

                // ゴール順位決定
                if (!player.isGoaled) {
                    // Places follow list order when detected in the same frame: two players
                    // crossing together are ranked by their position in players.
                    player.rank = ranking;
                    ranking ++;
                }

                // Commentary when another player finishes first.
                if (!player.IsMine() && player.rank == 1) {
                    AddPlayerCommentary(CommentaryMaster.Condition.GOAL_ENEMY, player);

                }
                player.isGoaled = true;
                goaledPlayerCount++;

                float goalTime = GetRaceTime();

                // 結果表示中でなければ結果を記録
                if (!IsShowNextButton()) {
                    // While a result screen shows its next button, results are no longer written.
                    RaceResultData.SetData(player.IsMine(), player.GetIndex() + 1, player.multiName, player.racerList.Select(r => r.info.characterId).ToArray(),
                    player.leaderIndex, player.rank, goalTime, !isRankSet);
                }


                // Arena: when another player finishes first and no countdown is running, a forced
                // countdown of ARENA_FORCED_COUNTDOWN seconds starts if more time than that
                // remains or the stage mode is 1.
                if (data.IsArena())
                {
                    float arenaForcedCountdown = float.Parse(MasterData.GetInstance().settingMaster["ARENA_FORCED_COUNTDOWN"].value);
                    // 1位のやつがゴールして残り時間が多い場合残り秒数カウントダウン
                    if (player.rank == 1 && !isCountDown)
                    {
                        if(timerView.GetLimitTime() - timerView.GetTime() > arenaForcedCountdown || StringUtil.ToInt(ArenaData.GetInstance().response.stage.mode) == 1) {

                            if (!player.IsMine()) {
                                forcedCountDownAnimator.gameObject.SetActive(true);
                                forcedCountDownTimer = arenaForcedCountdown;
                                isCountDown = true;
                            }
                        }
                    }
                }
                // Friend battle: the same rule with FRIEND_FORCED_COUNTDOWN, without the stage
                // mode case.
                if (data.IsFriendBattle())
                {
                    float friendForcedCountdown = float.Parse(MasterData.GetInstance().settingMaster["FRIEND_FORCED_COUNTDOWN"].value);
                    if (player.rank == 1 && !isCountDown)
                    {
                        if (timerView.GetLimitTime() - timerView.GetTime() > friendForcedCountdown && !player.IsMine())
                        {
                        forcedCountDownAnimator.gameObject.SetActive(true);
                            forcedCountDownTimer = friendForcedCountdown;
                        isCountDown = true;
                    }
                }
                }

                // Online goal-time sync through room properties. The first client to see another
                // player finish writes subGoalTime<id> while it still holds float.MaxValue. The
                // local player's own finish writes goalTime<id> as that observed time when
                // present, else its own time; endPlayer<id> is set in both cases. The subGoalTime
                // keys are read with a direct float cast, so the room must already hold a float
                // under each.
                if (data.IsFriendBattle() || data.IsFriendChickenBattle() || data.IsArena()) {

                    float archeTimer = 0f;

                    // ゴールした人の経過時間記録
                    if (player.IsMine()) {

                        archeTimer = (float)PhotonNetwork.room.CustomProperties["subGoalTime" + player.id];

                        if (archeTimer == float.MaxValue) {

                            Room room = PhotonNetwork.room;
                            ExitGames.Client.Photon.Hashtable raceProperties = new ExitGames.Client.Photon.Hashtable();
                            raceProperties.Add("endPlayer" + player.id, 1);
                            raceProperties.Add("goalTime" + player.id, goalTime);
                            room.SetCustomProperties(raceProperties);
                        } else {
                            Room room = PhotonNetwork.room;
                            ExitGames.Client.Photon.Hashtable raceProperties = new ExitGames.Client.Photon.Hashtable();
                            raceProperties.Add("endPlayer" + player.id, 1);
                            raceProperties.Add("goalTime" + player.id, archeTimer);
                            room.SetCustomProperties(raceProperties);
                        }


                    } else { 

                        if ((float)PhotonNetwork.room.CustomProperties["subGoalTime" + player.id] == float.MaxValue) {

                            Room room = PhotonNetwork.room;
                            ExitGames.Client.Photon.Hashtable t = new ExitGames.Client.Photon.Hashtable();
                            t.Add("endPlayer" + player.id, 1);
                            t.Add("subGoalTime" + player.id, goalTime);
                            room.SetCustomProperties(t);
                        }
                    }
                }

                // Local finish: the timer turns opaque, any forced countdown is hidden, and the
                // goal time goes into the statistics.
                if (player.IsMine()) {
                    SetTranslucentTimer(true);
                    forcedCountDownAnimator.gameObject.SetActive(false);
                    data.stat.seconds = goalTime;
                }
            }
        }


        // Finished players keep their places and the rest are ranked after them: with one player
        // finished, the leader by x among the others gets 2.
        List<Player> list = players.Where(p => !p.isGoaled).ToList();
        int rank = players.Count - list.Count + 1;
        int oldMyPlayerRank = myPlayer.rank;
        // Ties on x are broken by id, then by a random Guid, which matters only when ids repeat.
        List<Player> reset = list.OrderByDescending(p => p.transform.position.x).ThenBy(p => p.id).ThenBy(i => Guid.NewGuid()).ToList();
        reset.ForEach(p =>
        {
            p.rank = rank;
            rank++;
        }
        );

        // ボスに順位を送る
        if (list.Count > 0)
        {
            // The leader among unfinished players goes to the boss manager.
            bossManager.SetTopPlayer(reset[0]);
        }

        // Rank-change commentary waits until the start-dash window has passed; a drop is not
        // repeated when the last line was already RANK_DOWN.
        if (timerView.GetTime() > START_DASH_THRESHOLD + myPlayer.GetLeaderSkillEffectValue(myPlayer.GetActiveRacer().index, LeaderSkillMaster.EffectType.START_DASH_EASING)) {
            int newMyPlayerRank = myPlayer.rank;
            if (data.IsFriendChickenBattle()) {
                if (newMyPlayerRank < oldMyPlayerRank) {
                    if (newMyPlayerRank == 1) {
                        AddCommentary(CommentaryMaster.Condition.RANK_1ST, null, CommentaryMaster.RaceType.CHICKEN);
                    } else {
                        AddCommentary(CommentaryMaster.Condition.RANK_UP, null, CommentaryMaster.RaceType.CHICKEN);
                    }
                } else if (newMyPlayerRank > oldMyPlayerRank 
                    && commentary.LastAddCondition != CommentaryMaster.Condition.RANK_DOWN){ 

                    // Chicken races use the CHICKEN commentary type for the same three cases.
                    AddCommentary(CommentaryMaster.Condition.RANK_DOWN, null, CommentaryMaster.RaceType.CHICKEN);
                }
            } else { 
                if (newMyPlayerRank < oldMyPlayerRank) {
                    if (newMyPlayerRank == 1) {
                        AddCommentary(CommentaryMaster.Condition.RANK_1ST);
                    } else {
                        AddCommentary(CommentaryMaster.Condition.RANK_UP);
                    }
                } else if (newMyPlayerRank > oldMyPlayerRank 
                    && commentary.LastAddCondition != CommentaryMaster.Condition.RANK_DOWN)	{

                    AddCommentary(CommentaryMaster.Condition.RANK_DOWN);
                }
            }
        }


    }

    /// <summary>
    /// First player holding the rank, or null.
    /// </summary>
    public Player GetPlayerInfoOnRank(int rank)
    {
        Player resultPlayer = players.Where(p => p.rank == rank).FirstOrDefault();
        return resultPlayer;
    }

    public List<Player> GetOtherPlayersAll(int fromId)
    {
        List<Player> list = players.Where(p => p.id != fromId).ToList();
        return list;
    }

    /// <summary>
    /// Lower rank numbers are ahead, so this returns the players placed better than rank;
    /// GetBehindPlayers returns those placed worse.
    /// </summary>
    public List<Player> GetAheadPlayers(int rank)
    {
        List<Player> list = players.Where(p => p.rank < rank).ToList();
        return list;
    }

    public List<Player> GetBehindPlayers(int rank)
    {
        List<Player> list = players.Where(p => p.rank > rank).ToList();
        return list;
    }

    // アリーナ時専用
    public Player GetTeamPlayer(Player fromPlayer)
    {
        // Arena only. The partner maps to the local player; otherwise ids pair as 1 with 2 and 3
        // with 4, found at list index id - 1, so the list must be ordered by id.
        if (!UserData.GetRaceData().IsArena()) {
            return null;
        }

        if (myPartner != null && fromPlayer == myPartner) {
            return myPlayer;
        }

        int partnerId = fromPlayer.id % 2 == 0 ? fromPlayer.id - 1 : fromPlayer.id + 1; 
        if (players.Count > partnerId - 1) {
            return players[partnerId - 1];
        }

        return null;
    }

    public List<Player> GetPlayersOnAttribute(Attribute.AttributeId attributeId)
    {
        // Compares the active racer's attribute with the id as integers.
        List<Player> list = players.Where(p => (int)p.GetActiveRacerInfo().master.attribute == (int)attributeId).ToList();
        return list;
    }

    public List<Player> GetSameLanePlayers(int fromLane)
    {
        List<Player> list = players.Where(p => p.lane == fromLane).ToList();
        return list;
    }

    /// <summary>
    /// タップした位置からレーン変更の判定用
    /// </summary>
    /// <param name="y"></param>
    protected int GetTapLaneDirection(float y)
    {
        // A tap more than 80 above the player returns 1, more than 40 below returns -1, otherwise
        // 0: with the player at y 100, 190 gives 1 and 50 gives -1.
        float yCen = myPlayer.transform.position.y;
        if (y > yCen + 80)
        {
            return 1;
        }
        if (y < yCen - 40)
        {
            return -1;
        }
        return 0;
    }

    // 回って立ち上がる際のため
    public void SetSpinCursor(Player player)
    {
        // GetPlayerIndex is 1-based, so the views get index - 1; the side tag animation plays only
        // while spinning.
        int index = GetPlayerIndex(player);
        if (player.isSpin) {    
            tagController.PlaySideTagAnimation(index - 1);
        }
        rankerView.PlaySpinAnimation(index - 1, player.isSpin);
        raceBar.PlaySpinAnimation(index - 1, player.isSpin);
    }

    public int GetMyPlayerRankerViewRank()
    {
        return rankerView.GetRankerRank(myPlayer.id);
    }

    // フレンドレースが個別で作られるプレイヤー
    public int GetPlayerIndex(Player player)
    {
        // Friend races number players by their 1-based position in the list, returning 0 when not
        // found; other modes use the id.
        if (UserData.GetRaceData().IsFriend()) {
            for (int i = 0; i < players.Count; i++) {
                if (players[i].id == player.id) {
                    return i + 1;
                }
            }
            return 0;
        }
        return player.id;
    }

    /// <summary>
    /// レース時間取得
    /// </summary>
    public float GetRaceTime()
    {
        return timerView.GetTime();
    }

    /// <summary>
    /// 制限時間取得
    /// </summary>
    public float GetLimitTime()
    {
        return timerView.GetLimitTime();
    }

    /// <summary>
    /// Shifts the timer by time seconds; a negative value subtracts.
    /// </summary>
    public void AddRaceTime(float time)
    {
        timerView.SetTime(timerView.GetTime() + time);
    }

    /// <summary>
    /// レーサー全削除
    /// </summary>
    protected void ClearRacers(Player player)
    {
        // Includes inactive racers, since GetComponentsInChildren is called with true.
        foreach (Character racer in player.GetComponentsInChildren<Character>(true))
        {
            Destroy(racer.gameObject);
        }
    }

    /// <summary>
    /// レーサーを生成します
    /// </summary>
    protected Character SetupRacer(CharacterData info, Transform parent, int index)
    {
        // Instantiates the racer asset for characterId under the player and passes it the stats
        // and slot index.
        GameObject gameObject = Utility.CreateGameObject(AssetData.GetCharacter<GameObject>(info.characterId), parent);
        Character character = gameObject.GetComponent<Character>();
        character.SetRacer(info, index);
        return character;
    }

    /// <summary>
    /// 全プレイヤーのアニメを切り替える
    /// </summary>
    /// <param name="type"></param>
    private void ChangeAnimationAll(Character.AnimationType type)
    {
        // Applies to each player's active racer.
        foreach (Player player in players)
        {
            Character racer = player.GetActiveRacer();
            racer.SetAnimation(type);
        }
    }

    /// <summary>
    /// レーサー交代
    /// </summary>
    public void ChangedRacer(Player player)
    {
        tagController.OnChangedRacer(player);
        rankerView.ChangedRacer(player);
    }

    public void ShowSkillExclamation(int playerId)
    {
        tagController.PlayUseSkillAnimation(playerId);
    }

    /// <summary>
    /// Returns 30% of the base skill wait: base = waitTime - (skillLevel - 1) * waitTimeLevelUp,
    /// minus chargeTime for evolved masters. For waitTime 20, level 3, step 2 and no evolution,
    /// base is 16 and the remaining wait drops by 4.8. For the local player it also shows the break
    /// mark and counts the break.
    /// </summary>
    public void RecoverSkillBreakGimmick(Character character, Vector3 position)
    {
        if (character.player.IsMine()) {
            racerSelector.SetVisibleBreak(true);
            UserData.GetRaceData().stat.brokenByBoostCount++;
        }

        // 連撃スキルのCT回復効果
        float chargeTime = character.info.master.evolutionLevel > 0 ? character.info.skill.chargeTime : 0.0f;


        // チャージを除く
        float baseTime = character.info.skill.waitTime - ((character.info.skillLevel - 1) * character.info.skill.waitTimeLevelUp)
            - chargeTime;
        // 3割り戻す
        character.SetSkillWaitTime(character.GetSkillWaitTime() - baseTime * itemSkillBonus);
    }

    /// <summary>
    /// スキルが当たったときのコメント
    /// </summary>
    /// <param name="attacker"></param>
    /// <param name="targets"></param>
    /// <param name="type"></param>
    public void AddHitSkillCommentary(Player attacker, List<Player> targets, int type)
    {
        // A local attacker whose targets include itself is reported as a trap hit; otherwise
        // targets are listed by GetPlayerIndex and counted as a skill hit.
        if (attacker.IsMine()) {
            if (targets.Contains(myPlayer)) {
                AddCommentary(CommentaryMaster.Condition.HIT_TRAP, null, CommentaryMaster.RaceType.ALL);
            } else {
                targetIndexes.Clear();
                targets.ForEach(t => targetIndexes.Add(GetPlayerIndex(t)));
                commentary.AddUseSkill(targetIndexes);
                UserData.GetRaceData().stat.skillHitCount++;
            }
        } else {
            if (targets.Contains(myPlayer)) {
                // When another player hits the local player, the listed skill types report a skill
                // hit and SPEED_SET an ability drop; other types add nothing.
                switch ((SkillMaster.SkillType)type) {
                    case SkillMaster.SkillType.BARRIER_BREAK:
                    case SkillMaster.SkillType.SAND_SMOKE:
                    case SkillMaster.SkillType.SPEED_DOWN:
                    case SkillMaster.SkillType.STAMINA_DOWN:
                    case SkillMaster.SkillType.COFFIN:
                    case SkillMaster.SkillType.ATHENA:
                    case SkillMaster.SkillType.LANE_CHANGE_NOT_POSSIBLE:
                    case SkillMaster.SkillType.CHARA_CHANGE_NOT_POSSIBLE:
                    case SkillMaster.SkillType.BOOST_NOT_POSSIBLE:
                    case SkillMaster.SkillType.SPIN_AND_BARRIER_BREAK:
                    case SkillMaster.SkillType.SPIN:
                        commentary.AddPlayerCommentary(CommentaryMaster.Condition.HIT_SKILL, GetPlayerIndex(attacker));
                        break;
                    case SkillMaster.SkillType.SPEED_SET:
                        commentary.AddPlayerCommentary(CommentaryMaster.Condition.ABILITY_DOWN, GetPlayerIndex(attacker));
                        break;
                }
            return;
            }
        }
    }

    /// <summary>
    /// Only other players' skills are announced.
    /// </summary>
    public void AddUseSkillCommentary(Player attacker)
    {
        if (attacker.IsMine())
        {
            return;
        }
        commentary.AddPlayerCommentary(CommentaryMaster.Condition.USE_ENEMY_SKILL, GetPlayerIndex(attacker));
    }

    public void AddCommentary(CommentaryMaster.Condition condition, string param = null, CommentaryMaster.RaceType type = CommentaryMaster.RaceType.ALL)
    {
        commentary.AddCommentary(condition, param, type);
    }

    public void AddAilmentCommentary(Player.Status status)
    {
        // The status value indexes STATUS_TEXT, so it must be 0, 1 or 2.
        commentary.AddCommentary(CommentaryMaster.Condition.AILMENT, STATUS_TEXT[(int)status]);
    }

    public void AddRankCommentary(CommentaryMaster.Condition condition, int rank)
    {
        // Relies on the per-place conditions being consecutive: rank 2 gives GOAL_1ST + 1.
        commentary.AddCommentary(condition + rank - 1, null, CommentaryMaster.RaceType.ALL);
    }

    /// <summary>
    /// コメント　ゴール　チキン
    /// </summary>
    public void AddGoalCommentaryChiken()
    {
        // Remaining time under 2 seconds, under 10, or more picks one of three chicken goal lines:
        // 1.5 left gives GOAL_2SEC_LESS, 6 gives GOAL_2SEC_OVER.
        float t = limitTime - timerView.GetTime();
        if (t < 2f) {
            commentary.AddCommentary(CommentaryMaster.Condition.GOAL_2SEC_LESS, null, CommentaryMaster.RaceType.CHICKEN);
        } else if (t < goalRunThroughLength) {
            commentary.AddCommentary(CommentaryMaster.Condition.GOAL_2SEC_OVER, null, CommentaryMaster.RaceType.CHICKEN);
        } else {
            commentary.AddCommentary(CommentaryMaster.Condition.GOAL_10SEC_OVER, null, CommentaryMaster.RaceType.CHICKEN);
        }
    }

    /// <summary>
    /// コメント　拮抗　チキン
    /// </summary>
    /// <param name="IDs"></param>
    public void AddBlockCommentaryChiken(List<int> IDs)
    {
        commentary.addAntagonismrCommentary(IDs);
    }

    public void AddPlayerCommentary(CommentaryMaster.Condition condition, Player player)
    {
        commentary.AddPlayerCommentary(condition, GetPlayerIndex(player));
    }

    /// <summary>
    /// Lead or behind by one block: the block length is goalX divided by the number of checkpoint
    /// gaps, e.g. 400 over 5 checkpoints gives 100. The leader gets a line when more than that
    /// ahead of second place, others when more than that behind first; the latch keeps it to one
    /// line until the gap closes.
    /// </summary>
    private void CheckPositionCommentary()
    {
        if (!isStarted || isGoaled)
        {
            return;
        }
        // A second place is needed to compare against.
        if (players.Count < 2)
        {
            return;
        }

        int length = courseManager.GetCheckPoints().Count - 1;
        float blockLength = goalX / length;
        float diff = myPlayer.transform.localPosition.x;

        RaceData data = UserData.GetRaceData();

        // Chicken races use the CHICKEN commentary type; the logic is otherwise the same.
        if (data.IsFriendChickenBattle()) {

            if (myPlayer.rank == 1) {

                Player rankTwo = GetPlayerInfoOnRank(2);
                if (diff - rankTwo.transform.localPosition.x > blockLength) {
                    if (!isValidPositionCommentary) {

                        AddCommentary(CommentaryMaster.Condition.LEAD_1BLOCK, null, CommentaryMaster.RaceType.CHICKEN);
                    }

                    isValidPositionCommentary = true;
                } else {
                    isValidPositionCommentary = false;
                }
            } else {

                Player firstPlayer = GetPlayerInfoOnRank(1);
                if (firstPlayer.transform.localPosition.x - diff > blockLength) {
                    if (!isValidPositionCommentary) {

                        AddCommentary(CommentaryMaster.Condition.BEHIND_1BLOCK, null, CommentaryMaster.RaceType.CHICKEN);
                    }

                    isValidPositionCommentary = true;
                } else {
                    isValidPositionCommentary = false;
                }
            }
        } else {

            if (myPlayer.rank == 1) {

                Player rankTwo = GetPlayerInfoOnRank(2);
                if (diff - rankTwo.transform.localPosition.x > blockLength) {
                    if (!isValidPositionCommentary) {

                        AddCommentary(CommentaryMaster.Condition.LEAD_1BLOCK);
                    }

                    isValidPositionCommentary = true;
                } else {
                    isValidPositionCommentary = false;
                }
            } else {

                Player firstPlayer = GetPlayerInfoOnRank(1);
                if (firstPlayer.transform.localPosition.x - diff > blockLength) {
                    if (!isValidPositionCommentary) {

                        AddCommentary(CommentaryMaster.Condition.BEHIND_1BLOCK);
                    }

                    isValidPositionCommentary = true;
                } else {
                    isValidPositionCommentary = false;
                }
            }
        }
    }

    /// <summary>
    /// ボス妨害初期設定
    /// </summary>
    protected void SetupBoss()
    {
        // Friend races turn the boss on, other non-single races turn it off, and single races keep
        // the current setting. When enabled, a custom boss takes priority over the BossMaster
        // entry for bossId; when disabled, the boss manager is reset.
        RaceData data = UserData.GetRaceData();

        if (data.IsFriendBattle() || data.IsFriendChickenBattle())
        {
            enabledBoss = true;
        }
        else if (!IsSingle())
        {
            enabledBoss = false;
        }

        if (enabledBoss)
        {
            if (custumBoss != null)
            {
                bossManager.Setup(custumBoss, courseManager.GetCheckPoints());
            }
            else
            {
                boss = BossMaster.Get(data.bossId);
                if (boss != null)
                {
                    bossManager.Setup(boss, courseManager.GetCheckPoints());
                }
            }
        }
        else
        {
            bossManager.Init();
        }
    }

    /// <summary>
    /// テキストファイル情報でボス妨害情報セット
    /// </summary>
    /// <param name="type"></param>
    /// <param name="start"></param>
    /// <param name="end"></param>
    public void SetBlocker(int type, int start, int end)
    {
        // Turns the boss on and stores the start and end in the race data before running SetupBoss
        // again.
        enabledBoss = true;
        RaceData data = UserData.GetRaceData();
        data.bossStart = start;
        data.bossEnd = end;
        SetupBoss();
    }

    /// <summary>
    /// Only clears the field; SetupBoss must run again for the change to reach the boss manager.
    /// </summary>
    public void ClearCustomBlocker()
    {
        custumBoss = null;
    }

    /// <summary>
    /// ボス妨害ON_OFF切り替え
    /// </summary>
    /// <param name="enabled"></param>
    public void SetEnabledBlocker(bool enabled)
    {
        // Rebuilds or resets the boss at once.
        enabledBoss = enabled;
        SetupBoss();
    }

    public bool GetEnabledBlocker()
    {
        return enabledBoss;
    }

    /// <summary>
    /// データからボスの情報表示
    /// </summary>
    /// <returns></returns>
    public BossMaster GetCurrentBlocker()
    {
        // The custom boss when set, otherwise the one SetupBoss loaded.
        if (custumBoss != null)
        {
            return custumBoss;
        }
        return boss;
    }

    
    /// <summary>
    /// ボスが有効か
    /// </summary>
    /// <returns></returns>
    public bool IsActiveBoss()
    {
        return bossManager.IsActive();
    }

    /// <summary>
    /// 観戦席を用意
    /// </summary>
    protected void SetupAudience()
    {
        startAudience.Setup();
        goalAudience.Setup();
    }

    /// <summary>
    /// The tap balloon shows only during the race, while isEnterAntLion or isEnterConfine is set on
    /// the local player.
    /// </summary>
    private void CheckTapView()
    {
        if (!isStarted || isGoaled)
        {
            tapBalloon.SetActive(false);
            return;
        }
        tapBalloon.SetActive(myPlayer.isEnterAntLion || myPlayer.isEnterConfine);
    }

    /// <summary>
    /// Skipped when no count text is assigned.
    /// </summary>
    public void CountBalloon(int count)
    {
        if (tapBalloonCount != null)
        {
            tapBalloonCount.text = count.ToString();
        }
    }

    /// <summary>
    /// ゴール後の処理
    /// </summary>
    /// <returns></returns>
    private IEnumerator FinishRace()
    {
        // Result flow by race type: single races send a quest or event finish depending on
        // eventType, arena and friend battles show the goal effect and then report to the server,
        // and the rest only show the effect.
        RaceData raceData = UserData.GetRaceData();
        if (raceData.IsTutorialSecondTime())
        {
            yield return goalEffectManager.ShowEffect();
        }
        else if (raceData.IsSingle())
        {
            // The single-race requests run as separate coroutines and show the goal effect
            // themselves on success.
            if (raceData.eventType == 0) {

                StartCoroutine(ConnectFinishQuest());
            } else {

                StartCoroutine(ConnectFinishEvent());
            }
        }
        else if (raceData.IsArena())
        {
            yield return goalEffectManager.ShowEffect();
            // The callback does nothing, so final arena results only store the response and enable
            // touch.
            yield return ConnectFinishArena(delegate
            {
                return;
            });
        }
        else if (raceData.IsFriendBattle())
        {
            yield return goalEffectManager.ShowEffect();
            yield return ConnectFinishFriend();
        }
        else if (raceData.IsFriendChickenBattle()) {

            yield return goalEffectManager.ShowEffect();
        } else
        {
            yield return goalEffectManager.ShowEffect();
        }
    }

    private IEnumerator ConnectFinishQuest()
    {
        // ゴールさせて通信
        RaceData data = UserData.GetRaceData();
        // Sends the race statistics with the local rank and waits for completion. On success it
        // marks the scenario finished, stores the response, refreshes items when rewards include
        // them, logs analytics and shows the goal effect. HandlingException is called after either
        // outcome.
        RaceStatisticalData stat = data.stat;

        Game.Core.Net.QuestFinishConnection con = new Game.Core.Net.QuestFinishConnection(
            data.logId,
            myPlayer.rank,
            stat.seconds,
            (int)stat.speedMax,
            stat.spinCount,
            stat.unitItemId,
            stat.itemIds,
            stat.itemHitCount,
            stat.boostCount,
            stat.skillIds,
            stat.skillHitCount,
            stat.bossHitCount,
            stat.changeCount,
            stat.staminaZeroCount,
            stat.countItemIds,
            stat.treasureIds,
            stat.isStartDash,
            stat.isBossDestroyedByMe,
            stat.isBossDestroyed,
            stat.brokenByBoostCount,
            stat.hitObstacleCount,
            stat.hitEnemyCount,
            stat.cheat
        );

        con.Connect();

        while (!con.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            gameScene.RaceScenario.SetRaceFinish();

            QuestFinishResponse response = con.GetResponse();
            RaceResultData resultData = RaceResultData.GetData();
            resultData.SetFinishResponse(response);

            // *更新情報に応じて更新
            if (resultData.IsGetItems())
            {
                // The item refresh finishes before the goal effect is shown.
                yield return GetItemList();
            }

            SetSingleTrackEvent(data, resultData.clearFlag);

            StartCoroutine(goalEffectManager.ShowEffect());
        }
        else if(BaseSystem.GetException() == null)
        {
            // A failure sets a generic exception only when none is pending, so an earlier one is
            // kept.
            BaseSystem.SetException(new Exception());
        }

        BaseSystem.HandlingException();
    }

    private void SetSingleTrackEvent(RaceData raceData, bool clearFlag)
    {
        // The stage label is area_stage plus N, H or E for difficulty 0, 1 or 2: area 2, stage 5,
        // difficulty 1 gives 2_5H; other difficulties add no suffix.
        string name = string.Format("{0}_{1}", raceData.areaNum, raceData.stageNum);
        if (raceData.difficulty == 0)
        {
            name += "N";
        }
        else if (raceData.difficulty == 1)
        {
            name += "H";
        }
        else if (raceData.difficulty == 2)
        {
            name += "E";
        }

        if (clearFlag) {
            Analytics.TourClearTrackEvent(raceData.areaNum, raceData.stageNum, raceData.difficulty);
            StartCoroutine(Analytics.TrackEvent(Analytics.RACE_SINGLE_CLEAR, raceData.stageId.ToString(), 1));

            Analytics.TrackTapjoyEvent("ツアー", "ノーマルステージ", name, "y", raceData.myItemId);
        } else {
            Analytics.TrackTapjoyEvent("ツアー", "ノーマルステージ", name, "n", raceData.myItemId);
        }
    }
    /// <summary>
    /// 強化アイテムのみ取得処理
    /// </summary>
    /// <returns></returns>
    private IEnumerator GetItemList()
    {
        // 所有アイテム情報を更新
        MemberItemsConnection con = new MemberItemsConnection();
        // On an error the held items are simply not updated.
        con.Connect();

        while (!con.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(con.error))
        {
            MemberItemsResponse response = con.GetResponse();
            PlayerData playerData = UserData.GetPlayerData();
            playerData.SetItemResponse(response);
        }
    }

    /// <summary>
    /// Arena finish report. An absent partner or opponent sends "0" for rank, goal time and cheat;
    /// present ones are looked up by id - 1 in the result and cheat arrays. A closed arena opens a
    /// dialog that leaves to the race menu; a reply that is still validating is retried after 5
    /// seconds in a new coroutine.
    /// </summary>
    public IEnumerator ConnectFinishArena(Action endAct)
    {
        ArenaData arenaData = ArenaData.GetInstance();
        ArenaStartResponse arenaResponse = arenaData.response;
        RaceData raceData = UserData.GetRaceData();
        RaceResultData resultData = RaceResultData.GetData();
        RaceStatisticalData stat = raceData.stat;

        ArenaFinishConnection con = new ArenaFinishConnection(arenaResponse.log_id, "" + myPlayer.rank,
            (arenaData.partner != null) ? "" + arenaData.partner.rank : "0",
            (arenaData.opponent1 != null) ? "" + arenaData.opponent1.rank : "0",
            (arenaData.opponent2 != null) ? "" + arenaData.opponent2.rank : "0",
            "" + raceData.stat.seconds,
            (arenaData.partner != null) ? resultData.playersResults[arenaData.partner.id - 1].goalTime.ToString() : "0",
            (arenaData.opponent1 != null) ? resultData.playersResults[arenaData.opponent1.id - 1].goalTime.ToString() : "0",
            (arenaData.opponent2 != null) ? resultData.playersResults[arenaData.opponent2.id - 1].goalTime.ToString() : "0",
            "" + raceData.stat.multiCheat[myPlayer.id - 1],
            (arenaData.partner != null) ? "" + raceData.stat.multiCheat[arenaData.partner.id - 1] : "0",
            (arenaData.opponent1 != null) ? "" + raceData.stat.multiCheat[arenaData.opponent1.id - 1] : "0",
            (arenaData.opponent2 != null) ? "" + raceData.stat.multiCheat[arenaData.opponent2.id - 1] : "0",
            stat.itemIds, stat.skillIds, stat.spinCount, stat.isStartDash,
            stat.isBossDestroyedByMe);

        con.Connect(isLoading: false);
        while (!con.isDone)
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            ArenaFinishResponse response = con.GetResponse();

			// The open status is updated before the closed check reads it.
			arenaData.openStatus = (ArenaData.ArenaOpenStatus) StringUtil.ToInt(response.arena_open_status);

			if(ArenaData.GetInstance().IsClosedArena())
			{ 
				arenaClosedDialog.Open((int n)=> {
					networkType = NetworkType.NONE;
					multiRaceManager.Disconnect();
					gameScene.ChangeScene(Constants.SCENE_RACE_MENU);
				});
				yield break;
			}


			// 検証中なら待って再送する
            if (response.is_validating == "1") {
                yield return new WaitForSeconds(5f);
                // The retry runs as its own coroutine; this one carries on to HandlingException.
                StartCoroutine(ConnectFinishArena(endAct));
            } else {
                // アリーナ用はエフェクトの戻りによって結果画面に移行させます。
                endAct();

                //　クリアしたかどうか判定する
                ArenaResultData.GetInstance().SetFinishResponse(response);

                // Touch is enabled and the judge text swapped for the timer only once results are
                // final.
                goalEffectManager.EnableTouchScreen();
                SetJudgeText(false);
            }
            
        }
        else if(BaseSystem.GetException() == null)
        {
            BaseSystem.SetException(new Exception());
        }

        BaseSystem.HandlingException();
    }

    /// <summary>
    /// Friend battle report: goal is 1 when the local player finished, and the rank fills two
    /// argument positions. On success the response is stored and playedFriendRace is saved the
    /// first time.
    /// </summary>
    public IEnumerator ConnectFinishFriend()
    {
        int goal = 0;
        if (myPlayer.isGoaled) {
            goal = 1;
        }

        RaceStatisticalData stat = UserData.GetRaceData().stat;

        Game.Core.Net.FriendRaceEndConnection con = new Game.Core.Net.FriendRaceEndConnection(int.Parse(FriendRaceData.GetData().response.log_id), 
            myPlayer.rank, goal, myPlayer.rank,
            stat.itemIds, stat.skillIds, stat.spinCount, stat.isStartDash,
            stat.isBossDestroyedByMe);
        
        con.Connect(isLoading: false);

        while (!con.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            FriendRaceData.GetData().endResponse = con.GetResponse();
            SaveData saveData = SaveData.GetInstance();

            if(!saveData.playedFriendRace)
            {
                saveData.playedFriendRace = true;
                saveData.Save();
            }
        }
        else if(BaseSystem.GetException() == null)
        {
            BaseSystem.SetException(new Exception());
        }

        BaseSystem.HandlingException();
    }

    private IEnumerator ConnectFinishEvent()
    {
        // ゴールさせて通信
        RaceData data = UserData.GetRaceData();
        // Same flow as ConnectFinishQuest, using the event request and response, plus a clear
        // analytics event.
        RaceStatisticalData stat = data.stat;

        Game.Core.Net.EventFinishConnection con = new Game.Core.Net.EventFinishConnection(
            data.logId,
            myPlayer.rank,
            stat.seconds,
            (int)stat.speedMax,
            stat.spinCount,
            stat.unitItemId,
            stat.itemIds,
            stat.itemHitCount,
            stat.boostCount,
            stat.skillIds,
            stat.skillHitCount,
            stat.bossHitCount,
            stat.changeCount,
            stat.staminaZeroCount,
            stat.countItemIds,
            stat.treasureIds,
            stat.isStartDash,
            stat.isBossDestroyedByMe,
            stat.isBossDestroyed,
            stat.brokenByBoostCount,
            stat.hitObstacleCount,
            stat.hitEnemyCount,
            stat.cheat
        );

        con.Connect();

        while (!con.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            EventFinishResponse response = con.GetResponse();
            RaceResultData resultData = RaceResultData.GetData();
            resultData.SetEventFinishResponse(response);

            // *更新情報に応じて更新
            if (resultData.IsGetItems())
            {
                yield return GetItemList();
            }

            SetEventTrackEvent(data, resultData.clearFlag);

            StartCoroutine(goalEffectManager.ShowEffect());

            // Reads clearFlag from the result data that SetEventFinishResponse just filled.
            if (RaceResultData.GetData().clearFlag) {
                StartCoroutine(Analytics.TrackEvent(Analytics.RACE_SINGLE_CLEAR, data.stageId.ToString(), 1));
            }
        }
        else if(BaseSystem.GetException() == null)
        {
            BaseSystem.SetException(new Exception());
        }

        BaseSystem.HandlingException();
    }

    private void SetEventTrackEvent(RaceData raceData, bool clearFlag)
    {
        // The event label uses the stage name and number, with y or n for clear.
        if (clearFlag) {
            Analytics.TrackTapjoyEvent("イベント", raceData.stageName, raceData.stageNum.ToString(), "y", raceData.myItemId);
        } else {
            Analytics.TrackTapjoyEvent("イベント", raceData.stageName, raceData.stageNum.ToString(), "n", raceData.myItemId);
        }
    }

   

    // <summary>
    // チキンレース単体着順処理
    // <summary>
    public void setResultChiklenInfo() {
        // Chicken time-up ranking: finished players are ordered by goal time, largest first, ties
        // by player id, and take places 1, 2 and so on; unfinished players keep their current
        // rank. A finish at 58 seconds ranks above one at 50. Ranks are written back to the Player
        // at index playerId - 1. The local array players shadows the field, reached as
        // this.players.
        PlayersResult[] players = RaceResultData.GetData().playersResults;
        List<PlayersResult> resultList = new List<PlayersResult>();
        List<PlayersResult> goallList = new List<PlayersResult>();
        List<PlayersResult> notGoallList = new List<PlayersResult>();
        List<PlayersResult> orderList = new List<PlayersResult>();
        for (int i = 0; i < this.players.Count; i++) {
            Player play = this.players[i];
            if(play != null && play.isGoaled) {
                // Result entries are looked up by GetIndex.
                resultList.Add(players[play.GetIndex()]);
            }
        }

        goallList = resultList.OrderByDescending(p => p.goalTime).ThenBy(p => p.playerId).ToList();

        for (int i = 0; i < this.players.Count; i++) {
            Player play = this.players[i];
            if (play != null && !play.isGoaled) {
                int pn = play.GetIndex();
                players[pn].rank = play.rank;
                notGoallList.Add(players[pn]);
            }
        }

        int rank = 1;
        for (int i = 0; i < goallList.Count; i++) {
            goallList[i].rank = rank;
            orderList.Add(goallList[i]);
            rank++;
        }

        for (int i = 0; i < notGoallList.Count; i++) {
            orderList.Add(notGoallList[i]);
        }

        // The write-back by playerId - 1 expects the Player list in id order.
        for (int i = 0; i < orderList.Count; i++) {
            this.players[orderList[i].playerId - 1].rank = orderList[i].rank;
        }
    }

}
