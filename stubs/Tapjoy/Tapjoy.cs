// Stand-in for the Tapjoy SDK (TapjoyUnity.Tapjoy): a service that cannot be reached. It never
// connects, so a Connect call reports failure; events and purchases are accepted, printed
// ("[Tapjoy] ...") and dropped.
namespace TapjoyUnity {
  public static class Tapjoy {
    public delegate void OnConnectSuccessHandler();
    public delegate void OnConnectFailureHandler();
    public static event OnConnectSuccessHandler OnConnectSuccess { add { } remove { } }
    public static event OnConnectFailureHandler OnConnectFailure;

    public static bool IsConnected { get { return false; } }
    public static void Connect() { OnConnectFailure?.Invoke(); }
    public static void TrackEvent(string name, long value) { Print("TrackEvent", name, value); }
    public static void TrackEvent(string category, string name, long value) { Print("TrackEvent", category, name, value); }
    public static void TrackEvent(string category, string name, string parameter1, string parameter2 = null, long value = 0) { Print("TrackEvent", category, name, parameter1, parameter2, value); }
    public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId) { Print("TrackPurchase", productId, currencyCode, productPrice, campaignId); }
    public static void SetUserCohortVariable(int variableIndex, string value) { Print("SetUserCohortVariable", variableIndex, value); }
    static void Print(string call, params object[] args) { System.Console.WriteLine("[Tapjoy] " + call + " " + string.Join(", ", args)); }
    public static void SetPushNotificationDisabled(bool disable) { }
  }
}
