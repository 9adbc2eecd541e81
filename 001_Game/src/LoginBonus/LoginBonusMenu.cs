/*
 * Drives the login bonus menu screen. Setup enables or greys out the campaign and VIP buttons
 * according to the shared LoginBonusContext, and Update keeps the VIP button in sync every frame.
 * Button clicks map to a LoginBonusScene mode, and the escape key goes back through the scene.
 */
namespace LoginBonus {
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Game.Core.Net;
	using Base.Ui;

	public class LoginBonusMenu : MonoBehaviour, IEscapeHandler {

		[SerializeField] private LoginBonusScene loginBonusScene;
		[SerializeField] private Button campaignButton;
		/// <summary>
		/// Index 0 is the available look and index 1 the unavailable look; the VIP list follows the
		/// same rule.
		/// </summary>
		[SerializeField] private List<Sprite> campaignButtonSprites;
		[SerializeField] private Button vipButton;
		[SerializeField] private List<Sprite> vipButtonSprites;

		// ---- LIFECYCLE


		void Start () {
		}

		void Update () {
			// Re-checked every frame, so the VIP button follows any change in VIP availability
			// while the menu is open.
			SetVipButton(LoginBonusContext.GetInstance().ExistsVipBonus());
		}


		// ---- PUBLIC


		public void Setup () {
			var context = LoginBonusContext.GetInstance();
			var existsCampaign = context.ExistsDaysBonus();
			campaignButton.image.sprite = campaignButtonSprites[existsCampaign ? 0 : 1];
			campaignButton.interactable = existsCampaign;
			var existsVip = context.ExistsVipBonus();
			SetVipButton(existsVip);
		}


		/// <summary>
		/// Button index 0, 1 and 2 maps to NORMAL, CAMPAIGN and VIP, because those follow MENU in
		/// the enum.
		/// </summary>
		public void OnClickMenuButton (int mode) {
			loginBonusScene.SetScreenMode((LoginBonusScene.Mode)(mode + 1));
		}

		public bool OnEscape () {
			// Returns false when the scene is not active and in front, leaving the key to another
			// handler.
			if (!loginBonusScene.IsActiveAndFront()) return false;

			loginBonusScene.OnClickBack();
			return true;
		}




		// ---- PRIVATE


		private void SetVipButton (bool enabledVip) {
			vipButton.image.sprite = vipButtonSprites[enabledVip ? 0 : 1];
			vipButton.interactable = enabledVip;
		}

	}
}
