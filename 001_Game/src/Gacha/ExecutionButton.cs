/*
 * Draws one gacha execution button from an ExecutionButtonInfo and keeps its holdings count
 * current. Set stores the info and applies the button sprite, the cost, an optional item icon and
 * an optional bonus item. Update then rewrites the info's PossessionNumber every frame from player
 * data and repaints the count, so Set must run before the first frame. A press passes the stored
 * info to its click callback.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Gacha {
	public class ExecutionButton : MonoBehaviour {

		[SerializeField] private Image image;
		[SerializeField] private Image button;
		[SerializeField] private Text consumptionText;
		[SerializeField] private Text possessionText;
		[SerializeField] private GameObject bonus;
		[SerializeField] private Image itemIcon;
		[SerializeField] private Text itemNum;

		[Serializable]
		public class Type {
			public Sprite sprite;
			public bool isDisplayPossession;
		}

		public Image Button {
			get { return this.button; }
		}

		private ExecutionButtonInfo executionButtuonInfo;

		// ダイヤの最大値
		private int diaMaxNum = 999999999;
		/// <summary>
		/// ボタン情報の設定
		/// </summary>
		/// <param name="executionButtonInfo">Execution button info.</param>
		public void Set(ExecutionButtonInfo executionButtonInfo) {
			
			this.executionButtuonInfo = executionButtonInfo;

			this.button.sprite = executionButtonInfo.ButtonSprite;
			this.consumptionText.text = executionButtonInfo.ConsumptionNumber.ToString();
			
			this.setPossessionNumber();

			// 画像指定なしの場合
			if(executionButtonInfo.ItemIcon == null) {
				this.image.gameObject.SetActive(false);
			} else {
				this.image.gameObject.SetActive(true);
				this.image.sprite = executionButtonInfo.ItemIcon;
			}
			// A bonus ID of 0 means no bonus, so the bonus panel is hidden.
			if(executionButtuonInfo.BonusItemId != 0) {
				this.bonus.gameObject.SetActive(true);
				itemIcon.sprite = Game.Core.Data.AssetData.GetItemIcon(executionButtuonInfo.BonusItemId);
				itemNum.text = "×" + executionButtuonInfo.BonusItemNum;
			} else {
				this.bonus.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// ボタン押下時処理
		/// </summary>
		public void OnClickButton() {
			// The whole info goes to the callback, so one handler can serve several buttons.
			if(this.executionButtuonInfo.OnCkickButton != null) {
				this.executionButtuonInfo.OnCkickButton(this.executionButtuonInfo);
			}
		}

		/// <summary>
		/// 所持数の設定
		/// </summary>
		private void setPossessionNumber() {
			// 所持数の設定
			this.possessionText.text = this.executionButtuonInfo.PossessionNumber.ToString();

			// Red marks a shortfall: a cost of 300 with 250 held shows red, while 300 held stays
			// white.
			if(this.executionButtuonInfo.ConsumptionNumber > this.executionButtuonInfo.PossessionNumber) {
				this.possessionText.color = Color.red;
			} else {
				this.possessionText.color = Color.white;
			}
		}

		public void Update() {
			if(this.executionButtuonInfo.PossessionItemID == 900101) {			// ダイヤ
				// ダイヤの所持数
				long diaNumber = UserData.GetPlayerData().chargeDiamond + UserData.GetPlayerData().freeDiamond;

				// Charged and free diamonds are summed before capping, so 600000000 plus 500000000
				// shows as 999999999.
				if(diaNumber >= diaMaxNum) {
					diaNumber = diaMaxNum;
				}
				this.executionButtuonInfo.PossessionNumber = diaNumber;
			} else if(this.executionButtuonInfo.PossessionItemID == 900201) {    // コイン
				// 所持数の設定
				this.executionButtuonInfo.PossessionNumber = UserData.GetPlayerData().coin;
			} else {
				// 所持数の設定
				this.executionButtuonInfo.PossessionNumber = PlayerData.GetItemCount(this.executionButtuonInfo.PossessionItemID);
			}
			this.setPossessionNumber();
		}
	}
}
