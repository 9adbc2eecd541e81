/*
 * Converts a window's centre offset and size, given in canvas units, into pixel margins from each
 * screen edge and passes them to WebViewController.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace WebView
{
	/// <summary>
	/// WebViewController の補助: キャンバス上の窓の位置と大きさを画面のピクセル余白に直して渡す
	/// </summary>
	public class WebViewUtility : MonoBehaviour
	{
		/// <summary>
		/// origin は窓の中心の dialogPosition からのずれ、size は窓の大きさ (どちらもキャンバス座標)
		/// </summary>
		public void SetMargins(WebViewController controller, CanvasScaler canvasScaler, Vector2 origin, Vector2 size, Vector3 dialogPosition)
		{
			// CanvasScaler (Scale With Screen Size) と同じ倍率
			Vector2 reference = canvasScaler.referenceResolution;
			float logW = Mathf.Log(Screen.width / reference.x, 2f);
			float logH = Mathf.Log(Screen.height / reference.y, 2f);
			// Example: a reference of 750×1334 with a 1080×1920 screen and match 0 gives a scale
			// of 1.44 and a canvas 750 units wide.
			float scale = Mathf.Pow(2f, Mathf.Lerp(logW, logH, canvasScaler.matchWidthOrHeight));

			float canvasW = Screen.width / scale;
			float canvasH = Screen.height / scale;
			float cx = dialogPosition.x + origin.x;
			float cy = dialogPosition.y + origin.y;

			// With cx 0 and a width of 690, left is (375 − 345) × 1.44 ≈ 43 pixels; canvas y
			// points up, so top subtracts cy.
			int left = Mathf.RoundToInt((canvasW / 2 + cx - size.x / 2) * scale);
			int right = Mathf.RoundToInt((canvasW / 2 - cx - size.x / 2) * scale);
			int top = Mathf.RoundToInt((canvasH / 2 - cy - size.y / 2) * scale);
			int bottom = Mathf.RoundToInt((canvasH / 2 + cy - size.y / 2) * scale);
			controller.SetMargins(left, top, right, bottom);
		}

		public void LoadURL(WebViewController controller, string url)
		{
			controller.LoadURL(url);
		}
	}
}
