/*
 * Builds an attribute record from one lane entry of the quest start response, converting its nine
 * string values to floats in order.
 */
using System.Collections.Generic;
using Game.Core.Net;


public class AttributeMaster
{
	public string id;
	public string name;
	public List<float> param = new List<float>();

	public AttributeMaster()
	{
	}

	public AttributeMaster(string id, QuestStartResponse.LaneData data)
	{
		SetResponseData(id, data);
	}

	public void SetResponseData(string id, QuestStartResponse.LaneData data)
	{
		this.id = id;
		this.name = data.name;
		// Clearing first keeps param at exactly nine entries when the same instance is filled
		// again; param[0] is value1 and param[8] is value9.
		this.param.Clear();
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value1));
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value2));
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value3));
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value4));
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value5));
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value6));
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value7));
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value8));
		this.param.Add(Base.Util.StringUtil.ToFloat(data.value9));
	}
}
