/*
 * Fills the item detail dialog from one item's display data and then calls the parameterless Init
 * overload.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Item
{
    public class ItemDetailDialog : MessageBox
    {
        [SerializeField]
        private Image itemIcon;

        [SerializeField]
        private Text itemName;

        [SerializeField]
        private Text itemNumber;

        [SerializeField]
        private Text itemDescription;

        [SerializeField]
        private Text numberRequiredPocket;

        public void Init(ItemScrollCreator.ItemInfo itemInfo)
        {
            this.itemIcon.sprite = itemInfo.itemIcon;
            this.itemName.text = itemInfo.itemName;
            // A count of 12 is shown as "×12".
            this.itemNumber.text = String.Concat("×", itemInfo.itemNumber);
            this.itemDescription.text = itemInfo.itemDescription;

            // The pocket label is optional, and when this field is not assigned the pocket count
            // is simply not shown.
            if (this.numberRequiredPocket != null)
            {
                this.numberRequiredPocket.text = itemInfo.numberRequiredPocket.ToString();
            }

            Init();
        }
    }
}
