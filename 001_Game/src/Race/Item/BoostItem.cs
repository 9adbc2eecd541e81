/*
 * Applies a boost item: Use calls AfterJumpDash with the boost length and plays the use sound at
 * this object, after SetUp has fetched the game controller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Race.Item
{
	public class BoostItem : MonoBehaviour
	{
		private GameController gameController;

		public void SetUp ()
		{
			gameController = RaceScene.GetGameController ();
		}

		public void Use (Character character, float boostLength, string soundId)
		{
			character.AfterJumpDash (boostLength);

			gameController.PlaySe (transform, soundId);
		}
	}
}
