/*
 * Holds one persistent system layer with a loading indicator and three dialogs, reached through
 * static methods that all use the instance kept by the first Awake; later copies destroy
 * themselves. Error dialogs restore Time.timeScale to 1 and reboot the game when closed, while the
 * plain and retry dialogs only pass the button result on to the caller.
 */
using UnityEngine;
using Game.Util;
using Base.Ui;

namespace Game.Core.Ui
{
    public class SystemView : MonoBehaviour
    {
        // シングルトン
        private static SystemView instance = null;

        [SerializeField]
        private GameObject loading;
        [SerializeField]
        private SystemErrorDialog errorDialog;
        [SerializeField]
        private YesNoDialog retryDialog;
        [SerializeField]
        private VersionUpDialog versionUpDialog;

        void Awake ()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
                
                ScreenUtil.AdjustScreen(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// ローディング表示を消す
        /// </summary>
        public static void SetActiveLoading(bool b)
        {
            // Skips SetActive when the indicator is already in the requested state.
            if (instance.loading.activeSelf == b) return;
            instance.loading.SetActive(b);
        }

        /// <summary>
        /// バージョン更新ダイアログ
        /// </summary>
        public static void OpenVersionUpDialog(System.Action<int> onClose = null)
        {
            // Only the close callback is passed, because this dialog's Open sets no title or
            // message text.
            instance.versionUpDialog.Open(onClose);
        }

        /// <summary>
        /// ダイアログを開く
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        public static void OpenDialog(string message, string title, System.Action<int> onClose = null)
        {
            instance.errorDialog.Open(message, title, onClose);
        }

        //【厳選作業】SE再生で失敗する場合の完全タイトルバック処理
        //また、それ以外で発生する致命的な場合のタイトルバック処理
        //他の要因でも本エラーが出る場合がある 

        /// <summary>
        /// エラーダイアログを開く
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        public static void OpenErrorDialog(string message, string title = "エラー")
        {
            instance.errorDialog.Open(message, title, (o) =>
            {
                // The time scale is reset before the reboot; otherwise the restarted game would
                // run with whatever scale was set when the error appeared.
                Time.timeScale = 1;
                BaseGameScene.Reboot();
            });
        }

        /// <summary>
        /// エラーダイアログを開く
        /// </summary>
        /// <param name="message"></param>
        public static void OpenErrorDialog(string message, System.Action onClose)
        {
            var title = "エラー";
            instance.errorDialog.Open(message, title, (o) =>
            {
                // The caller's action runs before the time scale reset and the reboot.
                if (onClose != null) onClose();
                Time.timeScale = 1;
                BaseGameScene.Reboot();
            });
        }

        /// <summary>
        /// リトライか？確認ダイアログ
        /// </summary>
        /// <param name="onClose"></param>
        public static void OpenRetryDialog(System.Action<int> onClose)
        {
            instance.retryDialog.Open((o) =>
            {
                // The dialog's result is forwarded unchanged; onClose is called without a null
                // check, so it must be given.
                onClose(o);
            });
        }

        /// <summary>
        /// ダイアログが開いているか
        /// </summary>
        public static bool IsOpenedDialog()
        {
            // True when any of the three dialogs is both active and enabled.
            return instance.versionUpDialog.isActiveAndEnabled
                || instance.errorDialog.isActiveAndEnabled
                || instance.retryDialog.isActiveAndEnabled;
        }
    }
}
