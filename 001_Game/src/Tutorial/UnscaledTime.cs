/*
 * Stopwatch on Time.unscaledTime, which timeScale does not affect; StartTime restarts it, and
 * EndTime stops it without keeping the elapsed value.
 */
using UnityEngine;

namespace Tutorial
{
	/// <summary>
	/// Time.unscaledTime で計るストップウォッチ (ゲーム時間停止中も進む)
	/// </summary>
	public class UnscaledTime : MonoBehaviour
	{
		private float startTime;
		private bool isStart;

		public void StartTime ()
		{
			startTime = Time.unscaledTime;
			isStart = true;
		}

		public void EndTime ()
		{
			isStart = false;
		}

		public bool GetIsStart ()
		{
			return isStart;
		}

		/// <summary>開始からの経過秒 (停止中は0)</summary>
		public float GetElapsedTime ()
		{
			return isStart ? Time.unscaledTime - startTime : 0f;
		}
	}
}
