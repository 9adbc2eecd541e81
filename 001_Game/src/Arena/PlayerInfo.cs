/*
 * Shows one player's name, rank and trophy count on the wait screen. Setup fills all three texts
 * with "-"; SetPlayer writes the real values and shows a rank of zero or below as "-".
 */
namespace Arena
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// プレイヤー待機画面でのプレイヤー情報の部品
    /// </summary>
    public class PlayerInfo : MonoBehaviour
    {
        /// <summary>
        /// プレイヤー名
        /// </summary>
        [SerializeField]
        private Text nameText = null;

        /// <summary>
        /// プレイヤーのランク数字
        /// </summary>
        [SerializeField]
        private Text rankText = null;

        /// <summary>
        /// プレイヤーのトロフィー数字
        /// </summary>
        [SerializeField]
        private Text trophyCountText = null;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Setup()
        {
            // None of the three Text fields is null-checked.
            this.nameText.text = "-";
            this.rankText.text = "-";
            this.trophyCountText.text = "-";
        }

        /// <summary>
        /// プレイヤー名とランクをセットする
        /// </summary>
        /// <param name="playerName">プレイヤー名</param>
        /// <param name="rank">ランク数字</param>
        /// <param name="trophyCount">トロフィー数字</param>
        public void SetPlayer(string playerName, int rank, string trophyCount, bool isTrophyRed)
        {
            this.nameText.text = playerName;

            // For example, rank 12 shows "12", while 0 or -3 shows "-".
            if (rank > 0)
            {
                this.rankText.text = rank.ToString();
            }
            else
            {
                this.rankText.text = "-";
            }

            // The trophy string is shown exactly as passed in.
            this.trophyCountText.text = trophyCount;

            // Only turns the text red. Nothing here sets the color back, so later Setup or
            // SetPlayer calls with false leave it red.
            if (isTrophyRed)
            {
                this.trophyCountText.color = Color.red;
            }
        }
    }
}
