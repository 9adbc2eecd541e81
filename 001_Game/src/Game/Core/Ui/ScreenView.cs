/*
 * Keeps one persistent overlay and destroys later copies; it shows the side band only on screens
 * wider than the reference aspect. Its static fades run ScreenUtil.Fade on the black mask over t
 * seconds and need the instance set in Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Game.Util;
using Base.Ui;

namespace Game.Core.Ui
{
	/// <summary>
	/// 画面UI
	/// </summary>
	public class ScreenView : MonoBehaviour
    {
		// シングルトン
		private static ScreenView instance = null;

		[SerializeField]
		private GameObject sideBand;
		[SerializeField]
		private Image mask;

		void Awake ()
		{
			if(instance == null)
			{
				instance = this;
				DontDestroyOnLoad(gameObject);

				// 縦
				sideBand.SetActive(IsWide());

				mask.gameObject.SetActive(false);
			}
			else
			{
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// 横長か
		/// </summary>
		bool IsWide()
		{
			// Compares width/height with SCREEN_WIDTH/SCREEN_HEIGHT by cross-multiplying instead
			// of dividing, so an exact match counts as not wide.
			var l = Screen.width * Constants.SCREEN_HEIGHT;
			var r = Screen.height * Constants.SCREEN_WIDTH;

			return l > r;
		}

		/// <summary>
		/// フェードアウト
		/// </summary>
		public static IEnumerator FadeOut(float t = 0.1f)
		{
			yield return ScreenUtil.Fade(instance.mask, Color.black, 0f, 1f, t);
		}

		/// <summary>
		/// フェードイン
		/// </summary>
		public static IEnumerator FadeIn(float t = 0.1f)
		{
			yield return ScreenUtil.Fade(instance.mask, Color.black, 1f, 0f, t);
		}
	}
}
