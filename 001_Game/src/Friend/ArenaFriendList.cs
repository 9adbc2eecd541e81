/*
 * Fills one arena friend row with rank, trophy count and a two-digit leader level, and passes the
 * row's data to the matching lobby when its call button is tapped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
	public class ArenaFriendList : FriendList
	{
		[SerializeField]
		private Text arenaRank;

		[SerializeField]
		private Text trophyCount;

		[SerializeField]
		private Button callButton;
		
		[SerializeField]
		private List<Image> levelImages;
		
		[SerializeField]
		private List<Sprite> levelSprites;
		
		FRIEND_LIST_PARAM param;

		Color onColor = new Color(1.0f, 1.0f, 1.0f);

		public void SetupArenaInfo(FRIEND_LIST_PARAM param){
			this.param = param;
			int rank = param.iArenaRank;
			int cup = param.iTrophyPoint;
			arenaRank.text = rank.ToString();
			trophyCount.text = cup.ToString();
			SetLevel(param.iLearderCharaLv);

			//色
			callButton.image.color = onColor;

			// A rank of 0 is shown as "-" instead of the number.
			if(rank == 0){
				arenaRank.text = "-";
			}
		}
		
		/// <summary>
		/// 対象プレイヤーを選択から、最終決定ボタン
		/// </summary>
		public void OnClickCallButton(){
			//対象プレイヤーを確定
			ArenaScene.GetMatchingLobby().SelectCallPlayer(this.param);
		}
		
		/// <summary>
		/// levelSprites is indexed by digit, so it needs ten entries. The tens image is hidden
		/// below 10. For example, 47 shows 4 and 7, 5 shows only 5, and 123 shows 2 and 3.
		/// </summary>
		private void SetLevel(int level)
		{
			levelImages[0].gameObject.SetActive(level > 9);
			levelImages[0].sprite = levelSprites[level / 10 % 10];
			levelImages[1].sprite = levelSprites[level % 10];
		}
	}
	
}
