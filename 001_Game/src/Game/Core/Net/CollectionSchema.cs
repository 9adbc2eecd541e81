/*
 * Reply shapes for the collection endpoints. CollectionReadResponse adds nothing to BaseResponse,
 * and CollectionResponse lists member_collections, each entry giving display data, an unlock
 * condition, a period and string flags for new, done and read.
 */
namespace Game.Core.Net
{
	using System;

	/// <summary>
	/// 図鑑閲覧レスポンス.
	/// </summary>
	[Serializable]
	public class CollectionReadResponse : BaseResponse
	{

	}

	/// <summary>
	/// 図鑑レスポンス.
	/// </summary>
	[Serializable]
	public class CollectionResponse : BaseResponse
	{

		public MemberCollection[]	member_collections;



		/// <summary>
		/// 図鑑.
		/// </summary>
		[Serializable]
		public class MemberCollection
		{
			
			public string	name;
			public string	image_path;
			public string	collection_id;
			public string	condition_kind;
			public string	condition_content;
			public string	condition_value;
			public string	effect_content;
			public string	sort;
			public string	start_on;
			public string	end_on;
			public string	num;
			public string	flg_new;
			public string	flg_done;
			public string	flg_read;
		}
	}
}
