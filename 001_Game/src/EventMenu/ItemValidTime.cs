/*
 * A countdown on Unity's Time.time: Run stores the duration and start time, and GetTime returns
 * the remaining seconds clamped at zero. GetTime also returns zero before Run is ever called.
 */
using UnityEngine;

namespace EventMenu
{
	public class ItemValidTime
	{
		private float	itemValidTime;
		private float	startTime = -1.0f;

		public ItemValidTime()
		{

		}

		public ItemValidTime(float itemValidTime)
		{
			Run(itemValidTime);
		}

		public void Run(float itemValidTime)
		{
			this.itemValidTime	= itemValidTime;
			startTime			= Time.time;
		}

		public float GetTime()
		{
			if(startTime < 0)
			{
				return 0.0f;
			}

			// Example: after Run(60) and 15 s of game time, this gives 45.
			float t = itemValidTime - (Time.time - startTime);
			if(t < 0.0f)
			{
				t = 0.0f;
			}

			return t;
		}
	}
}
