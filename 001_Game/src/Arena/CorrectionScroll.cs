/*
 * On each enable, disables the scroll view for one frame, then restores its earlier enabled state
 * and snaps it to the top in the next Update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Arena
{
	public class CorrectionScroll : MonoBehaviour
	{
		[SerializeField] private ScrollRect scrollRect;

		private bool isInit;
		private bool nowEnabled;

		void OnEnable()
		{
			isInit = true;
			nowEnabled = scrollRect.enabled;
			scrollRect.enabled = false;
		}

		private void Update()
		{
			if (isInit)
			{
				scrollRect.enabled = nowEnabled;
				scrollRect.verticalNormalizedPosition = 1.0f;
				isInit = false;
			}
		}
	}
}
