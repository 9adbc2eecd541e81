using UnityEngine;
using System;

/// <summary>
/// Local notifications of the device through the native plug-in.
/// </summary>
public class LocalNotificationPlugin
{
    private static AndroidJavaClass plugin = new AndroidJavaClass("jp.co.galneno.unity.LocalNotificationPlugin");

    /// <summary>
    /// The notice shows at the given local time; the native side takes the delay in seconds.
    /// </summary>
    public static void ScheduleLocalNotification(DateTime time, string message)
    {
        long delaySeconds = Math.Max(0L, (long)(time - DateTime.Now).TotalSeconds);
        plugin.CallStatic("scheduleLocalNotification", delaySeconds, message);
    }

    public static void CancelLocalNotifications()
    {
        plugin.CallStatic("cancelLocalNotifications");
    }
}
