/*
 * Keeps up to displayMaximumNumber reward history entries in a fixed array ordered oldest first,
 * and shows them newest first in a scroll list. Server records arrive through the first
 * SetHistoryInfo, which rebuilds the array; single entries added later go through the second
 * overload, which recycles the oldest slot once the array is full. OnEnable turns whatever the
 * array holds into scroll nodes, so entries added while the dialog is hidden appear the next time
 * it is shown.
 */
using Game.Core.Data;
using Game.Core.Net;
using Present.Info;
using Present.UI;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Homework
{
    public class HistoryDialog : MonoBehaviour
    {
        [SerializeField]
        private int displayMaximumNumber = 30;

        [SerializeField]
        private ScrollController scrollController;

        [SerializeField]
        private Text message;

        private HistoryInfo[] historyInfos;

		[SerializeField]
		private GameObject Arrows;

		[SerializeField]
		private HomeworkScene homeworkScene;

		public void SetHistoryInfo(MissionResponse.MissionResponseData[] data, System.Collections.Generic.Dictionary<string, ItemResponseData> items, System.Collections.Generic.Dictionary<string, FriendCharacterResponseData> characters)
        {
            // Clearing the array makes the records below start from an empty history; count is the
            // smaller of the maximum and the record count, e.g. 45 records with a maximum of 30
            // give 30.
            historyInfos = null;
            int count = displayMaximumNumber;
            if (displayMaximumNumber > data.Length)
            {
                count = data.Length;
            }

            if (data.Length > 0)
            {
                // Sorted by taked_on in ascending order, then only the last count records are kept,
                // so the newest records are kept when the server sends more than the maximum.
                var sortedData = data.OrderBy(s => s.taked_on);
                data = sortedData.Skip(data.Length - count).ToArray();
            }

            for (int i = 0; i < count; i++)
            {
                string name = string.Empty;
                Sprite sprite = new Sprite();

                // Kind "1" looks up an item and "2" a character; a missing id throws
                // KeyNotFoundException, and any other kind keeps an empty name and a blank Sprite.
                if (data[i].data_kind == "1")
                {
                    name = items[data[i].data_id].name;
                    sprite = AssetData.GetItemIcon(int.Parse(data[i].data_id));
                }
                else if (data[i].data_kind == "2")
                {
                    name = characters[data[i].data_id].name;
                    sprite = AssetData.GetCharacterIcon(int.Parse(data[i].data_id));
                }


                // taked_on must be 14 digits in yyyyMMddHHmmss form or ParseExact throws; it is
                // shown again as yyyy/MM/dd HH:mm.
                var date = DateTime.ParseExact(data[i].taked_on, "yyyyMMddHHmmss", null);
                SetHistoryInfo(data[i].data_id, sprite, name, int.Parse(data[i].data_num), data[i].mission_name, "2", date.ToString("yyyy/MM/dd HH:mm"));
            }
        }

        public void SetHistoryInfo(string id, Sprite itemIcon, string itemName, int itemNumber, string title, string kind, string date)
        {
            if (historyInfos == null)
            {
                // Lazy allocation lets this overload run before any server list has been loaded.
                historyInfos = new HistoryInfo[displayMaximumNumber];
            }

            for (int i = 0; i < historyInfos.Length; i++)
            {
                // While free slots remain, the entry takes the first null slot, so filled slots
                // stay contiguous from index 0.
                if (historyInfos[i] == null)
                {
                    historyInfos[i] = new HistoryInfo(id, itemIcon, itemName, itemNumber, title, kind, date);
                    return;
                }
            }

            // When full, every entry shifts one slot toward 0 and the oldest object moves to the
            // end to be overwritten, e.g. slots A B C become B C A with A holding the new data.
            HistoryInfo info = historyInfos[0];
            int length = historyInfos.Length - 1;
            for (int i = 0; i < length; i++)
            {
                historyInfos[i] = historyInfos[i + 1];
            }
            historyInfos[length] = info;
            historyInfos[length].SetHistoryInfo(id, itemIcon, itemName, itemNumber, title, kind, date);
        }

        private void OnEnable()
        {
            if (historyInfos == null)
            {
                historyInfos = new HistoryInfo[displayMaximumNumber];
            }

            int number = GetHistoryInfoNumber();
            RectTransform[] items = scrollController.CreateNode(number, displayMaximumNumber);
            for (int i = 0; i < historyInfos.Length; i++)
            {
				// Node i shows slot number-1-i, so with 3 entries nodes 0, 1, 2 show slots 2, 1,
				// 0, newest first.
				int n = number - 1 - i;
				if (n < 0)
				{
					break;
				}
				if (historyInfos[n] != null)
                {
                    items[i].GetComponent<Present.Item.HistoryItem>().SetItem(historyInfos[n]);
                }
            }

            // The empty-history message is shown only when no slot is filled.
            message.gameObject.SetActive(number <= 0);

			if (!homeworkScene.IsInFirst)
			{
				Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);
			}
        }

        private int GetHistoryInfoNumber()
        {
            int number = 0;
            for (int i = 0; i < historyInfos.Length; i++)
            {
                if (historyInfos[i] != null)
                {
                    number++;
                }
            }
            return number;
        }

		public void setArrowVisible(bool flg)
		{
			if (Arrows != null)
			{
				// SetActive is called only when the arrows' state actually differs.
				if (GameObjectExtensions.GetActive(Arrows) != flg)
				{
					Arrows.SetActive(flg);
				}
			}
		}
	}
}
