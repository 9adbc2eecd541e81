/*
 * Wraps the WebViewObject on the same GameObject and initializes it in Awake. Messages the page
 * sends to Unity go to a replaceable callback, and each finished page load asks the page to send
 * its user agent back through that same channel. The other public methods pass straight through to
 * the wrapped object, so they rely on Awake having run first.
 */
using System;
using UnityEngine;

namespace Common
{
    [RequireComponent(typeof(WebViewObject))]
    public class WebViewController : MonoBehaviour
    {
        private WebViewObject webViewObject;
        /// <summary>
        /// Stays null until SetCallback is called, and can be replaced at any time because the Init
        /// lambda reads this field on every message.
        /// </summary>
        private Action<string> callback;

        private void Awake()
        {
            webViewObject = GetComponent<WebViewObject>();

            webViewObject.Init(
                cb: (string message) =>
                {
                    // Messages that arrive before SetCallback has been called are dropped.
                    if (callback != null)
                    {
                        callback(message);
                    }
                },
                transparent: true,
                ua: string.Empty,
                err: null,
                ld: (string msg) =>
                {
                    // Runs after every load, so the callback also gets a message starting with
                    // "ua=" followed by the page's user agent, mixed in with the page's own
                    // messages.
                    webViewObject.EvaluateJS("Unity.call('ua=' + navigator.userAgent)");
                },
                enableWKWebView: false);
        }

        public WebViewObject WebViewObject
        {
            get { return webViewObject; }
        }

        public void LoadURL(string url)
        {
            Debug.Log("WebViewController.LoadURL(" + url + ")");
            webViewObject.LoadURL(url);
        }

        public void SetMargins(int left, int top, int right, int bottom)
        {
            webViewObject.SetMargins(left, top, right, bottom);
        }

        public void SetVisibility(bool v)
        {
            webViewObject.SetVisibility(v);
        }

        public void SetCallback(Action<string> callback)
        {
            this.callback = callback;
        }
    }
}
