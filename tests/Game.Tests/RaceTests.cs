using System;
using System.Linq;
using Game;
using Game.Core.Net;
using Game.Core.Data;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class RaceTests {
  readonly ITestOutputHelper log;
  public RaceTests(ITestOutputHelper log) { this.log = log; }

  /// <summary>Boots to the title, starts the stage as QuestScene does (its change to the race is stopped by the service-end check) and opens the race.</summary>
  internal static RaceController StartRace(GameRun run, int stage = 1001) {
    Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
    UnityPlayer.ChangeScene(Constants.SCENE_LOADING);
    Assert.True(run.RunUntilScene(Constants.SCENE_LOADING));
    Assert.True(Engine.RunUntil(() => AssetData.IsLoadedSoundBundle(), 600));
    // The first load of Home/Quest/Gacha (BaseGameScene.LoadInitialAssets): characters, units, items.
    var scene = (BaseGameScene)SceneController.GetActiveBaseScene();
    scene.StartCoroutine((System.Collections.IEnumerator)typeof(BaseGameScene).GetMethod("LoadInitialAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(scene, null));
    Assert.True(Engine.RunUntil(() => BaseGameScene.initializedAssets, 1200));
    var con = new QuestStartConnection(stage, 1);
    con.Connect();
    Assert.True(Engine.RunUntil(() => con.isDone, 600));
    Assert.Equal(200, con.responseCode);
    var res = con.GetResponse();
    MasterData.GetInstance().SetStageMaster(res);
    var raceData = UserData.GetRaceData();
    raceData.SetStageResponse(res);
    raceData.type = GameController.NetworkType.SINGLE;
    raceData.myItemId = 0;
    // QuestScene.SetRaceData takes these from the quest's stage confirmation.
    raceData.gold = new Quest.RaceConfirmation.MissionInfo { missionName = "3位以内でゴール", missionKey = 1 };
    raceData.silver = new Quest.RaceConfirmation.MissionInfo { missionName = "60秒以内でゴール", missionKey = 2 };
    raceData.copper = new Quest.RaceConfirmation.MissionInfo { missionName = "スタミナ切れなし", missionKey = 3 };
    UnityPlayer.ChangeScene(Constants.SCENE_RACE);
    Assert.True(run.RunUntilScene(Constants.SCENE_RACE));
    return RaceScene.GetGameController();
  }

  [Fact]
  public void ARaceRunsToTheGoalReportsItsRankAndTimeAndShowsTheResult() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var me = race.GetMyPlayer();
      float x0 = me.transform.localPosition.x;
      Engine.Run(3f);
      Assert.True(me.transform.localPosition.x > x0);
      // The finish goes to /v1/quest/finish at the goal or when the 120 s limit runs out.
      var result = RaceResultData.GetData();
      Assert.True(Engine.RunUntil(() => result.areaName == "ピヨピヨ草原", 60 * 150));
      Assert.InRange(me.rank, 1, 4);
      Assert.Equal(me.rank == 1, result.clearFlag);
      var stat = UserData.GetRaceData().stat;
      Assert.Equal(stat.seconds, result.thisTime, 2);
      // The finish carries the rank, time and stamina-outs the missions are judged by (3rd or better, 60 s, none).
      Assert.Equal(new[] { me.rank <= 3, stat.seconds <= 60, stat.staminaZeroCount == 0 }, result.missionNewFlag);
      Engine.Run(5f);
      UnityPlayer.ChangeScene(Constants.SCENE_RACE_RESULT);
      Assert.True(run.RunUntilScene(Constants.SCENE_RACE_RESULT));
      Engine.Run(10f);
      log.WriteLine(UnityPlayer.Screen());
    }
  }

  [Fact]
  public void ATreasureTheRacerRunsIntoIsSentWithTheFinishAndShownOnTheResult() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      var me = race.GetMyPlayer();
      Assert.True(Engine.RunUntil(() => race.isStarted && !me.IsMovingLane(), 60 * 20));
      // Stage 1001's treasure 1 (lane 2, position 30): the racer takes its lane and boosts into it, ahead of the rivals.
      var box = race.treasureManager.GetActiveTreasureList().Single();
      me.ChangeLane(box.Value);
      me.RecoverBoostGauge(100);
      race.Dash(me);
      Assert.True(Engine.RunUntil(() => !box.Key.activeSelf, 60 * 60));
      Assert.Equal(new[] { "1" }, UserData.GetRaceData().stat.treasureIds);
      // The finish sends it; the answer's treasure items (race.json: 700101) are on the result's reward page.
      var result = RaceResultData.GetData();
      Assert.True(Engine.RunUntil(() => result.areaName == "ピヨピヨ草原", 60 * 150));
      Assert.Equal(1, result.treasureCount);
      UnityPlayer.ChangeScene(Constants.SCENE_RACE_RESULT);
      Assert.True(run.RunUntilScene(Constants.SCENE_RACE_RESULT));
      // Taps move the result on to its reward page, which counts the treasures.
      var count = typeof(RaceResultShowReward).GetField("treasureCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
      Assert.True(Engine.RunUntil(() => {
        if (Time.frameCount % 60 == 0) { UnityPlayer.Touch("540 960"); UnityPlayer.Click("RaceResultScene.OnClickTouchScreen"); }
        var reward = UnityEngine.Object.FindObjectOfType<RaceResultShowReward>();
        return reward != null && ((UnityEngine.UI.Text)count.GetValue(reward)).text == "1";
      }, 60 * 30));
    }
  }

  [Fact]
  public void LanesChangeOneAtATimeWithAReserveStopAtTheEdgesAndActByAttributeAndABoostEmptiesTheGauge() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      var me = race.GetMyPlayer();
      // Before the start no lane change is taken.
      Assert.False(me.IsEnabledChangeLane());
      Assert.True(Engine.RunUntil(() => race.isStarted && !me.IsMovingLane(), 60 * 20));
      me.ChangeLane(0);
      Assert.True(Engine.RunUntil(() => me.lane == 0 && !me.IsMovingLane(), 600));
      // Up from the top lane stays; down moves one lane, and a second down while moving waits as a reserve.
      me.ChangeLaneDir(1);
      Assert.False(me.IsMovingLane());
      me.ChangeLaneDir(-1, true);
      Assert.Equal(1, me.targetLane);
      me.ChangeLaneDir(-1, true);
      Assert.Equal(1, me.targetLane);
      Assert.True(Engine.RunUntil(() => me.lane == 2, 600));
      Assert.True(me.GetCanUp());

      // On an attribute lane (stage 1001's lane 1: values 32, 10, 0) the racer of that attribute drains the
      // second value less stamina and runs faster; any other drains the fourth value more; off it, neither.
      me.affectedAttrIdList.Add(1);
      Engine.Run(0.05f);
      Assert.Equal(1, me.nowAttribute);
      Assert.Equal(new[] { -10f, 0f }, new[] { me.GetAttributeRate(1), me.GetAttributeRate(2) });
      Assert.Equal(me.GetActiveRacerInfo().master.attribute == 1 ? SettingMaster.Get<float>("SAME_ATTRIBUTE_SPEED_UP_RATE") : 1f, me.GetAttributeSpeedScale());
      me.affectedAttrIdList.Clear();
      Engine.Run(0.05f);
      Assert.Equal(1f, me.GetAttributeRate(1));

      // The boost empties the gauge and counts in the race's statistics; the gauge moves by percents of its maximum, within 0..max.
      var racer = me.GetActiveRacer();
      int boosts = UserData.GetRaceData().stat.boostCount;
      race.Dash(me);
      Assert.True(racer.isBoost);
      Assert.Equal(0f, me.dashPower);
      Assert.Equal(boosts + 1, UserData.GetRaceData().stat.boostCount);
      me.DecreaseBoostGauge(10);
      Assert.Equal(0f, me.dashPower);
      me.RecoverBoostGauge(25);
      Assert.Equal(me.maxPower / 4, me.dashPower, 3);
      // Past the maximum the running race caps it on its next frame.
      me.RecoverBoostGauge(200);
      Assert.True(me.dashPower > me.maxPower);
      Engine.Run(0.05f);
      Assert.Equal(me.maxPower, me.dashPower);
      Assert.True(Engine.RunUntil(() => !racer.isBoost, 60 * 30));
    }
  }

  [Fact]
  public void RunningOutOfStaminaCountsOnceOnTheChangeThatReachesZeroAndItStaysAtZero() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var racer = race.GetMyPlayer().GetActiveRacer();
      var stat = UserData.GetRaceData().stat;
      // Running out counts on the change that reaches zero, unless that change also crossed 30% or 10%
      // (one remark a change, the highest first); more loss stays at zero and counts no more.
      int zeros = stat.staminaZeroCount;
      racer.AddStamina(-racer.staminaMax * 2);
      Assert.Equal(0f, racer.stamina);
      Assert.Equal(zeros, stat.staminaZeroCount);
      racer.AddStamina(racer.staminaMax * 0.05f);
      racer.AddStamina(-racer.staminaMax);
      racer.AddStamina(-1);
      Assert.Equal(0f, racer.stamina);
      Assert.Equal(zeros + 1, stat.staminaZeroCount);
    }
  }

  [Fact]
  public void AStaminaStopHoldsTheStaminaForItsTime() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var racer = race.GetMyPlayer().GetActiveRacer();
      racer.StaminaStop(1f);
      float held = racer.stamina;
      Engine.Run(0.5f);
      Assert.Equal(held, racer.stamina);
      Engine.Run(1f);
      Assert.True(racer.stamina < held);
    }
  }

  [Fact]
  public void ASkillTappedOnItsButtonIsUsedAndItsEffectPlaysOnTheRacer() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      var me = race.GetMyPlayer();
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      me.GetActiveRacer().SetSkillWaitTime(0);
      var skill = me.GetActiveRacerInfo().skill;
      // The skill button's tap (RacerSelector.OnClick) uses the active racer's skill: its effect 1 from the effect bundle plays on the racer.
      UnityPlayer.Click("Race.Ui.RacerSelector.OnClick 0");
      Assert.Contains(skill.id, UserData.GetRaceData().stat.skillIds);
      Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Effect>().Any(e => e.effectId == skill.effectId[0] && e.transform.parent == me.transform), 60));
    }
  }

  [Fact]
  public void ARivalsRandomTargetSkillPicksAnotherRacerAndCanPickTheLocalPlayer() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var me = race.GetMyPlayer();
      var rival = race.GetPlayers().First(p => p != me);
      var picked = Enumerable.Range(0, 200).Select(i => rival.skillManager.GetSkillTargets(new System.Collections.Generic.List<int> { (int)SkillMaster.Target.RANDOM_OTHER }, new System.Collections.Generic.List<int> { 1 }, 0).Single()).ToList();
      Assert.DoesNotContain(rival, picked);
      Assert.Contains(me, picked);
    }
  }

  [Fact]
  public void ASkillsCoolDownRunsWithTimeAndItsChangesStayBetweenZeroAndTheFullWait() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var racer = race.GetMyPlayer().GetActiveRacer();
      float wait = racer.info.skill.waitTime;
      racer.SetSkillWaitTime(wait);
      Engine.Run(1f);
      Assert.InRange(racer.GetSkillWaitTime(), wait - 1.1f, wait - 0.9f);
      racer.SetSkillWaitTimeIncrease(50);
      Assert.Equal(wait, racer.GetSkillWaitTime(), 3);
      racer.SetSkillWaitTimeDecrease(150);
      Assert.Equal(0f, racer.GetSkillWaitTime());
      Assert.True(racer.IsEnabledSkill());
    }
  }

  [Fact]
  public void AFlickUpOrDownMovesTheRacerOneLane() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      var me = race.GetMyPlayer();
      Assert.True(Engine.RunUntil(() => race.isStarted && !me.IsMovingLane(), 60 * 20));
      int lane = me.lane;
      // A finger down and moved 300 pixels down the screen over six frames (ScreenEventSystem, TouchArea), then back up;
      // from the bottom lane (of four) up first.
      string down = "540 1100 540 800", up = "540 800 540 1100";
      int step = lane < 3 ? 1 : -1;
      UnityPlayer.Touch(step > 0 ? down : up);
      Assert.True(Engine.RunUntil(() => me.lane == lane + step && !me.IsMovingLane(), 600));
      UnityPlayer.Touch(step > 0 ? up : down);
      Assert.True(Engine.RunUntil(() => me.lane == lane && !me.IsMovingLane(), 600));
    }
  }

  [Fact]
  public void ABossSentWithOnlyItsFirstPatternKeepsThatPattern() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      // A boss with one attack pattern: the second and third fields come empty.
      MasterData.GetInstance().SetBossMaster(1, new QuestStartResponse.BossData { name = "200081", kind = "1", hp = "100", pattern1 = "1", pattern2 = "", pattern3 = "", routine = "1" });
      Assert.Equal(new[] { MasterData.GetInstance().bossAttackMaster[1] }, BossMaster.Get(1).pattern);
    }
  }

  [Fact]
  public void AQuestMapBossStageStartsWithItsBossFromTheBossBundle() {
    GameRun.ResetGame();
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", "{\"step\":30,\"race_clear\":{\"101001\":1,\"101002\":1,\"101003\":1,\"102011\":1,\"102012\":1}}");
    try {
      using (var run = new GameRun()) {
        // Stage 102013 runs race 2: boss 1 (view 200081) between checkpoints 1 and 3.
        var race = StartRace(run, 102013);
        Assert.Equal(200081, UserData.GetRaceData().bossViewId);
        Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
        Assert.True(Engine.RunUntil(() => race.bossManager.IsActive(), 60 * 60));
      }
    } finally { Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", null); }
  }

  [Fact]
  public void TheRacerRunsIntoAGimmickOnItsLane() {
    using (var run = new GameRun()) {
      var me = StartRace(run).GetMyPlayer();
      Assert.True(Engine.RunUntil(() => me.nowGimmick >= 0, 60 * 60));
    }
  }
  [Fact]
  public void AGimmickActsOnceAPassASpeedBoardSpeedsUpAndATrapSpinsUnlessABoostBreaksIt() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      var me = race.GetMyPlayer();
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var racer = me.GetActiveRacer();
      var gimmicks = UnityEngine.Object.FindObjectsOfType<Gimmick>();
      var board = gimmicks.First(g => g.type == 1 && g.alive);
      var traps = gimmicks.Where(g => g.type == 3 && g.alive).ToArray();
      int boards = racer.speadUpBoardSpeedInfo.Count;
      board.Enter(racer);
      board.Enter(racer);
      Assert.Equal(boards + 1, racer.speadUpBoardSpeedInfo.Count);
      traps[0].Enter(racer);
      Assert.True(me.isSpin);
      Assert.False(traps[0].alive);
      Assert.True(Engine.RunUntil(() => !me.isSpin, 60 * 10));
      race.Dash(me);
      traps[1].Enter(racer);
      Assert.False(me.isSpin);
      Assert.False(traps[1].alive);
    }
  }
  [Fact]
  public void ItemsActOnTheirUserByTheirMasterRowsAndEachUseIsLoggedUnderTheRacersOwnItem() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      var me = race.GetMyPlayer();
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var racer = me.GetActiveRacer();
      var stat = UserData.GetRaceData().stat;
      int logged = stat.itemIds.Count;
      // Green potion (910001, param 30): 30% of the stamina back at once.
      racer.AddStamina(-racer.staminaMax);
      racer.FluctuationStamina(10);
      me.UseItem(Race.Item.ItemManager.GREEN_POTION);
      Assert.Equal(racer.staminaMax * 0.4f, racer.stamina, 3);
      // Yellow potion (param 50): the skill wait less half of its full wait.
      float full = racer.GetSkillWaitTime();
      racer.SetSkillWaitTime(full);
      me.UseItem(Race.Item.ItemManager.YELLOW_POTION);
      Assert.Equal(full / 2, racer.GetSkillWaitTime(), 1);
      // Blue potion (param 40): 40% of the boost gauge.
      me.DecreaseBoostGauge(100);
      me.UseItem(Race.Item.ItemManager.BLUE_POTION);
      Assert.Equal(me.maxPower * 0.4f, me.dashPower, 1);
      // Snail engine (3000 ms at 150%): a speed-up that ends after its time; the boost (2000 ms): a dash for its time.
      int speeds = racer.otherSpeedInfo.Count;
      me.UseItem(Race.Item.ItemManager.SNAIL_ENGINE);
      me.UseItem(Race.Item.ItemManager.BOOST_ITEM);
      Assert.Equal(speeds + 1, racer.otherSpeedInfo.Count);
      Assert.True(racer.otherSpeedInfo.Last().isSpeedUp);
      Assert.True(racer.isAfterJumpBoost);
      Engine.Run(2.5f);
      Assert.False(racer.isAfterJumpBoost);
      Engine.Run(2f);
      Assert.DoesNotContain(racer.otherSpeedInfo, s => s.state == GimmickSpeedInfo.State.ACTIVE && s.isSpeedUp);
      // Each use logs the racer's own held item (not the used id).
      Assert.Equal(Enumerable.Repeat(me.itemId.ToString(), 5), stat.itemIds.Skip(logged));
    }
  }
  [Fact]
  public void TheBossComesPastItsStartCheckpointShootsAfterItsWaitAndLeavesOnceItsHpIsGone() {
    using (var run = new GameRun()) {
      // Stage 1002: the boss (hp 20, attack pattern 1: one shot after 2 s) between checkpoints 1 and 3.
      var race = StartRace(run, 1002);
      var boss = race.bossManager;
      var me = race.GetMyPlayer();
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      Assert.False(boss.IsActive());
      Assert.True(Engine.RunUntil(() => boss.IsActive(), 60 * 60));
      Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Ammo>().Any(a => a.type == Ammo.AmmoType.BOSS), 60 * 10));
      // Damage counts only when not negative; the hit that empties the hp fells it for the racer who made it, and it leaves.
      var stat = UserData.GetRaceData().stat;
      boss.AddDamage(me, -50);
      boss.AddDamage(me, 10);
      Assert.False(stat.isBossDestroyed);
      Engine.Run(2f);
      boss.AddDamage(me, 10);
      Assert.True(stat.isBossDestroyed && stat.isBossDestroyedByMe);
      Assert.Equal(me.id, UserData.GetRaceData().destroyBossPlayerId);
      Assert.True(Engine.RunUntil(() => !boss.IsActive(), 60 * 10));
    }
  }
  [Fact]
  public void ARivalsLaneShadowLapsesWithItsTimerAndAClashEffectHidesWhenItEnds() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var rival = race.GetPlayers().First(p => !p.IsMine());
      rival.SetLaneShadow(0, 0.5f, 0, 0f);
      Assert.True(rival.IsLaneShadow);
      Engine.Run(1f);
      Assert.False(rival.IsLaneShadow);
      var hit = ShopTests.Field<Spine.Unity.SkeletonAnimation>(rival, "hitAnimation");
      rival.SetVisibleHit(true);
      Assert.True(hit.gameObject.activeSelf);
      Engine.Run(0.5f);
      Assert.False(hit.gameObject.activeSelf);
    }
  }

  [Fact]
  public void ATimedBarrierBreaksOnItsFirstHitAfterACountedBarrierWasReplaced() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      var barrier = race.GetMyPlayer().skillManager.barrier;
      barrier.SetBarrier(0, 3);
      barrier.Reset();
      barrier.SetBarrierOld(0, (int)Skill.Barrier.Type.SKILL, 10f);
      barrier.PlayHitAnimation(Skill.Barrier.Type.SKILL);
      Assert.Equal(Skill.Barrier.Type.NONE, barrier.nowState);
    }
  }

  [Fact]
  public void ComputerRacersUseAnItemAndAFullBoostAfterTheirLevelsWaitNotAtLevelOneHoldOneItemAndSwitchARacerOutOfStamina() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.True(Engine.RunUntil(() => race.isStarted, 60 * 20));
      Engine.Run(1f);
      // The teams' first racers: rivals A (AI level 1), B (2) and C (3).
      var cpus = race.GetPlayers().Where(p => !p.IsMine()).ToArray();
      var low = cpus.First(p => p.GetActiveRacer().enemyAi.useItem == 1);
      // An enemy's skill AI follows its skill level, apart from its item level.
      var enemy = (EnemyMaster)low.GetActiveRacer().info.master;
      enemy.aiSkill = 3;
      Assert.Equal(3, new EnemyAi(low.GetActiveRacer(), enemy).useSkill);
      var mid = cpus.First(p => p.GetActiveRacer().enemyAi.useItem == 2);
      low.GetActiveRacer().AddStamina(100);
      foreach (var p in new[] { low, mid }) p.GetActiveRacer().enemyAi.AddItemEnemy(p, 910001);
      mid.GetActiveRacer().enemyAi.AddItemEnemy(mid, 910003);
      Assert.Equal(910001, mid.itemId);
      // Level 2 uses it once held for its wait (0.4 s): the green potion gives 30% of the stamina back; level 1 keeps it.
      var racer = mid.GetActiveRacer();
      racer.AddStamina(racer.staminaMax / 2 - racer.stamina);
      float before = racer.stamina, t0 = Time.time;
      Assert.True(Engine.RunUntil(() => { if (mid.itemCount > 0) before = racer.stamina; return mid.itemCount == 0; }, 120));
      Assert.InRange(Time.time - t0, 0.4f, 0.5f);
      Assert.True(racer.stamina > before + racer.staminaMax * 0.25f);
      Engine.Run(1f);
      Assert.Equal(1, low.itemCount);
      // A full gauge: level 2 boosts after its wait, level 1 never.
      foreach (var p in new[] { low, mid }) { p.DecreaseBoostGauge(100); p.RecoverBoostGauge(100); }
      Engine.Run(0.5f);
      Assert.Equal(low.maxPower, low.dashPower);
      Assert.True(mid.dashPower < mid.maxPower);
      // At any level a racer nearly out of stamina (level 1: 0.1%) is switched for the one with the most.
      var first = low.GetActiveRacer();
      first.AddStamina(-first.staminaMax);
      Engine.Run(0.1f);
      Assert.NotSame(first, low.GetActiveRacer());
      Assert.Equal(low.racerList.Where(r => r != first).Max(r => r.stamina / r.info.staminaMax), low.GetActiveRacer().stamina / low.GetActiveRacer().info.staminaMax, 1);
    }
  }
}
