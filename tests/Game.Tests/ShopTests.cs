/*
 * Exercises the shop's exchanges and store purchases, the age check, analytics events and local
 * notices on pause, all against one shared GameRun. Start boots once for the whole collection and
 * Open only changes scene. State such as the birthday, item counts and SaveData flags therefore
 * carries from test to test, and tests that change flags or add characters put them back. Kpi
 * reads counters from the server's data file, Printed captures what analytics write to the
 * console, and Notices reads the Android bridge's call record. The Collection attribute keeps
 * these tests from running in parallel with one another.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Game;
using Game.Core.Net;
using Shop;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Jobs 26 (shop), 44 (in-app purchase), 45 (analytics) and 46 (local notifications).</summary>
[Collection("Shop and gacha")]
public class ShopTests {
  internal static T Field<T>(object o, string name) {
    // Searches only the runtime type's own fields. An unknown name leaves GetField returning null,
    // and the call then throws NullReferenceException.
    return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
  }

  /// <summary>One start of the game up to the title for the whole collection (a second start in one process stops at the version check).</summary>
  static GameRun shared;

  internal static GameRun Start() {
    if (shared == null) {
      shared = new GameRun();
      // On failure the message lists the scenes that did activate, showing where the boot stopped.
      Assert.True(shared.RunUntilScene(Constants.SCENE_TITLE), string.Join(",", shared.activated));
    }
    return shared;
  }

  /// <summary>Opens the scene as the Player's `scene` does.</summary>
  internal static GameRun Open(string scene) {
    var run = Start();
    UnityPlayer.ChangeScene(scene);
    Assert.True(run.RunUntilScene(scene));
    Engine.Run(2f);
    return run;
  }

  /// <summary>The shop with the birthday set (the age check passed once), in the given mode.</summary>
  static ShopScene OpenShop(GameRun run, ShopScene.Mode mode) {
    var shop = ShopScene.GetInstance();
    // The birthday is sent only while shop info is still missing. Once an earlier test has set it,
    // the info is already loaded.
    if (Field<object>(shop, "shopInfo") == null) Field<AgeVerifyDialog>(shop, "ageVerifyDialog").SetBirthday("2000-01-15");
    Assert.True(Engine.RunUntil(() => Field<object>(shop, "shopInfo") != null, 600));
    shop.SetScreenModeWithWipe(mode);
    Engine.Run(3f);
    return shop;
  }

  static void Buy(ShopScene shop, string id) {
    var screen = Field<ShopScreen>(shop, "shopScreen");
    // First throws if the id is not among the current mode's items.
    var item = shop.GetShopItems(shop.GetMode()).First(i => i.id == id);
    screen.Buy(item);
    Engine.Run(1f);
    // The purchase goes ahead only after the confirmation's yes.
    Field<BuyConfirmDialog>(screen, "buyConfirmDialog").OnClickYes();
    Engine.Run(3f);
  }

  /// <summary>The member's count of that KPI event on the server ("category/subcategory").</summary>
  static int Kpi(GameRun run, string key) {
    // Takes the last member, the one this run plays. A counter the server has never written reads
    // as 0.
    var n = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(run.dataDir, "gameserver.json")))["members"].AsArray().Last()["kpi"][key];
    return n == null ? 0 : (int)n;
  }

  static string Printed(Action action) {
    var old = Console.Out;
    var w = new StringWriter();
    Console.SetOut(w);
    // The console is restored in finally, even when the action throws.
    try { action(); } finally { Console.SetOut(old); }
    return w.ToString();
  }

  [Fact]
  public void EachModeListsItsItemsAndTheStoreModesShowTheEndTextAfterThePurchaseEnd() {
    {
      var run = Open(Constants.SCENE_SHOP);
      var shop = OpenShop(run, ShopScene.Mode.DIAMOND);
      var screen = Field<ShopScreen>(shop, "shopScreen");
      // The diamond store lists two items, and its end text is shown past the purchase end.
      Assert.Equal(2, shop.GetShopItems(ShopScene.Mode.DIAMOND).Length);
      Assert.True(Field<GameObject>(screen, "endText").activeSelf);
      Assert.Contains("ぴよダイヤ60個", UnityPlayer.Screen());
      shop.SetScreenModeWithWipe(ShopScene.Mode.COIN);
      Engine.Run(3f);
      // Coin mode is an exchange, not a store mode, so the end text is hidden.
      Assert.False(Field<GameObject>(screen, "endText").activeSelf);
      Assert.Contains("ガチャチケット", UnityPlayer.Screen());
    }
  }

  [Fact]
  public void AnExchangeSpendsItsPriceAndGivesItsItemsAndAShortageOpensTheErrorDialog() {
    {
      var run = Open(Constants.SCENE_SHOP);
      var shop = OpenShop(run, ShopScene.Mode.COIN);
      // Counts are read first, so the asserts hold whatever earlier tests in the shared run left
      // behind.
      int drinks = PlayerData.GetItemCount(600101), coinKpi = Kpi(run, "shop_coin/1");
      var kpi = Printed(() => Buy(shop, "150002"));
      Assert.Equal(drinks + 1, PlayerData.GetItemCount(600101));
      Assert.True(Field<BuyFinishDialog>(shop, "buyFinishDialog").gameObject.activeSelf);
      // The KPI grows by the 2000 coins that 150002 costs.
      Assert.Equal(coinKpi + 2000, Kpi(run, "shop_coin/1"));
      Assert.Contains("[Tapjoy] TrackEvent アイテム, よろず商店, スタミナ回復薬", kpi);

      shop.SetScreenModeWithWipe(ShopScene.Mode.MEDAL);
      Engine.Run(3f);
      int medals = PlayerData.GetItemCount(800101);
      Buy(shop, "140001");
      var error = Field<BuyErrorDialog>(shop, "buyErrorDialog");
      Assert.True(error.gameObject.activeSelf);
      Assert.Equal("交換不可", Field<UnityEngine.UI.Text>(error, "title").text);
      // The refused medal exchange leaves the medal count untouched.
      Assert.Equal(medals, PlayerData.GetItemCount(800101));
    }
  }

  [Fact]
  public void AnUnpaidStorePurchaseGrantsNothingAndClearsThePendingFlag() {
    {
      var run = Open(Constants.SCENE_SHOP);
      var shop = OpenShop(run, ShopScene.Mode.DIAMOND);
      long diamond = UserData.GetPlayerData().diamond;
      // With StoreStandIn.Pays left false, the store reports a failed payment.
      Buy(shop, "110001");
      Assert.Equal(diamond, UserData.GetPlayerData().diamond);
      Assert.False(SaveData.GetInstance().isPendingPurchase);
      Assert.True(Field<BuyErrorDialog>(shop, "buyErrorDialog").gameObject.activeSelf);
      Assert.Null(IAPManager.GetLastReceipt());
    }
  }

  [Fact]
  public void APaidStorePurchaseSendsTheReceiptAndGrantsTheDiamondsOnce() {
    {
      var run = Open(Constants.SCENE_SHOP);
      var shop = OpenShop(run, ShopScene.Mode.DIAMOND);
      long charge = UserData.GetPlayerData().chargeDiamond;
      // Reset in finally so that every other test keeps seeing unpaid purchases.
      StoreStandIn.Pays = true;
      try {
        bool pendingSeen = false;
        var screen = Field<ShopScreen>(shop, "shopScreen");
        screen.Buy(shop.GetShopItems(ShopScene.Mode.DIAMOND).First(i => i.id == "110001"));
        Engine.Run(1f);
        Field<BuyConfirmDialog>(screen, "buyConfirmDialog").OnClickYes();
        // The condition ORs the pending flag into pendingSeen and then always yields false.
        // RunUntil therefore runs all 180 steps, recording whether the flag was ever set along the
        // way.
        Engine.RunUntil(() => (pendingSeen |= SaveData.GetInstance().isPendingPurchase) && false, 180);
        Engine.Run(2f);
        Assert.True(pendingSeen);
        // 110001 grants 60 charged diamonds.
        Assert.Equal(charge + 60, UserData.GetPlayerData().chargeDiamond);
        Assert.False(SaveData.GetInstance().isPendingPurchase);
        Assert.True(Field<BuyFinishDialog>(shop, "buyFinishDialog").gameObject.activeSelf);

        var again = new ShopBuyPurchaseConnection("110001", IAPManager.GetLastReceipt());
        again.Connect(false);
        Engine.RunUntil(() => again.isDone, 600);
        // Sending the same receipt a second time is refused as already used, and the balance stays
        // where it was.
        Assert.Equal(ShopBuyPurchaseConnection.ERROR_ALREADY_USED_RECEIPT, again.error);
        Assert.Equal(charge + 60, UserData.GetPlayerData().chargeDiamond);
      } finally {
        StoreStandIn.Pays = false;
      }
    }
  }

  [Fact]
  public void TheAgeCheckAcceptsOnlyRealPastDatesAndTheBirthdayIsSentOnce() {
    {
      var run = Open(Constants.SCENE_SHOP);
      var shop = ShopScene.GetInstance();
      var verify = Field<AgeVerifyDialog>(shop, "ageVerifyDialog");
      var input = Field<UnityEngine.UI.InputField>(verify, "birthdayInput");
      // Each entry must open the input error: an empty one, a wrong format, a day that does not
      // exist, a very early day, and a day two days ahead.
      foreach (var bad in new[] { "", "2000/1/1", "20000230", "18991231", DateTime.Now.AddDays(2).ToString("yyyyMMdd") }) {
        verify.gameObject.SetActive(true);
        // The dialogs are reset before every attempt, so each assert sees only that attempt's
        // result.
        Field<AgeInputErrorDialog>(verify, "ageInputError").gameObject.SetActive(false);
        input.text = bad;
        verify.OnClickRegist();
        Engine.Run(1f);
        Assert.True(Field<AgeInputErrorDialog>(verify, "ageInputError").gameObject.activeSelf, bad);
      }
      verify.gameObject.SetActive(true);
      input.text = "20000115";
      verify.OnClickRegist();
      Engine.Run(1f);
      var confirm = Field<AgeInputConfirmDialog>(verify, "ageInputConfirm");
      Assert.True(confirm.gameObject.activeSelf);
      // A valid entry hides the input and moves on to the confirmation.
      Assert.False(verify.gameObject.activeSelf);

      // The birthday is set here only if no earlier test has done so; either way shop info must
      // then arrive.
      if (Field<object>(shop, "shopInfo") == null) verify.SetBirthday("2000-01-15");
      Assert.True(Engine.RunUntil(() => Field<object>(shop, "shopInfo") != null, 600));
      var second = new MemberBirthdayConnection("1990-01-01");
      second.Connect(false);
      Engine.RunUntil(() => second.isDone, 600);
      // The server refuses a second birthday for the member.
      Assert.Equal("already set birthday", second.error);
    }
  }

  [Fact]
  public void TrackEventReachesTheKpiRouteAndAdjustSendsOnlyMappedEvents() {
    {
      var run = Open(Constants.SCENE_SHOP);
      int gachaKpi = Kpi(run, "gacha/7");
      var printed = Printed(() => {
        // TrackEvent is a coroutine, started on the shop so that Engine.Run advances it; a count
        // of 3 adds 3 to the KPI.
        ShopScene.GetInstance().StartCoroutine(Analytics.TrackEvent(Analytics.GACHA, "7", 3));
        Engine.Run(1f);
        Analytics.AdjustTrackEvent("ぴよダイヤ");
        Analytics.AdjustTrackEvent("no such event");
      });
      Assert.Equal(gachaKpi + 3, Kpi(run, "gacha/7"));
      // Only the mapped event prints an Adjust line; the unmapped name prints nothing.
      Assert.Single(printed.Split('\n'), l => l.StartsWith("[Adjust]"));
      Assert.Contains("[Adjust] trackEvent lk52bv", printed);
    }
  }

  /// <summary>The notices the plug-in was given during the action, from the Android bridge's record: (delay in seconds, text).</summary>
  static System.Collections.Generic.List<(long delay, string text)> Notices(Action action) {
    int from = AndroidJavaObject.staticCalls.Count;
    action();
    // Each recorded scheduleLocalNotification call is matched to take its delay and its text.
    return AndroidJavaObject.staticCalls.Skip(from).Select(c => System.Text.RegularExpressions.Regex.Match(c, @"LocalNotificationPlugin\.scheduleLocalNotification\((\d+), (.*)\)$"))
      .Where(m => m.Success).Select(m => (long.Parse(m.Groups[1].Value), m.Groups[2].Value)).ToList();
  }

  [Fact]
  public void OnPauseTheNoticesTheOptionsAllowAreScheduledAtTheirTimesAndResumeCancelsThem() {
    {
      var run = Open(Constants.SCENE_SHOP);
      var save = SaveData.GetInstance();
      save.enabledNoticeActionPoint = save.enabledNoticeTrisure = save.enabledNoticeTraining = true;
      var player = UserData.GetPlayerData();
      int max = SettingMaster.Get<int>("stamina_max"), interval = SettingMaster.Get<int>("stamina_interval");
      var now = DateTime.Now;
      // Three points short of max, with the next one due in 100 seconds.
      player.activity = max - 3;
      player.activityRemainingTime = now.AddSeconds(100);
      player.treasureTime = now.AddHours(2);
      var trainee = new CharacterData { id = 9001, name = "ピヨ太" };
      player.characterList.Add(trainee);
      trainee.trainingCourseId = 1;
      trainee.trainingEndTime = now.AddHours(1);
      player.characterList.Add(trainee);

      var manager = UnityPlayer.Find(typeof(NotificationManager));
      int cancels = 0;
      AndroidJavaObject.Device = (c, m, a) => { if (m == "cancelLocalNotifications") cancels++; return null; };
      var s = Notices(() => manager.SendMessage("OnApplicationPause", true));
      // The plug-in takes the delay from now in whole seconds.
      Assert.Equal(3, s.Count);
      // The last missing point arrives two intervals after the first one, due in 100 s: 100 + 2 ×
      // interval. The lower bound allows the whole-second rounding.
      Assert.InRange(s.Single(n => n.text.StartsWith("行動力")).delay, 99 + interval * 2, 100 + interval * 2);
      Assert.InRange(s.Single(n => n.text.StartsWith("お宝")).delay, 7199, 7200);
      Assert.InRange(s.Single(n => n.text == "自主トレから" + trainee.name + "が帰還したよっ！").delay, 3599, 3600);
      // Notices are scheduled in order of rising delay.
      Assert.Equal(s.Select(n => n.delay).OrderBy(d => d), s.Select(n => n.delay));
      manager.SendMessage("OnApplicationPause", false);
      // Resuming cancels the scheduled notices in one call.
      Assert.Equal(1, cancels);
      AndroidJavaObject.Device = null;

      SaveData.GetInstance().enabledNoticeTrisure = false;
      SaveData.GetInstance().enabledNoticeTraining = false;
      player.activity = max;
      // With only the stamina notice enabled and stamina full, nothing is scheduled.
      Assert.Empty(Notices(() => manager.SendMessage("OnApplicationPause", true)));
      manager.SendMessage("OnApplicationPause", false);
      // Puts the shared player and options back for the tests that follow.
      player.characterList.RemoveAll(c => c.id == 9001);
      save.enabledNoticeTrisure = save.enabledNoticeTraining = true;
    }
  }

  [Fact]
  public void TrainingsEndingAtOneTimeShareOneNoticeNamingEachCharacter() {
    Open(Constants.SCENE_SHOP);
    var save = SaveData.GetInstance();
    save.enabledNoticeTraining = true;
    // Only training notices are enabled, so any scheduled call must come from the two trainings
    // below.
    save.enabledNoticeActionPoint = save.enabledNoticeTrisure = false;
    var player = UserData.GetPlayerData();
    var end = DateTime.Now.AddHours(1);
    foreach (var name in new[] { "ピヨ太", "ピヨ子" })
      player.characterList.Add(new CharacterData { id = name == "ピヨ太" ? 9002 : 9003, name = name, trainingCourseId = 1, trainingEndTime = end });
    var manager = UnityPlayer.Find(typeof(NotificationManager));
    int from = AndroidJavaObject.staticCalls.Count;
    try {
      manager.SendMessage("OnApplicationPause", true);
      var sent = AndroidJavaObject.staticCalls.Skip(from).Where(c => c.Contains("scheduleLocalNotification")).ToList();
      // The two trainings share one notice, and that notice names both characters.
      Assert.Single(sent);
      Assert.Contains("ピヨ太", sent[0]);
      Assert.Contains("ピヨ子", sent[0]);
    } finally {
      // Resumes and restores the shared state even when an assert fails.
      manager.SendMessage("OnApplicationPause", false);
      player.characterList.RemoveAll(c => c.id == 9002 || c.id == 9003);
      save.enabledNoticeActionPoint = save.enabledNoticeTrisure = true;
    }
  }
}
