/*
 * Static wrappers over a Java permission helper: check one permission, ask whether to show a
 * rationale, or request several while passing a GameObject name and callback name along.
 */
using UnityEngine;

public class PermissionPlugin
{
    /// <summary>
    /// CheckPermission returns the Java int as is; these values give its meaning and the null
    /// fallback.
    /// </summary>
    public static int PERMISSION_GRANTED = 0;
    public static int PERMISSION_DENIED = -1;

    private static AndroidJavaClass plugin = new AndroidJavaClass("jp.co.galneno.unity.PermissionManager");

    public static int CheckPermission(string permission)
    {
        // Every method has a fallback when the handle is null: denied, false, or no request.
        if (null == plugin)
        {
            return PERMISSION_DENIED;
        }

        return plugin.CallStatic<int>("checkSelfPermission", permission);
    }

    public static bool ShouldShowRationale(string permission)
    {
        if (null == plugin)
        {
            return false;
        }

        return plugin.CallStatic<bool>("shouldShowRequestPermissionRationale", permission);
    }

    public static void RequestPermissions(string[] permissions, string gameObjectName, string callbackName)
    {
        if (null == plugin)
        {
            return;
        }

        plugin.CallStatic("requestPermissions", permissions, gameObjectName, callbackName);
    }
}
