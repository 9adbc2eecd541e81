using UnityEngine;
using System.Collections.Generic;

namespace Shop
{
	/// <summary>
	/// 購入不可ダイアログ.
	/// </summary>
	public class BuyErrorDialog : MessageBox
	{
		/// <summary>
		/// エラーコード.
		/// </summary>
		public enum ErrorCode
		{
			// 注意!
			// メッセージ配列とListの順番は一致させる.
			SALE_END = 0,//.- 期間終了
			ACTIVITY_FULL = 1,
			DIAMOND_SHORTAGE = 2,
			COIN_SHORTAGE = 3,
			ITEM_SHORTAGE = 4,//.- アイテムなし
			ITEM_MAX = 5,//.- アイテム持ちすぎ
			LIMIT_CHARGE = 6,//.- 購入限度額
			PURCHASING_UNAVAILABLE = 7,
			ERROR = 8,//.- エラー

		}

		private string titleFormat;
		/// <summary>
		/// メッセージ一覧.
		/// </summary>
		[Multiline(2), SerializeField] private List<string> messages = new List<string>(9);

		void Start () 
		{
			titleFormat = string.Empty;
		}
		
		void Update ()
		{
		
		}
		
		/// <summary>
		/// メッセージを開く.
		/// </summary>
		public void Open(ErrorCode errorCode , ShopScene.Mode mode, string param = "" , System.Action<int> onClose = null)
		{
			if (mode == ShopScene.Mode.MEDAL)
			{
				titleFormat = System.String.Format("交換不可");
			}
			else
			{
				titleFormat = System.String.Format("購入不可");
			}
			
			// The messages list in the inspector needs at least nine entries, or this throws.
			string text = messages[(int)errorCode];
			// Formatted only when param is given, so texts without a placeholder are passed
			// unchanged.
			if (!string.IsNullOrEmpty(param))
			{
				text = string.Format(text, param);
			}

			if (mode == ShopScene.Mode.MEDAL)
			{
				text = text.Replace("購入", "交換");
			}

			// Replaces the caller's onClose; on close a shortage error clears the focus on the
			// matching currency button.
			onClose = new System.Action<int>
				(
				    (int o) =>
					{
						if (errorCode == ErrorCode.DIAMOND_SHORTAGE)
						{
							CommonMenuScene.SetFocusDiamondButton(false);	
						}
						if (errorCode == ErrorCode.COIN_SHORTAGE)
						{
							CommonMenuScene.SetFocusCoinButton(false);	
						}
					}
				);

			base.Open(text, titleFormat, onClose);
		}
	}
}//namespace Shop
