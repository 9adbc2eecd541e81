using System;
using System.Collections.Generic;
using System.IO;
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
    typeof(SaveData).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
  }

  public void Dispose() {
    SceneManager.activeSceneChanged -= OnActive;
    Reset();
    server.Dispose();
  }
}
