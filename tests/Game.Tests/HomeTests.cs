/*
 * Drives the game from the title into Home through a GameRun and the Engine frame loop, then
 * checks what Home and the scenes it opens show and what the member's data holds. OpenHome is the
 * shared start: it empties the save and the asset-bundle loader's static state, boots to the
 * title, optionally raises the member's step with repeated step requests, and waits for the scene
 * Home lands on. Tests reach private state through Field (reflection) and live components through
 * Active. The save, UserData, SceneController.sceneStack and BaseSystem are process-wide, so each
 * test begins with OpenHome or sets the state it needs, and Dispose clears the date Home records.
 */
using System;
using System.Linq;
using System.Reflection;
using Game;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test gets a new instance, so Dispose runs after every test; it only touches BaseSystem when
/// an instance exists.
/// </summary>
public class HomeTests : IDisposable {
  /// <summary>Home records the day it was entered in the process-wide BaseSystem; later tests start without it.</summary>
  public void Dispose() { if (BaseSystem.GetInstance() != null) BaseSystem.SetLastDateTime(default(DateTime)); }

  /// <summary>
  /// Casts whatever UnityPlayer.Find returns for type T, so a component of another type makes the
  /// cast throw.
  /// </summary>
  static T Active<T>() where T : Component { return (T)UnityPlayer.Find(typeof(T)); }
  /// <summary>
  /// Reads a private instance field by reflection; GetField with these flags does not see private
  /// fields declared on base classes, so the name must be declared on the object's own runtime
  /// type.
  /// </summary>
  static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

  /// <summary>Boots to the title, raises the member's step through /v1/member/step (past the tutorial when asked) and opens Home.</summary>
  static void OpenHome(GameRun run, bool pastTutorial, string lands = Constants.SCENE_LOGIN_BONUS) {
    // A new server knows no member of an earlier run: the save starts empty, as on a new install.
    SaveData.Delete();
    // Nor are an earlier run's asset bundles or their loader in this one.
    var abm = typeof(AssetBundles.AssetBundleManager);
    // Setting the static instance to null makes the next load create a new loader instead of
    // reusing one from an earlier run.
    abm.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    // Each of these static collections is cleared in place, so the new run neither sees finished
    // bundles nor waits on downloads from an earlier run.
    foreach (var name in new[] { "loadedBundles", "downloadings", "downloadingErrors", "inProgress" }) {
      var v = abm.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
      // Each field is treated as a dictionary or else cast to a list; a field of any other type
      // would make the cast throw.
      if (v is System.Collections.IDictionary d) d.Clear(); else ((System.Collections.IList)v).Clear();
    }
    // On failure the message lists the scenes activated so far and at most the first 600
    // characters of the screen; Math.Min keeps Substring in range when the screen is shorter.
    Assert.True(run.RunUntilScene(Constants.SCENE_TITLE), string.Join(",", run.activated) + " " + UnityPlayer.Screen().Substring(0, Math.Min(600, UnityPlayer.Screen().Length)));
    Debug.unityLogger.logEnabled = true;
    // The step is re-read after every answer, so as many step requests are sent as it takes to
    // reach 30; with pastTutorial false none are sent.
    while (pastTutorial && UserData.GetPlayerData().step < 30) {
      var c = new MemberStepConnection();
      c.Connect(false);
      // Fails the test if the request is not done within RunUntil's limit of 600.
      Assert.True(Engine.RunUntil(() => c.isDone, 600));
    }
    UnityPlayer.ChangeScene(Constants.SCENE_HOME);
    // Home moves on by itself, to the login-bonus scene by default; the failure message carries
    // the stored exception, the clock and whether a new bonus exists, the inputs that decide where
    // it lands.
    Assert.True(run.RunUntilScene(lands), string.Join(",", run.activated) + " " + BaseSystem.GetException() + " " + DateTime.Now + " " + LoginBonusContext.ExistsNewBonus() + " " + UnityPlayer.Screen().Length);
  }

  /// <summary>Closes the login-bonus pages one by one until the scene goes back.</summary>
  static void CloseBonuses(GameRun run) {
    // At most three closes, one per bonus page; the loop stops as soon as the scene is no longer
    // the login-bonus one, so fewer pages need fewer presses.
    for (int i = 0; i < 3 && run.ActiveScene == Constants.SCENE_LOGIN_BONUS; i++) {
      Active<LoginBonus.LoginBonusList>().OnClickClose();
      // Two seconds of frames let the page change or the scene change finish before the next
      // check.
      Engine.Run(2);
    }
  }

  /// <summary>Home with its bonuses closed, then the menu opened over it.</summary>
  static void OpenMenu(GameRun run) {
    // Without pastTutorial the member stays below step 30.
    OpenHome(run, false);
    CloseBonuses(run);
    Assert.True(run.RunUntilScene(Constants.SCENE_HOME));
    // The menu is opened from Home so that it sits above Home on the scene stack.
    HomeScene.GetInstance().OnClickMenu();
    Assert.True(run.RunUntilScene(Constants.SCENE_MENU));
  }

  [Fact]
  public void HomeShowsTheHeaderFromTheServerThenTheNewLoginBonusesThenTheUnseenNews() {
    using (var run = new GameRun()) {
      // Past the tutorial, Home lands on the new login bonuses.
      OpenHome(run, true);
      var player = UserData.GetPlayerData();
      // Day one of the normal bonus (1000 coins), of the campaign (20 diamonds) and the VIP bonus (5).
      Assert.Equal(4000, player.coin);
      Assert.Equal(125, player.diamond);
      // The header's stamina text reads as full, 30 of 30.
      Assert.Contains("activityNumText: Text \"30 / 30\"", UnityPlayer.Screen());
      // The login-bonus scene starts in NEW_BONUS mode because the bonuses were not taken yet.
      Assert.Equal(LoginBonusScene.Mode.NEW_BONUS, LoginBonusScene.GetStartMode());
      CloseBonuses(run);
      Assert.True(run.RunUntilScene(Constants.SCENE_INFORMATION));
      // Information opens over Home, so both are on the stack with Home below.
      Assert.Equal(new[] { Constants.SCENE_HOME, Constants.SCENE_INFORMATION }, SceneController.sceneStack);
      // Entering Home stamps the save with a positive lastOpenHomeTime.
      Assert.True(SaveData.GetInstance().lastOpenHomeTime > 0);
    }
  }

  [Fact]
  public void TheNewsListShowsTheRunningNewsHighestSortFirstAndOpensOneInTheWebView() {
    using (var run = new GameRun()) {
      OpenHome(run, true);
      CloseBonuses(run);
      Assert.True(run.RunUntilScene(Constants.SCENE_INFORMATION));
      // Three seconds of frames let the news list be loaded and drawn before the screen is read.
      Engine.Run(3);
      Assert.Contains("メンテナンスのお知らせ", UnityPlayer.Screen());
      // The first item is the highest-sorted running news, so its detail opens news 1.
      Active<Information.InformationItem>().OnClickDetailButton();
      Assert.True(run.RunUntilScene(Constants.SCENE_INFORMATION_WEB_VIEW));
      Assert.Equal(WebViewData.Title.Information, UserData.GetWebViewData().title);
      Assert.EndsWith("/news/1.html", UserData.GetWebViewData().url);
    }
  }

  [Fact]
  public void TheLampAndTheTreasureChickPayOnceTheirTimeHasComeAndNotBefore() {
    using (var run = new GameRun()) {
      OpenHome(run, false);
      CloseBonuses(run);
      Assert.True(run.RunUntilScene(Constants.SCENE_HOME));
      // realCoin holds the balance while the header's coin is held at 0; the diamond count is read
      // at the same moment for the chick's check.
      long coin = Field<long>(UserData.GetPlayerData(), "realCoin"), diamond = UserData.GetPlayerData().diamond;
      var panel = Active<CharacterPanel>();
      panel.OnClickLamp();
      Engine.Run(3);
      // Up to step 18 the header's coin stays 0 and the balance is held back.
      Assert.Equal(0, UserData.GetPlayerData().coin);
      // One lamp press pays 500 coins into the held-back balance.
      Assert.Equal(coin + 500, Field<long>(UserData.GetPlayerData(), "realCoin"));
      // After paying, the lamp's next time is set more than 50 minutes ahead of the server clock.
      Assert.True(UserData.GetPlayerData().lampTime > ServerDateTime.Now.AddMinutes(50));
      // Pressed again while the reward dialog is still up: the server gives nothing before the lamp's time.
      panel.OnClickLamp();
      Engine.Run(3);
      Assert.Equal(coin + 500, Field<long>(UserData.GetPlayerData(), "realCoin"));
      // The reward dialog must be closed before the treasure chick can be pressed.
      Active<Home.BonusDialog>().OnClickClose();
      Engine.Run(2);

      HomeScene.GetInstance().OnClickTreasure();
      Engine.Run(3);
      // The chick pays 5 diamonds, and its dialog names the reward.
      Assert.Equal(diamond + 5, UserData.GetPlayerData().diamond);
      Assert.Contains("ぴよダイヤ", UnityPlayer.Screen());
      Active<Home.BonusDialog>().OnClickClose();
      Engine.Run(2);
      // The chick has gone home; until treasure_chick_on passes, a press does nothing.
      HomeScene.GetInstance().OnClickTreasure();
      Engine.Run(3);
      Assert.Equal(diamond + 5, UserData.GetPlayerData().diamond);
    }
  }

  [Fact]
  public void TheMenuOpensOverHomeAndItsHelpIconPushesTheButtonThenOpensTheHelpPage() {
    using (var run = new GameRun()) {
      OpenMenu(run);
      // The menu opens over Home, so Home stays below it on the stack.
      Assert.Equal(new[] { Constants.SCENE_HOME, Constants.SCENE_MENU }, SceneController.sceneStack);
      // Icon 4 is the one that opens the help page in the web view.
      Active<MenuMain>().OnClickIcon(4);
      Assert.True(run.RunUntilScene(Constants.SCENE_WEB_VIEW));
      var web = UserData.GetWebViewData();
      Assert.Equal(WebViewData.Title.Help, web.title);
      Assert.EndsWith("/web/help.html", web.url);
      // After the help page opens, prevMainMenu is false.
      Assert.False(UserData.GetPlayerData().prevMainMenu);
    }
  }

  [Fact]
  public void EscapeOnHomeDuringTheTutorialDoesNothing() {
    using (var run = new GameRun()) {
      OpenHome(run, false);
      CloseBonuses(run);
      Assert.True(run.RunUntilScene(Constants.SCENE_HOME));
      // One frame lets Home settle before Escape is sent.
      Engine.Run(1);
      // Below the tutorial's last step the farm counts as open, so the quit dialog is not offered.
      Assert.False(HomeScene.GetInstance().OnEscape());
      // OnEscape returns false, and the quit dialog held in the private field stays inactive.
      Assert.False(Field<YesNoDialog>(HomeScene.GetInstance(), "applicationQuitDialog").gameObject.activeSelf);
    }
  }

  [Fact]
  public void TheHeaderRefillIsRefusedAtFullStaminaAndWithoutDiamondsShowsTheShortage() {
    using (var run = new GameRun()) {
      OpenHome(run, false);
      CloseBonuses(run);
      Assert.True(run.RunUntilScene(Constants.SCENE_HOME));
      var header = Active<CommonHeader>();
      long diamond = UserData.GetPlayerData().diamond;
      // The header's refill asks first; the Yes press is what sends the refill.
      header.OnClickAddActivity();
      Engine.Run(1);
      Active<YesNoDialog>().OnClickYes();
      Engine.Run(3);
      // Stamina is full: the server answers "max stamina" and spends nothing.
      Assert.True(Field<MessageBox>(header, "recoveryNotDialog").gameObject.activeSelf);
      Assert.Equal(diamond, UserData.GetPlayerData().diamond);
      Field<MessageBox>(header, "recoveryNotDialog").OnClickClose();
      Engine.Run(1);
      // With no diamonds the header shows the shortage dialog without asking the server.
      UserData.GetPlayerData().freeDiamond = 0;
      UserData.GetPlayerData().chargeDiamond = 0;
      header.OnClickAddActivity();
      Engine.Run(1);
      Active<YesNoDialog>().OnClickYes();
      Engine.Run(2);
      Assert.True(Field<YesNoDialog>(header, "diamondShortage").gameObject.activeSelf);
    }
  }

  /// <summary>
  /// flg_taked "0" marks a bonus as not taken and "1" as taken; expiry is only set for VIP bonuses
  /// here.
  /// </summary>
  static HomeResponse.LoginBonusData Bonus(string taked, string expiry = null) {
    return new HomeResponse.LoginBonusData { flg_taked = taked, expiry = expiry };
  }

  [Fact]
  public void ALoginBonusIsNewOnlyWhenPresentAndNotTakenAndAVipBonusLapsesAtItsExpiry() {
    var ctx = LoginBonusContext.GetInstance();
    // The server clock is set to the exact moment the first VIP bonus expires.
    ServerDateTime.SetNow("20260101120000");
    // A VIP bonus whose expiry equals the server's now counts as lapsed; the empty days array
    // means no campaign bonus.
    ctx.Set(null, new HomeResponse.LoginBonuses { normal = new[] { Bonus("0") }, days = new HomeResponse.LoginBonusData[0], vips = new[] { Bonus("0", "20260101120000") } });
    Assert.True(ctx.existsNewNormalBonus);
    Assert.False(ctx.existsNewCampaignBonus);
    Assert.False(ctx.existsNewVipBonus);
    // One new normal bonus is enough for ExistsNewBonus.
    Assert.True(LoginBonusContext.ExistsNewBonus());
    // Days is left null here, and ExistsDaysBonus reports false for it; the VIP bonus with a later
    // expiry counts as new.
    ctx.Set(null, new HomeResponse.LoginBonuses { normal = new[] { Bonus("1") }, vips = new[] { Bonus("0", "20260102000000") } });
    Assert.False(ctx.existsNewNormalBonus);
    Assert.True(ctx.existsNewVipBonus);
    Assert.False(ctx.ExistsDaysBonus());
    // Init clears the new-bonus flags but keeps data non-null.
    ctx.Init();
    Assert.False(LoginBonusContext.ExistsNewBonus());
    Assert.NotNull(ctx.data);
  }

  /// <summary>What a number view shows, read from its digit images left to right.</summary>
  static string Digits(NumericalValueView v) {
    // Each digit sprite's name with "digitSprite" removed gives its digit, and the comma sprite
    // gives ","; for example, sprites 4, comma, 0, 0, 0 read "4,000".
    return string.Concat(v.GetComponentsInChildren<Image>().Select(i => i.sprite.name == "commaSprite" ? "," : i.sprite.name.Replace("digitSprite", "")));
  }

  /// <summary>
  /// The hour at which a game day turns, read from the setting master for each use.
  /// </summary>
  static int MinusHour { get { return SettingMaster.Get<int>("login_bonus_minus_hour"); } }

  [Fact]
  public void TheHeaderDropsToALowerBalanceAtOnceCountsUpToAHigherOneAndCapsTheDiamonds() {
    using (var run = new GameRun()) {
      OpenHome(run, true);
      CloseBonuses(run);
      var header = Active<CommonHeader>();
      // coinNum and stoneNum are the header's private number views for coins and diamonds.
      NumericalValueView coin = Field<NumericalValueView>(header, "coinNum"), stone = Field<NumericalValueView>(header, "stoneNum");
      Assert.Equal("4,000", Digits(coin));
      Assert.Equal("125", Digits(stone));
      var player = UserData.GetPlayerData();
      player.coin = 3500;
      // A lower balance is shown at once on UpdateValues.
      header.UpdateValues();
      Assert.Equal("3,500", Digits(coin));
      player.coin = 9000;
      // A higher balance is not shown by UpdateValues; it waits for the count-up animation.
      header.UpdateValues();
      Assert.Equal("3,500", Digits(coin));
      header.PlayCountUpCoinAnimation();
      // Half a second into the count-up the old value is still shown; after one and a half seconds
      // in all it reads the new one.
      Engine.Run(0.5f);
      Assert.Equal("3,500", Digits(coin));
      Engine.Run(1);
      Assert.Equal("9,000", Digits(coin));
      // One and a half billion free diamonds are shown capped at nine nines by Setup.
      player.freeDiamond = 1500000000;
      header.Setup();
      Assert.Equal("999,999,999", Digits(stone));
    }
  }

  [Theory]
  [InlineData(5, false)]
  [InlineData(15, true)]
  public void TheRefillSpendsItsDiamondsOnTheServerOrShowsTheShortageWhenTheyAreTooFew(int diamonds, bool refilled) {
    // Today's bonuses already taken, so the member keeps exactly these diamonds.
    var day = DateTime.Now.AddHours(-4).ToString("yyyyMMdd");
    // GAMESERVER_MEMBER seeds the member the server creates: step 30, 2 stamina, and the given
    // free diamonds.
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", "{\"step\":30,\"stamina\":2,\"diamond_free\":" + diamonds + ",\"home\":{\"bonus_day\":\"" + day + "\",\"bonus_shown\":true}}");
    try {
      using (var run = new GameRun()) {
        // With no new bonus, Home lands on the news instead of the login bonuses.
        OpenHome(run, false, Constants.SCENE_INFORMATION);
        var header = Active<CommonHeader>();
        // The refill price is read from the setting master, so the expected balance follows it.
        int cost = SettingMaster.Get<int>("stamina_heal_use_diamond");
        header.OnClickAddActivity();
        Engine.Run(1);
        Active<YesNoDialog>().OnClickYes();
        Engine.Run(3);
        Assert.Equal(refilled, Field<MessageBox>(header, "recoveryMessage").gameObject.activeSelf);
        Assert.Equal(!refilled, Field<YesNoDialog>(header, "diamondShortage").gameObject.activeSelf);
        // For example, with 5 diamonds and a cost above 5 the shortage dialog shows and the
        // balance stays 5; with enough diamonds the cost is taken.
        Assert.Equal(refilled ? diamonds - cost : diamonds, UserData.GetPlayerData().diamond);
      }
    } finally { Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", null); }
  }

  [Fact]
  public void TheNewBonusesPageVipCampaignNormalAndTheCampaignPeriodTurnsAtTheBonusHour() {
    using (var run = new GameRun()) {
      OpenHome(run, true);
      // The pages come in order VIP, campaign, normal; each close moves to the next.
      var list = Active<LoginBonus.LoginBonusList>();
      Assert.EndsWith("まで", Field<Text>(list, "vipText").text);
      list.OnClickClose();
      Engine.Run(2);
      int h = MinusHour;
      // Both ends of the campaign period are shifted by the bonus hour, the end by one second
      // less; with h of 4, the start reads 4:00 on the first day and the end 3:59 on the day after
      // the last.
      string start = new DateTime(2020, 1, 1).AddHours(h).ToString("yyyy/MM/dd H:mm"), end = new DateTime(2099, 12, 31).AddHours(h).AddSeconds(-1).ToString("yyyy/MM/dd H:mm");
      Assert.Equal(start + "～" + end, Field<Text>(list, "campaignText").text);
      list.OnClickClose();
      Engine.Run(2);
      Assert.Equal("ログイン1日目", Field<Text>(list, "normalText").text);
      list.OnClickClose();
      // Closing the last page leaves the login-bonus scene for the news, and the new-bonus state
      // is cleared.
      Assert.True(run.RunUntilScene(Constants.SCENE_INFORMATION));
      Assert.False(LoginBonusContext.ExistsNewBonus());
    }
  }

  [Fact]
  public void EnteringHomeStartsTheGameDayWhichTurnsAtTheBonusHourForEveryCheckedSceneButHome() {
    using (var run = new GameRun()) {
      OpenHome(run, true);
      // lastDateTime is the private moment BaseSystem records when Home is entered.
      var entered = Field<DateTime>(BaseSystem.GetInstance(), "lastDateTime");
      Assert.True((ServerDateTime.Now - entered).TotalMinutes < 1);
      int h = MinusHour;
      // The next turn: shift back by h, take the date, add a day, add h; with h of 4 and entry at
      // 02:30, that is 22:30 the day before, then midnight today, then 04:00 today.
      var turn = entered.AddHours(-h).Date.AddDays(1).AddHours(h);
      // CheckDate reports the day as changed only from the turn itself, not one second before.
      Assert.False(BaseSystem.CheckDate(turn.AddSeconds(-1), -h));
      Assert.True(BaseSystem.CheckDate(turn, -h));
      // Home is not a date-checked scene, while the quest scene is.
      Assert.False(BaseGameScene.IsDateCheckScene(Constants.SCENE_HOME));
      Assert.True(BaseGameScene.IsDateCheckScene(Constants.SCENE_QUEST));
    }
  }

  [Fact]
  public void TheBannerBoardLightsTheCenteredBannersLampMovesOnAfterFiveSecondsAndOpensTheNews() {
    using (var run = new GameRun()) {
      OpenHome(run, true);
      CloseBonuses(run);
      Assert.True(run.RunUntilScene(Constants.SCENE_INFORMATION));
      // Escape on the news goes back to Home below it.
      Active<InformationScene>().OnEscape();
      Assert.True(run.RunUntilScene(Constants.SCENE_HOME));
      var board = Active<Home.BannerBoard>();
      // Passing true to GetComponentsInChildren includes inactive lamps, so the index matches the
      // banner index.
      var lamps = Field<GameObject>(board, "lampGoup").GetComponentsInChildren<Image>(true);
      // Centering banner 1 lights lamp 1 and leaves the others unlit.
      board.OnCenterChanged(1);
      Assert.Equal(new[] { "lampSprites0", "lampSprites1", "lampSprites0" }, lamps.Take(3).Select(l => l.sprite.name));
      // Five seconds after the last change the board moves on to the next banner (looping); once there, the right button to the one after.
      var panel = Field<Farm.ScrollSnapAndLoop>(board, "scrollPanel");
      // centerIndex and the banner count come from the private fields of the scroll panel and the
      // board.
      int center = Field<int>(panel, "centerIndex"), count = Field<System.Collections.IList>(board, "banners").Count;
      // 4.5 seconds is under the five-second wait, so the center has not moved yet.
      Engine.Run(4.5f);
      Assert.Equal(center, Field<int>(panel, "centerIndex"));
      Engine.Run(1);
      // One more second passes the five seconds; the modulo makes the last banner wrap to the
      // first.
      Assert.Equal((center + 1) % count, Field<int>(panel, "centerIndex"));
      // The board tells the lamps (the scene's listener on its center change).
      Assert.Equal("lampSprites1", lamps[(center + 1) % count].sprite.name);
      Engine.Run(1);
      // The right button moves the center one further, to center + 2 modulo the count.
      board.OnClickRight();
      Engine.Run(1);
      Assert.Equal((center + 2) % count, Field<int>(panel, "centerIndex"));
      // Pressing the centered banner opens the news over Home.
      board.OnClickBanner();
      Assert.True(run.RunUntilScene(Constants.SCENE_INFORMATION));
      Assert.Equal(new[] { Constants.SCENE_HOME, Constants.SCENE_INFORMATION }, SceneController.sceneStack);
    }
  }
  [Fact]
  public void TheLoginBonusPageShowsEveryDayItsLabelAndIconAndItsStampOnlyOnTheDaysReached() {
    using (var run = new GameRun()) {
      OpenHome(run, true);
      var list = Active<LoginBonus.LoginBonusList>();
      // From the VIP page to the campaign's: day 1 of its 2 reached.
      list.OnClickClose();
      Engine.Run(2);
      // The campaign page's day items are the LoginBonusItem components under itemParent.
      var days = Field<Transform>(list, "itemParent").GetComponentsInChildren<LoginBonus.LoginBonusItem>();
      // A stamp is shown only on reached days; the stamp's parent object is what gets turned on.
      Assert.Equal(new[] { true, false }, days.Select(d => d.GetStampObject().transform.parent.gameObject.activeSelf));
      Assert.Equal(new[] { "1", "2" }, days.Select(d => Field<UnityEngine.UI.Text>(d, "daysText").text));
      // The null-conditional gives null for an icon with no sprite, which would fail the
      // comparison.
      Assert.Equal(new[] { "900101", "600101" }, days.Select(d => Field<UnityEngine.UI.Image>(d, "icon").sprite?.name));
    }
  }

  [Fact]
  public void HomeShowsThePresentFriendAndMissionBadgesAndTheHomeworkTickerFromItsAnswer() {
    using (var run = new GameRun()) {
      OpenHome(run, true);
      CloseBonuses(run);
      Assert.True(run.RunUntilScene(Constants.SCENE_INFORMATION));
      // A new member: presents not received, followers and missions not yet seen, the login mission cleared and not claimed.
      var home = HomeScene.GetInstance();
      // All three badges must be active; the field name is passed as the failure message.
      foreach (var badge in new[] { "presentBadge", "friendBadge", "missionBadge" }) Assert.True(Field<GameObject>(home, badge).activeSelf, badge);
      // The homework icon's animator is in its Homework state.
      Assert.True(Field<Animator>(home, "homeWorkIcon").GetCurrentAnimatorStateInfo(0).IsName("Homework"));
      // The new member has two new followers.
      Assert.Equal(2, UserData.GetPlayerData().newFollower);
    }
  }

  [Fact]
  public void TheSavedVolumesAreAppliedAtStart() {
    using (var run = new GameRun()) {
      // An earlier run's options: BGM 40, SE 20 of 100.
      var save = SaveData.GetInstance();
      // The volumes are saved before the title starts, so they are read from the save at startup.
      save.bgmVolume = 40;
      save.seVolume = 20;
      save.Save();
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      // Saved volumes run from 0 to 100 and are applied as fractions: 40 becomes 0.4 and 20
      // becomes 0.2, compared to 3 decimals.
      Assert.Equal(0.4f, SoundManager.GetInstance().GetBgmVolume(), 3);
      Assert.Equal(0.2f, SoundManager.PlaySe(Placeholders.Blank<AudioClip>("se")).volume, 3);
    }
  }
  [Fact]
  public void VariousInformationGoesBackToTheMenuAfterAPageWithHomeStillBelow() {
    using (var run = new GameRun()) {
      OpenMenu(run);
      // Icon 6 opens the various-information scene from the menu.
      Active<MenuMain>().OnClickIcon(6);
      Assert.True(run.RunUntilScene(Constants.SCENE_VARIOUS_INFORMATION));
      Active<VariousInformationScene>().OnClickIcon(0);
      Assert.True(run.RunUntilScene(Constants.SCENE_WEB_VIEW));
      // The web view's back past the end-of-service check: the scene opens over Home again, the web view its previous scene.
      Active<WebViewScene>().OpenScene(Constants.SCENE_VARIOUS_INFORMATION);
      Assert.True(run.RunUntilScene(Constants.SCENE_VARIOUS_INFORMATION));
      Active<VariousInformationScene>().OnClickBack();
      // Back from that scene returns to the menu, leaving Home and the menu on the stack.
      Assert.True(run.RunUntilScene(Constants.SCENE_MENU));
      Assert.Equal(new[] { Constants.SCENE_HOME, Constants.SCENE_MENU }, SceneController.sceneStack);
      // Home stays loaded under the scenes opened over it.
      Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName(Constants.SCENE_HOME).isLoaded);
    }
  }
}
