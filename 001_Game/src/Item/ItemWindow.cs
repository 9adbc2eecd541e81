/*
 * Shows one item's icon and count and passes the stored item back to the click callback given at
 * Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Item
{
    public class ItemWindow : MonoBehaviour
    {
        [SerializeField]
        private Image itemIcon;

        [SerializeField]
        private Text itemNumber;

        private ItemScrollCreator.ItemInfo itemInfo;

        private Action<ItemScrollCreator.ItemInfo> onClickItemIcon;

        public void Init(ItemScrollCreator.ItemInfo itemInfo, Action<ItemScrollCreator.ItemInfo> onClickItemIcon)
        {
            this.itemInfo = itemInfo;
            this.onClickItemIcon = onClickItemIcon;
            this.itemIcon.sprite = itemInfo.itemIcon;
            // A count of 3 is shown as "×3".
            this.itemNumber.text = String.Concat("×", itemInfo.itemNumber);
        }

        public void OnClickItemIcon()
        {
            // A click before Init, or with a null callback, does nothing.
            if (this.onClickItemIcon != null)
            {
                this.onClickItemIcon(this.itemInfo);
            }
        }
    }
}
