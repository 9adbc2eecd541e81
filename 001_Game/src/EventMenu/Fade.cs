/*
 * Drives the mask image's alpha over time, shaped by a caller-supplied AnimationCurve: a fade-in
 * goes from 0 to 1 and a fade-out from 1 to 0. SetFade, or one of its two wrappers, records
 * Time.time as the start. Update then evaluates the curve each frame until the duration has
 * passed, sets the final alpha and invokes the end callback. A negative startTime marks the idle
 * state, so only one fade runs at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace EventMenu
{
	public class Fade : MonoBehaviour
	{
		[SerializeField]	private Image			mask;

		private AnimationCurve	animationCurve;
		private Image			fade;
		private float			duration;
		private Action			endAction;
		private bool			isFadeIn;
		/// <summary>
		/// Negative means idle; SetFade refuses to start while this is zero or above.
		/// </summary>
		private float			startTime = -1.0f;

		// フェードイン開始
		public bool SetFadeIn(AnimationCurve animationCurve, float duration, Action endAction)		{ return SetFade(animationCurve, duration, endAction, true); }

		// フェードアウト開始
		public bool SetFadeOut(AnimationCurve animationCurve, float duration, Action endAction)		{ return SetFade(animationCurve, duration, endAction, false); }

		// フェード開始
		public bool SetFade(AnimationCurve animationCurve, float duration, Action endAction, bool isFadeIn)
		{
			// A request made during a running fade is dropped, not queued, and the caller sees
			// false.
			if(startTime >= 0.0f)
			{
				return false;
			}

			this.animationCurve = animationCurve;
			this.duration		= duration;
			this.endAction		= endAction;
			this.isFadeIn		= isFadeIn;
			mask.enabled		= true;
			startTime			= Time.time;

			return true;
		}

		private void Update()
		{
			if(startTime < 0.0f)
			{
				return;
			}

			float time = Time.time - startTime;

			// 時間外
			if(time >= duration)
			{
				if(isFadeIn)
				{
					mask.color = SetAlpha(mask.color, 1.0f);
				}
				else
				{
					mask.color		= SetAlpha(mask.color, 0.0f);
					mask.enabled	= false;
				}

				// Reset before endAction runs, so the callback itself can start the next fade.
				startTime = -1.0f;

				if(endAction != null)
				{
					endAction();
				}
			}
			else
			{
				// Normalised progress: with duration 2 and 0.5 s elapsed, t = 0.25.
				float t = time / duration;

				if(isFadeIn)
				{
					mask.color = SetAlpha(mask.color, animationCurve.Evaluate(t));
				}
				else
				{
					// A fade-out mirrors the curve, so alpha falls from 1 toward 0.
					mask.color = SetAlpha(mask.color, 1.0f - animationCurve.Evaluate(t));
				}
			}
		}

		private Color SetAlpha(Color color, float alpha)
		{
			Color result = color;
			result.a = alpha;
			return result;
		}
	}
}
