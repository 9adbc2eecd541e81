/*
 * Shows one reward row. Setup sets and enables the icon, name and count, prefixes the count with
 * ×, so "3" shows as ×3, and activates the row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
    public class RankUpRewardItem : MonoBehaviour
    {
        [SerializeField]
        Image icon;
        [SerializeField]
        Text itemName;
        [SerializeField]
        Text itemNum;

        void Start()
        {
        }

        void Update()
        {
        }

        public void Setup(Sprite icon, string itemName, string itemNum)
        {
            this.icon.sprite = icon;
            this.icon.enabled = true;
            this.itemName.text = itemName;
            this.itemName.enabled = true;
            this.itemNum.text = "×" + itemNum;
            this.itemNum.enabled = true;
            gameObject.SetActive(true);
        }
    }
}
