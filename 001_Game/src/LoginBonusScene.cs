/*
 * Scene that switches between the login bonus menu and the list screen. Init shows NEW_BONUS when
 * new bonuses exist, otherwise the menu. NEW_BONUS walks through the new VIP, campaign and normal
 * bonuses in that order via OpenNextBonus, with each list's close callback opening the next. When
 * none remain, it resets the context and leaves the scene. The current and start modes are static,
 * so they are shared across instances.
 */
using UnityEngine;

public class LoginBonusScene : BaseMenuScene {

	public enum Mode {
		MENU = 0,
		NORMAL,
		CAMPAIGN,
		VIP,
		NEW_BONUS,
	}

	#region staticpropaties
	static private LoginBonusScene instance;
	/// <summary>
	/// Current screen mode, read by OpenNextBonus to find the next step of the chain.
	/// </summary>
	static private Mode mode = Mode.MENU;
	/// <summary>
	/// Decides what closing a list does: continue the chain or return to the menu.
	/// </summary>
	static private Mode startMode;
	#endregion
	[SerializeField] private LoginBonus.LoginBonusMenu menuScreen;
	[SerializeField] private LoginBonus.LoginBonusList listScreen;
	private bool isOnActivate = false;

	public LoginBonusScene()
	:base()
	{
		// Each new instance replaces the static reference returned by GetInstance.
		instance = this;
	}

	static public LoginBonusScene GetInstance()
	{
		return instance;
	}

	void Start () {
	}

	void Update () {
	}

	static public LoginBonusScene.Mode GetStartMode()
	{
		return startMode;
	}

	public override void Init () {
		base.Init();
		startMode = LoginBonusContext.ExistsNewBonus() ? Mode.NEW_BONUS : Mode.MENU;
		SetScreenMode(startMode);
	}

	static public string GetprevScene()
	{
		return GetInstance().prevSceneName;
	}

	public override void OnActivate()
	{
		base.OnActivate();
		TickerController.SetTickerMessage(TickerMaster.SCREEN_LOGIN, 0, 0);
	}

	/// <summary>
	/// NEW_BONUS keeps the list screen active but opens no list itself; it returns before
	/// RefreshAnimationButton and lets OpenNextBonus pick a real mode.
	/// </summary>
	public void SetScreenMode(Mode mode)
	{
		var preMode = LoginBonusScene.mode;
		LoginBonusScene.mode = mode;
		menuScreen.gameObject.SetActive(mode == Mode.MENU);
		listScreen.gameObject.SetActive(mode != Mode.MENU);
		if(mode == Mode.MENU)
		{
			menuScreen.Setup();
			// The title animation replays only when coming back to the menu from another mode.
			if(preMode != Mode.MENU)
			{
				ActiveAnimationTitle();
			}
		}
		if (mode == Mode.NEW_BONUS) {
			OpenNextBonus();
			return;
		} else if (mode != Mode.MENU) {
			listScreen.Open(mode, (int o) => {
				//通常ログボから来た場合
				if (LoginBonusScene.startMode == LoginBonusScene.Mode.NEW_BONUS) {
					// 次のボーナス
					OpenNextBonus();
				//戻る押下時の処理
				} else {
					// ログボメニュー
					SetScreenMode(Mode.MENU);
					ActiveAnimationButton();
				}
			});
		}
		RefreshAnimationButton();
	}

	/// <summary>
	/// Picks the step after the current mode in the order VIP, CAMPAIGN, NORMAL, MENU, then skips
	/// steps with no new bonus. For example, from NEW_BONUS it starts at VIP; with no new VIP or
	/// campaign bonus but a new normal one, it opens NORMAL. Returns false when it leaves the scene
	/// instead.
	/// </summary>
	public bool OpenNextBonus () {
		var context = LoginBonusContext.GetInstance();
		var mode = Mode.VIP;
		if (LoginBonusScene.mode == Mode.VIP) mode = Mode.CAMPAIGN;
		if (LoginBonusScene.mode == Mode.CAMPAIGN) mode = Mode.NORMAL;
		if (LoginBonusScene.mode == Mode.MENU || LoginBonusScene.mode == Mode.NORMAL) mode = Mode.MENU;
		// 遷移するコンテストが無い場合は次のコンテストへ
		if (mode == Mode.VIP && !context.existsNewVipBonus) mode = Mode.CAMPAIGN;
		if (mode == Mode.CAMPAIGN && !context.existsNewCampaignBonus) mode = Mode.NORMAL;
		if (mode == Mode.NORMAL && !context.existsNewNormalBonus) mode = Mode.MENU;
		// 本当に次のボーナスが無くなったら、表示していうボーナスのを取得し、戻るボタンの押下と等しい
		if ( mode == Mode.MENU ) {
			// Resets the context before leaving, as the back button would.
			context.Init();
			GoBackScene();
			return false;
		}
		SetScreenMode(mode);
		return true;
	}

	public void OnClickBack()
	{
		GoBackScene();
	}

}
