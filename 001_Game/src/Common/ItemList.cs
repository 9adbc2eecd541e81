/*
 * Shows an item icon with up to three count digits and, when tapped, a description popup for three
 * seconds. Init must run first: it fills the text, hides the popup, records defaultRoot and
 * itemRoot and keeps an optional result-screen reward. OnClickItem moves the popup under itemRoot
 * and starts viewItemName, which later moves it back under defaultRoot and hides it. The
 * viewItemNameCoroutine field lets a new tap cancel the running timer.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Common
{
    public class ItemList : MonoBehaviour
    {
        /// <summary>
        /// Index 0 is the ones digit, 1 the tens and 2 the hundreds; countNumberSprites is indexed
        /// by the digit value 0-9.
        /// </summary>
        [SerializeField] private Image[] countNumberImages = new Image[3];
        [SerializeField] private Sprite[] countNumberSprites = new Sprite[10];

        [SerializeField]
        private Text itemDescriptionText;
        [SerializeField]
        private GameObject itemDescriptionObject;

        private bool permitDescription = false;

        // リザルト画面用
        private RaceResultShowReward reward = null;

        // コルーチンの状態保持用
        private IEnumerator viewItemNameCoroutine = null;

        private Transform defaultRoot = null;
        private Transform itemRoot = null;

        /// <summary>
        /// defaultRoot is the item's own parent at this moment, and the popup returns there after
        /// each display. The popup object is returned to the caller, and a null reward leaves any
        /// earlier reward in place.
        /// </summary>
        public GameObject Init(string description, int count, Transform itemRoot, bool active=true, bool permitDescription=true, RaceResultShowReward reward=null)
        {
            itemDescriptionText.text = description;
            itemDescriptionObject.SetActive(false);
            SetCount(count);

            // 初めは非表示
            gameObject.SetActive(active);

            // アイテムの説明が出現
            this.permitDescription = permitDescription;

            // オブジェクトの保持
            defaultRoot = transform.parent;
            this.itemRoot = itemRoot;

            if (reward != null)
            {
                this.reward = reward;
            }

            return itemDescriptionObject;
        }


        // アイテムの所持本数.一桁3本目以降,二桁2本目から見えないように設定
        private void SetCount(int count)
        {
            // Leading digits are hidden rather than drawn as zero: 7 shows only index 0, 42 shows
            // indices 0 and 1, and 105 shows all three as 1, 0 and 5.
            countNumberImages[1].gameObject.SetActive(count > 9);
            countNumberImages[2].gameObject.SetActive(count > 99);

            countNumberImages[2].sprite = countNumberSprites[(count / 10 / 10) % 10];
            countNumberImages[1].sprite = countNumberSprites[(count / 10) % 10];
            countNumberImages[0].sprite = countNumberSprites[(count) % 10];
        }

        // アイテムの詳細を出すことを許可
        public void PermitDescription()
        {
            permitDescription = true;
        }

        // Itemをクリックしたときに呼ばれる
        public void OnClickItem()
        {
            if (reward != null)
            {
                reward.DeleteTreasureItemName(itemDescriptionObject);
            }

            itemDescriptionObject.transform.SetParent(itemRoot);

            if (permitDescription)
            {
                // Stopping the old routine also skips its move back to defaultRoot, so a second
                // tap within three seconds keeps the popup up and restarts the full three seconds.
                if (viewItemNameCoroutine != null)
                {
                    StopCoroutine(viewItemNameCoroutine);
                    viewItemNameCoroutine = null;
                }
                viewItemNameCoroutine = viewItemName();
                StartCoroutine(viewItemNameCoroutine);
            }
        }

        // アイテム名の表示
        private IEnumerator viewItemName()
        {
            itemDescriptionObject.SetActive(true);
            yield return new WaitForSeconds(3.0f);
            itemDescriptionObject.transform.SetParent(defaultRoot);
            itemDescriptionObject.SetActive(false);
        }
    }
}
