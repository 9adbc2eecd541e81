/*
 * Runs the tutorial step where the player chooses a display name. Open branches on the stored
 * tutorial step: a first visit plays two message windows and then shows the registration panel, a
 * step of 2 goes straight to the closing scenario, and any other step just calls the close
 * callback. Ending an edit validates the text and sends it to the server through
 * SetPlayerNameRoutine, which stores the server's nickname and sets isSetPlayerName. The decision
 * button reuses that saved name or saves first, then SetEnd hands off to TutorialScreen, and the
 * closing scenario ends in the skip window and the callback. oldName holds the last confirmed name
 * so that an error dialog can roll the text back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base.Ui;
using Base.Util;
using Game.Core.Net;
using Game.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial {
    /// <summary>
    /// 名前入力画面制御用のスクリプトです。
    /// </summary>
    public class NameInputScreen : MonoBehaviour, IEscapeHandler {
        /// <summary>入力の最大文字数</summary>
        public const int NAME_MAX = 10;

        /// <summary>名前の入力を行うゲームオブジェクトです。</summary>
        [ SerializeField ]
        private InputField nameInput = null;

        /// <summary>メッセージボックスを行うゲームオブジェクトです。</summary>
        [ SerializeField ]
        private InputErrorDialog messageBox = null;

        /// <summary>機能を構成する親のゲームオブジェクトです。</summary>
        [ SerializeField ]
        private GameObject registration = null;

        /// <summary>背景のゲームオブジェクトです。</summary>
        [ SerializeField ]
        private GameObject background = null;

        /// <summary>ティップスの名前表示のゲームオブジェクトです。</summary>
        [ SerializeField ]
        private GameObject nameDisplay = null;

        /// <summary>プレーヤの名前のテキストです。</summary>
        [SerializeField ]
        private Text nowPlayerName = null;

        /// <summary>出現音</summary>
        [SerializeField]
        private AudioClip popupSound = null;

        /// <summary>プレーヤの名前の取得を行うコールバックです。</summary>
        private System.Action onClose = null;

        /// <summary>名前の古い情報です。</summary>
        private string oldName;

        /// <summary>入力フィールドの設定がなされていることを判定する変数です。</summary>
        private bool isSetInputField = false;

        /// <summary>名前の設定がなされているか否かを判定する変数です。</summary>
        private bool isSetPlayerName = false;

        /// <summary>
        /// 起動時に実行する処理です。
        /// </summary>
        private void Awake() {
            // プレーヤ情報の取得を行います。
            PlayerData playerData = UserData.GetPlayerData();

            // プレーヤの名前を入力に反映します。
            nowPlayerName.text = playerData.name;

            // The field starts with the stored name, and every typed character passes through
            // ValidateInput before the InputField adds it.
            nameInput.text                = nowPlayerName.text;
            nameInput.onValidateInput     = ValidateInput;
        }

        /// <summary>
        /// 名前入力画面のヘルプ或いはゲームを開始を行います。
        /// </summary>
        /// <param name="onClose">クローズ時のコールバック</param>
        public void Open(Action onClose) {
            // The callback is kept for the end of the naming scenario; the default branch below
            // calls it at once.
            this.onClose = onClose;

            // 名前の決定を行うまでのシナリオを開始を行います。
            int step = UserData.GetPlayerData().step;
            // The stored step picks the branch: 1 runs the full introduction, 2 skips to the
            // naming scenario, and any other value finishes immediately without showing anything.
            // In the step 1 branch, SetBlock(true) is in force while messages 1 and 2 play.
            // SetBlock(false) follows only once the registration panel is up, with its input field
            // still hidden until the change button is pressed.
            switch (step) {
                case 1: {
                    // 入力画面を表示を行います。
                    gameObject.SetActive(true);

                    // チュートリアル画面の取得を行います。
                    TutorialScreen tutorialScreen = TutorialScreen.Instance;

                    // ブロック｜チュートリアルを無効にします。
                    tutorialScreen.SetBlock(true);

                    // メッセージボックスの表示を行います。
                    tutorialScreen.OpenMessageWindow(1, null, delegate () {
                        // メッセージボックスの表示を行います。
                        tutorialScreen.OpenMessageWindow(2, null, delegate () {
                            // 出現音を鳴らす。
                            SoundManager.PlaySe(popupSound);

                            // 背景を表示します。
                            background.SetActive(true);

                            // 名前入力画面表示用
                            registration.SetActive(true);

                            // 入力フィールドを非表示にします。
                            nameInput.gameObject.SetActive(false);

                            // ブロック｜チュートリアルを有効にします。
                            tutorialScreen.SetBlock(false);
                            }, null);

                    }, null);

                    break;
                }

                case 2: {
                    SetNameDeterminationSenario();
                    break;
                }

                default: {
                    if (onClose != null) {
                        onClose();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 名前を入力する時の入力チェックを行います。
        /// </summary>
        /// <param name="text">入力文字列</param>
        /// <param name="charIndex">入力文字</param>
        /// <param name="addedChar">追加文字</param>
        /// <returns>入力文字</returns>
        public char ValidateInput(string text, int charIndex, char addedChar) {
            // Unity's InputField drops the character when the validator returns '\0', so whatever
            // the StringUtil check returns for addedChar is what gets inserted. text and charIndex
            // are ignored.
            return StringUtil.ChekckControlAndSurrogate(addedChar);
        }

        /// <summary>
        /// 変更がクリック時に呼ばれます。
        /// </summary>
        public void OnClickChange() {
            // 名前の保持を行います。
            oldName = nameInput.text;

            // 入力フィールドを表示を行います。
            nameInput.gameObject.SetActive(true);

            // 入力フィールド設定フラグをONにする。
            isSetInputField = true;
        }

        /// <summary>
        /// 決定がクリック時に呼ばれます。
        /// </summary>
        public void OnClickDecision() {
            // 名前入力画面
            registration.SetActive(false);

            // 背景
            background.SetActive(false);

            // 設定済なら名前設定はしない。
            if (isSetPlayerName == true) {
                // 名前決定の次の処理を呼ぶ。
                SetEnd();
            } else {
                // This callback runs only when the server accepts the name. For a rejected name
                // SetEnd is not reached, and the panel hidden above comes back through
                // OnClickMessageBoxClose.
                StartCoroutine(SetPlayerNameRoutine(delegate () {
                    // 名前決定の次の処理を呼ぶ。
                    SetEnd();
                }));
            }
        }

        /// <summary>
        /// メッセージボックス非表示時、この処理が呼ばれます。
        /// </summary>
        public void OnClickMessageBoxClose() {
            // 名前入力画面を表示します。
            registration.SetActive(true);

            // 入力フィールドを非表示します。
            nameInput.gameObject.SetActive(false);

            // 元の名前に戻す。
            nameInput.text = oldName;
            // Both the field and the label go back to oldName, which OnClickChange or the last
            // successful save captured, so a rejected entry does not stay on screen.
            nowPlayerName.text = oldName;
        }

        /// <summary>
        /// 名前の入力終了を行います。
        /// </summary>
        public void OnEndEditName() {
            // プレーヤの名前を設定を行います。
            SetPlayerName();
        }

        /// <summary>
        /// 更新処理を行います。
        /// </summary>
        private void Update() {
            // 入力フィールドの設定がなされている場合は、
            if(isSetInputField == true) {
                // 入力フィールドをアクティブにする。
                nameInput.ActivateInputField();
                // 選択状態にする。
                nameInput.Select();
                // 入力フィールド設定フラグをOFFにする。
                isSetInputField = false;
            }
        }

        /// <summary>
        /// ゲームに反映を行います。
        /// </summary>
        private void SetEnd() {
            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の追加を行います。
            tutorialScreen.AddStep(
                delegate () {
                    // 名前入力画面を非表示にします。
                    gameObject.SetActive(false);

                    // 名前決定の演出シナリオを行います。
                    SetNameDeterminationSenario();
                }, 
                true);
        }

        /// <summary>
        /// 名前決定の演出シナリオを行います。
        /// </summary>
        public void SetNameDeterminationSenario() {
            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // ブロック｜チュートリアルを無効にします。
            tutorialScreen.SetBlock(true);

            // プレーヤ情報の取得を行います。
            PlayerData playerData = UserData.GetPlayerData();

            // プレーヤの名前のテキストを設定を行います。
            nowPlayerName.text = playerData.name;

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(3, null, delegate () {
                // スキップウィンドウの表示を行います。
                tutorialScreen.OpenSkip1Window(delegate () {
                    // コールバックを呼び出します。
                    if (onClose != null) {
                        // Reached only after message 3 and the skip window have both closed.
                        // Open's step 2 branch enters this same scenario directly.
                        onClose();
                    }
                });
            }, nowPlayerName.text);
        }

        /// <summary>
        /// プレーヤの名前の設定を行います。
        /// </summary>
        private void SetPlayerName() {
            // 入力エラー判定
            if (CheckInputName()) {
                // Passing null means a successful save only updates the name and the flags; moving
                // on is left to OnClickDecision.
                StartCoroutine(SetPlayerNameRoutine(null));
            } else {
                // 出現音を鳴らす。
                SoundManager.PlaySe(popupSound);

                // 名前入力画面
                registration.SetActive(false);

                // 入力エラー警告表示
                messageBox.Open(InputErrorDialog.Type.ERROR1);
            }
        }

        /// <summary>
        /// プレイヤの名前の入力チェックを行います。
        /// <returns>設定の有無</returns>
        /// </summary>
        private bool CheckInputName() {
            // 未入力の場合は、
            if (string.IsNullOrEmpty(nameInput.text)) {
                // An empty or null field is rejected, and SetPlayerName then plays the sound and
                // opens the ERROR1 dialog.
                return false;
            }

            // Length is counted in UTF-16 code units. A longer entry is cut to NAME_MAX and the
            // ERROR1 dialog is shown, yet the method still returns true, so the cut text is sent:
            // a 12-character entry goes to the server as its first 10 characters.
            if (nameInput.text.Length > NAME_MAX) {
                // 10文字に切る。
                nameInput.text = nameInput.text.Substring(0, NAME_MAX);

                // 出現音を鳴らす。
                SoundManager.PlaySe(popupSound);

                // 名前入力画面
                registration.SetActive(false);

                // 入力エラー警告表示
                messageBox.Open(InputErrorDialog.Type.ERROR1);
            }

            return true;
        }
        
        /// <summary>
        /// プレイヤの名前の設定を行います。
        /// <returns>設定の有無</returns>
        /// </summary>
        private IEnumerator SetPlayerNameRoutine(System.Action onClose = null) {
            // The common scene's transition is cleared and reset, and one frame is yielded, before
            // the request starts.
            CommonScene.SetNullTransition();
            CommonScene.GetInstance().ResetTransition();
            yield return null;
            // プレーヤの名前の設定を行います。
            MemberNicknameConnection connection = new MemberNicknameConnection(nameInput.text);
            connection.Connect(true);
            // The request is polled once per frame until isDone is set.
            while (!connection.isDone) {
                yield return null;
            }

            // Success needs both an empty error and an HTTP OK status. The name kept is the
            // nickname from the server's response, not the typed text. oldName and isSetPlayerName
            // are updated so that a later decision skips the save.
            if (string.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK) {
                // プレーヤ情報を設定します。
                PlayerData playerData = UserData.GetPlayerData();

                // プレーヤの名前を設定します。
                playerData.name = connection.GetResponse().member.nickname;

                // プレイヤの名前の表示を行います。
                nowPlayerName.text = playerData.name;

                // 入力フィールドを非表示を行います。
                nameInput.gameObject.SetActive(false);

                // プレーヤの名前を保持を行います。
                oldName = nowPlayerName.text;

                // 名前設定フラグON
                isSetPlayerName = true;

                // The callback runs only on this success path.
                if (onClose != null) {
                    onClose();
                }

            } else {
                // APi2 エラー処理
                BaseResponse res = connection.GetResponse();
                if (res != null) {
                    // The server message decides what happens. "include ng word" and "include
                    // emoji" both hide the panel and open the ERROR2 dialog. Any other message, or
                    // no parsed response at all, records a generic exception, but only when none
                    // is already pending, so an earlier one is not overwritten.
                    if (res.message == "include ng word") {
                        // 出現音を鳴らす。
                        SoundManager.PlaySe(popupSound);

                        // 名前入力画面
                        registration.SetActive(false);

                        // 入力エラー警告表示
                        messageBox.Open(InputErrorDialog.Type.ERROR2);
                    } else if (res.message == "include emoji") {
                        // 出現音を鳴らす。
                        SoundManager.PlaySe(popupSound);

                        // 名前入力画面
                        registration.SetActive(false);

                        // 入力エラー警告表示
                        messageBox.Open(InputErrorDialog.Type.ERROR2);
                    } else {
                        if (BaseSystem.GetException() == null) {
                            BaseSystem.SetException(new System.Exception());
                        }
                    }

                } else {
                    if (BaseSystem.GetException() == null) {
                        BaseSystem.SetException(new System.Exception());
                    }
                }
            }

            // Runs on every outcome, success included, after the branches above have had their
            // chance to record an exception.
            BaseSystem.HandlingException();
        }

        // IEscapeHandler        
        /// <summary>
        /// エスケープキーを判定する。
        /// <returns>判定</returns>
        /// </summary>
        public bool OnEscape() {
            // 名前入力してない場合戻る。
            if (registration.activeInHierarchy == false) {
                // Returning false leaves the escape key to other handlers: the panel is hidden,
                // the error dialog is open, or the text field has focus.
                return false;
            }
            // メッセージボックス表示中は戻る。
            if (messageBox.gameObject.activeInHierarchy) {
                return false;
            }
            if (nameInput.isFocused) {
                return false;
            }
            // 決定ボタンを押したとみなす。
            OnClickDecision();
            // In all other cases escape acts like the decision button and reports the key as
            // handled.
            return true;
        }

    }
}
