/*
 * Shows one of three prepared message texts on a dialog and hides itself when closed. setUp first
 * deactivates all three texts and then activates only the one chosen by type 0, 1 or 2; any other
 * value leaves all three hidden. OnClickClose plays the cancel sound and deactivates the dialog's
 * own GameObject.
 */
using Game.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Replay
{
    /// <summary>
    /// ニコニコ生放送終了の案内用ダイアログ
    /// </summary>
    class NicoNicoLiveEndDialog : MonoBehaviour
    {

        /// <summary>
        /// 審査用詳細文言
        /// </summary>
        [SerializeField]
        Text DetailText;

        /// <summary>
        /// 6月1日までの本配信用
        /// </summary>
        [SerializeField]
        Text NormalText;

        /// <summary>
        /// 6月1日以降のプレミア用
        /// </summary>
        [SerializeField]
        Text PremiereText;

        /// <summary>
        /// 画面を初期化します。
        /// </summary>
        /// <param name="type">表示文言タイプ</param>
        public void setUp(int type)
        {
            // Clearing all three first keeps at most one text visible across repeated setUp calls.
            DetailText.gameObject.SetActive(false);
            NormalText.gameObject.SetActive(false);
            PremiereText.gameObject.SetActive(false);

            switch (type)
            {
                //審査用
                case 0:
                    DetailText.gameObject.SetActive(true);
                    break;

                //6月1日以前
                case 1:
                    NormalText.gameObject.SetActive(true);
                    break;

                //6月1日以降
                case 2:
                    PremiereText.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// X押下時の処理です。
        /// </summary>
        public void OnClickClose()
        {
            // Only deactivates this object; no other state is reset.
            SoundPlayer.PlaySe(SoundConstants.SE_BUTTON_CANCEL, false);
            this.gameObject.SetActive(false);
        }
    }
}
