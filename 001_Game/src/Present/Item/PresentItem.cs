/*
 * One row of the gift list. SetItem fills the icon, name and title from a PresentInfo and keeps
 * the dialog's callback, then every frame the row recomputes the time left and shows it in days.
 * When time runs out, or a single claim posted from the row's button finishes, the row reports
 * Expired, UpperLimit or GetPresent once and drops the callback. A claim opens the individual
 * receipt dialog and compares coin and diamond before and after to flag increases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Game.Core.Data;
using Game.Core.Net;

namespace Present.Item
{
	public class PresentItem : MonoBehaviour
	{
		public enum Type
		{
			UpperLimit,
			Expired,
			GetPresent,
		}

		/// <summary>
		/// Separator between the name and the count; e.g. count 3 reads as the name, then "   × 3".
		/// </summary>
		public const string ITEM_NAME_SPACE = "   × ";

		[SerializeField]
		private Image itemIcon;

		[SerializeField]
		private Image characterIcon;

		[SerializeField]
		private Text itemName;

		[SerializeField]
		private Text title;

		[SerializeField]
		private Text dueDate;

		private Dialog.IndividualReceiptDialog individualReceiptDialog;

		private Info.PresentInfo presentInfo;

		private GameObject loading;

		private int[] ids;

		/// <summary>
		/// Dialog callback, set to null after its first call so each row reports at most one event.
		/// </summary>
		private Action<Type, Info.PresentInfo> update;

		public void SetItem(Info.PresentInfo presentInfo, Dialog.IndividualReceiptDialog individualReceiptDialog, PresentManager presentManager, GameObject loading, Action<Type, Info.PresentInfo> update)
		{
			// Kind "2" uses the character image and every other kind the item image; a null sprite
			// hides the visible image.
			if (presentInfo.Kind == PresentManager.PRESENT_KIND_CHARACTER)
			{
				itemIcon.enabled = false;
				characterIcon.sprite = presentInfo.ItemIcon;
				characterIcon.enabled = (presentInfo.ItemIcon == null)? false : true;
			}
			else
			{
				itemIcon.sprite = presentInfo.ItemIcon;
				itemIcon.enabled = (presentInfo.ItemIcon == null)? false : true;
				characterIcon.enabled = false;
			}

			itemName.text = presentInfo.ItemName + ITEM_NAME_SPACE + presentInfo.ItemNumber;
			title.text = presentInfo.Title;
			this.presentInfo = presentInfo;
			this.individualReceiptDialog = individualReceiptDialog;
			this.loading = loading;
			this.update = update;
			// Shows the due date at once instead of waiting for the first Update.
			SetDueDate();
		}

		public void OnClickGetButton()
		{
			// The one-element array is reused across clicks; only its single slot is overwritten.
			if(ids == null)
			{
				ids = new int[1];
			}

			// Parsed with int.Parse, so a non-numeric id throws before any request is sent.
			ids[0] = int.Parse(presentInfo.Id);
			StartCoroutine(GetPresentGetInfo(ids));
		}

		void Update()
		{
			SetDueDate();
		}

		/// <summary>
		/// Recomputes the time left each call; at zero or below it reports Expired once and leaves
		/// the old due-date text.
		/// </summary>
		private void SetDueDate()
		{
			if(presentInfo == null)
			{
				return;
			}

			presentInfo.Update();
			if(presentInfo.Second <= 0.0f)
			{
				if(update != null)
				{
					update(Type.Expired, presentInfo);
					update = null;
				}
			}
			else
			{
				// The float is cast to int before the integer division, so days round down; e.g.
				// 100000 s gives 1 day and 50000 s gives 0, which shows the short-time text.
				int day = (int)presentInfo.Second / (60 * 60 * 24);
				if(day == 0)
				{
					dueDate.text = "期限　" + "あと残りわずか";
				}
				else
				{
					dueDate.text = "期限　" + "あと　" + day + "日";
				}
			}
		}

		IEnumerator GetPresentGetInfo(int[] ids)
		{
			loading.SetActive(true);

			long coin = UserData.GetPlayerData().coin;
			long diamond = UserData.GetPlayerData().diamond;

			PresentGetConnection con = new PresentGetConnection(ids, presentInfo.IsAbility?1:0);
			con.Connect(true);
			while(!con.isDone)
			{
				yield return null;
			}
			PresentGetResponse response = con.GetResponse();
			if(string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				// Icon and text are read from the row before the callback runs, since the callback
				// can rebuild the list.
				Sprite icon = presentInfo.Kind == PresentManager.PRESENT_KIND_ITEM ? itemIcon.sprite : characterIcon.sprite;
				string itemName = this.itemName.text;
				string kind = presentInfo.Kind;

				// Any refusal shows the limit warning with no soul data, and the dialog's handler
				// ignores UpperLimit.
				if(Int32.Parse(response.failed_num) > 0)
				{
					individualReceiptDialog.Open(icon, itemName, title.text, "<color=red>※所持上限を超えたため、プレゼントがもらえませんでした。</color>", kind, null, 0, false, false);
					if(update != null)
					{
						update(Type.UpperLimit, presentInfo);
						update = null;
					}
				}
				else
				{
					bool coinincrease = UserData.GetPlayerData().coin > coin ? true : false;
					bool diamondincrease = UserData.GetPlayerData().diamond > diamond ? true : false;
					individualReceiptDialog.Open(icon, itemName, title.text, "プレゼントをもらいました。", kind, response.soul_convert, presentInfo.RewardItemKind, coinincrease, diamondincrease);
					if (response.soul_convert != null && response.items != null)
					{
						individualReceiptDialog.activePiyoSoulText();
					}
					if(update != null)
					{
						// Marked inactive before the callback so the dialog's recount and any bulk
						// ids leave it out.
						presentInfo.IsActive = false;
						update(Type.GetPresent, presentInfo);
						update = null;
					}
				}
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
	}
}
