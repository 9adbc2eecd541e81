/*
 * Shows a dialog about a friend gift: the gift that was received, the item sent back in thanks,
 * and an optional bonus item. The caller fills a FRIEND_GIFT_DIALOG_PARAM and passes it to Setup.
 * Setup writes fixed title texts, "name×count" labels and icon sprites looked up by item ID
 * through AssetData. It shows or hides the bonus frame, then calls the base Init last.
 */
using Game.Core.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
	public class GiftDialog : MessageBox
	{

		/// <summary>
		/// Fixed title strings, written into the two title labels on every Setup call.
		/// </summary>
		private static readonly string SEND_GIFT_TITLE	= "フレンドに贈られたギフト:";
		private static readonly string GET_GIFT_TITLE	= "ギフトのお礼のアイテム:";

		[SerializeField]
		private Text		sendGiftTitle;              // 「フレンドに贈られたギフト」文言
		[SerializeField]
		private Text		getGiftTitle;               // 「ギフトのお礼」文言
		[SerializeField]
		private Text		sendGiftName;               // 受け取ったギフトの名前
		[SerializeField]
		private Text		getGiftName;                // 送り返したギフトの名前
		[SerializeField]
		private GameObject	FllowBonusFrame;            // ボーナスがついているかどうか
		[SerializeField]
		private Text		getBonusName;               // ボーナスで贈られたアイテムの名前

		[SerializeField]
		private GameObject	SendItemParent;             // 贈られたアイテムカード
		[SerializeField]
		private GameObject	GetItemParent;              // お返しのアイテムカード
		[SerializeField]
		private GameObject	BonusItemParent;            // ボーナスアイテムカード

		[SerializeField]
		private Image		SendItemIcon;				// 送られたアイテムのアイコン
		[SerializeField]
		private Image		GetItemIcon;				// 受け取ったアイテムのアイコン
		[SerializeField]
		private Image		BonusItemIcon;				// ボーナスアイテムのアイコン


		/// <summary>
		/// Plain data holder read only by Setup. Its constructor leaves every ID and count at zero,
		/// every name empty and the bonus off, so a param with no fields set shows labels of just
		/// "×0".
		/// </summary>
		public class FRIEND_GIFT_DIALOG_PARAM
		{
			public int		iSendItemID;
			public string	stSendItemName;
			public int		iSendItemNum;
			
			public int		iGetItemID;
			public string	stGetItemName;
			public int		iGetItemNum;

			/// <summary>
			/// When false, Setup hides the bonus frame and ignores the bonus ID, name and count.
			/// </summary>
			public bool		bFllowBonus;

			public int		iBonusItemID;
			public string	stBonusItemName;
			public int		iBonusNum;

			public FRIEND_GIFT_DIALOG_PARAM()
			{
				// デフォルト初期化
				iSendItemID		= 0;
				iSendItemNum	= 0;
				stSendItemName	= string.Empty;

				iGetItemID		= 0;
				iGetItemNum		= 0;
				stGetItemName	= string.Empty;

				bFllowBonus		= false;

				iBonusItemID	= 0;
				iBonusNum		= 0;
				stBonusItemName	= string.Empty;
			}
		}
		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}

		// 初期設定
		public void		Setup(FRIEND_GIFT_DIALOG_PARAM param)
		{
			// 文言
			this.sendGiftTitle.text	= SEND_GIFT_TITLE;
			this.getGiftTitle.text	= GET_GIFT_TITLE;

			// 名前
			this.sendGiftName.text	= param.stSendItemName + "×" + param.iSendItemNum;
			this.getGiftName.text	= param.stGetItemName + "×" + param.iGetItemNum;

			// ボーナス関係
			if( param.bFllowBonus )
			{
				// ボーナスあり
				this.FllowBonusFrame.SetActive( true );

				// The bonus label and icon are only refreshed when the bonus is shown. When it is
				// hidden, the values from an earlier Setup stay on the inactive objects.
				this.getBonusName.text = param.stBonusItemName + "×" + param.iBonusNum;

				// ボーナスアイテムのアイコンを取得
				this.BonusItemIcon.sprite	= AssetData.GetItemIcon( param.iBonusItemID );
			}
			else
			{
				// ボーナスなし
				this.FllowBonusFrame.SetActive( false );
			}

			// The send and get icons are looked up by item ID on every call, whether or not a
			// bonus is present.
			this.SendItemIcon.sprite	= AssetData.GetItemIcon( param.iSendItemID );
			this.GetItemIcon.sprite		= AssetData.GetItemIcon( param.iGetItemID );


			// Init is called only after all labels, sprites and the bonus frame are set.
			Init();
		}
	}
}
