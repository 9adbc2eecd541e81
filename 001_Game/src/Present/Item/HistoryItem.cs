/*
 * Fills one history row from a HistoryInfo. Character gifts (kind "2") use the character image and
 * all others use the item image, and that image is hidden when no sprite is given.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Present.Item
{
	public class HistoryItem : MonoBehaviour
	{
    	[SerializeField]
		private Image itemIcon;

		[SerializeField]
		private Image characterIcon;

		[SerializeField]
		private Text itemName;

		[SerializeField]
		private Text title;

		[SerializeField]
		private Text date;
		
		public void SetItem(Info.HistoryInfo historyInfo)
		{
			if (historyInfo.Kind == PresentManager.PRESENT_KIND_CHARACTER)
			{
				itemIcon.enabled = false;
				characterIcon.sprite = historyInfo.ItemIcon;
				characterIcon.enabled = (historyInfo.ItemIcon == null)? false : true;
				characterIcon.preserveAspect = true;
			}
			else
			{
				itemIcon.sprite = historyInfo.ItemIcon;
				itemIcon.preserveAspect = true;
				itemIcon.enabled = (historyInfo.ItemIcon == null)? false : true;
				characterIcon.enabled = false;
			}

			// Uses the same name-and-count layout as PresentItem rows; the date string follows a
			// fixed received-date label unchanged.
			itemName.text = historyInfo.ItemName + "   × " + historyInfo.ItemNumber;
			title.text = historyInfo.Title;
			date.text = "もらった日: " + historyInfo.Date;
		}
	}
}
