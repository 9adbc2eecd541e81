/*
 * Builds the shop's item carousel and keeps its arrows and page lamps in step with scrolling.
 * Setup is a coroutine that runs in order: it reads the mode's stored last-visit time, then
 * overwrites it with the current server time. It filters the server items by sale window and
 * purchase limit, sorts them, creates one view per item and recenters the scroll panel. Last, it
 * adds one lamp per item. Afterwards Update drives the arrows and OnCenterChanged drives the
 * lamps. The fields lastCenter, page and mode survive between Setup calls, so a refresh can keep
 * its position.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Base.Util;

using Game.Core.Net;


namespace Shop {
	public class ShopItemList : MonoBehaviour {

		/// <summary>
		/// Each value is an index into messages, read by GetMessageFormat, so the inspector list
		/// must follow this order.
		/// </summary>
		public enum MessageCode {
			SOLD_OUT = 0,
			SOLD_OUT_BONUS = 1,
			STAGE_CLEAR = 2,
		}

		#region MEMBERS
		[SerializeField]
		private ShopScene shopScene;
		[SerializeField]
		private ScrollSnapAndLoop itemListPanel;
		[SerializeField]
		private GameObject itemPrefab;
		[SerializeField]
		private GameObject vipItemPrefab;
		[SerializeField]
		private GameObject leftArrow;
		[SerializeField]
		private GameObject rightArrow;
		[SerializeField]
		private RectTransform pager;
		[SerializeField]
		private Sprite[] lampSprites = new Sprite[2];
		[SerializeField]
		private GameObject lampPrefab;
		[SerializeField]
		private GameObject lampGoup;
		[SerializeField]
		private RectTransform viewPort;
		public RectTransform content;

		[SerializeField]
		private List<Color> typeColors = new List<Color>(10);
		[SerializeField]
		private List<string> typeNumFormat = new List<string>(10);
		[SerializeField, Multiline(2)]
		private List<string> messages = new List<string>();

		/// <summary>
		/// Null until the first Setup; after that it holds the filtered, sorted items, possibly an
		/// empty array.
		/// </summary>
		private Game.Core.Net.ShopListResponse.ShopItemData[] items;
		private DateTime lastShowTime;
		/// <summary>
		/// -1 means no center has been recorded yet. OnCenterChanged updates it, and SetupItemList
		/// reuses it when savePosition is set.
		/// </summary>
		private int lastCenter = -1;
		private ShopScene.Mode mode;
		private bool isNewMode;
		private bool horizontal;
		/// <summary>
		/// Content x positions at the two scroll ends, computed after layout in SetupItemList and
		/// read by UpdateArrow.
		/// </summary>
		private float leftEnd;
		private float rightEnd;
		private bool savePosition;
		private int page;
		
		private List<Image> lamps = new List<Image>();
		#endregion
		
		#region UNITY_CALLBACK
		private void Update() {
			UpdateArrow();
		}
		#endregion

		#region PUBLIC_METHOD
		public IEnumerator Setup(ShopListResponse.ShopItemData[] data, bool savePosition = false) {

			ShopScene.Mode currentMode = ShopScene.GetCurrentMode();
			// Compares against the mode from the previous Setup. A change resets the lamp page and
			// is passed to Refresh.
			this.isNewMode = (mode != currentMode);
			mode = currentMode;
			this.horizontal = false;
			this.savePosition = savePosition;

			// The stored time must be read before SaveLastShowTime overwrites it, so
			// GetLastShowTime returns the previous visit's time. Null data leaves the stored time
			// untouched.
			SetLastShowTime();
			if (data != null) {
				SaveLastShowTime();
			}

			this.items = ExtractItems(data);
			SortItems();

			yield return StartCoroutine(SetupItemList());
			yield return StartCoroutine(SetupLamp());
		}

		/// <summary>
		/// Keeps only items whose start_on to end_on window contains now. Other kinds are dropped
		/// only when limit is above 0, span is 0 and count has reached limit: limit 3, span 0,
		/// count 3 drops the item, while span 1 keeps it. Login bonus items are dropped whenever
		/// count is at least limit, whatever span is. Both dates are read through Value, so a null
		/// conversion throws InvalidOperationException.
		/// </summary>
		private ShopListResponse.ShopItemData[] ExtractItems(ShopListResponse.ShopItemData[] data) {
			List<ShopListResponse.ShopItemData> itemList = new List<ShopListResponse.ShopItemData>();

			if (data != null) {
				DateTime now = ServerDateTime.Now;
				foreach (ShopListResponse.ShopItemData item in data) {
					DateTime startOn = ServerDateTime.ToDateTime(item.start_on).Value;
					DateTime endOn = ServerDateTime.ToDateTime(item.end_on).Value;
					if (startOn > now || endOn < now) continue;
					int count = StringUtil.ToInt(item.count);
					int limit = StringUtil.ToInt(item.limit_num);
					int span = StringUtil.ToInt(item.limit_span);
					if (StringUtil.ToInt(item.kind) != ShopMaster.TYPE_LOGIN_BONUS && limit > 0 && span == 0 && count >= limit) continue;
					if (StringUtil.ToInt(item.kind) == ShopMaster.TYPE_LOGIN_BONUS && count >= limit) continue;
					itemList.Add(item);
				}
			}

			return itemList.ToArray();
		}

		/// <summary>
		/// Sorts by sort in descending order, so 5 comes before 2. Equal sort values are ordered by
		/// id ascending.
		/// </summary>
		private void SortItems() {
			if (items == null || items.Length == 0) return;
			Array.Sort(items, delegate (ShopListResponse.ShopItemData a, ShopListResponse.ShopItemData b) {
				int result = StringUtil.ToInt(b.sort).CompareTo(StringUtil.ToInt(a.sort));
				if (result != 0) return result;
				return a.id.CompareTo(b.id);
			});
		}

		private void SetLastShowTime() {
			long lastShowTime = 0;
			ShopScene.Mode mode = shopScene.GetMode();
			if (mode == ShopScene.Mode.DIAMOND) lastShowTime = SaveData.GetInstance().lastShowDiamondShopTime;
			if (mode == ShopScene.Mode.VIP) lastShowTime = SaveData.GetInstance().lastShowVipShopTime;
			if (mode == ShopScene.Mode.DEPART) lastShowTime = SaveData.GetInstance().lastShowDepartShopTime;
			if (mode == ShopScene.Mode.MEDAL) lastShowTime = SaveData.GetInstance().lastShowMedalShopTime;
			if (mode == ShopScene.Mode.COIN) lastShowTime = SaveData.GetInstance().lastShowCoinShopTime;

			this.lastShowTime = TimeUtil.GetDateTime(lastShowTime);
		}
		public DateTime GetLastShowTime() {
			return lastShowTime;
		}
		private void SaveLastShowTime() {
			long now = TimeUtil.GetUnixTime(ServerDateTime.Now);
			ShopScene.Mode mode = shopScene.GetMode();
			if (mode == ShopScene.Mode.DIAMOND) SaveData.GetInstance().lastShowDiamondShopTime = now;
			if (mode == ShopScene.Mode.VIP) SaveData.GetInstance().lastShowVipShopTime = now;
			if (mode == ShopScene.Mode.DEPART) SaveData.GetInstance().lastShowDepartShopTime = now;
			if (mode == ShopScene.Mode.MEDAL) SaveData.GetInstance().lastShowMedalShopTime = now;
			if (mode == ShopScene.Mode.COIN) SaveData.GetInstance().lastShowCoinShopTime = now;
			SaveData.GetInstance().Save();
		}

		public void OnCenterChanged(int index) {
			lastCenter = index;
			SetLightLamp(index);
		}

		public string GetMessageFormat(MessageCode code) {
			return messages[(int)code];
		}

		public void OnClickLeft() {
			itemListPanel.Move(1);
		}
		public void OnClickRight() {
			itemListPanel.Move(-1);
		}
		#endregion

		#region PRIVATE_METHOD
		/// <summary>
		/// Inactive children, such as a template kept in content, are skipped and survive.
		/// </summary>
		private void InitItemList() {
			foreach (RectTransform child in content) {
				if (!child.gameObject.activeSelf) continue;
				Destroy(child.gameObject);
			}
			itemListPanel.Init();

			leftArrow.SetActive(false);
			rightArrow.SetActive(false);
		}

		private IEnumerator SetupItemList() {
			InitItemList();

			// Without an items array the list stays empty and both arrows stay hidden.
			if (items == null) yield break;

			ScrollRect scrollRect = itemListPanel.GetComponent<ScrollRect>();

			yield return new WaitForEndOfFrame();

			//商品リストを生成
			foreach (ShopListResponse.ShopItemData item in items) {
				ShopItem shopItem = Utility.CreateGameObject<ShopItem>(GetItemPrefab(item.kind), content);
				shopItem.Setup(item, false);
			}

			yield return new WaitForEndOfFrame();

			//アイテムを並び替える
			itemListPanel.Refresh(isNewMode);
			yield return null;
			scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
			yield return new WaitForEndOfFrame();

			//順番の調整
			if (items.Length > 2) {
				// The saved center is discarded when there is none, when position keeping is off,
				// or when content fits in the viewport. The center then falls on item 0 if that
				// item uses the big prefab, otherwise on item 1.
				if (lastCenter < 0 || !this.savePosition || content.sizeDelta.x <= viewPort.sizeDelta.x) {
					lastCenter = IsBigIcon(items[0].kind) ? 0 : 1;
				}
				itemListPanel.SetCenter(lastCenter);
			}

			horizontal = scrollRect.horizontal;
			// With a 1000-wide viewport and 3000-wide content, w is -1000, so leftEnd is 1000 and
			// rightEnd is -1000.
			float w = (viewPort.sizeDelta.x - content.sizeDelta.x) / 2;
			leftEnd = -w;
			rightEnd = w;
		}

		private GameObject GetItemPrefab(string kind) {
			return IsBigIcon(kind) ? vipItemPrefab : itemPrefab;
		}

		private bool IsBigIcon(string kind) {
			return kind == ShopMaster.TYPE_LOGIN_BONUS.ToString() || kind == ShopMaster.TYPE_PACK.ToString();
		}
		#endregion

		#region COLOR
		public Color GetItemColor(string kind) {

			// Kind 0 maps to TYPE_ETC. The list index is the kind minus one, so kind 3 reads
			// typeColors[2], and a kind past the list's size throws.
			int index = StringUtil.ToInt(kind);
			if (index == 0) index = ShopMaster.TYPE_ETC;
			return typeColors[index - 1];
		}
		public string GetItemNumFormat(string kind) {
			int index = StringUtil.ToInt(kind);
			if (index == 0) index = ShopMaster.TYPE_ETC;
			return typeNumFormat[index - 1];
		}
		#endregion

		#region ARROW
		private void UpdateArrow() {
			if (!horizontal) return;

			if (itemListPanel.IsDragOrIsSnapping()) {
				leftArrow.SetActive(false);
				rightArrow.SetActive(false);
				return;
			}

			//過ぎる可能性の高いほうだけを表示にする
			leftArrow.SetActive(content.localPosition.x < leftEnd - 180);
			rightArrow.SetActive(content.localPosition.x > rightEnd + 180);
		}
		#endregion

		#region LAMP
		private void InitLamp() {
			foreach (RectTransform child in lampGoup.transform) {
				if (!child.gameObject.activeSelf) continue;
				Destroy(child.gameObject);
			}
			lamps.Clear();
		}
		private IEnumerator SetupLamp() {
			InitLamp();

			// Lamps are only built for a horizontal list, so a vertical one shows none.
			if (!horizontal) yield break;

			yield return new WaitForEndOfFrame();

			int itemCount = items.Length;
			for (int i = 0; i < itemCount; i++) {
				lamps.Add(Utility.CreateGameObject<Image>(lampPrefab, lampGoup.transform));
			}

			if (isNewMode) page = 0;
			// Clamps the page kept from the last call to the new item count. With no items, page
			// becomes -1 and no lamp is lit.
			if (page > itemCount - 1) page = itemCount - 1;
			
			SetLightLamp(page);
		}
		/// <summary>
		/// The lit lamp uses lampSprites[1] and every other lamp uses lampSprites[0]. The page is
		/// stored for the next SetupLamp.
		/// </summary>
		private void SetLightLamp(int page) {
			for (int i = 0; i < lamps.Count; i++) {
				lamps[i].sprite = lampSprites[i == page ? 1 : 0];
			}
			this.page = page;
		}
		#endregion
	}
}
