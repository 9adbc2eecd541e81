/*
 * Fills the present history list: on enable it requests the history from the server, sorts the
 * entries newest first and writes each item or character entry into a reused HistoryInfo slot and
 * its scroll node. The list is capped at the manager's display maximum. Failed requests go to
 * BaseSystem's exception handling.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Base.Util;
using Game.Core.Net;
using Game.Util;
using Present.Info;
using Present.UI;

namespace Present.Dialog
{
	public class HistoryDialog : MonoBehaviour
	{
		[SerializeField]
		private ScrollController scrollController;
		[SerializeField]
		private PresentManager presentManager;
		[SerializeField]
		private GameObject loading;
		[SerializeField]
		private GameObject Arrows;
		[SerializeField]
		private Text message;

		HistoryInfo[] historyInfos;

		void OnEnable()
		{
			//プレゼント数ノードを初期化
			if (historyInfos == null)
			{
				// The array is made once at the display maximum and reused on later openings, so
				// only its entries are refreshed.
				historyInfos = new HistoryInfo[presentManager.DisplayMaximumNumber];
			}

			StartCoroutine(GetPresentHistoryInfo());

		}

		public void setArrowVisible(bool flg)
		{
			// Does nothing if Arrows is not assigned or already in the requested state.
			if (Arrows != null && Arrows.GetActive() != flg)
			{
				Arrows.SetActive(flg);
			}
		}

		// プレゼントの履歴をストリーミングしてくるやつ
		IEnumerator GetPresentHistoryInfo()
		{
			loading.SetActive(true);
			var con = new PresentHistoryConnection(1);
			con.Connect(true);

			while (!con.isDone)
			{
				yield return null;
			}
			PresentHistoryResponse response = (PresentHistoryResponse)con.GetResponse();

			// Only an empty error with an HTTP OK code counts as success; otherwise an exception
			// is set for HandlingException if none is pending.
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				// プレゼント数の表示
				int present_num = int.Parse(response.present_total);
				// The empty-history message shows only when the server total is zero.
				if (present_num == 0)
				{
					message.gameObject.SetActive(true);
				}
				else
				{
					message.gameObject.SetActive(false);
				}
				// For example, with a total of 120 and a maximum of 100, only 100 nodes are made
				// and filled.
				if (present_num > presentManager.DisplayMaximumNumber)
				{
					present_num = presentManager.DisplayMaximumNumber;
				}
				RectTransform[] rect = scrollController.CreateNode(present_num, presentManager.DisplayMaximumNumber);

				// プレゼントの受領済み情報をリストに格納
				if (response.presents != null)
				{
					// Sorted by taked_on as a string, newest first; the loop then reads the first
					// present_num entries, so the array must hold at least that many.
					PresentResponseData[] presentData = response.presents.OrderByDescending(s => s.taked_on).ToArray();
					int present_num_rally = 0;
					for (int i = 0; i < present_num; i++)
					{
						PresentResponseData data = presentData[i];
						// An entry with a positive soul count is rewritten as an item of kind "1"
						// with a fixed item id and the soul count as its quantity.
						if (data.soul.ToInt() > 0)
						{
							data.data_id = "800501";
							data.data_kind = "1";
							data.data_num = data.soul;
						}
						string date = data.taked_on;
						// Takes the first 12 characters, so digits in the form YYYYMMDDhhmm become
						// "YYYY.MM.DD hh:mm"; each insert index already counts the characters
						// added before it.
						date = date.Substring(0, 12);
						date = date.Insert(4, ".");
						date = date.Insert(7, ".");
						date = date.Insert(10, " ");
						date = date.Insert(13, ":");

						switch (data.data_kind)
						{
							// アイテム
							case "1":
								PresentItemData itemdata = response.items[data.data_id];
								Sprite itemicon = Game.Core.Data.AssetData.GetItemIcon(data.data_id.ToInt());
								// present_num_rally moves only for kinds "1" and "2", so entries
								// of other kinds leave no gaps among the filled nodes.
								if (historyInfos[present_num_rally] == null)
								{
									historyInfos[present_num_rally] = new HistoryInfo(data.id, itemicon, itemdata.name, int.Parse(data.data_num), data.title, data.data_kind, date);
								}
								else
								{
									historyInfos[present_num_rally].SetHistoryInfo(data.id, itemicon, itemdata.name, int.Parse(data.data_num), data.title, data.data_kind, date);
								}
								rect[present_num_rally].GetComponent<Present.Item.HistoryItem>().SetItem(historyInfos[present_num_rally]);

								present_num_rally++;

								break;

							// キャラクター
							case "2":
								PresentCharacterData chadata = response.characters[data.data_id];
								Sprite chaIcon = Game.Core.Data.AssetData.GetCharacterIcon(data.data_id.ToInt());
								if (historyInfos[present_num_rally] == null)
								{
									historyInfos[present_num_rally] = new HistoryInfo(data.id, chaIcon, chadata.name, int.Parse(data.data_num), data.title, data.data_kind, date);
								}
								else
								{
									historyInfos[present_num_rally].SetHistoryInfo(data.id, chaIcon, chadata.name, int.Parse(data.data_num), data.title, data.data_kind, date);
								}
								rect[present_num_rally].GetComponent<Present.Item.HistoryItem>().SetItem(historyInfos[present_num_rally]);

								present_num_rally++;
								break;
						}
					}
				}
			}
			else if (BaseSystem.GetException() == null) { BaseSystem.SetException(new System.Exception()); }
			
			// Runs on both success and failure, before the loading indicator is hidden.
			BaseSystem.HandlingException();

			loading.SetActive(false);
		}
	}
}
