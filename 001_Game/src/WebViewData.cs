/*
 * Holds the data for a web page view: the page URL, a title choice, a background colour that
 * starts transparent, category strings and a set of configured URLs.
 */
using UnityEngine;
using System.Collections.Generic;


///===================================================================================================
/// <summary>
/// Web表示に必要なデータを管理するクラス.
/// </summary>
///===================================================================================================
public class WebViewData
{
	/// <summary>
	/// タイトル
	/// </summary>
	public enum Title
	{
		/// <summary>
		/// None is 0 and the later titles count up from it, so Information is 1 and Help is 5.
		/// </summary>
		None = 0,
		Information,
		AppLicense,
		Copyright,
		Credit,
		Help
	}

	
	// 背景色
	public Color bgColor = Color.clear;

	/// <summary>URL.</summary>
	public string url;
	
	/// <summary>タイトル.</summary>
	public Title title;
	
	/// <summary>カテゴリ.</summary>
	public Dictionary<string, string> categorys = new Dictionary<string, string>();

	// URLコンフィグデータ
	public string urlAppLicense;
	public string urlCopyright;
	public string urlOfficialsite;
	public string urlCredit;
	public string urlHelp;
	public string urlInquiry;
	public string urlLaw1;
	public string urlLaw2;
	public string urlMaintenance;
	public string urlClose;
}
