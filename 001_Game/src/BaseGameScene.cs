/*
 * Builds the shared scene behaviour for game scenes: checks that can redirect a scene change,
 * choice of transition effect, sub-scene and preload lists, bundles to unload, and a one-time load
 * of startup data. A scene change first runs ChangeScene's checks, then ChangeSceneRoutine locks
 * the UI, waits for the active scene's buttons to animate out, picks the transition and rewrites
 * the target in CheckNextScene, and hands off to OpenScene or the base ChangeScene. Button and
 * title animations are collected from child components in Init, played in OnShow and reversed when
 * leaving. The static flags initializedAssets and loadedBundles are shared by every scene
 * instance, so the startup data loads once per process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Base.Ui;
using Base.Net;
using Game;
using Game.Util;
using Game.Sound;
using Game.Core.Data;
using Game.Core.Net;
using Game.Core.Ui;

/// <summary>
/// ゲーム固有のシーン機能を提供するベースシーンクラス
/// </summary>
public class BaseGameScene : BaseScene {
  /* アニメーション制御（ボタン）*/
  private List<ButtonAnimationController> animationButtons = new List<ButtonAnimationController>();
  /// <summary>
  /// Seconds that one button needs to animate out, read from the first ButtonAnimationController
  /// found; zero makes InactiveAnimationButton return at once without waiting.
  /// </summary>
  private float inactiveTime;

  /* アニメーション制御（タイトル）*/
  private List<TitleBarAnimationController> animationTitles = new List<TitleBarAnimationController>();

  /// <summary>
  /// Static, so once any scene finishes LoadInitialAssets, later scenes skip the whole load, and
  /// ChangeScene starts running its date check.
  /// </summary>
  public static bool initializedAssets = false;
  /// <summary>
  /// Tracked apart from initializedAssets so that a retry after a failed network step does not load
  /// the bundles again.
  /// </summary>
  public static bool loadedBundles = false;


  /// <summary>
  /// 初期化
  /// </summary>
  public override void Init() {
    base.Init();

    // Screen adjustment runs before the animation controllers are collected.
    ScreenUtil.AdjustScreen(this);

    // Button animations are set up before title animations; both lists must be filled here for
    // OnShow and the scene-leaving code to find anything to animate.
    InitAnimationButton();
    InitAnimationTitle();
  }

  /// <summary>
  /// アセット読み込み
  /// </summary>
  public override IEnumerator LoadAssets() {
    yield return base.LoadAssets();

    // Only the scenes listed in IsInitializableScene start the startup load; an exception from it
    // is passed to BaseSystem.SetException instead of stopping this coroutine.
    if (IsInitializableScene(gameObject.scene.name)) {
      // 初期アセット読み込み
      yield return StartThrowingCoroutine(LoadInitialAssets(), e => {
        BaseSystem.SetException(e);
      });
    }
  }

  /// <summary>
  /// シーン表示
  /// </summary>
  public override void OnShow() {
    base.OnShow();

    ActiveAnimationButton();
    ActiveAnimationTitle();
  }
  

  /// <summary>
  /// シーン終了
  /// </summary>
  public override void OnHide() {
    base.OnHide();

    // 遷移先がバージョンチェックならローディングを表示する
    if (nextSceneName == Constants.SCENE_VERSION_CHECK) {
      SystemView.SetActiveLoading(true);
    }
  }

  /// <summary>
  /// シーン削除
  /// </summary>
  public override IEnumerator InactiveEffect() {
    // Title bars are told to animate out before the base removal effect runs.
    InactiveAnimationTitle();

    return base.InactiveEffect();
  }

  /// <summary>
  /// アセットバンドルで読み込んだシーンかを判定
  /// </summary>
  /// <returns>アセットバンドルで読み込んだシーンならtrue</returns>
  public override bool IsAssetBundleScene(string sceneName) {
    return IsGameAssetBundleScene(sceneName);
  }

  /// <summary>
  /// アセットバンドルで読み込んだシーンかを判定
  /// </summary>
  /// <returns>アセットバンドルで読み込んだシーンならtrue</returns>
  public static bool IsGameAssetBundleScene(string sceneName) {
    // Returns false for every name, so both this class and BootScene treat no scene as coming from
    // an asset bundle.
    return false;
  }

  /// <summary>
  /// スタックを破棄して遷移するシーンかを判定
  /// </summary>
  /// <returns>thrue:破棄して遷移する</returns>
  public override bool IsChangeDirectScene(string sceneName) {
    // The gacha result scenes skip the scene stack, so moving between them does not leave entries
    // to go back to.
    if (sceneName == Constants.SCENE_GACHA_RESULT) {
      return true;
    }
    if (sceneName == Constants.SCENE_GACHA_RESULTPICKUP) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// サブシーンを取得
  /// </summary>
  /// <returns>サブシーンのリスト</returns>
  public override List<string> GetSubScenes(string sceneName) {
    return GetGameSubScenes(sceneName);
  }

  /// <summary>
  /// サブシーンを取得
  /// </summary>
  /// <returns>サブシーンのリスト</returns>
  public static List<string> GetGameSubScenes(string sceneName) {
    // Maps a scene name to its class, then walks that class's base types until BaseScene, adding a
    // sub-scene for each known ancestor. For a class derived from BaseMenuScene the walk meets
    // BaseMenuScene first, then BaseGameScene, giving [SCENE_COMMON_MENU, SCENE_COMMON]. If
    // Type.GetType finds no type, the loop never runs and the list stays empty.
    List<string> result = new List<string>();

    // The common and debug scenes get no sub-scenes, which also stops the common scene from
    // listing itself.
    if (sceneName == Constants.SCENE_COMMON) {
      return result;
    }
    if (sceneName == Constants.SCENE_DEBUG) {
      return result;
    }

    if (sceneName == Constants.SCENE_FRIEND_RACE_MENU) {
      // These names map to namespaced class names; every other name gets "Scene" appended to form
      // its type name.
      sceneName = "FriendRaceMenu.FriendRaceMenu";

    } else if (sceneName == Constants.SCENE_FRIEND) {
      sceneName = "Friend.FriendScene";

    } else if (sceneName == Constants.SCENE_ARENA_RESULT) {
      sceneName = "Arena.ArenaResultScene";

    } else if (sceneName == Constants.SCENE_OPTION) {
      sceneName = "Option.OptionScene";

    } else if (sceneName == Constants.SCENE_REPLAY) {
      sceneName = "Replay.ReplayScene";

    } else if (sceneName == Constants.SCENE_TERMS_OF_SERVICE) {
      sceneName = "TermsOfService.TermsOfServiceScene";

    } else {
      sceneName = sceneName + "Scene";
    }

    Type type = Type.GetType(sceneName);
    for (Type baseType = type; baseType != null; baseType = baseType.BaseType) {
      if (baseType.Name == "BaseScene") {
        break;
      }
      if (baseType.Name == "BaseGameScene") {
        result.Add(Constants.SCENE_COMMON);
      }
      if (baseType.Name == "BaseMenuScene") {
        result.Add(Constants.SCENE_COMMON_MENU);
      }
      // Class names are compared against constant scene names plus "Scene", so the home scene
      // class brings in the farm scene and the race and race-result classes bring in the retry
      // menu.
      if (baseType.Name == Constants.SCENE_HOME + "Scene") {
        result.Add(Constants.SCENE_FARM);
      }
      if (baseType.Name == Constants.SCENE_RACE + "Scene" ||
        baseType.Name == Constants.SCENE_RACE_RESULT + "Scene"
      ) {
        result.Add(Constants.SCENE_RETRY_MENU);
      }
    }

    return result;
  }

  /// <summary>
  /// プリロード対象のシーンを取得
  /// </summary>
  /// <returns>シーンのリスト</returns>
  public override List<string> GetPreloadScenes(string sceneName) {
    List<string> result = new List<string>();

    // The home preload list is returned only once per process, because HomeScene.preloaded is set
    // here as a side effect; later calls for home get an empty list.
    if (sceneName == Constants.SCENE_HOME && !HomeScene.preloaded) {
      result.Add(Constants.SCENE_MENU);
      result.Add(Constants.SCENE_LOGIN_BONUS);
      result.Add(Constants.SCENE_INFORMATION);
      HomeScene.preloaded = true;
    }

    return result;
  }

  /// <summary>
  /// 別のシーンを読み込んで遷移
  /// </summary>
  public override void ChangeScene(string sceneName, bool isUnload = false, bool isActiveCurrentScene = false) {
    // Skipped for the loading, title, race, result, gacha and data-takeover scenes listed in
    // IsDataVersionCheckScene.
    if (IsDataVersionCheckScene(sceneName) && BaseSystem.CheckDataVersion(SaveData.GetInstance().dataVersion)) {
      SystemView.OpenDialog("データの更新があるため、タイトルへ戻ります。", "データの更新", (o) => {
        StartCoroutine(ChangeSceneRoutine(Constants.SCENE_VERSION_CHECK, true, false));
      });
      return;
    }
    // The date_end_application setting must be a string DateTime.Parse accepts, or this line
    // throws; at or after that server time, every change goes back to the version check.
    if (ServerDateTime.Now.CompareTo(DateTime.Parse(SettingMaster.Get<string>("date_end_application"))) >= 0) {
      SystemView.OpenDialog("タイトルへ戻ります。", "アプリ終了", (o) => {
        StartCoroutine(ChangeSceneRoutine(Constants.SCENE_VERSION_CHECK, true, false));
      });
      return;
    }
    // Only after the startup load has finished, and not for home itself (IsDateCheckScene), a true
    // result from BaseSystem.CheckDate with the server time and the negated login_bonus_minus_hour
    // setting sends the player home.
    if (initializedAssets && IsDateCheckScene(sceneName) &&
      BaseSystem.CheckDate(ServerDateTime.Now, -SettingMaster.Get<int>("login_bonus_minus_hour"))) {
      SystemView.OpenDialog("日付が変わったため、ホームへ戻ります。", "日付の更新", (o) => {
        StartCoroutine(ChangeSceneRoutine(Constants.SCENE_HOME, true, false));
      });
      return;
    }
    StartCoroutine(ChangeSceneRoutine(sceneName, isUnload, isActiveCurrentScene));
  }

  /// <summary>
  /// 別のシーンを読み込み遷移するチェーン
  /// </summary>
  private IEnumerator ChangeSceneRoutine(string sceneName, bool isUnload, bool isActiveCurrentScene) {
    // The UI lock is held through every yield and released only after the change has been handed
    // on, so input is blocked while buttons animate out.
    using (new UiLocker(gameObject)) {
      // ボタンのアニメーション制御
      BaseScene scene = SceneController.GetActiveBaseScene();
      if (scene is BaseGameScene) {
        // The active scene's buttons are awaited, which may be a different object from the one
        // running this routine.
        yield return (scene as BaseGameScene).InactiveAnimationButton();
      }
      string current = SceneManager.GetActiveScene().name;

      // CheckNextScene sets the transition for the original target before turning farm into home.
      sceneName = CheckNextScene(sceneName);
      // IsUnloadScene returns true for every name, so this always ends as true.
      isUnload = (isUnload || IsUnloadScene(sceneName) || IsUnloadScene(current));

      if (IsOpenScene(sceneName)) {
        // Menu-like scenes from IsOpenScene are stacked over the current one with a stack limit of
        // 2 instead of replacing it.
        OpenScene(sceneName, 2, isUnload);
      }
      else {
        base.ChangeScene(sceneName, isUnload, isActiveCurrentScene);
      }
    }
  }

  /// <summary>
  /// 新しいシーンを開き、現在のシーンを下に置く
  /// </summary>
  public override void OpenScene(string sceneName, int stackMax = 2, bool isUnload = false) {

    // 下にあるシーンの遷移アニメーションを無くす
    CommonScene.SetNullTransition();

    // The null transition is set before the base call, so the scene left underneath shows no
    // transition animation.
    base.OpenScene(sceneName, stackMax, isUnload);
  }

  /// <summary>
  /// 指定した数のシーンを閉じる
  /// </summary>
  public override IEnumerator CloseScene(int num = 1, bool isUnload = false) {
    // Same order as ChangeSceneRoutine: lock, wait for the active scene's buttons, clear the
    // transition, then close.
    using (new UiLocker()) {
      // ボタンのアニメーション制御
      BaseScene scene = SceneController.GetActiveBaseScene();
      if (scene is BaseGameScene) {
        yield return (scene as BaseGameScene).InactiveAnimationButton();
      }
      string current = SceneManager.GetActiveScene().name;

      isUnload = (isUnload || IsUnloadScene(current));

      // 下にあるシーンの遷移アニメーションを無くす
      CommonScene.SetNullTransition();

      yield return base.CloseScene(num, isUnload);
    }
  }

  /// <summary>
  /// 前のシーンへ遷移
  /// </summary>
  public override void GoBackScene(bool isUnload = false) {
    // When the previous scene name equals the current one, going back would stay in place, so this
    // goes home through ChangeScene and its checks.
    if (prevSceneName == sceneName) {
      ChangeScene(Constants.SCENE_HOME, isUnload);
    }
    else {
      base.GoBackScene(isUnload);
    }
  }

  /// <summary>
  /// シーンの遷移アニメーションをシーン名から取得して設定
  /// </summary>
  private void SetTransition(string sceneName) {
    // Picks one transition; branches are tried in order, so maintenance wins over all, and a race
    // target wins over the fade rule. Example: title to home falls through to the last branch with
    // isReverse true, giving a reversed SetWipe2Transition.
    if (sceneName == Constants.SCENE_MAINTENANCE) {
      // メンテナンスの特別処理
      CommonScene.SetNullTransition();
      return;
    }
    string currentSceneName = SceneManager.GetActiveScene().name;

    if (sceneName == Constants.SCENE_RACE) {
      CommonScene.SetRaceTransition();
    }
    else if (currentSceneName == Constants.SCENE_VERSION_CHECK || sceneName == Constants.SCENE_LOADING || currentSceneName == Constants.SCENE_MAINTENANCE) {
      // バージョンチェック・ローディング中・メンテから移動は短めのフェード
      CommonScene.SetFadeTransition(LongTransition.Mode.SHORT);
    }
    else if (sceneName == Constants.SCENE_RACE_MENU && currentSceneName == Constants.SCENE_HOME
      || sceneName == Constants.SCENE_EVOLUTION) {
      CommonScene.SetWipeTransition();
    }
    else if (currentSceneName == Constants.SCENE_RACE_MENU && sceneName == Constants.SCENE_HOME
      || currentSceneName == Constants.SCENE_RACE_MENU && sceneName == Constants.SCENE_FARM
      || currentSceneName == Constants.SCENE_EVOLUTION && sceneName == Constants.SCENE_FARM) {
      CommonScene.SetWipeTransition(false);
    }

    else if (currentSceneName == Constants.SCENE_GACHA_RESULT && sceneName == Constants.SCENE_GACHA_RESULTPICKUP) {
      CommonScene.SetNullTransition();
    }

    else if (currentSceneName == Constants.SCENE_GACHA_RESULTPICKUP && sceneName == Constants.SCENE_GACHA_RESULT) {
      CommonScene.SetNullTransition();
    }

    else {
      bool isReverse = false;
      if (sceneName == Constants.SCENE_HOME) {
        // The default wipe is reversed only when going home from the title, a result scene, or one
        // of the race scenes in IsRaceScene.
        isReverse |= currentSceneName == Constants.SCENE_TITLE;
        isReverse |= currentSceneName == Constants.SCENE_RACE_RESULT;
        isReverse |= currentSceneName == Constants.SCENE_ARENA_RESULT;
        isReverse |= IsRaceScene(currentSceneName);
      }
      CommonScene.SetWipe2Transition(isReverse);
    }
  }

  /// <summary>
  /// 遷移先シーンを判定して変換する
  /// </summary>
  private string CheckNextScene(string sceneName) {
    SetTransition(sceneName);

    // Farm has no scene of its own: it becomes home with the start mode set to FARM, while a
    // direct home change resets the mode to HOME.
    if (sceneName == Constants.SCENE_FARM) {
      HomeScene.SetStartMode(HomeScene.Mode.FARM);
      sceneName = Constants.SCENE_HOME;
    }
    else if (sceneName == Constants.SCENE_HOME) {
      HomeScene.SetStartMode(HomeScene.Mode.HOME);
    }

    return sceneName;
  }

  /// <summary>
  /// Scenes listed here are stacked over the current scene by ChangeSceneRoutine instead of
  /// replacing it.
  /// </summary>
  private bool IsOpenScene(string sceneName) {
    if (sceneName == Constants.SCENE_MENU) {
      return true;
    }
    if (sceneName == Constants.SCENE_VARIOUS_INFORMATION) {
      return true;
    }
    if (sceneName == Constants.SCENE_PRESENT) {
      return true;
    }
    if (sceneName == Constants.SCENE_PROFILE) {
      return true;
    }
    if (sceneName == Constants.SCENE_INFORMATION) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// レース開始時にシーンをロードして破棄する対象か
  /// </summary>
  public static bool IsRaceScene(string sceneName) {
    if (sceneName == Constants.SCENE_QUEST) {
      return true;
    }
    if (sceneName == Constants.SCENE_FRIEND_RACE_MENU) {
      return true;
    }
    if (sceneName == Constants.SCENE_ARENA) {
      return true;
    }
    if (sceneName == Constants.SCENE_EVENT_MENU) {
      return true;
    }
    return false;
  }


  /// <summary>
  /// Returns false for startup, race, result, gacha and data-takeover scenes, so ChangeScene skips
  /// both the data version and date checks for them; every other name returns true.
  /// </summary>
  public static bool IsDataVersionCheckScene(string sceneName) {
    if (sceneName == Constants.SCENE_LOADING) {
      return false;
    }
    if (sceneName == Constants.SCENE_VERSION_CHECK) {
      return false;
    }
    if (sceneName == Constants.SCENE_RACE) {
      return false;
    }
    if (sceneName == Constants.SCENE_DATA_TAKEOVER) {
      return false;
    }
    if (sceneName == Constants.SCENE_DATA_TAKEOVER_INPUT) {
      return false;
    }
    if (sceneName == Constants.SCENE_TITLE) {
      return false;
    }
    if (sceneName == Constants.SCENE_RACE_RESULT) {
      return false;
    }
    if (sceneName == Constants.SCENE_ARENA_RESULT) {
      return false;
    }
    if (sceneName == Constants.SCENE_RETRY_MENU) {
      return false;
    }
    if (sceneName == Constants.SCENE_MAINTENANCE) {
      return false;
    }
    if (sceneName == Constants.SCENE_GACHA_MOVIE) {
      return false;
    }
    if (sceneName == Constants.SCENE_GACHA_RESULT) {
      return false;
    }
    if (sceneName == Constants.SCENE_GACHA_RESULTPICKUP) {
      return false;
    }
    return true;
  }

  public static bool IsDateCheckScene(string sceneName) {
    // Home is excluded from the date check, since the date check itself sends the player home.
    return IsDataVersionCheckScene(sceneName) && sceneName != Constants.SCENE_HOME;
  }

  /// <summary>
  /// 初期アセットを読み込むシーンか
  /// </summary>
  public static bool IsInitializableScene(string sceneName) {
    // Only these three scenes start LoadInitialAssets, so the first of them to load pays its cost.
    if (sceneName == Constants.SCENE_HOME) {
      return true;
    }
    if (sceneName == Constants.SCENE_QUEST) {
      return true;
    }
    if (sceneName == Constants.SCENE_GACHA) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// アンロードするシーンか
  /// </summary>
  public static bool IsUnloadScene(string sceneName) {
    return true;
  }


  /// <summary>
  /// Adds bundle names from three separate rules that can each apply. Leaving the title for
  /// anything but terms of service or data takeover drops the title bundles; leaving the race menu
  /// for a race scene drops home and farm; going to home or shop drops all race-related bundles.
  /// </summary>
  public override List<string> GetUnloadAssetBundles(string sceneName, string nextSceneName) {
    List<string> result = new List<string>();
    if (sceneName == Constants.SCENE_TITLE && nextSceneName != Constants.SCENE_TERMS_OF_SERVICE
      && nextSceneName != Constants.SCENE_DATA_TAKEOVER_INPUT) {
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_TITLE));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_TERMS_OF_SERVICE));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_DATA_TAKEOVER_INPUT));
    }
    if (sceneName == Constants.SCENE_RACE_MENU) {
      if (nextSceneName == Constants.SCENE_QUEST || nextSceneName == Constants.SCENE_ARENA ||
        nextSceneName == Constants.SCENE_FRIEND_RACE_MENU || nextSceneName == Constants.SCENE_EVENT_MENU) {
        result.Add(AssetData.GetSceneBundleName(Constants.SCENE_HOME));
        result.Add(AssetData.GetSceneBundleName(Constants.SCENE_FARM));
      }
    }
    if (nextSceneName == Constants.SCENE_HOME || nextSceneName == Constants.SCENE_SHOP) {
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_RACE));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_RACE_RESULT));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_REPLAY));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_ARENA));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_ARENA_RESULT));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_FRIEND_RACE_MENU));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_QUEST));
      result.Add(AssetData.GetSceneBundleName(Constants.SCENE_EVENT_MENU));
    }
    return result;
  }

  /// <summary>
  /// フレームレート変更
  /// </summary>
  private static void SetFrameRate(string sceneName) {
    // Every scene gets 30 fps except loading and race, which get 60.
    int fps = 30;

    // ローディング
    if (sceneName == Constants.SCENE_LOADING) {
      fps = 60;
    }
    // レース
    if (sceneName == Constants.SCENE_RACE) {
      fps = 60;
    }

    Application.targetFrameRate = fps;
  }

  /// <summary>
  /// 再起動
  /// </summary>
  public static void Reboot() {
    // Turns on the loading display, changes to the version-check scene with the flag set, and
    // fades the background music out over 0.5 seconds.
    SystemView.SetActiveLoading(true);
    SceneController.ChangeScene(Constants.SCENE_VERSION_CHECK, true);
    SoundPlayer.playBgmFadOut(0.5f);
  }

  #region アニメーション制御（ボタン）

  /// <summary>
  /// ボタン制御の初期化
  /// </summary>
  protected void InitAnimationButton() {
    // 非表示にかける時間を取得
    ButtonAnimationController anim = GetComponentInChildren<ButtonAnimationController>();
    // The first controller found supplies the shared wait time; with no controller it stays zero.
    if (anim != null) {
      inactiveTime = anim.GetInactiveTime();
    }

    RefreshAnimationButton();
  }

  /// <summary>
  /// ボタン制御を新規読み込み
  /// </summary>
  protected void RefreshAnimationButton() {
    // Retries reading the wait time while it is still zero, since controllers may exist only after
    // the scene has been rebuilt.
    if (inactiveTime == 0f) {
      ButtonAnimationController anim = GetComponentInChildren<ButtonAnimationController>();
      if (anim != null) {
        inactiveTime = anim.GetInactiveTime();
      }
    }
    animationButtons.Clear();
    // Passing true includes inactive children, so buttons that are hidden now still get animated
    // later.
    GetComponentsInChildren(true, animationButtons);
  }

  /// <summary>
  /// ボタンアニメーションを有効化
  /// </summary>
  protected void ActiveAnimationButton() {
    animationButtons.ForEach((b) => {
      // Each button's Active coroutine runs on this scene, not on the button, so they start side
      // by side.
      StartCoroutine(b.Active());
    });
  }

  /// <summary>
  /// ボタンアニメーションを無効化
  /// </summary>
  protected IEnumerator InactiveAnimationButton() {
    // Returns at once with no buttons or no wait time, so scene changes are not delayed.
    if (animationButtons.Count == 0) {
      yield break;
    }
    if (inactiveTime == 0f) {
      yield break;
    }

    animationButtons.ForEach((b) => {
      StartCoroutine(b.Inactive());
    });
    // A single wait of the shared time covers every button, since all Inactive coroutines started
    // in the same frame.
    yield return (new WaitForSeconds(inactiveTime));
  }

  #endregion

  #region アニメーション制御（タイトル）

  /// <summary>
  /// タイトル制御の初期化
  /// </summary>
  protected void InitAnimationTitle() {
    TitleBarAnimationController anim = GetComponentInChildren<TitleBarAnimationController>();

    if (anim != null) {
      // The first title bar found is set to its inactive state before the list is built;
      // ActiveAnimationTitle later sets every collected title to true.
      anim.SetTitleAnimState(false);
    }

    RefreshAnimationTitle();
  }

  /// <summary>
  /// タイトル制御を新規読み込み
  /// </summary>
  protected void RefreshAnimationTitle() {
    animationTitles.Clear();
    GetComponentsInChildren(true, animationTitles);
  }

  /// <summary>
  /// タイトルアニメーションを有効化
  /// </summary>
  protected void ActiveAnimationTitle() {
    animationTitles.ForEach((t) => {
      t.SetTitleAnimState(true);
    });
  }

  /// <summary>
  /// タイトルアニメーションを無効化
  /// </summary>
  protected void InactiveAnimationTitle() {
    animationTitles.ForEach((t) => {
      t.Inactive();
    });
  }

  #endregion

  /// <summary>
  /// ゲームの初期アセットを読み込む
  /// </summary>
  private IEnumerator LoadInitialAssets() {
    // Steps run in order: bundles (skipped once loaded), character list, units, training courses,
    // items, each followed by ThrowException before the next one starts.
    if (initializedAssets) {
      yield break;
    }

    if (!loadedBundles) {
      // バンドルを読み込む
      yield return StartCoroutine(LoadBundles());
      ThrowException();
    }

    // キャラクター情報を取得する
    yield return StartCoroutine(CharacterUtil.GetCharacterList());
    ThrowException();

    // 保持ユニットを取得する
    yield return StartCoroutine(GetUnitList());
    ThrowException();

    // トレーニングコースを取得する
    yield return StartCoroutine(GetTrainingCourseList());
    ThrowException();

    // 保持アイテムを取得する
    yield return StartCoroutine(GetItemList());
    ThrowException();

    // Set only when every step has got past its ThrowException call.
    initializedAssets = true;
  }

  /// <summary>
  /// バンドル読み込み
  /// </summary>
  private IEnumerator LoadBundles() {
    AssetLoader loader = new AssetLoader();

    // Queues all requests first, then loads them in one Load call.
    loader.AddMasterRequest();
    loader.AddSoundRequest();
    loader.AddCharacterIconRequest();
    loader.AddItemIconRequest();
    loader.AddCampaignLabelRequest();
    loader.AddWeatherIconRequest();
    loader.AddTipsRequest();

    yield return StartCoroutine(loader.Load());

    // On a load failure loadedBundles stays false, so the next attempt loads the bundles again.
    if (BaseSystem.ExistsException()) {
      yield break;
    }

    // マスターを設定
    MasterData.GetInstance().SetMasterBundles();
    // The master bundle is released only after SetMasterBundles has read it.
    loader.Dispose(AssetData.MASTER_BUNDLE_NAME);

    loadedBundles = true;
  }

  /// <summary>
  /// ユニット一覧を取得
  /// </summary>
  private IEnumerator GetUnitList() {
    UnitListConnection con = new UnitListConnection();
    // Polls once per frame until the connection reports done.
    con.Connect(true);

    while (!con.isDone) {
      yield return null;
    }

    // The unit list is stored only when the error string is null or empty; on error the player
    // data is left unchanged.
    if (String.IsNullOrEmpty(con.error)) {
      // 一覧保持
      UnitListResponse res = (UnitListResponse)con.GetResponse();
      UserData.GetPlayerData().SetUnitResponse(res);
    }
  }

  /// <summary>
  /// トレーニングコース一覧を取得
  /// </summary>
  private IEnumerator GetTrainingCourseList() {
    TrainingCourseListConnection con = new TrainingCourseListConnection();
    con.Connect(true);

    // Only waits for the connection to finish; nothing is read from it here.
    while (!con.isDone) {
      yield return null;
    }
  }

  /// <summary>
  /// アイテム一覧を取得
  /// </summary>
  private IEnumerator GetItemList() {
    MemberItemsConnection con = new MemberItemsConnection();
    con.Connect(true);

    while (!con.isDone) {
      yield return null;
    }

    // Same rule as GetUnitList: the item list is stored only when there is no error.
    if (String.IsNullOrEmpty(con.error)) {
      // アイテム一覧保持
      MemberItemsResponse res = (MemberItemsResponse)con.GetResponse();
      UserData.GetPlayerData().SetItemResponse(res);
    }
  }


  /// <summary>
  /// ポーズから戻ったときはScrollRectのコンテンツのドラッグ処理を中止する（タップしたままサスペンド・レジュームするとバグるので）
  /// </summary>
  private void OnApplicationPause(bool pauseStatus) {
    // Acts only on resume; pausing does nothing.
    if (pauseStatus) {
      return;
    }

    // Without includeInactive, only active ScrollRects get an end-drag event made for the current
    // EventSystem.
    var selectableList = GetComponentsInChildren<ScrollRect>();
    foreach (var selectable in selectableList) {
      selectable.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }
  }
}
