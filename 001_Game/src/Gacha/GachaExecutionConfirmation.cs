/*
 * Confirms a gacha draw in a yes/no dialog. Open stores the button info, writes a single or
 * consecutive draw message from Times, and shows the cost, the holdings and the consumed item. It
 * then installs an onClose handler: result 1 passes the info to onClickYes and records that a draw
 * started, and any other result calls onClickNo with false. While the dialog is open, Update
 * refreshes holdings from player data each frame, capping diamonds as ExecutionButton does, and
 * redraws them. LockInfoButton flags the gacha scene as drawing and refreshes the common menu's
 * home and shop buttons.
 */
using UnityEngine;
using System;
using Game.Core.Data;
using UnityEngine.UI;
using Base.Util;

namespace Gacha {
	public class GachaExecutionConfirmation : YesNoDialog {

		[SerializeField] private Text consumptionNumber;
		[SerializeField] private Text possessionNumber;
		[SerializeField] private Image itemIcon;
		[SerializeField] private Text itemName;
		private ExecutionButtonInfo executionButtonInfo;
		private bool isGachaExecution;
		private int diaMaxNum = 999999999;

		private void Start() {
			// Reset on Start; after that it only becomes true, once a draw is confirmed.
			this.isGachaExecution = false;
		}

		public void Open(ExecutionButtonInfo executionBtmInfo, Action<ExecutionButtonInfo> onClickYes, Action<bool> onClickNo) {
			this.executionButtonInfo = executionBtmInfo;

			// Times 10, for example, produces the consecutive-draw message with 10 inserted.
			if(executionBtmInfo.Times == 1) {
				this.message.text = "以下の内容で\n1回ガチャを引きます。\nよろしいですか？";
			} else {
				this.message.text = "以下の内容で\n" + executionBtmInfo.Times + "回連続ガチャを引きます。\nよろしいですか？"; 
			}

			this.setPossessionNumber();

			// 画像指定なしの場合は非表示
			this.itemIcon.gameObject.SetActive(executionBtmInfo.ItemIcon != null);
			itemIcon.sprite = executionBtmInfo.ItemIcon;
			itemName.text = "消費" + executionBtmInfo.ItemName;

			this.Init();
			this.onClose = (o) => {
				// Any result other than 1 counts as No.
				if(o == 1) { // Yes
					if(onClickYes != null) {
						onClickYes(this.executionButtonInfo);
						// Set after onClickYes returns, and only when that callback exists.
						this.isGachaExecution = true;
					}
				} else {
					if(onClickNo != null) {
						onClickNo(false);
					}
				}
			};
		}

		/// <summary>
		/// ガチャ回してるかの判定
		/// </summary>
		/// <returns><c>true</c>, if is gacha execution was gotten, <c>false</c> otherwise.</returns>
		public bool GetIsGachaExecution() {
			return this.isGachaExecution;
		}

		public void LockInfoButton() {
			// With no GachaScene instance, nothing is locked or refreshed.
			if(GachaScene.GetInstance() != null) {
				GachaScene.GetInstance().IsDraw = true;
				CommonMenuScene.UpdateHomeButton();
				CommonMenuScene.UpdateShopButton();
			}
		}

		/// <summary>
		///所持数の設定 
		/// </summary>
		private void setPossessionNumber() {
			// 消費数の設定
			this.consumptionNumber.text = this.executionButtonInfo.ConsumptionNumber.ToString();

			// 所持数の設定

			if(this.executionButtonInfo.ConsumptionNumber > this.executionButtonInfo.PossessionNumber) {
				// 消費数が所持数を超えている場合
				this.possessionNumber.text = "<color=\"red\">" + this.executionButtonInfo.PossessionNumber.ToString() + "</color>";
			} else {
				this.possessionNumber.text = this.executionButtonInfo.PossessionNumber.ToString();
			}
		}

		// 所持数の更新処理
		public void Update() {
			
			if(executionButtonInfo.PossessionItemID == 900101) {		// ダイヤ
				// ダイヤの所持数
				executionButtonInfo.PossessionNumber = UserData.GetPlayerData().chargeDiamond + UserData.GetPlayerData().freeDiamond;
				// A total of 1000000000 is stored back as 999999999.
				long a = executionButtonInfo.PossessionNumber;
				if(a >= diaMaxNum) {
					a = diaMaxNum;
				}
				executionButtonInfo.PossessionNumber = a;
			} else if(executionButtonInfo.PossessionItemID == 900201) {    // コイン
				// 所持数の設定
				executionButtonInfo.PossessionNumber = UserData.GetPlayerData().coin;
			} else {
				// 所持数の設定
				executionButtonInfo.PossessionNumber = PlayerData.GetItemCount(this.executionButtonInfo.PossessionItemID);
			}
			this.setPossessionNumber();
		}
	}
}
