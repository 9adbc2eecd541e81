/*
 * Item definition used as the value type of EventAreaResponse.items; it derives from BaseResponse.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class EventItemResponseData : BaseResponse
	{
		public string content;

		public string id;

		public string image_path;

		public string item_kind_id;

		public string max;

		public string name;
	}
}
