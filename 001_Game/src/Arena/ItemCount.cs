/*
 * Shows the remaining count of the item held by the player's selected team as up to three digit
 * sprites after an x image, and hides all of them when the team holds no item.
 */
using UnityEngine;
using Game.Core.Net;
using UnityEngine.UI;

namespace Arena
{
	public class ItemCount : MonoBehaviour
	{
		[SerializeField] private Image xImage;
		[SerializeField] private Image[] numberImages = new Image[3];	// 3は残り数の最大桁数
		[SerializeField] private Sprite[] levelNumberSprites = new Sprite[10];
		
		public void SetItemCount()
		{
			PlayerData playerData = UserData.GetPlayerData();
			// selectTeamId starts at 1, hence the - 1; itemId 0 means no item and gives -1, which
			// hides the display below.
			int itemId  = playerData.team[playerData.selectTeamId - 1].itemId;
			int itemCount;
			if(itemId != 0)
			{
				itemCount = playerData.raceItems[playerData.team[playerData.selectTeamId - 1].itemId].count;
			}
			else
			{
				itemCount = -1;
			}
			
			if(itemCount >= 0)
			{
				xImage.gameObject.SetActive(true);
				
				numberImages[0].gameObject.SetActive(true);
				// Digits fill from the ones place, and only the digits needed are shown; e.g. 57
				// shows sprites 5 and 7, while 1234 shows only its last three digits, 2, 3 and 4.
				numberImages[1].gameObject.SetActive(itemCount > 9);
				numberImages[2].gameObject.SetActive(itemCount > 99);
				numberImages[2].sprite = this.levelNumberSprites[(itemCount / 10 / 10) % 10];
				numberImages[1].sprite = this.levelNumberSprites[(itemCount / 10) % 10];
				numberImages[0].sprite = this.levelNumberSprites[itemCount % 10];
			}
			else
			{
				xImage.gameObject.SetActive(false);
				numberImages[0].gameObject.SetActive(false);
				numberImages[1].gameObject.SetActive(false);
				numberImages[2].gameObject.SetActive(false);
			}
		}
	}
}
