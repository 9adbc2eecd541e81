/*
 * Shows gacha rarity rates in a panel and closes it with the button animation when the return
 * button or escape is pressed. Open fills the three rate texts and activates the panel.
 * SetInactive waits for the close animation before hiding both emissionRatio and this object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Base.Ui;

namespace Gacha
{
    public class EmissionRatioCommon : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        private GameObject emissionRatio;
        [SerializeField]
        private GameObject message;

        [SerializeField]
        private Text rea5;
        [SerializeField]
        private Text rea4;
        [SerializeField]
        private Text rea3;
        
        private ButtonAnimationController button;

        public void Open(int rea5, int rea4, int rea3, int soulRea5, int soulRea4, int soulRea3, bool isMessageDisplay)
        {
            // Each rate gets the dot prefix and a percent sign, so 3 becomes ･･･3%.
            this.rea5.text = "･･･" + rea5 + "%";
            this.rea4.text = "･･･" + rea4 + "%";
            this.rea3.text = "･･･" + rea3 + "%";
            emissionRatio.SetActive(true);
            gameObject.SetActive(true);
            // message visibility is set from isMessageDisplay on every open.
            message.SetActive(isMessageDisplay);
        }

        private void OnEnable()
        {
            // The animation controller is looked up on each enable, and the open animation plays
            // only when one is present.
            button = GetComponent<ButtonAnimationController>();
            if (button != null)
            {
                StartCoroutine(button.Active());
            }
        }

        private IEnumerator Inacitve()
        {
            // The close animation is started but not awaited; the wait uses GetInactiveTime
            // instead.
            float inactiveTime = button.GetInactiveTime();
            StartCoroutine(button.Inactive());
            yield return new WaitForSeconds(inactiveTime);
        }
        /// <summary>
        /// 花火のバックボタンが押されたとき
        /// </summary>
        public void OnClickReturnButton()
        {
            StartCoroutine(SetInactive());
        }

        /// <summary>
        /// Androidバックキー[256]が押されたとき
        /// </summary>
        /// <returns></returns>
        public bool OnEscape()
        {
            // Escape is left unhandled, returning false, unless the gacha scene is the active
            // front screen.
            if (!GachaScene.GetInstance().IsActiveAndFront())
            {
                return false;
            }

            OnClickReturnButton();
            return true;
        }

        /// <summary>
        /// バックボタンが押されたとき
        /// </summary>
        /// <returns></returns>
        private IEnumerator SetInactive()
        {
            yield return Inacitve();
            emissionRatio.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
