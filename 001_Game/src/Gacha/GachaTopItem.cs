/*
 * Shows one gacha entry on the gacha top screen: a banner, up to two execution buttons, the
 * remaining-draw count, the end time and a rotating series of pick-up character panels. Init fills
 * the UI from a GachaTopItemInfo and, the first time pick-ups exist, clones the pickUp template
 * pickUpMax times. While isPickUpActive is set, Update alternates between the banner, held for 10
 * seconds, and each pick-up panel in turn, held for 5 seconds, all timed from startTime; clicks on
 * the banner or a panel skip ahead. Character objects from CharacterManager are parented under a
 * panel while it shows and handed back when it hides or when Delete destroys the panels.
 */
using System;
using Farm;
using Game.Core.Net;
using Base.Util;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Security.Cryptography;
using Base.Ui;
using Game.Sound;
using Game.Util;
using WebviewData = WebViewData;
using Game.Core.Data;
using GachaMovie;

namespace Gacha
{
	public class GachaTopItem : MonoBehaviour
	{
		[SerializeField]
		private ExecutionButton leftExecutionButton = null;
		[SerializeField]
		private ExecutionButton rightExecutionButton = null;

		[SerializeField]
		private Text remainingNumberText = null;
		[SerializeField]
		private Text endDateTimeText = null;
		[SerializeField]
		private Text endDateLessTimeText = null;
		[SerializeField]
		private GameObject remainingNumberWindow = null;
		[SerializeField]
		private GameObject measuresBanner = null;
		[SerializeField]
		private Image banner = null;
		[SerializeField]
		private Text endTitle = null;
		[SerializeField]
		private GameObject information = null;
		[SerializeField]
		private Image cover = null;

		[SerializeField]
		private GameObject pickUp = null;

		[SerializeField]
		private GachaBackground gachaBackground = null;

		public ExecutionButton LeftExecutionButton {
			get {
				return this.leftExecutionButton;
			}
		}

		/// <summary>
		/// Layout positions captured in Awake. The one-button case moves the left button to x = 0,
		/// and the two-button case restores these values.
		/// </summary>
		private Vector3 leftLocalPosition = Vector3.zero;
		private Vector3 rightLocalPosition = Vector3.zero;

		private GachaTopItemInfo gachaTopItemInfo = null;

		/// <summary>
		/// Dwell times in seconds, compared with Time.time - startTime in Update.
		/// </summary>
		private float bannerStandingTime = 10f;
		private float pickUpStandingTime = 5f;
		private float startTime = 0f;
		private State state = State.Banner;
		/// <summary>
		/// Index shared by pickUps and gachaTopItemInfo.PickUpInfos for the panel currently
		/// showing.
		/// </summary>
		private int pickUpIndex = 0;
		/// <summary>
		/// Gates both the timed rotation in Update and the click handlers. It is set only through
		/// SetActivePickUp(bool) and cleared by Delete.
		/// </summary>
		private bool isPickUpActive = false;

		private PickUp[] pickUps = null;

		private CharacterManager characterManager = null;

		/// <summary>
		/// The loop near the end initialises pickUps[i] for every PickUpInfos entry, so pickUpMax
		/// must be at least that length; panels beyond it stay hidden.
		/// </summary>
		public void Init(GachaTopItemInfo gachaTopItemInfo, CharacterManager characterManager, int pickUpMax)
		{
			this.gachaTopItemInfo = gachaTopItemInfo;
			this.characterManager = characterManager;

			// Panels are built only once. Later Init calls reuse them until Delete sets pickUps
			// back to null.
			if (pickUps == null && gachaTopItemInfo.PickUpInfos != null) {
				pickUps = new PickUp[pickUpMax];
				for (int i = 0; i < pickUps.Length; i++)
				{
					GameObject pickUpObject = Instantiate(pickUp);
					pickUps[i] = pickUpObject.GetComponent<PickUp>();
					pickUps[i].name = "PickUp" + i;
					// Passing false keeps the template's local position and scale under this item.
					pickUps[i].transform.SetParent(gameObject.transform, false);
				}
			}
			
			this.measuresBanner.SetActive(true);
			this.banner.sprite = gachaTopItemInfo.BannerSprite;

			// Zero infos hide both buttons, one centres the left button, and two or more show the
			// first two at their Awake positions.
			if (gachaTopItemInfo.ExecutionButtonInfos.Length == 0)
			{
				this.leftExecutionButton.gameObject.SetActive(false);
				this.rightExecutionButton.gameObject.SetActive(false);
			}
			else if (gachaTopItemInfo.ExecutionButtonInfos.Length == 1)
			{
				// Vector3 is a value type, so the position is copied, edited and assigned back.
				Vector3 leftLocalPosition;
				leftLocalPosition = this.leftExecutionButton.transform.localPosition;
				leftLocalPosition.x = 0;

				this.leftExecutionButton.transform.localPosition = leftLocalPosition;
				this.leftExecutionButton.gameObject.SetActive(true);
				this.leftExecutionButton.Set(gachaTopItemInfo.ExecutionButtonInfos[0]);
				this.rightExecutionButton.gameObject.SetActive(false);
			}
			else
			{
				this.leftExecutionButton.transform.localPosition = this.leftLocalPosition;
				this.leftExecutionButton.gameObject.SetActive(true);
				this.leftExecutionButton.Set(gachaTopItemInfo.ExecutionButtonInfos[0]);
				this.rightExecutionButton.transform.localPosition = this.rightLocalPosition;
				this.rightExecutionButton.gameObject.SetActive(true);
				this.rightExecutionButton.Set(gachaTopItemInfo.ExecutionButtonInfos[1]);
			}

			this.remainingNumberText.text = "あと" + gachaTopItemInfo.RemainingNumber + "回";

			string endDate = gachaTopItemInfo.EndDateTime;
			endDate = endDate.Substring(0,12);
			endDate = endDate.Insert (4, ".");
			endDate = endDate.Insert (7, ".");
			endDate = endDate.Insert (10, " ");
			endDate = endDate.Insert (13, ":");
			this.endDateTimeText.text = endDate;


			// Both labels get the preformatted ViewEndDateTime; the branch below picks which one
			// is visible.
			this.endDateTimeText.text = gachaTopItemInfo.ViewEndDateTime;
			this.endDateLessTimeText.text = gachaTopItemInfo.ViewEndDateTime;

			// EndDateTime must match yyyyMMddHHmmss exactly, or ParseExact throws a
			// FormatException.
			System.DateTime date = DateTime.ParseExact(gachaTopItemInfo.EndDateTime, 
				"yyyyMMddHHmmss",
				null);

			// An end year of 2050 or later, unless kind is "1", shows only endDateLessTimeText and
			// hides the dated label and its title; all other cases do the reverse.
			if( date.Year >= 2050 && gachaTopItemInfo.kind != "1"){
				this.endDateLessTimeText.gameObject.SetActive (true);
				this.endDateTimeText.gameObject.SetActive (false);
				this.endTitle.gameObject.SetActive (false);

			}else{
				this.endDateLessTimeText.gameObject.SetActive (false);
				this.endDateTimeText.gameObject.SetActive (true);
				this.endTitle.gameObject.SetActive (true);
			}

			// Each panel starts hidden, and its click calls OnClickPickUp.
			if (gachaTopItemInfo.PickUpInfos != null) {
				for (int i = 0; i < gachaTopItemInfo.PickUpInfos.Length; i++)
				{
					pickUps[i].Init(gachaTopItemInfo.PickUpInfos[i], this.gachaBackground, this.OnClickPickUp);
				}
			}

			// The strings "0" and "-1" hide the remaining-count window; any other value shows it.
			if (gachaTopItemInfo.RemainingNumber == "0" || gachaTopItemInfo.RemainingNumber == "-1") {
				this.remainingNumberWindow.SetActive (false);
			} else {
				this.remainingNumberWindow.SetActive (true);
			}
			// The information object shows only when NewsId converts to a nonzero integer.
			this.information.gameObject.SetActive(Base.Util.StringUtil.ToInt(gachaTopItemInfo.NewsId) != 0);

			// Restarts the banner dwell from now.
			this.startTime = Time.time;
		}

		public void Delete()
		{
			// Characters are released before Destroy, so the borrowed objects move back to their
			// original parent instead of being destroyed along with the panel's children.
			if (this.pickUps != null) {
				for (int i = 0; i < this.pickUps.Length; i++) {
					this.pickUps [i].gameObject.SetActive (false);
					this.pickUps [i].ReleaseCharacter ();
					GameObject.Destroy (this.pickUps [i].gameObject);
				}
				this.pickUps = null;
			}
			this.isPickUpActive = false;
		}

		/// <summary>
		/// Whatever the flag, the view returns to the banner with its timer restarted. With false,
		/// neither Update nor clicks advance it any more.
		/// </summary>
		public void SetActivePickUp(bool isActive)
		{
			this.isPickUpActive = isActive;
			this.SetActiveBanner();
		}

		/// <summary>
		/// With rotation active, a banner click jumps straight to the first pick-up instead of
		/// waiting out the 10 seconds.
		/// </summary>
		public void OnClickBanner()
		{
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
			if (this.isPickUpActive) {
				this.SetActivePickUp ();
			}
		}


		public void OnClickPickUp()
		{
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
			if (this.isPickUpActive) {
				this.SetNextPickUp();
			}
		}

		/// <summary>
		/// Passes this item's own info to the callback stored in it; a null callback makes the
		/// click do nothing.
		/// </summary>
		public void OnClickInfomation()
		{
			if (this.gachaTopItemInfo.OnClickInfomation != null) {
				this.gachaTopItemInfo.OnClickInfomation (this.gachaTopItemInfo);
			}
		}

		/// <summary>
		/// Same pattern as OnClickInfomation, using the contents callback.
		/// </summary>
		public void OnClickGachaContents()
		{
			if (this.gachaTopItemInfo.OnClickGachaContents != null) {
				this.gachaTopItemInfo.OnClickGachaContents (this.gachaTopItemInfo);
			}
		}

		/// <summary>
		/// Runs before Init can move the left button, so these hold the layout's original
		/// positions.
		/// </summary>
		void Awake()
		{
			this.leftLocalPosition = this.leftExecutionButton.transform.localPosition;
			this.rightLocalPosition = this.rightExecutionButton.transform.localPosition;
		}

		void Update()
		{
			// Nothing rotates unless pick-ups are active and the info has pick-up entries.
			if (this.isPickUpActive && gachaTopItemInfo.PickUpInfos != null) {
				switch (this.state) {
				case State.Banner:
					if (Time.time - this.startTime >= this.bannerStandingTime) {
						SetActivePickUp();
					}
					break;
				case State.PickUp:
					if (Time.time - this.startTime >= this.pickUpStandingTime) {
						SetNextPickUp();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Hides every panel, returns their characters and restarts the banner timer.
		/// </summary>
		private void SetActiveBanner()
		{
			if (this.pickUps != null) {
				for (int i = 0; i < this.pickUps.Length; i++) {
					this.pickUps [i].gameObject.SetActive (false);
					this.pickUps [i].ReleaseCharacter ();
				}
			}
			this.measuresBanner.SetActive (true);
			this.startTime = Time.time;
			this.state = State.Banner;
		}

		private void SetActivePickUp()
		{
			// Leaves the banner showing when there are no pick-ups.
			if (this.gachaTopItemInfo.PickUpInfos == null || this.pickUps == null) {
				return;
			}

			this.measuresBanner.SetActive (false);

			this.pickUpIndex = 0;
			this.pickUps [pickUpIndex].SetCharacter (characterManager);
			this.pickUps [pickUpIndex].gameObject.SetActive (true);
			this.startTime = Time.time;
			this.state = State.PickUp;
		}

		/// <summary>
		/// Example with three PickUpInfos: indices 0, 1 and 2 show in turn. The next call raises
		/// the index to 3, shows the banner and switches to State.Banner. startTime is reset first
		/// in both paths.
		/// </summary>
		private void SetNextPickUp()
		{
			if (this.pickUps == null) {
				return;
			}

			this.startTime = Time.time;
			this.pickUps [pickUpIndex].gameObject.SetActive (false);
			this.pickUps [pickUpIndex].ReleaseCharacter ();
			this.pickUpIndex++;
			if (this.pickUpIndex >= this.gachaTopItemInfo.PickUpInfos.Length) {
				this.measuresBanner.SetActive (true);
				this.state = State.Banner;
				return;
			}
			this.pickUps [pickUpIndex].SetCharacter (characterManager);
			this.pickUps [pickUpIndex].gameObject.SetActive (true);
		}

		public enum State
		{
			Banner,
			PickUp,
		}

		/// <summary>
		/// Toggling raycastTarget makes the cover image catch or pass through pointer clicks;
		/// IsActiveCover reports the same flag.
		/// </summary>
		public void setCover(bool flag){
			this.cover.raycastTarget = flag;
		}

		public bool IsActiveCover(){
			return this.cover.raycastTarget;
		}

	}
}
