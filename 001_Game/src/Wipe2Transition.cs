/*
 * Covers the screen with an image that scales relative to its sprite's size. InactiveEffect
 * shrinks the cover from SCALE_MAX times the sprite size to zero and then shows the base
 * intermission. ActiveEffect hides the intermission, grows the cover back and deactivates it.
 * Start caches the sprite rect that Wipe scales, so it must run before any effect.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Wipe2Transition : LongTransition
{
	[SerializeField]
	private Image cover;
	public Image Cover { get { return cover; } }

	[SerializeField]
	private AnimationCurve animationCurve;

	[SerializeField]
	private float wipeTime = 0.6f;

	private const float SCALE_MAX = 12f;

	private Rect rect;

	private void Start()
	{
		rect = cover.sprite.rect;
	}

	private void Update()
	{
	}

	public override IEnumerator InactiveEffect()
	{
		cover.gameObject.SetActive(true);
        yield return StartCoroutine(Wipe(SCALE_MAX, 0, this.wipeTime));
        yield return base.InactiveEffect();
    }

	public override IEnumerator ActiveEffect()
	{
		cover.gameObject.SetActive(true);
        yield return base.ActiveEffect();
		yield return StartCoroutine(Wipe(0, SCALE_MAX, this.wipeTime));
		cover.gameObject.SetActive(false);
	}

	public IEnumerator Wipe(float scale0, float scale1, float t)
	{
		float t0 = Time.timeSinceLevelLoad;
		float scale = scale0;
		{
			float dt = 0f;
			while (dt <= 1f)
			{
				// animationCurve maps elapsed time to progress. For example, a curve value of 0.5
				// while going from 12 to 0 gives scale 6, which is six times the sprite's width
				// and height.
				scale = scale0 + animationCurve.Evaluate(dt) * (scale1 - scale0);
				Utility.SetSizeDeleta(cover.rectTransform, rect.width * scale, rect.height * scale);
				yield return null;
				dt = (Time.timeSinceLevelLoad - t0) / t;
			}
		}
		// Snaps to the exact end size, because the last frame inside the loop can stop short of
		// the final scale.
		Utility.SetSizeDeleta(cover.rectTransform, rect.width * scale1, rect.height * scale1);
	}

	public override void Reset()
	{
		base.Reset();
		if (cover != null)
			cover.gameObject.SetActive(false);
	}
}
