using UnityEngine;
using System;
using Game.Core.Net;
using Base.Util;

/// <summary>
/// キャラクター情報
/// </summary>
public class CharacterData
{
	/// <summary>
	/// プレイヤーが持っているキャラクター通し番号
	/// </summary>
	public int id;
	
	/// <summary>
	/// キャラクター外見ID
	/// </summary>
	public int appearanceId;

	/// <summary>
	/// キャラクター名
	/// </summary>
	public string name;

	/// <summary>
	/// キャラクター説明文
	/// </summary>
	public string description;

	/// <summary>
	/// 体重種別
	/// 1 普通
	/// 2 重い
	/// 3 非常に重い
	/// </summary>
	public int weightType;

	/// <summary>
	/// キャラクタープレイヤー情報
	/// </summary>
	public Player player;

	/// <summary>
	/// 速度最大
	/// </summary>
	public float speedMax;

	/// <summary>
	/// スタミナ最大
	/// </summary>
	public float staminaMax;

	/// <summary>
	/// キャラクターID
	/// </summary>
	public int characterId;

	/// <summary>
	/// キャラクターレベル
	/// </summary>
	public int level;

	/// <summary>
	/// キャラクター経験値
	/// </summary>
	public int exp;

	/// <summary>
	/// 実行中の特訓ID
	public int trainingCourseId;
	
	/// <summary>
	/// 実行中の特訓の完了時間
	/// </summary>
	public DateTime trainingEndTime;

	/// <summary>
	/// パーティに入っている数
	[Obsolete]
	public int teamCount;

	/// <summary>
	/// お気に入り
	public bool favorite;

	/// <summary>
	/// new
	public bool isNew;

	/// <summary>
	/// レベルアップに必要なコイン
	/// </summary>
	public int levelUpCoin;
	/// <summary>
	/// スキルアップに必要なコイン
	/// </summary>
	public long skillUpCoin;
	/// <summary>
	/// スキルアップに必要なアイテムID
	/// </summary>
	public int skillUpItemId;
	/// <summary>
	/// スキルアップに必要なアイテム数
	/// </summary>
	public int skillUpItemNum;
	/// <summary>
	/// スキルレベル
	/// </summary>
	public int skillLevel;

	/// <summary>
	///  1凸 2凸～
	/// </summary>
	public int boostPlus;
	
	/// <summary>
	/// 結成時間
	/// </summary>
	public DateTime createTime;

	/// <summary>
	/// ダッシュ値
	/// </summary>
	public float dash;

	/// <summary>
	/// 必殺技
	/// </summary>
	public SkillMaster skill;

	/// <summary>
	/// レベルによる能力アップ分速度
	/// </summary>
	public float plusSpeed;

	/// <summary>
	/// レベルによる能力アップ分スタミナ
	/// </summary>
	public float plusStamina;

	/// <summary>
	/// 特訓情報
	/// </summary>
	public TrainingCourseListResponse trainingCourse;

	/// <summary>
	/// キャラクターマスター
	/// </summary>
	public CharacterMaster master;

	/// <summary>
	/// デバッグ情報
	/// </summary>
	public DebugInfo debug;
	
	/// <summary>
	/// フレンドが出す場合の初期ダッシュ率
	/// </summary>
	public string friendStartDashRate;

	/// <summary>
	/// Overlap count at which the extra maximum dash bonus is added in GetDash.
	/// </summary>
	private const float CHARA_OVERLAP_MAX = 100;

	/// <summary>
	/// CharacterDataクラス
	/// </summary>
	public CharacterData() {}

	/// <summary>
	/// CharacterDataクラス
	/// </summary>
	public CharacterData( int id, int characterId )
	{
		this.id = id;
		this.characterId = characterId;
	}

	/// <summary>
	/// CharacterDataクラス
	/// </summary>
	public CharacterData( CharacterResponseData data )
	{
		// Unlike the other constructors, this one also resolves the skill and character master
		// through MasterData.
		SetResponseData( data );
	}

	/// <summary>
	/// CharacterDataクラス
	/// </summary>
	public CharacterData( int id, QuestStartResponse.EnemyData data )
	{
		SetResponseData( id, data );
	}
	
	/// <summary>
	/// CharacterDataクラス		ガチャのプレゼントなど
	/// </summary>
	public CharacterData( PresentCharacterData data )
	{
		name = data.name;
		description = data.content;
		weightType = StringUtil.ToInt( data.weight_class );
		// A present character has no id or level here; only its display data and master are filled
		// in.
		master = new CharacterMaster( data );
	}	
	
	/// <summary>
	/// レスポンス情報 を セットする
	/// </summary>
	public void SetResponseData( CharacterResponseData data )
	{
		id = StringUtil.ToInt( data.id );
		appearanceId = StringUtil.ToInt( data.appearance_character_id );
		name = data.name;
		description = data.content;
		weightType = StringUtil.ToInt( data.weight_class );
		speedMax = StringUtil.ToFloat( data.speed );
		staminaMax = StringUtil.ToFloat( data.stamina );
		plusSpeed = StringUtil.ToFloat( data.speed_plus );
		plusStamina = StringUtil.ToFloat( data.stamina_plus );
		characterId = StringUtil.ToInt( data.master_character_id );
		level = StringUtil.ToInt( data.level );
		exp = StringUtil.ToInt( data.exp );
		// 所持数
		boostPlus = StringUtil.ToInt( data.plus );
		trainingCourse = data.training_cource;
		trainingCourseId = StringUtil.ToInt( data.training_course_id );
		// The completion time arrives as a numeric timestamp string and is converted through
		// TimeUtil.
		trainingEndTime = TimeUtil.GetDateTime( StringUtil.ToLong( data.training_complete_on ) );
		favorite = data.flg_favorite == "1";
		isNew = data.flg_new == "1";
		if ( data.created_on != null ) {
			// If created_on is present but cannot be parsed, .Value throws.
			createTime = ServerDateTime.ToDateTime( data.created_on ).Value;
		}
		if ( data.skill != null ) {
			skillLevel = StringUtil.ToInt( data.skill.level );
			// The skill id must already exist in skillMaster, otherwise the indexer throws
			// KeyNotFoundException.
			skill = MasterData.GetInstance().skillMaster[data.skill.id];
		}
		if ( data.skill_next_level != null ) {
			skillUpCoin = StringUtil.ToLong( data.skill_next_level.need_coin );
			skillUpItemId = StringUtil.ToInt( data.skill_next_level.need_item_id );
			skillUpItemNum = StringUtil.ToInt( data.skill_next_level.need_item_num);
		}
		if ( data.next_level != null ) {
			levelUpCoin = StringUtil.ToInt( data.next_level.need_coin );
		}
		
		int masterCharacterId = StringUtil.ToInt( data.master_character_id );
		// A master id of 0 or less leaves master null and dash at 0; a positive id expects
		// CharacterMaster.Get to return a master.
		if ( masterCharacterId > 0 ) {
			master = CharacterMaster.Get( masterCharacterId );
			dash = GetDash( master.dash );
		}
	}

	/// <summary>
	/// レスポンス情報 を セットする
	/// </summary>
	public void SetResponseData( int id, QuestStartResponse.EnemyData data )
	{
		this.id = id;
		characterId = StringUtil.ToInt( data.character_id );
		name = data.name;
		weightType = StringUtil.ToInt( data.weight_class );
		// The enemy's stats are parsed as floats, matching the fields.
		speedMax = StringUtil.ToFloat( data.parameter_speed );
		staminaMax = StringUtil.ToFloat( data.parameter_stamina );
		skillLevel = StringUtil.ToInt( data.skill_level );
		if ( data.skill != null ) {
			skill = MasterData.GetInstance().skillMaster[data.skill.id];
		}
	}

	/// <summary>
	/// 外見IDを取得する
	/// </summary>
	public int GetAppearanceId()
	{
		// A zero or negative appearanceId means there is no separate appearance, so the character
		// id is used instead.
		if ( appearanceId > 0 ) {
			return appearanceId;
		}
		return characterId;
	}
	
	/// <summary>
	/// 基本ダッシュ値を取得する
	/// </summary>
	public float GetDash( float masterDash )
	{
		// Example: with a master dash of 10, a per-overlap bonus of 0.5 and boostPlus of 100, the
		// count is capped at 99, giving 10 + 49.5, and then the max bonus is added on top. The cap
		// at 99 and the max check at 100 leave exactly 100 and above as the level where the max
		// bonus applies.
		float result = masterDash;
		
		// 被りダッシュ値分を足す
		float boostCount = Mathf.Min( 99, boostPlus );
		result += SettingMaster.Get<float>( "CHARACTER_OVERLAP_DASH_PLUS" ) * boostCount;
		
		// 被りダッシュが最大に達していたら、 最大ダッシュ追加分も足す
		if ( boostPlus >= CHARA_OVERLAP_MAX ) {
			result += SettingMaster.Get<float>( "CHARACTER_OVERLAP_MAX_DASH" );
		}
		return result;
	}
}
