// Stand-in for the Fabric Crashlytics SDK (Fabric.Crashlytics): a service that cannot be reached,
// so the crash-test calls report nothing.
namespace Fabric.Crashlytics {
  public static class Crashlytics {
    public static void Crash() { }
    public static void ThrowNonFatal() { }
  }
}
