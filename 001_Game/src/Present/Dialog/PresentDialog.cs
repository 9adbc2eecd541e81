/*
 * Drives one tab of the gift box. It fetches the pending gift list from the server, fills a
 * fixed-size array of PresentInfo entries, and hands each active entry to a PresentItem row in the
 * scroll view. The isAbility setting picks which endpoint and text setting are used. The
 * isAcquired flag skips refetching on re-enable until a claim or a row callback clears it. Rows
 * report back through OnUpdate, and a bulk claim posts every active id, shows the collective
 * receipt and refetches. Claims also clear the paired dialog's flag, so the other tab reloads the
 * next time it is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Data;
using Base.Util;
using Game.Core.Net;

namespace Present.Dialog
{
	public class PresentDialog : MonoBehaviour
	{
		[SerializeField]
		private PresentManager presentManager;

		[SerializeField]
		private UI.ScrollController scrollController;

		[SerializeField]
		private IndividualReceiptDialog individualReceiptDialog;

		[SerializeField]
		private CollectiveReceiptDialog collectiveReceiptDialog;

		[SerializeField]
		private HistoryDialog historyDialog;

		[SerializeField]
		private Button getsButton;

		[SerializeField]
		private Text message;

		[SerializeField]
		private Text totalNumber;

		[SerializeField]
		private UI.Tab tab;

		[SerializeField]
		private Button historyButton;

		[SerializeField]
		private GameObject mark;

		[SerializeField]
		private GameObject totalWindow;

		[SerializeField]
		private GameObject loading;

		/// <summary>
		/// Set in the inspector. It selects the stamina endpoint and the stamina day setting, is
		/// copied into every PresentInfo, and is sent as 1 or 0 with bulk claims.
		/// </summary>
		[SerializeField]
		private bool isAbility;

		[SerializeField]
		private GameObject otherMark;
		
		[SerializeField]
		private GameObject Arrows;

		[SerializeField]
		private Text descriptionText;

		/// <summary>
		/// Row transforms returned by the scroll controller; row n receives the n-th active entry
		/// in presentInfos order.
		/// </summary>
		private RectTransform[] items;

		/// <summary>
		/// Sized once in Awake to DisplayMaximumNumber, then cleared and refilled on each fetch, so
		/// trailing slots stay null when fewer gifts arrive.
		/// </summary>
		private Info.PresentInfo[] presentInfos;

		private int[] ids;

		/// <summary>
		/// Holds the server's present_total after a fetch, or the local active count after an
		/// expiry; it drives the empty state and the counter.
		/// </summary>
		private int presentInfoNumber;

		/// <summary>
		/// Last bulk claim response. It is nulled at the start of each claim and read by
		/// AwakeSoulConversion.
		/// </summary>
		private PresentGetResponse presentGetRes;

		/// <summary>
		/// Both fetch coroutines return at once while this is true, so re-enabling the dialog keeps
		/// the list already shown.
		/// </summary>
		private bool isAcquired;

		/// <summary>
		/// The paired tab's dialog; claims here reset its isAcquired so it refetches when next
		/// enabled.
		/// </summary>
		[SerializeField]
		private PresentDialog otherDialog;

		/// <summary>
		/// Passing false makes the next OnEnable fetch from the server again.
		/// </summary>
		public void setAcquired(bool flag)
		{
			isAcquired = flag;
		}

		/// <summary>
		/// Counts active entries first so ids can be sized exactly, then fills it in array order;
		/// e.g. slots [active, null, expired, active] give a two-element array.
		/// </summary>
		public void OnClickGetsButton()
		{
			int number = 0;
			for(int i = 0; i < presentInfos.Length; i++)
			{
				if(presentInfos[i] != null && presentInfos[i].IsActive)
				{
					number++;
				}
			}
			
			// The id array holds exactly the active entries and is capped at the array length.
			int maxNum = number;
			if(maxNum > presentInfos.Length)
			{
				maxNum = presentInfos.Length;
			}
			
			// Inactive or null entries are skipped, so every slot holds an active gift id.
			ids = new int[maxNum];
			number = 0;
			// The loop walks the whole array so every active gift is claimed.
			for(int i = 0; i < presentInfos.Length && number < ids.Length; i++)
			{
				if(presentInfos[i] != null && presentInfos[i].IsActive)
				{
					ids[number] = StringUtil.ToInt(presentInfos[i].Id);
					number++;
				}
			}

			StartCoroutine(GetPresentGetInfo(ids));
		}

		void Awake()
		{
			// Awake runs before OnEnable, so the array exists before the first CreateItem; its
			// length never changes afterwards.
			presentInfos = new Info.PresentInfo[presentManager.DisplayMaximumNumber];
		}
		
		void Start()
		{
			// The inspector text is a format template whose placeholder is filled once with the
			// integer setting for this tab's kind.
			if( isAbility ){
				descriptionText.text = string.Format(descriptionText.text, SettingMaster.Get<int>( "days_present_stamina" ) );
			}else{
				descriptionText.text = string.Format(descriptionText.text, SettingMaster.Get<int>( "days_present" ) );
			}
		}

		void OnEnable()
		{
			// Each enable requests the list, but the coroutine stops immediately if isAcquired is
			// still set.
			CreateItem();
		}

		/// <summary>
		/// Callback given to every row. Expired rebuilds from the local array without a request,
		/// GetPresent forces both tabs to refetch, and UpperLimit changes nothing.
		/// </summary>
		private void OnUpdate(Item.PresentItem.Type type, Info.PresentInfo presentInfo)
		{
			switch(type)
			{
			case Item.PresentItem.Type.Expired:
				// The expired entry already has IsActive false, so the recount drops it; e.g. 4
				// active rows become 3.
				presentInfoNumber = GetPresentInfoNumber();
				SetItem(presentInfoNumber);
				break;
			case Item.PresentItem.Type.GetPresent:
				isAcquired = false;
				otherDialog.setAcquired(false);
				CreateItem();
				break;
			case Item.PresentItem.Type.UpperLimit:
				break;
			}
		}

		private void CreateItem()
		{
			if(isAbility)
			{
				StartCoroutine(GetPresentStaminaInfo());
			}
			else
			{
				StartCoroutine(GetPresentInfo());
			}
		}

		private void setOtherMark(int number)
		{
			if( number == 0 )
			{
				otherMark.SetActive(false);
			}
			else
			{
				otherMark.SetActive(true);
			}
		}

		private void SetItem(int presentInfoNumber)
		{
			// Rows are requested for presentInfoNumber with DisplayMaximumNumber as the second
			// argument; the loop below fills only as many rows as there are active entries.
			items = scrollController.CreateNode(presentInfoNumber, presentManager.DisplayMaximumNumber);

			// At zero the bulk button is disabled and the empty message replaces the mark.
			if(presentInfoNumber == 0)
			{
				getsButton.interactable = false;
				message.gameObject.SetActive(true);
				mark.SetActive(false);
			}
			else
			{
				getsButton.interactable = true;
				message.gameObject.SetActive(false);
				mark.SetActive(true);
			}

			// The counter text stops at 999; e.g. a total of 1200 shows 999.
			totalNumber.text = presentInfoNumber > 999 ? "999" : presentInfoNumber.ToString();
			int number = 0;
			for(int i = 0; i < presentInfos.Length; i++)
			{
				if(presentInfos[i] != null && presentInfos[i].IsActive)
				{
					items[number].GetComponent<Item.PresentItem>().SetItem(presentInfos[i], individualReceiptDialog, presentManager, loading, OnUpdate);
					number++;
				}
			}
		}

		/// <summary>
		/// Stamina variant of GetPresentInfo with the same UI reset, polling and error path, but
		/// every entry is treated as an item and looked up in response.items without a key check.
		/// </summary>
		IEnumerator GetPresentStaminaInfo()
		{
			if( isAcquired )
			{
				yield break;
			}
			
			loading.SetActive(true);
			totalWindow.SetActive(false);
			getsButton.interactable = false;
			message.gameObject.SetActive(false);
			mark.SetActive(false);
			otherMark.SetActive(false);
			PresentStaminaConnection con = new PresentStaminaConnection(1);
			con.Connect(true);
			// Polled once per frame until the connection reports done, with the loading overlay
			// shown meanwhile.
			while(!con.isDone)
			{
				yield return null;
			}
			PresentStaminaResponse response = con.GetResponse();
			if(string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				presentInfoNumber = int.Parse(response.present_total);
				// Clearing drops entries from the previous fetch, so rows from an old list cannot
				// reappear.
				Array.Clear(presentInfos, 0, presentInfos.Length);
				if(response.presents != null)
				{
					int number = 0;
					foreach(PresentResponseData data in response.presents)
					{
						PresentItemData item = response.items[data.data_id];
						UnityEngine.Sprite icon = AssetData.GetItemIcon(StringUtil.ToInt(data.data_id));
						
						Dictionary<string, PresentItemData> items = response.items;
						// Entries are written from index 0 into the cleared array.
						presentInfos[number] = new Info.PresentInfo(data.id, icon, item.name, int.Parse(data.data_num), data.title, data.data_kind, response.now, data.until, isAbility);
						presentInfos[number].RewardItemKind = StringUtil.ToInt(items[data.data_id].item_kind_id);
						number++;
					}
				}

				SetItem(presentInfoNumber);
				setOtherMark(int.Parse(response.present_other_total));
				totalWindow.SetActive(true);
			}
			else
			{
				// A generic exception is recorded only when none is pending, so an error already
				// set elsewhere is kept for HandlingException.
				if(BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception());
				}
			}
			BaseSystem.HandlingException();
			loading.SetActive(false);

			// Set even after a failed request, so this tab does not retry until a claim clears the
			// flag.
			isAcquired = true;
		}

		/// <summary>
		/// Normal-gift fetch. It resets the UI, waits for PresentConnection, then converts item
		/// ("1") and character ("2") entries. Other kinds, and ids missing from the lookup tables,
		/// are skipped without taking a slot.
		/// </summary>
		IEnumerator GetPresentInfo()
		{
			if( isAcquired )
			{
				yield break;
			}
			
			loading.SetActive(true);
			totalWindow.SetActive(false);
			getsButton.interactable = false;
			message.gameObject.SetActive(false);
			mark.SetActive(false);
			otherMark.SetActive(false);

			PresentConnection con = new PresentConnection(1);
			con.Connect(true);

			while(!con.isDone)
			{
				yield return null;
			}

			PresentResponse response = con.GetResponse();
			if(string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				presentInfoNumber = int.Parse(response.present_total);
				Array.Clear(presentInfos, 0, presentInfos.Length);
				
				if(response.presents != null)
				{
					int number = 0;
					foreach(PresentResponseData data in response.presents)
					{
						switch(data.data_kind)
						{
							case PresentManager.PRESENT_KIND_ITEM:
								if(response.items.ContainsKey(data.data_id))
								{
									ItemResponseData item = response.items[data.data_id];
									UnityEngine.Sprite icon = AssetData.GetItemIcon(StringUtil.ToInt(data.data_id));

									presentInfos[number] = new Info.PresentInfo(data.id, icon, item.name, int.Parse(data.data_num), data.title, data.data_kind, response.now, data.until, isAbility);
									presentInfos[number].RewardItemKind = StringUtil.ToInt(item.item_kind_id);
									number++;
								}
								break;
							case PresentManager.PRESENT_KIND_CHARACTER:
								if(response.characters.ContainsKey(data.data_id))
								{
									PresentCharacterData character = response.characters[data.data_id];
									UnityEngine.Sprite icon = AssetData.GetCharacterIcon(StringUtil.ToInt(data.data_id));

									presentInfos[number] = new Info.PresentInfo(data.id, icon, character.name, int.Parse(data.data_num), data.title, data.data_kind, response.now, data.until, isAbility);
									// Characters have no item kind, so 0 is stored.
									presentInfos[number].RewardItemKind = 0;
									number++;
								}
								break;
						}
					}
				}

				SetItem(presentInfoNumber);
				setOtherMark(int.Parse(response.present_other_total));
				totalWindow.SetActive(true);

				// Unlike the stamina fetch, the flag is set only on success, so a failed load
				// retries on the next enable.
				isAcquired = true;
			}
			else
			{
				if(BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception());
				}
			}
			BaseSystem.HandlingException();
			loading.SetActive(false);
		}

		/// <summary>
		/// Bulk claim. Coin and diamond are read before the request and compared after it to tell
		/// the receipt dialog whether each one rose.
		/// </summary>
		IEnumerator GetPresentGetInfo(int[] ids)
		{
			// Both tabs are marked stale before the request so each refetches on its next enable.
			isAcquired = false;
			otherDialog.setAcquired(false);

			presentGetRes = null;
			loading.SetActive(true);

			long coin = UserData.GetPlayerData().coin;
			long diamond = UserData.GetPlayerData().diamond;

			PresentGetConnection con = new PresentGetConnection(ids, isAbility?1:0);
			con.Connect(true);
			while(!con.isDone)
			{
				yield return null;
			}
			PresentGetResponse response = con.GetResponse();

			if(string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				bool coinincrease = UserData.GetPlayerData().coin > coin ? true : false;
				bool diamondincrease = UserData.GetPlayerData().diamond > diamond ? true : false;
				presentGetRes = response;

				int failedNum = int.Parse(response.failed_num);
				// When every id was refused, only the limit warning is shown and the list is not
				// refetched.
				if( (ids.Length == int.Parse(response.failed_present_num)) )
				{	// 受取回数と同数
					collectiveReceiptDialog.SetDialog("<color=red>※所持上限を超えたため、プレゼントがもらえませんでした。</color>", string.Empty, AwakeSoulConversion, false, false);
				}
				else if( failedNum > 0 )
				{	// 失敗 かつ 受取回数と異なる
					// failed_present_num counts refused presents; the rest of ids were received.
					int gettedNum = ids.Length - int.Parse(response.failed_present_num);
					collectiveReceiptDialog.SetDialog(gettedNum + "件のプレゼントをもらいました。", "<color=red>※所持上限を超えたため、一部プレゼントがもらえませんでした。</color>", AwakeSoulConversion, coinincrease, diamondincrease);
					// The refetch goes through because isAcquired was cleared at the start of the
					// claim.
					CreateItem();
				}
				else
				{	// 成功
					collectiveReceiptDialog.SetDialog(ids.Length + "件のプレゼントをもらいました。", string.Empty, AwakeSoulConversion, coinincrease, diamondincrease);
					CreateItem();
				}
				collectiveReceiptDialog.gameObject.SetActive(true);
			}
			else
			{
				if(BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception());
				}
			}
			BaseSystem.HandlingException();
			
			loading.SetActive(false);
		}

		/// <summary>
		/// Callback handed to the collective receipt; it passes soul_convert from the last
		/// successful claim.
		/// </summary>
		public void AwakeSoulConversion()
		{
			CommonMenuScene.GetInstance().AwakeSoulSonversion(presentGetRes.soul_convert);
		}

		#region "Show hide arrow"
        /// <summary>
        /// Changes state only when it differs, and does nothing when no arrow object is assigned;
        /// PresentScene calls it every frame.
        /// </summary>
        public void setArrowVisible( bool flg ){
            if( null != Arrows && Arrows.GetActive() != flg )
            {
                Arrows.SetActive(flg);
            }
        }
        #endregion

		/// <summary>
		/// Counts non-null active entries in the local array, independent of the server total.
		/// </summary>
		private int GetPresentInfoNumber()
		{
			int number = 0;
			for(int i = 0; i < presentInfos.Length; i++)
			{
				if(presentInfos[i] != null && presentInfos[i].IsActive)
				{
					number++;
				}
			}
			return number;
		}
	}
}
