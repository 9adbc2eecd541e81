using UnityEngine;
using System;
using UnityEngine.UI;
using Game.Core.Data;
using System.Text;

namespace Gacha {
	/// <summary>
	/// One row in the prize list: icon, name, optional rate, pick-up mark and optional bonus with a
	/// balloon.
	/// </summary>
	public class GachaContentsItem : MonoBehaviour {

		[SerializeField] private GameObject pickUp;
		[SerializeField] private Image characterIcon;
		[SerializeField]	private Text characterName;
		[SerializeField] private GameObject bonus;
		[SerializeField] private Image itemIcon;
		[SerializeField] private Text itemNumber;
		[SerializeField] private Text probabilityText;
		[SerializeField] private GameObject balloon;
		[SerializeField] private Text balloonText;

		private Action onClickItemIcon;

		/// <summary>
		/// アイテムの設定
		/// </summary>
		/// <param name="isPickUp">Is pick up.</param>
		/// <param name="characterIcon">Character icon.</param>
		/// <param name="characterName">Character name.</param>
		/// <param name="itemIcon">Item icon.</param>
		/// <param name="itemName">Item name</param>
		/// <param name="itemNumber">Item number.</param>
		/// <param name="item">If set to <c>true</c> item.</param>
		/// <param name="probability">Probability.</param>
		/// <param name="onClickItemIcon">On click item icon.</param>
		public void Init(bool isPickUp, Sprite characterIcon, string characterName, Sprite itemIcon, string itemName, int itemNumber, bool item, string probability, Action onClickItemIcon = null) {

			this.onClickItemIcon = onClickItemIcon;

			// ピックアップ表記を出す場合
			this.pickUp.SetActive(isPickUp);

			// A null icon hides the image; on a character row, the size adjustment below is then
			// skipped.
			this.characterIcon.gameObject.SetActive(characterIcon != null);
			// キャラのアイコン
			this.characterIcon.sprite = characterIcon;

			if(string.IsNullOrEmpty(probability)) {
				this.probabilityText.gameObject.SetActive(false);
			} else {
				var builder = new StringBuilder();
				builder.Append(probability).Append("%");
				this.probabilityText.text = builder.ToString();

				this.probabilityText.gameObject.SetActive(true);
			}

			// Character icons are drawn at half their sprite size, so a 256x256 sprite gets a
			// 128x128 box.
			if(!item && characterIcon != null) {
				var size = new Vector2();
				// キャラのサイズ調整
				size.x = characterIcon.rect.width / 2;
				size.y = characterIcon.rect.height / 2;

				this.characterIcon.rectTransform.sizeDelta = size;
			}

			// キャラ名
			this.characterName.text = characterName;

			// Without a bonus icon the count and balloon text are left as they were, only hidden.
			if(itemIcon == null) {
				this.bonus.SetActive(false);
			} else {

				// アイテムのアイコン
				this.itemIcon.sprite = itemIcon;

				// アイテムの個数
				this.itemNumber.text = "×" + itemNumber;

				this.bonus.SetActive(true);

				// 吹き出し
				if(balloonText != null) {
					balloonText.text = itemName;
				}
			}
		}

		/// <summary>
		/// アイテム押下時処理
		/// </summary>
		public void OnClickItemIcon() {
			if(this.onClickItemIcon != null) {
				this.onClickItemIcon();
			}

			this.balloon.SetActive(true);

			// Tapping again resets the 3-second timer, so the balloon closes 3 seconds after the
			// last tap.
			this.CancelInvoke();
			this.Invoke("InactiveItemName", 3f);
		}

		/// <summary>
		/// 吹き出しを非表示にする
		/// </summary>
		public void InactiveItemName() {
			this.balloon.SetActive(false);
		}

		/// <summary>
		/// Balloons always start closed when a row is shown again.
		/// </summary>
		private void OnEnable() {
			this.InactiveItemName();
		}
	}
}
