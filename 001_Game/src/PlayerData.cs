/*
 * Holds the player's state as received from the server and offers static lookups over the shared
 * instance kept by UserData. The Set...Response methods copy server responses into fields,
 * characters, teams and item dictionaries, and also register character, skill and item masters in
 * MasterData before the owned records that refer to them are built. The static helpers always read
 * and write UserData's instance, so they see whatever the last response stored. ClearLocalData
 * resets most of the gameplay fields in place, leaving the profile fields from the member response
 * as they are.
 */
using Base.Util;
using System;
using System.Collections.Generic;
using Game.Core.Net;

public class PlayerData
{
	//セーブしない
	public string id = string.Empty;
	public int rank = 1;
	public string name = string.Empty;
	public string message = string.Empty;
	public string rid = string.Empty;
    public long coin = 0;
    public long freeDiamond = 0;
    public long chargeDiamond = 0;
    /// <summary>
    /// Total diamonds, computed on each read from the two stored parts, e.g. 30 free plus 70
    /// charged gives 100.
    /// </summary>
    public long diamond { get { return this.freeDiamond + this.chargeDiamond; } }
    public string total_charge_amount;
	/// <summary>
	/// Starts at 3 when WebApi.IsTest is set and at 0 otherwise; SetMemberResponse overwrites it
	/// with the server value.
	/// </summary>
	public int exp = WebApi.IsTest ? 3 : 0;
	public int currentRankExp = 0;
	public int nextRankExp = 0;
	public int activity = 0;
	/// <summary>
	/// Moment the next activity point heals, stored as server time plus the seconds left.
	/// </summary>
	public DateTime activityRemainingTime;
    /// <summary>
    /// Set only when the member response carries a non-empty value; otherwise it keeps its previous
    /// value or the default DateTime.
    /// </summary>
    public DateTime activityNotDecreasingTime;
	public int loginDays = 0;
	public int step = 0;
	public int arenaStamina = 0;
	public int nextHealArenaSeconds = 0;
	/// <summary>
	/// Seconds, converted from the server's milliseconds.
	/// </summary>
	public float startDashTime = 0f;
	public List<CharacterData> characterList = new List<CharacterData>();
    public List<TeamData> team = new List<TeamData>();
	public int trainingLimit = 0;
    public int maxFollow = 0;
    public int maxFollower = 0;
	public int numFollow = 0;
	public int numFollower = 0;
	public string deviceId = string.Empty;
	public string deviceModel = string.Empty;
	public int arenaRank = 0;
	public int arenaTrophy = 0;
	public int arenaMaxTrophy = 0;
    public string endTutrialTime;
    public int viewCompCollection = 0;
    /// <summary>
    /// Server coin held back while step is 18 or lower; SetRealCoin copies it into coin.
    /// </summary>
    private long realCoin = 0;

    /// <summary>
    /// Resets the shared instance in place and returns it, so references held elsewhere see the
    /// cleared state rather than a new object.
    /// </summary>
    public static PlayerData ClearLocalData()
    {
        PlayerData playerData = UserData.GetPlayerData();
        playerData.Clear();
        return playerData;
    }
    /// <summary>
    /// Fields not reset here, such as id, coin, eventNowStage, isShowQuestProduction and
    /// prevMainMenu, keep their values.
    /// </summary>
    private void Clear()
    {
        this.characterList.Clear();
        this.selectTeamId = 0;
        this.team.Clear();
        this.currentArenaId = 0;
        // An empty DateTime? is null, the same as the field defaults.
        this.treasureTime = new DateTime?();
        this.lampTime = new DateTime?();
        this.movieTime = new DateTime?();
        this.trophy = 0;
        this.newFollower = 0;
        this.lastEventAreaId = 0;
        this.eventOpenType = RaceData.EventOpenType.NONE;
        // Reset to 1 rather than 0, the same as the field default.
        this.questNowStage = 1;
        this.questNowAreaId = 0;
        this.isSetFootprint = false;
        this.isGotoNextRace = false;
        this.oldRaceAreaId = 0;
        this.oldRaceStageId = 0;
        this.nextRaceAreaId = 0;
        this.nextRaceStageId = 0;
        this.isCampaign = false;
        this.itemData.Clear();
        this.raceItems.Clear();
        // new DateTime() is DateTime.MinValue, the default for a non-nullable field.
        this.lastArenaRecruit = new DateTime();
        this.lastFriendRecruit = new DateTime();
    }

    //セーブする
	public int selectTeamId = 0;
	public int currentArenaId = 0;
	public DateTime? treasureTime = null;					//サーバーに保存
	public DateTime? lampTime = null;						//サーバーに保存
	public DateTime? movieTime = null;						//サーバーに保存
	public int trophy = 0;
	public int newFollower = 0;						//サーバーに保存

	public int lastEventAreaId = 0;					//0だったらおかしい		サーバーに保存
	public RaceData.EventOpenType eventOpenType = RaceData.EventOpenType.NONE;       //サーバーに保存
	public int questNowStage = 1;					//0だったらおかしい		サーバーに保存
	public int eventNowStage = 1;
	public int questNowAreaId = 0;
    public bool isSetFootprint = false;						//サーバーに保存
    public bool isShowQuestProduction = false;
    public bool isGotoNextRace = false;				//サーバーに保存
    public int oldRaceAreaId = 0;
    public int oldRaceStageId = 0;
    public int nextRaceAreaId = 0;
    public int nextRaceStageId = 0;
    
    public bool isCampaign = false;    
    public DateTime lastArenaRecruit;
    public DateTime lastFriendRecruit;
    public bool prevMainMenu = false;//サーバーに保存
    public Dictionary<int, ItemData> itemData = new Dictionary<int, ItemData>();				//サーバーに保存
    public Dictionary<int, RaceItemData> raceItems = new Dictionary<int, RaceItemData>();
    #region Player

    /// <summary>
    /// Linear search of the owned list; returns null when no owned character has this id.
    /// </summary>
    public static CharacterData GetCharacterData(int id)
	{
		PlayerData playerData = UserData.GetPlayerData();
		return playerData.characterList.Find(c => c.id == id);
	}

	public static TeamData GetSelectTeamData()
	{
		PlayerData playerData = UserData.GetPlayerData ();
		// Null when no team's id equals selectTeamId, e.g. before any unit response has been
		// applied.
		return playerData.team.Find(t => t.id == playerData.selectTeamId);
	}

	public static TeamData GetTeamData(int id)
	{
		PlayerData playerData = UserData.GetPlayerData ();
		return playerData.team.Find (c => c.id == id);
	}

	/// <summary>
	/// Returns true as soon as one member of the selected team has a training course id above 0.
	/// </summary>
	public static bool CheckSelectTeamTraining()
	{
		TeamData playerData = GetSelectTeamData ();
		for (int i = 0; i < playerData.characterList.Count; i++)
		{
			if(playerData.characterList[i].trainingCourseId > 0 ) 
			{
				return true;
			}
		}
		return false;
	}

	public static bool CheckSelectTeamEquipItem()
	{
        TeamData playerData = GetSelectTeamData();
        // The team counts as equipped only when both the item id and the count are nonzero.
        if (playerData.itemId == 0 || playerData.itemCount == 0)
        {
            return false;
        }
        return true;	
	}

	public static bool CheckSelectTeamLvMax()
	{
		TeamData playerData = GetSelectTeamData();
		for (int i = 0; i < playerData.characterList.Count; i++)
		{
			// A member counts as maxed when either its experience or its level reaches the cap
			// from its master.
			if( playerData.characterList[i].exp >= playerData.characterList[i].master.expMax
				|| playerData.characterList[i].level >= playerData.characterList[i].master.levelMax)
			{
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Item

	public static int GetItemCount(int id)
	{
		PlayerData playerData = UserData.GetPlayerData();
        Dictionary<int, ItemData> items = playerData.itemData;

		// Items never received report 0.
		if (!items.ContainsKey(id))
		{
			return 0;
		}

		return items[id].count;
	}

	/// <summary>
	/// The count is an absolute value, not a delta; an unknown id gets a new ItemData entry.
	/// </summary>
	public static void SetItemCount(int id, int count)
	{
		Dictionary<int, ItemData> items = UserData.GetPlayerData().itemData;

		if (!items.ContainsKey(id))
		{
            items.Add(id, new ItemData(id, count));
		}
		else
		{
            items[id].count = count;
		}
	}
    /// <summary>
    /// 首領レイド専用アイテム個数設定
    /// </summary>
    public static void SetRaceItemCount(int id, int count)
    {
        Dictionary<int, RaceItemData> items = UserData.GetPlayerData().raceItems;

        if (items.ContainsKey(id) == false)
        {
            items.Add(id, new RaceItemData(id, count));
        }
        else
        {
            items[id].count = count;
            // Only on the update path: when a race item drops to 0 and it is the item equipped on
            // the selected team, that team's item slot is emptied. A newly added entry never
            // touches the team.
            TeamData teamData = GetSelectTeamData();
            if (teamData.itemId == id && count == 0)
            {
                teamData.itemId = 0;
                teamData.itemCount = 0;
            }
        }
    }
	#endregion

	public void SetMemberResponse(MemberResponse member)
	{
        // A null response is ignored and leaves every field as it was.
        if (member == null)
        {
            return;
        }

        this.id = member.id;
        this.rid = member.rid;
        this.rank = StringUtil.ToInt(member.rank);
        this.name = member.nickname;
        this.message = member.message;
        this.freeDiamond = StringUtil.ToLong(member.diamond_free);
        this.chargeDiamond = StringUtil.ToLong(member.diamond_charge);
        this.total_charge_amount = member.total_charge_amount;
        this.exp = StringUtil.ToInt(member.exp);
		this.currentRankExp = StringUtil.ToInt(member.need_current_rank_exp);
		this.nextRankExp = StringUtil.ToInt(member.need_next_rank_exp);
		this.activity = StringUtil.ToInt(member.stamina);
		// E.g. next_heal_seconds of 90 gives server now plus 90 seconds.
		this.activityRemainingTime = ServerDateTime.Now + TimeSpan.FromSeconds(StringUtil.ToInt(member.next_heal_seconds));
		this.loginDays = StringUtil.ToInt(member.login_days);
        this.step = StringUtil.ToInt(member.step);
        // At step 18 or below the shown coin is 0 and the real amount waits in realCoin; above 18
        // it is shown directly.
        if(this.step <= 18)
        {
            realCoin = StringUtil.ToLong(member.coin);
            this.coin = 0;
        }
        else
        {
            this.coin = StringUtil.ToLong(member.coin);
        }
		this.arenaStamina = StringUtil.ToInt(member.arena_stamina);
		this.nextHealArenaSeconds = StringUtil.ToInt(member.next_heal_arena_seconds);
		// E.g. a dash_time of 1500 becomes 1.5; dividing by 1000f keeps the fraction.
		this.startDashTime = StringUtil.ToInt(member.dash_time) / 1000f;
		this.deviceId = member.device_id;
		this.deviceModel = member.model;
        this.trainingLimit = StringUtil.ToInt(member.training_limit);
        this.maxFollow = StringUtil.ToInt(member.max_follow);
        this.maxFollower = StringUtil.ToInt(member.max_follower);
        this.numFollow = StringUtil.ToInt(member.num_follow);
        this.numFollower = StringUtil.ToInt(member.num_follower);
        this.endTutrialTime = member.tutorial_end_on;
        if(string.IsNullOrEmpty(member.stamina_zero_campaign_from_tutorial_end_on) == false)
        {
            this.activityNotDecreasingTime = DateTime.Parse(member.stamina_zero_campaign_from_tutorial_end_on);
        }
        // Arena rank stays 0 until step reaches the step_open_arena setting.
        if (this.step >= SettingMaster.Get<int>("step_open_arena"))
        {
            this.arenaRank = StringUtil.ToInt(member.arena_rank);
        }
        else
        {
            this.arenaRank = 0;  
        }
        // trophy and arenaTrophy both take member.trophy, while the maximum comes from num_trophy.
        this.trophy = this.arenaTrophy = StringUtil.ToInt( member.trophy );
        this.arenaMaxTrophy = StringUtil.ToInt( member.num_trophy );
        this.viewCompCollection = StringUtil.ToInt(member.collection);
    }

    public void SetCharacterResponse(CharacterResponseData[] list)
    {
        // Entries are applied in order, each through the single-item overload.
        foreach (CharacterResponseData data in list)
        {
            this.SetCharacterResponse( data );
        }
    }

	public void SetCharacterResponse(CharacterResponseData data)
    {
        // Masters are registered before the owned character is created or updated.
        SetCharacterMaster(data);//キャラマスターをマスターに保存
        SetSkillMaster(data);//スキルマスターをマスターに保存

        int characterId = StringUtil.ToInt(data.id);
        CharacterData characterData = PlayerData.GetCharacterData(characterId);

        // New ids are appended; known ids are updated in place, so teams holding that
        // CharacterData object see the new values.
        if (characterData == null)
        {
            characterData = new CharacterData(data);
            characterList.Add(characterData);
        }
        else
        {
            characterData.SetResponseData(data);
        }
    }

	/// <summary>
	/// Registers masters for another player's character without adding it to characterList.
	/// </summary>
	public void SetOpponentCharacterMaster(CharacterResponseData data)
	{
		SetCharacterMaster(data);
		SetSkillMaster(data);
	}

    /// <summary>
    /// Leaves coin unchanged while realCoin is 0.
    /// </summary>
    public void SetRealCoin()
    {
        if (realCoin == 0)
        {
            return;
        }
        this.coin = realCoin;
    }

    /// <summary>
    /// Stores a CharacterMaster under master_character_id, replacing any entry with that key, then
    /// recurses into evolution_character until evolution_character_id is "0" or the link is null.
    /// For each evolution record isEvolution is true, so its own id is first copied into
    /// master_character_id, which changes the response object.
    /// </summary>
    void SetCharacterMaster(CharacterResponseData data, bool isEvolution = false)
    {
		if(data == null)
		{
			return;
		}
		if(isEvolution)
		{
			data.master_character_id = data.id;
		}
		var list = MasterData.GetInstance().characterMaster;
		int id = StringUtil.ToInt(data.master_character_id);
		list[id] = new CharacterMaster(data);
		if(data.evolution_character_id == "0")
		{
			return;
		}
		SetCharacterMaster(data.evolution_character, true);
	}

    /// <summary>
    /// Stores the skill master under its string id and follows the same evolution chain; a link
    /// without master_skill ends the walk there, so the links after it get no skill master.
    /// </summary>
    void SetSkillMaster(CharacterResponseData data)
    {
		if(data == null)
		{
			return;
		}
		if(data.master_skill == null)
		{
			return;
		}
        var list = MasterData.GetInstance().skillMaster;
        string id = data.master_skill.id;
        list[id] = new SkillMaster(data.master_skill);
		if(data.evolution_character_id == "0")
		{
			return;
		}
		SetSkillMaster(data.evolution_character);
	}

	public void SetUnitResponse(UnitListResponse response)
	{
        // Replaces every team; the selected team id comes from current_unit_no.
        this.team.Clear();
        foreach (UnitListResponse.UnitData unit in response.units)
        {
            team.Add(new TeamData(unit));
        }
        this.selectTeamId = StringUtil.ToInt(response.current_unit_no);
    }
	/// <summary>
	/// Replaces one team matched by unit number; an unknown number is ignored and nothing is
	/// appended.
	/// </summary>
	public void SetUnitResponse(UnitListResponse.UnitData unit)
	{
		int unitId = StringUtil.ToInt(unit.no);
		int index = this.team.FindIndex(t => t.id == unitId);
		if(index < 0)
		{
			return;
		}
		this.team[index] = new TeamData(unit);
	}

	public void SetItemResponse(MemberItemsResponse response)
    {
        // Item masters are written first, then both owned-item dictionaries are emptied, so a
        // response without member_items leaves the player with no items.
        AddItemMaster(response.items);

		itemData.Clear ();
        raceItems.Clear();
		if(response.member_items == null)
		{
			return;
		}

        if(response.member_items.use != null)
        {
            // use, buildup and medal share itemData, so Dictionary.Add throws if the same item_id
            // appears twice among them.
            foreach (MemberItemResponseData item in response.member_items.use)
            {
                itemData.Add(StringUtil.ToInt(item.item_id), new ItemData(item));
            }
        }

        if (response.member_items.buildup != null)
        {
            foreach (MemberItemResponseData item in response.member_items.buildup)
            {
                itemData.Add(StringUtil.ToInt(item.item_id), new ItemData(item));
            }
        }

        if (response.member_items.medal != null)
        {
            foreach (MemberItemResponseData item in response.member_items.medal)
            {
                itemData.Add(StringUtil.ToInt(item.item_id), new ItemData(item));
            }
        }  
        if(response.member_items.race != null)
        {
            // Race items go into their own dictionary, separate from itemData.
            foreach (MemberItemResponseData item in response.member_items.race)
            {
                raceItems.Add(StringUtil.ToInt(item.item_id), new RaceItemData(item));
            }
        }
	}

	public void AddItemMaster(MemberItemsResponse response)
	{
		AddItemMaster( response.items );
	}

	public void AddItemMaster(Dictionary<string, ItemResponseData> items)
	{
		if(items == null)
		{
			return;
		}
        //普通のアイテムマスターと首領レイドアイテムマスターを分けて結束する
		var list = MasterData.GetInstance().itemMaster;
        var raceList = MasterData.GetInstance().raceItemMaster;
		foreach(var item in items)
		{
            // Items whose kind equals ItemMaster.TYPE_RACE go to raceItemMaster and all others to
            // itemMaster; an existing entry with the same id is replaced.
            int ikId = StringUtil.ToInt(item.Value.item_kind_id);
            int itemId = StringUtil.ToInt(item.Key);
            if (ikId == ItemMaster.TYPE_RACE)
            {
                raceList[itemId] = new RaceItemMaster(itemId, item.Value);
            }
            else
            {
                list[itemId] = new ItemMaster(itemId, item.Value);
            }
		}
	}

	#region ItemUse

	//強化・進化
	public void SetUseItemResponse(CharacterUseItemResponse.UseItem[] items)
	{
		// A null list is ignored; each item's rest count overwrites its stored count.
		if(items == null)
		{
			return;
		}

		foreach(var item in items){
			SetItemCount(StringUtil.ToInt(item.item_id), StringUtil.ToInt(item.item_rest_num));
		}
	}

	//おねだり使用
	public void SetMemberItemResponse(MemberItemResponseData[] items)
	{
		// Each id is routed by whether RaceItemMaster.Get finds it: race items go through
		// SetRaceItemCount and all others through SetItemCount.
		if(items == null)
		{
			return;
		}
        foreach (var item in items)
        {
            int itemId = StringUtil.ToInt(item.item_id);
            RaceItemMaster raceItem = RaceItemMaster.Get(itemId);
            if (raceItem != null)
            {
                SetRaceItemCount(itemId, StringUtil.ToInt(item.item_num));
            }
            else
            {
                SetItemCount(itemId, StringUtil.ToInt(item.item_num));
            }
        }
	}

	#endregion
}

/// <summary>
/// An owned race-only item: its master looked up by id, plus a count. The parameterless constructor
/// leaves master null and count 0.
/// </summary>
public class RaceItemData
{
    public RaceItemMaster master;
    public int count;
    public RaceItemData()
    { 
        
    }
    public RaceItemData(int id , int count)
    {
        this.master = RaceItemMaster.Get(id);
        this.count = count;
    }
    public RaceItemData(MemberItemResponseData data)
    {
        SetResponseData(data);
    }
    public void SetResponseData(MemberItemResponseData data)
    {
        int id = StringUtil.ToInt(data.item_id);
        this.master = RaceItemMaster.Get(id);
        this.count = StringUtil.ToInt(data.item_num);
    }
}
