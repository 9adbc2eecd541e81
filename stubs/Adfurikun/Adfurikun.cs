// Stand-in for the Adfurikun movie reward ad SDK (AdfurikunMovieRewardUtility): the statuses it reports.
namespace AdfurikunMovieRewardUtility {
  public enum ADF_MovieStatus {
    adf_mr_status_play,
    adf_mr_status_finish,
    adf_mr_status_close,
    adf_mr_status_close_error,
    adf_mr_status_load_error,
  }
}
