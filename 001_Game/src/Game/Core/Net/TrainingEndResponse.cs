/*
 * Returns the updated character plus a training result whose evaluation, experience rewards and
 * required time all arrive as strings.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class TrainingEndResponse : BaseResponse
	{
		[Serializable]
		public class TrainingResult
		{
			public string evaluation;
			public string character_reward_exp;
			public string member_reward_exp;
			public string required_time;
		}

		public CharacterResponseData character;
		public TrainingEndResponse.TrainingResult training_result;
	}
}
