using UnityEngine;

/// <summary>
/// その他情報シーン (Constants.SCENE_VARIOUS_INFORMATION); お問い合わせURLに付けるパラメータを作る
/// </summary>
public class VariousInformationScene : BaseMenuScene, Base.Ui.IEscapeHandler
{
	/// <summary>
	/// 0: 利用規約, 1: 権利表記, 2: クレジット を Web表示シーンで開く
	/// </summary>
	public void OnClickIcon(int index)
	{
		WebViewData data = UserData.GetWebViewData();
		string[] urls = { data.urlAppLicense, data.urlCopyright, data.urlCredit };
		WebViewData.Title[] titles = { WebViewData.Title.AppLicense, WebViewData.Title.Copyright, WebViewData.Title.Credit };
		data.title = titles[index];
		data.url = urls[index];
		OpenScene(Game.Constants.SCENE_WEB_VIEW, 2);
	}

	public void OnClickOfficialSite()
	{
		Application.OpenURL(UserData.GetWebViewData().urlOfficialsite);
	}

	public void OnClickInquiry()
	{
		Application.OpenURL(SettingMaster.Get<string>("url_inquiry") + getCantactParameter());
	}

	/// <summary>
	/// Back to the menu, as Item and Replay go: the web view this scene opened may be its previous scene.
	/// </summary>
	public void OnClickBack()
	{
		OpenScene(Game.Constants.SCENE_MENU);
	}

	public bool OnEscape()
	{
		if (!IsActiveAndFront())
		{
			return false;
		}
		OnClickBack();
		return true;
	}

	/// <summary>
	/// お問い合わせ用パラメータ (例: "?rid=123&os=Android&model=Pixel")
	/// </summary>
	public static string getCantactParameter()
	{
		return "?rid=" + WWW.EscapeURL(UserData.GetPlayerData().rid)
			+ "&os=" + WWW.EscapeURL(SystemInfo.operatingSystem)
			+ "&model=" + WWW.EscapeURL(SystemInfo.deviceModel);
	}
}
