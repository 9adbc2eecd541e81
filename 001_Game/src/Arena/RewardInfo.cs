/*
 * Shows one reward row: an icon, a name and a count drawn with digit sprites. Equal lower and
 * upper counts show a single number; different counts show "lower ~ upper" with a wavy line
 * between them. Each number uses two digit images.
 */
namespace Arena
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 報酬情報表示
    /// </summary>
    public class RewardInfo : MonoBehaviour
    {
        [SerializeField]
        private Image rewardIcon = null;

        [SerializeField]
        private Text rewardName = null;

        [SerializeField]
        private Image wavyLineImage = null;

        /// <summary>
        /// Index 0 is the tens digit and index 1 is the ones digit; the same layout applies to
        /// upperNumImages.
        /// </summary>
        [SerializeField]
        private Image[] lowerNumImages = new Image[2];

        [SerializeField]
        private Image[] upperNumImages = new Image[2];

        /// <summary>
        /// Indexed by digit value, so it needs sprites for 0 through 9.
        /// </summary>
        [SerializeField]
        private Sprite[] numberSprites = new Sprite[10];

        /// <summary>
        /// 報酬情報を登録する
        /// </summary>
        /// <param name="isShow">報酬を表示するならtrue</param>
        /// <param name="rewardIcon">報酬アイテムのアイコン</param>
        /// <param name="rewardName">報酬アイテムの名前</param>
        /// <param name="lowerRewardCount">個数。~区切り時は下限</param>
        /// <param name="upperRewardCount">~区切り時は上限</param>
        public void Setup(bool isShow, Sprite rewardIcon, string rewardName, int lowerRewardCount, int upperRewardCount)
        {
            // A hidden row returns immediately and leaves its previous content in place.
            this.gameObject.SetActive(isShow);

            if (!isShow)
            {
                return;
            }

            // The icon object is shown in both branches; when rewardIcon is null, the sprite
            // already on the image is kept.
            if (rewardIcon != null)
            {
                this.rewardIcon.gameObject.SetActive(true);
                this.rewardIcon.sprite = rewardIcon;
            }
            else
            {
                this.rewardIcon.gameObject.SetActive(true);
            }

            this.rewardName.text = rewardName;

            // 個数やセットしてないものに規則性がないので直球NumberのSpriteを渡している
            if (lowerRewardCount == upperRewardCount)
            {
                // Single count, e.g. 3 and 3: only the lower digits show, and the upper digits and
                // the wavy line are hidden.
                this.SetItemCount(this.lowerNumImages, lowerRewardCount);
                this.upperNumImages[0].gameObject.SetActive(false);
                this.upperNumImages[1].gameObject.SetActive(false);
                this.wavyLineImage.gameObject.SetActive(false);
            }
            else
            {
                // Range, e.g. 1 and 12: the lower number shows "1", then the wavy line, then the
                // upper number shows "12".
                this.SetItemCount(this.lowerNumImages, lowerRewardCount);
                this.SetItemCount(this.upperNumImages, upperRewardCount);
                this.wavyLineImage.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// アイテムカウント数設定する
        /// </summary>
        /// <param name="numImages">数字のイメージ</param>
        /// <param name="num">数字</param>
        private void SetItemCount(Image[] numImages, int num)
        {
            // The tens image shows only from 10 upward; the ones image always shows.
            numImages[0].gameObject.SetActive(num >= 10);
            numImages[1].gameObject.SetActive(true);

            // Tens digit is (num/10)%10 and ones is num%10. For example, 47 gives 4 and 7, and 5
            // gives a hidden tens image and 5. From 100 upward the higher digits are dropped, so
            // 123 shows 2 and 3.
            numImages[0].sprite = this.numberSprites[(num / 10) % 10];
            numImages[1].sprite = this.numberSprites[num % 10];
        }
    }
}
