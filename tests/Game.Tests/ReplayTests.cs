/*
 * Covers the replay scene's terms and live-broadcast dialogs, and the NicoNico object that turns
 * device-side messages into parsed events. Game types are looked up by name in the game's
 * assembly, and their public handlers are invoked by reflection, as a player's click would be.
 * AtReplay boots to the title, sets whether the terms are already agreed, then enters the replay
 * scene. WithTheService answers the Android bridge's calls, so a device that has the live service
 * can be played through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ReplayTests {
  /// <summary>
  /// throwOnError is true, so a misspelled type name fails the test at once.
  /// </summary>
  static Type GameType(string name) { return typeof(BootScene).Assembly.GetType(name, true); }

  /// <summary>Calls a handler on the active component, as the Player's click does.</summary>
  static void Click(string type, string method, params object[] args) {
    var t = GameType(type);
    // Invoked on the one live instance Find returns. GetMethod without flags sees only public
    // methods.
    t.GetMethod(method).Invoke(UnityPlayer.Find(t), args);
  }

  static bool Shown(string type) {
    // True if any instance of the type sits in an active hierarchy.
    return UnityEngine.Object.FindObjectsOfType(GameType(type)).Cast<Component>().Any(c => c.gameObject.activeInHierarchy);
  }

  static GameRun AtReplay(bool agreed = false) {
    var run = new GameRun();
    Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
    // Set before entering the scene, because the scene decides on entry which dialog to open.
    SaveData.GetInstance().enableNiconico = agreed;
    UnityPlayer.ChangeScene(Constants.SCENE_REPLAY);
    Assert.True(run.RunUntilScene(Constants.SCENE_REPLAY));
    return run;
  }

  [Fact]
  public void TheTermsAreAgreedThenALiveStartOnADeviceWithoutTheServiceEndsWithoutABroadcast() {
    using (var run = AtReplay()) {
      Assert.True(Shown("Replay.TermsServiceDialog"));
      Assert.False(Shown("Replay.OpenNicoNicoDialog"));
      // Cleared so that only the two link clicks are counted; each must open a different address.
      Application.openedUrls.Clear();
      Click("Replay.TermsServiceDialog", "OnClickOpenNiconicoAgreePage");
      Click("Replay.TermsServiceDialog", "OnClickOpenNiconicoLiveAgreePage");
      Assert.Equal(2, Application.openedUrls.Distinct().Count());

      Click("Replay.TermsServiceDialog", "OnClickYes");
      Engine.Run(1);
      Assert.True(SaveData.GetInstance().enableNiconico);
      Assert.True(Shown("Replay.OpenNicoNicoDialog"));

      Click("Replay.OpenNicoNicoDialog", "onClickLive");
      Engine.Run(1);
      Assert.False(Shown("Replay.OpenNicoNicoDialog"));
      // No Device handler is set here, so the service reports itself as not enabled and no
      // publisher is made.
      Assert.False(NicoNico.SharedInstance.IsEnabled);
      Assert.Null(NicoNico.SharedInstance.Publisher);
    }
  }

  [Fact]
  public void OnceAgreedTheReplaySceneOpensTheLiveDialogDirectly() {
    using (AtReplay(true)) {
      Assert.True(Shown("Replay.OpenNicoNicoDialog"));
      Assert.False(Shown("Replay.TermsServiceDialog"));
    }
  }

  /// <summary>A device with the live service: the SDK's Java side answers, records each call and runs UI-thread work.</summary>
  static object WithTheService(string cls, string method, object[] args, bool premium, List<string> calls) {
    // Every call name is recorded so the test can check which of the SDK's entry points were used.
    calls.Add(method);
    switch (method) {
      case "isEnabled": case "showPublishView": return true;
      // UI-thread work is run synchronously at the call, so its effects are visible right after
      // the click.
      case "runOnUiThread": ((AndroidJavaRunnable)args[0])(); return null;
      case "getCurrentUser": return "{\"user_id\":\"u1\",\"nickname\":\"n\",\"thumbnail_url\":\"\",\"thumbnail_small_url\":\"\",\"premium\":" + (premium ? "true" : "false") + "}";
    }
    return null;
  }

  [Fact]
  public void ABroadcastStartedFromTheLiveDialogEndsInTheLiveEndDialogByItsEndAndThePremiumFlag() {
    bool premium = true;
    var calls = new List<string>();
    // The lambda captures premium, so setting it to false later changes the user that later
    // getCurrentUser calls report.
    AndroidJavaObject.Device = (c, m, a) => WithTheService(c, m, a, premium, calls);
    try {
      using (AtReplay(true)) {
        var manager = CommonScene.GetInstance().getNiconicoManager();
        // The end dialog is a private field of NiconicoManager, read by reflection.
        var dialog = (Component)typeof(NiconicoManager).GetField("NiconicoLiveEndDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(manager);
        Click("Replay.OpenNicoNicoDialog", "onClickLive");
        Assert.Contains("showPublishView", calls);
        // With the service present, the publish view is opened directly rather than the menu.
        Assert.DoesNotContain("showPublishMenu", calls);
        var nico = NicoNico.SharedInstance.gameObject;
        // What the SDK's Java side sends through UnitySendMessage; the text shown follows the program's end and the user.
        Func<long, string> broadcast = end => {
          Assert.False(dialog.gameObject.activeSelf);
          nico.SendMessage("NicoNicoReadyForPublishing", "{\"end_time\":" + end + "}");
          nico.SendMessage("NicoNicoDidStartPublishing");
          nico.SendMessage("NicoNicoDidFinishPublishing");
          Assert.True(dialog.gameObject.activeSelf);
          // The name of the single active Text child tells which message the dialog chose.
          var shown = dialog.GetComponentsInChildren<Text>().Single(t => t.gameObject.activeSelf).name;
          // Closing it here lets the next broadcast start with the dialog hidden, as the first
          // assert requires.
          dialog.SendMessage("OnClickClose");
          return shown;
        };
        Assert.Equal("PremiereText", broadcast(1));
        Assert.Contains("startPublishing", calls);
        premium = false;
        // The same end_time for a non-premium user shows NormalText.
        Assert.Equal("NormalText", broadcast(1));
        // With premium still off, the larger end_time switches the text to DetailText.
        Assert.Equal("DetailText", broadcast(4102444800));
        // The publisher is released once publishing has finished.
        Assert.Null(NicoNico.SharedInstance.Publisher);
      }
    } finally {
      // Reset in finally so that later tests run without the device, even when an assert fails.
      AndroidJavaObject.Device = null;
    }
  }

  [Fact]
  public void ACallbackStringReachesItsEventParsed() {
    using (new GameRun()) {
      var nico = NicoNico.SharedInstance;
      var errors = new List<NicoNico.Error>();
      float elapsed = -1, remaining = -1;
      NicoNicoPublisher.Comment comment = null;
      nico.FailedError += errors.Add;
      nico.UpdatePublishTimes += (e, r) => { elapsed = e; remaining = r; };
      nico.ReceivedCommentInPublishing += c => comment = c;

      nico.gameObject.SendMessage("NicoNicoDidFailWithError", "{\"domain\":\"live\",\"code\":403,\"description\":\"no login\"}");
      // Here the code is a string, not a number.
      nico.gameObject.SendMessage("NicoNicoDidFailWithError", "{\"code\":\"not_logged_in\"}");
      // Empty and non-object payloads raise nothing.
      nico.gameObject.SendMessage("NicoNicoDidFailWithError", "");
      nico.gameObject.SendMessage("NicoNicoDidFailWithError", "[1]");
      // Only the two object payloads reached FailedError.
      Assert.Equal(2, errors.Count);
      Assert.Equal(403, errors[0].Code);
      Assert.Equal("live", errors[0].Domain);
      Assert.Equal("no login", errors[0].Description);
      Assert.Equal("not_logged_in", errors[1].Reason);
      // A string code is kept as Reason, and Code becomes that string's GetHashCode.
      Assert.Equal("not_logged_in".GetHashCode(), errors[1].Code);

      nico.gameObject.SendMessage("NicoNicoDidUpdatePublishTimes", "{\"elapsed_time\":30,\"remaining_time\":1769.5}");
      Assert.Equal(30f, elapsed);
      // Both times are parsed to floats, including the fractional remaining time.
      Assert.Equal(1769.5f, remaining);
      nico.gameObject.SendMessage("NicoNicoDidReceiveCommentInPublishing", "{\"user_id\":\"u1\",\"text\":\"8888\"}");
      Assert.Equal("u1", comment.UserId);
      Assert.Equal("8888", comment.Text);
    }
  }
}
