/*
 * Links the two takeover screens. The takeover screen's setup button opens the password screen.
 * Going back from the password screen, or issuing a password there, brings the takeover screen
 * back and replays its button animation, and issuing also passes the new data to it. Back on the
 * takeover screen calls onBackScene.
 */
using System;
using UnityEngine;

namespace DataTakeover
{
    public class DataTakeoverController : MonoBehaviour
    {
        [SerializeField]
        private DataTakeoverScreen dataTakeoverScreen;
        [SerializeField]
        private PasswordSettingScreen passwordSettingScreen;

        public void Run(Action onBackScene)
        {
            dataTakeoverScreen.SetUp(() =>
            {
                passwordSettingScreen.SetUp(
                () =>
                    {
                        dataTakeoverScreen.gameObject.SetActive(true);
                        dataTakeoverScreen.SetActive();
                    },
                 (Game.Core.Net.TakeoverResponse.TakeoverData tackoverData) =>
                    {
                        dataTakeoverScreen.gameObject.SetActive(true);
                        dataTakeoverScreen.SetActive();
                        // Shows the newly issued code, password and expiry without another server
                        // request.
                        dataTakeoverScreen.SetTakeoverData(tackoverData);
                    });

            },
            () =>
            {
                if (onBackScene != null)
                {
                    onBackScene();
                }
            });


        }

        /// <summary>
        /// Every enable starts with the takeover screen shown and the password screen hidden.
        /// </summary>
        private void OnEnable()
        {
            dataTakeoverScreen.gameObject.SetActive(true);
            passwordSettingScreen.gameObject.SetActive(false);
        }
    }
}
