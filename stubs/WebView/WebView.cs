// Stand-in for the gree unity-webview plug-in (WebViewObject): a device without a web view, so no
// page loads and no callback is ever called; the URL asked is printed.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour {
  public void Init(Action<string> cb, bool transparent, string ua, Action<string> err, Action<string> ld, bool enableWKWebView) { }
  public void LoadURL(string url) { Console.WriteLine("[WebView] " + url); }
  public void EvaluateJS(string js) { }
  public void SetMargins(int left, int top, int right, int bottom) { }
  public void SetVisibility(bool v) { }
}
