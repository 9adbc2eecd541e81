using UnityEngine;

/// <summary>
/// A native alert dialog with an OK button; PushOk becomes 1 once OK has been pressed.
/// </summary>
public class CreateAlertDialogPlugin
{
    private AndroidJavaObject dialog = new AndroidJavaObject("jp.co.galneno.unity.CreateAlertDialog");

    public int PushOk
    {
        get { return dialog.Call<int>("getPushOk"); }
    }

    public void Open(string title, string message)
    {
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        dialog.Call("open", activity, title, message);
    }
}
