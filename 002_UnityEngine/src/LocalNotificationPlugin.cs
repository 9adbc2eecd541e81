using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Local notifications of the device through the native plug-in; what is scheduled is also kept
/// in Scheduled and printed.
/// </summary>
public class LocalNotificationPlugin
{
    private static AndroidJavaClass plugin = new AndroidJavaClass("jp.co.galneno.unity.LocalNotificationPlugin");

    private static List<KeyValuePair<DateTime, string>> scheduled = new List<KeyValuePair<DateTime, string>>();

    public static IList<KeyValuePair<DateTime, string>> Scheduled
    {
        get { return scheduled.AsReadOnly(); }
    }

    /// <summary>
    /// The notice shows at the given local time; the native side takes the delay in seconds.
    /// </summary>
    public static void ScheduleLocalNotification(DateTime time, string message)
    {
        scheduled.Add(new KeyValuePair<DateTime, string>(time, message));
        Console.WriteLine("[LocalNotification] scheduled " + time.ToString("yyyy/MM/dd HH:mm:ss") + " " + message);

        long delaySeconds = Math.Max(0L, (long)(time - DateTime.Now).TotalSeconds);
        plugin.CallStatic("scheduleLocalNotification", delaySeconds, message);
    }

    public static void CancelLocalNotifications()
    {
        scheduled.Clear();
        plugin.CallStatic("cancelLocalNotifications");
    }
}
