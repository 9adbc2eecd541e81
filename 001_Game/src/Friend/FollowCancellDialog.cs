/*
 * Confirms cancelling a follow, and warns that gifting again after a new follow takes the
 * configured number of hours. Setup must be called before showing the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
	public class FollowCancellDialog : YesNoDialog
	{
		[SerializeField] private Text CautionText;
		private static readonly string TITLE = "フォロー解除";
		private static readonly string DETAIL_TEXT = "フォローを解除します。\n本当によろしいですか？";
		private static readonly string CAUTION_TEXT = "新たにフォローしてもギフトを贈るには{0}時間かかります。";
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
			CautionText.text = string.Format (CAUTION_TEXT, SettingMaster.Get<int> ("follow_gift_interval_hour"));

			manager = instance;
			mlIndexID = id;

			Init();

			// Only a close result of 1 cancels the follow with the stored id; any other result
			// does nothing.
			this.onClose = (int o) => { 
				if(o == 1){
					manager.followCancel(mlIndexID);
				}
			};
		}

	}
}
