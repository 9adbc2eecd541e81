/*
 * Asks whether a character should start a training course, and if the dialog closes with result
 * code 1, sends a training-start request from a coroutine run on farmScene. On success it stores
 * the returned character and plays an exp animation if the player's exp rose. It then opens the
 * rank-up dialog followed by the training start dialog, or the start dialog alone, and refreshes
 * the farm. On failure it makes sure an exception is recorded before passing it to BaseSystem.
 * Setup must run first, because the close callback relies on the fields it sets.
 */
namespace Farm
{
	using Base.Ui;
	using Base.Util;
	using Common.Ui;
	using Game;
	using Game.Core.Data;
	using Game.Core.Net;
	using Game.Sound;
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;

	public class TrainingConfirmDialog : YesNoDialog
	{
		[SerializeField]
		private FarmScene farmScene;

		[SerializeField]
		private DialogManager dialogManager;

		private CharacterData characterData;

		private TrainingCourseMaster course;

		[SerializeField]
		private GameObject[] titles = new GameObject[3];

		[SerializeField]
		private Text[] titleTexts = new Text[3];

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Setup(CharacterData data, TrainingCourseMaster course)
		{
			characterData = data;
			this.course = course;
			gameObject.SetActive(true);
			// The course kind picks one of three title slots, wrapping every three kinds: kind 1
			// uses slot 0, kind 3 uses slot 2, and kind 4 uses slot 0 again.
			titleTexts[((int)course.kind - 1) % 3].text = course.name;
			for (int i = 0; i < titles.Length; i++)
			{
				titles[i].SetActive(i == (((int)course.kind - 1) % 3));
			}
			// Each Setup replaces the close callback. A result code of 1 closes the dialog and
			// starts training; any other code only closes it.
			onClose = (error) =>
			{
				dialogManager.Close();
				if (error == 1)
				{
					StartTraining();
				}
			};
		}

		private void StartTraining()
		{
			// The coroutine is hosted on farmScene, so it is not tied to this dialog's GameObject.
			farmScene.StartCoroutine(ConnectStartTraining());
		}

		private IEnumerator ConnectStartTraining()
		{
			// The player's exp is taken before the request so it can be compared after the
			// response is applied.
			int prevExp = UserData.GetPlayerData().exp;
			var con = new TrainingStartConnection(characterData.id.ToString(), course.id.ToString());
			con.Connect(true);
			// The connection is polled once per frame until it completes.
			while (!con.isDone)
			{
				yield return null;
			}
			if (string.IsNullOrEmpty(con.error) && (con.responseCode == HttpStatus.OK))
			{
				farmScene.FarmScenario.CompleteTrainingStart();
				var response = con.GetResponse();
				UserData.GetPlayerData().SetCharacterResponse(response.character);
				// This comparison only works because SetCharacterResponse has already updated the
				// player data above.
				if (UserData.GetPlayerData().exp > prevExp)
				{
					// The UI lock stays held until the exp animation finishes, and it is released
					// when the using block ends.
					using (new UiLocker()) // 排他処理
					{
						SoundPlayer.PlaySe(SoundConstants.SE_FARM_EX01);
						yield return farmScene.StartCoroutine(CommonMenuScene.PlayExpAcquisitionAnimation());
					}
				}
				if (response.rankup != null)
				{
					// int.Parse throws if new_rank is not a plain integer string.
					var newRank = int.Parse(response.rankup.new_rank);
					Analytics.RankUpTrackEvent(newRank);
					Analytics.SetTapjoyCohortVariable(Analytics.PLAYER_RANK, response.rankup.new_rank);

					// The training start dialog opens only from the rank-up dialog's callback, so
					// the two dialogs appear one after the other.
					dialogManager.OpenRankupDialog(response, () =>
												{
													dialogManager.OpenTrainingStartDialog(characterData);
												});
				}
				else
				{
					dialogManager.OpenTrainingStartDialog(characterData);
				}
				farmScene.Refresh();
			}
			else if (BaseSystem.GetException() == null)
			{
				BaseSystem.SetException(new Exception());
			}
			// This runs on success as well as failure.
			BaseSystem.HandlingException();
		}
	}
}
