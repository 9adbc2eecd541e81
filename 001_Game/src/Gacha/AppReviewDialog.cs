/*
 * Shows a store review prompt after a gacha draw that produced a character of reality 5, once per
 * reviewDialogFlag, and not at all after the player rates or declines. Open makes the decision and
 * sets IsAppReview to block the gacha back button. Every close path goes through CloseDialog,
 * which clears that flag and plays the button's close animation before deactivating.
 */
using System.Collections;
using UnityEngine;
using Game.Core.Net;
using Base.Ui;

namespace Gacha
{
    public class AppReviewDialog : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        private ButtonAnimationController button;

        private void OnEnable()
        {
            StartCoroutine(button.Active());
        }

        public bool Open()
        {
            // A saved reviewFlag means the player already rated or declined; the dialog is hidden
            // and Open returns false from then on.
            if (SaveData.GetInstance().reviewFlag)
            {
                gameObject.SetActive(false);
                return false;
            }
            if (Tutorial.TutorialScreen.Instance.GetIsTutorial())
            {
                return false;
            }
            GachaData data = UserData.GetGachaData();
            GachaDrawResponse response = data.gachaDrawResponse;
            if (response == null) { return false; }
            if (response.characters == null) { return false; }

            // ★５キャラ排出しているのに、レビューポップアップが表示されていない時だけ
            if (!data.reviewDialogFlag) { return false; }

            // The first character with reality 5 shows the dialog and clears reviewDialogFlag, so
            // later draws show nothing until that flag is set true again.
            foreach (CharacterResponseData character in response.characters.Values)
            {
                if (character.reality == "5")
                {
                    gameObject.SetActive(true);

                    // レビューポップアップ状態変更
                    data.reviewDialogFlag = false;

                    // 戻るボタンは押せなくする
                    GachaScene.GetInstance().IsAppReview = true;

                    // フッターが見えなくなるので変更: MENU_FOOTER_CHEKE
                    CommonMenuScene.UpdateHomeButton();
                    CommonMenuScene.UpdateShopButton();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Later and close only hide the dialog, leaving reviewFlag false so a future qualifying
        /// draw can prompt again.
        /// </summary>
        public void OnNextTimeClick()
        {
            CloseDialog();
        }

        public void OnEvaluateClick()
        {
            // Rating saves reviewFlag and then opens the store page at ServerSettings.STORE_URL.
            SaveData.GetInstance().reviewFlag = true;
            CloseDialog();
            Application.OpenURL(ServerSettings.STORE_URL);
        }

        public void OnDoNotEvaluateClick()
        {
            SaveData.GetInstance().reviewFlag = true;
            CloseDialog();
        }

        public void OnCloseClick()
        {
            CloseDialog();
        }

        private void CloseDialog()
        {
            // 戻るボタンは開放
            GachaScene.GetInstance().IsAppReview = false;
            // 非表示になっているからメニューを表示させておく
            CommonMenuScene.UpdateHomeButton();
            CommonMenuScene.UpdateShopButton();
            StartCoroutine(Inactive());
        }

        private IEnumerator Inactive()
        {
            // Inactive is started rather than yielded; the wait uses GetInactiveTime so the object
            // is deactivated after the animation finishes.
            float inactiveTime = button.GetInactiveTime();
            StartCoroutine(button.Inactive());
            yield return new WaitForSeconds(inactiveTime);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Androidバックキー
        /// </summary>
        public bool OnEscape()
        {
            if (!GachaScene.GetInstance().IsActiveAndFront())
            {
                return false;
            }

            OnCloseClick();
            return true;
        }
    }
}
