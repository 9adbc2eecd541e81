using UnityEngine;

/// <summary>
/// Opens another app by its deep link through the native plug-in, which falls back to the app's
/// store page when it is not installed.
/// </summary>
public class DeepLinkPlugin
{
    private static AndroidJavaClass plugin = new AndroidJavaClass("jp.co.galneno.unity.DeepLinkPlugin");

    public static void Open(string url, string packageName, string shortName)
    {
        if (null == plugin)
        {
            return;
        }

        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        plugin.CallStatic("open", activity, url, packageName, shortName);
    }
}
