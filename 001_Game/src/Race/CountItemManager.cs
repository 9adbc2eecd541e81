/*
 * Places and counts the collectible items of dot-eat races. Setup hides the counter for other
 * event types and rebuilds one CountItem per stage master row, remembering its 0-based lane. It
 * then numbers the items by position. Hit hides a touched item; for the player's own hits it
 * reports the item's number to the checkpoint view and raises the count in the race data. Setup
 * must run before Hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Data;

namespace Race
{
	/// <summary>
	/// カウントアイテム管理.
	/// </summary>
	public class CountItemManager : MonoBehaviour
	{
		/// <summary>
		/// カウントアイテム.
		/// </summary>
		[SerializeField]
		private GameObject countItemRoot;

		/// <summary>
		/// プレハブ.
		/// </summary>
		[SerializeField]
		private GameObject prefab;

		/// <summary>
		/// 親.
		/// </summary>
		[SerializeField]
		private Transform gameParent;

		/// <summary>
		/// 個数.
		/// </summary>
		[SerializeField]
		private Text numText;

		/// <summary>
		/// アイコン.
		/// </summary>
		[SerializeField]
		private Image countItemImage;

		/// <summary>
		/// リスト.
		/// </summary>
		private Dictionary<CountItem, int> itemList = new Dictionary<CountItem, int>();

		/// <summary>
		/// アイテムアイコンリスト.
		/// </summary>
		private List<Sprite> itemIcons = new List<Sprite>();

		/// <summary>
		/// リストを取得.
		/// </summary>
		/// <value>The item list.</value>
		public Dictionary<CountItem, int> ItemList { get { return itemList; } }

		/// <summary>
		/// 画像リストを取得.
		/// </summary>
		/// <value>The item icons.</value>
		public List<Sprite> ItemIcons { get { return itemIcons; } }

		private void Start()
		{
		}

		private void Update()
		{
		}

		/// <summary>
		/// 配置.
		/// </summary>
		public void Setup()
		{
			var raceData = UserData.GetRaceData();
			if (raceData.eventType != RaceData.EventType.DOT_EAT)
			{
				countItemRoot.SetActive(false);
				return;
			}

			// Checkpoint missions still get their items; only the counter display is hidden.
			if(raceData.IsCheckPointMission())
			{
				countItemRoot.SetActive(false);
			}
			else
			{
				countItemRoot.SetActive(true);
			}

			// Items from an earlier Setup are destroyed before new ones are made, so repeated
			// calls do not pile up objects.
			foreach (var e in itemList.Keys)
			{
				UnityEngine.Object.Destroy(e.gameObject);
			}
			itemList.Clear();
			itemIcons.Clear();

			SetNum(UserData.GetRaceData().countItemNum);

			var itemId = raceData.countItemId;
			var icon = AssetData.GetItemIcon(itemId);
			countItemImage.sprite = icon;

			var set = raceData.stageCountItemMaster.Values;
			foreach (var master in set)
			{
				var num = master.laneNum - 1;
				// Spot positions map to x as course decorations do: position 4 gives 0.96 + 4 *
				// 1.92 = 8.64.
				var x = 0.96f + master.position * 1.92f;

				var countItem = Utility.CreateGameObject<CountItem>(prefab, gameParent);
				countItem.id = master.itemId;
				countItem.SetSprite(icon);
				Utility.SetLocalPosition(countItem.transform, x, GameController.gimmickY[num], GameController.gimmickZ[num]);
				countItem.gameObject.SetActive(true);

				itemList.Add(countItem, num);

				// リストは最後に一気に作る.
				itemIcons.Add(icon);
			}

			var n = 0;

			// posNum counts items by x, with ties broken by y, so the item with the smallest x
			// gets 0 whatever order the master rows came in.
			var outList = from i in itemList
			              orderby i.Key.transform.localPosition.x, i.Key.transform.localPosition.y
			              select i;
			
			foreach (var i in outList)
			{
				i.Key.posNum = n;
				n++;
			}
		}

		/// <summary>
		/// 個数設定.
		/// </summary>
		/// <param name="num">Number.</param>
		public void SetNum(int num)
		{
			numText.text = "×" + num;
		}

		/// <summary>
		/// ヒット時の数を反映.
		/// </summary>
		/// <param name="go">Go.</param>
		/// <param name="isMine">If set to <c>true</c> is mine.</param>
		public void Hit(GameObject go, bool isMine)
		{
			go.SetActive(false);

			if (!isMine)
			{
				return;
			}

			// An unmatched object yields a default pair with a null Key, which skips the
			// checkpoint report but still raises the count.
			var item = itemList.FirstOrDefault(i => i.Key.gameObject == go);

			if(item.Key != null)
			{
				RaceScene.GetGameController().CheckPointView.GetItem(item.Key.posNum);
			}

			Add();
		}

		/// <summary>
		/// 非表示.
		/// </summary>
		public void Hide()
		{
			countItemRoot.SetActive(false);
		}

		/// <summary>
		/// 追加.
		/// </summary>
		private void Add()
		{
			var raceData = UserData.GetRaceData();
			// The count and the list of item ids in the race stats both grow by one per own hit.
			raceData.countItemNum++;
			raceData.stat.countItemIds.Add(raceData.countItemId);

			SetNum(raceData.countItemNum);
		}
	}
}
