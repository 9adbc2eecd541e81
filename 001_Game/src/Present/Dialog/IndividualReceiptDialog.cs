/*
 * Shows a single received present: it picks the item or character icon by kind, fills the texts,
 * plays an opening sound and sets the close action. When a soul conversion value is given, the
 * soul effect starts after the dialog's open time, once any scene transition has ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Ui;
using Game.Sound;

namespace Present.Dialog
{
	public class IndividualReceiptDialog : MessageBox
	{
		[SerializeField]
		private Image itemIcon;
		[SerializeField]
		private Image characterIcon;
		[SerializeField]
		private Text itemName;

		[SerializeField]
		private Text textPiyoSoul;

		private string soulConvertNum;


		public void activePiyoSoulText()
		{
			message.gameObject.SetActive(false);
			textPiyoSoul.gameObject.SetActive(true);
		}


		public void Open(Sprite itemIcon, string itemName, string title, string message, string kind, string soulConvert, int rewardItemKind = 0 , bool includeCoin = false , bool includeDiamode = false)
		{
			CommonMenuScene.GetInstance().HomeButton.interactable = false;
			// Kind "2" shows the character icon and any other kind shows the item icon; a null
			// sprite hides the icon rather than showing an empty image.
			if (kind == "2")
			{
				this.characterIcon.sprite = itemIcon;
				this.characterIcon.enabled = (itemIcon == null ? false : true);
				this.itemIcon.enabled = false;
			}
			else
			{
				this.characterIcon.enabled = false;
				this.itemIcon.sprite = itemIcon;
				this.itemIcon.enabled = (itemIcon == null ? false : true);
			}

			this.itemName.text = itemName;

			this.title.text = title;

			// The plain message is shown again here because activePiyoSoulText may have swapped it
			// for the soul text on an earlier opening.
			this.message.gameObject.SetActive(true);
			textPiyoSoul.gameObject.SetActive(false);

			this.message.text = message;

			soulConvertNum = soulConvert;
			// Both null and "0" mean no conversion, so no effect is scheduled.
			if (soulConvertNum != null && soulConvertNum != "0")
			{
				Invoke("startSoulAnime", openTime);
			}

            // A reward kind of 6 plays its own sound effect in place of the usual popup sound.
            if (rewardItemKind != 6)
            {
                SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);
            }
            else
            {
                //SE
                SoundPlayer.PlaySe(SoundConstants.SE_FARM_STAMP, false);
            }

			Init();
			// Closing turns the home button back on, plays the popup sound, then the coin and
			// diamond effects as flagged.
			onClose = delegate(int o) {
				CommonMenuScene.GetInstance().HomeButton.interactable = true;
				SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);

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

		public void startSoulAnime()
		{
			StartCoroutine (IEStartSoulAnime ());
		}
		IEnumerator IEStartSoulAnime(){
			// Waits one frame, then waits until no scene transition is active, and then half a
			// second more before starting the conversion.
			yield return null;
			while (true) {
				if (CommonScene.IsActiveTransition ()) {
					yield return null;
					continue;
				}
				break;
			}
			yield return new WaitForSeconds (0.5f);
		
			CommonMenuScene.GetInstance().AwakeSoulSonversion(soulConvertNum);
		}
		/// <summary>
		/// Left empty, because Open picks and plays the opening sound itself.
		/// </summary>
		protected override void PlayOpenSound()
		{
		}
	}
}
