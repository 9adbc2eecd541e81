/*
 * Confirmation step for an entered birthday. It hides the entry dialog and shows the formatted
 * date. Yes hands the date to the entry dialog for registration; No shows the entry dialog again.
 */
using UnityEngine;

namespace Shop
{
	/// <summary>
	/// 生年月日入力確認ダイアログ.
	/// </summary>
	public class AgeInputConfirmDialog : YesNoDialog
	{
		/// <summary>
		/// 生年月日入力ダイアログ.
		/// </summary>
		[SerializeField] private AgeVerifyDialog ageVerifyDialog;
		/// <summary>
		/// ショップ.
		/// </summary>
		[SerializeField] private ShopScene shopScene;

		/// <summary>
		/// メッセージを開く.
		/// </summary>
		public void Open(string confirmMessageFormat, string year, string month, string day, System.Action<int> onClose = null)
		{
			ageVerifyDialog.gameObject.SetActive(false);

			onClose = 
			(
				(int o) => 
				{
					if (o == 1) 
					{
						// Sent as year-month-day, e.g. "1990-05-12".
						ageVerifyDialog.SetBirthday(string.Format("{0}-{1}-{2}", year, month, day));
					}
					else {
						ageVerifyDialog.gameObject.SetActive(true);	
					}
				}
			);

			base.Open(string.Format(confirmMessageFormat,year,month,day), string.Empty, onClose);
		}
	}
}//namespace Shop
