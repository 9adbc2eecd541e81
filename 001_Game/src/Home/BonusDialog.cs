/*
 * Opens the base message box, then fills in a name and shows either a character or an item icon
 * with its matching message.
 */
using System.Collections.Generic;
using Base.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Home
{
	public class BonusDialog : MessageBox
	{
		[SerializeField]
		private Image characterIcon;
		[SerializeField]
		private Image itemIcon;
		[SerializeField]
		private Text itemName;
		[SerializeField]
		private List<GameObject> messages;

		void Start()
		{

		}

		void Update()
		{

		}

		public void Open(bool isCharacter, Sprite icon, string itemName, System.Action<int> onClose = null)
		{
			base.Open(onClose);
			this.itemName.text = itemName;

			// Element 0 is the item message and element 1 the character message, so the list needs
			// at least two entries.
			messages[0].SetActive(!isCharacter);
			messages[1].SetActive(isCharacter);

			if (isCharacter)
			{
				characterIcon.sprite = icon;
			}
			else
			{
				itemIcon.sprite = icon;
				itemIcon.SetNativeSize();
			}
		}

	}
}
