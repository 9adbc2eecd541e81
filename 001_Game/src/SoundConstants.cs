/// <summary>
/// Maps sound ids to asset names: each BGM_* or SE_* constant is an index into BGM_NAMES or
/// SE_NAMES, and SoundPlayer's int overloads read the name at that index before loading it. The
/// trailing comment on a constant gives the name at its index, and the *_BASE constants mark where
/// each group starts in SE_NAMES. Because ids are positions, inserting or removing a name shifts
/// every later id, so new names belong at the end of an array with a new constant. An id at or
/// beyond an array's length throws IndexOutOfRangeException.
/// </summary>
public class SoundConstants
{
	// BGM category
	public const int BGM_LOADING = 0; // "BGM_Start01";
	public const int BGM_TITLE = 1; // "BGM_Start02";
	public const int BGM_MAIN = 2; // "BGM_Home01";
	public const int BGM_RACE = 3; // "BGM_Race01";
	/// <summary>
	/// Constants without a trailing name still follow BGM_NAMES by position: BGM_RACE02 = 4 reads
	/// "BGM_Race02", and BGM_RESULT = 13 reads "BGM_Result01", the last entry.
	/// </summary>
	public const int BGM_RACE02 = 4;
	public const int BGM_RACE03 = 5;
	public const int BGM_RACE04 = 6;
	public const int BGM_GACHA = 7; // "BGM_Gacha";
	public const int BGM_BATTLE = 8;
	public const int BGM_BATTLE02 = 9;
	public const int BGM_BATTLE03 = 10;
	public const int BGM_MULTI = 11;
	public const int BGM_EVENT = 12;
	public const int BGM_RESULT = 13;

	// SE category
	public const int SE_COMMON_BASE = 0; // "SE_Common_Btm01";
	/// <summary>
	/// Entries with no constant of their own are reached by offset from a base, e.g. SE_RACE_BASE +
	/// 2 = 36 reads "SE_Race_Run03".
	/// </summary>
	public const int SE_HOME_BASE = 6; // "SE_Home_Triger01";
	public const int SE_FARM_BASE = 11; // "SE_Farm_Stamp01";
	public const int SE_SHOP_BASE = 22; // "SE_Common_Coin01";
	/// <summary>
	/// Gacha entries 24–32 have only this base id; SE_GACHA_BASE + 6 = 30 reads "Jingle_Gscha01".
	/// </summary>
	public const int SE_GACHA_BASE = 24; // "SE_Gacha_Btn01";
	public const int SE_LOBBY_BASE = 33; // "SE_Lobby_Out01";
	public const int SE_RACE_BASE = 34; // "SE_Race_Run01";
	public const int SE_GIMMICK_BASE = 61; // "SE_Race_Gimmick01";
	public const int SE_SKILL_BASE = 71; // "SE_Race_Skill01";
	public const int SE_SINGLE_BASE = 80; // "Jingle_Race_Start01";
	public const int SE_RESULT_BASE = 81; // "Jingle_Result_Succes01";
	/// <summary>
	/// SE_ADD_BASE = 88 starts the entries that follow the result group and run to index 94, the
	/// end of SE_NAMES.
	/// </summary>
	public const int SE_ADD_BASE = 88; // "Jingle_Area01";

	// Common
	public const int SE_BUTTON = 0; // "SE_Common_Btm01"
	public const int SE_BUTTON02 = 1; // "SE_Common_Btm02"
	public const int SE_BUTTON_CANCEL = 2; // "SE_Common_BtmCancel01"
	public const int SE_POPUP01 = 3; // "SE_Common_Popup01"
	public const int SE_SCROLL01 = 4; // "SE_Common_Scroll01"
	public const int SE_MOVE01 = 5; // "SE_Common_Move01"

	// Home
	public const int SE_HOME_TRIGER01 = 6; // "SE_Home_Triger01"
	public const int SE_HOME_TRIGER02 = 7; // "SE_Home_Triger02"
	public const int SE_HOME_ALERT01 = 8; // "SE_Home_Alert01"
	public const int SE_HOME_BONUS01 = 9; // "SE_Home_Bonus01"
	/// <summary>
	/// Groups are contiguous: home covers 6–10, and farm starts right after at 11.
	/// </summary>
	public const int JINGLE_PLAYERLVUP01 = 10; // "Jingle_Common_PlayerLvUp01"

	// ToFarm
	public const int SE_FARM_STAMP = 11; // "SE_Farm_Stamp01"
	public const int JINGLE_TRAINING01 = 12; // "Jingle_Farm_Training01"
	public const int JINGLE_TRAINING02 = 13; // "Jingle_Farm_Training02"
	public const int JINGLE_TRAINING03 = 14; // "Jingle_Farm_Training03"
	public const int SE_FARM_EX01 = 15; // "SE_Farm_EX01"
	public const int JINGLE_CHARA_LVUP = 16; // "Jingle_Farm_CharLvUp01"
	public const int JINGLE_SKILL_LVUP = 17; // "Jingle_Farm_SkillLvUp01"
	public const int SE_FARM_EVO01 = 18; // "SE_Farm_Evo01"
	public const int SE_FARM_EVO02 = 19; // "SE_Farm_Evo02"
	public const int SE_FARM_EVO03 = 20; // "SE_Farm_Evo03"
	public const int JINGLE_FARM_EVO = 21; // "Jingle_Farm_Evo01"

	// Shop
	public const int SE_SHOP_COIN = 22; // "SE_Common_Coin01"
	/// <summary>
	/// SE_SHOP_STONE = 23 is the last shop entry; 24 begins the gacha group.
	/// </summary>
	public const int SE_SHOP_STONE = 23; // "SE_Common_Stone01"

	// Lobby
	public const int SE_LOBBY_OUT = 33; // "SE_Lobby_Out01"

	// Result
	public const int SE_RESULT_SUCCESS = 81; // "Jingle_Result_Succes01"
	/// <summary>
	/// Result ids 81–87 are declared before the race ids but come later in SE_NAMES; only the
	/// numeric value matters, not the order of declaration.
	/// </summary>
	public const int SE_RESULT_FAILED = 82; // "Jingle_Result_Failed01"
	public const int SE_RESULT_DRUM = 83; // "SE_Result_Drum01"
	public const int SE_RESULT_TREASULE_OPEN = 84; // "SE_Result_TreasureOpen01"
	public const int SE_RESULT_CHEER01 = 85; // "SE_Result_Cheer01"
	public const int SE_RESULT_CHEER02 = 86; // "SE_Result_Cheer02"
	public const int SE_RESULT_NEW_RECORD = 87; // "SE_Result_NewRecord01"

	// Race
	public const int SE_RACE_HIYOKO_IN = 45; // "SE_Race_Signal01"
	/// <summary>
	/// Race ids with their own constants start at 45, after the run entries 34–44.
	/// </summary>
	public const int SE_RACE_SIGNAL = 46; // "SE_Race_Signal02"
	public const int SE_RACE_HIYOKO_OUT = 47; // "SE_Race_Signal03"
	public const int SE_RACE_FULL = 48; // "SE_Race_Full01"
	public const int SE_RACE_SPEED_UP = 49; // "SE_Race_SpeedUp01"
	public const int SE_RACE_CHARA_CHANGE = 50; // "SE_Race_Change01"
	public const int SE_RACE_GET_ITEM = 51; // "SE_Race_GetItem01"
	public const int SE_RACE_TREASURE_COUNT = 52; // "SE_Race_TreasureCount01"
	public const int SE_RACE_APPEAR_BOSS = 53; // "Jingle_Race_Boss01"
	public const int SE_RACE_LAST_SPURT = 54; // "SE_Race_Spurt01"
	public const int SE_RACE_LAST_JUMP = 55; // "SE_Race_Jump01"
	public const int SE_RACE_LAST_GOAL_1 = 56; // "Jingle_Race_Gool01"
	public const int SE_RACE_LAST_GOAL_2 = 57; // "Jingle_Race_Gool02"
	public const int SE_RACE_LAST_GOAL_3 = 58; // "Jingle_Race_Gool03"
	public const int SE_RACE_LAST_GOAL_4 = 59; // "Jingle_Race_Gool04"
	/// <summary>
	/// Race ids end at 60, right before the gimmick group at SE_GIMMICK_BASE = 61.
	/// </summary>
	public const int SE_RACE_CHEER = 60; // "SE_Race_Cheer01"

	// Single Race
	public const int SE_RACE_ENTER = 80; // "Jingle_Race_Start01"

	// Gimmick
	public const int SE_RACE_HIT = 62; // "SE_Race_Gimmick02"
	/// <summary>
	/// SE_RACE_HIT above and SE_GIMMICK_02 are both 62, so they play the same "SE_Race_Gimmick02"
	/// asset.
	/// </summary>
	public const int SE_GIMMICK_01 = 61; // "SE_Race_Gimmick01"
	public const int SE_GIMMICK_02 = 62; // "SE_Race_Gimmick02"
	public const int SE_GIMMICK_03 = 63; // "SE_Race_Gimmick03"
	public const int SE_GIMMICK_04 = 64; // "SE_Race_Gimmick04"
	public const int SE_GIMMICK_05 = 65; // "SE_Race_Gimmick05"
	public const int SE_GIMMICK_06 = 66; // "SE_Race_Gimmick06"
	public const int SE_GIMMICK_07 = 67; // "SE_Race_Gimmick07"
	public const int SE_GIMMICK_08 = 68; // "SE_Race_Gimmick08"
	public const int SE_GIMMICK_09 = 69; // "SE_Race_Gimmick09"
	public const int SE_GIMMICK_10 = 70; // "SE_Race_Gimmick10"

	// Skill
	public const int SE_SKILL_01 = 71; // "SE_Race_Skill01"
	public const int SE_SKILL_02 = 72; // "SE_Race_Skill02"
	public const int SE_SKILL_03 = 73; // "SE_Race_Skill03"
	public const int SE_SKILL_04 = 74; // "SE_Race_Skill04"
	public const int SE_SKILL_05 = 75; // "SE_Race_Skill05"
	public const int SE_SKILL_06 = 76; // "SE_Race_Skill06"
	public const int SE_SKILL_07 = 77; // "SE_Race_Skill07"
	public const int SE_SKILL_08 = 78; // "SE_Race_Skill08"
	/// <summary>
	/// Skill ids end at 79; 80 is the single-race start jingle, and 81 begins the result group.
	/// </summary>
	public const int SE_SKILL_09 = 79; // "SE_Race_Skill09"

	// 他
	public const int JINGLE_AREA_01 = 88; // "Jingle_Area01";
	public const int JINGLE_COLLECTION_01 = 89; // "Jingle_Collection01"
	public const int JINGLE_DEMOTED_01_TAKE_2 = 90; // "Jingle_Demoted01_take2",
	public const int JINGLE_PROMOTION_01 = 91; // "Jingle_Promotion01",
	public const int SE_RACE_FINISH_01_TAKE_2A = 92; // "SE_Race_finish01_take2a",
	/// <summary>
	/// The two wipe ids carry no name comment; 93 and 94 are the last two SE_NAMES entries,
	/// "SE_Wipe01_1" and "SE_Wipe01_2".
	/// </summary>
	public const int SE_WIPE_01_1 = 93;
	public const int SE_WIPE_01_2 = 94;

	/// <summary>
	/// Fourteen names at positions 0–13, matching the BGM_* constants; readonly stops the field
	/// from being reassigned but not its elements from being replaced.
	/// </summary>
	public static readonly string[] BGM_NAMES = {
		"BGM_Start01", "BGM_Start02", "BGM_Home01", "BGM_Race01", "BGM_Race02", "BGM_Race03", "BGM_Race04",
		"BGM_Gacha", "BGM_Race_Battle01", "BGM_Race_Battle02", "BGM_Race_Battle03", "BGM_Race_Multi01",
		"BGM_Race_Event01", "BGM_Result01",
	};

	/// <summary>
	/// Ninety-five names at positions 0–94; SoundPlayer.PlaySe passes a name from here to
	/// AssetData.GetSound only after checking that the sound bundle is loaded.
	/// </summary>
	public static readonly string[] SE_NAMES = {
		"SE_Common_Btm01", "SE_Common_Btm02", "SE_Common_BtmCancel01", "SE_Common_Popup01", "SE_Common_Scroll01", "SE_Common_Move01",
		"SE_Home_Triger01", "SE_Home_Triger02", "SE_Home_Alert01", "SE_Home_Bonus01", "Jingle_Common_PlayerLvUp01",
		"SE_Farm_Stamp01", "Jingle_Farm_Training01", "Jingle_Farm_Training02", "Jingle_Farm_Training03", "SE_Farm_EX01", "Jingle_Farm_CharLvUp01",
		"Jingle_Farm_SkillLvUp01", "SE_Farm_Evo01", "SE_Farm_Evo02", "SE_Farm_Evo03", "Jingle_Farm_Evo01",
		"SE_Common_Coin01", "SE_Common_Stone01", "SE_Gacha_Btn01", "SE_Gacha_Fire01", "SE_Gacha_Atk01", "SE_Gacha_Atk02",
		"SE_Gacha_Atk03", "SE_Gacha_Rls01", "Jingle_Gscha01", "Jingle_Gscha02", "Jingle_Gscha03",
		"SE_Lobby_Out01",
		"SE_Race_Run01", "SE_Race_Run02", "SE_Race_Run03", "SE_Race_Run04", "SE_Race_Run05", "SE_Race_Run06",
		"SE_Race_Run07", "SE_Race_Run08", "SE_Race_Run09", "SE_Race_Run10", "SE_Race_Run11", "SE_Race_Signal01",
		"SE_Race_Signal02", "SE_Race_Signal03", "SE_Race_Full01", "SE_Race_SpeedUp01", "SE_Race_Change01",
		"SE_Race_GetItem01", "SE_Race_TreasureCount01", "Jingle_Race_Boss01",
		"SE_Race_Spurt01", "SE_Race_Jump01", "Jingle_Race_Gool01", "Jingle_Race_Gool02", "Jingle_Race_Gool03", "Jingle_Race_Gool04", "SE_Race_Cheer01",
		"SE_Race_Gimmick01", "SE_Race_Gimmick02", "SE_Race_Gimmick03", "SE_Race_Gimmick04", "SE_Race_Gimmick05",
		"SE_Race_Gimmick06", "SE_Race_Gimmick07", "SE_Race_Gimmick08", "SE_Race_Gimmick09", "SE_Race_Gimmick10",
		"SE_Race_Skill01", "SE_Race_Skill02", "SE_Race_Skill03", "SE_Race_Skill04", "SE_Race_Skill05",
		"SE_Race_Skill06", "SE_Race_Skill07", "SE_Race_Skill08", "SE_Race_Skill09",
		"Jingle_Race_Start01",
		"Jingle_Result_Succes01", "Jingle_Result_Failed01", "SE_Result_Drum01", "SE_Result_TreasureOpen01",
		"SE_Result_Cheer01", "SE_Result_Cheer02", "SE_Result_NewRecord01",
		"Jingle_Area01", "Jingle_Collection01",	"Jingle_Demoted01_take2", "Jingle_Promotion01", "SE_Race_finish01_take2a"
	    ,"SE_Wipe01_1","SE_Wipe01_2"
	};
}
