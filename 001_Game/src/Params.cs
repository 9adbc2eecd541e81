/// <summary>
/// 招待 (Recruit) の種別などの定数 (CommonHeader.NoticeCallFriend の raceType と同じ値)
/// </summary>
public class Params
{
	public static class raceType
	{
		public const int arena = 0;
		public const int friend = 1;
	}
}
