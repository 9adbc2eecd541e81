/*
 * Menu scene holding a main screen and a settings sub screen, with the static isMode flag
 * recording which one is shown. SetScreenMode swaps the screens and the ticker message, and can
 * play button and title animations. Escape goes home only from the main screen with no message box
 * open; the sub screen handles its own back. ConnectButtonPush is a coroutine that reports a
 * button push and runs a callback on success.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuScene : BaseMenuScene, Base.Ui.IEscapeHandler {

	[SerializeField] private string playUrl;
	[SerializeField] private Button ReplayButton;
	[SerializeField] private GameObject ReplayButtonParent;
	[SerializeField] private Image ReplayIcon;
	[SerializeField] private MenuMain mainScreen;
	[SerializeField] private MenuSub subScreen;
	[SerializeField] private GameObject noticeProfileIcon;

	/// <summary>
	/// true means the main screen, false the sub screen; it is static, so it is shared with every
	/// instance.
	/// </summary>
	private static bool isMode = true;

	void Start () {
        SetScreenMode(true, false);
		// When the shared instance is not enabled, the replay button is disabled and its icon
		// dimmed to 40% grey.
		if (!NicoNico.SharedInstance.IsEnabled) {
			ReplayButton.interactable = false;
			ReplayButton.enabled = false;
			ReplayIcon.color = new Color(0.4f, 0.4f, 0.4f);
		}
		// The replay button's parent is hidden entirely unless the setting is exactly 1.
		bool btnActivate = SettingMaster.Get<int>( "nico_nama_btn_flg" ) == 1;
		if( !btnActivate )
		{
			ReplayButtonParent.SetActive( false );
		}

        //リボンアイコンを非表示に
        noticeProfileIcon.gameObject.SetActive(false );
	}

	public override void OnShow () {
		StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.MENU, "1", 1));
		base.OnShow();
	}

	public override void Init () {
		base.Init();
		// Returning from data takeover or options reopens the sub screen those scenes were
		// launched from.
		bool mode = prevSceneName == Game.Constants.SCENE_DATA_TAKEOVER || prevSceneName == Game.Constants.SCENE_OPTION;
		SetScreenMode(!mode, false);
		InitAnimationButton();
	}

	public override void OnActivate()
	{
		TickerController.SetTickerMessage(isMode? TickerMaster.SCREEN_MENU : TickerMaster.SCREEN_SETTING, 0, 0);
		base.OnActivate();
	}

	public void ButtonActiveAnim()
	{
		ActiveAnimationButton();
	}
	public void ButtonInactiveAnim()
	{
		StartCoroutine(InactiveAnimationButton());
	}

	public void SetScreenMode(bool isMode, bool setAnim) {
		MenuScene.isMode = isMode;
		mainScreen.gameObject.SetActive(isMode);
		subScreen.gameObject.SetActive(!isMode);
		TickerController.SetTickerMessage(isMode? TickerMaster.SCREEN_MENU : TickerMaster.SCREEN_SETTING, 0, 0);
		if(!isMode){
			if( setAnim )
			{
				// Button animation plays only when entering the sub screen with animation
				// requested; the title animation follows for either screen.
				ActiveAnimationButton();
			}
		}
		if( setAnim )
		{
			ActiveAnimationTitle();
		}
	}

	public bool GetIsMode()
	{
		return isMode;
	}

	void Update () {
		// Checked every frame: the profile notice icon shows while viewCompCollection is nonzero.
		if(UserData.GetPlayerData().viewCompCollection != 0)
        {
            noticeProfileIcon.gameObject.SetActive(true);

        }else{
            //リボンアイコンを非表示に
            noticeProfileIcon.gameObject.SetActive(false);
        }
    }

	#region IEscapeHandler 実装

	public bool GetIsActivate()
	{
		return SceneController.GetActiveBaseScene() == this;
	}

	public bool OnEscape()
	{
		if( GetIsActivate() == false )
		{
			return false;
		}
		// Any MessageBox child means a dialog is open, so escape is left to it.
		var messageBoxs = GetComponentsInChildren<MessageBox>();
		if( messageBoxs.Length > 0 )
		{
			return false;
		}

		// メニューが存在するなら、トップシーンへ戻る
		if ( !isMode ) {
			return false;
		}
		CommonMenuScene.GetInstance().OnClickHome();
		return true;
	}

	#endregion

	//------------Connect---------------
	public System.Collections.IEnumerator ConnectButtonPush(string buttonId, System.Action onComplete = null)
	{
		var con = new Game.Core.Net.ButtonPushConnection(buttonId);
		con.Connect(true);
		// Polls once per frame until the connection finishes.
		while (!con.isDone)
		{
			yield return null;
		}
		// Any error text or a non-OK status counts as failure. A generic exception is set only if
		// none is pending, so an earlier specific one is kept before handling.
		if( !string.IsNullOrEmpty(con.error) || con.responseCode != HttpStatus.OK)
		{
			if(BaseSystem.GetException() == null)	BaseSystem.SetException(new System.Exception());
			BaseSystem.HandlingException();
		}
		else
		{
			if ( onComplete != null ) onComplete();
		}
	}
	//--------------------------------
}
