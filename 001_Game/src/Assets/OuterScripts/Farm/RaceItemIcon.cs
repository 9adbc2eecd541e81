/*
 * Shows a race item slot: the item's icon, its count as up to four digit sprites, and a name label
 * that a tap shows for three seconds. SetRaceItem takes an item id. Id 0 means an empty slot with
 * the placeholder sprite and no count; other ids are looked up in the player's race items. OnClick
 * uses the data kept from that call.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Data;

namespace Farm
{
    /// <summary>
    /// レースアイテムアイコン.
    /// </summary>
    public class RaceItemIcon : MonoBehaviour
    {
        /// <summary>
        /// アイテムの画像.
        /// </summary>
        [SerializeField]
        private Image itemImage = null;

        /// <summary>
        /// アイテムが設定されていない時のデフォルト画像.
        /// </summary>
        [SerializeField]
        private Sprite nothingSprite = null;

        /// <summary>
        /// 数の部分の画像.
        /// </summary>
        [SerializeField]
        private Image[] numImages = new Image[4];
    
        /// <summary>
        /// 0-9の数の画像.
        /// </summary>
        [SerializeField]
        private Sprite[] numberSprites = new Sprite[10];
        
        /// <summary>
        /// 数の表示のルート.
        /// </summary>
        [SerializeField]
        private GameObject numRoot = null;

        /// <summary>
        /// アイテムの名前テキスト.
        /// </summary>
        [SerializeField]
        private Text itemNameText = null;
    
        /// <summary>
        /// データ.
        /// </summary>
        private RaceItemData data;

        /// <summary>
        /// 初期化.
        /// </summary>
        private void Start()
        {
        }
    
        /// <summary>
        /// 更新.
        /// </summary>
        private void Update()
        {
        }

        /// <summary>
        /// 競争中に使用するアイテムをセットアップ.
        /// </summary>
        /// <param name="id">競争中に使用するアイテムのID.</param>
        public void SetRaceItem(int id)
        {
            itemImage.sprite = this.GetRaceItemSprite(id);
            // Data and the name label are reset first, so an empty slot keeps nothing from a
            // previous item.
            data = null;
            SetActiveItemName(false);

            this.numRoot.SetActive(id > 0);

            if (id > 0)
            {
                // Non-zero ids are read from the player's raceItems by id, and the count and name
                // come from that entry.
                data = UserData.GetPlayerData().raceItems[id];
                this.SetItemCount(data.count);

                itemNameText.text = data.master.name;
            }
        }

        /// <summary>
        /// アイテムのスプライトを取得.
        /// </summary>
        /// <returns>アイテムのスプライト.</returns>
        /// <param name="id">ID.</param>
        private Sprite GetRaceItemSprite(int id)
        {
            if (id == 0)
            {
                return nothingSprite;
            }

            return AssetData.GetItemIcon(id);
        }

        /// <summary>
        /// アイテム数.
        /// </summary>
        /// <param name="num">アイテム数.</param>
        private void SetItemCount(int num)
        {
            numImages[0].gameObject.SetActive(false);
            numImages[1].gameObject.SetActive(false);
            numImages[2].gameObject.SetActive(false);
            // Leading digit images show only once the count reaches them; the ones digit image is
            // not toggled here. For 305, the thousands image is hidden, hundreds shows 3, tens
            // shows 0 and ones shows 5. Counts above 9999 show only their last four digits, so
            // 12345 shows 2345.
            numImages[0].gameObject.SetActive(num >= 1000);
            numImages[1].gameObject.SetActive(num >= 100);
            numImages[2].gameObject.SetActive(num >= 10);

            numImages[0].sprite = numberSprites[(num / 1000) % 10];
            numImages[1].sprite = numberSprites[(num / 100) % 10];
            numImages[2].sprite = numberSprites[(num / 10) % 10];
            numImages[3].sprite = numberSprites[num % 10];
        }

        /// <summary>
        /// 押下.
        /// </summary>
        public void OnClick()
        {
            // Cancelling pending invokes first means a repeat tap restarts the three-second timer,
            // so an earlier hide cannot cut it short.
            this.CancelInvoke();

            if (data == null) {
                return;
            }

            SetActiveItemName(true);
            // The hide method is invoked by its name string, so renaming InactiveItemName means
            // changing this string too.
            this.Invoke("InactiveItemName", 3f);
        }

        /// <summary>
        /// アイテム名を非表示にする.
        /// </summary>
        private void InactiveItemName()
        {
            SetActiveItemName(false);
        }

        /// <summary>
        /// アイテム名の表示切り替え.
        /// </summary>
        /// <param name="b">アクティブフラグ.</param>
        public void SetActiveItemName(bool b)
        {
            // The text's parent object is toggled, not the text itself.
            itemNameText.transform.parent.gameObject.SetActive(b);
        }
    }
}
