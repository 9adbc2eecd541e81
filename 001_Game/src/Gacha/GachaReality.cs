/*
 * Shows rarity as stars: SetRarity enables the first rarity images and hides the rest, so a rarity
 * of 3 lights three of five.
 */
using UnityEngine;
using Base.Util;
using UnityEngine.UI;

namespace Gacha {
	public class GachaReality : MonoBehaviour {

		[SerializeField] private Image[] rarityStarImages = new Image[5];

		/// <summary>
		/// 星の数を設定します。
		/// </summary>
		public void SetRarity(int rarity) {
			for (int i = 0; i < rarityStarImages.Length; ++i) {
				rarityStarImages[i].enabled = i < rarity;
			}
		}
	}
}
