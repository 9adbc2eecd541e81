/*
 * News menu scene: it starts InformationController each time it activates, opens the news web view
 * when a row is clicked, and returns home on escape while in front.
 */
using Base.Ui;
using UnityEngine;
using EventMenu.UI;
using Information;

public class InformationScene : BaseMenuScene, IEscapeHandler {

	[SerializeField]
	private InformationController informationController;

	public override void OnShow()
	{
		StartCoroutine (Game.Core.Net.Analytics.TrackEvent (Game.Core.Net.Analytics.NEWS, "1", 1));
		base.OnShow();
	}

	// メニューがアクティブになった時
	public override void OnActivate() {
		base.OnActivate();

		// Runs on every activation, so the list is fetched again each time.
		informationController.Init ();

		// ティッカーメッセージ
		TickerController.SetTickerMessage(TickerMaster.SCREEN_INFO, 0, 0);

	}

	public void OnClickDetailButton() {

		Game.Sound.SoundPlayer.PlaySe (SoundConstants.SE_BUTTON, false);
		OpenScene(Game.Constants.SCENE_INFORMATION_WEB_VIEW, 2, false);
	}

	public bool OnEscape() {
		if (!IsActiveAndFront()) {
			return false;
		}
		CommonMenuScene.GetInstance().OnClickHome();
		return true;
	}
}
