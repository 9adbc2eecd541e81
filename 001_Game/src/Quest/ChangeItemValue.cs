/*
 * Shows a panel for choosing among three items whose IDs and owned counts come from a
 * MemberBoostItemsConnection request. The first Open, and the first after Reset, runs the request
 * in a coroutine and shows the dialog only if it succeeds; later opens show the loaded dialog at
 * once. Opening hides any visible race or team confirmation panel and the return button,
 * remembering which panels were visible so Inactive can restore them after the button's close
 * animation. Each item click rechecks whether any item is selected and switches all sets and
 * button sprites on or off together.
 */
using System.Collections;
using Base.Ui;
using Base.Util;
using Game;
using Game.Core;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
    /// <summary>
    /// 所持アイテムの数を変更するクラス
    /// </summary>
    public class ChangeItemValue : MonoBehaviour, IEscapeHandler
    {
        /// <summary>
        /// Content panel; hidden at the start of Open and shown only once item data is in place.
        /// </summary>
        [SerializeField]
        private GameObject dialog = null;

        /// <summary>
        /// Filled from boost_items element 0; characterExp and treasureBoxItem take elements 1 and
        /// 2.
        /// </summary>
        [SerializeField]
        private MerchandiseItem piyoCoin;

        [SerializeField]
        private MerchandiseItem characterExp;

        [SerializeField]
        private MerchandiseItem treasureBoxItem;

        /// <summary>
        /// お得アイテム
        /// </summary>
        [SerializeField]
        private SwitchController[] sets = null;

        /// <summary>
        /// Every image here gets onButtonSprite while any item is selected and offButtonSprite
        /// otherwise, in step with sets.
        /// </summary>
        [SerializeField]
        private Image[] buttonImages = null;

        [SerializeField]
        private Sprite onButtonSprite = null;

        [SerializeField]
        private Sprite offButtonSprite = null;

        /// <summary>
        /// レース確認
        /// </summary>
        [SerializeField]
        private GameObject raceConfirmation = null;

        /// <summary>
        /// チーム確認
        /// </summary>
        [SerializeField]
        private GameObject teamConfirmation = null;

        /// <summary>
        /// okボタンを押した時にsetActive(false)するため尻尾撮り回避すべく
        /// </summary>
        [SerializeField]
        private GameObject returnButton = null;

        /// <summary>
        /// 値書き換え
        /// </summary>
        private bool isActive = false;

        /// <summary>
        /// レース確認出てた
        /// </summary>
        private bool isRaceConfirmation = false;

        /// <summary>
        /// チーム確認出てた
        /// </summary>
        private bool isTeamConfirmation = false;

        /// <summary>
        /// ボタンのアニメ
        /// </summary>
        private ButtonAnimationController button;

        /// <summary>
        /// ボタンのアニメの非アクティブ時間
        /// </summary>
        private float inactveTime = 0f;

        /// <summary>
        /// 開く
        /// </summary>
        public void Open()
        {
            // Hidden first so the panel is not shown while the request runs; the else branch below
            // shows it again when data is already loaded.
            dialog.SetActive(false);

            gameObject.SetActive(true);

            //その他ポップアップが出ていたら終了させる
            if (QuestScene.GetInstance() != null)
            {
                QuestScene.GetInstance().SetActiveBlur(true);
            }
            if (EventMenuScene.GetInstance() != null)
            {
                EventMenuScene.GetInstance().SetActiveBlur(true);
            }

            // Must run before the panel is used: it records which confirmation panels were visible
            // so Inactive can bring them back.
            CloseConfirmation();

            if (!isActive)
            {
                // isActive is false on the first open and after Reset, so item counts are fetched
                // again then.
                StartCoroutine(ConnectMemberBoostItems());
            }
            else
            {
                dialog.SetActive(true);
            }
        }
        /// <summary>
        /// Only panels active in the hierarchy set their flag, so a panel that was already hidden
        /// stays hidden after close. The return button is hidden regardless and shown again at the
        /// end of Inactive.
        /// </summary>
        private void CloseConfirmation()
        {
            if (raceConfirmation != null && raceConfirmation.activeInHierarchy)
            {
                isRaceConfirmation = true;
                raceConfirmation.SetActive(false);
            }

            if (teamConfirmation != null && teamConfirmation.activeInHierarchy)
            {
                isTeamConfirmation = true;
                teamConfirmation.SetActive(false);
            }

            if (returnButton != null)
            {
                returnButton.SetActive(false);
            }
        }

        /// <summary>
        /// 有効になった時の処理
        /// </summary>
        private void OnEnable()
        {
            // Runs whenever the object becomes active, including when Open activates it, so the
            // button's appear animation replays each time; the cached component is what
            // InactiveAnim uses on close.
            button = GetComponentInChildren<ButtonAnimationController>();
            if (button != null)
            {
                StartCoroutine(button.Active());
            }
        }

        /// <summary>
        /// お得アイテム取得
        /// </summary>
        private IEnumerator ConnectMemberBoostItems()
        {
            var connection = new MemberBoostItemsConnection();
            connection.Connect(true);

            while (!connection.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
            {
                MemberBoostItemsResponse response = connection.GetResponse();
                MemberItemResponseData[] items = response.boost_items;

                // Response entries are mapped by position, each row gets OnClickItemButton as its
                // callback, and isActive is set only after all three are initialised.
                piyoCoin.Init(items[0].item_id.ToInt(), items[0].item_num.ToInt(), OnClickItemButton);
                characterExp.Init(items[1].item_id.ToInt(), items[1].item_num.ToInt(), OnClickItemButton);
                treasureBoxItem.Init(items[2].item_id.ToInt(), items[2].item_num.ToInt(), OnClickItemButton);

                dialog.SetActive(true);
                isActive = true;
            }
            else
            {
                // An exception already recorded is kept; a generic one is stored only when none
                // exists, and then the panel is closed.
                if (BaseSystem.GetException() == null)
                {
                    BaseSystem.SetException(new System.Exception());
                }
                OnClose(false);
            }
            BaseSystem.HandlingException();
        }

        /// <summary>
        /// アイテム選択ボタンを押した時の処理
        /// </summary>
        private void OnClickItemButton()
        {
            //最低一つでも選ばれている時
            if (piyoCoin.GetIsInSet() || (characterExp.GetIsInSet() || treasureBoxItem.GetIsInSet()))
            {
                // Selection is re-read from all three items on every click, so the result does not
                // depend on which item was clicked or in what order.
                for (int i = 0; i < sets.Length; ++i)
                {
                    sets[i].SetOn();
                }

                for (int i = 0; i < buttonImages.Length; i++)
                {
                    buttonImages[i].sprite = onButtonSprite;
                }
            }
            else
            {
                for (int i = 0; i < sets.Length; ++i)
                {
                    sets[i].SetOff();
                }

                for (int i = 0; i < buttonImages.Length; i++)
                {
                    buttonImages[i].sprite = offButtonSprite;
                }
            }
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void OnClose(bool bSe = true)
        {
            // Unity cannot start a coroutine on an inactive object, so closing an already hidden
            // panel does nothing.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(Inactive());
            }
        }

        /// <summary>
        /// 非アクティブ
        /// </summary>
        private IEnumerator Inactive()
        {
            yield return InactiveAnim();

            gameObject.SetActive(false);

            //ポップアップがまだ表示されているならブラーを張る
            if (QuestScene.GetInstance() != null)
            {
                QuestScene.GetInstance().SetActiveBlur(false);
                QuestScene.GetInstance().SetActiveBlur(true);
            }
            if (EventMenuScene.GetInstance() != null)
            {
                //再度ブラーを張らないと選択できてしまうため
                EventMenuScene.GetInstance().SetActiveBlur(false);

                // The event menu blur stays on only when the team confirmation, restored below,
                // was open before.
                if (isTeamConfirmation)
                {
                    EventMenuScene.GetInstance().SetActiveBlur(true);
                }
            }

            // Brings back the panels CloseConfirmation hid; the flags are cleared afterwards so
            // the next Open records fresh state.
            if (isRaceConfirmation)
            {
                raceConfirmation.SetActive(true);
            }
            if (isTeamConfirmation)
            {
                teamConfirmation.SetActive(true);
            }

            if (returnButton != null)
            {
                returnButton.SetActive(true);
            }

            isRaceConfirmation = false;
            isTeamConfirmation = false;
        }

        /// <summary>
        /// エスケープ
        /// </summary>
        public bool OnEscape()
        {
            // Escape is handled only when the parent's RaceRunCheck reports active and no dialog
            // is open; otherwise false is returned and the panel stays. Expects a RaceRunCheck on
            // the parent object.
            RaceRunCheck raceRunCheck = transform.parent.gameObject.GetComponent<RaceRunCheck>();
            if (!raceRunCheck.isOnActivate() || raceRunCheck.isOpenDialog())
                return false;

            OnClose();
            return true;
        }

        /// <summary>
        /// リセットする。
        /// </summary>
        public void Reset()
        {
            piyoCoin.Reset();
            characterExp.Reset();
            treasureBoxItem.Reset();

            OnClose(false);

            for (int i = 0; i < sets.Length; ++i)
            {
                sets[i].SetOff();
            }
            for (int i = 0; i < buttonImages.Length; i++)
            {
                buttonImages[i].sprite = offButtonSprite;
            }
            // Cleared so the next Open fetches the counts again.
            isActive = false;
        }

        /// <summary>
        /// 非アクティブアニメーションを流す
        /// </summary>
        private IEnumerator InactiveAnim()
        {
            if (button != null)
            {
                // Without a button the wait uses the stored inactveTime, which starts at 0.
                inactveTime = button.GetInactiveTime();

                StartCoroutine(button.Inactive());
            }

            yield return new WaitForSeconds(inactveTime);
        }
    }
}
