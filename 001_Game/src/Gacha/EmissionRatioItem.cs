/*
 * Shows the item drop rate in a panel. Open writes the rate and activates the panel, and the
 * return button or escape closes it once the close animation's wait has passed.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using Base.Ui;

namespace Gacha
{
    public class EmissionRatioItem : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        private GameObject emissionRatio;

        [SerializeField]
        private Text itemRatio;

        private ButtonAnimationController button;

        public void Open(int itemRatio)
        {
            // A rate of 12 is shown as ･･･12%.
            this.itemRatio.text = "･･･" + itemRatio + "%";
            emissionRatio.SetActive(true);
            gameObject.SetActive(true);
        }

        private void OnEnable()
        {

            // The open animation plays only when a ButtonAnimationController is on this object.
            button = GetComponent<ButtonAnimationController>();
            if (button != null)
            {
                StartCoroutine(button.Active());
            }
        }

        private IEnumerator Inactive()
        {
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
            // Every escape closes this panel and reports it handled; no front-screen check is made
            // here.
            OnClickReturnButton();
            return true;
        }

        /// <summary>
        /// バックボタンが押されたとき
        /// </summary>
        /// <returns></returns>
        private IEnumerator SetInactive()
        {
            // emissionRatio and this object are hidden only after the close animation wait ends.
            yield return Inactive();
            emissionRatio.SetActive(false);
            gameObject.SetActive(false);
        }


    }
}
