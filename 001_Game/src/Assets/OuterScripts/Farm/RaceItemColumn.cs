/*
 * Shows one race item row with its icon, name, count, description and pocket value, and reports a
 * tap to the race item window by the item's master id. Setup disables the row's button and greys
 * it when the item is not owned or the pocket check fails, turning the failing figures red. The
 * set marker can be toggled later without a full Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Data;

namespace Farm
{
    /// <summary>
    /// 競走中道具.
    /// </summary>
    public class RaceItemColumn : MonoBehaviour
    {
        /// <summary>
        /// レースアイテムウィンドウ.
        /// </summary>
        [SerializeField]
        private RaceItemWindow raceItemWindow = null;

        /// <summary>
        /// アイコン.
        /// </summary>
        [SerializeField]
        private Image iconImage = null;

        /// <summary>
        /// セットしてある画像.
        /// </summary>
        [SerializeField]
        private GameObject setImage = null;
        
        /// <summary>
        /// 名前.
        /// </summary>
        [SerializeField]
        private Text nameText = null;

        /// <summary>
        /// 所持数.
        /// </summary>
        [SerializeField]
        private Text labelText = null;
    
        /// <summary>
        /// 個数のテキスト.
        /// </summary>
        [SerializeField]
        private Text numText = null;
        
        /// <summary>
        /// 説明.
        /// </summary>
        [SerializeField]
        private Text description= null;

        /// <summary>
        /// ポケットテキスト.
        /// </summary>
        [SerializeField]
        private Text pocketText = null;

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
        /// 初期化.
        /// </summary>
        /// <param name="data">データ.</param>
        /// <param name="isEnabled">持ってるか.</param>
        /// <param name="isSet">登録されているか.</param>
        /// <param name="isPoket">ポケット入ってるか.</param>
        public void Setup(RaceItemData data, bool isEnabled, bool isSet, bool isPoket)
        {
            this.data = data;
            iconImage.sprite = AssetData.GetItemIcon(data.master.id);
            // The set marker shows whether the item is registered; SetTeamItem toggles the same
            // object later.
            setImage.gameObject.SetActive(isSet);
            nameText.text = data.master.name;
            numText.text = data.count.ToString();
            description.text = data.master.description;
            pocketText.text = data.master.pocket.ToString();

            // もってない時の処理
            if (!isEnabled)
            {
                GetComponent<Button>().interactable = false;
                // Multiplying by Color.gray halves the RGB channels, so white becomes (0.5, 0.5,
                // 0.5) with alpha unchanged.
                iconImage.color *= Color.gray;
                labelText.color = Color.red;
                numText.color = Color.red;
            }

            // ポケット数足りない系の処理
            if (!isPoket)
            {
                // The pocket text turns red and the button is disabled even for an owned item.
                pocketText.color = Color.red;
                GetComponent<Button>().interactable = false;
                // The icon is darkened here only for owned items, since an unowned one was already
                // darkened above. This keeps it from being halved twice in one call.
                if (isEnabled)
                {
                    iconImage.color *= Color.gray;
                }
            }
        }

        /// <summary>
        /// データを取る.
        /// </summary>
        /// <returns>データ.</returns>
        public RaceItemData GetData()
        {
            return data;
        }

        /// <summary>
        /// チームにいる様にする.
        /// </summary>
        /// <param name="b">チーム画像表示.</param>
        public void SetTeamItem(bool b)
        {
            setImage.gameObject.SetActive(b);
        }

        /// <summary>
        /// ボタン押下.
        /// </summary>
        public void OnClick()
        {
            // The window is given only the master id of the data stored by Setup.
            raceItemWindow.OnClickItem(data.master.id);
        }
    }
}
