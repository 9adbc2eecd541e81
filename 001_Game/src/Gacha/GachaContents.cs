/*
 * Fills the gacha contents window from a GachaDetailResponse. Open branches on the gacha kind
 * string: kind "5" shows an item list with one row per item, while any other kind shows one
 * character list per rarity 3, 4 and 5 plus their drop weights. Character rows are marked as
 * pick-up when their ID matches a PickUpInfo.DataId. Every row gets SetHideBallon as its
 * icon-press callback, which closes the balloons of the rows held in items before the pressed row
 * opens its own. OnEnable and Inactive drive a ButtonAnimationController on this object.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using System.Collections;
using Base.Util;

namespace Gacha {
	public class GachaContents : MonoBehaviour {

		/// <summary>
		/// Hidden for kind "2" and shown for every other non-item kind.
		/// </summary>
		[SerializeField] private GameObject pleaseReadWindow;
		[SerializeField] private GameObject scrollViewNormal;
		[SerializeField] private GameObject scrollViewItem;
		[SerializeField] private Present.UI.ScrollController scrollControllerNormal;
		[SerializeField] private Present.UI.ScrollController scrollControllerItem;
		[SerializeField] private Present.UI.ScrollController rea3;
		[SerializeField] private Present.UI.ScrollController rea4;
		[SerializeField] private Present.UI.ScrollController rea5;
		[SerializeField] private Present.UI.ScrollController item;
		[SerializeField] private Text rea5Ratio;
		[SerializeField] private Text rea4Ratio;
		[SerializeField] private Text rea3Ratio;
		[SerializeField] private GameObject ratioMessagePosition;
		[SerializeField] private GameObject rea5Band;
		[SerializeField] private GameObject rea4Band;
		[SerializeField] private GameObject rea3Band;

		// ボタンのアニメーション用
		private ButtonAnimationController button;
		// ガチャ中ボタン非活性時間
		private float inactiveTime;
		// アイテム
		private RectTransform[] items;

		public void Open(Game.Core.Net.GachaDetailResponse gachaDetailResponse, PickUpInfo[] pickUpInfos) {

			this.gameObject.SetActive(true);

			// Both lists return to the top on each Open, whichever kind is shown.
			this.scrollControllerItem.SetTopPosition();
			this.scrollControllerNormal.SetTopPosition();

			string kind = gachaDetailResponse.gacha.kind;
			if(kind == "5") {
				this.scrollViewNormal.SetActive(false);
				this.scrollViewItem.SetActive(true);

				// CreateNode makes one node per item, and SetItems indexes the nodes by data
				// index, so the counts must match.
				RectTransform[] items = this.item.CreateNode(gachaDetailResponse.gacha.items.Length);
				this.SetItems(items, gachaDetailResponse.gacha.items, gachaDetailResponse);
			} else {

				if(kind == "2") {
					this.pleaseReadWindow.gameObject.SetActive(false);
				} else {
					this.pleaseReadWindow.gameObject.SetActive(true);
				}

				this.scrollViewNormal.SetActive(true);
				this.scrollViewItem.SetActive(false);

				//////////////////////////////////////////////////////
				// 各レアキャラの設定
				//////////////////////////////////////////////////////
				this.SetReaCharacter(gachaDetailResponse.gacha.characters.rea3, gachaDetailResponse, rea3, pickUpInfos, this.rea3Band);
				this.SetReaCharacter(gachaDetailResponse.gacha.characters.rea4, gachaDetailResponse, rea4, pickUpInfos, this.rea4Band);
				this.SetReaCharacter(gachaDetailResponse.gacha.characters.rea5, gachaDetailResponse, rea5, pickUpInfos, this.rea5Band);

				// 排出確率表示
				var reality_weights = gachaDetailResponse.gacha.reality_weights;
				// Weights are inserted as received, without parsing, so a weight of "2.5" ends in
				// "2.5%".
				this.rea3Ratio.text = this.GetRatioText(reality_weights.rea3_weight);
				this.rea4Ratio.text = this.GetRatioText(reality_weights.rea4_weight);
				this.rea5Ratio.text = this.GetRatioText(reality_weights.rea5_weight);

				// 排出確率の表示
				this.ratioMessagePosition.SetActive((kind == "6" || kind == "3"));
			}
		}

		private void OnEnable() {
			// Looks only on this object, not its children, and stays null when none is attached.
			this.button = this.GetComponent<ButtonAnimationController>();
			if(this.button != null) {
				this.StartCoroutine(this.button.Active());
			}
		}

		/// <summary>
		/// Public so that a caller can yield it and wait for the button's Inactive animation to
		/// finish.
		/// </summary>
		public IEnumerator Inactive() {
			this.inactiveTime = this.button.GetInactiveTime();
			this.StartCoroutine(this.button.Inactive());
			yield return new WaitForSeconds(this.inactiveTime);;
		}

		/// <summary>
		/// TOPボタン押下時処理
		/// </summary>
		public void OnClickTop() {
			// スクロール位置の初期化
			this.scrollControllerItem.SetTopPosition();
			this.scrollControllerNormal.SetTopPosition();
		}

		/// <summary>
		/// キャラの設定
		/// </summary>
		/// <param name="items">Items.</param>
		/// <param name="gachaReaData">Gacha rea data.</param>
		/// <param name="gachaDetailResponse">Gacha detail response.</param>
		/// <param name="pickUpInfos">Pick up infos.</param>
		private void SetCharacters(RectTransform[] items, Game.Core.Net.GachaReaData[] gachaReaData, Game.Core.Net.GachaDetailResponse gachaDetailResponse, PickUpInfo[] pickUpInfos) {

			this.items = items;
			for (int i = 0; i < gachaReaData.Length; i++) {

				GachaContentsItem contentsItem = items[i].GetComponent<GachaContentsItem>();

				// キャラのアイコン
				Sprite charcterIcon = Game.Core.Data.AssetData.GetCharacterIcon(Base.Util.StringUtil.ToInt(gachaReaData[i].character_id));
				// アイテムのアイコン
				Sprite itemIcon = null;
				// A bonus ID of "0" means no bonus; the null icon then makes Init hide the row's
				// bonus panel.
				if(gachaReaData[i].bonus_item_id != "0") {
					// アイテム
					itemIcon = Game.Core.Data.AssetData.GetItemIcon(gachaReaData[i].bonus_item_id);
				}

				// キャラ名
				string characterName = string.Empty;
				string id = gachaReaData[i].character_id;
				// An ID missing from the response's character table leaves the name empty.
				if(gachaDetailResponse.characters.ContainsKey(id)) {
					characterName = gachaDetailResponse.characters[id].name;
				}

				bool isPickUp = false;
				// A linear scan over the pick-up entries; a character_id of "105" matches a DataId
				// of 105 after conversion with StringUtil.ToInt.
				for (int j = 0; j < pickUpInfos.Length; j++) {
					if(StringUtil.ToInt(id) == pickUpInfos[j].DataId) {
						isPickUp = true;
						break;
					}
				}

				// アイテムの設定
				contentsItem.Init(isPickUp, charcterIcon, characterName, itemIcon, string.Empty, StringUtil.ToInt(gachaReaData[i].bonus_item_num), false, gachaReaData[i].gacha_rate, this.SetHideBallon);
			}
		}

		/// <summary>
		/// アイテムの設定
		/// </summary>
		/// <param name="items">Items.</param>
		/// <param name="gachaItemsData">Gacha items data.</param>
		/// <param name="gachaDetailResponse">Gacha detail response.</param>
		private void SetItems(RectTransform[] items, Game.Core.Net.GachaItemsData[] gachaItemsData, Game.Core.Net.GachaDetailResponse gachaDetailResponse) {

			this.items = items;
			for (int i = 0; i < gachaItemsData.Length; i++) {

				GachaContentsItem contentsItem = items[i].GetComponent<GachaContentsItem>();

				// アイテム画像
				Sprite itemIcon = Game.Core.Data.AssetData.GetItemIcon(gachaItemsData[i].item_id);

				// アイテム名
				string itemName = string.Empty;
				string id = gachaItemsData[i].item_id;
				// A found item shows as its name, "×" and its item_num, so item_num 3 ends in
				// "×3". An ID missing from the table leaves an empty name with no count.
				if(gachaDetailResponse.items.ContainsKey(id)) {
					itemName = gachaDetailResponse.items[id].name;
					itemName = itemName + "×"  + gachaItemsData[i].item_num;
				}

				// アイテムの設定
				contentsItem.Init(false, itemIcon, itemName, null, string.Empty, 0, true, null, this.SetHideBallon);
			}
		}

		/// <summary>
		/// テキストの生成
		/// </summary>
		/// <returns>The ratio text.</returns>
		/// <param name="value">Value.</param>
		private string GetRatioText(string value) {
			// Puts the leader before the raw value and a percent sign after it, matching the
			// labels in EmissionRatioStepUp.
			return new System.Text.StringBuilder()
				.Append("･･･")
				.Append(value)
				.Append("%")
				.ToString();
		}
		
		/// <summary>
		/// 各レアキャラの設定
		/// </summary>
		/// <param name="gachaReaDatas">Gacha rea datas.</param>
		/// <param name="gachaDetailResponse">Gacha detail response.</param>
		/// <param name="scrollController">Scroll controller.</param>
		/// <param name="pickUpInfos">Pick up infos.</param>
		/// <param name="band">Band.</param>
		private void SetReaCharacter(Game.Core.Net.GachaReaData[] gachaReaDatas, Game.Core.Net.GachaDetailResponse gachaDetailResponse, Present.UI.ScrollController scrollController, PickUpInfo[] pickUpInfos, GameObject band) {

			// Only null hides the section and its band; an empty array still shows them, with no
			// rows.
			if(gachaReaDatas != null) {
				scrollController.gameObject.SetActive(true);

				RectTransform[] items = scrollController.CreateNode(gachaReaDatas.Length);
				this.SetCharacters(items, gachaReaDatas, gachaDetailResponse, pickUpInfos);

				band.gameObject.SetActive(true);
			} else {
				scrollController.gameObject.SetActive(false);

				band.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// 共通設定されているアイテム名を非表示にする
		/// </summary>
		private void SetHideBallon()
		{
			// Walks only the rows last stored in items; the field is null before any list is
			// filled, and then nothing is hidden.
			if(this.items != null) {
				for (int i = 0; i < this.items.Length; i++)
				{
					// This runs before the pressed row activates its balloon, so that row's
					// balloon ends up shown.
					GachaContentsItem contentsItem = items[i].GetComponent<GachaContentsItem>();
					contentsItem.InactiveItemName();
				}
			}
		}
	}
}
