/*
 * Confirms removing a follower, and calls the manager's followerCancel with the stored id only
 * when the dialog closes with result 1.
 */
using UnityEngine;

namespace Friend
{
	public class FollowerCancelDialog : YesNoDialog
	{
		private static readonly string TITLE = "フォロワー解除";
		private static readonly string DETAIL_TEXT = "フォロワーを解除します。\n本当によろしいですか？";

		private int mlIndexID = 0;
		private FriendListManager manager;
	
		void Start ()
		{
		}

		// Update is called once per frame
		void Update ()
		{
			
		}

		public void Setup(int id, FriendListManager instance)
		{
			title.text = TITLE;
			message.text = DETAIL_TEXT;

			manager = instance;
			mlIndexID = id;

			// onClose is assigned after Init, so the handler set here is the one used when the
			// dialog closes.
			Init();

			this.onClose = (int o) => { 
				if(o == 1){
					manager.followerCancel(mlIndexID);
				}
			};

		}

	}
}
