/*
 * Enemy AI settings layered on CharacterMaster: nine percentage rates plus an item id, filled
 * either from a quest start enemy record or from a PartnerAiMaster row. SetResponseData also fills
 * the inherited id, dash, speed, stamina, rarity, attribute, skill id and personality.
 * SetPartnerAi copies only the nine rates, so an instance built from PartnerAiMaster keeps the
 * base class defaults for everything else.
 */
using UnityEngine;
using Game.Core.Net;
using Game.Core.Data;
using Base.Util;

/// <summary>
/// 敵キャラ情報
/// </summary>
public class EnemyMaster : CharacterMaster
{

	/// <summary>
	/// 車線変更のAI(%)
	/// </summary>
	public int aiChangeLane;

	/// <summary>
	/// スキル発動AI(%)
	/// </summary>
	public int aiSkill;
	
	/// <summary>
	/// 育成キャラ変更AI(%)
	/// </summary>
	public int aiChangeChara;
	
	/// <summary>
	/// ダッシュAI(%)
	/// </summary>
	public int aiDash;
	
	/// <summary>
	/// ギミック発動AI(%)
	/// </summary>
	public int aiGimmick;
	
	/// <summary>
	/// アイテム使用AI(%)
	/// </summary>
	public int aiUseItem;
	
	/// <summary>
	/// 一番下なら攻撃を受けても上へ逃げないAI(%)
	/// </summary>
	public int aiAvoidingFromBoss;
	
	/// <summary>
	/// スタート時ダッシュAI(%)
	/// </summary>
	public int aiStartDash;

	/// <summary>
	/// トレジャー取得AI(%)
	/// </summary>
	public int aiTreasure;
	
	/// <summary>
	/// ヒヨコボックスで使うアイテムID。
	/// </summary>
	public int itemId;
	
	/// <summary>
	/// EnemyMasterクラス
	/// </summary>
	public EnemyMaster() {}

	/// <summary>
	/// EnemyMasterクラス
	/// </summary>
	public EnemyMaster( QuestStartResponse.EnemyData data )
	{
		SetResponseData( data );
	}
	
	/// <summary>
	/// EnemyMasterクラス
	/// </summary>
	public EnemyMaster( PartnerAiMaster partnerAi )
	{
		SetPartnerAi( partnerAi );
	}

	/// <summary>
	/// レスポンス情報をセットする
	/// </summary>
	public void SetResponseData( QuestStartResponse.EnemyData data )
	{
		// The enemy's id is taken from character_id, so it names the master character rather than
		// a player-owned serial number.
		id = StringUtil.ToInt( data.character_id );
		dash = StringUtil.ToInt( data.parameter_dash );
		speedMax = StringUtil.ToInt( data.parameter_speed );
		staminaMax = StringUtil.ToInt( data.parameter_stamina );
		aiChangeLane = StringUtil.ToInt( data.ai_change_lane );
		aiSkill = StringUtil.ToInt( data.ai_skill );
		aiChangeChara = StringUtil.ToInt( data.ai_change_chara );
		aiDash = StringUtil.ToInt( data.ai_dash );
		aiGimmick = StringUtil.ToInt( data.ai_gimmick );
		aiUseItem = StringUtil.ToInt( data.ai_use_item );
		aiAvoidingFromBoss = StringUtil.ToInt( data.ai_avoiding_from_boss );
		aiStartDash = StringUtil.ToInt( data.ai_startdash );
		aiTreasure = StringUtil.ToInt( data.ai_treasure );
		itemId = StringUtil.ToInt( data.item_id );
		rarity = StringUtil.ToInt( data.reality );
		attribute = GetAttribute( data.element );
		// With no skill in the record, actionSkillId becomes an empty string rather than null.
		actionSkillId = data.skill != null ? data.skill.id : string.Empty;
		// SetPersonalityData runs only when the record carries a personality; otherwise the
		// instance's personality state is not touched here.
		if ( data.personality != null ) {
			SetPersonalityData( data.personality );
		}
	}
	
	/// <summary>
	/// パートナーAI情報をセットする
	/// </summary>
	public void SetPartnerAi( PartnerAiMaster partnerAi )
	{
		// itemId and the stats are not copied, so an instance built through the PartnerAiMaster
		// constructor has itemId 0.
		aiChangeLane = partnerAi.aiChangeLane;
		aiSkill = partnerAi.aiSkill;
		aiChangeChara = partnerAi.aiChangeChara;
		aiDash = partnerAi.aiDash;
		aiGimmick = partnerAi.aiGimmick;
		aiUseItem = partnerAi.aiUseItem;
		aiAvoidingFromBoss = partnerAi.aiAvoidingFromBoss;
		aiStartDash = partnerAi.aiStartDash;
		aiTreasure = partnerAi.aiTreasure;
	}
}
