/*
 * Runs the character menu as a three-slot looping carousel. The centre slot shows the selected
 * character, and the other two hold the previous and next character, taken from the team when the
 * selection belongs to one and from the character list otherwise. When the scroll comes to rest on
 * another slot, the selection steps one character in that direction and all three slots are
 * re-laid around the new centre, so three slots can cycle through any number of characters. Open
 * records the farm scene mode to return to and switches it to MENU; Close restores that mode.
 */
using System.Collections;
using UnityEngine;
using Game.Sound;
using Base.Ui;
using Game.Core.Data;

namespace Farm
{
    /// <summary>
    /// キャラクターメニューウィンドウ.
    /// </summary>
    public class CharacterMenuWindow : MonoBehaviour, IEscapeHandler
    {
        /// <summary>
        /// メニューのコンテンツの数.
        /// </summary>
        private static readonly int CONTENT_MAX = 3;
        
        /// <summary>
        /// ファームシーン.
        /// </summary>
        [SerializeField]
        private FarmScene farmScene = null;

        /// <summary>
        /// コンテンツ.
        /// </summary>
        [SerializeField]
        private CharacterMenuContent[] contents = new CharacterMenuContent[CONTENT_MAX];

        /// <summary>
        /// キャラクターパネル.
        /// </summary>
        [SerializeField]
        private CharacterListPanel characterListPanel = null;

        /// <summary>
        /// スクロールパネル.
        /// </summary>
        [SerializeField]
        private ScrollSnapAndLoop scrollPanel = null;

        [SerializeField]
        private GameObject LeftArrow = null;

        [SerializeField]
        private GameObject RightArrow = null;

        /// <summary>
        /// 選択されているキャラの情報を格納.
        /// </summary>
        private FarmScene.SelectCharacterInfo selectData = null;

        /// <summary>
        /// 直前の中央のキャラ.
        /// </summary>
        private int prevCenter;

        /// <summary>
        /// 直前のモード.
        /// </summary>
        private FarmScene.Mode prevMode;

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
            // Arrows are hidden while the scroll is being dragged or is still snapping. The coin
            // button focus follows the centre slot's coin shortage every frame.
            if (scrollPanel.IsDragOrIsSnapping())
            {
                SetArrow(false);
            }
            else
            {
                SetArrow(true);
            }

            if(contents[prevCenter] != null)
            {
                CommonMenuScene.SetFocusCoinButton(contents[prevCenter].IsShortageCoin());
            }

        }

        private void SetArrow(bool b)
        {
            LeftArrow.SetActive(b);
            RightArrow.SetActive(b);
        }

        /// <summary>
        /// メニュー開く.
        /// </summary>
        /// <param name="selectData">選択情報.</param>
        public void Open(FarmScene.SelectCharacterInfo selectData)
        {
            this.selectData = selectData;

            // モードを取る
            if (farmScene.GetMode() == FarmScene.Mode.FARM || farmScene.GetMode() == FarmScene.Mode.LIST)
            {
                // Only FARM or LIST is remembered as the mode to return to, so opening from any
                // other mode keeps the mode saved earlier.
                prevMode = farmScene.GetMode();
            }

            // 設定
            farmScene.SetActiveBlur(true);
            farmScene.SetTitle(FarmScene.Mode.MENU);
            farmScene.SetTicker(FarmScene.Mode.MENU);
            farmScene.SetMode(FarmScene.Mode.MENU);
            gameObject.SetActive(true);

            // Init turns scrolling off and SetContents fills the slots. Refresh then measures them
            // and turns scrolling back on when they are wider than the view. After that, the
            // centre slot (index 1) has its NEW mark removed and is centred one frame later.
            scrollPanel.Init();
            this.SetContents();
            scrollPanel.Refresh();
            contents[1].RemoveNew();
            Refresh();
            StartCoroutine(this.SetCenter(1));
        }

        /// <summary>
        /// 中央のIndex指定
        /// アクティブにしてから二フレーム目に実行しないとダメ
        /// </summary>
        /// <returns>二フレーム目に実行</returns>
        /// <param name="index">Index.</param>
        private IEnumerator SetCenter(int index)
        {
            // 二フレーム目に処理
            yield return null;
            scrollPanel.SetCenter(index);
        }

        /// <summary>
        /// コンテンツの情報の流し込み.
        /// </summary>
        private void SetContents(int center = 1)
        {
            // 自分の直前の人が前に、直後の人が後ろにくるように敷く
            FarmScene.SelectCharacterInfo data = this.GetNextCharacter(-1);
            FarmScene.SelectCharacterInfo postData = this.GetNextCharacter(1);

            // Slot indices wrap modulo three. With center 0, the previous character goes to slot 2
            // and the next to slot 1; with center 2, the previous goes to slot 1 and the next to
            // slot 0.
            contents[(center + CONTENT_MAX - 1) % CONTENT_MAX].Setup(data);
            contents[center].Setup(selectData);
            contents[(center + CONTENT_MAX + 1) % CONTENT_MAX].Setup(postData);

            // しぶしぶだが前回のキャラ保存.
            // コンテンツを流し終えたらセットする
            prevCenter = center;

            // コインのチェック
            CommonMenuScene.SetFocusCoinButton(contents[center].IsShortageCoin());
        }

        /// <summary>
        /// 表示更新.
        /// </summary>
        public void Refresh()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            foreach (CharacterMenuContent content in contents)
            {
                content.Refresh();
            }
        }

        /// <summary>
        /// 前後のみ更新.
        /// </summary>
        public void RefreshNext()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            // The list is re-sorted first so the neighbours reflect the changed character. The
            // side slots then get new neighbours, while the centre slot only refreshes, because
            // Setup would skip a character with the same id.
            characterListPanel.Sort();

            FarmScene.SelectCharacterInfo data = this.GetNextCharacter(-1);
            FarmScene.SelectCharacterInfo postData = this.GetNextCharacter(1);

            contents[(prevCenter + CONTENT_MAX - 1) % CONTENT_MAX].Setup(data);
            contents[prevCenter].Refresh();
            contents[(prevCenter + 1) % CONTENT_MAX].Setup(postData);
        }

        /// <summary>
        /// 閉じる.
        /// </summary>
        public void Close()
        {
            gameObject.SetActive(false);

            foreach (CharacterMenuContent content in this.contents)
            {
                // Disposing clears each slot's selection, so the next Open re-runs Setup even for
                // the same characters.
                content.Dispose();
            }

            // ボタンのフォーカスを初期化する
            CommonMenuScene.InitButtonFocus();

            // The saved mode is restored, and the title and ticker are reset only for LIST and
            // FARM.
            farmScene.SetMode(prevMode);

			if (farmScene.GetMode() == FarmScene.Mode.LIST)
			{
                farmScene.SetTicker(FarmScene.Mode.LIST);
                farmScene.SetTitle(FarmScene.Mode.FARM, false);
			}
            else if (farmScene.GetMode() == FarmScene.Mode.FARM)
            {
                farmScene.SetTitle(FarmScene.Mode.FARM);
                farmScene.SetTicker(FarmScene.Mode.FARM);
            }
        }

        /// <summary>
        /// 直前のモード.
        /// </summary>
        /// <returns>直前のモード.</returns>
        public FarmScene.Mode GetPrevMode()
        {
            return prevMode;
        }

        /// <summary>
        /// 閉じるボタン.
        /// </summary>
        public void OnClickClose()
        {
            Close();
            // Blur is turned off here rather than in Close, so a bare Close leaves it on.
            farmScene.SetActiveBlur(false);
        }

        /// <summary>
        /// ESCAPEが押された時の処理
        /// </summary>
        public bool OnEscape()
        {
            // 他の画面が開かれているなら処理なし
            if (!HomeScene.GetInstance().IsActiveAndFront()
                || this.farmScene.isOpen())
            {
                // Escape is left alone when the home scene is not in front or the farm scene
                // reports something open. Returning true means the key was consumed.
                return false;
            }

            this.OnClickClose();

            return true;
        }

        /// <summary>
        /// 停止時の処理.
        /// </summary>
        /// <param name="index">停止するインデックス.</param>
        public void OnStopCenter(int index)
        {
            // index is the slot that came to rest. The slot after the old centre (modulo three)
            // means one step forward, and any other different slot means one step back. Example:
            // with prevCenter 2, index 0 gives dir 1 and index 1 gives dir -1.
            int dir = index == (prevCenter + 1) % CONTENT_MAX ? 1 : -1;

            if (index == prevCenter)
            {
                return;
            }

            // selectData moves before SetContents because GetNextCharacter steps from it.
            selectData = this.GetNextCharacter(dir);

            SetContents(index);

            contents[index].RemoveNew();
        }

        /// <summary>
        /// Leftボタンを押す
        /// </summary>
        public void OnClickLeft()
        {
            // Left passes +1 and Right passes -1; the scroll uses the sign to choose which side's
            // child becomes the target.
            scrollPanel.Move(1);
        }

        /// <summary>
        /// Rightボタンを押す
        /// </summary>
        public void OnClickRight()
        {
            scrollPanel.Move(-1);
        }

        /// <summary>
        /// 次のキャラクターを調べる.
        /// </summary>
        /// <param name="dir">方向.</param>
        /// <returns>次のキャラクター.</returns>
        private FarmScene.SelectCharacterInfo GetNextCharacter(int dir)
        {
            // チーム情報の中にいるか
            if (selectData.teamData != null)
            {
                // Team members step through their team; other characters step through the
                // character list by their character data.
                return TeamingPanel.GetNextCharacter(selectData, dir);
            }

            return characterListPanel.GetNextCharacter(selectData.GetCharacterData(), dir);
        }
    }
}
