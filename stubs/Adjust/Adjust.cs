// Stand-in for the Adjust SDK (com.adjust.sdk): a service that cannot be reached; events are
// accepted, printed ("[Adjust] ...") and dropped.
namespace com.adjust.sdk {
  public class AdjustEvent {
    internal readonly string token;
    internal string revenue = "";
    public AdjustEvent(string eventToken) { token = eventToken; }
    public void setRevenue(double amount, string currency) { revenue = " revenue " + amount + " " + currency; }
  }

  public static class Adjust {
    public static void trackEvent(AdjustEvent adjustEvent) { System.Console.WriteLine("[Adjust] trackEvent " + adjustEvent.token + adjustEvent.revenue); }
  }
}
