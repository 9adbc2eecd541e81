/*
 * Shows the remaining training time as "あと" plus HH:mm:ss, counted against server time. It checks
 * every frame until the end time passes, then switches for good to the finished icon. For example,
 * 1 h 2 min 3 s remaining shows 01:02:03. Setup must be called to start the timer; before that,
 * Update does nothing.
 */
namespace Farm
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// 育成のタイマー
	/// </summary>
	public class TrainingTimer : MonoBehaviour
	{
		private enum State
		{
			NONE,
			TRAINING,
			FINISHED,            // 終了
		};

		[SerializeField]
		private Text timeText = null;
		[SerializeField]
		private GameObject icon = null;
		[SerializeField]
		private GameObject finishedgIcon = null;

		private State state;
		private DateTime endtime;
		
		void Start()
		{
		}

		void Update()
		{
			UpdateTimer();
		}
		
		public void Setup(DateTime endtime)
		{
			this.endtime = endtime;
			SetState(State.TRAINING);
			UpdateTimer();
		}
		
		private void UpdateTimer()
		{
			if (this.state != State.TRAINING)
			{
				return;
			}
			DateTime now = Game.Core.Net.ServerDateTime.Now;
			if (now < this.endtime)
			{
				// The remaining TimeSpan is added to DateTime(0) so it can be formatted with a
				// date pattern.
				this.timeText.text = "あと" + (new DateTime(0).Add(this.endtime - now)).ToString("HH:mm:ss");
			}
			else
			{
				SetState(State.FINISHED);
			}
		}

		private void SetState(State state)
		{
			this.state = state;
			this.icon.SetActive(state == State.TRAINING);
			this.timeText.transform.parent.gameObject.SetActive(state == State.TRAINING);
			this.finishedgIcon.SetActive(state == State.FINISHED);
		}

	}
}
