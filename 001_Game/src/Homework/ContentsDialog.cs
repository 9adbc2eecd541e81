/*
 * Shows a MessageBox-based dialog with text and an optional annotation, and disables the shared
 * home button while it is open. The close callback set in Open restores the button, plays the
 * cancel sound, runs the caller's action, and then plays coin or diamond acquisition effects when
 * requested.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

namespace Homework
{
    public class ContentsDialog : MessageBox
    {
        [SerializeField]
        private Text contens;

        [SerializeField]
        private GameObject annotation;

        private Action endAction;

        public ContentsDialog()
        {
        }

        public void Open(string contens, Action endAct, bool isAnnotationDisplay = false, bool includeCoin = false, bool includeDiamode = false)
        {
            CommonMenuScene.GetInstance().HomeButton.interactable = false;
            if (this.contens != null)
            {
                this.contens.text = contens;
            }
            if (annotation != null)
            {
                annotation.SetActive(isAnnotationDisplay);
            }
            endAction = endAct;
			Init();
			// The closure captures this call's flags, so each Open replaces the previous close
			// behaviour; endAction runs before any acquisition animation starts.
			onClose = (o) =>
            {
                CommonMenuScene.GetInstance().HomeButton.interactable = true;
                Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON_CANCEL, false);
                endAction();
                if (includeCoin)
                {
                    Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_SHOP_COIN, false);
                    CommonMenuScene.PlayCoinAcquisitionAnimation();
                }
                if (includeDiamode)
                {
                    Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_SHOP_STONE, false);
                    CommonMenuScene.PlayDiamondAcquisitionAnimation();
                }
            };
        }
    }
}
