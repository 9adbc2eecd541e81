/*
 * Shows a racer's stamina as a bar. Its width is the stamina ratio times the size captured in
 * Awake, its sprite is chosen by thresholds, and it shakes at 10% or less. On the first frame
 * stamina reaches zero, the bar goes back to full width and a coroutine blinks it until stamina
 * returns or the racer is cleared.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StaminaGauge : MonoBehaviour
{
	[SerializeField]
	private Sprite[] staminaGaugeSprites = new Sprite[4];

	[SerializeField]
	private Animator shakeAnimator;

	[NonSerialized]
	public Character racer;

	private RectTransform rectTransform;

	private Image image;

	private Vector2 gaugeSize;

	private float prevStamina;

	private bool isShake;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		image = GetComponent<Image>();
		gaugeSize = rectTransform.sizeDelta;
	}

	private void Start()
	{
	}

	public void Setup(Character racer)
	{
		this.racer = racer;
	}

	private void Update()
	{
		if (racer != null)
		{
			UpdateStamina();
		}
	}

	private void UpdateStamina()
	{
		float value = racer.stamina;
		float num = value / racer.staminaMax;
		// The ratio is capped at 1 so the bar never grows past its original width.
		if (num > 1f)
		{
			num = 1f;
		}
		if (racer.stamina > 0f)
		{
			image.enabled = true;
			// Sprite 3 means stamina stop, 2 means 10% or less, 1 means 30% or less, and 0 is
			// anything above, e.g. 25 of 100 picks 1.
			if (racer.isStaminaStop)
			{
				image.sprite = staminaGaugeSprites[3];
			}
			else if (num <= 0.1f)
			{
				image.sprite = staminaGaugeSprites[2];
			}
			else if (num <= 0.3f)
			{
				image.sprite = staminaGaugeSprites[1];
			}
			else
			{
				image.sprite = staminaGaugeSprites[0];
			}
			Vector2 sizeDelta = rectTransform.sizeDelta;
			sizeDelta.x = gaugeSize.x * num;
			rectTransform.sizeDelta = sizeDelta;
		}
		else if (prevStamina > 0f)
		{
			image.sprite = staminaGaugeSprites[2];
			StartCoroutine(BlinkStaminaGauge());
		}
		else if (racer.stamina <= 0.1f)
		{
			if (racer.isStaminaStop)
			{
				image.sprite = staminaGaugeSprites[3];
			}
			else
			{
				image.sprite = staminaGaugeSprites[2];
			}
		}
		Shake(num <= 0.1f);
		prevStamina = racer.stamina;
	}

	private IEnumerator BlinkStaminaGauge()
	{
		rectTransform.sizeDelta = gaugeSize;
		while (true)
		{
			yield return null;
			if (racer == null)
			{
				break;
			}
			if (racer.stamina > 0f)
			{
				break;
			}
			image.enabled = true;
			yield return new WaitForSeconds(0.2f);
			image.enabled = false;
			yield return new WaitForSeconds(0.2f);
		}
	}

	private void Shake(bool b)
	{
		// The animator is replayed only when the shake state changes, so it is not restarted every
		// frame.
		if (!(shakeAnimator == null) && b != isShake)
		{
			shakeAnimator.Play((!b) ? "Idle" : "StaminaShake", 0, 0f);
			isShake = b;
		}
	}
}
