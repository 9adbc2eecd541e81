/*
 * Runs the race menu screen. It loads the selected team's UI character assets, stages the island
 * and ship entrance, and sends each mode button to its scene through a shared exit animation.
 * Start instantiates the background and finds its Ship, which Setup later passes to
 * IslandCharacterController. LoadAssets loads bundles, prepares the tutorial scenario and then
 * calls Setup. OnShow plays the entrance, starts the balloon cycle and starts the first tutorial
 * explanation once per Init. The arena button state comes from the player's step and from
 * ArenaData.
 */
using Base.Ui;
using Farm;
using Game;
using Game.Core.Net;
using Game.Sound;
using RaceMenu;
using System.Collections;
using System.Collections.Generic;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class RaceMenuScene : BaseMenuScene, IEscapeHandler
{
    [SerializeField] private GameObject buttonRoot;
    [SerializeField] private BalloonController balloonController;
    [SerializeField] private MessageBox openArenaDialog;

    [SerializeField] private MessageBox arenaOverTimeDialog;
    [SerializeField] private Button arenaButton;
    [SerializeField] private GameObject arenaOpenTime;
    [SerializeField] private Text arenaOpenTimeText;
    [SerializeField] private GameObject arenaCloseImage;
    [SerializeField] private Image arenaBetaImage;
    [SerializeField] private Tutorial.RaceMenuScenario raceMenuScenario;
    [SerializeField] private Transform bgParent;

    [SerializeField] private GameObject[] beginnerSigns;
    private IslandCharacterController characterController;

    /// <summary>
    /// Cleared by Init, so OnShow starts the entrance animations only on its first call after each
    /// Init.
    /// </summary>
    private bool isShow;

    private AssetLoader loader;

    private Transform ship;

    /// <summary>
    /// True once the player's step has reached step_open_arena. SetArenaButton sets it, and
    /// SetArenaOpenTime and Update read it.
    /// </summary>
    private bool isOpenStep;

    // Use this for initialization
    private void Start()
    {
        characterController = GetComponent<IslandCharacterController>();
        SetBg();
    }

    public override void Init()
    {
        base.Init();
        isShow = false;
    }

    public override void Dispose()
    {
        base.Dispose();
        if (loader != null) loader.Dispose();
        // Nulled so that a later Dispose does not dispose the same loader twice.
        loader = null;
    }

    public override IEnumerator LoadAssets()
    {
        yield return base.LoadAssets();
        // Bundles must be loaded before Setup, because SetupCharacters asks GetUiCharacterPrefab
        // for each team member.
        yield return StartCoroutine(StartLoadBundles());
        yield return RaceMenuScenario.Setup();
        ThrowException();
        SoundPlayer.PlayBgm(SoundConstants.BGM_MAIN);
        Setup();
    }

    private IEnumerator StartLoadBundles()
    {
        loader = new AssetLoader();
        var team = PlayerData.GetSelectTeamData();
        foreach (var c in team.characterList)
        {
            loader.AddUiCharacterRequest(c.GetAppearanceId());
        }
        yield return StartCoroutine(loader.Load());
    }

    public GameObject GetUiCharacterPrefab(int characterId)
    {
        // Valid only after StartLoadBundles has finished; the ids are those given by
        // GetAppearanceId.
        return loader.GetUiCharacter<GameObject>(characterId);
    }

    public override void OnShow()
    {
        base.OnShow();
        // Checked on every OnShow, before the isShow guard. When the arena is released, a tutorial
        // step is added and the button is refreshed once the dialog closes.
        if (raceMenuScenario.GetArenaReleaseFlag())
        {
            Tutorial.TutorialScreen.Instance.AddStep();
            openArenaDialog.Open(delegate
            {
                SetArenaButton();
            });
        }
        if (isShow)
        {
            return;
        }
        isShow = true;
        if (IsRaceScene(prevSceneName))
        {
            StartCoroutine(FromRace());
        }
        else
        {
            StartCoroutine(characterController.FromHome());
        }
        StartCoroutine(balloonController.ViewRoutine());
        // The callback passed to the first explanation starts the single race flow through
        // OnClickSingle.
        StartCoroutine(raceMenuScenario.StartFirstExplanation(delegate
        {
            OnClickSingle();
        }));
        StartCoroutine(Analytics.TrackEvent(Analytics.RACE_MENU, "1", 1));
    }

    public override void OnActivate()
    {
        base.OnActivate();
        TickerController.SetTickerMessage(TickerMaster.SCREEN_RACE_MENU);
    }

    public override IEnumerator InactiveEffect()
    {
        balloonController.gameObject.SetActive(false);
        return base.InactiveEffect();
    }

    private void Setup()
    {
        var isFromRace = IsRaceScene(prevSceneName);
        // Coming back from a race, the buttons stay hidden until FromRace has moved the characters
        // ashore.
        buttonRoot.SetActive(!isFromRace);
        characterController.Setup(isFromRace, ship);
        balloonController.Setup(true);
        SetArenaButton();
        for (int i = 0; i < beginnerSigns.Length; i++)
        {
            // Signs are shown only while the player's rank is below
            // BEGINNER_RANK_NONDISPLAY_TIMING.
            beginnerSigns[i].SetActive(UserData.GetPlayerData().rank < SettingMaster.Get<int>("BEGINNER_RANK_NONDISPLAY_TIMING"));
        }
    }

    private IEnumerator FromRace()
    {
        yield return StartCoroutine(characterController.FromRace());
        buttonRoot.SetActive(true);
        ActiveAnimationButton();
    }

    private IEnumerator GotoRace(string sceneName, bool isUnload = false)
    {
        // Input stays locked from the exit animation until ChangeScene is called.
        using (new UiLocker())
        {
            balloonController.gameObject.SetActive(false);
            yield return InactiveAnimationButton();
            buttonRoot.SetActive(false);
            // The scene changes only after the characters have boarded and the ship has sailed
            // off.
            yield return StartCoroutine(characterController.TakeShip());
            ChangeScene(sceneName, isUnload);
        }
    }

    public bool OnEscape()
    {
        if (!IsActiveAndFront())
        {
            return false;
        }
        // Returns false, leaving the back key unhandled, while the arena release dialog is open or
        // while the player's step is below the tutorial's step length.
        if (openArenaDialog.gameObject.activeInHierarchy)
        {
            return false;
        }
        if (UserData.GetPlayerData().step < TutorialScreen.Instance.GetStepLength())
        {
            return false;
        }
        // Otherwise escape goes home and the key is consumed.
        CommonMenuScene.GetInstance().OnClickHome();
        return true;
    }

    private void GotoFarm()
    {
        HomeScene.SetStartMode(HomeScene.Mode.FARM);
        ChangeScene(Constants.SCENE_FARM);
    }

    public void OnClickFarm()
    {
        SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
        GotoFarm();
    }

    public void OnClickSingle()
    {
        StartCoroutine(Analytics.TrackEvent(Analytics.RACE_MENU, "2", 1));
        StartCoroutine(GotoRace(Constants.SCENE_QUEST, true));
    }

    public void OnClickMulti()
    {

        StartCoroutine(Analytics.TrackEvent(Analytics.RACE_MENU, "5", 1));
        StartCoroutine(GotoRace(Constants.SCENE_FRIEND_RACE_MENU, true));
    }

    public void OnClickArena()
    {
        // If the arena is over time, the notice dialog opens instead of the race transition.
        if (!CheckOpenArenaOverTime())
        {
            StartCoroutine(Analytics.TrackEvent(Analytics.RACE_MENU, "4", 1));
            StartCoroutine(GotoRace(Constants.SCENE_ARENA, true));
        }
    }

    public void OnClickEvent()
    {
        StartCoroutine(Analytics.TrackEvent(Analytics.RACE_MENU, "3", 1));
        // Unlike the other modes, isUnload keeps its default of false here.
        StartCoroutine(GotoRace(Constants.SCENE_EVENT_MENU));
    }

    public void OnClickHelp()
    {
        HelpScreen.Instance.Open(HelpScreen.Timing.RaceMenu);
    }

    private void SetBg()
    {
        var bgPrefab = CommonScene.GetInstance().GetRaceMenuBgPrefab();
        var bg = Utility.CreateGameObject(bgPrefab, bgParent);
        // The background prefab needs a child named Ship, or ship will be null when Setup runs.
        ship = bg.transform.Find("Ship");
    }

    private void SetArenaButton()
    {
        var arenaData = ArenaData.GetInstance();
        isOpenStep = UserData.GetPlayerData().step >= SettingMaster.Get<int>("step_open_arena");
        // SetArenaOpenTime, called next, sets interactable again and also applies isOpenStep.
        arenaButton.interactable = isOpenStep && !ArenaData.GetInstance().IsClosedArena();
        SetArenaOpenTime();
        // The close image also needs the open step, so players below it see only the disabled
        // button.
        arenaCloseImage.SetActive(arenaData.IsClosedArena() && isOpenStep);
        arenaBetaImage.gameObject.SetActive(arenaData.openStatus == ArenaData.ArenaOpenStatus.BETA && !arenaData.IsClosedArena());
        // The beta badge is grayed while the player has not reached the open step.
        arenaBetaImage.color = (isOpenStep == true) ? Color.white : Color.gray;
    }

    private void SetArenaOpenTime()
    {
        // Only the first five characters of each setting are shown, so "10:00:00" becomes "10:00".
        // A shorter string makes Substring throw ArgumentOutOfRangeException.
        string openTime = SettingMaster.Get<string>("arena_open_time").Substring(0, 5);
        string closeTime = SettingMaster.Get<string>("arena_close_time").Substring(0, 5);
        arenaOpenTimeText.text = string.Format("{0}～{1}", openTime, closeTime);
        // The hours text and panel appear only while the arena is over time and not closed.
        arenaOpenTimeText.gameObject.SetActive(ArenaData.GetInstance().IsArenaOverTime() && !ArenaData.GetInstance().IsClosedArena());
        arenaOpenTime.SetActive(ArenaData.GetInstance().IsArenaOverTime() && !ArenaData.GetInstance().IsClosedArena());
        arenaButton.interactable = isOpenStep && !ArenaData.GetInstance().IsArenaOverTime() && !ArenaData.GetInstance().IsClosedArena();
    }

    private bool CheckOpenArenaOverTime()
    {
        if (ArenaData.GetInstance().IsArenaOverTime())
        {
            arenaOverTimeDialog.Open(delegate (int o)
            {
                // Refreshes the hours display and the button state when the dialog calls back.
                SetArenaOpenTime();
            });
            // True tells OnClickArena not to start the race transition.
            return true;
        }
        return false;
    }

    void Update()
    {
        // Runs every frame, so the button is enabled again, for players past the open step, as
        // soon as the arena reopens while the screen is up.
        if (!ArenaData.GetInstance().IsClosedArena() && !ArenaData.GetInstance().IsArenaOverTime())
        {
            arenaButton.interactable = isOpenStep;
            arenaOpenTimeText.gameObject.SetActive(false);
            arenaOpenTime.SetActive(false);
        }
    }
}
