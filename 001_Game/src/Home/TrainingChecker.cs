/*
 * Tracks which player characters are in training and shows a badge once any of them reaches its
 * end time by the server clock. Setup rebuilds the in-training list from characters with a course
 * id above zero, hides the badge and collects the already finished ones. Update then polls every
 * frame until the badge turns on. FinishTraining ends only the first finished character, then
 * calls Setup again so the lists and badge match the new state; callers can repeat it while
 * GetFinishedCount is above zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using Game.Core.Net;
using Base.Util;
using Home;

namespace Home
{
	/// <summary>
	/// トレーニングチェッカー
	/// </summary>
	public class TrainingChecker : MonoBehaviour
	{

		[SerializeField]
		private GameObject badge;

		private List<CharacterData> trainingCharacters = new List<CharacterData>();
		private List<CharacterData> trainingFinishedCharacters = new List<CharacterData>();

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			badge.SetActive(false);
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update()
		{
			Check();
		}

		/// <summary>
		/// Setup this instance.
		/// </summary>
		public void Setup()
		{
			trainingCharacters.Clear();

			foreach (CharacterData character in UserData.GetPlayerData().characterList)
			{
				if (character.trainingCourseId > 0)
				{
					trainingCharacters.Add(character);
				}
			}
			badge.SetActive(false);
			InitTrainingFinishedCharacters();
		}

		/// <summary>
		/// Check this instance.
		/// </summary>
		private void Check()
		{
			// Once shown, the badge stays on and polling stops until Setup hides it again.
			if (badge.activeSelf)
			{
				return;
			}

			DateTime now = ServerDateTime.Now;

			foreach (CharacterData character in trainingCharacters)
			{
				// An end time equal to now counts as finished, matching the <= test used when
				// collecting finished characters.
				if (now < character.trainingEndTime)
				{
					continue;
				}

				badge.SetActive(true);
				break;
			}
		}

		/// <summary>
		/// 終わったトレーニングの個数を返す
		/// </summary>
		public int GetFinishedCount()
		{
			return trainingFinishedCharacters.Count;
		}

		/// <summary>
		/// トレーニングが終わったキャラクターを調べる
		/// </summary>
		private void InitTrainingFinishedCharacters()
		{
			trainingFinishedCharacters.Clear();

			DateTime now = ServerDateTime.Now;

			foreach (CharacterData character in trainingCharacters)
			{
				if (character.trainingEndTime <= now)
				{
					trainingFinishedCharacters.Add(character);
				}
			}

			// Ordering by master id fixes which character FinishTrainingRoutine takes first; for
			// master ids 7 and 3, character 3 is ended first.
			trainingFinishedCharacters.Sort((a, b) => a.master.id.CompareTo(b.master.id));
		}

		/// <summary>
		/// トレーニング終了開始
		/// </summary>
		public IEnumerator FinishTraining()
		{
			if (trainingFinishedCharacters.Count == 0)
			{
				yield break;
			}

			yield return StartCoroutine(FinishTrainingRoutine());
		}
		
		/// <summary>
		/// Finishs the training.
		/// </summary>
		/// <returns>The training.</returns>
		private IEnumerator FinishTrainingRoutine()
		{
			yield return FinishTrainigCharacter(trainingFinishedCharacters[0]);

			// On an error, Setup is skipped, so the lists keep their previous contents.
			if (BaseSystem.GetException() != null)
			{
				yield break;
			}
			// リロードして再度調べる
			Setup();
		}

		/// <summary>
		/// Finishs the traingCharacter.
		/// </summary>
		/// <returns>The training.</returns>
		private IEnumerator FinishTrainigCharacter(CharacterData characterData)
		{
			CampaignResponse campaign = GetCampaignInfo(characterData);
			int param = StringUtil.ToInt(campaign.effect_value);
			yield return Farm.TrainingInfoPane.ConnectEndTraining(characterData, campaign.image_path, param);

			if (BaseSystem.GetException() != null)
			{
				yield break;
			}
		} //FinishTrainigCharacter
        
		/// <summary>
		/// Gets the campaign info.
		/// </summary>
		/// <returns>The campaign info.</returns>
		/// <param name="characterData">Character data.</param>
		private CampaignResponse GetCampaignInfo(CharacterData characterData)
		{
			TrainingCourseMaster trainingCourseMaster = MasterData.GetInstance().trainingCourseMaster[characterData.trainingCourseId];

			// The first campaign with a target id that matches the course's master id wins, even
			// if later campaigns also match.
			foreach (CampaignResponse campaign in characterData.trainingCourse.campaigns)
			{
				foreach (string targetId in campaign.target_ids)
				{

					if (StringUtil.ToInt(targetId) != trainingCourseMaster.id)
					{
						continue;
					}

					return campaign;
				}
			}
			// When no campaign targets the course, a new empty response is returned instead of
			// null.
			return new CampaignResponse();
		}
	}
}
