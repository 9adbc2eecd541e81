using System.Collections;
using UnityEngine;
using AssetBundles;
using Game;
using Game.Core.Data;
using Game.Core.Net;

/// <summary>
/// バージョンチェックシーン. The first run creates the account; every run logs in (a version-up
/// or maintenance answer stops here, through BaseSystem's error handler), reads the asset
/// bundles' version file and the master data, then goes to the title.
/// </summary>
public class VersionCheckScene : BaseGameScene {

	/// <summary>
	/// True once the login and the master data have completed.
	/// </summary>
	public static bool loggedin = false;

	public override IEnumerator LoadAssets() {
		yield return base.LoadAssets();
		loggedin = false;

		// 初回はアカウント作成
		if (string.IsNullOrEmpty(SaveData.GetInstance().uuid)) {
			var init = new InitializeConnection();
			init.Connect(true);
			while (!init.isDone) {
				yield return null;
			}
			ThrowException();
		}

		// ログイン
		var start = new StartConnection();
		start.Connect(true);
		while (!start.isDone) {
			yield return null;
		}
		ThrowException();
		// URLコンフィグ: the login answer names the help and information pages
		var v = start.GetResponse().variable;
		var w = UserData.GetWebViewData();
		if (v != null) {
			v.TryGetValue("url_help", out w.urlHelp);
			v.TryGetValue("url_app_license", out w.urlAppLicense);
			v.TryGetValue("url_copyright", out w.urlCopyright);
			v.TryGetValue("url_credit", out w.urlCredit);
			v.TryGetValue("url_officialsite", out w.urlOfficialsite);
		}

		yield return StartThrowingCoroutine(InitializeAssetBundle(), e => BaseSystem.SetException(e));
		ThrowException();

		loggedin = true;
	}

	public override void OnShow() {
		base.OnShow();
		// The title is opened directly: the game's own scene change would first apply its
		// end-of-application check, whose answer is to come back here.
		CommonScene.SetFadeTransition(LongTransition.Mode.SHORT);
		SceneController.ChangeScene(Constants.SCENE_TITLE, true);
	}

	/// <summary>
	/// アセットバンドルの初期化: the version file, then the master data.
	/// </summary>
	public static IEnumerator InitializeAssetBundle() {
		yield return AssetBundleManager.Initialize();
		BaseSystem.ThrowException();

		var loader = new AssetLoader();
		loader.AddMasterRequest();
		yield return loader.Load();
		BaseSystem.ThrowException();

		MasterData.GetInstance().SetMasterBundles();
		loader.Dispose(AssetData.MASTER_BUNDLE_NAME);
	}
}
