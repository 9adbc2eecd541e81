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
  static RaceController StartRace(GameRun run, int stage = 1001) {
    Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
    SceneController.ChangeScene(Constants.SCENE_LOADING);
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
    SceneController.ChangeScene(Constants.SCENE_RACE);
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
      Assert.Equal(UserData.GetRaceData().stat.seconds, result.thisTime, 2);
      Engine.Run(5f);
      SceneController.ChangeScene(Constants.SCENE_RACE_RESULT);
      Assert.True(run.RunUntilScene(Constants.SCENE_RACE_RESULT));
      Engine.Run(10f);
      log.WriteLine(UnityPlayer.Screen());
    }
  }

  static T Send<T>(T con, int code = 200) where T : Base.Net.HttpConnection {
    con.Connect();
    Assert.True(Engine.RunUntil(() => con.isDone, 600));
    Assert.Equal(code, con.responseCode);
    return con;
  }

  static QuestFinishConnection Finish(string log, int rank, float seconds, int staminaZero, params string[] treasures) {
    return new QuestFinishConnection(log, rank, seconds, 0, 0, null, null, 0, 0, null, 0, 0, 0, staminaZero, null, treasures.ToList(), false, false, false, 0, 0, 0, 0);
  }

  [Fact]
  public void TheFinishClearsByRankGivesFirstTimeRewardsOnceAndClosesTheRaceLog() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      var log = Send(new QuestStartConnection(1001, 1)).GetResponse().log_id;
      // A lost race: no clear, no exp; only the missions it meets (3rd place, under 60 s, stamina kept) are new.
      var lost = Send(Finish(log, 3, 50.5f, 0, "1")).GetResponse();
      Assert.Equal(new[] { "0", "0", "1", "1", "1" }, new[] { lost.result.flg_clear, lost.result.clear_exp, lost.result.flg_mission1_new, lost.result.flg_mission2_new, lost.result.flg_mission3_new });
      Assert.Equal("700101", Assert.Single(lost.treasures).item_id);
      // The log is closed: the same finish again is refused.
      Send(Finish(log, 1, 40f, 0), 400);
      // A won race: cleared with the goal gift (first clear); missions done before stay done.
      var won = Send(Finish(Send(new QuestStartConnection(1001, 1)).GetResponse().log_id, 1, 70f, 1)).GetResponse().result;
      Assert.Equal(new[] { "1", "10", "7", "1", "1" }, new[] { won.flg_clear, won.clear_exp, won.goal_gift_kind, won.flg_mission1_old, won.flg_mission2_new });
      Assert.Equal("", lost.result.best_time);
      Assert.Equal("70", won.this_time);
      // An unknown stage cannot start.
      Send(new QuestStartConnection(9999, 1), 400);
    }
  }
}
