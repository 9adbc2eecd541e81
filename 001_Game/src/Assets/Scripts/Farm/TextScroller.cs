/*
 * Scrolls a text horizontally inside its rect when the text is wider than the rect. The text
 * pauses 2 seconds, slides left until its right edge lines up, pauses again, and returns at ten
 * times the speed. The loop runs until Reset or disabling stops the coroutine. OnEnable and Reset
 * restart it from the left edge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
	public class TextScroller : MonoBehaviour {
		[SerializeField] private float speed = 100f;
		[SerializeField] private Text text;
		
		private float viewWidth;
		private float textWidth;
		private float lastTime;
		private float left;
		private int direction;
		
		void Start() 
		{
		}
		
		void Update () 
		{
		}

		void OnEnable()
		{
			Reset();
		}
		
		public void Reset()
		{
			// Stops any running loop first, so two movements never overlap.
			StopAllCoroutines();
			if (gameObject.GetActive()) {
				StartCoroutine(Move());
			}
		}
		
		private IEnumerator Move()
		{
			// Waits one frame before reading the widths.
			yield return null;
			viewWidth = ((RectTransform)transform).sizeDelta.x;
			textWidth = text.rectTransform.sizeDelta.x;
			text.rectTransform.SetAnchoredPosition(0, float.NaN);
			// Text that fits the view stays at the left edge and does not scroll.
			if (textWidth <= viewWidth) {
				yield break;
			}
			
			lastTime = 0;
			left = 0;
			direction = -1;
			
			// For example, with a 200 wide view and a 500 wide text, max is 300. At speed 100 the
			// leftward run takes 3 seconds and the return takes 0.3 seconds.
			float max = textWidth - viewWidth;
			float speed = this.speed;
			yield return new WaitForSeconds(2f);
			while (true) {
				float now = Time.timeSinceLevelLoad;
				// On the first pass lastTime is 0, so nothing moves; this only records the start
				// time for the next frame's delta.
				if (lastTime > 0) {
					bool turn = false;
					float dx = (now - lastTime) * speed;
					left += dx * direction;
					if (direction < 0 && left < -max) {
						direction = 1;
						left = -max;
						turn = true;
						speed = this.speed * 10f;
					}
					else if (direction > 0 && left > 0){
						direction = -1;
						left = 0;
						turn = true;
						speed = this.speed;
					}
					text.rectTransform.SetAnchoredPosition(left, float.NaN);
					if (turn) {
						yield return new WaitForSeconds(2f);
					}
				}
				lastTime = Time.timeSinceLevelLoad;
				yield return null;
			}
		}
		
	}
}
