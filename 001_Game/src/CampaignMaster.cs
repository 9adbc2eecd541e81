/*
 * Converts one campaign entry from the server response into typed fields, parsing numbers with
 * StringUtil.ToInt and keeping the start and end values as raw strings.
 */
using Base.Util;
using Game.Core.Net;
using System.Collections.Generic;

public class CampaignMaster
{
	public enum CampaignType
	{
		NONE = 0,
		STAMINA_ZERO = 1,
		TRAINING_SUCCESS = 2,
		TRAINING_EXP_BONUS = 3,
		TRAINING_SHORTENING = 4,
	}
	public enum CampaingTargetType
	{
		NORMAL_AREA = 1,
		EVENT_AREA = 2,
		TRAINING = 3,
	}

	public int id;
	public string name;
	public CampaignMaster.CampaignType kind;
	public CampaignMaster.CampaingTargetType targetKind;
	public List<int> targetIds = new List<int>();
	public int effectValue;
	public string imagePath;
	public string startOn;
	public string endOn;

	public CampaignMaster(CampaignResponse response)
	{
		this.id = StringUtil.ToInt(response.id);
		this.name = response.name;
		// The casts do not validate, so unlisted kinds keep their numeric value.
		this.kind = (CampaignMaster.CampaignType)Base.Util.StringUtil.ToInt(response.kind);
		this.targetKind = (CampaignMaster.CampaingTargetType)Base.Util.StringUtil.ToInt(response.target_kind);

		// target_ids must not be null; each id is converted in order, so targetIds has the same
		// length as the response array.
		for (int i = 0; i < response.target_ids.Length; i++)
		{
			this.targetIds.Add(Base.Util.StringUtil.ToInt(response.target_ids[i]));
		}

		this.effectValue = Base.Util.StringUtil.ToInt(response.effect_value);
		this.imagePath = response.image_path;
		this.startOn = response.start_on;
		this.endOn = response.end_on;
	}
}
