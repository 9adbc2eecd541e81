/*
 * Single shared store of lookup tables, created lazily through GetInstance and read by other
 * classes such as TickerMaster and TrainingCourseMaster. SetMasterBundles fills the asset-backed
 * tables from named assets via AssetData.GetMaster, adding to each dictionary without clearing it.
 * Quest responses go through SetStageMaster or SetStageMasterTutorial, which rebuild the gimmick,
 * race item, lane and boss tables whenever the matching part of the response is non-null. Server
 * variables go through SetSettingMaster(Dictionary), which overwrites settings by key. Calling
 * SetMasterBundles after it would therefore let asset values replace server values that share a
 * key.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Core.Net;
using Game.Core.Data;
using Base.Util;
using Ionic.Zlib;
using Ionic.Zip;

/// <summary>
/// マスターデータ
/// </summary>
public class MasterData
{
	/// <summary>
	/// キャラクターマスター
	/// </summary>
	public Dictionary<int,CharacterMaster> characterMaster = new Dictionary<int, CharacterMaster>();
	
	/// <summary>
	/// スキルマスター
	/// </summary>
	public Dictionary<string,SkillMaster> skillMaster = new Dictionary<string, SkillMaster>();
	
	/// <summary>
	/// ギミックマスター
	/// </summary>
	public Dictionary<int,GimmickMaster> gimmickMaster = new Dictionary<int, GimmickMaster>();
	
	/// <summary>
	/// ヒヨコボックスマスター
	/// </summary>
	public Dictionary<int,Dictionary<int,HiyokoBoxMaster>> hiyokoBoxMaster = new Dictionary<int, Dictionary<int,HiyokoBoxMaster>>();	
	
	/// <summary>
	/// ダッシュレベルテーブルマスター
	/// </summary>
	public Dictionary<int,DashLevelTableMaster> dashLevelTableMaster = new Dictionary<int, DashLevelTableMaster>();	
	
	/// <summary>
	/// 敵キャラAIパラメータマスター
	/// </summary>
	public Dictionary<string,EnemyAiParamMaster> enemyAiParamMaster = new Dictionary<string, EnemyAiParamMaster>();
	
	/// <summary>
	/// 設定項目マスター
	/// </summary>
	public Dictionary<string,SettingMaster> settingMaster = new Dictionary<string, SettingMaster>();
	
	/// <summary>
	/// 車線属性マスター
	/// </summary>
	public Dictionary<string,AttributeMaster> attributeMaster = new Dictionary<string, AttributeMaster>();

	/// <summary>
	/// 実況マスター
	/// </summary>
	public Dictionary<string,CommentaryMaster> commentaryMaster = new Dictionary<string, CommentaryMaster>();

	/// <summary>
	/// 会話マスター
	/// </summary>
	public Dictionary<int,ConversationMaster> conversationMaster = new Dictionary<int, ConversationMaster>();

	/// <summary>
	/// ボスマスター
	/// </summary>
	public Dictionary<int,BossMaster> bossMaster = new Dictionary<int, BossMaster>();
	
	/// <summary>
	/// ボス攻撃マスター
	/// </summary>
	public Dictionary<int,BossAttackMaster> bossAttackMaster = new Dictionary<int, BossAttackMaster>();
	
	/// <summary>
	/// アイテムマスター
	/// </summary>
	public Dictionary<int,ItemMaster> itemMaster = new Dictionary<int, ItemMaster>();
	
	/// <summary>
	/// レースアイテムマスター
	/// </summary>
	public Dictionary<int,RaceItemMaster> raceItemMaster = new Dictionary<int, RaceItemMaster>();
	
	/// <summary>
	/// 特訓マスター
	/// </summary>
	public Dictionary<int,TrainingCourseMaster> trainingCourseMaster = new Dictionary<int, TrainingCourseMaster>();
	
	/// <summary>
	/// ティッカーマスター
	/// </summary>
	public Dictionary<int,TickerMaster> tickerMaster = new Dictionary<int, TickerMaster>();
	
	/// <summary>
	/// These four tutorial and rank tables, plus sameLaneRateMaster, are keyed by the row's
	/// position in its asset list (0, 1, 2, ...), not by any id field in the row.
	/// </summary>
	public Dictionary<int,TutorialCharacterMaster> tutorialCharacterMaster = new Dictionary<int, TutorialCharacterMaster>();
	public Dictionary<int,TutorialSkillMaster> tutorialSkillMaster = new Dictionary<int, TutorialSkillMaster>();
	public Dictionary<int,TutorialLeaderSkillMaster> tutorialLeaderSkillMaster = new Dictionary<int, TutorialLeaderSkillMaster>();
	public Dictionary<int,HiyokoBoxRankMaster> hiyokoBoxRankMaster = new Dictionary<int, HiyokoBoxRankMaster>();
	// レース中に近い車線判定の確率のマスター
	public Dictionary<int, SameLaneRateMaster> sameLaneRateMaster = new Dictionary<int, SameLaneRateMaster>();
	// レース中に、育成キャラクターが必殺技に入る確率のマスター
	public Dictionary<string, PartnerAiMaster> partnerAiMaster = new Dictionary<string, PartnerAiMaster>();
	
	/// <summary>
	/// インスタンスを取得する
	/// </summary>
	public static MasterData GetInstance()
	{	
		// Built on the first call. Every later call returns the same object, so all readers share
		// these dictionaries.
		if ( instance == null ) {
			instance = new MasterData();
		}
		return instance;
	}
	
	/// <summary>
	/// インスタンス
	/// </summary>
	private static MasterData instance = null;

	/// <summary>
	/// マスターデータバンドルをセットする
	/// </summary>
	public void SetMasterBundles()
    {
		// Each loader writes by key into the existing dictionaries. Calling this again replaces
		// entries with matching keys and keeps all others.
		SetCommentaryMaster();
        SetConversationMaster();
		SetEnemyAiParamMaster();
		SetProbabilityMaster();
		SetDashLevelTableMaster();
		SetSettingMaster();
		SetTickerMaster();
		SetBossAttackMaster();
		SetTutorialCharacterMaster();
		SetTutorialSkillMaster();
		SetTutorialLeaderSkillMaster();
		SetHiyokoBoxRankMaster();
		SetSameLaneRateMaster();
		SetPartnerAiMaster();
    }
	
	private void SetCommentaryMaster()
	{
		// This loader needs the asset to be present, because master.data is read without a null
		// check. Only the conversation and partner AI loaders tolerate a missing asset.
		CommentaryMasterAsset master = AssetData.GetMaster<CommentaryMasterAsset>( "CommentaryMasterAsset" );
		foreach ( CommentaryMaster info in master.data ) {
			// The indexer is used rather than Add, so with duplicate ids the last row in the list
			// wins.
			commentaryMaster[info.id] = info;
		}
	}

    private void SetConversationMaster()
    {
		ConversationMasterAsset master = AssetData.GetMaster<ConversationMasterAsset>( "ConversationMasterAsset" );
		// A missing asset leaves conversationMaster unchanged.
		if ( master == null ) {
			return;
		}
		foreach ( ConversationMaster info in master.data ) {
			conversationMaster[info.id] = info;
		}
    }
	
	private void SetEnemyAiParamMaster()
	{
	    EnemyAiParamMasterAsset master = AssetData.GetMaster<EnemyAiParamMasterAsset>( "EnemyAiParamMasterAsset" );
        foreach ( EnemyAiParamMaster info in master.data ) {
			enemyAiParamMaster[info.id] = info;
        }
	}
	
	private void SetProbabilityMaster()
	{
        // Builds a two-level table: outer key is id, inner key is box_id. For example, rows (id 3,
        // box 1) and (id 3, box 2) both end up under hiyokoBoxMaster[3].
        HiyokoBoxMasterAsset master = AssetData.GetMaster<HiyokoBoxMasterAsset>( "HiyokoBoxMasterAsset" );
        foreach ( HiyokoBoxMaster info in master.data ) {
			// The inner dictionary is created for the first row of each id. A later row with the
			// same id and box_id replaces the earlier one.
			if ( !hiyokoBoxMaster.ContainsKey(info.id) ) {
				hiyokoBoxMaster[info.id] = new Dictionary<int, HiyokoBoxMaster>();
			}
            hiyokoBoxMaster[info.id][info.box_id] = info;
        }
	}
	
	private void SetDashLevelTableMaster()
	{
        DashLevelTableMasterAsset master = AssetData.GetMaster<DashLevelTableMasterAsset>( "DashLevelTableMasterAsset" );
        foreach ( DashLevelTableMaster info in master.data ) {
			dashLevelTableMaster[info.id] = info;
        }
	}
	
	private void SetSettingMaster()
	{
        SettingMasterAsset master = AssetData.GetMaster<SettingMasterAsset>( "SettingMasterAsset" );
        foreach ( SettingMaster info in master.data ) {
			// Keyed by the string key. SettingMaster.Get, as used by CharacterData.GetDash, reads
			// from this table.
			settingMaster[info.key] = info;
        }
	}
	
	private void SetTickerMaster()
	{
        TickerMasterAsset master = AssetData.GetMaster<TickerMasterAsset>( "TickerMasterAsset" );
        foreach ( TickerMaster info in master.data ) {
			tickerMaster[info.id] = info;
        }
	}
	
	private void SetBossAttackMaster()
	{
        BossAttackMasterAsset master = AssetData.GetMaster<BossAttackMasterAsset>( "BossAttackMasterAsset" );
        foreach ( BossAttackMaster info in master.data ) {
			bossAttackMaster[info.id] = info;
        }
	}
	
	private void SetTutorialCharacterMaster()
	{
		TutorialCharacterMasterAsset master = AssetData.GetMaster<TutorialCharacterMasterAsset>( "TutorialCharacterMasterAsset" );
		// The counter supplies the key, so the first row in the asset is stored under 0 whatever
		// its own id field says.
		int i = 0;
		foreach (TutorialCharacterMaster info in master.data)
		{
			tutorialCharacterMaster[i] = info;
			i++;
        }
	}
	
	private void SetTutorialSkillMaster()
	{
		TutorialSkillMasterAsset master = AssetData.GetMaster<TutorialSkillMasterAsset>( "TutorialSkillMasterAsset" );
		int i = 0;
		foreach (TutorialSkillMaster info in master.data)
		{
			tutorialSkillMaster[i] = info;
			i++;
        }
	}
	
	private void SetTutorialLeaderSkillMaster()
	{
		TutorialLeaderSkillMasterAsset master = AssetData.GetMaster<TutorialLeaderSkillMasterAsset>( "TutorialLeaderSkillMasterAsset" );
		int i = 0;
		foreach (TutorialLeaderSkillMaster info in master.data)
		{
			tutorialLeaderSkillMaster[i] = info;
			i++;
        }
	}
	
	private void SetHiyokoBoxRankMaster()
	{
		HiyokoBoxRankMasterAsset master = AssetData.GetMaster<HiyokoBoxRankMasterAsset>( "HiyokoBoxRankMasterAsset" );
		int i = 0;
		foreach (HiyokoBoxRankMaster info in master.data)
		{
			hiyokoBoxRankMaster[i] = info;
			i++;
        }
	}
	
	private void SetSameLaneRateMaster()
	{
		SameLaneRateMasterAsset master = AssetData.GetMaster<SameLaneRateMasterAsset>( "SameLaneRateMasterAsset" );
		int i = 0;
		foreach (SameLaneRateMaster info in master.data)
		{
			sameLaneRateMaster[i] = info;
			i++;
        }
	}
	
	private void SetPartnerAiMaster()
	{
		PartnerAiMasterAsset master = AssetData.GetMaster<PartnerAiMasterAsset>( "PartnerAiMasterAsset" );
		// A missing asset leaves partnerAiMaster unchanged, so SetPartnerAi callers must cope with
		// an absent key.
		if ( master == null ) {
			return;
		}
		foreach ( PartnerAiMaster info in master.data ) {
			partnerAiMaster[info.id] = info;
		}
	}
	
	/// <summary>
	/// レースマスターをセットする
	/// </summary>
	public void SetStageMaster( QuestStartResponse response )
	{
		// Gimmicks, race items and lanes are refreshed before the stage check, so they still
		// update when the stage or boss is missing.
		SetGimmickMaster( response.gimmicks );
		SetRaceItemMaster( response.race_items );
		SetAttributeMaster( response.lanes );
		
		// クエスト開始レスポンスからマスターを取得する
		if ( response.stage == null ) {
			return;
		}

		// ボスマスターを更新する
		if ( response.boss == null ) {
			return;
		}
		// The boss entry is keyed by the stage's boss_id, not by any id inside the boss data.
		SetBossMaster( StringUtil.ToInt( response.stage.boss_id ), response.boss );
	}

	/// <summary>
	/// レースマスターをセットする
	/// </summary>
	public void SetStageMasterTutorial( QuestDetailResponse response )
	{
		// Same sequence as SetStageMaster, but fed from the quest detail response used for the
		// tutorial.
		SetGimmickMaster( response.gimmicks );
		SetRaceItemMaster( response.race_items );
		SetAttributeMaster( response.lanes );
		
		// クエスト詳細レスポンスからマスターを取得する
		if ( response.stage == null ) {
			return;
		}

		// ボスマスターを更新する
		if ( response.boss == null ) {
			return;
		}
		SetBossMaster( StringUtil.ToInt( response.stage.boss_id ), response.boss );
	}

	/// <summary>
	/// ギミックマスターをセットする
	/// </summary>
	public void SetGimmickMaster( Dictionary<string,QuestStartResponse.GimmickData> gimmicks )
	{
		// A null argument keeps the previous table. A non-null one, even an empty one, clears it
		// first.
		if ( gimmicks == null ) {
			// 空のレスポンスを許可
			return;
		}
		gimmickMaster.Clear();
		foreach( KeyValuePair<string,QuestStartResponse.GimmickData> pair in gimmicks ) {
			int id = StringUtil.ToInt( pair.Key );
			// Add throws if two response keys parse to the same int, so keys must be distinct
			// after parsing.
			gimmickMaster.Add( id, new GimmickMaster( id, pair.Value ) );
		}
	}
	
	/// <summary>
	/// レースアイテムマスターをセットする
	/// </summary>
	public void SetRaceItemMaster( QuestStartResponse.RaceItemData[] raceItems )
	{
		if ( raceItems == null ) {
			// 空のレスポンスを許可
			return;
		}
		// A non-null array, even an empty one, replaces the whole table.
		raceItemMaster.Clear();
		foreach( QuestStartResponse.RaceItemData raceItem in raceItems ) {
			int id = StringUtil.ToInt( raceItem.id );
			raceItemMaster.Add( id, new RaceItemMaster( id, raceItem ) );
		}
	}

	/// <summary>
	/// 車線属性のマスターをセットする
	/// </summary>
	public void SetAttributeMaster( Dictionary<string,QuestStartResponse.LaneData> lanes )
	{
		if ( lanes == null ) {
			// 空のレスポンスを許可
			return;
		}
		attributeMaster.Clear();
		foreach( KeyValuePair<string,QuestStartResponse.LaneData> pair in lanes ) {
			// The key is normalized through an int round trip, so any key that parses to 3 is
			// stored as "3", matching lookups that format an int.
			string id = StringUtil.ToInt( pair.Key ).ToString();
			attributeMaster.Add( id, new AttributeMaster( id, pair.Value ) );
		}
	}
	
	/// <summary>
	/// ボスキャラのマスターをセットする
	/// </summary>
	public void SetBossMaster( int id, QuestStartResponse.BossData boss )
	{
		if ( boss == null ) {
			// 空のレスポンスを許可
			return;
		}
		// Only one boss is kept at a time; loading a new stage removes the previous boss.
		bossMaster.Clear();
		bossMaster.Add( id, new BossMaster( id, boss ) );
	}
	
	/// <summary>
	/// サーバ設定のマスターをセットする
	/// </summary>
	public void SetSettingMaster( Dictionary<string,string> variable )
	{
		// A null argument means no settings change.
		if( variable == null ) {
			// 空のレスポンスを許可
			return;
		}
		foreach( KeyValuePair<string,string> pair in variable ) {
			
			// urlがつく項目は、予めレスポンスにbase_urlをつける
			string value = pair.Value;
			// Only keys beginning with "url_" have their value passed through
			// ServerSettings.GetStorageUrl before storing; every other value is stored exactly as
			// received.
			if ( pair.Key.StartsWith( "url_" ) ) {
				value = ServerSettings.GetStorageUrl( value );
			}
			
			// 置き換える
			settingMaster[pair.Key] = new SettingMaster( pair.Key, value );
		}
	}
}
