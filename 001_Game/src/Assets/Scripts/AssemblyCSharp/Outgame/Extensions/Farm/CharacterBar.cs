/*
 * Draws a status bar whose filled width is value scaled against max, with a second bar for a
 * limit, a numeric readout and a signed balloon. The full width is read from the bar's
 * RectTransform on first use. The timed Setup overload animates from value to value plus delta in
 * a coroutine, then shows the delta in the balloon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Base.Util;

namespace Farm
{
	public class CharacterStatusBar : MonoBehaviour
	{
		[SerializeField] Image barImage;
		[SerializeField] Image maxBarImage;
		[SerializeField] NumericalValueView numView;
		[SerializeField] GameObject baloon;
		[SerializeField] Text baloonText;

		float width;

		void Start()
		{
		}

		void Update()
		{
		}

		void InitComponents()
		{
			// Width is read only while it is still 0, so after the first read it stays cached for
			// later calls.
			if(width > 0)
			{
				return;
			}
			if(barImage != null)
			{
				width = barImage.rectTransform.sizeDelta.x;
			}
		}

		public void Setup(float value,float limit, float max,int baloonNum = 0)
		{
			InitComponents();

			if (numView != null)
			{
				numView.SetValue((int)value);
			}

			SetBar(maxBarImage,limit, max);
			SetBar(barImage, value, max);

			SetBaloon(baloonNum);
		}

		void SetBar(Image bar,float value,float max)
		{
			if (bar == null)
				return;

			// Example: value 30, max 120 and width 200 give a bar width of 50.
			float v = value * width / max;
			Utility.SetSizeDeleta(bar.rectTransform, v);
		}


		public void Setup(float value, float limit,float max, float delta, float time = 0)
		{
			if (time == 0)
			{
				Setup(value,limit,max, (int)delta);
				return;
			}

			InitComponents();
			SetBar(maxBarImage, limit, max);

			StopAllCoroutines();
			StartCoroutine(Extend(value, max, delta, time));
		}

		void SetBaloon(int num)
		{
			if(baloon == null)
			{
				return;
			}

			baloon.gameObject.SetActive(num != 0);
			if (num != 0)
			{
				baloonText.text = (num > 0 ? "+" : string.Empty) + num;
			}
		}

		IEnumerator Extend(float value, float max,float delta, float time)
		{
			SetBaloon(0);
			var t0 = Time.timeSinceLevelLoad;
			float dt = 0;
			var v0 = value;
			var v1 = value + delta;

			while (dt <= 1)
			{
				var v = v0 + (v1 - v0) * dt;
				numView.SetValue((int)v);
				SetBar(barImage, v , max);
				// dt updates after drawing, so the last frame drawn may fall short of v1; the
				// lines after the loop set the exact end value.
				dt = (Time.timeSinceLevelLoad - t0) / time;
				yield return null;
			}
			numView.SetValue((int)v1);
			Utility.SetSizeDeleta(barImage.rectTransform, v1 * width / max);

			yield return null;
			SetBaloon((int)delta);
		}
	}
}
