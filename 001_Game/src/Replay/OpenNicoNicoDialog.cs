/*
 * Dialog shown after a replay that offers the live broadcast settings, video viewing, or closing.
 * setUp must run first: it calls the base Init and sets onClose so that closing plays the cancel
 * sound, opens the menu scene through the parent ReplayScene and sets the menu ticker. Each choice
 * button hides the dialog, opens the matching menu on the manager from CommonScene, sets the home
 * ticker and triggers home navigation.
 */
using Game.Sound;
using Replay;

namespace Replay
{
    /// <summary>
    /// リプレイ終了時、ニコニコ動画連携を行うかどうかの案内用ダイアログ
    /// </summary>
    class OpenNicoNicoDialog : MessageBox
    {
        // 親クラス
        private ReplayScene parent;

        /// <summary>
        /// 画面を初期化します。
        /// </summary>
        /// <param name="parentScene">親クラス</param>
        public void setUp(ReplayScene parentScene)
        {
            Init();
            parent = parentScene;
            // The close argument is ignored, so every close result leads back to the menu scene.
            onClose = (o) =>
            {
                SoundPlayer.PlaySe(SoundConstants.SE_BUTTON_CANCEL, false);
                parent.OpenScene(Game.Constants.SCENE_MENU, 2, false);
                TickerController.SetTickerMessage(TickerMaster.SCREEN_MENU, 0, 0);
            };
        }

        /// <summary>
        /// ニコニコ生放送プレイヤー押下時の処理です。
        /// </summary>
        public void onClickLive()
        {
            // Hides the dialog before opening the settings menu and going home.
            this.gameObject.SetActive(false);
            CommonScene.GetInstance().getNiconicoManager().OpenNiconicoLiveSettingMenu();
            TickerController.SetTickerMessage(TickerMaster.SCREEN_HOME, 0, 0);
            CommonMenuScene.GetInstance().OnClickHome();
        }

        /// <summary>
        /// ニコニコ視聴押下時の処理です。
        /// </summary>
        public void OnClickWatch()
        {
            this.gameObject.SetActive(false);
            CommonScene.GetInstance().getNiconicoManager().OpenNiconicoMenu();
            TickerController.SetTickerMessage(TickerMaster.SCREEN_HOME, 0, 0);
            CommonMenuScene.GetInstance().OnClickHome();
        }
    }
}
