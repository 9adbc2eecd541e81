/*
 * Announces that a character has started training. Setup formats the cached message with the
 * character's name, shows the dialog and sends an analytics event labelled with the course id.
 * Result code 1 runs OnClickOk, which closes the dialog, refreshes the info pane and plays a stamp
 * sound 0.2 seconds later.
 */
namespace Farm
{
	using Game;
	using Game.Core.Net;
	using Game.Sound;
	using UnityEngine;

	public class TrainingStartDialog : MessageBox
	{
		[SerializeField]
		private TrainingInfoPane trainingInfoPane;

		[SerializeField]
		private DialogManager dialogManager;

		private CharacterData characterData;

		private string messageFormat;

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Setup(CharacterData data)
		{
			characterData = data;
			// The original label text is kept as the template, so repeated Setups do not format
			// text twice.
			if (string.IsNullOrEmpty(messageFormat))
			{
				messageFormat = message.text;
			}
			message.text = string.Format(messageFormat, characterData.name);
			gameObject.SetActive(true);

			var label = characterData.trainingCourseId.ToString();
			StartCoroutine(Analytics.TrackEvent(Analytics.FARM_TRAINING, label, 1));

			onClose = (res) =>
			{
				if (res == 1)
				{
					OnClickOk();
				}
			};
		}

		public void OnClickOk()
		{
			dialogManager.Close();
			trainingInfoPane.Refresh();
			// Any pending Stamp call is cancelled first, so repeated clicks play the sound only
			// once.
			CancelInvoke();
			Invoke("Stamp", 0.2f);
		}

		private void Stamp()
		{
			SoundPlayer.PlaySe(SoundConstants.SE_FARM_STAMP);
		}
	}
}
