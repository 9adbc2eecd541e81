/*
 * Character summary used in member listings; all six fields, reality and element included, are
 * strings.
 */
using System;

namespace Game.Core.Net
{
	[Serializable]
	public class FriendCharacterResponseData
	{
		public string name;

		public string content;

		public string reality;

		public string element;

		public string weight_class;

		public string image_path;
	}
}
