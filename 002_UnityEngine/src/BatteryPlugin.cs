using UnityEngine;

/// <summary>
/// Battery state of the device, read through the native plug-in.
/// </summary>
public class BatteryPlugin
{
    /// <summary>
    /// Android's BatteryManager value for a charging battery.
    /// </summary>
    public const int STATUS_CHARGING = 2;

    private static AndroidJavaClass plugin = new AndroidJavaClass("jp.co.galneno.unity.BatteryPlugin");

    public static int GetBatteryStatus()
    {
        if (null == plugin)
        {
            return 0;
        }

        return plugin.CallStatic<int>("getBatteryStatus");
    }

    /// <summary>
    /// Charge from 0 (empty) to 1 (full).
    /// </summary>
    public static float GetBatteryLevel()
    {
        if (null == plugin)
        {
            return 0f;
        }

        return plugin.CallStatic<float>("getBatteryLevel");
    }
}
