/// <summary>
/// Holds only shared constants: eleven shop type codes numbered 1 through 11 and two beginner pack
/// ID strings, all static readonly rather than const, so callers read their values at run time.
/// </summary>
public class ShopMaster {

	public static readonly int TYPE_DIAMOND				= 1;
	public static readonly int TYPE_LOGIN_BONUS			= 2;
	public static readonly int TYPE_PACK				= 3;
	public static readonly int TYPE_TEAM				= 4;
	public static readonly int TYPE_COIN				= 5;
	public static readonly int TYPE_ACTIVITY			= 6;
	public static readonly int TYPE_KEY					= 7;
	public static readonly int TYPE_RACE_ITEM			= 8;
	public static readonly int TYPE_CHARACTER			= 9;
	public static readonly int TYPE_ETC					= 10;
	public static readonly int TYPE_MEDAL				= 11;
	public static readonly string ID_BEGINNER_PACK_IOS	= "121017";
	public static readonly string ID_BEGINNER_PACK_ANDROID	= "121018";
}
