/*
 * Cycles the timer image through the sprite list, moving one sprite each time more than the
 * interval has passed and wrapping to the first after the last; Setup restarts at index 0 from the
 * current time.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConnectTimer : MonoBehaviour {
	[SerializeField] private UnityEngine.UI.Image timerImage;
	[SerializeField] private List<Sprite> timerSprites;
	[SerializeField] private float timerImageChangeInterval = 0.5f;
	private int timerImageId = 0;
	private float lastTimerImageChangeTime = 0;

	public void Setup()
	{
		this.timerImageId = 0;
		this.lastTimerImageChangeTime = Time.time;
	}
	
	public void Update()
	{
		if(this.gameObject.activeInHierarchy == false)
		{
			return;
		}

		if(Time.time - this.lastTimerImageChangeTime > this.timerImageChangeInterval)
		{
			this.timerImageId++;
			if(this.timerImageId >= this.timerSprites.Count)
			{
				this.timerImageId = 0;
			}

			this.timerImage.sprite = this.timerSprites[this.timerImageId];
			this.lastTimerImageChangeTime = Time.time;
		}
	}
}
