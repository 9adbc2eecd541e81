/*
 * Room-ID entry panel for friend races: the join button plays a popup sound and passes the typed
 * ID to the parent menu, and a failed Photon join hides the panel.
 */
using UnityEngine;
using EventMenu;
using EventMenu.UI;
using Quest;


namespace FriendRaceMenu
{
	public class FriendRaceInputRoomId : InputRoomId
	{
		[SerializeField]
		private FriendRaceMenu parent;

	    public override void OnClickJoinButton()
		{
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
			parent.OnClickJoinRoom(nowInputId);
			Debug.Log("FriendRaceInputRoomId OnClickJoinButton");
		}

		protected override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
		{
			base.gameObject.SetActive(false);
			Debug.Log("FriendRaceInputRoomId OnPhotonJoinRoomFailed");
		}
	}
}
