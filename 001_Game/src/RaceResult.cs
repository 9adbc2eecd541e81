/*
 * Keeps the result of the latest race in one lazily created RaceResultData instance shared by all
 * callers. The static SetData fills the four player slots and SetResetData empties them;
 * SetFinishResponse or SetEventFinishResponse copies a finish response into the area, clear,
 * reward, mission, treasure and item fields, turning string flags into bools and numeric strings
 * into numbers. IsGetItems then reads those fields to decide whether any reward is an item other
 * than diamonds or coins, looking up item types through ItemMaster.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Game.Core.Net;


///===================================================================================================
/// <summary>
/// レース結果情報保持クラス.
/// </summary>
///===================================================================================================
public class RaceResultData
{
	/// <summary>報酬種類：アイテム</summary>
	public static readonly int KIND_ITEM = 1;

	/// <summary>報酬種類：キャラ</summary>
	public static readonly int KIND_CHARACTER = 2;

	/// <summary>プレイヤー情報.</summary>
	public PlayersResult[] playersResults = new PlayersResult[4];

	/// <summary>減値情報（地名）.</summary>
	public string areaName;

	/// <summary>減値情報（レース名）.</summary>
	public string stageName;

	/// <summary>クリア判定.</summary>
	public bool clearFlag = false;

	/// <summary>クリア判定（クリアコメント）.</summary>
	public string clearContent;

	/// <summary>クリア判定（クリアプレイヤー獲得Exp）.</summary>
	public int clearExp = 0;

	/// <summary>クリア判定（ゴール報酬：種類）.</summary>
	public int clearGiftKind = 0;

	/// <summary>クリア判定（ゴール報酬：ID）.</summary>
	public int clearGiftId = 0;

	/// <summary>クリア判定（ゴール報酬：数量）.</summary>
	public int clearGiftNum = 0;

	/// <summary>最初の所持コイン（表示用）.</summary>
	public long oldCoin = 0;

	/// <summary>計測タイム.</summary>
	public float thisTime = 0;

	/// <summary>ベストタイム（-1は無作成）.</summary>
	public float bestTime = 0;

	/// <summary>加算ブースト情報（獲得コイン用）.</summary>
	public int coinBonusId;

	/// <summary>加算ブースト情報（獲得exp用）.</summary>
	public int expBonusId;

	/// <summary>加算ブースト情報（獲得アイテム用）.</summary>
	public int itemBonusId;

	/// <summary>ゴール報酬（アイテム名）.</summary>
	public string goalRewardName;

	/// <summary>所持できるアイテムを超えて手に入れたアイテム配列.</summary>
	public Dictionary<string, string> overItems = new Dictionary<string, string>();

	/// <summary>アイテム名配列.</summary>
	public Dictionary<string, string> itemNames = new Dictionary<string, string>();

	/// <summary>アイテム種類ID配列.</summary>
	public Dictionary<string, int>    itemKinds = new Dictionary<string, int>();

	/// <summary>アイテム説明文配列.</summary>
	public Dictionary<string, string> itemContents = new Dictionary<string, string>();

	/// <summary>ミッション達成判定器（前回）.</summary>
	public bool[] missionOldFlag = new bool[GameDefine.MISSION_MAX];

	/// <summary>ミッション達成判定器（新規）.</summary>
	public bool[] missionNewFlag = new bool[GameDefine.MISSION_MAX];

	/// <summary>ミッション情報（ミッション内容）.</summary>
	public string[] missionContent = new string[GameDefine.MISSION_MAX];

	/// <summary>ミッショング情報（報酬種類）.</summary>
	public int[] missionKind = new int[GameDefine.MISSION_MAX] { 0, 0, 0 };

	/// <summary>ミッション情報（報酬ID）.</summary>
	public int[] missionId = new int[GameDefine.MISSION_MAX] { 0, 0, 0 };

	/// <summary>ミッション情報（報酬数量）.</summary>
	public int[] missionNum = new int[GameDefine.MISSION_MAX] { 0, 0, 0 };

	/// <summary>ミッション情報（報酬名）.</summary>
	public string[] missionRewardName = new string[GameDefine.MISSION_MAX];

	/// <summary>宝の数.</summary>
	public int treasureCount;

	/// <summary>取得済みの宝リスト.</summary>
	public List<TreasureResult> treasures = new List<TreasureResult>();

	/// <summary>
	/// ソートされたプレイヤー情報配列を取得.
	/// </summary>
	/// <returns>ソート済みプレイヤー情報配列.</returns>
	public PlayersResult[] GetSortedPlayersResults()
	{
		// Sorts by playerId, which SetData sets from the slot index, so the result follows slot
		// order 1 to 4; every slot must hold a result, since a null entry cannot supply playerId.
		return playersResults.OrderBy(p => p.playerId).ToArray();
	}

	/// <summary>
	/// Shared by the static setters and GetData; it is created on first use by either.
	/// </summary>
	private static RaceResultData instance;

	/// <summary>
	/// インスタンス取得.
	/// </summary>
	/// <returns>「RaceResultData」インスタンス.</returns>
	public static RaceResultData GetData()
	{
		// Creating the instance on demand means a caller reading before any SetData gets defaults:
		// four null player slots and zeroed fields.
		if(instance == null)
		{
			instance = new RaceResultData();
		}
		return instance;
	}
	/// <summary>
	/// プレイヤーリザルト情報設定.
	/// </summary>
	/// <param name="isMine">自プレイヤー判定.</param>
	/// <param name="index">プレイヤー順位.</param>
	/// <param name="playerName">プレイヤー名.</param>
	/// <param name="characterIds">使用キャラ.</param>
	/// <param name="leaderCharaId">リーダーキャラ.</param>
	/// <param name="rank">タイム順位.</param>
	/// <param name="goalTime">ゴールタイム.</param>
	/// <param name="isRankUpdate">順位更新判定.</param>
	public static void SetData(bool isMine, int index, string playerName, int[] characterIds, int leaderCharaId, int rank, float? goalTime = null, bool isRankUpdate = true)
	{
		if(instance == null)
		{
			instance = new RaceResultData();
		}
		// Indexes outside 1 to 4 are ignored without error; slot n is stored at array position n -
		// 1.
		if(index >= 1 && index <= 4)
		{
			// A new object replaces the slot each call, so any field not set below, such as
			// goalTime when no time is passed, returns to its default.
			PlayersResult result = new PlayersResult();
			result.isMine       = isMine;
			result.playerId     = index;
			result.playerName   = playerName;
			result.characterIds = characterIds;
			result.leaderCharaId = leaderCharaId;
			if (isRankUpdate)
			{
				result.rank         = rank;	// タイム順位
			}
			else
			{
				// Reading the old rank requires that this slot was already filled by an earlier
				// call and not cleared by SetResetData.
				result.rank = instance.playersResults[index - 1].rank;	// 前回のランク位置を継承
			}
			if(goalTime != null)
			{
				// Rounds to two decimals: 12.3456 becomes 1234.56, rounds to 1235, and divides
				// back to 12.35.
				float temp = (float)goalTime;	// タイム小数点演算
				temp *= 100.0f;
				temp = Mathf.RoundToInt(temp);
				temp /= 100.0f;
				result.goalTime     = temp;		// ゴールタイム
			}

			// The slot is overwritten only after all fields are set, so the rank read above still
			// comes from the previous result.
			instance.playersResults[index - 1] = result;
		}
	}
	/// <summary>
	/// リザルト情報の初期化.
	/// </summary>
	public static void SetResetData()
	{
		// Does nothing if no instance exists yet; otherwise only the four player slots are cleared
		// and every other result field keeps its value.
		if(instance == null)
		{
			return;
		}
		for(int i = 0; i < instance.playersResults.Length; i++)
		{
			// Setting slots to null rather than recreating the array keeps its length at four.
			instance.playersResults[i] = null;
		}
	}
	/// <summary>
	/// フィニッシュ情報の獲得.
	/// </summary>
	/// <param name="response">クエストフィニッシュレスポンス情報.</param>
	public void SetFinishResponse(QuestFinishResponse response)
	{
		if(response == null)
		{
			// With a null response nothing is read or changed, including the item master in
			// UserData.
			return;
		}

		// アイテム情報排出
		UserData.GetPlayerData().AddItemMaster(response.items);
		
		// 地名・レース名
		this.areaName        = response.result.area_name;
		this.stageName       = response.result.stage_name;

		// クリア判定
		this.clearFlag       = response.result.flg_clear == "1";
		this.clearContent    = response.result.clear_content;
		// int.Parse throws on empty or non-numeric text, so clear_exp, the goal gift fields,
		// old_coin, this_time and every mission kind, id and number must be numeric; only
		// best_time and the boost ids are checked for empty first.
		this.clearExp        = int.Parse(response.result.clear_exp);

		// ゴール情報
		this.clearGiftKind   = int.Parse(response.result.goal_gift_kind);
		this.clearGiftId     = int.Parse(response.result.goal_gift_id);
		this.clearGiftNum    = int.Parse(response.result.goal_gift_num);

		// 基本情報
		this.oldCoin         = long.Parse(response.result.old_coin);
		// float.Parse uses the current culture, so the decimal separator expected in this_time and
		// best_time follows the device's culture setting.
		this.thisTime        = float.Parse(response.result.this_time);
		// An empty best_time gives -1, the value the field documents for no record; empty boost
		// ids give 0.
		this.bestTime        = response.result.best_time != string.Empty ? float.Parse(response.result.best_time) : -1.0f;
		this.coinBonusId     = response.result.boost_item_id_4_coin != string.Empty ? int.Parse(response.result.boost_item_id_4_coin) : 0;
		this.expBonusId      = response.result.boost_item_id_4_exp  != string.Empty ? int.Parse(response.result.boost_item_id_4_exp)  : 0;
		this.itemBonusId     = response.result.boost_item_id_4_item != string.Empty ? int.Parse(response.result.boost_item_id_4_item) : 0;
		
		// ミッション情報（前回）
		this.missionOldFlag[0]    = response.result.flg_mission1_old == "1";
		this.missionOldFlag[1]    = response.result.flg_mission2_old == "1";
		this.missionOldFlag[2]    = response.result.flg_mission3_old == "1";

		// ミッション情報（新規）
		this.missionNewFlag[0]    = response.result.flg_mission1_new == "1";
		this.missionNewFlag[1]    = response.result.flg_mission2_new == "1";
		this.missionNewFlag[2]    = response.result.flg_mission3_new == "1";

		// ミッション情報
		this.missionContent[0]    = response.result.mission1_content;
		this.missionContent[1]    = response.result.mission2_content;
		this.missionContent[2]    = response.result.mission3_content;
		// Kind 1 marks an item reward and 2 a character, matching KIND_ITEM, KIND_CHARACTER and
		// the "2" checks in the character loop below.
		this.missionKind[0]       = int.Parse(response.result.mission1_kind);
		this.missionKind[1]       = int.Parse(response.result.mission2_kind);
		this.missionKind[2]       = int.Parse(response.result.mission3_kind);
		this.missionId[0]         = int.Parse(response.result.mission1_id);
		this.missionId[1]         = int.Parse(response.result.mission2_id);
		this.missionId[2]         = int.Parse(response.result.mission3_id);
		this.missionNum[0]        = int.Parse(response.result.mission1_num);
		this.missionNum[1]        = int.Parse(response.result.mission2_num);
		this.missionNum[2]        = int.Parse(response.result.mission3_num);

		// 宝情報
		this.treasures.Clear();
		// Both treasure fields are reset first, so a response with no treasures leaves an empty
		// list and a count of 0.
		this.treasureCount = 0;
		if(response.treasures != null)
		{
			for(int i = 0; i < response.treasures.Length; i++)
			{
				QuestFinishResponse.TreasureData data = response.treasures[i];
				TreasureResult result = new TreasureResult();
				result.treasureId = int.Parse(data.treasure_id);
				result.itemId     = int.Parse(data.item_id);
				result.itemNum    = int.Parse(data.item_num);
				// Only the exact string "1" sets getFlag; any other value, including empty, leaves
				// it false.
				result.getFlag    = data.flg_success == "1";
				treasures.Add(result);
			}

			// Count() on the array equals its Length, so the count always matches the number of
			// entries just added.
			this.treasureCount = response.treasures.Count(); 
		}
		
		// アイテム名配列
		itemNames.Clear();
		// The three item dictionaries are emptied together so they describe only this response's
		// items; the ContainsKey checks keep the first value for a key and stop Add from throwing
		// on a repeat.
		itemKinds.Clear();
		itemContents.Clear();
		if(response.items != null)
		{
			foreach(KeyValuePair<string, ItemResponseData> pair in response.items)
			{
				if(!itemNames.ContainsKey(pair.Key))
				{
					itemNames.Add(pair.Key, pair.Value.name);
				}
				
				// アイテム種類配列
				if(!itemKinds.ContainsKey(pair.Key))
				{
					// item_kind_id must be numeric, since it goes through int.Parse.
					itemKinds.Add(pair.Key, int.Parse(pair.Value.item_kind_id));
				}

				// アイテム説明配列
				if(!itemContents.ContainsKey(pair.Key))
				{
					itemContents.Add(pair.Key, pair.Value.content);
				}
				
				// ゴール報酬（アイテムの場合）
				if(pair.Key == response.result.goal_gift_id)
				{
					// goalRewardName and missionRewardName are not cleared in this method, so a
					// name from an earlier response stays when no key matches; keys are compared
					// as exact strings.
					goalRewardName = pair.Value.name;
				}
				
				// ミッション1報酬（アイテムの場合）
				if(pair.Key == response.result.mission1_id)
				{
					// Here any item whose key equals the mission id is taken regardless of mission
					// kind; the character loop runs afterwards, so a kind 2 match there overwrites
					// this name.
					missionRewardName[0] = pair.Value.name;
				}
				
				// ミッション2報酬（アイテムの場合）
				if(pair.Key == response.result.mission2_id)
				{
					missionRewardName[1] = pair.Value.name;
				}
				
				// ミッション3報酬（アイテムの場合）
				if(pair.Key == response.result.mission3_id)
				{
					missionRewardName[2] = pair.Value.name;
				}
			}
		}

		// 所持できる以上手に入ったアイテム
		overItems.Clear();
		// overItems is rebuilt from item_overflow and stays empty when the response has none.
		if(response.item_overflow != null)
		{
			foreach(KeyValuePair<string, string> pair in response.item_overflow)
			{
				if(!overItems.ContainsKey(pair.Key))
				{
					overItems.Add(pair.Key, pair.Value);
				}
			}
		}
		
		if(response.characters != null)
		{
			foreach(KeyValuePair<string, CharacterResponseData> pair in response.characters)
			{
				// ミッション1報酬（キャラ）
				if(pair.Key == response.result.mission1_id && response.result.mission1_kind == "2")
				{
					// Character names are applied only when the mission kind is "2", the same
					// value as KIND_CHARACTER.
					missionRewardName[0] = pair.Value.name;
				}
				
				// ミッション2報酬（キャラ）
				if(pair.Key == response.result.mission2_id && response.result.mission2_kind == "2")
				{
					missionRewardName[1] = pair.Value.name;
				}
				
				// ミッション3報酬（キャラ）
				if(pair.Key == response.result.mission3_id && response.result.mission3_kind == "2")
				{
					missionRewardName[2] = pair.Value.name;
				}
			}
		}
	}
	/// <summary>
	/// イベントフィニッシュ情報の獲得.
	/// </summary>
	/// <param name="response">イベントフィニッシュレスポンス情報.</param>
	public void SetEventFinishResponse(EventFinishResponse response)
	{
		if(response == null)
		{
			return;
		}

		// アイテム情報排出
		UserData.GetPlayerData().AddItemMaster(response.items);

		// 地名・レース名
		this.areaName        = response.result.area_name;
		this.stageName       = response.result.stage_name;
		
		// クリア判定
		this.clearFlag       = response.result.flg_clear == "1";
		this.clearContent    = response.result.clear_content;
		// Same parsing rules as SetFinishResponse: these fields must hold numeric text.
		this.clearExp        = int.Parse(response.result.clear_exp);
		
		// ゴール情報
		this.clearGiftKind   = int.Parse(response.result.goal_gift_kind);
		this.clearGiftId     = int.Parse(response.result.goal_gift_id);
		this.clearGiftNum    = int.Parse(response.result.goal_gift_num);
		
		// 基本情報
		this.oldCoin         = int.Parse(response.result.old_coin);
		this.thisTime        = float.Parse(response.result.this_time);
		this.bestTime        = response.result.best_time != string.Empty ? float.Parse(response.result.best_time) : -1.0f;
		this.coinBonusId     = response.result.boost_item_id_4_coin != string.Empty ? int.Parse(response.result.boost_item_id_4_coin) : 0;
		this.expBonusId      = response.result.boost_item_id_4_exp  != string.Empty ? int.Parse(response.result.boost_item_id_4_exp)  : 0;
		this.itemBonusId     = response.result.boost_item_id_4_item != string.Empty ? int.Parse(response.result.boost_item_id_4_item) : 0;
		
		// ミッション情報（前回）
		this.missionOldFlag[0]    = response.result.flg_mission1_old == "1";
		this.missionOldFlag[1]    = response.result.flg_mission2_old == "1";
		this.missionOldFlag[2]    = response.result.flg_mission3_old == "1";
		
		// ミッション情報（新規）
		this.missionNewFlag[0]    = response.result.flg_mission1_new == "1";
		this.missionNewFlag[1]    = response.result.flg_mission2_new == "1";
		this.missionNewFlag[2]    = response.result.flg_mission3_new == "1";
		
		// ミッション情報
		this.missionContent[0]    = response.result.mission1_content;
		this.missionContent[1]    = response.result.mission2_content;
		this.missionContent[2]    = response.result.mission3_content;
		this.missionKind[0]       = int.Parse(response.result.mission1_kind);
		this.missionKind[1]       = int.Parse(response.result.mission2_kind);
		this.missionKind[2]       = int.Parse(response.result.mission3_kind);
		this.missionId[0]         = int.Parse(response.result.mission1_id);
		this.missionId[1]         = int.Parse(response.result.mission2_id);
		this.missionId[2]         = int.Parse(response.result.mission3_id);
		this.missionNum[0]        = int.Parse(response.result.mission1_num);
		this.missionNum[1]        = int.Parse(response.result.mission2_num);
		this.missionNum[2]        = int.Parse(response.result.mission3_num);

		// 宝情報
		this.treasures.Clear();
		this.treasureCount = 0;
		if(response.treasures != null)
		{
			for(int i = 0; i < response.treasures.Length; i++)
			{
				EventFinishResponse.TreasureData data = response.treasures[i];
				TreasureResult result = new TreasureResult();
				result.treasureId = int.Parse(data.treasure_id);
				result.itemId     = int.Parse(data.item_id);
				result.itemNum    = int.Parse(data.item_num);
				result.getFlag    = data.flg_success == "1";
				treasures.Add(result);
			}
			
			this.treasureCount = response.treasures.Count(); 
		}

		// アイテム名配列
		itemNames.Clear();
		itemKinds.Clear();
		itemContents.Clear();
		if(response.items != null)
		{
			foreach(KeyValuePair<string, ItemResponseData> pair in response.items)
			{
				if(!itemNames.ContainsKey(pair.Key))
				{
					itemNames.Add(pair.Key, pair.Value.name);
				}
				
				// アイテム種類配列
				if(!itemKinds.ContainsKey(pair.Key))
				{
					itemKinds.Add(pair.Key, int.Parse(pair.Value.item_kind_id));
				}
				
				// アイテム説明配列
				if(!itemContents.ContainsKey(pair.Key))
				{
					itemContents.Add(pair.Key, pair.Value.content);
				}

				// ゴール報酬（アイテムの場合）
				if(pair.Key == response.result.goal_gift_id)
				{
					goalRewardName = pair.Value.name;
				}
				
				// ミッション1報酬（アイテムの場合）
				if(pair.Key == response.result.mission1_id && response.result.mission1_kind == "1")
				{
					// Unlike SetFinishResponse, item names are taken for a mission only when its
					// kind is "1", so a character reward id that equals an item key is not named
					// from the item list.
					missionRewardName[0] = pair.Value.name;
				}
				
				// ミッション2報酬（アイテムの場合）
				if(pair.Key == response.result.mission2_id && response.result.mission2_kind == "1")
				{
					missionRewardName[1] = pair.Value.name;
				}
				
				// ミッション3報酬（アイテムの場合）
				if(pair.Key == response.result.mission3_id && response.result.mission3_kind == "1")
				{
					missionRewardName[2] = pair.Value.name;
				}
			}
		}

		// In this method characters are read before the overflow items; the two blocks write
		// different fields, so this order changes no result.
		if(response.characters != null)
		{
			foreach(KeyValuePair<string, CharacterResponseData> pair in response.characters)
			{
				// ミッション1報酬（キャラ）
				if(pair.Key == response.result.mission1_id && response.result.mission1_kind == "2")
				{
					missionRewardName[0] = pair.Value.name;
				}
				
				// ミッション2報酬（キャラ）
				if(pair.Key == response.result.mission2_id && response.result.mission2_kind == "2")
				{
					missionRewardName[1] = pair.Value.name;
				}
				
				// ミッション3報酬（キャラ）
				if(pair.Key == response.result.mission3_id && response.result.mission3_kind == "2")
				{
					missionRewardName[2] = pair.Value.name;
				}
			}
		}
		
		// 所持できる以上手に入ったアイテム
		overItems.Clear();
		if(response.item_overflow != null)
		{
			foreach(KeyValuePair<string, string> pair in response.item_overflow)
			{
				if(!overItems.ContainsKey(pair.Key))
				{
					overItems.Add(pair.Key, pair.Value);
				}
			}
		}
	}

	/// <summary>
	/// アイテム獲得判定器.
	/// </summary>
	/// <returns>アイテムが見つかればtrue.</returns>
	public bool IsGetItems()
	{
		// ゴール報酬
		if(clearGiftNum > 0 && clearGiftKind == KIND_ITEM && IsItemId(clearGiftId))
		{
			// Goal reward counts when it has a positive number, kind 1 and an id that resolves to
			// a non-diamond, non-coin item.
			return true;
		}

		// ミッション1・2・3報酬
		for(int i = 0; i < GameDefine.MISSION_MAX; ++i)
		{
			// MISSION_MAX must be the constant 3 for the field initializers that list three zeros,
			// so this loop covers the three mission slots the finish handlers fill.
			if(missionNum[i] > 0 && missionKind[i] == KIND_ITEM && IsItemId(missionId[i]))
			{
				return true;
			}
		}

		// 分岐点アイテム
		foreach(TreasureResult value in treasures)
		{
			// Treasures are checked by item id and count only; getFlag is not read, so an entry
			// counts even when its flag is false.
			ItemMaster master = ItemMaster.Get(value.itemId);
			// Ids missing from ItemMaster are skipped rather than ending the search.
			if(master == null) continue;

			// ダイヤ・コインは取得できる
			if(value.itemNum > 0 && IsItem(master.type))
			{
				return true;
			}
		}

		// Reached when no reward has a positive count and a type other than diamond or coin,
		// including when every list is empty.
		return false;
	}

	/// <summary>
	/// ダイヤモンド・コインはそのまま獲得するアイテムとしてカウントするのでチェックから除外.
	/// </summary>
	/// <returns><c>true</c>, if item was ised, <c>false</c> otherwise.</returns>
	/// <param name="type">Type.</param>
	private static bool IsItem(int type)
	{
		// Expects an item type; reward ids are resolved to their type by IsItemId.
		return (type != ItemMaster.TYPE_DIAMOND && type != ItemMaster.TYPE_COIN);
	}

	/// <summary>
	/// Resolves an item id to its master type and checks it with IsItem.
	/// </summary>
	private static bool IsItemId(int id)
	{
		ItemMaster master = ItemMaster.Get(id);
		// An id with no master entry counts as not an item.
		return master != null && IsItem(master.type);
	}
}

// プレイヤー詳細
public class PlayersResult
{
	/// <summary>自プレイヤー判定.</summary>
	public bool isMine;

	/// <summary>プレイヤーID.</summary>
	public int playerId;

	/// <summary>プレイヤー名.</summary>
	public string playerName;

	/// <summary>保有キャラ情報.</summary>
	public int[] characterIds = new int[3];

	/// <summary>リーダーキャラ.</summary>
	public int leaderCharaId;

	/// <summary>順位.</summary>
	public int rank;

	/// <summary>ゴールタイム.</summary>
	public float goalTime;

	/// <summary>ゴール残り時間.</summary>
	public float goalRemainTime;
}

// 宝・詳細
public class TreasureResult
{
	/// <summary>宝ID.</summary>
	public int treasureId;

	/// <summary>アイテムID.</summary>
	public int itemId;

	/// <summary>アイテム数量.</summary>
	public int itemNum;

	/// <summary>取得判定.</summary>
	public bool getFlag;
}
