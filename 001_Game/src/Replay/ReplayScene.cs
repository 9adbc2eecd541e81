/*
 * Guides the user through camera and microphone permissions before the niconico live features are
 * shown. After base assets load, Setup checks both permissions. If both are granted it goes to
 * OpenDialog; otherwise it opens one of three plugin alerts, chosen from the rationale result and
 * a saved flag. Update polls every open alert each frame. OK on an alert either requests the
 * missing permissions and then shows a follow-up alert or continues, or it continues directly.
 * OpenDialog shows the terms dialog until agreement is saved, and the niconico dialog after that.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Game;

namespace Replay
{
	public class ReplayScene : BaseMenuScene
	{
        [SerializeField]
        private TermsServiceDialog termServiceDialog;
        [SerializeField]
        private OpenNicoNicoDialog openNiconicoDialog;

        /// <summary>
        /// Each alert field holds the plugin dialog currently open for one step of the flow. Update
        /// polls it while it is non-null and clears it once OK is read.
        /// </summary>
        private CreateAlertDialogPlugin settingDialog = null;
        private CreateAlertDialogPlugin firstDialog = null;
        private CreateAlertDialogPlugin first2Dialog = null;
        private CreateAlertDialogPlugin normalDialog = null;
        private string alertDialogTitle = "確認";
        private string alertDialogText = "ニコニコ生放送の機能を使用するためには「写真と動画の撮影」および「音声の録音」の権限の許可が必要です。";
        /// <summary>
        /// Appended only on the paths that end in the app settings screen.
        /// </summary>
        private string alertDialogTextOpenSetting = "\n「OK」ボタンを押した後、アプリの設定画面から権限の許可をＯＮにしてください。";
        /// <summary>
        /// First-time explanation listing both permissions; shown before the permission request.
        /// </summary>
        private string alertDialogTextFirst = "ニコニコ生放送の機能を使用するためには、以下の権限の許可が必要です。\n" +
                                              "・「写真と動画の撮影」（映像配信）\n" +
                                              "・「音声の録音」（声や音の配信）\n" +
                                              "「OK」ボタンを押した後に表示されるポップアップにて「許可する」を選択してください。";

        public ReplayScene()
		{
		}


        public override void OnActivate()
        {
            base.OnActivate();

            TickerController.SetTickerMessage(TickerMaster.SCREEN_NICONICO, 0, 0);
        }

        void Start()
        {
        }

        void Update()
        {
            // ダイアログ表示
            if (normalDialog != null && normalDialog.PushOk == 1) {
                // Cleared first so the request starts only once for this dialog.
                normalDialog = null;

                bool grantedCamera = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_CAMERA);
                bool grantedRecordAudio = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_RECORD_AUDIO);

                // Only missing permissions are requested; e.g. camera granted and microphone not
                // gives a one-item array.
                List<string> permissions = new List<string>();
                if (!grantedCamera)
                {
                    permissions.Add(PermissionManager.PERMISSION_CAMERA);
                }
                if (!grantedRecordAudio)
                {
                    permissions.Add(PermissionManager.PERMISSION_RECORD_AUDIO);
                }

                PermissionManager.GrantPermission(permissions.ToArray(), (list) =>
                {
                    // Set after every request result, so a later visit with no rationale goes
                    // straight to the settings alert in Setup.
                    SaveData.GetInstance().enablePermissionSetting = true;
                    SaveData.GetInstance().Save();

                    // Re-read here rather than taken from the callback list. If either permission
                    // is still missing, the user is told to enable it in app settings; otherwise
                    // the scene continues.
                    grantedCamera = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_CAMERA);
                    grantedRecordAudio = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_RECORD_AUDIO);
                    if (!grantedCamera || !grantedRecordAudio)
                    {
                        settingDialog = new CreateAlertDialogPlugin();
                        settingDialog.Open(alertDialogTitle, alertDialogText + alertDialogTextOpenSetting);
                    }
                    else
                    {
                        OpenDialog();
                    }
                });
            }

            // NOってしまったら設定画面に移動させる
            if (settingDialog != null && settingDialog.PushOk == 1) {
                settingDialog = null;

                // The scene dialog is opened first and the app settings screen second, whatever
                // the permission state.
                OpenDialog();
                OpenApplicationSettingPlugin.Open();
            }

            // 初回アラート
            if(firstDialog != null && firstDialog.PushOk == 1) {
                firstDialog = null;

                bool grantedCamera = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_CAMERA);
                bool grantedRecordAudio = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_RECORD_AUDIO);

                List<string> permissions = new List<string>();
                if (!grantedCamera)
                {
                    permissions.Add(PermissionManager.PERMISSION_CAMERA);
                }
                if (!grantedRecordAudio)
                {
                    permissions.Add(PermissionManager.PERMISSION_RECORD_AUDIO);
                }

                PermissionManager.GrantPermission(permissions.ToArray(), (list) =>
                {
                    SaveData.GetInstance().enablePermissionSetting = true;
                    SaveData.GetInstance().Save();

                    grantedCamera = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_CAMERA);
                    grantedRecordAudio = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_RECORD_AUDIO);
                    if (!grantedCamera || !grantedRecordAudio)
                    {
                        // Unlike the normal path, a refusal here shows the plain text without the
                        // settings hint, and OK on it continues to OpenDialog anyway.
                        first2Dialog = new CreateAlertDialogPlugin();
                        first2Dialog.Open(alertDialogTitle, alertDialogText);
                    }
                    else
                    {
                        OpenDialog();
                    }
                });
            }

            if (first2Dialog != null && first2Dialog.PushOk == 1)
            {
                first2Dialog = null;

                OpenDialog();
            }
        }

        public override IEnumerator LoadAssets()
        {
            // Setup runs only after base loading has finished.
            yield return base.LoadAssets();

			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);

            Setup();
        }

        public void openSetting()
        {
        }

        // 情報を取得
        private void Setup()
        {
            // Both scene dialogs start hidden; OpenDialog later sets up one of them.
            termServiceDialog.gameObject.SetActive(false);
            openNiconicoDialog.gameObject.SetActive(false);

            bool grantedCamera = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_CAMERA);
            bool grantedRecordAudio = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_RECORD_AUDIO);
            if (!grantedCamera || !grantedRecordAudio)
            {
                List<string> permissions = new List<string>();
                if (!grantedCamera)
                {
                    permissions.Add(PermissionManager.PERMISSION_CAMERA);
                }
                if (!grantedRecordAudio)
                {
                    permissions.Add(PermissionManager.PERMISSION_RECORD_AUDIO);
                }

                // Rationale must hold for every missing permission. With both missing, both must
                // report it; with one missing, only that one is checked.
                bool shouldShowRationale = false;

                if (!grantedCamera && !grantedRecordAudio)
                {
                    if (PermissionManager.ShouldShowRationale(PermissionManager.PERMISSION_CAMERA) && 
                        PermissionManager.ShouldShowRationale(PermissionManager.PERMISSION_RECORD_AUDIO))
                    {
                        shouldShowRationale = true;
                    }
                }
                else if (!grantedCamera)
                {
                    if (PermissionManager.ShouldShowRationale(PermissionManager.PERMISSION_CAMERA))
                    {
                        shouldShowRationale = true;
                    }
                }
                else if (!grantedRecordAudio)
                {
                    if (PermissionManager.ShouldShowRationale(PermissionManager.PERMISSION_RECORD_AUDIO))
                    {
                        shouldShowRationale = true;
                    }
                }

                // There are three outcomes. Rationale gives the explanation alert, with a request
                // on OK. No rationale after an earlier request (the saved flag) gives the settings
                // alert. Otherwise the first-time alert opens, which also requests on OK.
                if (shouldShowRationale)
                {
                    normalDialog = new CreateAlertDialogPlugin();
                    normalDialog.Open(alertDialogTitle, alertDialogTextFirst);
                    return;
                }
                else
                {
                    bool shouldShowRationaleFirst = SaveData.GetInstance().enablePermissionSetting;
                    if (shouldShowRationaleFirst)
                    {
                        settingDialog = new CreateAlertDialogPlugin();
                        settingDialog.Open(alertDialogTitle, alertDialogText + alertDialogTextOpenSetting);
                        return;
                    }
                    else
                    {
                        firstDialog = new CreateAlertDialogPlugin();
                        firstDialog.Open(alertDialogTitle, alertDialogTextFirst);
                        return;
                    }
                }
            }
            else
            {
                // All granted: skip the alerts.
                OpenDialog();
            }
        }

        public void OpenDialog()
        {
            // Until saveNiconicoAgree has stored agreement, the terms dialog is set up instead of
            // the niconico dialog; both are given this scene.
            if (!SaveData.GetInstance().enableNiconico)
            {
                termServiceDialog.setUp(this);
                return;
            }

            showNiconicoDialog();
        }

        public void showNiconicoDialog()
        {
            openNiconicoDialog.setUp(this);
        }

        public void saveNiconicoAgree()
        {
            // Persisted so later visits skip the terms dialog.
            SaveData.GetInstance().enableNiconico = true;
            SaveData.GetInstance().Save();
        }

        // ウィンドウを閉じる
        public void closeWindow()
        {
            // Returns to the menu scene.
            OpenScene(Constants.SCENE_MENU, 2, false);
        }
	}
}
