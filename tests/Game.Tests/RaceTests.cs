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
    SceneController.ChangeScene(Constants.SCENE_RACE);
    Assert.True(run.RunUntilScene(Constants.SCENE_RACE));
    return RaceScene.GetGameController();
  }

  [Fact]
  public void ARaceRunsToTheGoal() {
    using (var run = new GameRun()) {
      var race = StartRace(run);
      Assert.NotNull(race);
      var p0 = race.GetPlayers()[0];
      System.Console.WriteLine("DBGR0 " + p0.transform.localPosition + " ls" + p0.transform.localScale + " par" + p0.transform.parent.lossyScale + " y" + GameController.laneY[0] + " " + p0.transform.parent.name);
      for (int k = 0; k < 5; k++) { Engine.Frame(); System.Console.WriteLine("DBGR1 " + p0.transform.localPosition + " ls" + p0.transform.localScale + " par" + p0.transform.parent.lossyScale + " " + p0.transform.parent.name); }
      for (int i = 0; i < 30 && !race.isGoaled; i++) {
        Engine.Run(i < 10 ? 0.3f : 5f);
        System.Console.WriteLine("DBGR t=" + Time.time + " started=" + race.isStarted + " " + string.Join(" | ", race.GetPlayers().Select(p => p.id + ":" + p.transform.localPosition.x + "," + p.transform.localPosition.y + " pw" + p.dashPower + "/" + p.maxPower + "/" + p.speed + " r" + p.rank + " lane" + p.lane)));
      }
      Assert.True(race.isGoaled);
    }
  }
}
