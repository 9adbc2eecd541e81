using System.Collections;
using UnityEngine;
using AssetBundles;
using Game;
using Game.Core.Data;
using Game.Core.Net;

/// <summary>
/// バージョンチェックシーン. The saved volumes are applied; the first run creates the account; every run logs in (a version-up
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

		// The saved option volumes (0-100) are applied at start, as the option sliders apply them.
		var save = SaveData.Load();
		SoundManager.GetInstance().SetBgmVolume(save.bgmVolume / 100.0f);
		SoundManager.GetInstance().SetSeVolume(save.seVolume / 100.0f);

		// 初回はアカウント作成
		if (string.IsNullOrEmpty(save.uuid)) {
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

		yield return StartThrowingCoroutine(InitializeAssetBundle(), e => BaseSystem.SetException(e));
		ThrowException();

		// サーバー設定をマージし、WebViewのURLコンフィグに反映
		MasterData.GetInstance().SetSettingMaster(start.GetResponse().variable);
		var web = UserData.GetWebViewData();
		web.urlAppLicense = SettingMaster.Get<string>("url_app_license");
		web.urlCopyright = SettingMaster.Get<string>("url_copyright");
		web.urlOfficialsite = SettingMaster.Get<string>("url_officialsite");
		web.urlCredit = SettingMaster.Get<string>("url_credit");
		web.urlHelp = SettingMaster.Get<string>("url_help");
		web.urlInquiry = SettingMaster.Get<string>("url_inquiry");
		web.urlLaw1 = SettingMaster.Get<string>("url_law1");
		web.urlLaw2 = SettingMaster.Get<string>("url_law2");
		web.urlClose = SettingMaster.Get<string>("url_close");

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
