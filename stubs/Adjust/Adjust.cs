// Stand-in for the Adjust SDK (com.adjust.sdk): a service that cannot be reached; events are
// accepted and dropped.
namespace com.adjust.sdk {
  public class AdjustEvent {
    public AdjustEvent(string eventToken) { }
    public void setRevenue(double amount, string currency) { }
  }

  public static class Adjust {
    public static void trackEvent(AdjustEvent adjustEvent) { }
  }
}
