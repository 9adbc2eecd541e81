/*
 * Error dialog whose close plays the sound, hides the box and reports 0 to onClose, without the
 * base class's reactivation of the background scene.
 */
using UnityEngine;

namespace Game.Core.Ui
{
    /// <summary>
    /// システム系ダイアログ
    /// </summary>
    public class SystemErrorDialog : MessageBox
    {
        /// <summary>
        /// 閉じるボタン
        /// </summary>
        public override void OnClickClose()
        {
            this.StartCoroutine(this.CloseRoutine(() =>
            {
                // 閉じる音を鳴らす
                this.PlayOpenSound();

                gameObject.SetActive(false);
                if (this.onClose != null) this.onClose(0);
            }));
        }

    }
}
