/*
 * A YesNoDialog for the title screen that plays its own inspector-assigned clip as the sound
 * effect when it opens.
 */
using UnityEngine;

namespace Title
{
    /// <summary>
    /// タイトル画面のOKCancel.
    /// </summary>
    public class TitleYesNoDialog : YesNoDialog
    {
        [SerializeField] private AudioClip popupSound;

        /// <summary>
        /// 開く効果音を再生
        /// </summary>
        protected override void PlayOpenSound()
        {
            SoundManager.PlaySe(popupSound);
        }
    }
}
