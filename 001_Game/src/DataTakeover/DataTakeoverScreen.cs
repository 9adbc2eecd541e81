/*
 * Shows the player's takeover code, password and expiry date. SetUp stores two callbacks, shows
 * the screen, and fetches the current takeover info from the server. When that info has data,
 * SetTakeoverData fills the fields and enables the password and copy buttons, which Awake
 * disables. The setup and back buttons call their callback first and then wait for the button
 * animation before hiding the screen. Escape counts as back only while the scene is active and the
 * password screen is hidden.
 */
using System;
using System.Collections;
using Base.Ui;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;

namespace DataTakeover
{
    public class DataTakeoverScreen : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        private Text tackoverId;
        [SerializeField]
        private InputField password;
        [SerializeField]
        private Text expirationData;
        [SerializeField]
        private Button passwordButton;
        [SerializeField]
        private Button copyButton;
        [SerializeField]
        private Sprite activePasswordSprite;
        [SerializeField]
        private Sprite inactivePasswordSprite;
        [SerializeField]
        private Sprite activeCopySprite;
        [SerializeField]
        private Sprite inactiveCopySprite;
        [SerializeField]
        private GameObject checkPassword;
        [SerializeField]
        private DataTakeoverScene dataTakeOverScene;

        /// <summary>
        /// Both are set by SetUp. OnEscape calls onClickBack without a null check, so SetUp must
        /// run before escape is handled.
        /// </summary>
        private Action onClickSetUp;
        private Action onClickBack;
        [SerializeField]
        private ButtonAnimationController button;
        [SerializeField]
        private PasswordSettingScreen passwordSettingScreen;

        public void SetUp(Action onClickSetUp, Action onClickBack)
        {
            this.onClickSetUp = onClickSetUp;
            this.onClickBack = onClickBack;

            gameObject.SetActive(true);
            StartCoroutine(GetTakeoverInfo());
        }

        public void SetTakeoverData(Game.Core.Net.TakeoverResponse.TakeoverData takeOverData)
        {
            // A null argument changes nothing, so the fields and the disabled buttons stay as
            // Awake or an earlier call left them.
            if (takeOverData != null)
            {
                tackoverId.text = takeOverData.code;

                password.text = takeOverData.pass;
                password.enabled = true;

                // until is expected as a run of at least 12 digits. See GetDisplayTime.
                expirationData.text = GetDisplayTime(takeOverData.until);

                passwordButton.image.sprite = activePasswordSprite;
                passwordButton.interactable = true;

                copyButton.image.sprite = activeCopySprite;
                copyButton.interactable = true;
            }
        }

        public void SetActive()
        {
            StartCoroutine(button.Active());
        }

        /// <summary>
        /// Waits for as long as the button reports its hide animation takes, so callers deactivate
        /// only after it ends.
        /// </summary>
        IEnumerator Inactive()
        {
            float inactiveTime = button.GetInactiveTime();
            StartCoroutine(button.Inactive());
            yield return new WaitForSeconds(inactiveTime);
        }

        public void OnClickBack()
        {
            if (onClickBack != null)
            {
                onClickBack();
            }
            // The callback runs first and the screen hides afterwards. In the controller setup
            // this means the password screen opens while this one is still animating out.
            StartCoroutine(SetInactive());
        }

        public bool OnEscape()
        {
            // Returning false means escape was not handled here.
            if (!dataTakeOverScene.GetIsOnAcitvate())
            {
                return false;
            }

            // While the password screen is open it handles escape instead.
            if (passwordSettingScreen.gameObject.GetActive())
            {
                return false;
            }

            onClickBack();
            return true;
        }

        IEnumerator SetInactive()
        {
            yield return Inactive();
            gameObject.SetActive(false);
        }

        public void OnClickCopyButton()
        {
            // Copies the code and the password on separate lines.
            ClipboardPlugin.Copy(tackoverId.text + "\n" + password.text);
        }

        public void OnClickSetUpButton()
        {
            if (onClickSetUp != null)
            {
                onClickSetUp();
            }
            StartCoroutine(SetInactive());
        }

        public void OnClickPasswordButton()
        {
            // The field is made interactable only for this switch and locked again at the end, so
            // the user can view the password but not edit it.
            password.interactable = true;

            if (password.contentType == InputField.ContentType.Password)
            {
                // checkPassword is shown while the password is in plain text.
                checkPassword.SetActive(true);
                password.contentType = InputField.ContentType.Standard;
            }
            else
            {
                checkPassword.SetActive(false);
                password.contentType = InputField.ContentType.Password;
            }

            // Turning the field off and on makes it redraw its text under the new content type.
            password.gameObject.SetActive(false);
            password.gameObject.SetActive(true);

            password.interactable = false;
        }

        private void Awake()
        {
            // Both buttons start disabled and are only enabled by SetTakeoverData once data
            // exists.
            passwordButton.image.sprite = inactivePasswordSprite;
            passwordButton.interactable = false;

            copyButton.image.sprite = inactiveCopySprite;
            copyButton.interactable = false;

            checkPassword.SetActive(false);
        }

        private IEnumerator GetTakeoverInfo()
        {
            var con = new TakeoverConnection();
            con.Connect();
            while (!con.isDone)
            {
                yield return null;
            }

            // Success needs both no transport error and an HTTP OK code.
            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                TakeoverResponse res = con.GetResponse();

                // A successful but empty response acts like back.
                if (res == null)
                {
                    if (onClickBack != null)
                    {
                        onClickBack();
                    }
                }
                else
                {
                    SetTakeoverData(res.takeover);
                }
            }
            else
            {
                // Any failure records a generic exception unless one is already set.
                if (BaseSystem.GetException() == null)
                {
                    BaseSystem.SetException(new System.Exception());
                }
            }

            // Called on every path, including success.
            BaseSystem.HandlingException();
        }

        /// <summary>
        /// Example: "12345678901234" becomes "1234/5678901234", "1234/56/78901234", "1234/56/78
        /// 901234", "1234/56/78 90:1234" and finally "1234/56/78 90:12:34". An input shorter than
        /// 12 characters makes one of the Insert calls throw.
        /// </summary>
        private string GetDisplayTime(string time)
        {
            time = time.Insert(4, "/");
            time = time.Insert(7, "/");
            time = time.Insert(10, " ");
            time = time.Insert(13, ":");
            time = time.Insert(16, ":");

            return time;
        }
    }
}
