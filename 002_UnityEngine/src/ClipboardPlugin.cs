using UnityEngine;

/// <summary>
/// Copies text to the device clipboard through the native plug-in.
/// </summary>
public class ClipboardPlugin
{
    private static AndroidJavaClass plugin = new AndroidJavaClass("jp.co.galneno.unity.ClipboardPlugin");

    public static void Copy(string text)
    {
        if (null == plugin)
        {
            return;
        }

        plugin.CallStatic("copy", text);
    }
}
