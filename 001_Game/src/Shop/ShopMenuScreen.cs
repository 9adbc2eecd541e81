/*
 * Shop top menu that shows "new" badges for the five shops, shows or hides the two law link
 * buttons, and sends button and escape input to ShopScene. Init reads the URLs and clears the
 * badges. Setup reloads each shop's last-visit time from SaveData and lights a badge where that
 * shop's newest start_on is later. The balloon is shown once the jewelry animator finishes its
 * "Button_in" state. While the screen is enabled, it hooks its handlers onto CommonMenuScene and
 * clears them again on disable.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Base.Ui;
using Base.Util;

using Game.Core.Net;

namespace Shop {
	public class ShopMenuScreen : MonoBehaviour, IEscapeHandler {

		#region MEMBERS
		[SerializeField]
		private ShopScene shopScene;

		[SerializeField]
		private RaceMenu.BalloonController balloonController;
		[SerializeField]
		private GameObject lawButton;
		[SerializeField]
		private GameObject law2Button;

		[SerializeField]
		private Animator jewelryAnimator;

		[SerializeField]
		private List<GameObject> badges = new List<GameObject>(5);

		private string lawUrl;
		private string law2Url;

		/// <summary>
		/// Index order is diamond, VIP, depart, medal, coin. sinceDateTimeList and badges use the
		/// same order, so badges needs at least five entries.
		/// </summary>
		private DateTime[] lastShowTimes = new DateTime[5];

		private bool isBalloonActive;

		private int buttonInHash;
		#endregion

		#region UNITY_CALLBACK
		private void Start() {
			buttonInHash = Animator.StringToHash("Button_in");
			BalloonReset();
		}

		/// <summary>
		/// Shows the balloon once, when "Button_in" has played through (normalizedTime of at least
		/// 1). OnEnable and Setup reset the flag so the check runs again.
		/// </summary>
		private void Update() {
			if (isBalloonActive) return;
			AnimatorStateInfo animState = jewelryAnimator.GetCurrentAnimatorStateInfo(0);
			if (animState.shortNameHash.Equals(buttonInHash) && animState.normalizedTime >= 1f) {
				isBalloonActive = true;
				balloonController.gameObject.SetActive(true);
			}
		}

		private void OnEnable() {
			isBalloonActive = false;
			var commonMenu = CommonMenuScene.GetInstance();
			if (commonMenu != null) {
				commonMenu.ClickDepartEvent = OnClickDepartEvent;
				commonMenu.ClickDiamondShopEvent = OnClickDiamondShopEvent;
				commonMenu.ClickHomeEvent = OnClickHomeEvent;
			}
		}

		private void OnDisable() {
			var commonMenu = CommonMenuScene.GetInstance();
			if (commonMenu != null) {
				commonMenu.ClickDepartEvent = null;
				commonMenu.ClickDiamondShopEvent = null;
				commonMenu.ClickHomeEvent = null;
			}
		}
		#endregion

		#region INITIALIZE
		public void Init() {
			balloonController.Setup(false);
			InitBadges();
			lawUrl = SettingMaster.Get<string>("url_law1");
			law2Url = SettingMaster.Get<string>("url_law2");
			lawButton.SetActive(!string.IsNullOrEmpty(lawUrl) && !lawUrl.EndsWith("://"));
			law2Button.SetActive(!string.IsNullOrEmpty(law2Url) && !law2Url.EndsWith("://"));
		}

		public void Setup(ShopListResponse.ShopInfo shopInfo) {
			isBalloonActive = false;

			balloonController.Setup(false);
			SetupLastView();
			SetBadges(shopInfo);
			// Stops any earlier routine so that repeated Setup calls run only one ViewRoutine.
			StopAllCoroutines();
			StartCoroutine(balloonController.ViewRoutine());
		}
		#endregion
		public void BalloonReset() {
			balloonController.gameObject.SetActive(false);
		}

		#region BADGE
		private void SetupLastView() {
			SaveData saveData = SaveData.GetInstance();
			lastShowTimes[0] = TimeUtil.GetDateTime(saveData.lastShowDiamondShopTime);
			lastShowTimes[1] = TimeUtil.GetDateTime(saveData.lastShowVipShopTime);
			lastShowTimes[2] = TimeUtil.GetDateTime(saveData.lastShowDepartShopTime);
			lastShowTimes[3] = TimeUtil.GetDateTime(saveData.lastShowMedalShopTime);
			lastShowTimes[4] = TimeUtil.GetDateTime(saveData.lastShowCoinShopTime);
		}

		private void InitBadges() {
			foreach (var badge in badges) {
				badge.SetActive(false);
			}
		}

		/// <summary>
		/// A badge lights when the newest start_on is later than the last visit: a newest start of
		/// 10:00 against a last visit at 9:00 shows it. Beyond the null check, shopInfo itself is
		/// not read.
		/// </summary>
		private void SetBadges(ShopListResponse.ShopInfo shopInfo) {
			if (shopInfo == null) return;

			DateTime[] sinceDateTimeList = new DateTime[5] {
				GetLatestDateTime(shopScene.GetShopItems(ShopScene.Mode.DIAMOND)),
				GetLatestDateTime(shopScene.GetShopItems(ShopScene.Mode.VIP)),
				GetLatestDateTime(shopScene.GetShopItems(ShopScene.Mode.DEPART)),
				GetLatestDateTime(shopScene.GetShopItems(ShopScene.Mode.MEDAL)),
				GetLatestDateTime(shopScene.GetShopItems(ShopScene.Mode.COIN))
			};
			for (int i = 0; i < lastShowTimes.Length; i++) {
				badges[i].SetActive(sinceDateTimeList[i] > lastShowTimes[i]);
			}
		}

		/// <summary>
		/// Starts at DateTime(0), the minimum value. A shop with no items or no parsable start_on
		/// therefore never lights its badge.
		/// </summary>
		private DateTime GetLatestDateTime(ShopListResponse.ShopItemData[] items) {
			DateTime result = new DateTime(0);
			if (items == null) return result;
			foreach (var item in items) {
				var sinceDateTime = ServerDateTime.ToDateTime(item.start_on);
				if (!sinceDateTime.HasValue) continue;
				if (sinceDateTime.HasValue && sinceDateTime > result) {
					result = sinceDateTime.Value;
				}
			}
			return result;
		}
		#endregion

		#region PUBLIC_METHOD
		public void OnShow() {
		}

		public void OnClickBack() {
			shopScene.ChangeScene(Game.Constants.SCENE_HOME, false, false);
		}

		/// <summary>
		/// Returns false to leave escape unhandled while another scene is in front or a dialog is
		/// open.
		/// </summary>
		public bool OnEscape() {
			if (!shopScene.IsActiveAndFront()) return false;
			if (shopScene.IsOpenDialogs()) return false;
			OnClickBack();
			return true;
		}

		public void OnClickShop(int mode) {
			BalloonReset();
			// Adds one to the button's index, so button 0 maps to the Mode whose value is 1.
			shopScene.SetScreenModeWithWipe((ShopScene.Mode)mode + 1);
		}

		public void OnClickLaw() {
			shopScene.OpenWebView(lawUrl);
		}

		public void OnClickLaw2() {
			shopScene.OpenWebView(law2Url);
		}
		#endregion

		private void OnClickDepartEvent() {
			BalloonReset();
		}

		private void OnClickDiamondShopEvent() {
			BalloonReset();
		}

		private void OnClickHomeEvent() {
			BalloonReset();
		}
	}
}
