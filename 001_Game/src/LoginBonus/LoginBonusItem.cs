/*
 * Builds one day tile of the login bonus list. The list screen calls Setup once on each freshly
 * created tile. Setup sets the frame and item sprites and the day label, and draws the item count
 * as digit sprites. It also shows the stamp when the day is already acquired, tilted at a random
 * angle. GetStampObject hands the stamp back to the list so it can play the stamp animation on
 * today's tile.
 */
namespace LoginBonus {
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Game.Core.Data;
	using Game.Core.Net;


	public class LoginBonusItem : MonoBehaviour {

		/// <summary>
		/// Frame sprite, chosen from the master's image path.
		/// </summary>
		[SerializeField] private Image bg;
		[SerializeField] private Image icon;
		/// <summary>
		/// Its parent is the mask that shows or hides the stamp, so acquired state toggles the
		/// parent rather than the stamp itself.
		/// </summary>
		[SerializeField] private Transform stamp;
		[SerializeField] private Text daysText;

		[SerializeField] private GameObject numParent;
		/// <summary>
		/// Digit slots, least significant digit first.
		/// </summary>
		[SerializeField] private List<Image> numImages;
		/// <summary>
		/// Indexed by digit value, so it needs ten entries for 0 to 9.
		/// </summary>
		[SerializeField] private List<Sprite> digitSprites;




		// ---- LIFECYCLE


		void Start () {
		}

		void Update () {
		}




		// ---- PUBLIC


		public void Setup (HomeResponse.LoginBonusMasterData master, ItemData data, int days) {
			bg.sprite = AssetData.GetLoginBonusFlame(master.image_path);
			// The label's current text serves as the format template, so this works once per tile;
			// tiles are rebuilt on every Open.
			daysText.text = string.Format(daysText.text, days);
			numParent.SetActive(data.num > 0);
			SetNum(data.num);
			icon.sprite = AssetData.GetItemIcon(data.path);
			stamp.parent.gameObject.SetActive(data.acquired);
			// Integer Random.Range excludes the upper bound, so the tilt is a whole number of
			// degrees from -15 to 14.
			stamp.Rotate(0, 0, Random.Range(-15, 15));
		}

		public GameObject GetStampObject () {
			return stamp.gameObject;
		}




		// ---- PRIVATE


		private void SetNum (int num) {
			// Hides every slot first, so a shorter number leaves no stale digits from the prefab.
			foreach (var image in numImages) image.gameObject.SetActive(false);

			// Fills slots from the lowest digit upward; for example, 120 puts 0 in slot 0, 2 in
			// slot 1 and 1 in slot 2. Digits beyond the slot count are dropped. A num of 0 still
			// shows one '0', though Setup hides the parent in that case.
			for (int i = 0; i < numImages.Count; i++) {
				int n = num % 10;
				var image = numImages[i];
				image.sprite = digitSprites[n];
				image.gameObject.SetActive(true);
				num /= 10;
				if (num == 0) break;
			}
		}


	}

}
