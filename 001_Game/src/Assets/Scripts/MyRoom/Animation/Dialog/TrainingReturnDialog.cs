/*
 * Offers to end a character's training early in exchange for diamonds. Setup formats the cached
 * message with the course name, and from then on Update recalculates the diamond cost every frame,
 * closing the dialog once the training end time has passed. Result code 1 sends a force-end
 * request. On success it stores the character and opens the finish dialog with the exp from before
 * the request. A 400 error for a diamond shortage shows an error message, and any other failure
 * records a generic exception.
 */
namespace Farm
{
	using Base.Ui;
	using Game;
	using Game.Core;
	using Game.Core.Net;
	using Game.Util;
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;

	public class TrainingReturnDialog : YesNoDialog
	{
		[SerializeField]
		private FarmScene farmScene;

		[SerializeField]
		private DialogManager dialogManager;

		[SerializeField]
		private Text diamondNumText;

		private CharacterData characterData;

		private TrainingCourseMaster master;

		private string messageFormat;

		/// <summary>
		/// Update does nothing until Setup sets this, and nothing shown here resets it.
		/// </summary>
		private bool setupd;

		private int campaignParam;

		private string imagePath;

		private void Start()
		{
		}

		private void Update()
		{
			if (!setupd)
			{
				return;
			}
			UpdateFinishTime();
		}

		public void Setup(string imagePath, TrainingCourseMaster master, CharacterData data, int campaignParam = 0)
		{
			characterData = data;
			this.master = master;
			this.campaignParam = campaignParam;
			this.imagePath = imagePath;
			// The template is taken from the label's original text the first time, so later calls
			// format the template rather than text that was already formatted.
			if (string.IsNullOrEmpty(messageFormat))
			{
				messageFormat = message.text;
			}
			message.text = string.Format(messageFormat, master.name);
			diamondNumText.text = string.Empty;
			gameObject.SetActive(true);
			setupd = true;
			onClose = (error) =>
			{
				dialogManager.Close();
				if (error == 1)
				{
					StartReturn();
				}
			};
		}

		private void UpdateFinishTime()
		{
			DateTime now = ServerDateTime.Now;
			// The dialog closes by itself once the server time reaches the training end time.
			if (characterData.trainingEndTime <= now)
			{
				dialogManager.Close();
				return;
			}
			int returnDiamond = CharacterUtil.GetReturnDiamond(master, characterData.trainingEndTime); //目標（修行時間の経過時間で計算）
			long diamond = UserData.GetPlayerData().diamond; // 所有数
			bool isLack = (diamond < returnDiamond);
			// If the player has too few diamonds, the owned count is shown in red instead of the
			// cost. For example, with a cost of 30 and 12 owned, it shows a red "12".
			this.diamondNumText.text = isLack ? "<color=\"red\">" + diamond + "</color>" : returnDiamond.ToString();
		}

		private void StartReturn()
		{
			farmScene.StartCoroutine(ConnectStartReturn());
		}

		private IEnumerator ConnectStartReturn()
		{
			// The exp is read before the request and passed on as prevExp, so the finish dialog
			// can show the gain.
			int prevExp = PlayerData.GetCharacterData(this.characterData.id).exp;
			var con = new TrainingForceendConnection(characterData.id.ToString());
			con.Connect(true);
			while (!con.isDone)
			{
				yield return null;
			}
			if (string.IsNullOrEmpty(con.error) && (con.responseCode == HttpStatus.OK))
			{
				var response = con.GetResponse();
				UserData.GetPlayerData().SetCharacterResponse(response.character);
				// The character is read again after SetCharacterResponse so that the finish dialog
				// gets the updated data.
				var c = PlayerData.GetCharacterData(this.characterData.id);
				dialogManager.OpenTrainingFinishDialog(this.imagePath, prevExp, c, master, response.training_result, campaignParam);
				farmScene.Refresh();
			}
			else if (con.responseCode == HttpStatus.BAD_REQUEST && con.error == TrainingForceendConnection.ERROR_SHORTAGE_DIAMOND)
			{
				dialogManager.OpenErrorMessage(ErrorMessage.Title.TRAINING_RETURN, ErrorMessage.ERROR_DIAMOND);
				// yield break skips HandlingException, so this error is reported only through the
				// error dialog.
				yield break;
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
			}
			BaseSystem.HandlingException();
		}
	}
}
