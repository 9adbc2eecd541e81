/*
 * Shows one of five follow error messages chosen by an enum value.
 */
using UnityEngine;

namespace Friend
{
	public class FollowErrorDialog : MessageBox
	{
		public enum ERROR_TEXT_INDEX : int
		{
			FOLLOW_MAX,
			FOLLOWER_MAX,
			ALREADY_FOLOW,
			ALREADY_CANCEL,
			FATAL
		}

		/// <summary>
		/// TITLE and DETAIL_TEXT are indexed by the enum value. Both arrays must keep the enum's
		/// order and length, or Setup shows the wrong text or goes out of range.
		/// </summary>
		private static readonly string[] TITLE = new string[] {
			"フォロー不可",
			"フォローエラー",
			"フォローエラー",
			"フォロー解除エラー",
			"エラー"
		};

		private static readonly string[] DETAIL_TEXT = new string[] {
			"<color=#FF0000>自身のフォロー登録数が上限に達しているため\nフォローできません。</color>",
			"フレンドのフォロワー登録数が上限に達しているため\nフォローできません。",
			"すでにフォローしています",
			"フォローしていません",
			"エラーが発生しました"
		};


		void Start ()
		{
		}

		// Update is called once per frame
		void Update ()
		{
			
		}

		public void Setup(ERROR_TEXT_INDEX id)
		{
			title.text = TITLE[(int)id];
			message.text = DETAIL_TEXT[(int)id];

			Init();
		}

	}
}
