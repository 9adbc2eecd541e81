/*
 * Plain data for one gacha execution button: private fields behind get/set properties with no
 * checks. ExecutionButton and GachaExecutionConfirmation read it to draw the button and the
 * dialog, rewrite PossessionNumber every frame, and pass the same instance back through the click
 * callback.
 */
using UnityEngine;
using System;

namespace Gacha {
	public class ExecutionButtonInfo {

		// ボタンに設定する画像のタイプ番号
		private int imageNumber;
		// 消費数
		private long consumptionNumber;
		// 所持数
		private long possessionNumber;
		// 所持ID
		private int possessionItemId;
		// 消費アイテム画像
		private Sprite itemIcon;
		// 消費アイテム名
		private string itemName;
		// ボタン画像URL
		private string buttonPath;
		// ボタン画像
		private Sprite buttonSprite;
		// ID
		private int id;
		// 名
		private string name;
		// ボタンの種類
		private int buttonKind;
		// 回数
		private int times;
		// ボーナスのアイテムID
		private int bonusItemId;
		// ボーナスのアイテム数
		private int bonusItemNum;
		// 砲台画像ID
		private string cannonPath;
		// 押下時処理
		private Action<ExecutionButtonInfo> onClickButton;

		public int ImageNumber {
			get { return this.imageNumber; }
			set { this.imageNumber = value; }
		}

		/// <summary>
		/// Compared with PossessionNumber to decide whether holdings are drawn as short, in red.
		/// </summary>
		public long ConsumptionNumber {
			get { return this.consumptionNumber; }
			set { this.consumptionNumber = value; }
		}

		public Sprite ItemIcon {
			get { return this.itemIcon; }
			set { this.itemIcon = value; }
		}

		public string ItemName {
			get { return this.itemName; }
			set { this.itemName = value; }
		}

		/// <summary>
		/// Overwritten each frame by the Update methods of ExecutionButton and
		/// GachaExecutionConfirmation, so a value set here lasts only until the next frame.
		/// </summary>
		public long PossessionNumber {
			get { return this.possessionNumber; }
			set { this.possessionNumber = value; }
		}

		public int PossessionItemID {
			get { return this.possessionItemId; }
			set { this.possessionItemId = value; }
		}

		public string ButtonPath {
			get { return this.buttonPath; }
			set { this.buttonPath = value; }
		}

		public Sprite ButtonSprite {
			get { return this.buttonSprite; }
			set { this.buttonSprite = value; }
		}

		public int Id {
			get { return this.id; }
			set { this.id = value; }
		}

		public string Name {
			get { return this.name; }
			set { this.name = value; }
		}

		public int ButtonKind {
			get { return this.buttonKind; }
			set { this.buttonKind = value; }
		}

		/// <summary>
		/// A value of 1 gives the single-draw confirmation message; any other value is written into
		/// the consecutive-draw message.
		/// </summary>
		public int Times {
			get { return this.times; }
			set { this.times = value; }
		}

		/// <summary>
		/// Invoked by ExecutionButton.OnClickButton with this instance; when it is null, a press
		/// has no effect.
		/// </summary>
		public Action<ExecutionButtonInfo> OnCkickButton {
			get { return this.onClickButton; }
			set { this.onClickButton = value; }
		}

		/// <summary>
		/// 0 means no bonus, and ExecutionButton then hides its bonus panel.
		/// </summary>
		public int BonusItemId {
			get { return this.bonusItemId; }
			set { this.bonusItemId = value; }
		}

		public int BonusItemNum {
			get { return this.bonusItemNum; }
			set { this.bonusItemNum = value; }
		}

		public string ConnonPath {
			get { return this.cannonPath;}
			set { this.cannonPath = value;}
		}
	}
}
