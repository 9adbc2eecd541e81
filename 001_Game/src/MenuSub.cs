/*
 * Handles the settings sub screen of MenuScene: two icons open the data takeover and option
 * scenes, and back or escape returns to the main screen with its animations. Escape is ignored
 * while MenuScene shows its main screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Base.Ui;
using Game;

public class MenuSub : MonoBehaviour, IEscapeHandler {

	[SerializeField] private MenuScene menuScene;
	[SerializeField] private TitleBarAnimationController titleBar;

	void Start () {
	}

	void Update () {
	}

	#region event

	void OnDisable()
	{
		titleBar.Inactive();
	}
	#endregion

	public void OnClickIcon (int index) {
		// データ引き継ぎ
		if (index == 0) OpenScene(Constants.SCENE_DATA_TAKEOVER);
		// 設定
		if (index == 1) OpenScene(Constants.SCENE_OPTION);
	}

	private void OpenScene(string sceneName) {
		menuScene.OpenScene(sceneName, 2);
	}

	public void OnClickBack () {
		// Switches to the main screen with the title animation, then plays the button animation.
		menuScene.SetScreenMode(true, true);
		menuScene.ButtonActiveAnim();
	}

	#region IEscapeHandler 実装

	public bool OnEscape()
	{
		if ( !menuScene.IsActiveAndFront() ) return false;

		// メニューが存在する場合は メニューのシーンへ
		if ( menuScene.GetIsMode() ) {
			return false;
		}
		OnClickBack ();
		return true;
	}

	#endregion


}
