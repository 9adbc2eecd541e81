/*
 * Sets up a receipt dialog that disables the home button while it is open. Closing it turns the
 * button back on, runs the caller's action, and then plays coin and diamond gain effects as
 * flagged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Sound;

namespace Present.Dialog
{
	public class CollectiveReceiptDialog : MessageBox
	{
        [SerializeField]
        private Text annotation;

		public void SetDialog(string message, string annotation, Action endAction , bool includeCoin = false , bool includeDiamode = false)
		{
            this.message.text = message;
            this.annotation.text = annotation;

			CommonMenuScene.GetInstance().HomeButton.interactable = false;
			Init();
			// endAction runs before the coin and diamond effects and must not be null.
			onClose = delegate(int o) {
				CommonMenuScene.GetInstance ().HomeButton.interactable = true;
				endAction();
				if(includeCoin){	
					SoundPlayer.PlaySe(SoundConstants.SE_SHOP_COIN, false);
					CommonMenuScene.PlayCoinAcquisitionAnimation ();
				}
				if(includeDiamode){
					SoundPlayer.PlaySe(SoundConstants.SE_SHOP_STONE, false);
					CommonMenuScene.PlayDiamondAcquisitionAnimation ();
				}
			};
		}

	}
}
