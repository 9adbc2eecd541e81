/*
 * Holds one team: three owned characters, an equipped item with its count, and the leader's
 * position in the list. The unit constructor resolves each server character by id through
 * PlayerData, so a slot is null when the player data lacks that character.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamData
{
	public int id;
	public List<CharacterData> characterList = new List<CharacterData>();
	public int itemId;
	public int itemCount;
	public int leaderIndex;

	/// <summary>
	/// Keeps the passed list itself, not a copy, and leaves itemCount at 0.
	/// </summary>
	public TeamData(int id, List<CharacterData> characterList, int itemId, int leaderIndex)
	{
		this.id = id;
		this.characterList = characterList;
		this.itemId = itemId;
		this.leaderIndex = leaderIndex;
	}

	public TeamData(Game.Core.Net.UnitListResponse.UnitData unit)
	{
        this.id = Base.Util.StringUtil.ToInt( unit.no );
		characterList.Clear();
		this.characterList.Add(GetCharacterData( unit.character1) );
		this.characterList.Add(GetCharacterData( unit.character2) );
		this.characterList.Add(GetCharacterData( unit.character3) );
        // Without an item, itemId and itemCount keep their default of 0.
        if (unit.item != null)
        {
            this.itemId = Base.Util.StringUtil.ToInt(unit.item.item_id);
        }

        if (unit.item != null)
        {
            this.itemCount = Base.Util.StringUtil.ToInt(unit.item.item_num);
        }
		
        int leaderId = Base.Util.StringUtil.ToInt(unit.leader.id);
		// Becomes -1 if the leader is not among the three. Null slots are skipped inside the
		// lambda.
		this.leaderIndex = this.characterList.FindIndex(c => c != null && c.id == leaderId);
	}

	private CharacterData GetCharacterData( Game.Core.Net.CharacterResponseData data )
	{
		int characterId = Base.Util.StringUtil.ToInt( data.id );

		return PlayerData.GetCharacterData( characterId );
	}
}
