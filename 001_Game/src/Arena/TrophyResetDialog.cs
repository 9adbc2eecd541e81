/*
 * Fills a trophy-exchange message box from server conversion data, showing the trophies removed,
 * the configured trophy cap, and the icon, name and quantity of the item given in exchange.
 */
using UnityEngine;
using UnityEngine.UI;
using Base.Util;
using Game.Core.Data;
using Game.Core.Net;

namespace Arena
{
	public class TrophyResetDialog : MessageBox
	{
		/** 交換品アイコン */
		[SerializeField]
		private Image itemIcon;
		/** 交換品名テキスト */
		[SerializeField]
		private Text itemName;
		/** 交換品数テキスト */
		[SerializeField]
		private Text itemNum;
		/** 上限情報 */
		[SerializeField]
		private Text maxText;
		/** 減らすトロフィー数 */
		[SerializeField]
		private Text minusTrophyCount;

		/** セットアップ */
		public void Setup(ArenaResponse.TrophyConvertData trophyConvert)
		{
			ArenaScene.SetTapBlocker(true);
			// 交換されるトロフィー
			int exchangeTrophy = StringUtil.ToInt(trophyConvert.converted_trophy);
			// 最大数テキストを更新
			maxText.text = string.Format(maxText.text, SettingMaster.Get<int>("arena_trophy_max"));
			// 交換で減らすトロフィー
			minusTrophyCount.text = "-" + exchangeTrophy;
			// 交換アイテム
			itemIcon.sprite = AssetData.GetItemIcon(trophyConvert.item_id);
			itemName.text = ItemMaster.Get(StringUtil.ToInt(trophyConvert.item_id)).name;
			itemNum.text = "×" + trophyConvert.item_num;
			ArenaScene.SetTapBlocker(false);
		}
	}
}
