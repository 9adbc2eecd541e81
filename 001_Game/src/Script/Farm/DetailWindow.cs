/*
 * Runs the full-screen character detail window, a looping scroll of three pages in which the
 * center page shows the selection and, in DETAIL mode, the side pages show its neighbors from the
 * team or the character list. Open records the scene's mode, blocks scene changes and calls
 * SetMode, which fills the pages and recenters the scroll. When the scroll stops on another page,
 * OnStopCenter moves the selection one step and rebuilds the pages around the new center. Closing
 * goes to the farm, back to EVOLUTION, or to the selected-character menu depending on mode and
 * prevMode; Dispose raises disposed so Update and OnStopCenter stop working.
 */
using Base.Ui;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using Common.Ui;
using Game.Core.Net;
using Game.Util;

namespace Farm
{
    public class DetailWindow : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        private FarmScene farmScene;
        [SerializeField]
        private CharacterListPanel characterListPanel;
        /// <summary>
        /// Exactly CONTENT_MAX pages whose indices wrap modulo 3; page 1 starts as the center.
        /// </summary>
        [SerializeField]
        private DetailContent[] contents = new DetailContent[CONTENT_MAX];
        [SerializeField]
        private ScrollSnapAndLoop scrollPanel;
        [SerializeField]
        private CharacterMenuWindow selectedCharacterMenu;
        [SerializeField]
        private Button listButton;
        [SerializeField]
        private Button backButton;
        [SerializeField]
        private GameObject arrows;
        [SerializeField]
        private ButtonAnimationController button;
        [SerializeField]
        private GameObject trainingCount;

        FarmScene.Mode mode;
        /// <summary>
        /// Scene mode when Open was called; it decides where closing leads and whether the list
        /// button shows.
        /// </summary>
        private FarmScene.Mode prevMode;
        FarmScene.SelectCharacterInfo selectData;
        /// <summary>
        /// Index of the page showing selectData.
        /// </summary>
        int center;

        bool disposed = false;

        private static readonly int CONTENT_MAX = 3;

        void Start()
        {
        }

        void Update()
        {
            if (disposed)
            {
                return;
            }

            // The arrows hide while the scroll is dragged or snapping and return once it rests.
            if (mode == FarmScene.Mode.DETAIL)
            {
                if (scrollPanel.IsDragOrIsSnapping())
                {
                    arrows.SetActive(false);
                }
                else
                {
                    arrows.SetActive(true);
                }
            }

            // Every frame the coin and diamond menu buttons are focused according to the center
            // page's shortages.
            if (contents[center] != null)
            {
                CommonMenuScene.SetFocusCoinButton(contents[center].IsShortageCoin());
                CommonMenuScene.SetFocusDiamondButton(contents[center].IsShortageDiamond());
            }
        }

        public void Open(FarmScene.SelectCharacterInfo selectData, FarmScene.Mode mode = FarmScene.Mode.DETAIL)
        {
            prevMode = farmScene.GetMode();

            FarmScene.SetEnabledSceneChange(false);
            farmScene.SetActiveBlur(true);
            farmScene.SetTitle(mode, true);
            gameObject.SetActive(true);
            scrollPanel.Init();
            this.selectData = selectData;
            StartCoroutine(button.Active());
            SetMode(mode);
            // SetContents puts the selection in page 1 by default, so the new flag is cleared
            // there.
            contents[1].RemoveNew();
            disposed = false;
        }

        /// <summary>
        /// Example: center 1 puts the left neighbor in page 0 and the right in page 2; center 0
        /// puts left in (0 + 2) % 3 = 2 and right in 1.
        /// </summary>
        private void SetContents(int center = 1)
        {
            contents[center].Setup(selectData, mode);
            
            if (mode == FarmScene.Mode.DETAIL)
            {
                var left = GetNextCharacter(-1);
                var right = GetNextCharacter(1);
                contents[(center + CONTENT_MAX - 1) % CONTENT_MAX].Setup(left, FarmScene.Mode.DETAIL);
                contents[(center + 1) % CONTENT_MAX].Setup(right, FarmScene.Mode.DETAIL);
            }
            this.center = center;
        }

        /// <summary>
        /// Centering waits one frame, so it runs after the scroll Refresh in SetMode.
        /// </summary>
        private IEnumerator SetCenter(int index)
        {
            yield return null;
            scrollPanel.SetCenter(index);
        }

        /// <summary>
        /// Hides at once and restores the FARM title, unlike Close, which waits for the button
        /// animation and leaves the title to its caller.
        /// </summary>
        public void SetClose()
        {
            Dispose();
            gameObject.SetActive(false);
            FarmScene.SetEnabledSceneChange(true);
            farmScene.SetTitle(FarmScene.Mode.FARM, true);

            CommonMenuScene.InitButtonFocus();
        }

        private IEnumerator Close()
        {
            Dispose();
            CommonMenuScene.InitButtonFocus();
            yield return Inactive();
            gameObject.SetActive(false);
            FarmScene.SetEnabledSceneChange(true);
        }

        public void Dispose()
        {
            foreach (var content in contents)
            {
                content.Dispose();
            }
            disposed = true;
        }

        public void OnClickClose()
        {
            // EVOLUTION_AFTER steps back to EVOLUTION inside the window; windows opened from FARM
            // or LIST return to the farm; otherwise the selected-character menu is reopened.
            if (mode == FarmScene.Mode.EVOLUTION_AFTER)
            {
                SetMode(FarmScene.Mode.EVOLUTION);
            }
            else if (prevMode == FarmScene.Mode.FARM || prevMode == FarmScene.Mode.LIST)
            {
                GoToFarm(prevMode);
            }
            else
            {
                StartCoroutine(Close());
                selectedCharacterMenu.Open(selectData);
            }
        }

        public bool OnEscape()
        {
            // Declines the key when the home scene is not in front or farmScene reports itself
            // open.
            if (!HomeScene.GetInstance().IsActiveAndFront() || farmScene.isOpen())
            {
                return false;
            }

            OnClickClose();
            return true;
        }

        IEnumerator Inactive()
        {
            // Waits the button's inactive time while its animation runs as a separate coroutine.
            float inactiveTime = button.GetInactiveTime();

            StartCoroutine(button.Inactive());

            yield return new WaitForSeconds(inactiveTime);
        }

        public void OnClickList()
        {
            GoToFarm(selectedCharacterMenu.GetPrevMode());
        }

        private void GoToFarm(FarmScene.Mode prevMode)
        {
            StartCoroutine(Close());
            farmScene.SetActiveBlur(false);

            // Title and scene mode are restored only for FARM or LIST; the ticker follows whatever
            // mode the scene ends up in.
            if (prevMode == FarmScene.Mode.FARM || prevMode == FarmScene.Mode.LIST)
            {
                farmScene.SetTitle(prevMode, prevMode == FarmScene.Mode.FARM);
                farmScene.SetMode(prevMode);
            }

            farmScene.SetTicker(farmScene.GetMode());
        }

        public void SetMode(FarmScene.Mode mode)
        {
            farmScene.SetTitle(mode, true);
            farmScene.SetMode(mode);
            farmScene.SetTicker(mode);
            arrows.SetActive(mode == FarmScene.Mode.DETAIL);
            this.mode = mode;
            // The list button shows only when opened from MENU and not in EVOLUTION_AFTER; side
            // pages are active only in DETAIL.
            listButton.gameObject.SetActive(mode != FarmScene.Mode.EVOLUTION_AFTER && prevMode == FarmScene.Mode.MENU);
            trainingCount.SetActive(mode == FarmScene.Mode.TRAINING);
            contents[0].gameObject.SetActive(mode == FarmScene.Mode.DETAIL);
            contents[2].gameObject.SetActive(mode == FarmScene.Mode.DETAIL);
            SetContents();
            scrollPanel.Refresh(false);
            StartCoroutine(SetCenter(mode == FarmScene.Mode.DETAIL ? 1 : 0));
        }

        public FarmScene.Mode GetMode()
        {
            return mode;
        }

        public void Refresh()
        {
            if (!gameObject.activeSelf) return;
            foreach (var content in contents)
            {
                content.Refresh();
            }
        }

        public void OnStopCenter(int index)
        {
            if (disposed) return;
            if (mode != FarmScene.Mode.DETAIL) return;
            if (index == center) return;
            // Example: with center 1, index 2 = (1 + 1) % 3 gives +1 and index 0 gives -1; with
            // center 2, index 0 = (2 + 1) % 3 gives +1.
            var dir = index == (center + 1) % CONTENT_MAX ? 1 : -1;
            selectData = GetNextCharacter(dir);
            SetContents(index);
            contents[index].RemoveNew();
        }

        public void OnClickLeft()
        {
            scrollPanel.Move(1);
        }

        public void OnClickRight()
        {
            scrollPanel.Move(-1);
        }

        private FarmScene.SelectCharacterInfo GetNextCharacter(int dir)
        {
            // Characters picked from a team step through the team order; others step through the
            // character list.
            if (selectData.teamData != null)
            {
                return TeamingPanel.GetNextCharacter(selectData, dir);
            }
            else
            {
                return characterListPanel.GetNextCharacter(selectData.GetCharacterData(), dir);
            }
        }

        /// <summary>
        /// Returns the bitwise OR of the unmet conditions, or 0 when all are met. Example: below
        /// levelMax and short of coin gives ERROR_LEVEL_MAX | ERROR_COIN.
        /// </summary>
        public static int CheckEvolution(CharacterData characterData)
        {
            int error = 0;

            var coin = UserData.GetPlayerData().coin;

            if (characterData.level < characterData.master.levelMax)
            {
                error = error | ErrorMessage.ERROR_LEVEL_MAX;
            }

            if (!CheckItem(characterData))
            {
                error = error | ErrorMessage.ERROR_EVOLUTION_ITEM;
            }

            if (coin < characterData.master.evolutionCoin)
            {
                error = error | ErrorMessage.ERROR_COIN;
            }

            return error;
        }

        /// <summary>
        /// Checks item slots A to E; a slot whose id is 0 or less is ignored, and the result is
        /// false if any required count exceeds the owned count.
        /// </summary>
        private static bool CheckItem(CharacterData characterData)
        {
            bool result = true;
            CharacterMaster master = characterData.master;

            if (master.evolutionItemAId > 0)
            {
                int num = PlayerData.GetItemCount(master.evolutionItemAId);
                if (num < master.evolutionItemANum)
                {
                    result = false;
                }
            }

            if (master.evolutionItemBId > 0)
            {
                int num = PlayerData.GetItemCount(master.evolutionItemBId);
                if (num < master.evolutionItemBNum)
                {
                    result = false;
                }
            }

            if (master.evolutionItemCId > 0)
            {
                int num = PlayerData.GetItemCount(master.evolutionItemCId);
                if (num < master.evolutionItemCNum)
                {
                    result = false;
                }
            }

            if (master.evolutionItemDId > 0)
            {
                int num = PlayerData.GetItemCount(master.evolutionItemDId);
                if (num < master.evolutionItemDNum)
                {
                    result = false;
                }
            }

            if (master.evolutionItemEId > 0)
            {
                int num = PlayerData.GetItemCount(master.evolutionItemEId);
                if (num < master.evolutionItemENum)
                {
                    result = false;
                }
            }

            return result;
        }
    }
}
