/*
 * Walks the tutorial through its steps in the in-process player, reusing TitleTests' helpers
 * through using static. Most tests start a new account at the title, sometimes with the step the
 * game server gives new members set through AtStep. They then drive guide windows, skip windows
 * and screens by calling click handlers, and wait on the player's step or the active scene. The
 * helpers share the message window found by type: TapThrough waits for it to reach its "End"
 * state, and TapGuide waits until it points at a given transform. Steps are compared as
 * TutorialScreen.Step values cast to int, so the tests follow that enum's numbering.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Core.Net;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TitleTests;

/// <summary>Jobs 6, 8, 9: loading and name entry, the tutorial's steps and skips, help and tips, the announcement.</summary>
public class TutorialTests {
  /// <summary>A new account at the title, with the scene opened behind the end-date check.</summary>
  static GameRun Behind(string scene, string active = null) {
    // TitleScreen runs first so the account exists before the scene change.
    var run = new GameRun();
    TitleScreen(run);
    // ChangeScene then moves past the title, so the scene opens behind the end-date check.
    UnityPlayer.ChangeScene(scene);
    // active lets a caller wait on a different scene name than the one requested; the farm tests
    // request Farm and wait on Home.
    Assert.True(run.RunUntilScene(active ?? scene));
    return run;
  }

  /// <summary>Runs the body with the server stand-in making its new member at the step (GAMESERVER_MEMBER_STEP).</summary>
  static void AtStep(TutorialScreen.Step step, Action body) {
    // The step goes in as its decimal number. It is set before body builds its GameRun because the
    // member is made during the boot.
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER_STEP", ((int)step).ToString());
    // The variable is cleared even when body throws, so a failing test does not change later
    // tests' new members.
    try { body(); } finally { Environment.SetEnvironmentVariable("GAMESERVER_MEMBER_STEP", null); }
  }

  /// <summary>
  /// Returns the first MessageWindow found, or null when none exists. Callers poll it each frame
  /// because the window can be replaced.
  /// </summary>
  static MessageWindow Window() { return UnityEngine.Object.FindObjectOfType<MessageWindow>(); }

  /// <summary>Taps the message window until its message has ended, then once more to close it.</summary>
  static void TapThrough() {
    var w = Window();
    // state is compared through ToString, so this works on the field's value whatever its type.
    // "End" means the message has been fully shown, and only then does a tap close it.
    Assert.True(Engine.RunUntil(() => F<object>(w, "state").ToString() == "End", 600));
    w.OnClickFrame();
  }

  /// <summary>Runs until the guide points at a button under the target, then taps it.</summary>
  static void TapGuide(Transform target) {
    // Both conditions are needed: the target can already be set while the window is not yet
    // "Active".
    Assert.True(Engine.RunUntil(() => F<Transform>(Window(), "target") == target && F<object>(Window(), "state").ToString() == "Active", 600));
    // GetComponentInChildren also checks the target itself, so the button may sit on the target or
    // below it.
    target.GetComponentInChildren<Button>().onClick.Invoke();
  }

  static void Enter(NameInputScreen s, string name) {
    // The name is typed by setting the field directly. OnEndEditName then runs the same check an
    // edit's end would.
    s.OnClickChange();
    F<InputField>(s, "nameInput").text = name;
    s.OnEndEditName();
  }

  /// <summary>
  /// Changes only the local player data; the server's copy is untouched.
  /// </summary>
  static void Step(int step) { UserData.GetPlayerData().step = step; }

  static string ReturnPoint() {
    string scene = null;
    // The callback can run frames later, after a request, so scene starts as null and is polled
    // until set.
    TutorialScreen.Instance.GetReturnPointScene(s => scene = s);
    Assert.True(Engine.RunUntil(() => scene != null, 600));
    return scene;
  }

  [Fact]
  public void LoadingDownloadsThenTheNameIsKeptAndTheSkipLeadsToTheAreaSelection() {
    using (var run = Behind(Constants.SCENE_LOADING)) {
      var loading = Find<LoadingScene>();
      // The download counts as done once the saved data version matches BaseSystem's. Only then
      // does the next button show and the effect bundle sit in the cache.
      Assert.True(Engine.RunUntil(() => SaveData.GetInstance().dataVersion == BaseSystem.GetDataVersion(), 600));
      Assert.True(F<GameObject>(loading, "nextButton").activeSelf);
      Assert.True(AssetBundles.AssetBundleManager.ExistsCache(Game.Core.Data.AssetData.EFFECT_BUNDLE_NAME));

      loading.OnClickNext();
      // Two messages come between the next button and the name screen.
      TapThrough();
      TapThrough();
      var names = Find<NameInputScreen>();
      Assert.True(F<GameObject>(names, "registration").activeSelf);
      // An empty name hides the registration panel and shows the first error content. Closing the
      // error brings the panel back.
      Enter(names, "");
      Assert.False(F<GameObject>(names, "registration").activeSelf);
      Assert.True(F<List<GameObject>>(F<InputErrorDialog>(names, "messageBox"), "contents")[0].activeSelf);
      F<InputErrorDialog>(names, "messageBox").OnClickClose();
      Assert.True(Engine.RunUntil(() => F<GameObject>(names, "registration").activeSelf, 600));

      Enter(names, "ピヨ子");
      Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().name == "ピヨ子", 600));
      names.OnClickDecision();
      // The decision is sent to the server, and the step is polled until the reply arrives.
      Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.NameDetermination, 600));
      // The following message includes the name just chosen.
      Assert.True(Engine.RunUntil(() => F<string>(Window(), "messageData") == "ピヨ子、よろしくね！", 600));
      TapThrough();
      var skip = UnityEngine.Object.FindObjectOfType<TutorialSkip1Window>();
      Assert.NotNull(skip);
      // The first skip's yes sets the first normal area and stage 1 and moves the step to the area
      // selection. The scene change after it ends in an open system dialog.
      skip.OnClickSkipYes();
      Assert.True(Engine.RunUntil(() => SaveData.GetInstance().questNowAreaId == TutorialScreen.AREA1_NORMAL_ID, 600));
      Assert.Equal((int)TutorialScreen.Step.AreaSelectionScreen, UserData.GetPlayerData().step);
      Assert.Equal(1, SaveData.GetInstance().questNowStage);
      Engine.Run(1);
      Assert.True(Game.Core.Ui.SystemView.IsOpenedDialog());
    }
  }

  [Theory]
  [InlineData("あいうえおかきくけこさし", "あいうえおかきくけこ", 0)]
  [InlineData("NGWORDさん", "", 1)]
  public void ALongNameIsCutAndSentAndAnNgWordIsRefused(string typed, string kept, int error) {
    using (var run = Behind(Constants.SCENE_LOADING)) {
      var names = Find<NameInputScreen>();
      var contents = F<List<GameObject>>(F<InputErrorDialog>(names, "messageBox"), "contents");
      Enter(names, typed);
      // contents[error] must show and the other hide: index 0 for the overlong name, 1 for the
      // refused word. 1 - error picks the other of the two.
      Assert.True(Engine.RunUntil(() => contents[error].activeSelf && !contents[1 - error].activeSelf, 600));
      Engine.Run(1);
      // Twelve characters typed keep their first ten; the refused word keeps nothing. ?? "" covers
      // a name never stored.
      Assert.Equal(kept, UserData.GetPlayerData().name ?? "");
    }
  }

  [Theory]
  [InlineData(TutorialScreen.Step.First, "Home")]
  [InlineData(TutorialScreen.Step.HomeFarmIndependentTray, "Home")]
  [InlineData(TutorialScreen.Step.Race2Start, "Quest")]
  [InlineData(TutorialScreen.Step.Race1End, "Quest")]
  [InlineData(TutorialScreen.Step.AreaSelectionScreen, "Quest")]
  [InlineData(TutorialScreen.Step.GachaTop, "Gacha")]
  [InlineData(TutorialScreen.Step.SwapCharacter, "Farm")]
  [InlineData(TutorialScreen.Step.AnnouncementBanner, "Announcement")]
  [InlineData(TutorialScreen.Step.ArenaRelease, "Home")]
  public void EachStepReturnsToItsScene(TutorialScreen.Step step, string scene) {
    using (var run = new GameRun()) {
      TitleScreen(run);
      Step((int)step);
      // Only the area selection step clears isSetFootprint on its way back; every other step
      // leaves it set.
      UserData.GetPlayerData().isSetFootprint = true;
      Assert.Equal(scene, ReturnPoint());
      Assert.Equal(step != TutorialScreen.Step.AreaSelectionScreen, UserData.GetPlayerData().isSetFootprint);
    }
  }

  [Fact]
  public void StepsLeftHalfDoneAreFinishedOnTheServerBeforeReturning() {
    using (var run = new GameRun()) {
      TitleScreen(run);
      // A new account is at step 1 and returns to Home without changing its step.
      Assert.Equal("Home", ReturnPoint());
      Assert.Equal(1, UserData.GetPlayerData().step);
      TutorialScreen.Instance.AddStep();
      Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.NameDetermination, 600));
      // After AddStep reaches NameDetermination, asking for the return point also finishes that
      // step on the server, leaving the player at HomeScreen.
      Assert.Equal("Home", ReturnPoint());
      Assert.Equal((int)TutorialScreen.Step.HomeScreen, UserData.GetPlayerData().step);

      var skip = TutorialScreen.ConnectSkipMember(1);
      // ConnectSkipMember returns an enumerator, which is stepped by hand once per frame until
      // MoveNext gives false.
      Assert.True(Engine.RunUntil(() => !skip.MoveNext(), 600));
      Assert.Equal((int)TutorialScreen.Step.Race1End, UserData.GetPlayerData().step);
      Assert.Equal(1, SaveData.GetInstance().questNowStage);
      // The skip leaves the player at Race1End with stage 1. The next return point advances it to
      // Race2Start and names the quest scene.
      Assert.Equal("Quest", ReturnPoint());
      Assert.Equal((int)TutorialScreen.Step.Race2Start, UserData.GetPlayerData().step);
    }
  }

  [Fact]
  public void TheGuideOnHomeShowsItsMessagesThenAdvancesTheStep() {
    AtStep(TutorialScreen.Step.TightenTheTutorial, () => {
      using (var run = Behind(Constants.SCENE_HOME)) {
        // Home shows guides 105 and 106 in order, then takes the step on to the announcement
        // banner.
        Assert.True(Engine.RunUntil(() => F<string>(Window(), "messageData") == "ガイド 105", 600));
        TapThrough();
        Assert.Equal("ガイド 106", F<string>(Window(), "messageData"));
        TapThrough();
        Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.AnnouncementBanner, 600));
      }
    });
  }

  [Fact]
  public void TheFarmTutorialsLevelUpRanksUpTheMemberTheThreeTutorialRacesLeft() {
    AtStep(TutorialScreen.Step.LevelUpRankUp, () => {
      using (var run = new GameRun()) {
        TitleScreen(run);
        // The three tutorial stages finished as a race sends its finish, then the first character's training (steps 15-17, the free course).
        foreach (var stage in new[] { 101001, 101002, 101003 }) {
          // Each start's log_id is passed to its finish, and every finish must answer 200.
          var start = Done(new QuestStartConnection(stage, 1));
          Assert.Equal(200, Done(new QuestFinishConnection(start.GetResponse().log_id, 1, 50, 0, 0, null, new List<string>(), 0, 0, new List<string>(), 0, 0, 0, 0,
            new List<int>(), new List<string>(), false, false, false, 0, 0, 0, 0)).responseCode);
        }
        // A training on character "1" is started and force-ended at once so its result is ready
        // when the farm opens.
        Done(new TrainingStartConnection("1", "4"));
        Done(new TrainingForceendConnection("1"));
        UnityPlayer.ChangeScene(Constants.SCENE_FARM);
        // The farm request is awaited under the Home scene name, as Behind does for the farm.
        Assert.True(run.RunUntilScene(Constants.SCENE_HOME));
        // The level-up's tips and guides 87-89, then the level-up button's guide.
        Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<Tips>() != null, 600));
        UnityEngine.Object.FindObjectOfType<Tips>().OnClickOkButton();
        TapThrough();
        TapThrough();
        TapThrough();
        var farm = UnityEngine.Object.FindObjectOfType<FarmScenario>();
        TapGuide(F<Transform>(farm, "buttonLevelUp"));
        // After the guide's tap, the menu's level-up handler is called to perform the level-up
        // itself.
        F<Farm.CharacterMenuContent>(farm, "charactermenuContent1").OnClickLevelUp();
        // The level-up dialog's guide; its close shows the rank-up the level-up's member exp makes.
        TapGuide(F<Transform>(farm, "levelUpCloseButton"));
        F<Transform>(farm, "levelUpCloseButton").GetComponent<MessageBox>().OnClickClose();
        // Closing the level-up dialog shows the rank-up effect, and the player's rank is then 2.
        Assert.True(Engine.RunUntil(() => F<Farm.RankUpEffect>(farm, "rankUpEffect").gameObject.activeSelf, 600));
        Assert.Equal(2, UserData.GetPlayerData().rank);
      }
    });
  }

  [Fact]
  public void TheLeaderChangeGoesOnThroughTheHomeButtonGuideToTheHomeStep() {
    AtStep(TutorialScreen.Step.LeaderCharacteristics, () => {
      using (var run = Behind(Constants.SCENE_FARM, Constants.SCENE_HOME)) {
        // The leader's traits: a focus, guides 102 and 103, then the leader button's guide; its tap (and the panel's change) takes step 26.
        Assert.True(Engine.RunUntil(() => F<object>(Window(), "state").ToString() == "Active", 600));
        Window().OnClickFrame();
        TapThrough();
        TapThrough();
        var farm = UnityEngine.Object.FindObjectOfType<FarmScenario>();
        TapGuide(F<Transform>(farm, "leaderButton"));
        // Slot 0 is chosen; the step then moves to ChangeLeader once the server answers.
        Find<Farm.TeamingPanel>().OnClickLeader(0);
        Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.ChangeLeader, 600));
        // Guide 104, then the home button's guide: its tap takes the step to Home's.
        Assert.True(Engine.RunUntil(() => F<string>(Window(), "messageData") == "ガイド 104", 600));
        TapThrough();
        // The guide's target is the home button's parent, so TapGuide compares against that
        // transform and still finds the button below it.
        TapGuide(CommonMenuScene.GetInstance().HomeButton.transform.parent);
        Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.TightenTheTutorial, 600));
      }
    });
  }

  [Fact]
  public void ATutorialRaceResultGuidesToItsLastTouchThenTakesItsStepBeforeTheQuest() {
    AtStep(TutorialScreen.Step.Race1End, () => {
      using (var run = new GameRun()) {
        RaceTests.StartRace(run, TutorialScreen.TUTORIAL_STAGE1_ID);
        // The race's tips and first guides are tapped through and its start-dash guide skipped; its finish takes the step to the result's.
        Assert.True(Engine.RunUntil(() => {
          UnityEngine.Object.FindObjectOfType<Tips>()?.OnClickOkButton();
          bool end = Window() != null && F<object>(Window(), "state").ToString() == "End";
          if (end && F<string>(Window(), "messageData") != "ガイド 14") Window().OnClickFrame();
          return end && F<string>(Window(), "messageData") == "ガイド 14";
        }, 60 * 30));
        // The skip button opens a confirm; one unit of time passes before its yes.
        Window().OnClickSkip();
        Engine.Run(1f);
        Window().OnClickSkipYes();
        Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.Race1Result, 60 * 200));
        UnityPlayer.ChangeScene(Constants.SCENE_RACE_RESULT);
        Assert.True(run.RunUntilScene(Constants.SCENE_RACE_RESULT));
        // Taps move the result on; its last touch layer, the way on to the area selection, is guided.
        var result = Find<RaceResultScene>();
        var touch = F<GameObject>(result, "touchScreen").transform;
        Assert.True(Engine.RunUntil(() => {
          // The screen is tapped every 60th frame until the tutorial blocks input for its guide.
          if (Time.frameCount % 60 == 0) result.OnClickTouchScreen();
          return TutorialScreen.Instance.GetIsBlock();
        }, 60 * 60));
        // The guide must be aimed at the result's touch layer.
        Assert.Same(touch, F<Transform>(Window(), "target"));
        touch.GetComponentInChildren<Button>().onClick.Invoke();
        // The guided button is pressed, then the screen is tapped once more to move the result on.
        result.OnClickTouchScreen();
        // The result ends taking the step, then changes to the quest (stopped by the end-date check).
        Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.Race2Start, 60 * 20));
      }
    });
  }

  [Fact]
  public void SkipStageAdvancesToTheGivenStepAndTheSecondSkipEndsTheTutorial() {
    using (var run = new GameRun()) {
      TitleScreen(run);
      bool done = false;
      // The skip sets the given step directly. Its callback marks that the server has answered.
      TutorialScreen.Instance.SetSkipStage(2, (int)TutorialScreen.Step.Race2Result, () => done = true);
      Assert.True(Engine.RunUntil(() => done, 600));
      Assert.Equal((int)TutorialScreen.Step.Race2Result, UserData.GetPlayerData().step);

      bool ended = false;
      TutorialScreen.Instance.OpenSkip2Window(() => ended = true);
      var window = UnityEngine.Object.FindObjectOfType<TutorialSkip2Window>();
      // The window hides at once, before the server's answer moves the step to TightenTheTutorial.
      window.OnClickSkipYes();
      Assert.False(window.gameObject.activeSelf);
      Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.TightenTheTutorial, 600));
      Assert.True(TutorialScreen.Instance.GetIsTutorial());
      Assert.True(Engine.RunUntil(() => Game.Core.Ui.SystemView.IsOpenedDialog(), 600));
      // The callback given to OpenSkip2Window has not run even after the system dialog opens; the
      // tutorial is still marked as running.
      Assert.False(ended);
    }
  }

  [Fact]
  public void DecliningTheSecondSkipKeepsTheGachaStepUntilHomesFarmGuideIsTapped() {
    AtStep(TutorialScreen.Step.GachaTop, () => {
      using (var run = Behind(Constants.SCENE_GACHA)) {
        // Guide 95, the second skip declined, then the home button's guide; the step stays for Home's farm guide to take.
        Assert.True(Engine.RunUntil(() => F<string>(Window(), "messageData") == "ガイド 95", 600));
        TapThrough();
        UnityEngine.Object.FindObjectOfType<TutorialSkip2Window>().OnClickSkipNo();
        TapGuide(CommonMenuScene.GetInstance().HomeButton.transform.parent);
        // Two units of time pass so that any step change would show before the step is checked as
        // unchanged.
        Engine.Run(2f);
        Assert.Equal((int)TutorialScreen.Step.GachaTop, UserData.GetPlayerData().step);
        UnityPlayer.ChangeScene(Constants.SCENE_HOME);
        Assert.True(run.RunUntilScene(Constants.SCENE_HOME));
        TapGuide(F<Transform>(UnityEngine.Object.FindObjectOfType<HomeScenario>(), "farmButton"));
        // After the guide's tap, the home scene's farm handler performs the move that takes the
        // step to the farm screen.
        Find<HomeScene>().OnClickFarm();
        Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == (int)TutorialScreen.Step.FarmScreen, 600));
      }
    });
  }

  [Fact]
  public void AnUnknownTutorialStageIsRefusedAndReportedAsAnError() {
    using (var run = new GameRun()) {
      TitleScreen(run);
      bool failed = false;
      // Stage 9 is refused: the failure callback runs and the player stays at step 1.
      var skip = TutorialScreen.ConnectSkipMember(9, null, () => failed = true);
      Assert.True(Engine.RunUntil(() => !skip.MoveNext(), 600));
      Assert.True(failed);
      Assert.Equal(1, UserData.GetPlayerData().step);
    }
  }

  [Fact]
  public void HelpOpensOncePerTopicKeptInTheSaveDataItsArrowsFollowItsPagesAndTheBackKeyClosesItOnlyWhileOpen() {
    using (var run = new GameRun()) {
      TitleScreen(run);
      var help = HelpScreen.Instance;
      // OnEscape returns false while help is closed, leaving the back key to others.
      Assert.False(help.OnEscape());
      Assert.True(help.Open(HelpScreen.Timing.Quest));
      // Opening records the topic in the save data's isTipsFlags; that record makes a later plain
      // Open of the same topic return false.
      Assert.Contains((int)HelpScreen.Timing.Quest, SaveData.GetInstance().isTipsFlags);
      var ok = F<Button>(help, "okButton");
      var pages = F<PageScrollRect>(help, "pageScrollRect");
      GameObject right = F<GameObject>(pages, "rightButton"), left = F<GameObject>(pages, "leftButton");
      // On the first page only the right arrow shows. The ok button stays disabled until a later
      // page is reached.
      Assert.True(right.activeSelf && !left.activeSelf);
      Engine.Run(0.1f);
      Assert.False(ok.interactable);
      pages.OnClickNextArrow();
      // While the page scrolls, both arrows are hidden.
      Assert.False(right.activeSelf || left.activeSelf);
      Engine.Run(1);
      Assert.Equal(1, pages.NowPageNumber);
      // Page 1 is the last here: only the left arrow shows and ok becomes usable.
      Assert.True(ok.interactable && left.activeSelf && !right.activeSelf);
      Assert.True(help.OnEscape());
      Assert.False(F<GameObject>(help, "frame").activeSelf);
      // The back key closes the frame and resets the pager to page 0.
      Assert.Equal(0, pages.NowPageNumber);

      Assert.False(help.Open(HelpScreen.Timing.Quest));
      // Passing false as the third argument opens the topic despite its record, with ok usable at
      // once.
      Assert.True(help.Open(HelpScreen.Timing.Quest, null, false));
      Engine.Run(0.1f);
      Assert.True(ok.interactable);
      help.OnClickOkButton();
      Assert.False(F<GameObject>(help, "frame").activeSelf);
    }
  }

  [Fact]
  public void TipsOpenOnTheirTopicAndCloseWithTheirCallback() {
    using (var run = new GameRun()) {
      TitleScreen(run);
      bool closed = false;
      TutorialScreen.Instance.OpenTips(Tips.Timing.Gacha, () => closed = true);
      var tips = UnityEngine.Object.FindObjectOfType<Tips>();
      Assert.NotNull(tips);
      // dataNumber holds the topic's enum value as an int.
      Assert.Equal((int)Tips.Timing.Gacha, F<int>(tips, "dataNumber"));
      Assert.False(F<Button>(tips, "okButton").interactable);
      // ok stays disabled until the pager moves on; then it calls the callback and hides the tips.
      F<PageScrollRect>(tips, "pageScrollRect").OnClickNextArrow();
      Engine.Run(0.1f);
      Assert.True(F<Button>(tips, "okButton").interactable);
      tips.OnClickOkButton();
      Assert.True(closed);
      Assert.False(tips.gameObject.activeSelf);
    }
  }

  [Fact]
  public void TheAnnouncementShowsThePagerAfterThePurchaseEndAndItsOkAddsAStep() {
    using (var run = Behind(Constants.SCENE_ANNOUNCEMENT)) {
      var banner = UnityEngine.Object.FindObjectOfType<Announcement.BannerController>();
      var pagers = F<PageScrollRect[]>(banner, "pageScrollRects");
      // Of the two pagers, only the second shows, and the third page is hidden.
      Assert.False(pagers[0].gameObject.activeSelf);
      Assert.True(pagers[1].gameObject.activeSelf);
      Assert.False(banner.transform.Find("Pages/Page3").gameObject.activeSelf);
      Find<AnnouncementScene>().OnClickOk();
      // The ok adds a step, moving a new account from 1 to 2, and a system dialog opens after it.
      Assert.True(Engine.RunUntil(() => UserData.GetPlayerData().step == 2, 600));
      Assert.True(Engine.RunUntil(() => Game.Core.Ui.SystemView.IsOpenedDialog(), 600));
    }
  }
}
