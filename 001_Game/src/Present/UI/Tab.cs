/*
 * Switches a set of tabs. Clicking a button selects its entry in infos: that entry's dialog is
 * shown, its SwitchingImage is marked on and it is lifted to the end of the sibling order. Every
 * other entry is reset and its dialog hidden. An optional marker follows the selected button's
 * height, and allOffButton resets only the buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Present.UI
{
    /// <summary>
    /// タブ切り替え用のクラス
    /// </summary>
    public class Tab : MonoBehaviour
    {
        /// <summary>
        /// 管理するボタンとダイアログの情報
        /// </summary>
        [System.Serializable()]
        public class Info
        {
            public Button button;
            public GameObject dialog;
        }

        /// <summary>
        /// 管理するデータ
        /// </summary>
        [SerializeField]
        private Info[] infos;
        // 選択中のタブのY座標に合わせて移動させるオブジェクト
        [SerializeField]
        private UnityEngine.Transform arrowY;


        /// <summary>
        /// Entries with a null button are skipped, so their dialogs are left untouched; every entry
        /// with a button needs a SwitchingImage component and a dialog.
        /// </summary>
        public void OnClick(Button activeButton)
        {
            if (this.infos == null)
            {
                return;
            }

            for (int i = 0; i < this.infos.Length; ++i)
            {
                if (this.infos[i].button != null)
                {
                    if (this.infos[i].button == activeButton)
                    {
                        this.infos[i].button.interactable = false;
                        this.infos[i].button.GetComponent<Quest.UI.SwitchingImage>().SetIsOn(true);
                        // The selected tab goes last so it draws above the others, while
                        // unselected tabs are moved to the front in the order visited; with
                        // entries A, B, C and B selected, the tabs end in the order C, A, B.
                        this.infos[i].button.transform.SetAsLastSibling();
                        this.infos[i].dialog.SetActive(true);

                        if (arrowY != null)
                        {
                            Vector3 newPosition = (arrowY.position);
                            // Only y follows the button, in world space; the marker keeps its own
                            // x and z.
                            newPosition.y = this.infos[i].button.transform.position.y;
                            arrowY.position = (newPosition);
                        }
                    }
                    else
                    {
                        this.infos[i].button.interactable = true;
                        this.infos[i].button.GetComponent<Quest.UI.SwitchingImage>().SetIsOn(false);
                        this.infos[i].button.transform.SetAsFirstSibling();
                        this.infos[i].dialog.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// タブSE再生処理
        /// </summary>
        public void OnClickTabPlaySE()
        {
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
        }

        /// <summary>
        /// ボタンを全てオフに
        /// </summary>
        public void allOffButton()
        {
            // Unlike OnClick, this leaves every dialog as it is and leaves no button selected.
            for (int i = 0; i < this.infos.Length; ++i)
            {
                if (this.infos[i].button != null)
                {
                    this.infos[i].button.interactable = true;
                    this.infos[i].button.GetComponent<Quest.UI.SwitchingImage>().SetIsOn(false);
                    this.infos[i].button.transform.SetAsFirstSibling();
                }
            }
        }
    }
}
