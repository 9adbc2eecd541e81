using System;
using AdfurikunMovieRewardUtility;

/// <summary>
/// リワード動画広告の窓口 (Adfurikun SDK を包む)
/// </summary>
public static class AdManager
{
	/// <summary>再生できる動画が用意できているか</summary>
	public static bool IsPrepare()
	{
		return AdfurikunMovieReward.IsPrepared();
	}

	/// <summary>動画を再生し、再生状態の変化を onStatus に伝える</summary>
	public static void Play(Action<ADF_MovieStatus> onStatus)
	{
		AdfurikunMovieReward.Play(onStatus);
	}
}
