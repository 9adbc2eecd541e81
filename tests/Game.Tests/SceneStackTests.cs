/*
 * Checks SceneController's scene stack using three empty BaseScene subclasses, opened under the
 * names StackA, StackB and StackC. OpenScene puts a scene in front of the bottom one, a second
 * OpenScene replaces that front scene, and CloseScene drops the front scene but never the bottom
 * one. ChangeScene clears the stack and records the old bottom scene. Change first lets the boot
 * reach the title, then makes a request and waits for the scene it names.
 */
using System.Collections;
using UnityEngine;
using Xunit;

// Scenes of the test's own, found by the stand-in's "<name>Scene" convention.
public class StackAScene : BaseScene { }
public class StackBScene : BaseScene { }
public class StackCScene : BaseScene { }

public class SceneStackTests {
  static void Change(GameRun run, System.Action change, string scene) {
    // The boot's own changes end at the title; a change requested before that may be overtaken.
    if (!run.ActiveScene.StartsWith("Stack")) Assert.True(run.RunUntilScene("Title"));
    change();
    Assert.True(run.RunUntilScene(scene));
  }

  [Fact]
  public void OpenScenePushesThenReplacesTheFrontAndCloseNeverClosesTheBottom() {
    using (var run = new GameRun()) {
      Change(run, () => SceneController.ChangeScene("StackA"), "StackA");
      Assert.Equal(new[] { "StackA" }, SceneController.sceneStack);

      Change(run, () => SceneController.GetActiveBaseScene().OpenScene("StackB"), "StackB");
      Assert.Equal(new[] { "StackA", "StackB" }, SceneController.sceneStack);
      // The scene below stays loaded, no longer in front.
      Assert.True(SceneController.IsLoadedAndActiveScene("StackA"));
      Assert.False(SceneController.GetBaseScene("StackA").IsFront());

      // Reopening the front does nothing.
      SceneController.GetActiveBaseScene().OpenScene("StackB");
      Assert.False(SceneController.isLoading);

      Change(run, () => SceneController.GetActiveBaseScene().OpenScene("StackC"), "StackC");
      // The stack holds at most two: opening C over B replaces B rather than stacking on it.
      Assert.Equal(new[] { "StackA", "StackC" }, SceneController.sceneStack);

      SceneController.CloseScene(SceneController.GetActiveBaseScene());
      Assert.True(run.RunUntilScene("StackA"));
      Engine.Run(0.1f);
      Assert.Equal(new[] { "StackA" }, SceneController.sceneStack);
      Assert.True(SceneController.GetBaseScene("StackA").IsFront());

      SceneController.CloseScene(SceneController.GetActiveBaseScene());
      Engine.Run(0.1f);
      // With only the bottom scene left, CloseScene leaves the stack as it is.
      Assert.Equal(new[] { "StackA" }, SceneController.sceneStack);
    }
  }

  [Fact]
  public void APlainChangeClearsTheStackAndRemembersTheOldBottomAsPrevious() {
    using (var run = new GameRun()) {
      Change(run, () => SceneController.ChangeScene("StackA"), "StackA");
      Change(run, () => SceneController.GetActiveBaseScene().OpenScene("StackB"), "StackB");
      Change(run, () => SceneController.ChangeScene("StackC"), "StackC");
      Assert.Equal(new[] { "StackC" }, SceneController.sceneStack);
      // prevSceneName is the old bottom scene StackA, not the front scene StackB.
      Assert.Equal("StackA", SceneController.GetActiveBaseScene().prevSceneName);
      // Without isUnload the old scenes stay loaded with their objects disabled.
      Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("StackB").isLoaded);
      Assert.False(SceneController.IsLoadedAndActiveScene("StackB"));
    }
  }

  [Fact]
  public void AChangeRequestedDuringALoadRunsOnlyTheLatestAfterIt() {
    using (var run = new GameRun()) {
      Change(run, () => SceneController.ChangeScene("StackA"), "StackA");
      // Activations are counted from here, so only the scenes loaded by the burst below are waited
      // on.
      int before = run.activated.Count;
      SceneController.ChangeScene("StackB");
      SceneController.ChangeScene("StackC");
      SceneController.ChangeScene("StackA");
      // Waits until loading stops and at least two more scenes have activated: B, already loading,
      // then A, the latest request.
      Engine.RunUntil(() => !SceneController.isLoading && run.activated.Count >= before + 2, 3600);
      Engine.Run(1f);
      // C, overtaken by the later request for A, is never activated.
      Assert.DoesNotContain("StackC", run.activated);
      Assert.Equal("StackA", run.ActiveScene);
    }
  }
}
