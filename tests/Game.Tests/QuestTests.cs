/*
 * Drives the quest map, race menu and event menu end to end through GameRun. Each test checks its
 * results both in the live scene objects and in the member record that the game server writes to
 * gameserver.json. Open resets the game and seeds the member for the boot up to the title, then
 * moves through the given scenes. Field reads private fields by reflection and Active finds live
 * components. Member re-reads the file on every call, so an assert always sees the server's latest
 * state. The last two tests call CampaignUtitlty and MasterData directly, without a run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using EventMenu;
using EventMenu.Item;
using Game.Core.Net;
using Quest;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class QuestTests {
  // Tutorial done; the tutorial and normal area 1 cleared (stage 102011 with its three medals);
  // two coin boosts, one exp boost and one event key.
  const string PLAYED = "\"step\":30,\"race_clear\":{\"101001\":1,\"101002\":1,\"101003\":1,\"102011\":15,\"102012\":1,\"102013\":1},"
    + "\"items\":{\"300101\":3,\"500101\":2,\"500201\":1,\"900101\":1}";

  /// <summary>A fresh start with the member seeded so (GAMESERVER_MEMBER), then each scene changed to as the
  /// game changes scenes (the old ones unloaded); Quest first, as it makes the first-entry loads the other scenes rely on.</summary>
  static GameRun Open(string member, params string[] scenes) {
    // Called before the new GameRun is built, so each test boots from a reset rather than from
    // whatever the previous test left behind.
    GameRun.ResetGame();
    // The fields passed in are wrapped in braces to form one JSON object, so extra fields can
    // simply be appended. For example, PLAYED + ",\"stamina\":2" becomes
    // {"step":30,…,"items":{…},"stamina":2}.
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", "{" + member + "}");
    var run = new GameRun();
    Assert.True(run.RunUntilScene(Game.Constants.SCENE_TITLE));
    // Cleared once the title is reached, so the seed only reaches this boot and not later runs in
    // the same process.
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", null);
    foreach (var s in scenes) {
      UnityPlayer.ChangeScene(s);
      Assert.True(run.RunUntilScene(s));
      // Three seconds of engine time after each change let the scene's entry work settle before
      // the next change or the test's asserts.
      Engine.Run(3f);
    }
    return run;
  }

  static JsonObject Member(GameRun run) {
    // Parses a fresh snapshot of the first member on each call. A JsonObject kept from an earlier
    // call does not follow later server writes, so callers call this again after each action.
    return JsonNode.Parse(File.ReadAllText(Path.Combine(run.dataDir, "gameserver.json")))["members"][0].AsObject();
  }

  static T Field<T>(object o, string name) {
    // Climbs the base types because GetField with NonPublic does not return private fields
    // declared on a base class. A name found on no type ends in ArgumentException.
    for (var t = o.GetType(); t != null; t = t.BaseType) {
      var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
      if (f != null) return (T)f.GetValue(o);
    }
    throw new ArgumentException(name);
  }

  /// <summary>
  /// index picks among several live instances of the same type; StageBanner counts it upward.
  /// </summary>
  static T Active<T>(int index = 0) where T : Component { return (T)UnityPlayer.Find(typeof(T), index); }

  static bool Shown(GameObject go) { return go.activeInHierarchy; }

  /// <summary>The scene change the game asked for met the data-version or end-of-service check, which
  /// opens its dialog and stays where it is.</summary>
  static void AssertChangeBlocked(GameRun run, string scene) {
    // Waits until the dialog's text is on screen, then checks that the active scene has not moved
    // from the one given.
    Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("タイトルへ戻ります"), 1200));
    Assert.Equal(scene, run.ActiveScene);
  }

  /// <summary>Opens the stage's confirmation (the walk, then /v1/quest/stage) and departs.</summary>
  static void Depart(Stage stage) {
    stage.OnClick();
    // OnClickRace belongs to the confirmation, so the controller must reach RaceConfimation before
    // it is pressed.
    Assert.True(Engine.RunUntil(() => Active<QuestController>().scene == QuestController.Scene.RaceConfimation, 600));
    Active<QuestScene>().OnClickRace();
    Engine.Run(5f);
  }

  [Fact]
  public void RaceMenuButtonsAskForTheirScenesAndTheArenaIsShutOutsideItsHours() {
    using (var run = Open(PLAYED, "Quest", "RaceMenu")) {
      var menu = Active<RaceMenuScene>();
      // Puts the server clock at 08:00 today, outside the window the menu shows. The arena click
      // therefore opens the over-time dialog instead of changing scene.
      ServerDateTime.SetNow(ServerDateTime.Now.Date.AddHours(8).ToString("yyyyMMddHHmmss"));
      menu.OnClickArena();
      Engine.Run(0.5f);
      Assert.True(Shown(Field<MessageBox>(menu, "arenaOverTimeDialog").gameObject));
      Assert.Equal("12:00～23:00", Field<Text>(menu, "arenaOpenTimeText").text);
      // Hidden by hand so the dialog does not stay over the next click.
      Field<MessageBox>(menu, "arenaOverTimeDialog").gameObject.SetActive(false);
      Engine.Run(1f);

      // The farm button passes the menu's own checks and requests a scene change, which then stops
      // at the blocking dialog.
      menu.OnClickFarm();
      AssertChangeBlocked(run, "RaceMenu");
    }
  }

  [Fact]
  public void QuestMapPagesBetweenAreasAndDifficultiesAndShowsTheClearedStages() {
    using (var run = Open(PLAYED, "Quest")) {
      var quest = Active<QuestController>();
      // The first visit's intro names the normal area 6, not yet cleared (/v1/quest/area 102006).
      Assert.Equal("ふつうの岩山の島にとりゴーレムがあらわれた！", Field<Text>(Field<QuestProduction>(Active<QuestScene>(), "questProduction"), "message").text);
      // Without a remembered area the server answers with the furthest open normal area.
      Assert.Equal(2, quest.NowArea.Num);
      Assert.Equal("砂漠の島", quest.NowArea.GetAreaName(quest.NowDifficulty));
      // The first stage of the uncleared area carries the new mark, and the stage after it is not
      // yet selectable.
      Assert.True(Shown(Field<GameObject>(quest.NowArea.Stages[0], "newMark")));
      Assert.False(quest.NowArea.Stages[1].GetIsSelection());

      quest.OnClickPreviousArea();
      Assert.True(Engine.RunUntil(() => quest.NowArea.Num == 1, 600));
      Engine.Run(2f);
      var stages = quest.NowArea.Stages;
      // In PLAYED, 102011 holds 15 and 102012 holds 1. The first stage gets completeMark and the
      // second only clearMark.
      Assert.True(Shown(Field<GameObject>(stages[0], "completeMark")));
      Assert.True(Shown(Field<GameObject>(stages[1], "clearMark")));
      Assert.True(stages.All(s => s.GetIsSelection()));
      Assert.True(quest.NowArea.IsClear);

      // Normal area 1 is cleared, so its tough counterpart is open.
      quest.OnClickDifficulty();
      // The switch runs behind a transition, so the test waits for NowDifficulty to change before
      // reading the area.
      Assert.True(Engine.RunUntil(() => quest.NowDifficulty == (int)QuestController.Difficulty.Tough, 600));
      Engine.Run(2f);
      Assert.Equal("荒れた草原の島", quest.NowArea.GetAreaName(quest.NowDifficulty));
      // Tough area 1 starts at stage 103011, where the same area in normal starts at 102011.
      Assert.Equal(103011, quest.NowArea.Stages[0].StageId);
    }
  }

  [Fact]
  public void AreaPagingStopsAtTheFurthestOpenAreaOfEachDifficultyAndAtTheFirst() {
    using (var run = Open(PLAYED, "Quest")) {
      var quest = Active<QuestController>();
      // Clicks, waits three seconds, then reports whether the area number matches. A refused page
      // is asserted by expecting the unchanged number.
      Func<Action, int, bool> page = (click, area) => { click(); Engine.Run(3f); return quest.NowArea.Num == area; };
      // Normal area 2 is the furthest open one: no next.
      Assert.True(page(quest.OnClickNextArea, 2));
      Assert.True(page(quest.OnClickPreviousArea, 1));
      // Tough reaches only area 1, whose normal counterpart is cleared.
      quest.OnClickDifficulty();
      Assert.True(Engine.RunUntil(() => quest.NowDifficulty == (int)QuestController.Difficulty.Tough, 600));
      Engine.Run(2f);
      // Next from tough area 1 leaves both the area and the difficulty unchanged.
      Assert.True(page(quest.OnClickNextArea, 1));
      Assert.Equal((int)QuestController.Difficulty.Tough, quest.NowDifficulty);
      // No tough stage is cleared in PLAYED, so only the first one can be selected.
      Assert.True(quest.NowArea.Stages[0].GetIsSelection());
      Assert.False(quest.NowArea.Stages[1].GetIsSelection());
      // The tutorial area is the first of every difficulty; before it there is none.
      Assert.True(page(quest.OnClickPreviousArea, 0));
      Assert.Equal("はじまりの島", quest.NowArea.GetAreaName(quest.NowDifficulty));
      // A second previous from area 0 stays at 0.
      Assert.True(page(quest.OnClickPreviousArea, 0));
    }
  }

  /// <summary>
  /// Tries live RaceSelectionItem instances by rising index until one's info carries the stage id.
  /// The loop has no bound of its own, so a banner with that id must already be shown.
  /// </summary>
  static RaceSelectionItem StageBanner(int stageId) {
    for (int i = 0; ; i++) {
      var item = Active<RaceSelectionItem>(i);
      if (Field<EventMenu.Info.RaceSelectionInfo>(item, "raceSelectionInfo").StageId == stageId) return item;
    }
  }

  [Fact]
  public void TheEventMenuListsTheLimitedEventOpensItWithItsKeyAndStartsAStage() {
    using (var run = Open(PLAYED, "Quest", "EventMenu")) {
      var banner = Active<LimitedTimeItem>();
      Assert.Equal("期間限定の島", Field<Text>(banner, "eventStatement").text);
      banner.OnClickBanner();
      var yes = Active<ConditionalEventItemYes>();
      // Reads as keys held over keys needed, with the single event key from PLAYED.
      Assert.Equal("1/1", Field<Text>(yes, "number").text);
      // No event is open on the server until the key is used.
      Assert.Empty(Member(run)["event_open"].AsObject());

      yes.OnClickYes();
      var menu = Active<EventMenuController>();
      Assert.True(Engine.RunUntil(() => menu.NowScene == EventMenuController.Scene.RaceSelect, 600));
      Engine.Run(2f);
      // The key is spent and the event open for its hour.
      Assert.Equal(0, (int)Member(run)["items"]["900101"]);
      // The one-minute tolerance covers the gap between the server stamping the open time and the
      // test reading its clock.
      Assert.Equal(ServerDateTime.Now.AddHours(1), DateTime.ParseExact((string)Member(run)["event_open"]["202"], "yyyyMMddHHmmss", null), TimeSpan.FromMinutes(1));

      StageBanner(202001).OnClickBanner();
      Assert.True(Engine.RunUntil(() => menu.NowScene == EventMenuController.Scene.RaceConfimation, 600));
      Assert.Equal(202, menu.RaceConfirmationInfo.areaId);
      Active<EventMenuScene>().OnClickRace();
      Engine.Run(5f);
      var member = Member(run);
      // The campaign test shows an untouched start of 30, so this stage cost 5.
      Assert.Equal(25, (int)member["stamina"]);
      // The one race log names its source and stage as "kind:stageId".
      Assert.Equal("event:202001", (string)member["race_logs"].AsObject().Single().Value);
      Assert.Equal(202001, UserData.GetRaceData().stageId);
      // Starting the race requests the race scene, which stops at the blocking dialog.
      AssertChangeBlocked(run, "EventMenu");
    }
  }

  [Fact]
  public void TheDayTabListsTheDayEventOpenTodayAndStartsItsStage() {
    using (var run = Open(PLAYED, "Quest", "EventMenu")) {
      var menu = Active<EventMenuController>();
      // Each tab button passes itself to the scene's tab switcher, which shows its list behind the fade.
      Field<Button>(menu, "dayButton").onClick.Invoke();
      Engine.Run(2f);
      // The chosen tab's own button turns non-interactable while its list is shown.
      Assert.False(Field<Button>(menu, "dayButton").interactable);
      var banner = Active<LimitedTimeItem>();
      Assert.Equal("曜日の島", Field<Text>(banner, "eventStatement").text);
      banner.OnClickBanner();
      Assert.True(Engine.RunUntil(() => menu.NowScene == EventMenuController.Scene.RaceSelect, 600));
      Engine.Run(2f);
      StageBanner(201001).OnClickBanner();
      Assert.True(Engine.RunUntil(() => menu.NowScene == EventMenuController.Scene.RaceConfimation, 600));
      Active<EventMenuScene>().OnClickRace();
      Engine.Run(5f);
      Assert.Equal("event:201001", (string)Member(run)["race_logs"].AsObject().Single().Value);
      AssertChangeBlocked(run, "EventMenu");
    }
  }

  [Fact]
  public void ALimitedEventWithoutItsKeyShowsTheShortageAndStaysShut() {
    // Removing the key's entry leaves only the three boost items in PLAYED's items.
    using (var run = Open(PLAYED.Replace(",\"900101\":1", ""), "Quest", "EventMenu")) {
      Active<LimitedTimeItem>().OnClickBanner();
      Engine.Run(1f);
      // The shortfall is drawn in red, as zero held over one needed.
      Assert.Equal("<color=red>0</color>/1", Field<Text>(Active<ConditionalEventItemNo>(), "number").text);
      // The yes side stays hidden and the menu never leaves its first scene.
      Assert.False(Shown(Field<ConditionalEventItemYes>(Active<LimitedTime>(), "conditionalEventItemYes").gameObject));
      Assert.Equal(EventMenuController.Scene.EventMenu, Active<EventMenuController>().NowScene);
    }
  }

  [Fact]
  public void StartingAStageSpendsStaminaOnTheServerAndAsksForTheRaceWithItsRaceDataAndStageMasters() {
    using (var run = Open(PLAYED, "Quest")) {
      var quest = Active<QuestController>();
      quest.OnClickPreviousArea();
      Assert.True(Engine.RunUntil(() => quest.NowArea.Num == 1, 600));
      Engine.Run(2f);
      // The third stage of normal area 1 is 102013 in PLAYED.
      Depart(quest.NowArea.Stages[2]);

      var member = Member(run);
      Assert.Equal(25, (int)member["stamina"]);
      var log = member["race_logs"].AsObject().Single();
      Assert.Equal("quest:102013", (string)log.Value);

      var race = UserData.GetRaceData();
      // The client's race data carries the log key the server created, which links the race to its
      // server log.
      Assert.Equal(log.Key, race.logId);
      Assert.Equal(102013, race.stageId);
      // The area id is the area's own id, 102001, and not the stage's 102013.
      Assert.Equal(102001, race.areaId);
      Assert.Equal("丘の上", race.stageName);
      Assert.Equal(GameController.NetworkType.SINGLE, race.type);
      Assert.Equal(150, race.length);
      Assert.Equal(1, race.bossId);
      Assert.Equal(3, race.enemies.Count);
      // The gimmick and boss masters come from the stage start's response through SetStageMaster.
      Assert.Equal(new[] { 1, 2 }, MasterData.GetInstance().gimmickMaster.Keys.OrderBy(k => k));
      Assert.True(MasterData.GetInstance().bossMaster.ContainsKey(1));
      // Set to 3 after departing from the third stage (Stages[2]).
      Assert.Equal(3, SaveData.GetInstance().questNowStage);
      AssertChangeBlocked(run, "Quest");
    }
  }

  [Fact]
  public void AChosenBoostItemIsSpentWithTheStart() {
    using (var run = Open(PLAYED, "Quest")) {
      var quest = Active<QuestController>();
      // With no area remembered the map opens on area 2, whose first stage is 102021.
      quest.NowArea.Stages[0].OnClick();
      Assert.True(Engine.RunUntil(() => quest.scene == QuestController.Scene.RaceConfimation, 600));
      // Opens the boost item picker from the confirmation, before departing.
      Field<RaceRunCheck>(Active<QuestScene>(), "raceRunCheck").OnClickMerchandiseItem();
      Engine.Run(2f);
      var coin = Field<MerchandiseItem>(Active<QuestScene>(), "piyoCoin");
      // Matches PLAYED's count of 2 for 500101. The treasure box shows ×0 because PLAYED holds
      // none.
      Assert.Equal("×2", Field<Text>(coin, "numberText").text);
      Assert.Equal("×0", Field<Text>(Field<MerchandiseItem>(Active<QuestScene>(), "treasureBoxItem"), "numberText").text);
      coin.OnClickButton();
      Active<QuestScene>().OnClickRace();
      Engine.Run(5f);
      var member = Member(run);
      // Only the chosen coin boost drops, from 2 to 1; the exp boost 500201 stays at 1.
      Assert.Equal(1, (int)member["items"]["500101"]);
      Assert.Equal(1, (int)member["items"]["500201"]);
    }
  }

  [Fact]
  public void TooLittleStaminaOpensTheRefillDialogAndRefillingWithDiamondsStartsTheStage() {
    // A stamina of 2 is below the stage's cost of 5, and the 24 diamonds are enough for a refill.
    using (var run = Open(PLAYED + ",\"stamina\":2,\"diamond_free\":4,\"diamond_charge\":20", "Quest")) {
      var quest = Active<QuestController>();
      var check = Field<RaceRunCheck>(Active<QuestScene>(), "raceRunCheck");
      quest.OnClickPreviousArea();
      Assert.True(Engine.RunUntil(() => quest.NowArea.Num == 1, 600));
      Engine.Run(2f);
      Depart(quest.NowArea.Stages[0]);
      // The refill dialog opens before any race log is written.
      Assert.True(Shown(Field<GameObject>(check, "activityRecovery")));
      Assert.Empty(Member(run)["race_logs"].AsObject());

      check.OnClickActivityRecoveryYes();
      Engine.Run(3f);
      var member = Member(run);
      // 10 diamonds, the free ones first; stamina_max added, then the stage's 5 spent.
      Assert.Equal(0, (int)member["diamond_free"]);
      Assert.Equal(14, (int)member["diamond_charge"]);
      // 2 + stamina_max − 5 = 27, so stamina_max is 30 here. The 10 diamonds are taken as 4 free,
      // then 6 charged, leaving 14.
      Assert.Equal(27, (int)member["stamina"]);
      Assert.Equal("quest:102011", (string)member["race_logs"].AsObject().Single().Value);
    }
  }

  [Fact]
  public void RefillRulesDiamondsAndFullStamina() {
    // Five free diamonds are fewer than the ten a refill takes.
    using (var run = Open(PLAYED + ",\"stamina\":2,\"diamond_free\":5", "Quest")) {
      var check = Field<RaceRunCheck>(Active<QuestScene>(), "raceRunCheck");
      // The server decides whether the diamonds are enough.
      check.OnClickActivityRecoveryYes();
      Engine.Run(2f);
      Assert.True(Shown(Field<GameObject>(check, "lackDiamonds")));
      // The refused refill leaves stamina unchanged on the server.
      Assert.Equal(2, (int)Member(run)["stamina"]);
      Field<GameObject>(check, "lackDiamonds").SetActive(false);

      // Without any diamond no request is made.
      UserData.GetPlayerData().freeDiamond = 0;
      UserData.GetPlayerData().chargeDiamond = 0;
      // There is no Engine.Run between the click and the assert, so the dialog opens at once, with
      // no request made.
      check.OnClickActivityRecoveryYes();
      Assert.True(Shown(Field<GameObject>(check, "lackDiamonds")));
    }
    // A second run on PLAYED, with stamina left at its full default.
    using (var run = Open(PLAYED, "Quest")) {
      var check = Field<RaceRunCheck>(Active<QuestScene>(), "raceRunCheck");
      check.OnClickActivityRecoveryYes();
      Engine.Run(2f);
      // A refill is refused while stamina is full, and the default 100 free diamonds stay
      // untouched.
      Assert.True(Shown(Field<GameObject>(check, "recoveryNotDialog")));
      Assert.Equal(100, (int)Member(run)["diamond_free"]);
    }
  }

  [Fact]
  public void StaminaCheckComparesTheCostButSpendsOneLocally() {
    using (var run = Open(PLAYED + ",\"stamina\":5", "Quest")) {
      var check = Field<RaceRunCheck>(Active<QuestScene>(), "raceRunCheck");
      int started = 0;
      // 5 ≥ 5, so the callback runs once and local activity drops by one, to 4.
      check.Run(() => started++, 5);
      Assert.Equal(1, started);
      Assert.Equal(4, UserData.GetPlayerData().activity);
      // 4 < 5, so the callback is skipped and the refill dialog opens instead.
      check.Run(() => started++, 5);
      Assert.Equal(1, started);
      Assert.True(Shown(Field<GameObject>(check, "activityRecovery")));
    }
  }

  [Fact]
  public void AStaminaCampaignAreaShowsTheLabelAndCostsNothing() {
    using (var run = Open(PLAYED, "Quest")) {
      var quest = Active<QuestController>();
      // The opening area 2 is under a stamina campaign, shown by the label.
      Assert.True(Shown(Field<GameObject>(quest, "campaign")));
      Depart(quest.NowArea.Stages[0]);
      Assert.True(quest.RaceConfirmationInfo.isCampaign);
      // Stamina stays at 30 and the log is still written.
      Assert.Equal(30, (int)Member(run)["stamina"]);
      Assert.Equal("quest:102021", (string)Member(run)["race_logs"].AsObject().Single().Value);
    }
  }

  [Fact]
  public void TheTeamIsEditedInPlaceAndSaved() {
    using (var run = Open(PLAYED, "Quest")) {
      var panel = Active<QuestTeamingPanel>();
      // Index 1 is zero-based on the client, while the server stores the leader one-based, as 2.
      panel.OnClickLeader(1);
      Engine.Run(2f);
      var unit = Member(run)["units"][0];
      Assert.Equal(2, (int)unit["leader"]);
      Assert.Equal(1, PlayerData.GetSelectTeamData().leaderIndex);

      // Swapping at 0 exchanges the first two members, so 1,2,3 becomes 2,1,3.
      panel.OnClickSwap(0);
      Engine.Run(2f);
      unit = Member(run)["units"][0];
      Assert.Equal(new[] { 2, 1, 3 }, new[] { (int)unit["character1"], (int)unit["character2"], (int)unit["character3"] });
      Assert.Equal(2, PlayerData.GetSelectTeamData().characterList[0].id);

      // Moving right selects team 2, which is saved as current_unit_no.
      Active<QuestTeamTab>().OnClickRight();
      Engine.Run(2f);
      Assert.Equal(2, (int)Member(run)["current_unit_no"]);
      Assert.Equal(2, UserData.GetPlayerData().selectTeamId);
    }
  }

  [Fact]
  public void CampaignPeriodRules() {
    var campaigns = new List<CampaignResponse> {
      new CampaignResponse { kind = "2", target_ids = new[] { "7" }, start_on = "20200101000000", end_on = "20200201000000", image_path = "a" },
      new CampaignResponse { kind = "1", target_ids = new[] { "5", "7" }, start_on = "20200301000000", end_on = "20200401123000", image_path = "b" },
      new CampaignResponse { kind = "1", target_ids = new[] { "7" }, start_on = "20210101000000", end_on = "20210201000000", image_path = "c" },
    };
    // Only stamina campaigns (kind 1) match, the first one wins.
    Assert.Equal(1, CampaignUtitlty.GetCampaignIndex(campaigns, 7, true));
    // No campaign targets 9, so the result is -1.
    Assert.Equal(-1, CampaignUtitlty.GetCampaignIndex(campaigns, 9, true));
    // false returns end_on and true returns start_on, each parsed as yyyyMMddHHmmss.
    Assert.Equal(new DateTime(2020, 4, 1, 12, 30, 0), CampaignUtitlty.GetCampaignPeriod(campaigns, 1, false));
    Assert.Equal(new DateTime(2020, 3, 1), CampaignUtitlty.GetCampaignPeriod(campaigns, 1, true));
    // An index of -1 gives DateTime.MinValue, and an empty image path below.
    Assert.Equal(DateTime.MinValue, CampaignUtitlty.GetCampaignPeriod(campaigns, -1, true));
    Assert.Equal("b", CampaignUtitlty.GetCampaignImagePath(campaigns, 1));
    Assert.Equal(string.Empty, CampaignUtitlty.GetCampaignImagePath(campaigns, -1));
  }

  [Fact]
  public void SetStageMasterKeepsWhatAResponseLeavesOut() {
    var md = MasterData.GetInstance();
    // String keys in the response become int keys in the masters.
    md.SetStageMaster(new QuestStartResponse {
      gimmicks = new Dictionary<string, QuestStartResponse.GimmickData> { ["4"] = new QuestStartResponse.GimmickData { name = "g" } },
      race_items = new[] { new QuestStartResponse.RaceItemData { id = "6", name = "r" } }
    });
    Assert.Equal(new[] { 4 }, md.gimmickMaster.Keys);
    Assert.Equal(new[] { 6 }, md.raceItemMaster.Keys);
    // Boss 9 is seeded by hand, to show that it survives the next response.
    md.bossMaster[9] = null;

    // Missing sections keep the previous quest's gimmicks, race items and boss.
    md.SetStageMaster(new QuestStartResponse { stage = new QuestStartResponse.StageData { boss_id = "3" } });
    Assert.Equal(new[] { 4 }, md.gimmickMaster.Keys);
    Assert.Equal(new[] { 6 }, md.raceItemMaster.Keys);
    // A stage whose boss_id is 3 does not replace the boss master, which still holds only 9.
    Assert.Equal(new[] { 9 }, md.bossMaster.Keys);
    // An empty section clears.
    md.SetStageMaster(new QuestStartResponse { gimmicks = new Dictionary<string, QuestStartResponse.GimmickData>() });
    Assert.Empty(md.gimmickMaster);
    // Clearing gimmicks leaves the race items from the first response in place.
    Assert.Equal(new[] { 6 }, md.raceItemMaster.Keys);
  }
}
