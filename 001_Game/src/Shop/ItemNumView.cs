/*
 * Shows how much of each distinct price item the player holds for a shop list. Setup collects the
 * unique price item IDs, fills up to max slots with their icon and formatted count, and hides the
 * remaining slots. Passing null hides every slot.
 */
using System.Collections.Generic;
using Base.Util;
using Game.Core.Data;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
	public class ItemNumView : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] bg = new GameObject[ItemNumView.ITEM_MAX];

		[SerializeField]
		private Image[] icons = new Image[ItemNumView.ITEM_MAX];

		[SerializeField]
		private Text[] numTexts = new Text[ItemNumView.ITEM_MAX];

		private int max = ItemNumView.ITEM_MAX;

		private static readonly int ITEM_MAX = 8;

		private void Start()
		{
			// max follows the length of bg, so icons and numTexts need at least as many entries;
			// until Start runs it stays at 8.
			this.max = this.bg.Length;
		}

		private void Update()
		{
		}

		public void Setup(ShopListResponse.ShopItemData[] list)
		{
			HashSet<int> hashSet = new HashSet<int>();
			if (list != null)
			{
				foreach (ShopListResponse.ShopItemData shopItemData in list)
				{
					// Entries with price type "1", IDs that parse to 0 and the two ItemMaster IDs
					// checked below get no slot.
					if (shopItemData.price_type != "1")
					{
						int num = StringUtil.ToInt(shopItemData.price_item_id);
						if (num != 0)
						{
							if (num != ItemMaster.ID_PIYO_DIA)
							{
								if (num != ItemMaster.ID_PIYO_COIN)
								{
									hashSet.Add(num);
								}
							}
						}
					}
				}
			}
			int count = hashSet.Count;
			int[] array = new int[count];
			hashSet.CopyTo(array);
			// IDs beyond max are not shown.
			for (int j = 0; j < this.max; j++)
			{
				this.bg[j].gameObject.SetActive(j < count);
				this.icons[j].gameObject.SetActive(j < count);
				this.numTexts[j].gameObject.SetActive(j < count);
				if (count > j)
				{
					int itemID = array[j];
					this.icons[j].sprite = AssetData.GetItemIcon(itemID);
					// "{0:#,0}" groups thousands, so 12345 shows as 12,345.
					this.numTexts[j].text = string.Format("{0:#,0}", PlayerData.GetItemCount(itemID));
				}
			}
		}
	}
}
