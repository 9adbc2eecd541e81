/*
 * Fills a quest-clear MessageBox with the cleared area, any unlock notices and the reward, then
 * makes closing the dialog call back into questController.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Data;

namespace Quest
{
    /// <summary>
    /// クエスト達成ダイアログ
    /// </summary>
    public class Congraturations : MessageBox
    {
        /// <summary>
        /// クリアした難易度
        /// </summary>
        [SerializeField]
        private Text achievementComment = null;

        /// <summary>
        /// お知らせ
        /// </summary>
        [SerializeField]
        private Text releaseComment = null;

        /// <summary>
        /// 報酬画像
        /// </summary>
        [SerializeField]
        private Image itemImage = null;

        /// <summary>
        /// 報酬名
        /// </summary>
        [SerializeField]
        private Text itemNameText = null;

        /// <summary>
        /// 報酬数
        /// </summary>
        [SerializeField]
        private Text itemNumberText = null;

        /// <summary>
        /// クエストコンポーネント
        /// </summary>
        [SerializeField]
        private QuestController questController = null;

        /// <summary>
        /// メッセージ文をセット
        /// ※delayを設定していると設定直後にはゲームオブジェクトが有効になっていないかも
        /// </summary>
        public void SetDialog(int areaId, string areaName, string difficulty,
            bool isDifficultyRelease, bool isAreaRelease, int itemId, string itemName, int itemNumber)
        {
            //クリアコメント設定
            if(string.IsNullOrEmpty(difficulty))
            {
                // The difficulty part is left out when difficulty is null or empty.
                achievementComment.text = "「" + areaName + "」をクリアしました!";
            }
            else
            {
                achievementComment.text = "「" + areaName + "」（難易度：" + difficulty + "）をクリアしました!";
            }

            //解放コメント設定
            string comment = string.Empty;
            // Notices are added in order; the difficulty line ends with a newline so the area line
            // sits below it, and with neither flag the text is empty.
            if (isDifficultyRelease)
            {
                comment += "・エリア1に新たな難易度が追加されました。\n";
            }
            if (isAreaRelease)
            {
                comment += "・次のエリアが開放されました。";
            }
            releaseComment.text = comment;

            //報酬設定
            itemImage.sprite = AssetData.GetItemIcon(itemId); 
            itemNameText.text = itemName;
            itemNumberText.text = itemNumber.ToString();

            // onClose is assigned after Init, replacing any handler from an earlier SetDialog
            // call.
            Init();

            //完了時に次のエリアが解放された演出を流す
            onClose = o => 
            {
                // The close argument is ignored; without a questController closing does nothing
                // more.
                if (questController != null)
                {
                    questController.OnClickCongraturationsOk();
                }
            };
        }
    }
}
