/// <summary>
/// String flags of the API responses: flg_* fields are "1" or "0", can_play is "1" or "0".
/// </summary>
public static class CommonDefine
{
	public const string FLAG_ON = "1";
	public const string FLAG_OFF = "0";
	public const string VALID = "1";
	public const string INVALID = "0";
}
