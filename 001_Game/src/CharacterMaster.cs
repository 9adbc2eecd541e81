/*
 * Builds a character's static record from server response objects by converting their string
 * fields to numbers and deriving level-range totals, with Get reading already-built records from
 * MasterData. SetResponseData fills nearly every field, then hands the nested leader-skill and
 * personality objects to their own setters. The constructor taking PresentCharacterData fills only
 * name, rarity and attribute.
 */
using Base.Util;
using Game.Core.Net;

public class CharacterMaster
{
	public int id;

	public string name;

	public int rarity;

	public int weightType;

	public int attribute;

	public int levelMin;

	public int levelMax;

	public int expPerLevel;

	public int totalExp;

	public int expMax;

	public float staminaMax;

	public float staminaMin;

	public float staminaPerLevel;

	public float speedMax;

	public float speedMin;

	public float speedPerLevel;

	public float dash;

	public int pocket;

	public string actionSkillId;

	public bool enabledTeaming;

	public int evolutionLevel;

	public int evolutionId;

	public long evolutionCoin;

	public int evolutionItemAId;

	public int evolutionItemANum;

	public int evolutionItemBId;

	public int evolutionItemBNum;

	public int evolutionItemCId;

	public int evolutionItemCNum;

	public int evolutionItemDId;

	public int evolutionItemDNum;

	public int evolutionItemEId;

	public int evolutionItemENum;

	public string skillName;

	public string skillContent;

	public string imagePath;

	public LeaderSkillMaster leaderSkill;

	public PersonalityData personality;

	public CharacterMaster()
	{
	}

	public CharacterMaster(CharacterResponseData data)
	{
		this.SetResponseData(data);
	}

	public CharacterMaster(PresentCharacterData data)
	{
		this.name = data.name;
		this.rarity = StringUtil.ToInt(data.reality);
		this.attribute = CharacterMaster.GetAttribute(data.element);
	}

	public void SetResponseData(CharacterResponseData data)
	{
		this.id = StringUtil.ToInt(data.master_character_id);
		this.name = data.name;
		this.rarity = StringUtil.ToInt(data.reality);
		this.weightType = StringUtil.ToInt(data.weight_class);
		this.attribute = CharacterMaster.GetAttribute(data.element);
		this.levelMin = StringUtil.ToInt(data.min_level);
		this.levelMax = StringUtil.ToInt(data.max_level);
		// Covers the whole level span. For example, 100 exp per level with levels 1 to 10 gives
		// 900.
		this.totalExp = StringUtil.ToInt(data.levelup_need_exp) * (this.levelMax - this.levelMin);
		this.staminaPerLevel = StringUtil.ToFloat(data.step_stamina);
		// The plus bonus is added to the base before growth, so it lifts every level. For example,
		// 50 + 5 with a step of 2 over levels 1 to 10 gives a minimum of 55 and a maximum of 55 +
		// 9 * 2 = 73.
		this.staminaMin = StringUtil.ToFloat(data.min_stamina) + StringUtil.ToFloat(data.stamina_plus);
		this.staminaMax = this.staminaMin + (this.levelMax - this.levelMin) * this.staminaPerLevel;
		this.speedPerLevel = StringUtil.ToFloat(data.step_speed);
		this.speedMin = StringUtil.ToFloat(data.min_speed) + StringUtil.ToFloat(data.speed_plus);
		this.speedMax = this.speedMin + (this.levelMax - this.levelMin) * this.speedPerLevel;
		this.dash = StringUtil.ToFloat(data.dash) + StringUtil.ToFloat(data.dash_plus);
		this.pocket = StringUtil.ToInt(data.pocket);
		this.actionSkillId = ((data.master_skill == null) ? string.Empty : data.master_skill.id);
		// Only the exact string "1" enables this; any other value, null included, leaves it false.
		this.enabledTeaming = (data.flg_can_race == "1");
		this.expPerLevel = StringUtil.ToInt(data.levelup_need_exp);
		// Unlike totalExp, this counts from the current level. In the example above, level 4 gives
		// 100 * 6 = 600.
		this.expMax = this.expPerLevel * (this.levelMax - StringUtil.ToInt(data.level));
		this.skillName = data.skill_name;
		this.skillContent = data.skill_content;
		this.imagePath = data.image_path;
		this.evolutionLevel = StringUtil.ToInt(data.evolution_class);
		this.evolutionId = StringUtil.ToInt(data.evolution_character_id);
		// With no evolution target, the cost and item fields are not written, so they keep their
		// earlier values.
		if (this.evolutionId != 0)
		{
			this.evolutionCoin = StringUtil.ToLong(data.evolution_coin);
			this.evolutionItemAId = StringUtil.ToInt(data.evolution_item1_id);
			this.evolutionItemANum = StringUtil.ToInt(data.evolution_item1_num);
			this.evolutionItemBId = StringUtil.ToInt(data.evolution_item2_id);
			this.evolutionItemBNum = StringUtil.ToInt(data.evolution_item2_num);
			this.evolutionItemCId = StringUtil.ToInt(data.evolution_item3_id);
			this.evolutionItemCNum = StringUtil.ToInt(data.evolution_item3_num);
			this.evolutionItemDId = StringUtil.ToInt(data.evolution_item4_id);
			this.evolutionItemDNum = StringUtil.ToInt(data.evolution_item4_num);
			this.evolutionItemEId = StringUtil.ToInt(data.evolution_item5_id);
			this.evolutionItemENum = StringUtil.ToInt(data.evolution_item5_num);
		}
		// A null leader skill or personality leaves the previous value in place, not null.
		this.SetLeaderSkillData(data.leader_feature);
		if (data.personality != null)
		{
			this.SetPersonalityData(data.personality);
		}
	}

	public void SetLeaderSkillData(CharacterResponseData.LeaderSkillData data)
	{
		if (data == null)
		{
			return;
		}
		this.leaderSkill = new LeaderSkillMaster(data);
	}

	/// <summary>
	/// Writes six effect kinds and six values by index, so it expects PersonalityData's type and
	/// param arrays to have at least six slots.
	/// </summary>
	public void SetPersonalityData(CharacterResponseData.PersonalityData data)
	{
		PersonalityData personalityData = new PersonalityData();
		personalityData.id = StringUtil.ToInt(data.id);
		personalityData.name = data.name;
		personalityData.content = data.content;
		personalityData.type[0] = StringUtil.ToInt(data.effect_kind1);
		personalityData.type[1] = StringUtil.ToInt(data.effect_kind2);
		personalityData.type[2] = StringUtil.ToInt(data.effect_kind3);
		personalityData.type[3] = StringUtil.ToInt(data.effect_kind4);
		personalityData.type[4] = StringUtil.ToInt(data.effect_kind5);
		personalityData.type[5] = StringUtil.ToInt(data.effect_kind6);
		personalityData.param[0] = StringUtil.ToInt(data.effect_value1);
		personalityData.param[1] = StringUtil.ToInt(data.effect_value2);
		personalityData.param[2] = StringUtil.ToInt(data.effect_value3);
		personalityData.param[3] = StringUtil.ToInt(data.effect_value4);
		personalityData.param[4] = StringUtil.ToInt(data.effect_value5);
		personalityData.param[5] = StringUtil.ToInt(data.effect_value6);
		this.personality = personalityData;
	}

	public static CharacterMaster Get(int id)
	{
		return MasterData.GetInstance().characterMaster[id];
	}

	/// <summary>
	/// Returns i at the first step where the shifted value is 0 or 1, so larger inputs give smaller
	/// results. For example, "4" (100 in binary) gives 4, "2" gives 5, and "0" or "1" give 6. For
	/// 64 the value never drops to 1 within the six steps, so the result stays 0.
	/// </summary>
	public static int GetAttribute(string element)
	{
		int bits = StringUtil.ToInt(element);
		int result = 0;
		for (int i = 6; i > 0; i--)
		{
			if ((bits | 1) == 1)
			{
				result = i;
				break;
			}
			bits >>= 1;
		}
		return result;
	}
}
