/*
 * Shows a paged help popup for a timing and fills its image slots from the configured tip image
 * ids. It records the timing in save data, so with save checking each help shows only once. While
 * the popup is open the current base scene is deactivated. OK, or escape while the frame is
 * visible, closes it, runs the close callback and reactivates that scene one frame later.
 * Reactivation happens only when the scene was in front or the popup was opened with save
 * checking. OK unlocks after the last page, or at once when next-page use is turned off.
 */
using Base.Ui;

using Game.Sound;

using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
	/// <summary>
	/// ヘルプ画面
	/// </summary>
	public class HelpScreen : MonoBehaviour, IEscapeHandler
	{
		[SerializeField]
		private GameObject frame;
		/// <summary>
		/// Indexed by the Timing value, so its order must follow the enum. Each entry's imageIds
		/// must not outnumber the images slots.
		/// </summary>
		[SerializeField]
		private HelpId[] helpIds;
		[SerializeField]
		private Image[] images;
		[SerializeField]
		private PageScrollRect pageScrollRect;
		[SerializeField]
		private Button okButton;

		private static HelpScreen instance;
		private bool isNext;
		private int dataNumber;
		private Action onClose;

		private BaseScene bgScene;
		private bool isBgSceneActive;
		private bool checkSaveflag;

		/// <summary>
		/// ヘルプID
		/// </summary>
		[Serializable]
		public class HelpId {
			public int[] imageIds;
		}

		/// <summary>
		/// ヘルプ通知の表示タイミング
		/// </summary>
		public enum Timing {
			StrengthenSkills,
			Evolution,
			Shop,
			Task,
			Friend,
			Arena,
			TipsCollection,
			RaceMenu,
			Option,
			FriendRaceMenu,
			Quest,
		}
		public static HelpScreen Instance {
			get {
				return instance;
			}
		}
		

		/// <summary>
		/// Ises the saved.
		/// </summary>
		/// <returns><c>true</c>, if saved was ised, <c>false</c> otherwise.</returns>
		/// <param name="timing">Timing.</param>
		public bool GetIsSaved(Timing timing) {
			return SaveData.GetInstance().isTipsFlags.Contains((int)timing);
		}

		/// <summary>
		/// Open the specified timing.
		/// </summary>
		/// <param name="timing">Timing.</param>
		public bool Open(Timing timing, Action onClose = null, bool checkSave = true) {
			this.dataNumber = (int)timing;
			SaveData saveData = SaveData.GetInstance();
			// With save checking, a timing that is already recorded returns false and shows
			// nothing. With checkSave false the help always shows and is never recorded.
			if (checkSave && this.GetIsSaved(timing)) {
				return false;
			}

			this.bgScene = SceneController.GetActiveBaseScene ();
			this.isBgSceneActive = this.bgScene.IsFront ();
			this.bgScene.OnDeactivate ();

			this.checkSaveflag = checkSave;
			//何もしなかった時にバックキーを押すと空のページが表示されてしまうので上にずらす
			if ( this.checkSaveflag )
				this.isBgSceneActive = true;
			this.onClose = onClose;
			if (checkSave && saveData.isTipsFlags.Contains((int)timing) == false) {
				saveData.isTipsFlags.Add((int)timing);
				saveData.Save();
			}

			this.frame.SetActive(true);
			SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);
			// All slots are hidden first, so slots left over from an earlier, longer help are not
			// shown.
			for (int i = 0; i < this.images.Length; i++) {
				this.images[i].gameObject.SetActive(false);
			}
			for (int i = 0; i < this.helpIds[this.dataNumber].imageIds.Length; i++) {
				int imageId = this.helpIds[this.dataNumber].imageIds[i];
				this.images[i].sprite = Game.Core.Data.AssetData.GetTips(imageId);
				this.images[i].gameObject.SetActive(true);
			}
			this.pageScrollRect.Reset();
			this.okButton.interactable = false;
			// Without save checking, NotUseNext is set, and Update then enables OK regardless of
			// the page.
			if (!checkSaveflag) {
				this.pageScrollRect.NotUseNext = true;
				this.pageScrollRect.SetActiveButton (true);
			}
			this.isNext = false;

			return true;
		}

		/// <summary>
		/// Raises the ok button event.
		/// </summary>
		public void OnClickOkButton()
		{
			bgScene = SceneController.GetActiveBaseScene ();
			pageScrollRect.allReset ();
			this.frame.SetActive(false);
			if (this.onClose != null)
			{
				this.onClose();
				// Cleared after the call, so a second close does not run the callback again.
				this.onClose = null;
			}
			if (this.isBgSceneActive){
				StartCoroutine(this.ActivateCoroutine());
			}
		}

		/// <summary>
		/// Escape this instance.
		/// </summary>
		public bool OnEscape()
		{
			if ( this.frame.gameObject.activeSelf == false )
				return false;
			this.OnClickOkButton();
			return true;
		}

		private IEnumerator ActivateCoroutine()
		{
			// Reactivation of the background scene waits one frame.
			yield return null;
			this.bgScene.OnActivate();
		}
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake() {
			// The last HelpScreen to wake becomes the one reached through Instance.
			instance = this;
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update() {
			if (!this.frame.activeSelf) {
				return;
			}
			// Example: with three images, OK enables once NowPageNumber reaches 2. isNext keeps
			// this to one time per Open.
			if (!this.isNext && pageScrollRect.NowPageNumber >= this.helpIds[this.dataNumber].imageIds.Length - 1){
				this.okButton.interactable = true;
				this.isNext = true;
			}

			if (pageScrollRect.NotUseNext && !okButton.interactable) {
				okButton.interactable = true;
			}
		}
	}
}
