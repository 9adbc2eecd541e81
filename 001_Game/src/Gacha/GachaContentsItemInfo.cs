/*
 * Holds the display data of one contents row as private fields: the pick-up flag, the character
 * icon and name, the item icon, the item name and the item count. Every property is a plain
 * get/set with no effect on the UI.
 */
using UnityEngine;

namespace Gacha {
	public class GachaContentsItemInfo : MonoBehaviour {

		// ピックアップ表示フラグ
		private bool isPickUp;
		// キャラ画像
		private Sprite characterIcon;
		// キャラ名
		private string characterName;
		// アイテム画像
		private Sprite itemIcon;
		// アイテム名
		private string itemName;
		// アイテム数
		private int itemNumber;

		public bool IsPickUp {
			get { return this.isPickUp; }
			set { this.isPickUp = value; }
		}

		public Sprite CharacterIcon {
			get { return this.characterIcon; }
			set { this.characterIcon = value; }
		}

		public string CharacterName {
			get { return this.characterName; }
			set { this.characterName = value; }
		}

		public Sprite ItemIcon {
			get { return this.itemIcon; }
			set { this.itemIcon = value; }
		}

		public int ItemNumber {
			get { return this.itemNumber; }
			set { this.itemNumber = value; }
		}
	}
}
