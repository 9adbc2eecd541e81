/*
 * Yes/no confirmation before buying or exchanging a shop item. Open picks the title and question
 * from the shop mode, puts the item name into the question, and shows the item in one of two icon
 * slots.
 */
using UnityEngine;
using Game.Core.Net;

namespace Shop
{
	/// <summary>
	/// 購入確認ダイアログ.
	/// </summary>
	public class BuyConfirmDialog : YesNoDialog
	{
		/// <summary>
		/// ショップアイテム.
		/// </summary>
		[SerializeField] private ShopItem itemIcon;
		[SerializeField] private ShopItem vipItemIcon;

		/// <summary>
		/// 確認文章フォーマット.
		/// </summary>
		private string messageFormat;
		private string titleFormat;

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
		public void Open(ShopListResponse.ShopItemData data, ShopScene.Mode mode , System.Action<int> onClose = null)
		{
			if (string.IsNullOrEmpty(messageFormat))
			{
				messageFormat = GetMessage();
			}

			if (mode == ShopScene.Mode.MEDAL)
			{
				titleFormat = "交換確認";
				messageFormat = "{0}に交換しますか？";
			}
			else
			{
				titleFormat = System.String.Format("購入確認");
				messageFormat = "{0}を購入しますか？";
			}

			SetIcon(data);
			base.Open(string.Format(messageFormat, data.name), titleFormat, onClose);
		}

		// 選んだ商品のタイプでアイコンを変更.
		private void SetIcon(ShopListResponse.ShopItemData data)
		{
			// Login-bonus and pack kinds use the second slot. Kind is a string, so the constants
			// are compared as text. Only the chosen slot is activated and set up in simple mode.
			bool isResideIcon = data.kind == ShopMaster.TYPE_LOGIN_BONUS.ToString() || data.kind == ShopMaster.TYPE_PACK.ToString();

			itemIcon.gameObject.SetActive(!isResideIcon);
			vipItemIcon.gameObject.SetActive(isResideIcon);
				
			if(!isResideIcon){
				itemIcon.Setup(data, true);
			}else{
				vipItemIcon.Setup(data, true);
			}
		}
	}
}//namespace Shop
