/*
 * Shows the terms-of-service prompt once, at tutorial step 1 and only before the player has
 * accepted. Open either goes straight to the close callback or activates the panel, and each
 * activation plays the button's entry animation. The check button toggles its sprite and whether
 * OK can be pressed. OK stores acceptance in SaveData, runs the close callback once and animates
 * the panel out. The display button points the web-view data at the license URL and hands off to
 * the caller's action, and the back key closes the panel without recording acceptance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Base.Ui;

namespace Tutorial
{
	/// <summary>
	/// 利用規約案内
	/// </summary>
	public class TermsOfService : MonoBehaviour, IEscapeHandler
	{
		/// <summary>
		/// OKボタン
		/// </summary>
		[SerializeField]
		private Button okButton;
		/// <summary>
		/// チェックボタン
		/// </summary>
		[SerializeField]
		private Button checkButton;
		/// <summary>
		/// チェックオン
		/// </summary>
		[SerializeField]
		private Sprite checkOn;
		/// <summary>
		/// チェックオフ
		/// </summary>
		[SerializeField]
		private Sprite checkOff;
		/// <summary>チェック音</summary>
		[SerializeField]
		private AudioClip clickSound;
		/// <summary>ポップアップ音</summary>
		[SerializeField]
		private AudioClip popupSound;
		/// <summary> タイトル画面 </summary>
		[SerializeField]
		private TitleScene titleScene;

		/// <summary>閉じた時のアクション</summary>
		private System.Action onClose = null;
		/// <summary>表示制御用アクション</summary>
		private System.Action onDisplay = null;

		/// <summary>ボタンアニメコントローラ</summary>
		[SerializeField]
		private ButtonAnimationController button;

		/// <summary>
		/// 利用規約表示アクティブ化処理
		/// </summary>
		private void OnEnable()
		{
			// Runs on every activation, so each Open replays the button entry animation.
			StartCoroutine(this.button.Active());
		}

		/// <summary>
		/// チュートリアル用の利用規約案内表示イベント.
		/// </summary>
		/// <returns>利用規約案内が開封されたらtrue.</returns>
		/// <param name="onClose">閉じた時のアクション.</param>
		/// <param name="onDisplay">利用規約表示ボタンを押したときの処理アクション.</param>
		public bool Open (System.Action onClose, System.Action onDisplay)
		{
			SaveData data = SaveData.GetInstance ();
			//チュートリアルじゃない or 利用規約同意済みならスルー
			if (UserData.GetPlayerData().step != 1 || data.isAcceptTermsOfService) {
				if(onClose != null)
				{
					onClose();
				}
				return false;
			}

			SoundManager.PlaySe(this.popupSound);
			// 表示
			this.gameObject.SetActive (true);
			this.onClose = onClose;
			this.onDisplay = onDisplay;

			return true;
		}

		/// <summary>
		/// OKボタンのクリックイベント
		/// </summary>
		public void OnClickOkButton ()
		{
			SaveData data = SaveData.GetInstance ();
			data.isAcceptTermsOfService = true; // 規約同意フラグを立てる
			data.Save ();

			if (onClose != null) {
				onClose ();
				// Cleared after use so a second OK press cannot run the callback again.
				onClose = null;
			}

			StartCoroutine (this.Inactive ());
		}
		/// <summary>
		/// 利用規約画面非表示処理
		/// </summary>
		/// <returns>Inactive.</returns>
		private IEnumerator Inactive()
		{
			// Waits for the button exit animation before deactivating, because deactivating the
			// GameObject first would stop this coroutine.
			yield return StartCoroutine(this.button.Inactive());
			//ゲームオブジェクトを非アクティブにする
			this.gameObject.SetActive (false);
		}
		/// <summary>
		/// チェックボタンのクリックイベント
		/// </summary>
		public void OnClickCheckButton ()
		{
			SoundManager.PlaySe (this.clickSound);
			// The current sprite is the only record of whether the box is checked.
			if (checkButton.image.sprite == checkOn) {
				checkButton.image.sprite = checkOff;
				okButton.interactable = false;
			} else {
				checkButton.image.sprite = checkOn;
				okButton.interactable = true;
			}
		}

		/// <summary>
		/// 利用規約表示ボタンのクリックイベント
		/// </summary>
		public void OnClickDisplayButton ()
		{
			WebViewData data = UserData.GetWebViewData ();
			data.url = data.urlAppLicense;
			if (onDisplay != null) {
				onDisplay ();
			}
		}

		/// <summary>
		/// 戻る処理(チュートリアル以外では未処理として返す)
		/// </summary>
		/// <returns>The escape.</returns>
		public bool OnEscape ()
		{
			// Returning false leaves the back key unhandled here when the title scene is not
			// active.
			if(!titleScene.GetIsActivate())
			{
				return false;
			}
			StartCoroutine (this.Inactive ());
			titleScene.EnabledTouch ();
			return true;
		}
	}
}
