/*
 * Covers the screen with a curtain that slides horizontally. InactiveEffect slides the curtain
 * from beyond one edge to x=0 over 0.65 s and then shows the base intermission. ActiveEffect hides
 * the intermission and slides the curtain out past the opposite edge before deactivating the
 * cover. SetDirection picks the side, and a Y rotation of 0 or 180 mirrors the curtain to match.
 * Start caches the canvas width used for the off-screen positions.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WipeTransition : LongTransition
{
	[SerializeField]
	private Image cover;
	public Image Cover { get { return cover; } }

	[SerializeField]
	private Image curtain;

	private bool isLeft;

	private float width;

	// 余裕を持たせた遮蔽開始位置(canvas.width / 2 より大きい固定値)
	private const float curtainExtraWidth = 600f;

	private void Start()
	{
		this.width = ((RectTransform)curtain.canvas.transform).sizeDelta.x;
	}

	private void Update()
	{
	}

	public override IEnumerator InactiveEffect()
	{
		cover.gameObject.SetActive(true);
		// canvas.width / 2 より大きい固定値を初期開始位置としている(画面外から遮蔽を始めているつもり)、下もだね
		float x0 = this.isLeft ? this.width + curtainExtraWidth : -(this.width + curtainExtraWidth);
		// 左右両方を使い回す関係上curtainMaskを左右反転しているのでこちらも左右反転することにした
		if (this.isLeft)
		{
			Utility.SetAngleY(curtain.transform, 0);
		}
		else
		{
			Utility.SetAngleY(curtain.transform, 180);
		}
		// For example, with a canvas width of 1920 and isLeft true, the curtain enters from
		// x=2520; ActiveEffect later sends it out to -2520, so it keeps moving in one direction.
		yield return StartCoroutine(Wipe(x0, 0.0f, 0.65f));
        yield return base.InactiveEffect();
    }

	public override IEnumerator ActiveEffect()
	{
		cover.gameObject.SetActive(true);

        yield return base.ActiveEffect();

        // 左右両方を使い回す関係上curtainMaskを左右反転しているのでこちらも左右反転することにした
        float x1 = this.isLeft ? -(this.width + curtainExtraWidth) : this.width + curtainExtraWidth;
		if (this.isLeft)
		{
			Utility.SetAngleY(curtain.transform, 180);
		}
		else
		{
			Utility.SetAngleY(curtain.transform, 0);
		}
		// The rotation here is the reverse of InactiveEffect's for the same direction, because the
		// exit heads toward the opposite side.
		yield return StartCoroutine(Wipe(0f, x1, 0.65f));
		cover.gameObject.SetActive(false);
	}

	public void SetDirection(bool isLeft)
	{
		this.isLeft = isLeft;
	}

	public IEnumerator Wipe(float x0, float x1, float t = 0.5f)
	{
		float t0 = Time.timeSinceLevelLoad;
		// Places the curtain at the start before the first yield, so it never shows a stale
		// position for a frame.
		Utility.SetLocalPositionX(curtain.transform, x0);
		{
			float dt = 0f;
			while (dt <= 1f)
			{
				// Moves linearly; for example, at half of t the curtain is midway between x0 and
				// x1.
				Utility.SetLocalPositionX(curtain.transform, Mathf.Lerp(x0, x1, dt));
				yield return null;
				dt = (Time.timeSinceLevelLoad - t0) / t;
			}
		}
		// Snaps to x1, because the last frame inside the loop can stop short of the end.
		Utility.SetLocalPositionX(curtain.transform, x1);
	}

	public override void Reset()
	{
		base.Reset();
		if (cover != null)
			cover.gameObject.SetActive(false);
	}
}
