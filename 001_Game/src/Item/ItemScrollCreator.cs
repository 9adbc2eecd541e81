/*
 * Builds the item list for one category each time the object is enabled. ItemScene supplies the
 * items as dictionaries keyed from 0. Each non-empty dictionary fills the scroll controller at the
 * same index with ItemWindow nodes, and tapping a node opens the detail dialog for that item. At
 * the end the frame, the empty-list text and scrolling are switched to match what was found.
 */
using Present.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Item
{
    [RequireComponent(typeof(ScrollRect))]
    public class ItemScrollCreator : MonoBehaviour
    {
        /// <summary>
        /// Display form of an item, handed to ItemWindow and ItemDetailDialog, with the icon
        /// already resolved to a sprite.
        /// </summary>
        [Serializable]
        public class ItemInfo
        {
            public Sprite itemIcon;
            public string itemName;
            public int itemNumber;
            [Multiline]
            public string itemDescription;
            public int numberRequiredPocket;
        }

        [Serializable]
        public class Category
        {
            public ScrollController scrollController;
            public ItemInfo[] itemInfos;
        }

        [SerializeField]
        private Category[] categorys;

        [SerializeField]
        private ItemDetailDialog itemDetailDialog;

        [SerializeField]
        private GameObject noItemText;

        [SerializeField]
        private GameObject frame;

        /// <summary>
        /// This is the number of dictionary slots requested from ItemScene, and so the number of
        /// categorys entries that can be read.
        /// </summary>
        private static readonly int RENDER_CATEGORY_MAX = 2;

        [SerializeField]
        private ItemScene.ItemCategory categoryID;

        [SerializeField]
        private ItemScene parentScene;
        
        void OnEnable()
        {
            int num = 0;
            int i = 0;
            int j = 0;

            // Every slot starts as an empty dictionary, so a slot ItemScene does not fill counts
            // as empty rather than null.
            var list = new System.Collections.Generic.Dictionary<int, ItemScene.ItemInfo>[RENDER_CATEGORY_MAX];

            for (i = 0; i < RENDER_CATEGORY_MAX; i++)
            {
                list[i] = new System.Collections.Generic.Dictionary<int, ItemScene.ItemInfo>();
            }

            parentScene.getItemList(ref list, categoryID);
    
            for (i = 0; i < list.Length; i++)
            {
                if (list[i].Count > 0)
                {
                    Category category = categorys[i];
                    // list[i][j] below looks entries up by key j. This works because ItemScene
                    // numbers each dictionary's keys 0, 1, 2 and so on in insertion order.
                    RectTransform[] rectTransformArray = category.scrollController.CreateNode(list[i].Count, list[i].Count);

                    for (j = 0; j < list[i].Count; j++)
                    {
                        ItemInfo itemInfo = new ItemInfo();
                        ItemWindow component = rectTransformArray[j].GetComponent<ItemWindow>();

                        itemInfo.itemName = list[i][j].itemName;
                        itemInfo.itemIcon = parentScene.getItemIcon(list[i][j].itemId);
                        itemInfo.itemNumber = list[i][j].itemNumber;
                        itemInfo.itemDescription = list[i][j].itemDescription;
                        itemInfo.numberRequiredPocket = list[i][j].numberRequiredPocket;

                        // The callback ignores its argument and opens the dialog with the itemInfo
                        // captured for this node.
                        component.Init(itemInfo, delegate(ItemInfo param)
                        {
                            this.itemDetailDialog.Init(itemInfo);
                        });
                    }

                    this.categorys[i].scrollController.SetTopPosition();

                    // num counts the categories that had at least one item.
                    num++;
                }
            }

            // With at most one non-empty category, list[0] decides the layout. If it has items,
            // the frame shows and scrolling is enabled, and if not, the empty text shows and
            // scrolling stops. With two or more non-empty categories the frame always shows.
            if (num <= 1)
            {
                if (list[0].Count > 0)
                {
                    frame.SetActive(true);
                    noItemText.SetActive(false);
                    this.GetComponent<ScrollRect>().enabled = true;
                }
                else
                {
                    frame.SetActive(false);
                    noItemText.SetActive(true);
                    this.GetComponent<ScrollRect>().enabled = false;
                }
            }
            else
            {
                frame.SetActive(true);
                noItemText.SetActive(false);
                this.GetComponent<ScrollRect>().enabled = true;
            }
        }
    }
}
