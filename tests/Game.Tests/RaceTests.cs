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
}
