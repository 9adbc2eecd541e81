using UnityEngine;

namespace Title
{
	/// <summary>
	/// タイトル画面のメッセージ.
	/// </summary>
	public class TitleMessageBox : MessageBox
	{
		[SerializeField] private AudioClip popupSound;

		/// <summary>
		/// 開く時の効果音を再生.
		/// </summary>
		protected override void PlayOpenSound()
		{
			// Plays this dialog's own sound when it opens.
			SoundManager.PlaySe(popupSound);
		}
	}
}
