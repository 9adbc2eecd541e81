/*
 * Lists all teams, with current_unit_no and UnitData.no as strings. The connections send no as an
 * int, so comparing the two needs a parse.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class UnitListResponse : BaseResponse
	{
		[Serializable]
		public class UnitData
		{
			public string no;
			public CharacterResponseData leader;
			public CharacterResponseData character1;
			public CharacterResponseData character2;
			public CharacterResponseData character3;
			public MemberItemResponseData item;
			public string total_pocket;
		}

		public UnitListResponse.UnitData[] units;
		public string current_unit_no;
	}
}
