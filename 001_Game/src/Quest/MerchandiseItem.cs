/*
 * One selectable item row: Init stores the ID and callback, shows the count and disables the
 * button when the count is not positive. The inSet marker's active state is the selection;
 * OnClickButton flips it, then, when a callback is set, plays the press animation and a sound and
 * calls back, while Start and Reset clear it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
    /// <summary>
    /// アイテム一個ごとの処理
    /// </summary>
    public class MerchandiseItem : MonoBehaviour
    {
        /// <summary>
        /// ボタン
        /// </summary>
        [SerializeField]
        private Button button = null;

        /// <summary>
        /// 選ばれた時の画像
        /// </summary>
        [SerializeField]
        private GameObject inSet = null;

        /// <summary>
        /// 数テキスト
        /// </summary>
        [SerializeField]
        private Text numberText = null;

        /// <summary>
        /// 数タイトル（色設定用）
        /// </summary>
        [SerializeField]
        private Text numberTitle = null;

        /// <summary>
        /// ゼロの時の数テキストの色
        /// </summary>
        [SerializeField]
        private Color zeroNumber;


        /// <summary>
        /// ボタンを押した時の処理
        /// </summary>
        private System.Action onClickButton = null;

        /// <summary>
        /// ID
        /// </summary>
        private int id;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="id">アイテムID</param>
        /// <param name="number">所持数</param>
        /// <param name="onClickButton">ボタンを押した時の処理</param>
        public void Init(int id, int number, System.Action onClickButton)
        {
            this.id = id;
            this.onClickButton = onClickButton;

            //※想定外だけど100 ~ 102のアイテム数がマイナス値で取得できた時のため
            if (number <= 0)
            {
                // Zero or negative count: the row cannot be clicked and any selection is cleared;
                // a positive count leaves the current selection as it is.
                button.interactable = false;
                inSet.SetActive(false);
                numberText.color = zeroNumber;
            }
            else
            {
                button.interactable = true;
                numberText.color = numberTitle.color;
            }

            // Negative values are shown as they are, for example -1 becomes ×-1.
            numberText.text = "×" + number;
        }

        /// <summary>
        /// ID取得
        /// </summary>
        public int Id
        {
            get{return id;}
        }

        /// <summary>
        /// ボタンを押した時の処理
        /// </summary>
        public void OnClickButton()
        {
            inSet.SetActive(!inSet.activeSelf);

            if(onClickButton != null)
            {
                //ボタンを押した時は押下だから逆
                Animator anim = GetComponent<Animator>();
                // Expects an Animator on this object with a ButtonPressed state, restarted from
                // time 0 on every click.
                anim.Play("ButtonPressed", 0, 0);
                // Checked after the toggle: selecting plays SE_SHOP_COIN and deselecting plays
                // SE_SHOP_STONE.
                if (inSet.activeSelf)
                {
                    Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_SHOP_COIN);
                }
                else
                {
                    Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_SHOP_STONE);
                }

                onClickButton();
            }
        }

        /// <summary>
        /// inSetのゲームオブジェクトから選択中かどうか判定して返す
        /// </summary>
        public bool GetIsInSet()
        {
            return inSet.activeSelf;
        }

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            inSet.SetActive(false);
        }

        private void Start()
        {
            inSet.SetActive(false);
        }
    }
}
