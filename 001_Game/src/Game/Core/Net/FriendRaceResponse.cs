/*
 * Friend race setup data: courses keyed by string, an array of stamp definitions and
 * residue_first_meeting as text. CourseData ties each course to a stage_id, and StampData carries
 * category_id and race_kind.
 */
using System;
using System.Collections.Generic;

namespace Game.Core.Net
{
	[Serializable]
	public class FriendRaceResponse : BaseResponse
	{
		[Serializable]
		public class CourseData
		{
			public string id;

			public string name;

			public string color;

			public string stage_id;

			public string image_path;
		}

		[Serializable]
		public class StampData
		{
			public string category_id;

			public string race_kind;

			public string content;

			public string image_path;
		}

		public Dictionary<string, FriendRaceResponse.CourseData> course;

		public FriendRaceResponse.StampData[] stamp;

		public string residue_first_meeting;
	}
}
