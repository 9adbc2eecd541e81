/*
 * Exposes the base looping scroll's centre index, and DirectJump is a lazily created singleton
 * holding a room ID that starts at 0.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Farm;

namespace FriendRaceMenu
{
	public class ScrollSnapAndLoop : Farm.ScrollSnapAndLoop
	{
		public int getCenterID()
		{
			return centerIndex;
		}
	}

	public class DirectJump
	{
		private static DirectJump instance = null;

		public int roomId;

		private DirectJump()
		{
			roomId = 0;
		}

		public static DirectJump getInstance()
		{
			if ( instance == null)
			{
				instance = new DirectJump ();
			}

			return instance;
		}
	}
}
