/*
 * One news row or carousel node. It shows a category icon, a post date and either title text or a
 * banner, and it passes its content path to the click callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Information {
	public class InformationItem : MonoBehaviour {
		/// <summary>
		/// お知らせで出てくるアイコンの画像
		/// </summary>
		[SerializeField]
		private Sprite[] icons;

		[SerializeField]
		private Image icon; // お知らせのアイコン

		[SerializeField]
		private RawImage banner;

		[SerializeField]
		private Text text; // お知らせの表示文章(Image表示の場合は出力されない)

		[SerializeField]
		private Text postDate; // 日付 表示されているのはstartの時刻

		private string contentPath;

		private Action<string> onClickDetailButton;

		public void Init(int iconNumber, string postDate , string text
		                 , string contentPath, Action<string> onClickDetailButton){
			// The index wraps so that category 1 maps to the first sprite: with 4 icons, id 1
			// gives 0, id 4 gives 3 and id 0 gives 3.
			icon.sprite = icons[((icons.Length + iconNumber - 1) % icons.Length)];
			// The banner starts hidden; SetTexture shows it.
			banner.gameObject.SetActive (false);
			this.text.text = text;
			this.contentPath = contentPath;
			this.text.gameObject.SetActive(true);
			this.postDate.text = postDate;
			this.onClickDetailButton = onClickDetailButton;
		}

		public void Init(int iconNumber, string postDate
		                 , string contentPath, Action<string> onClickDetailButton){
			icon.sprite = icons[((icons.Length + iconNumber - 1) % icons.Length)];
			// The banner and text references are both checked, since either may be unassigned on
			// this path.
			if (this.banner != null) {
				banner.gameObject.SetActive (false);
			}
			if (text != null) {
				this.text.gameObject.SetActive (false);
			}
			this.postDate.text = postDate;
			this.contentPath = contentPath;
			this.onClickDetailButton = onClickDetailButton;
		}

		public void SetTexture(Texture banner){
			if (this.banner != null) {
				this.banner.texture = banner;
				this.banner.gameObject.SetActive(true);
			}
		}

		public void OnClickDetailButton() {
			if(onClickDetailButton != null){
				// Turns the common menu buttons off before handing over the path.
				CommonMenuScene.GetInstance().SetCommonButton(false);
				onClickDetailButton(contentPath);
			}
		}
	}
}
