/*
 * Pulses a focus highlight by scaling its transform on unscaled time, so the pulse keeps running
 * while game time is stopped. Each frame a cosine wave moves the scale from its original value up
 * to the size at which the image is amplitude units larger, once per period.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
	/// <summary>
	/// フォーカス処理
	/// </summary>
	[RequireComponent(typeof(UnscaledTime))]
	public class Focus : MonoBehaviour {

		[SerializeField]
		private Image image;
		[SerializeField]
		private float amplitude = 10f;
		[SerializeField]
		private float priod = 1f;

		private Vector3 originLocalScale;
		private UnscaledTime unscaledTime;

		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake() {
			originLocalScale = transform.localScale;
			unscaledTime = GetComponent<UnscaledTime> ();
		}

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		private void OnEnable() {
			unscaledTime.StartTime ();
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update () {
			Vector3 localScale = transform.localScale;
			// a runs from 0 at elapsed 0 up to 1 at half a period and back to 0 at a full period.
			float a = (-Mathf.Cos (unscaledTime.GetElapsedTime() * 2f * Mathf.PI / priod) + 1f) / 2f;
			RectTransform rect = image.rectTransform;
			// Example: a sizeDelta.x of 100 and an amplitude of 10 give 110/100 - 1 = 0.1, so an
			// original scale of 1 peaks at 1.1.
			localScale.x = a * ((rect.sizeDelta.x + amplitude) / rect.sizeDelta.x - 1f) + originLocalScale.x;
			localScale.y = a * ((rect.sizeDelta.y + amplitude) / rect.sizeDelta.y - 1f) + originLocalScale.y;
			transform.localScale = localScale;
		}
	}
}
