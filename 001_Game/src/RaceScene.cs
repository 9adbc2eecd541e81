/*
 * Runs the race scene from asset loading to teardown. LoadAssets copies the race type, preloads
 * the BGM, loads the character, boss and background bundles and sets up weather. For single races
 * it then runs the race setup. For multiplayer it waits on Photon custom properties from every
 * player. OnShow starts single races directly, while multiplayer sets "onShow" and
 * WaitStartGameMulti calls CallPrepareRace once all players have set it. A static instance gives
 * other code the RaceController. Dispose releases bundles, stops skill effects and sounds, and
 * clears that instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game.Core.Net;
using Tutorial;
using Game.Sound;
using Game.Core.Data;
using Base.Ui;
using Base.Util;
using Game;
using ExitGames.Client.Photon;

/// <summary>
/// レースシーン.
/// </summary>
[RequireComponent(typeof(RaceController))]
public class RaceScene : BaseGameScene, IEscapeHandler
{
    [SerializeField] private PauseWindow pauseWindow = null;
    [SerializeField] private RaceScenario raceScenario = null;
    [SerializeField] private GameObject debugButton = null;

    /// <summary>
    /// Filled in Awake from the RaceController that RequireComponent guarantees; NonSerialized
    /// keeps the inspector from holding a value for it.
    /// </summary>
    [System.NonSerialized] public RaceController gameController = null;
    public RectTransform canvas = null;

    /// <summary>
    /// Taken from the canvas in Awake and frozen at speed 0 until one of the SetUi methods sets its
    /// speed and state.
    /// </summary>
    private Animator uiAnimator = null;

    /// <summary>
    /// Created in StartLoadBundles and released in Dispose; it stays null when the scene is entered
    /// from the debug scene, because LoadAssets returns before loading anything.
    /// </summary>
    private AssetLoader loader = null;
    /// <summary>
    /// Set by the constructor and cleared in Dispose, so GetInstance and GetGameController return
    /// null once the scene is disposed.
    /// </summary>
    private static RaceScene instance = null;
    /// <summary>
    /// Holds the time scale saved when the app is suspended before the scenario can start, so it
    /// can be restored on resume.
    /// </summary>
    private float oldTimeScale;

    // ウィンドウを閉じたら開く処理のフラグ
    private bool isOpenWait = false;
    /// <summary>
    /// True from the resume that schedules openPause until the window opens; it stays true if the
    /// race has goaled by then, since openPause only clears it when it opens the window.
    /// </summary>
    public bool IsOpenWait { get { return this.isOpenWait; } }

    /// <summary>
    /// Loaded by PreloadBgm, played by PlayBgm, and its audio data is unloaded in Dispose.
    /// </summary>
    AudioClip bgmClip = null;

    public RaceScene()
    {
        // The most recently constructed RaceScene becomes the static instance.
        RaceScene.instance = this;
    }

    public static RaceScene GetInstance()
    {
        return RaceScene.instance;
    }

    private void Awake()
    {
        gameController = GetComponent<RaceController>();
        // canvas must be assigned before Awake runs, because its Animator is read here.
        uiAnimator = canvas.GetComponent<Animator>();
        
        uiAnimator.speed = 0;
        debugButton.SetActive(false);
    }

    public override IEnumerator LoadAssets()
    {
        // Entering from the debug scene skips everything, including the base loading; OnShow skips
        // starting the race in the same case.
        if (prevSceneName == Constants.SCENE_DEBUG)
        {
            yield break;
        }

        yield return base.LoadAssets();

        // Copies the race's network type into the controller before bundles and weather are set
        // up.
        gameController.networkType = UserData.GetRaceData().type;

        PreloadBgm();

        // Bundles finish loading before weather setup starts.
        yield return StartCoroutine(StartLoadBundles());

        yield return StartCoroutine(gameController.SetupWeather());

        if (gameController.IsSingle())
        {
            // ★ここで読み込みレースロジック部分の読み込みを行う
            yield return gameController.Setup();
        }
        else
        {
            // ★マルチプレイ時の準備設定
            // 初期化が終わったことを宣言
            gameController.multiRaceManager.ReadyInit();

            // 初期化が終わるまで待つ
            while (!gameController.multiRaceManager.IsAllPlayerSetProperties("init"))
            {
                ThrowException();
                yield return null;
            }

            // 読み込みレースロジック部分の読み込みを行う
            StartCoroutine(gameController.multiRaceManager.WaitForMultiInit());

            // WaitForMultiInit runs in the background and is not awaited; LoadAssets instead ends
            // only when every player has set the "startSetting" property, checking ThrowException
            // on each waiting frame.
            while (!gameController.multiRaceManager.IsAllPlayerSetProperties("startSetting"))
            {
                ThrowException();
                yield return null;
            }
        }
    }

    public bool OnEscape()
    {
        if (!IsActiveAndFront()) { return false; }   // 自分自身のシーンがアクティブでないときは何かしない
        if (UserData.GetPlayerData().step < TutorialScreen.Instance.GetStepLength()) { return false; }   // チュートリアル中は反応しない

        // チュートリアルレースは反応しない
        RaceData raceData = UserData.GetRaceData();
        int tutorialAreaId = 101001;
        if (raceData.areaId == tutorialAreaId)
        {
            return false;
        }

        // No pause once the player has reached the goal.
        if (gameController.isGoaled)
        {
            return false;
        }

        if (!gameController.isStarted)
        {
            // Before the race starts, escape is ignored until the UI animation on layer 0 reaches
            // normalized time 1, i.e. its first full play-through.
            if (uiAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                return false;
            }
        }

        // Returning false when the window is already open leaves the escape unconsumed.
        if (pauseWindow.gameObject.activeInHierarchy)
        {
            return false;
        }

        // Returning true tells the escape handling that this scene consumed the key.
        pauseWindow.Open();
        return true;
    }

    public override void OnActivate()
    {
        base.OnActivate();

        // The scenario gets the controller and a callback that moves to the quest scene when it
        // calls back.
        raceScenario.StartScenario(gameController, delegate { ChangeScene(Constants.SCENE_QUEST); });
    }

    private IEnumerator StartLoadBundles()
    {

        // まずはリソースをロードしておく
        RaceData raceData = UserData.GetRaceData();
        // A HashSet so a character shared between teams or opponents is requested from the loader
        // only once.
        HashSet<int> ids = new HashSet<int>();

        // Own team characters are used except on the second tutorial run, which uses every
        // character listed in the tutorial character master instead.
        if (!raceData.IsTutorialSecondTime())
        {
            foreach (var team in UserData.GetPlayerData().team)
            {
                foreach (var ch in team.characterList)
                {
                    ids.Add(ch.GetAppearanceId());
                }
            }
        }
        else
        {
            foreach (KeyValuePair<int, TutorialCharacterMaster> data in MasterData.GetInstance().tutorialCharacterMaster)
            {
                ids.Add(data.Value.characterId);
            }
        }

        if (raceData.IsArena())
        {
            ArenaData arenaData = ArenaData.GetInstance();
            // The arena adds three characters each for the partner and two opponents;
            // GetAppearanceId returns a string, which is converted back to an int here.
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.partner.unit.character1)));
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.partner.unit.character2)));
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.partner.unit.character3)));
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.opponent1.unit.character1)));
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.opponent1.unit.character2)));
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.opponent1.unit.character3)));
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.opponent2.unit.character1)));
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.opponent2.unit.character2)));
            ids.Add(StringUtil.ToInt(GetAppearanceId(arenaData.response.opponent2.unit.character3)));
        }
        else if (raceData.IsFriendBattle() || raceData.IsFriendChickenBattle())
        {
            FriendRaceData friendData = FriendRaceData.GetData();
            // Friend battles add up to three opponents, skipping any opponent slot that is null.
            if (friendData.response.opponent1 != null)
            {
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent1.unit.character1)));
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent1.unit.character2)));
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent1.unit.character3)));
            }
            if (friendData.response.opponent2 != null)
            {
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent2.unit.character1)));
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent2.unit.character2)));
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent2.unit.character3)));
            }
            if (friendData.response.opponent3 != null)
            {
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent3.unit.character1)));
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent3.unit.character2)));
                ids.Add(StringUtil.ToInt(GetAppearanceId(friendData.response.opponent3.unit.character3)));
            }
        }
        else
        {
            foreach (var team in UserData.GetRaceData().enemies)
            {
                foreach (var ch in team.characterList)
                {
                    // Other races use the enemies' master ids rather than appearance ids.
                    ids.Add(ch.master.id);
                }
            }
        }

        loader = new AssetLoader();

        foreach (int id in ids)
        {
            loader.AddCharacterRequest(id);
        }

        // The check uses bossId, but the bundle requested is the bossViewId.
        if (raceData.bossId > 0)
        {
            loader.AddBossRequest(raceData.bossViewId);
        }

        // The background is requested under the "background" name, and all requests load together
        // in loader.Load.
        loader.AddRequest(raceData.bg, "background");
        yield return StartCoroutine(loader.Load());
    }

    private string GetAppearanceId(CharacterResponseData characterResponse)
    {
        // Prefers the appearance id when it parses to a positive number, otherwise the master id
        // string; for example an appearance id of "0" returns master_character_id unchanged.
        int id = StringUtil.ToInt(characterResponse.appearance_character_id);
        if (id > 0)
        {
            return id.ToString();
        }
        else
        {
            return characterResponse.master_character_id;
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        if (CommonScene.GetInstance() != null)
        {
            // The common scene may already be gone, so the race transition timer is only deleted
            // when it exists.
            CommonScene.GetInstance().DeleteRaceTransitionTimer();
        }

        if (loader != null)
        {
            RaceData raceData = UserData.GetRaceData();
            // Releases the boss and background bundles by name, then drops the loader so a second
            // Dispose skips this block.
            loader.Dispose(AssetData.GetBossBundleName(raceData.bossViewId));
            loader.Dispose(raceData.bg);
            loader = null;
        }
        if (gameController != null)
        {
            // Stops each player's running skill effect coroutines so none outlive the scene.
            foreach (Player p in gameController.GetPlayers())
            {
                if (p.skillManager != null)
                {
                    p.skillManager.StopEffectCoroutines();
                }
            }
        }

        SoundManager.GetInstance().StopAllSe();
        if (bgmClip != null) { bgmClip.UnloadAudioData(); }
        bgmClip = null;
        // Clearing the static instance makes GetGameController return null after teardown.
        instance = null;
    }

    public override void OnShow()
    {
        base.OnShow();

        if (prevSceneName != Constants.SCENE_DEBUG)
        { 
            if (gameController.IsSingle())
            {
                gameController.StartGame();
            }
            else
            {
                // ★メッセージをマスターに対し送信（onShowが完了したことを示したい）
                // setCustomPropertiesでセットしている
                var player = PhotonNetwork.player;
                // Reads the local player's current custom properties, adds "onShow" = true and
                // writes them back, which is the flag IsAllPlayerSetProperties("onShow") waits
                // for.
                var hashtable = player.CustomProperties;
                hashtable["onShow"] = true;
                player.SetCustomProperties(hashtable);

                StartCoroutine(WaitStartGameMulti());
            }
        }
    }

    /// <summary>
    /// Polls once per frame until every player has set "onShow"; if an exception is recorded
    /// meanwhile it handles it and ends without preparing the race.
    /// </summary>
    private IEnumerator WaitStartGameMulti()
    {
        // 全てのプレイヤーがそろったか判定する
        while (!gameController.multiRaceManager.IsAllPlayerSetProperties("onShow"))
        {
            // 例外が起きたら抜ける
            if (BaseSystem.ExistsException())
            {
                HandlingException();
                yield break;
            }

            yield return null;
        }

        // レースを開始したことをほかプレイヤーに通知
        gameController.multiRaceManager.CallPrepareRace();
    }

    public override IEnumerator InactiveEffect()
    {
        // Leaving for the debug scene skips the base inactive effect.
        if (nextSceneName == Constants.SCENE_DEBUG)
        {
            yield break;
        }
        yield return base.InactiveEffect();
    }

    public override IEnumerator ActiveEffect()
    {
        yield return base.ActiveEffect();
        // Called with 1f once the base active effect has finished.
        SoundPlayer.playBgmFadOut(1f);
    }

    void Update()
    {
        
    }

    void OnApplicationPause(bool isPauseStatus)
    {
        // While GetCanStart is true, suspending only freezes time and resuming restores the saved
        // scale; for example a scale of 1 becomes 0 on suspend and 1 again on resume.
        if (raceScenario.GetCanStart())
        {
            // シナリオ開始前はオンラインレースの不参加対策のためフリーズのみ
            if (isPauseStatus)
            {
                oldTimeScale = Time.timeScale;
                Time.timeScale = 0.0f;
            }
            else
            {
                Time.timeScale = oldTimeScale;
            }
        }
        else
        {
            // The pause window is scheduled only on resume in a non-multi race that has started
            // and is not goaled, retired or connecting on pause.
            if (!isPauseStatus && !UserData.GetRaceData().IsMulti() && !gameController.isGoaled && gameController.isStarted && !gameController.isRetired && !gameController.isConnectingOnPause)
            {
                // ポーズ状態から復帰した時にポーズウィンドウを表示することを予約
                isOpenWait = true;
                // 実マシン環境ではすぐにウィンドウを開こうとするとウィンドウに表示されているボタンが反応しないなどの問題が発生したため、
                // アニメーションの更新を誘発するコルーチンで時間を空けて処理している。
                StartCoroutine(openPause());
            }
        }
    }

    public IEnumerator openPause()
    {
        // Waits 1.2 times the window's inactive time in real time, so a time scale of 0 does not
        // stall it; an inactive time of 0.5 gives 0.6 seconds.
        yield return new WaitForSecondsRealtime(pauseWindow.InactiveTime() * 1.2f);
        if (!gameController.isGoaled)
        {
            isOpenWait = false;
            pauseWindow.Open();
        }
    }
    public Vector2 GetLocalPoint(Vector2 screenPoint)
    {
        Vector2 localPoint = Vector2.zero;
        // Converts a screen point into the canvas's local coordinates through Camera.main; the
        // conversion's bool result is ignored, so the returned value is used whether or not the
        // point hit the rectangle.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas,
                screenPoint, Camera.main, out localPoint);
        return localPoint;
    }

    public void OnOpenDebug()
    {
        DebugScene.OpenSetting(this);
    }

    /// <summary>
    /// ポーズボタンをクリックしたとき.
    /// </summary>
    public void OnClickMenu()
    {
        pauseWindow.Open();
    }

    public void OnClickArea()
    {
        ChangeScene(Constants.SCENE_QUEST, true);
    }

    public void OnClickEvent()
    {
        // Records the race's area id and event open type on the player data before moving to the
        // event menu.
        UserData.GetPlayerData().lastEventAreaId = UserData.GetRaceData().areaId;
        UserData.GetPlayerData().eventOpenType = UserData.GetRaceData().eventOpenType;
        ChangeScene(Constants.SCENE_EVENT_MENU, true);
    }

    public void SetUiAnimationState(bool isPlay)
    {
        // Sets the Speed parameter to 1 and restarts RaceUi from its start; with isPlay false it
        // holds on the first frame.
        uiAnimator.SetFloat("Speed", 1);
        uiAnimator.speed = isPlay ? 1 : 0;
        uiAnimator.Play("RaceUi", 0, 0);
    }

    public void SetUiReverseAnimationState(bool isPlay)
    {
        // Sets the Speed parameter to -1 and starts RaceUi at normalized time 1, so with isPlay
        // true it plays backwards.
        uiAnimator.SetFloat("Speed", -1);
        uiAnimator.speed = isPlay ? 1 : 0;
        uiAnimator.Play("RaceUi", 0, 1);
    }

    public void SetUiRaceEndAnimationState(bool isPlay)
    {
        // Leaves the Speed parameter as the last SetUi call set it and restarts EndRaceUi from its
        // start.
        uiAnimator.speed = isPlay ? 1 : 0;
        uiAnimator.Play("EndRaceUi", 0, 0);
    }

    public RaceScenario RaceScenario
    {
        get { return raceScenario; }
    }

    /// <summary>
    /// グローバルアクセス用
    /// The get game controller.
    /// </summary>
    public static RaceController GetGameController()
    {
        // Returns null when no race scene exists or after Dispose.
        if (instance == null)
        {
            return null;
        }
        return instance.gameController;
    }

    /// <summary>
    /// ポーズを開始
    /// </summary>
    public void pauseSignal()
    {
        gameController.pauseSignal();
    }

    /// <summary>
    /// ポーズ完了→レース開始
    /// </summary>
    public void restartSignal()
    {
        gameController.restartSignal();
    }

    private void PreloadBgm()
    {
        RaceData raceData = UserData.GetRaceData();
        // Multiplayer races fall back to a fixed entry of SoundConstants.BGM_NAMES when the race
        // has no BGM name; other races use raceData.bgm as given.
        if (raceData.IsMulti())
        {
            if (!string.IsNullOrEmpty(raceData.bgm))
            {
                bgmClip = AssetData.GetSound(raceData.bgm);
            }
            else
            {
                bgmClip = AssetData.GetSound(SoundConstants.BGM_NAMES[11]);  // マルチ仮BGM
            }
        }
        else
        {
            bgmClip = AssetData.GetSound(raceData.bgm);
        }
        // Loading the audio data now means PlayBgm does not have to load it when playback starts.
        bgmClip.LoadAudioData();
    }

    public void PlayBgm()
    {
        SoundManager.PlayBgm(bgmClip);
    }
}
