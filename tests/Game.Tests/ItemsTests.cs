using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ItemsTests {
  /// <summary>A started game at the title, then scene NAME opened as the Player's `scene` does.</summary>
  static GameRun Open(string scene) {
    var run = new GameRun();
    Assert.True(run.RunUntilScene(Game.Constants.SCENE_TITLE));
    SceneController.ChangeScene(scene);
    Assert.True(run.RunUntilScene(scene));
    Engine.Run(1f);
    return run;
  }

  static T Find<T>(int index = 0) where T : Component { return (T)UnityPlayer.Find(typeof(T), index); }

  [Fact]
  public void Debug1() {
    using (var run = Open("Present")) {
      var h = Find<Present.Dialog.HistoryDialog>();
      Console.WriteLine("DBG act " + h.isActiveAndEnabled + " " + h.gameObject.activeInHierarchy);
      var infos = (Array)typeof(Present.Dialog.HistoryDialog).GetField("historyInfos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(h);
      Console.WriteLine("DBG infos " + (infos == null ? "null" : infos.Length.ToString()));
      Console.WriteLine(UnityPlayer.Screen());
    }
  }
}
