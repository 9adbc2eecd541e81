/*
 * Lists training courses. Each course holds its campaigns as a List of CampaignResponse, and its
 * cost, time and reward bounds as strings, such as min_reward_exp and max_reward_exp.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class TrainingCourseListResponse : BaseResponse
	{
		[Serializable]
		public class TrainingCourseData
		{
			public List<CampaignResponse> campaigns;
			public string id;
			public string name;
			public string kind;
			public string coin;
			public string required_time;
			public string min_reward_exp;
			public string max_reward_exp;
			public string reward_member_exp;
			public string return_need_diamond;
		}

		public TrainingCourseListResponse.TrainingCourseData[] training_courses;
	}
}
