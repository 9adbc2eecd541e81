/*
 * Shows a fixed inspector message followed by a line supplied by the caller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
    /// <summary>
    /// 戦わないと行けないスポットがある状態で次のエリアに行こうとしたダイアログ
    /// </summary>
    public class ImpossibleStartDialog : MonoBehaviour
    {
        /// <summary>
        /// メッセージ原文
        /// </summary>
        [SerializeField]
        [Multiline]
        private string message = null;

        /// <summary>
        /// メッセージテキスト
        /// </summary>
        [SerializeField]
        private Text messageText = null;

        /// <summary>
        /// セットアップ
        /// </summary>
        public void Setup(string message)
        {
            // Each call replaces the whole text, so earlier supplied messages are not kept.
            messageText.text = this.message + "\n" + message;
        }
    }
}
