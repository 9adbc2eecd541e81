/*
 * One member item entry: the item id and the held count, both kept as strings.
 */
using System;
using Game.Core.Net;

namespace Game.Core.Net
{
	[System.Serializable]
	public class MemberItemResponseData : BaseResponse
	{
		public string item_id;
		public string item_num;
	}
}
