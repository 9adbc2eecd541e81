/*
 * Asks whether to skip the first part of the tutorial. Opening it lifts the tutorial block so the
 * popup can be tapped. Either choice hides the popup, restores the block, and then advances one
 * step or runs skip 1 through TutorialScreen, calling endAct only when that request succeeds. The
 * back key counts as declining.
 */
using UnityEngine;
using UnityEngine.UI;
using Base.Ui;
using Game;

namespace Tutorial
{
	/// <summary>
	/// チュートリアルスキップ1ウィンドウ
	/// </summary>
	public class TutorialSkip1Window : MonoBehaviour, IEscapeHandler
	{
		/// <summary>
		/// 終了時のアクション
		/// </summary>
		private System.Action endAct;

		/// <summary>
		/// オープン
		/// </summary>
		/// <param name="endAct">終了時のアクション</param>
		public void Open (System.Action endAct)
		{
			this.gameObject.SetActive (true);
			TutorialScreen.Instance.SetBlock (false);
			this.endAct = endAct;
		}

		/// <summary>
		/// スキップしないボタンクリック時
		/// </summary>
		public void OnClickSkipNo ()
		{
			this.gameObject.SetActive (false);
			TutorialScreen.Instance.SetBlock (true);
			TutorialScreen.Instance.AddStep (() => {
				endAct();
			});
		}

		/// <summary>
		/// スキップするボタンクリック時
		/// </summary>
		public void OnClickSkipYes ()
		{
			this.gameObject.SetActive (false);
			TutorialScreen.Instance.SetBlock (true);
			TutorialScreen.Instance.SetSkipStep1(() => {
				endAct();
			});
		}

		public bool OnEscape ()
		{
			OnClickSkipNo ();
			return true;
		}
	}
}
