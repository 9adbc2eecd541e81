/*
 * Caution screen that moves on to the title through TitleScene.ChangeTitle, either on a tap or
 * after 5 seconds, whichever comes first.
 */
using Game.Core.Ui;
using Tutorial;
using UnityEngine;

namespace Title
{
	public class CautionScreen : MonoBehaviour
	{
		[SerializeField]
		private TitleScene titleScene;

		[SerializeField]
		private AudioClip clickSound;

		private bool clickable;

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Init()
		{
			base.gameObject.SetActive(true);
		}

		public void OnShow()
		{
			base.gameObject.SetActive(true);
			SystemView.SetActiveLoading(false);
			TutorialScreen.Instance.SetBlock(false);
			BaseGameScene.initializedAssets = false;
			this.clickable = true;
			// Showing also clears the loading indicator and tutorial block and resets the scene's
			// asset flag before the timer starts.
			base.Invoke("GotoNext", 5f);
		}

		public void OnHide()
		{
			base.gameObject.SetActive(false);
		}

		public void OnClick()
		{
			if (!this.clickable)
			{
				return;
			}
			this.clickable = false;
			SoundManager.PlaySe(this.clickSound, false);
			this.GotoNext();
		}

		private void GotoNext()
		{
			// Cancelling the timer and clearing clickable ensure the title change runs once,
			// whether the tap or the timer came first.
			base.CancelInvoke();
			this.clickable = false;
			this.titleScene.ChangeTitle();
		}
	}
}
