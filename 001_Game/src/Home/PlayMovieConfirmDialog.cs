/*
 * Fills the inherited message text by formatting a number into a format string, then opens the
 * yes/no dialog.
 */
using Base.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Home
{
	public class PlayMovieConfirmDialog : YesNoDialog
	{
		[SerializeField, Multiline(2)]
		string messagesFormat;

		void Start()
		{

		}

		void Update()
		{

		}

		public void Open(int num, System.Action<int> onClose = null)
		{
			message.text = string.Format(messagesFormat, num);
			base.Open(onClose);
		}
	}
}
