/*
 * One cell in the shop list. Setup copies an item record into the icon, name, price, count and
 * attribute widgets; in full mode it also sets the new mark, a blocking message and a balloon.
 * Update refreshes two timers each frame: a sold-out countdown that re-enables the cell when it
 * ends, and a balloon countdown to the next midnight or to the item's end. Clicking the cell buys
 * through the shop screen; clicking the icon opens details. Simple mode, used by the purchase
 * confirm dialog, skips the new mark, the message and the balloon.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Game.Core;
using Game.Core.Net;
using Game.Core.Data;
using Base.Util;

namespace Shop
{
	/// <summary>
	/// ショップアイテム.
	/// </summary>
	public class ShopItem : MonoBehaviour
	{
		/// <summary>
		/// ショップ.
		/// </summary>
		[SerializeField] private ShopScene shopScene;

		/// <summary>
		/// ショップスクリーン.
		/// </summary>
		[SerializeField] private ShopScreen shopScreen;

		/// <summary>
		/// ショップアイテムリスト.
		/// </summary>
		[SerializeField] private ShopItemList shopItemList;

		/// <summary>
		/// アイコン.
		/// </summary>
		[SerializeField] private Image iconImage;

		/// <summary>
		/// 名前.
		/// </summary>
		[SerializeField] private Text nameText;

		/// <summary>
		/// 名前の背景画像.
		/// </summary>
		[SerializeField] private Image nameBgImage;

		/// <summary>
		/// ニューイメージ.
		/// </summary>
		[SerializeField] private Image newImage;

		/// <summary>
		/// 値段の通貨アイコン.
		/// </summary>
		[SerializeField] private Image priceIcon;

		/// <summary>
		/// 値段のテキスト.
		/// </summary>
		[SerializeField] private Text priceText;

		/// <summary>
		/// 個数のテキスト.
		/// </summary>
		[SerializeField] private Text priceNumText;

		/// <summary>
		/// 吹き出し.
		/// </summary>
		[SerializeField] private GameObject balloon;

		/// <summary>
		/// 吹き出しのテキスト.
		/// </summary>
		[SerializeField] private Text balloonText;

		/// <summary>
		/// メッセージ(売り切れ)
		/// </summary>
		[SerializeField] private GameObject message;

		/// <summary>
		/// メッセージテキスト.
		/// </summary>
		[SerializeField] private Text messageText;

		/// <summary>
		/// 属性.
		/// </summary>
		[SerializeField] private Farm.CharacterAttibute attribute;

		/// <summary>
		/// ボタン.
		/// </summary>
		[SerializeField] private UnityEngine.UI.Button button;

		/// <summary>
		/// データ.
		/// </summary>
		private ShopListResponse.ShopItemData data;


		/// <summary>
		/// ランダムアイテムの場合の吹き出し.
		/// </summary>
		private bool isRandomItem;

		/// <summary>
		/// 期間限定レア度の場合の吹き出し.
		/// </summary>
		private bool isLimitedItem;

		/// <summary>
		/// ショップの売り切れ.
		/// </summary>
		private bool isSoldOut;

		void Start () 
		{
		
		}
		
		void Update ()
		{
			UpdateMessage();
			UpdateBalloon();
		}

		/// <summary>
		/// シンプル表示用のセット.
		/// </summary>
		public void Setup(ShopListResponse.ShopItemData data, bool isSimple = false)
		{
			this.data = data;

			iconImage.sprite = AssetData.GetShopItemIcon(data.image_path);
			nameText.text = data.name;

			nameBgImage.color = shopItemList.GetItemColor(data.kind);

			SetPrice();
			SetNum(StringUtil.ToInt(data.count));

			SetAttribute();

			// Simple mode leaves the message and button state untouched.
			if (isSimple)
			{
				newImage.gameObject.SetActive(false);
				balloon.SetActive(false);
			}
			else {
				newImage.gameObject.SetActive(IsFirstView(data.start_on));
				
				SetMessge();
				SetBalloon();
			}
		}

		/// <summary>
		/// 初めての閲覧.
		/// </summary>
		private bool IsFirstView(string start_on)
		{
			DateTime? startTime = ServerDateTime.ToDateTime(start_on);
			DateTime lastShowTime = shopItemList.GetLastShowTime();

			// The item is new when its start time is after the list's last show time; an
			// unparsable start gives false.
			return startTime.HasValue ? (startTime.GetValueOrDefault() > lastShowTime) : false;
		}

		/// <summary>
		/// 値段をセットする.
		/// </summary>
		private void SetPrice()
		{
			// Price type "1" is a cash price shown with a yen sign. Any other type shows an item
			// icon and an item count.
			bool isCashPrice = data.price_type == "1";

			priceIcon.gameObject.SetActive(!isCashPrice);

			if (isCashPrice)
			{
				priceText.text = string.Format("￥{0:#,0}", StringUtil.ToInt(data.price));
			}
			else
			{
				int itemId = StringUtil.ToInt(data.price_item_id);
				priceIcon.sprite = AssetData.GetItemIcon(itemId);
				priceText.text = string.Format("{0:#,0}", StringUtil.ToInt(data.price_item_num));
			}
		}

		/// <summary>
		/// 個数をセットする.
		/// </summary>
		private void SetNum(int count)
		{
			string text = string.Empty;
			int limitNum = StringUtil.ToInt(data.limit_num);
			// A negative limit shows the bundle amount data1_num. Otherwise the remaining
			// purchases are shown; e.g. limit 3 with 1 bought shows 残り and 2 through the kind's
			// format.
			if (limitNum < 0)
			{
				text = string.Format(shopItemList.GetItemNumFormat(data.kind), data.data1_num);
			}
			else
			{
				if (count < 0) count = 0;

				int restCount = limitNum - count;

				text = "残り" + string.Format(shopItemList.GetItemNumFormat(data.kind), restCount);
			}
			priceNumText.text = text;
		}

		/// <summary>
		/// メッセージをセットする.
		/// </summary>
		private void SetMessge()
		{
			// Starts from a cleared, clickable state before checking the two blocking cases.
			SetMessgeText(null);

			isSoldOut = false;

			int count = StringUtil.ToInt(data.count);
			int limitNum = StringUtil.ToInt(data.limit_num);
			int span = StringUtil.ToInt(data.limit_span);
			// Sold out only when a limit and a reset span in hours both exist and the count has
			// reached the limit. A missing purchase time leaves the cell clickable.
			if (limitNum > 0 && span > 0 && count >= limitNum)
			{
				DateTime? buyDateTime = ServerDateTime.ToDateTime(data.buy_datetime);
				if (!buyDateTime.HasValue)
				{
					return;
				}
				// Time left until purchase time plus span hours. E.g. bought at 10:00 with span
				// 24, at 15:00 the same day this shows 19時間0分.
				var ts = buyDateTime.Value.AddHours(span) - ServerDateTime.Now;
				SetMessgeText(string.Format(shopItemList.GetMessageFormat(ShopItemList.MessageCode.SOLD_OUT), GetSpanString(ts)));
				isSoldOut = true;
				return;
			}
			
			// ステージクリア済みチェック
			if (StringUtil.ToInt(data.stage_id) > 0 && data.stage_clear != "1")
			{
				SetMessgeText(string.Format(shopItemList.GetMessageFormat(ShopItemList.MessageCode.STAGE_CLEAR), data.stage_name));
				return;
			}
		}

		/// <summary>
		/// メッセージのテキストをセットする.
		/// </summary>
		private void SetMessgeText(string text)
		{
			// Any text shows the message and disables the button; null or empty text hides it and
			// enables the button.
			bool isActive = !string.IsNullOrEmpty(text);
			message.SetActive(isActive);

			if (isActive) 
			{
				messageText.text = text;
			}

			button.interactable = !isActive;
		}

		/// <summary>
		/// 売り切れの更新を行う.
		/// </summary>
		private void UpdateMessage()
		{
			// 売り切れの場合のみ更新する
			if (!isSoldOut)
			{
				return;
			}

			int span = StringUtil.ToInt(data.limit_span);
			DateTime? buyDateTime = ServerDateTime.ToDateTime(data.buy_datetime);
			
			// Uses the purchase time that SetMessge had already found parseable before it set
			// isSoldOut.
			var ts = buyDateTime.Value.AddHours(span) - ServerDateTime.Now;

			// Once the span has passed, the message clears and the count shown is one lower; e.g.
			// limit 3 with 3 bought now shows 残り1.
			if (ts < TimeSpan.Zero)
			{
				isSoldOut = false;
				SetMessgeText(null);
				SetNum(StringUtil.ToInt(data.count) - 1);
			}
			else {
				SetMessgeText(string.Format(shopItemList.GetMessageFormat(ShopItemList.MessageCode.SOLD_OUT), GetSpanString(ts)));
			}
		}

		/// <summary>
		/// 吹き出しをセットする.
		/// </summary>
		private void SetBalloon()
		{
			int randomId = StringUtil.ToInt(data.random_id);
			DateTime endTime = ServerDateTime.ToDateTime(data.end_on).Value;

			balloon.SetActive(true);

			isRandomItem = false;
			isLimitedItem = false;

			// Precedence: random items get a countdown to midnight, then items ending before 2050
			// get a countdown to their end, then any content text is shown as it is. With none of
			// these, the balloon hides.
			if (randomId > 0)
			{
				isRandomItem = true;
			}
			else if (endTime.Year < 2050)
			{
				isLimitedItem = true;
			}
			else if(!string.IsNullOrEmpty(data.content))
			{
				balloonText.text = data.content;
			}
			else {
				balloon.SetActive(false);
			}
		}

		/// <summary>
		/// 吹き出しの更新を行う.
		/// </summary>
		private void UpdateBalloon()
		{
			// Nothing updates while the balloon is hidden.
			if (!balloon.activeInHierarchy)
			{
				return;
			}

			DateTime now = ServerDateTime.Now;

			// ランダム.
			if (isRandomItem)
			{
				// Midnight at the start of the next day; e.g. at 22:30 the balloon reads あと1時間30分.
				DateTime tomorrow = now.AddDays(1);
				DateTime date = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day);
				balloonText.text = GetLastPlayString(date - now);
			}

			// 期間限定.
			if (isLimitedItem)
			{
				DateTime endTime = ServerDateTime.ToDateTime(data.end_on).Value;
				balloonText.text = GetLastPlayString(endTime - now);
			}
		}

		/// <summary>
		/// 残り時間文字列を取得する.
		/// </summary>
		private string GetLastPlayString(TimeSpan span)
		{
			return string.Format("あと{0}", GetSpanString(span));
		}

		/// <summary>
		/// 時間差分文字列を取得する.
		/// </summary>
		private string GetSpanString(TimeSpan span)
		{
			int minutes = span.Minutes;
			double hour = span.TotalHours;
			double day = span.TotalDays;

			// Under an hour shows minutes: at least 1 when the minute part is 0, and 0 when it is
			// negative. Under a day shows whole hours and minutes, e.g. 2h05m gives 2時間5分.
			// Anything longer shows whole days, e.g. 3.5 days gives 3日.
			if (hour < 1)
			{
				// 1分があったとき0表示にならないように補正.
				if (minutes == 0)
				{
					minutes = 1;
				}
				if (minutes < 0)
				{
					minutes = 0;
				}
				return string.Format("{0}分", minutes);
			}
			else if (day < 1)
			{
				return string.Format("{0}時間{1}分", (int)hour, minutes);
			}
			else {
				return string.Format("{0}日", (int)day);
			}
		}

		/// <summary>
		/// attributeをセットをする.
		/// </summary>
		private void SetAttribute()
		{
			int type = StringUtil.ToInt(data.kind);
			// Only character items show the attribute widget, filled from the shop scene's
			// character data for data1_id.
			bool isCharacter = type == ShopMaster.TYPE_CHARACTER;

			attribute.gameObject.SetActive(isCharacter);

			if (isCharacter)
			{
				int type1Id = StringUtil.ToInt(data.data1_id);
				attribute.Setup(shopScene.GetCharacterData(type1Id));
			}
		}

		/// <summary>
		/// 押されたとき.
		/// </summary>
		public void OnClick()
		{
			// Both click handlers pass the record stored by the last Setup.
			shopScreen.Buy(data);
		}

		/// <summary>
		/// アイコンが押されたとき.
		/// </summary>
		public void OnClickDetail()
		{
			shopScreen.OpenDetail(data);
		}
	}
}//namespace Shop
