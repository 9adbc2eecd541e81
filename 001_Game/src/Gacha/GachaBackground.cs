using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Base.Util;

namespace Gacha {
	/// <summary>
	/// Picks the background and egg sprites for a result from its rarity.
	/// </summary>
	public class GachaBackground : MonoBehaviour {

		/// <summary>
		/// 背景情報.
		/// </summary>
		[System.Serializable]
		public class Info {

			/// <summary>
			/// 背景.
			/// </summary>
			public Sprite background;

			/// <summary>
			/// 卵.
			/// </summary>
			public Sprite egg;
		}

		/// <summary>
		/// Order matters: index 0 is for rarity 3, 1 for rarity 4 and 2 for rarity 5.
		/// </summary>
		[SerializeField] private Info[] infos = new Info[3];

		/// <summary>
		/// セットアップする
		/// </summary>
		/// <param name="reality">レア</param>
		/// <param name="background">背景</param>
		/// <param name="egg">卵</param>
		public void SetUp(int reality, Image background, Image[] egg) {
			// Any rarity other than 3, 4 or 5 leaves both the background and the eggs unchanged.
			switch(reality) {
			case 3:
				background.sprite = this.infos[0].background;
                // Eggs are optional, but when given the array must hold at least two images, and
                // both get the same sprite.
                if (egg != null)
                {
                    egg[0].sprite = this.infos[0].egg;
                    egg[1].sprite = this.infos[0].egg;
                }
                break;
			case 4:
				background.sprite = this.infos[1].background;
                if (egg != null)
                {
                    egg[0].sprite = this.infos[1].egg;
                    egg[1].sprite = this.infos[1].egg;
                }
                break;
			case 5:
				background.sprite = this.infos[2].background;
                if (egg != null)
                {
                    egg[0].sprite = this.infos[2].egg;
                    egg[1].sprite = this.infos[2].egg;
                }
                break;
			}
		}
	}
}
