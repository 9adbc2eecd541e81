/*
 * Yes/no dialog for agreeing to the service terms before the replay is linked to the live
 * broadcast feature. setUp calls the base Init and sets onClose to act on the result code: 0
 * closes the parent window, 1 saves the agreement through ReplayScene and then shows the next
 * dialog, and any other value does nothing. The two button handlers open fixed terms pages with
 * Application.OpenURL.
 */
using Common;
using UnityEngine;

namespace Replay
{
    /// <summary>
    /// ニコニコ生放送連携時に出すダイアログ風画面
    /// </summary>
    class TermsServiceDialog : YesNoDialog
    {
        // 親クラス
        private ReplayScene parent;
        private readonly string NICONICO_AGREE_PAGE = "https://account.nicovideo.jp/rules/account";
        private readonly string NICONICO_LIVE_AGREE_PAGE = "http://live.nicovideo.jp/static/rule.html";

        /// <summary>
        /// 画面を初期化します。
        /// </summary>
        /// <param name="parentScene">親クラス</param>
        public void setUp(ReplayScene parentScene)
        {
            Init();
            parent = parentScene;
            onClose = (o) =>
            {
                if (o == 0)
                {
                    parent.closeWindow();
                }

                if (o == 1)
                {
                    // The agreement is saved before the next dialog is shown.
                    parent.saveNiconicoAgree();
                    parent.showNiconicoDialog();
                }
            };
        }

        /// <summary>
        /// 利用追加規約ページオープン押下時の処理です。
        /// </summary>
        public void OnClickOpenNiconicoAgreePage()
        {
            Application.OpenURL(NICONICO_AGREE_PAGE);
        }

        /// <summary>
        /// 利用追加規約ページオープン押下時の処理です。ニコニコ生放送運営が作成したガイドラインも開く必要があるとのこと
        /// </summary>
        public void OnClickOpenNiconicoLiveAgreePage()
        {
            Application.OpenURL(NICONICO_LIVE_AGREE_PAGE);
        }
    }
}
