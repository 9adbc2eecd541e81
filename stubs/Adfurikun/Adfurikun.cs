// Stand-in for the Adfurikun movie reward ad SDK (AdfurikunMovieRewardUtility): the statuses it reports.
namespace AdfurikunMovieRewardUtility {
  public enum ADF_MovieStatus {
    adf_mr_status_play,
    adf_mr_status_finish,
    adf_mr_status_close,
    adf_mr_status_close_error,
    adf_mr_status_load_error,
  }

  /// <summary>The reward-movie player: a device with no ad network, so no movie is ever prepared.</summary>
  public static class AdfurikunMovieReward {
    public static bool IsPrepared() { return false; }
    public static void Play(System.Action<ADF_MovieStatus> onStatus) { onStatus(ADF_MovieStatus.adf_mr_status_load_error); }
  }
}
