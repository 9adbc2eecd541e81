/*
 * Draws a loading progress bar and a percentage made of digit sprites from a Progress object,
 * refreshed every frame. Setup hands over the Progress and shows the bar. Without a Progress, both
 * status labels, the upper digits and the bar stay hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Base.Util;

namespace Loading
{
    public class LoadingView : MonoBehaviour
    {
        [SerializeField]
        private GameObject progressBar;

        [SerializeField]
        private GameObject loadingStatus;

        [SerializeField]
        private GameObject downloadingStatus;

        [SerializeField]
        private Image barImage;

        [SerializeField]
        private Image[] numImages = new Image[3];

        [SerializeField]
        private Sprite[] numberSprites = new Sprite[10];

        private Progress progress;

        private float barWidth;

        private float barMin;

        private float dashTime;

        private float fallingTime;

        void Start()
        {
            // The bar's full width comes from its layout size. barMin is the sprite's own width,
            // and the bar is hidden while its width is below that.
            barWidth = barImage.rectTransform.sizeDelta.x;
            barMin = barImage.sprite.rect.size.x;
        }

        void Update()
        {
            UpdateProgress();
        }

        public void Setup(Progress progress)
        {
            this.progress = progress;
            this.progressBar.SetActive(true);
        }

        public void HideProgressBar()
        {
            this.progressBar.SetActive(false);
        }

        /// <summary>
        /// 状況を更新する。
        /// </summary>
        private void UpdateProgress()
        {
            UpdateStatus();
            UpdatePercent();
        }

        /// <summary>
        /// 状況を更新する。
        /// </summary>
        private void UpdateStatus()
        {
            if (this.progress == null)
            {
                loadingStatus.SetActive(false);
                downloadingStatus.SetActive(false);
                return;
            }

            Progress.State state = progress.GetState();

            loadingStatus.SetActive(state == Progress.State.LOADING);
            downloadingStatus.SetActive(state == Progress.State.DOWNLOADING);
        }

        /// <summary>
        /// 進捗状況を更新する。
        /// </summary>
        private void UpdatePercent()
        {
            // The hundreds digit, the tens digit and the bar are hidden first and shown again only
            // when the values below call for it.
            numImages[0].gameObject.SetActive(false);
            numImages[1].gameObject.SetActive(false);
            barImage.gameObject.SetActive(false);

            if (this.progress == null)
            {
                return;
            }

            float progress = this.progress.GetValue();
            // Abs keeps the percent non-negative for the digit lookup. For progress 0.473 the
            // percent is 47, so the hundreds digit is hidden, the tens digit shows 4 and the ones
            // digit shows 7. At 1.0 all three digits show 1, 0, 0, and the ones digit is never
            // hidden.
            int percent = (int)Mathf.Abs(progress * 100);

            numImages[0].gameObject.SetActive(percent >= 100);
            numImages[1].gameObject.SetActive(percent >= 10);
            numImages[0].sprite = numberSprites[(percent / 100) % 10];
            numImages[1].sprite = numberSprites[(percent / 10) % 10];
            numImages[2].sprite = numberSprites[percent % 10];

            float width = barWidth * progress;
            // With barWidth 400 and a sprite 20 wide, the bar appears once progress reaches 0.05.
            barImage.gameObject.SetActive(width >= barMin);

            barImage.rectTransform.SetSizeDeleta(width, float.NaN);
        }
    }
}
