/*
 * Opens the Android system screen showing this app's details by building a settings intent through
 * Unity's Java bridge and starting it from the current activity.
 */
using UnityEngine;
public class OpenApplicationSettingPlugin
{
    // ネイティブコードを持つアクティビティ
    static AndroidJavaClass unityPlayer;
    static AndroidJavaObject activity;//Activity

    // コンストラクタ
    static OpenApplicationSettingPlugin()
    {

        // The static constructor runs once, on first use of the class, and caches the player class
        // and current activity; Open reuses both.
        unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

    }

    public static void Open()
    {
        using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent"))
        {

            // The application context is fetched fresh on each call, then used for the package
            // name that the data URI needs.
            AndroidJavaObject context = ((AndroidJavaObject)unityPlayer)
                                                                .GetStatic<AndroidJavaObject>("currentActivity")
                                                                .Call<AndroidJavaObject>("getApplicationContext");
            AndroidJavaObject packageManager = context.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject android = packageManager.Call<AndroidJavaObject>("getPackageInfo", context.Call<string>("getPackageName"), 0);


            // The data URI takes the form package: followed by the package name, which tells the
            // settings screen which app to show.
            string data = "package:"+ context.Call<string>("getPackageName");
            AndroidJavaClass parse = new AndroidJavaClass("android.net.Uri");

            intent.Call<AndroidJavaObject>("setAction", "android.settings.APPLICATION_DETAILS_SETTINGS");
            intent.Call<AndroidJavaObject>("setData", parse.CallStatic<AndroidJavaObject>("parse", data));
            // The intent carries both the settings action and this URI before it is started from
            // the cached activity.
            activity.Call("startActivity", intent);
        }


    }
}
