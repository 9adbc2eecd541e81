/*
 * Popup asking whether to skip part two of the tutorial. Open shows it, lifts the tutorial input
 * block and stores the callback. No and the back key hide it and run that callback, while Yes
 * hands over to SetSkipStep2 instead.
 */
using UnityEngine;
using Base.Ui;
using Game;

namespace Tutorial
{
	/// <summary>
	/// チュートリアルスキップ2ウィンドウ (スキップするとスキップ2通信の後ホームへ)
	/// </summary>
	public class TutorialSkip2Window : MonoBehaviour, IEscapeHandler
	{
		private System.Action endAct;

		public void Open (System.Action endAct)
		{
			this.gameObject.SetActive (true);
			TutorialScreen.Instance.SetBlock (false);
			this.endAct = endAct;
		}

		public void OnClickSkipNo ()
		{
			this.gameObject.SetActive (false);
			TutorialScreen.Instance.SetBlock (true);
			endAct();
		}

		public void OnClickSkipYes ()
		{
			this.gameObject.SetActive (false);
			TutorialScreen.Instance.SetBlock (true);
			TutorialScreen.Instance.SetSkipStep2 ();
		}

		public bool OnEscape ()
		{
			OnClickSkipNo ();
			return true;
		}
	}
}
