/*
 * A MessageBox whose Setup initialises it and makes closing call onOkButton when one is given,
 * ignoring the close argument.
 */
using UnityEngine;
namespace Quest
{
    /// <summary>
    /// okしかないダイアログ
    /// </summary>
    public class OkEventDialog : MessageBox
    {
        /// <summary>
        /// セットアップ
        /// </summary>
        public void Setup(System.Action onOkButton)
        {
            Init();

            onClose = o =>
            {
                if(onOkButton != null)
                {
                    onOkButton();
                }
            };
        }
    }
}
