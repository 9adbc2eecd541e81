using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh start of the game from the Player (server stand-in, scene Boot, persistent systems),
/// recording every scene that became active. Dispose stops it.
/// </summary>
public sealed class GameRun : IDisposable {
  public readonly List<string> activated = new List<string>();
  readonly GameServer.GameServer server;
  public readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

  public GameRun() {
    Reset();
    SceneManager.activeSceneChanged += OnActive;
    server = UnityPlayer.Start(dataDir);
    Debug.unityLogger.logEnabled = true;
  }

  void OnActive(Scene a, Scene b) { activated.Add(b.name); }

  public string ActiveScene { get { return SceneManager.GetActiveScene().name; } }

  /// <summary>Runs frames until the scene is active; false after 60 s of game time.</summary>
  public bool RunUntilScene(string name) {
    return Engine.RunUntil(() => ActiveScene == name && !SceneController.isLoading, 3600);
  }

  /// <summary>Clears the engine and the game's static state between runs.</summary>
  public static void Reset() {
    if (SingleEventSystem.GetInstance() != null) Base.Ui.UiLocker.Reset();
    Engine.Reset();
    SceneController.sceneStack.Clear();
    SceneController.isLoading = false;
    BaseSystem.SetException(null);
    typeof(SaveData).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    typeof(SaveData).GetField("loadedSlot", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
    foreach (var f in typeof(AssetBundles.AssetBundleManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
      if (f.GetValue(null) is System.Collections.IDictionary d) d.Clear(); else if (f.GetValue(null) is System.Collections.IList l) l.Clear(); else if (!f.IsInitOnly) f.SetValue(null, null);
    foreach (var t in new[] { typeof(UserData), typeof(ProfileContext), typeof(LoginBonusContext), typeof(EvolutionContext), typeof(RaceResultData), typeof(FriendRaceData) })
      t.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    BaseGameScene.initializedAssets = BaseGameScene.loadedBundles = VersionCheckScene.loggedin = false;
    HomeScene.SetStartMode(HomeScene.Mode.HOME);
    HomeScene.preloaded = false;
  }

  /// <summary>Drops the game's own static state of an earlier run (save data, user and master data,
  /// arena and friend race sessions, loaded bundles), as a new process would start.</summary>
  public static void ResetGame() {
    foreach (var t in new[] { typeof(SaveData), typeof(UserData), typeof(MasterData), typeof(ArenaData), typeof(FriendRaceData), typeof(AssetBundles.AssetBundleManager) })
      foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)) {
        var v = f.GetValue(null);
        if (v is System.Collections.IDictionary d) d.Clear();
        else if (v is System.Collections.IList l) l.Clear();
        else if (!f.IsInitOnly && !f.IsLiteral && !f.FieldType.IsValueType && f.FieldType != typeof(string)) f.SetValue(null, null);
      }
    foreach (var t in typeof(SaveData).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)) {
      var f = t.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
      if (f != null && !f.IsInitOnly && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
    }
    typeof(SaveData).GetField("loadedSlot", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1);
    BaseGameScene.initializedAssets = false;
  }

  public void Dispose() {
    SceneManager.activeSceneChanged -= OnActive;
    Reset();
    server.Dispose();
  }
}
