/*
 * Runs the first scene: turns off debug logging and records the start time before any scene loads,
 * holds a splash screen for at least SPLASH_TIME seconds, applies input, frame rate and resolution
 * settings, installs the global error handler, and changes to the version-check scene. The error
 * handler turns exceptions into a version-up dialog, a move to the maintenance scene, a reboot on
 * timeout, or an error dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Game;
using Base;
using Base.Net;
using Game.Core.Net;
using Game.Core.Ui;

/// <summary>
/// ブートシーン
/// </summary>
public class BootScene : BaseScene {
  // 最低起動時間
  private static readonly float SPLASH_TIME = 1.0f;

  // スプラッシュあり
  [SerializeField] GameObject splashScreen;

  // 起動開始時刻
  private static DateTime loadStartTime;

  /// <summary>
  /// シーンがロードされる前に呼ばれる処理  
  /// </summary>
  [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
  private static void OnBeforeSceneLoad() {
    // Debugログを出力しない
    Debug.logger.logEnabled = false;
    // 起動時間を取得
    loadStartTime = DateTime.Now;
  }

  /// <summary>
  /// The splash screen reference must be set in the Inspector.
  /// </summary>
  private void Awake() {
    splashScreen.SetActive(true);
  }

  /// <summary>
  /// Example: if 0.3 s passed since OnBeforeSceneLoad, the splash waits 0.7 s more; if over a
  /// second passed, there is no wait.
  /// </summary>
  private IEnumerator Start() {
    // スプラッシュ表示時間
    float waitTime = SPLASH_TIME - (float)((DateTime.Now - loadStartTime).TotalSeconds);
    if (waitTime > 0) {
      yield return (new WaitForSeconds(waitTime));
    }
    splashScreen.SetActive(false);
    SystemView.SetActiveLoading(true);

    // Settings and the error handler are in place before the first change.
    SetupApplication();
    SetExceptionHandler();

    ChangeScene(Constants.SCENE_VERSION_CHECK, true);
  }


  /// <summary>
  /// アセットバンドルで読み込んだシーンかを判定
  /// </summary>
  /// <returns>アセットバンドルで読み込んだシーンならtrue</returns>
  public override bool IsAssetBundleScene(string sceneName) {
    return BaseGameScene.IsGameAssetBundleScene(sceneName);
  }

  /// <summary>
  /// サブシーンを取得
  /// </summary>
  /// <returns>サブシーンのリスト</returns>
  public override List<string> GetSubScenes(string sceneName) {
    return BaseGameScene.GetGameSubScenes(sceneName);
  }

  /// <summary>
  /// アプリケーションの初期設定
  /// </summary>
  private void SetupApplication() {
    // マルチタッチ無効
    Input.multiTouchEnabled = false;
    // フレームレート設定
    Application.targetFrameRate = 60;
    // デバイス解像度取得
    DeviceInfo.screenWidth = Screen.width;
    DeviceInfo.screenHeight = Screen.height;
    // ゲーム解像度計算
    float screenRatio = (float)Constants.SCREEN_WIDTH / (float)Screen.width;
    // The ratio is capped at 1, so the resolution only shrinks; a screen narrower than
    // SCREEN_WIDTH keeps its size.
    if (1.0f < screenRatio) {
      screenRatio = 1.0f;
    }
    Screen.SetResolution(Mathf.RoundToInt(Screen.width * screenRatio), Mathf.RoundToInt(Screen.height * screenRatio), true);
  }

  /// <summary>
  /// エラー用ダイアログ表示
  /// </summary>
  public static void ErrorDialogOpen(string message, Action action) {
    SystemView.OpenErrorDialog(message, action);
  }

  /// <summary>
  /// 例外ハンドラを設定する
  /// </summary>
  private void SetExceptionHandler() {
    // UI locks and the stored exception are cleared first, so the dialogs that follow can take
    // input.
    BaseSystem.onError = (e) => {
      Base.Ui.UiLocker.Reset();

      BaseSystem.SetException(null);

      // バージョンアップ
      if (e is VersionUpException) {
        Debug.Log(e.Message);

        SystemView.OpenVersionUpDialog((o) => {
          Application.OpenURL(ServerSettings.STORE_URL);
        });
      }
      // メンテナンス
      else if (e is MaintenanceException) {
        Debug.Log(e.Message);
        CommonScene.SetFadeTransition(LongTransition.Mode.SHORT);
        SceneController.ChangeScene(Constants.SCENE_MAINTENANCE, true);
      }
      // 汎用エラー
      else {
        string message = "エラーが発生しました。";

        // HTTPコネクタエラー
        if (e is HttpConnectException) {
          HttpConnectException httpException = e as HttpConnectException;
          long errorCode = httpException.GetErrorCode();

          Debug.LogError(httpException.Message + "(" + errorCode + ")");

          // A timeout reboots and returns without opening a dialog.
          if (errorCode == HttpConnector.TIMOUT_CODE) {
            BaseGameScene.Reboot();
            return;
          }
          // Other status codes keep the generic message.
          if (errorCode == 400) {
            message = "お使いの端末ではご使用になれません。";
          }
          else if (errorCode == 401) {
            message = "認証に失敗しました。";
          }
          else if (errorCode == 404) {
            message = "システムエラーが発生しました。";
          }
          else if (errorCode == 500) {
            message = "予期せぬエラーが発生しました。";
          }
        }
        // その他の例外
        else {
          Debug.LogError("（デバッグ表示）" + e.Message + "\n" + e.StackTrace);
        }

        // After login, a note that the game returns to the title is added to the message.
        if (VersionCheckScene.loggedin) {
          // ログアウトしてタイトルまで強制的に飛ばされる
          message += "\nタイトルへ戻ります。";
        }

        SystemView.OpenErrorDialog(message, "エラー");
      }
    };
  }
}
