/*
 * Boots a GameRun, checks the splash and BaseSystem in the Boot scene, then runs with a limit of
 * 600 until the version check scene activates and checks the display settings boot applied.
 */
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests {
  [Fact]
  public void BootShowsTheSplashThenChangesToTheVersionCheck() {
    using (var run = new GameRun()) {
      Assert.Equal("Boot", run.ActiveScene);
      Assert.Contains("splashScreen", UnityPlayer.Screen());
      Assert.NotNull(BaseSystem.GetInstance());

      Assert.True(Engine.RunUntil(() => run.activated.Contains(Constants.SCENE_VERSION_CHECK), 600));
      Assert.Equal(60, Application.targetFrameRate);
      Assert.False(Input.multiTouchEnabled);
      Assert.Equal(Constants.SCREEN_WIDTH, Screen.width);
    }
  }
}
