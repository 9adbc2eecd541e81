// Stand-in for the Tapjoy SDK (TapjoyUnity.Tapjoy): a service that cannot be reached. It never
// connects, so a Connect call reports failure; events and purchases are accepted and dropped.
namespace TapjoyUnity {
  public static class Tapjoy {
    public delegate void OnConnectSuccessHandler();
    public delegate void OnConnectFailureHandler();
    public static event OnConnectSuccessHandler OnConnectSuccess { add { } remove { } }
    public static event OnConnectFailureHandler OnConnectFailure;

    public static bool IsConnected { get { return false; } }
    public static void Connect() { OnConnectFailure?.Invoke(); }
    public static void TrackEvent(string name, long value) { }
    public static void TrackEvent(string category, string name, long value) { }
    public static void TrackEvent(string category, string name, string parameter1, string parameter2 = null, long value = 0) { }
    public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId) { }
    public static void SetUserCohortVariable(int variableIndex, string value) { }
    public static void SetPushNotificationDisabled(bool disable) { }
  }
}
