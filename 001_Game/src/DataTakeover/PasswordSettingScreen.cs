/*
 * Asks for a new takeover password twice. When both entries match, it sends the password to the
 * server. On success it passes the returned takeover data to onIssue and hides itself after the
 * button animation. A mismatch or a server failure plays an alert and shows a dialog. Back, by
 * button or escape, calls onBack at once and then hides after the animation. OnEnable clears both
 * inputs and both dialogs each time the screen appears.
 */
using System;
using System.Collections;
using Base.Ui;
using Game.Core.Net;
using Game.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace DataTakeover
{
    public class PasswordSettingScreen : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        private InputField password;
        [SerializeField]
        private InputField confirmationPassword;
        [SerializeField]
        private GameObject matchErrorDialog;
        [SerializeField]
        private GameObject serverErrorDialog;
        [SerializeField]
        private DataTakeoverScene dataTakeoverScene;

        private Action onBack;
        private Action<TakeoverResponse.TakeoverData> onIssue;
        [SerializeField]
        private ButtonAnimationController button;

        public void SetUp(Action onBack, Action<TakeoverResponse.TakeoverData> onIssue)
        {
            gameObject.SetActive(true);

            this.onBack = onBack;
            this.onIssue = onIssue;
        }

        public void OnClickBack()
        {
            StartCoroutine(SetInactive());
        }

        IEnumerator SetInactive()
        {
            if (onBack != null)
            {
                onBack();
            }
            yield return Inactive();
            gameObject.SetActive(false);
        }

        public bool OnEscape()
        {
            // Escape is ignored while any MessageBox is open under this screen.
            var dialog = GetComponentsInChildren<MessageBox>();

            if (dialog.Length > 0)
            {
                return false;
            }

            // Uses the same active-scene check as the takeover screen.
            if (!dataTakeoverScene.GetIsOnAcitvate())
            {
                return false;
            }

            OnClickBack();
            return true;
        }

        public void OnClickOkButton()
        {
            // Exact string comparison, so two empty fields also match and send an empty password.
            if (password.text == confirmationPassword.text)
            {
                StartCoroutine(GetTakeoverIssue(password.text));
            }
            else
            {
                SoundPlayer.PlaySe(SoundConstants.SE_HOME_ALERT01);
                matchErrorDialog.SetActive(true);
            }
        }

        private void OnEnable()
        {
            StartCoroutine(button.Active());

            // Both fields are cleared on every enable, so entries from an earlier visit are not
            // kept.
            password.enabled = false;
            password.text = string.Empty;
            password.enabled = true;

            confirmationPassword.enabled = false;
            confirmationPassword.text = string.Empty;
            confirmationPassword.enabled = true;
            matchErrorDialog.SetActive(false);
            serverErrorDialog.SetActive(false);
        }

        IEnumerator Inactive()
        {
            float inactiveTime = button.GetInactiveTime();
            StartCoroutine(button.Inactive());
            yield return new WaitForSeconds(inactiveTime);
        }

        IEnumerator GetTakeoverIssue(string pass)
        {
            var con = new TakeoverIssueConnection(pass);
            con.Connect();
            while (!con.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                TakeoverResponse response = con.GetResponse();

                // HTTP OK is not enough. The body's status must also be "200".
                if (response != null && response.status == "200")
                {
                    if (onIssue != null)
                    {
                        onIssue(response.takeover);
                    }
                    yield return Inactive();
                    gameObject.SetActive(false);
                }
                else
                {
                    SoundPlayer.PlaySe(SoundConstants.SE_HOME_ALERT01);
                    serverErrorDialog.SetActive(true);
                }
            }
            else if (BaseSystem.GetException() == null)
            {
                SoundPlayer.PlaySe(SoundConstants.SE_HOME_ALERT01);
                serverErrorDialog.SetActive(true);
            }

            // Runs on every path, including after success.
            BaseSystem.HandlingException();
        }
    }
}
