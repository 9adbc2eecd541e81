/*
 * One page of the detail window's scroll view: it holds a selected character and mode, passes them
 * on to the character and info panes, and clears the character's new flag. DetailWindow calls
 * Setup for the center page and its neighbors, and Setup skips a page that already shows the same
 * character in the same mode. RemoveNew sends a server request only for characters marked new and
 * reports completion to the farm scenario.
 */
using UnityEngine;
using System;
using System.Collections;
using Game.Core.Net;
using Game.Util;
using Base.Util;

namespace Farm
{
    public class DetailContent : MonoBehaviour
    {
        [SerializeField]
        private FarmScene farmScene;
        [SerializeField]
        private CharacterListPanel characterListPanel;
        [SerializeField]
        private CharacterPane characterPane;
        [SerializeField]
        private InfoPane infoPane;

        FarmScene.Mode mode;
        FarmScene.SelectCharacterInfo selectData;

        CharacterData characterData;


        void Start()
        {

        }

        void Update()
        {

        }

        public void Setup(FarmScene.SelectCharacterInfo selectData, FarmScene.Mode mode = FarmScene.Mode.DETAIL)
        {
            // Example: scrolling brings back a page already showing character 12 in DETAIL;
            // nothing is reloaded and RemoveNew is not called again.
            if (characterData != null && selectData.GetCharacterData().id == characterData.id && mode == this.mode)
            {
                return;
            }

            this.selectData = selectData;
            this.characterData = selectData.GetCharacterData();
            SetMode(mode);
            RemoveNew();
        }

        /// <summary>
        /// Clearing characterData makes the next Setup run even for the same character.
        /// </summary>
        public void Dispose()
        {
            characterPane.Dispose();
            characterData = null;
        }

        public void SetMode(FarmScene.Mode mode)
        {
            this.mode = mode;
            characterPane.Setup(mode, characterData);
            infoPane.Setup(mode, characterData);
        }

        public bool IsShortageCoin()
        {
            return infoPane.IsShortageCoin();
        }

        public bool IsShortageDiamond()
        {
            return infoPane.IsShortageDiamond();
        }

        public void Refresh()
        {
            // Inactive pages, such as the side pages outside DETAIL mode, are skipped.
            if (!gameObject.activeSelf) return;
            infoPane.Refresh();
            characterPane.Refresh();
        }

        public void OnClickSwap()
        {
            farmScene.SetSelectedCharacter(selectData);
        }

        /// <summary>
        /// Characters that are not new complete the scenario step at once; new ones complete it
        /// only after the server request succeeds.
        /// </summary>
        public void RemoveNew()
        {
            if (characterData.isNew)
            {
                StartCoroutine(ConnectRemoveNew());
            }
            else
            {
                farmScene.FarmScenario.CompleteRemoveNew();
            }
        }

        private IEnumerator ConnectRemoveNew()
        {
            var con = new CharacterRemoveNewConnection(characterData.id.ToString());
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            // On failure CompleteRemoveNew is not called; a generic exception is set only if none
            // is pending.
            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                characterData.isNew = false;
                characterListPanel.Refresh();
                farmScene.FarmScenario.CompleteRemoveNew();
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }
            BaseSystem.HandlingException();
        }
    }
}
