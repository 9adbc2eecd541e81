/// <summary>
/// ゲーム共通の定数 (レース結果のミッション数).
/// </summary>
public static class GameDefine
{
	public const int MISSION_MAX = 3;
}
