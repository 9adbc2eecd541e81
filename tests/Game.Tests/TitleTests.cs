/*
 * Drives the game's boot path in an in-process player and checks what the title flow leaves
 * behind: the logged-in flag, the save data's uuid and tokens, the title screen's private fields,
 * and the server's member file. Each test opens a GameRun and advances frames with Engine.RunUntil
 * until a scene or condition holds. It then calls screens' click handlers directly and reads their
 * private fields through F. Tests needing a second boot share a data folder through Restart, which
 * clears statics but keeps files. Environment variables set by a test are cleared in finally
 * blocks so later runs in the same process do not read them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Game;
using Game.Core.Net;
using Game.Core.Ui;
using UnityEngine;
using Xunit;

/// <summary>Jobs 2-5, 7, 47, 48: version check and login, title, terms, data takeover, maintenance, sessions.</summary>
public class TitleTests {
  /// <summary>
  /// Only fields declared on the runtime type are searched, public or not, so a private field of a
  /// base class is not found. An unknown name makes GetField return null and GetValue throw, and a
  /// wrong T throws InvalidCastException.
  /// </summary>
  internal static T F<T>(object o, string name) {
    return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
  }

  /// <summary>
  /// The cast throws if UnityPlayer.Find hands back an object that is not a T.
  /// </summary>
  internal static T Find<T>() where T : Component { return (T)UnityPlayer.Find(typeof(T)); }

  /// <summary>Runs a connection to its end.</summary>
  internal static T Done<T>(T con) where T : Base.Net.HttpConnection {
    con.Connect();
    // RunUntil advances frames until isDone or its limit of 600 runs out. A false result fails the
    // test, so a hung request fails rather than blocks. The same instance is returned so callers
    // can chain GetResponse or responseCode.
    Assert.True(Engine.RunUntil(() => con.isDone, 600));
    return con;
  }

  /// <summary>A restart on the same data folder: the program's statics are gone, the files stay.</summary>
  static GameServer.GameServer Restart(string dir) {
    // Reset runs before Start so the new player does not see the previous run's singletons, such
    // as SaveData or the loggedin flag.
    GameRun.Reset();
    var server = UnityPlayer.Start(dir);
    // Logging is switched on after Start, overriding whatever Start left in logEnabled.
    Debug.unityLogger.logEnabled = true;
    return server;
  }

  /// <summary>Runs until the title has shown itself (its Init reads the end date).</summary>
  internal static Title.TitleScreen TitleScreen(GameRun run) {
    Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
    // Reaching the scene name is not enough: the TitleScreen component can appear later, so a
    // second wait polls for it before Find reads it.
    Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<Title.TitleScreen>() != null, 600));
    return Find<Title.TitleScreen>();
  }

  /// <summary>
  /// Closes whichever MessageBox Find returns first, which is the open dialog when only one exists.
  /// </summary>
  static void CloseDialog() { Find<MessageBox>().OnClickClose(); }

  [Fact]
  public void FirstRunCreatesTheAccountAndTheTitleShowsItsEndOfServiceState() {
    using (var run = new GameRun()) {
      var title = TitleScreen(run);
      // A fresh data folder makes the boot register an account, so the login flag, uuid and
      // refresh token are all set by the time the title shows.
      Assert.True(VersionCheckScene.loggedin);
      Assert.False(string.IsNullOrEmpty(SaveData.GetInstance().uuid));
      Assert.False(string.IsNullOrEmpty(SaveData.GetInstance().refreshToken));
      // closeButtons shown with buttons hidden is the title's end-of-service layout, selected from
      // the end date its Init reads.
      Assert.True(F<GameObject>(title, "closeButtons").activeSelf);
      Assert.False(F<GameObject>(title, "buttons").activeSelf);
      Assert.Equal(UserData.GetPlayerData().rid, F<UnityEngine.UI.Text>(title, "idText").text);
      // The close page's address must point at the storage host prefix, showing the web view data
      // was filled from settings.
      Assert.StartsWith("https://storage.googleapis.com/", UserData.GetWebViewData().urlClose);

      Engine.Run(1);
      // OnClickStart clears isClose and opens dialogObj; OnClickBack then sets isClose again, so
      // the pair round-trips the flag.
      title.OnClickStart();
      Assert.False(F<bool>(title, "isClose"));
      Assert.True(F<GameObject>(title, "dialogObj").activeSelf);
      title.OnClickBack();
      Assert.True(F<bool>(title, "isClose"));
    }
  }

  [Fact]
  public void ASecondStartLogsInWithTheStoredAccount() {
    string dir, uuid;
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      // The folder and uuid are kept past the using block, whose Dispose ends the first run.
      dir = run.dataDir;
      uuid = SaveData.GetInstance().uuid;
    }
    using (Restart(dir)) {
      // The second boot has its own limit of 3600 and must both log in and reach the title.
      Assert.True(Engine.RunUntil(() => VersionCheckScene.loggedin && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Constants.SCENE_TITLE, 3600));
      Assert.Equal(uuid, SaveData.GetInstance().uuid);
      // gameserver.json in the data folder holds the server's members array. Exactly one entry
      // shows the second boot reused the stored account instead of registering another.
      Assert.Single(System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "gameserver.json"))).RootElement.GetProperty("members").EnumerateArray());
      // Reset is called inside the block so this run's statics do not leak into the next test.
      GameRun.Reset();
    }
  }

  [Fact]
  public void DataTakeoverRefusesAWrongCodeAndSwitchesToTheIssuedAccount() {
    string dirA, uuidA, code;
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      dirA = run.dataDir;
      uuidA = SaveData.GetInstance().uuid;
      // The takeover code is issued under account A with the password the later input repeats.
      code = Done(new TakeoverIssueConnection("pass1234")).GetResponse().takeover.code;
    }
    // The "N" format gives 32 hex digits without hyphens, giving each run its own folder.
    var dirB = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(dirB);
    // Only the server's file is copied, so the server knows account A but the client has no save
    // data and registers a new account B.
    File.Copy(Path.Combine(dirA, "gameserver.json"), Path.Combine(dirB, "gameserver.json"));
    using (Restart(dirB)) {
      Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<Title.TitleScreen>() != null, 3600));
      Assert.NotEqual(uuidA, SaveData.GetInstance().uuid);
      Find<Title.TitleScreen>().OnClickDataTakeover();
      Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Constants.SCENE_DATA_TAKEOVER_INPUT && !SceneController.isLoading, 600));
      var scene = Find<DataTakeoverInputScene>();
      // Both fields are empty here, so the first try counts as one failure and shows normalDialog.
      // BaseSystem records no exception for it.
      scene.OnClickYes();
      Assert.True(Engine.RunUntil(() => SaveData.GetInstance().takeoverFailureCount == 1, 600));
      Assert.True(F<GameObject>(scene, "normalDialog").activeSelf);
      Assert.Null(BaseSystem.GetException());

      F<UnityEngine.UI.InputField>(scene, "passingCode").text = code;
      F<UnityEngine.UI.InputField>(scene, "password").text = "pass1234";
      scene.OnClickYes();
      // An emptied passingCode field marks the takeover as done. After it, the save data carries
      // A's uuid and the failure count is back to 0.
      Assert.True(Engine.RunUntil(() => F<UnityEngine.UI.InputField>(scene, "passingCode").text == "", 600));
      Assert.Equal(uuidA, SaveData.GetInstance().uuid);
      Assert.Equal(0, SaveData.GetInstance().takeoverFailureCount);
      GameRun.Reset();
    }
  }

  [Fact]
  public void TheTenthWrongCodeLocksTheInputForFiveMinutes() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      UnityPlayer.ChangeScene(Constants.SCENE_DATA_TAKEOVER_INPUT);
      Assert.True(run.RunUntilScene(Constants.SCENE_DATA_TAKEOVER_INPUT));
      var scene = Find<DataTakeoverInputScene>();
      var failure = F<GameObject>(scene, "failureDialog");
      // The dialog is hidden first so each later activeSelf check reflects only the click just
      // made.
      failure.SetActive(false);
      // With the count preset to 9, the next wrong try is the tenth. That try starts the lock,
      // setting takeoverFailureStartTime above 0.
      SaveData.GetInstance().takeoverFailureCount = 9;
      scene.OnClickYes();
      Assert.True(Engine.RunUntil(() => SaveData.GetInstance().takeoverFailureStartTime > 0, 600));
      Assert.True(failure.activeSelf);

      failure.SetActive(false);
      // While locked, a click shows the failure dialog again without counting: the count stays at
      // 10.
      scene.OnClickYes();
      Assert.True(failure.activeSelf);
      Assert.Equal(10, SaveData.GetInstance().takeoverFailureCount);

      // Moving the lock's start back 300 units (five minutes, as the test's name has it) ends the
      // lock. The next click clears the start time at once and counts afresh from 1.
      SaveData.GetInstance().takeoverFailureStartTime -= 300;
      scene.OnClickYes();
      Assert.Equal(0, SaveData.GetInstance().takeoverFailureStartTime);
      Assert.True(Engine.RunUntil(() => SaveData.GetInstance().takeoverFailureCount == 1, 600));
    }
  }

  [Fact]
  public void CacheClearDownloadsTheBundlesAgainAfterItsConfirm() {
    using (var run = new GameRun()) {
      var title = TitleScreen(run);
      Assert.True(AssetBundles.AssetBundleManager.ExistsCache(Game.Core.Data.AssetData.MASTER_BUNDLE_NAME));
      // Clearing is a three-step path. The confirm dialog opens, its yes deletes the cached master
      // bundle and shows a message, and only closing that message starts the download again.
      title.OnClickCacheClear();
      var confirm = F<YesNoDialog>(title, "cacheClearConfirm");
      Assert.True(Engine.RunUntil(() => confirm.gameObject.activeSelf, 600));
      confirm.OnClickYes();
      var message = F<MessageBox>(title, "cacheClearMessage");
      Assert.True(Engine.RunUntil(() => message.gameObject.activeSelf, 600));
      Assert.False(AssetBundles.AssetBundleManager.ExistsCache(Game.Core.Data.AssetData.MASTER_BUNDLE_NAME));
      message.OnClickClose();
      Assert.True(Engine.RunUntil(() => AssetBundles.AssetBundleManager.ExistsCache(Game.Core.Data.AssetData.MASTER_BUNDLE_NAME), 600));
      // After the download, the settings are readable again, including the end date the title
      // depends on.
      Assert.NotNull(SettingMaster.Get<string>("date_end_application"));
    }
  }

  [Fact]
  public void TermsOfServiceShowsTheLicenceAndItsCloseGoesBackThroughTheEndDateCheck() {
    using (var run = new GameRun()) {
      // Behind the end-date check (in force): the terms open as OnClickStart's other branch opens them.
      var terms = F<Tutorial.TermsOfService>(TitleScreen(run), "termsOfService");
      // Open gets no first argument and a callback that changes to the terms scene. It returns
      // true when it opens.
      Assert.True(terms.Open(null, () => SceneController.ChangeScene(Constants.SCENE_TERMS_OF_SERVICE)));
      terms.OnClickDisplayButton();
      // The display button points the web view at the licence address from the same web view data.
      Assert.Equal(UserData.GetWebViewData().urlAppLicense, UserData.GetWebViewData().url);
      Assert.True(run.RunUntilScene(Constants.SCENE_TERMS_OF_SERVICE));
      // Clearing the record means only scenes activated after the close are compared.
      run.activated.Clear();
      Find<TermsOfService.TermsOfServiceScene>().OnClickClose();
      Engine.Run(1);
      Assert.True(SystemView.IsOpenedDialog());
      CloseDialog();
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      // The close goes back through the version check to the title. Scenes named "Empty" are
      // filtered out of the record before comparing.
      Assert.Equal(new[] { Constants.SCENE_VERSION_CHECK, Constants.SCENE_TITLE }, run.activated.FindAll(s => s != "Empty"));
    }
  }

  [Fact]
  public void MaintenanceEndsTheBootInItsSceneAndItsCloseRebootsToTheVersionCheck() {
    // With GAME_SERVER_MAINTENANCE set, the boot stops in the maintenance scene before any account
    // is made, so the uuid stays empty.
    Environment.SetEnvironmentVariable("GAME_SERVER_MAINTENANCE", "メンテナンス中");
    try {
      using (var run = new GameRun()) {
        Assert.True(run.RunUntilScene(Constants.SCENE_MAINTENANCE));
        Assert.True(string.IsNullOrEmpty(SaveData.GetInstance().uuid));
        // The web view keeps the {gcs} prefix literally here, while SettingMaster.Get replaces it
        // (see the settings test).
        Assert.Equal("{gcs}/web/maintenance.html", UserData.GetWebViewData().urlMaintenance);
        run.activated.Clear();
        Find<MaintenanceScene>().OnClickClose();
        // Closing reboots through the version check, and the boot lands in maintenance again
        // because the variable is still set.
        Assert.True(run.RunUntilScene(Constants.SCENE_MAINTENANCE));
        Assert.Contains(Constants.SCENE_VERSION_CHECK, run.activated);
      }
    } finally {
      Environment.SetEnvironmentVariable("GAME_SERVER_MAINTENANCE", null);
    }
  }

  [Theory]
  [InlineData("22", true)]
  [InlineData("21", false)]
  public void OnlyAServerVersionAbove21OpensTheVersionUpDialog(string version, bool up) {
    // "22" opens the version-up dialog and stops the boot, so the title is never reached and no
    // login happens. "21" boots through to the title.
    Environment.SetEnvironmentVariable("GAME_SERVER_VERSION", version);
    try {
      using (var run = new GameRun()) {
        var dialog = F<MessageBox>(Find<SystemView>(), "versionUpDialog");
        // The dialog is hidden first so its state afterwards shows only this boot's doing.
        dialog.gameObject.SetActive(false);
        Assert.Equal(!up, run.RunUntilScene(Constants.SCENE_TITLE));
        Assert.Equal(up, dialog.gameObject.activeSelf);
        Assert.Equal(!up, VersionCheckScene.loggedin);
      }
    } finally {
      Environment.SetEnvironmentVariable("GAME_SERVER_VERSION", null);
    }
  }

  [Fact]
  public void AnExpiredTokenIsRefreshedAndTheCallSentAgain() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      var refresh = SaveData.GetInstance().refreshToken;
      // With an outdated token, the request must still end in 200 without error. That is only
      // possible if the connection refreshed and resent the call. Both tokens then differ from
      // before.
      SaveData.GetInstance().token = "stale";
      var con = Done(new MemberItemsConnection());
      Assert.Equal(200, con.responseCode);
      Assert.True(string.IsNullOrEmpty(con.error));
      Assert.NotEqual("stale", SaveData.GetInstance().token);
      Assert.NotEqual(refresh, SaveData.GetInstance().refreshToken);
      Assert.Null(BaseSystem.GetException());
    }
  }

  [Fact]
  public void AnUnknownUuidIsFatalButAnOrdinary400IsLeftToTheCaller() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      // An empty nickname gets a 400 whose error text reaches the caller, and no global exception
      // is recorded.
      var con = Done(new MemberNicknameConnection(""));
      Assert.Equal(400, con.responseCode);
      Assert.Equal("invalid nickname", con.error);
      Assert.Null(BaseSystem.GetException());

      // An unknown uuid turns the same kind of request into an HttpConnectException held by
      // BaseSystem.
      SaveData.GetInstance().uuid = "nobody";
      con = Done(new MemberNicknameConnection("x"));
      Assert.IsType<HttpConnectException>(BaseSystem.GetException());
    }
  }

  [Fact]
  public void TheSaveFileRoundTripsThroughItsCipher() {
    using (var run = new GameRun()) {
      // 700 three-byte UTF-8 characters make 2100 bytes. StartsWith lets the loaded bytes run
      // longer than what was saved, checking only the saved prefix.
      var text = new string('あ', 700);
      Base.Util.FileManager.Save("roundtrip", System.Text.Encoding.UTF8.GetBytes(text));
      Assert.StartsWith(text, System.Text.Encoding.UTF8.GetString(Base.Util.FileManager.Load("roundtrip")));
    }
  }

  [Fact]
  public void ServerSettingsMergeOverTheBundledOnesAndUrlsGetTheStorageHost() {
    using (var run = new GameRun()) {
      Assert.True(run.RunUntilScene(Constants.SCENE_TITLE));
      // The end date is read before the merge to show later that keys missing from the server's
      // map keep their bundled value.
      var end = SettingMaster.Get<string>("date_end_application");
      MasterData.GetInstance().SetSettingMaster(new System.Collections.Generic.Dictionary<string, string> { ["stamina_max"] = "99", ["url_x"] = "{gcs}/x" });
      Assert.Equal(99, SettingMaster.Get<int>("stamina_max"));
      // "{gcs}/x" comes back with {gcs} replaced by ServerSettings.STORAGE_SERVER, giving the
      // storage server followed by "/x".
      Assert.Equal(ServerSettings.STORAGE_SERVER + "/x", SettingMaster.Get<string>("url_x"));
      Assert.Equal(end, SettingMaster.Get<string>("date_end_application"));
      MasterData.GetInstance().SetSettingMaster(null);
      // After a null merge, an unknown key read as int gives 0 rather than throwing.
      Assert.Equal(0, SettingMaster.Get<int>("no_such_key"));
    }
  }

  [Fact]
  public void ProgressIsTheMeanOfItsPartsAndFinishesWhenAllDo() {
    // No GameRun is needed: Progress is plain data.
    var all = new Base.Util.Progress();
    Base.Util.Progress a = new Base.Util.Progress(), b = new Base.Util.Progress();
    all.Add(a);
    all.Add(b);
    a.Report(1f);
    b.Report(0.5f);
    // (1 + 0.5) / 2 = 0.75, compared to 3 decimal places.
    Assert.Equal(0.75f, all.GetValue(), 3);
    a.SetState(Base.Util.Progress.State.FINISH);
    // The parent reports FINISH only once every child has finished; one of two is not enough.
    Assert.NotEqual(Base.Util.Progress.State.FINISH, all.GetState());
    b.SetState(Base.Util.Progress.State.FINISH);
    Assert.Equal(Base.Util.Progress.State.FINISH, all.GetState());
  }
}
