/*
 * Runs the race menu tutorial as a coroutine, only when the saved player step is 3. After a short
 * wait and once the UI lock clears, it pauses time and chains message windows, a focus highlight,
 * a tips panel and a tap guide onto the single race button, each opened from the previous one's
 * callback, and ends by adding a tutorial step. A static coroutine handles a saved step of 29 by
 * asking the server for quest area data and, when the area number is "0", rewriting and saving the
 * current quest stage and area.
 */
using Game.Core.Net;
using System;
using System.Collections;
using UnityEngine;

namespace Tutorial
{
	/// <summary>
	///  レースメニューのチュートリアルシナリオクラス.
	/// </summary>
	public class RaceMenuScenario : MonoBehaviour
	{
		[SerializeField]
		private Animator[] buttons = null;

		[SerializeField]
		private Transform single = null;

		[SerializeField]
		private Transform balloons = null;

		public IEnumerator StartFirstExplanation(Action onSkip)
		{
			// The step is read once at the start; any value other than 3 ends the coroutine
			// without showing anything.
			int step = UserData.GetPlayerData().step;
			if (step == 3)
			{
				var tutorialScreen = TutorialScreen.Instance;

				yield return new WaitForSeconds(0.6f);

				// Polls once per frame with no timeout, so the sequence starts only after the UI
				// lock is released.
				while (Base.Ui.UiLocker.IsLocked())
				{
					yield return null;
				}
				// Time is paused while each message window is open and resumed in its callback, so
				// the stop and restart calls alternate along the chain.
				tutorialScreen.SetStopTime();

				// フキダシ①
				tutorialScreen.OpenMessageWindow(
					5,
					null,
					() =>
					{
						tutorialScreen.SetRestartTime();

						// ①-2 エリアボタンにフォーカス
						tutorialScreen.SetFocus(new Vector2(-553f, -131f), new Vector2(800f, 360f), () =>
						{
							tutorialScreen.SetStopTime();

							// フキダシ②
							tutorialScreen.OpenMessageWindow(
										6,
										null,
										new Vector2(-553f, -131f),
										new Vector2(800f, 360f),
										() =>
										{
											// Tips①
											tutorialScreen.OpenTips(
												Tips.Timing.AboutTheTeam,
												() =>
												{
													tutorialScreen.SetRestartTime();

													// シングルレースボタンへ誘導
													tutorialScreen.SetTapGuidance(
														single,
														new Vector2(12f, -36f),
														MessageWindow.Direction.UpperRight,
														new Vector2(440f, 400f),
														() =>
														{
															// Tapping the guided single button completes the
															// sequence by adding a tutorial step.
															tutorialScreen.AddStep(null, true);
														},
														balloons,
														false);
												});
										});
						});
					});
			}
		}

		/// <summary>
		/// 前回中段クエストで止まっていた場合の救済措置
		/// </summary>
		public static IEnumerator Setup()
		{
			if (UserData.GetPlayerData().step == 29)
			{
				QuestAreaConnection con = new QuestAreaConnection();
				con.Connect(true);
				// Polls the connection once per frame with no timeout.
				while (!con.isDone)
				{
					yield return null;
				}
				
				// Saved data changes only on an OK response with an empty error; on failure
				// nothing is written.
				if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
				{
					QuestAreaResponse result = con.GetResponse();
					if (result.area.num == "0")
					{
						SaveData saveData = SaveData.GetInstance();
						saveData.questNowStage = 1;
						saveData.questNowAreaId = 102001;
						saveData.Save();
					}
				}
			}
		}

		public bool GetArenaReleaseFlag()
		{
			// Uses the same step value that Setup checks.
			return (UserData.GetPlayerData().step == 29);
		}
	}
}
