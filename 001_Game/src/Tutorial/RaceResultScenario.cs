/*
 * After a race, puts a blocking tap guide on the area selection button for three listed stage IDs;
 * disabling the component lifts the block.
 */
using UnityEngine;

namespace Tutorial
{
	/// <summary>
	/// レース結果のチュートリアルシナリオクラス.
	/// </summary>
	public class RaceResultScenario : MonoBehaviour
	{
		[SerializeField]
		private Transform areaSelectionButton = null;

		public void StartScenario()
		{
			if (!GetCanStart())
			{
				return;
			}

			TutorialScreen tutorialScreen = TutorialScreen.Instance;
			// The guide passes null callbacks, so the block stays on until OnDisable clears it.
			tutorialScreen.SetBlock(true);
			tutorialScreen.SetTapGuidance(
				areaSelectionButton,
				new Vector2(243f, 173f),
				MessageWindow.Direction.BottomLeft,
				new Vector2(444f, 366f),
				null,
				null,
				false);
		}

		public bool GetCanStart()
		{
			// Any stage ID not listed here leaves the scenario unstarted.
			switch (UserData.GetRaceData().stageId)
			{
				case 101001:
				case 101002:
				case 101003:
					return true;
				default:
					return false;
			}
		}

		private void OnDisable()
		{
			TutorialScreen.Instance.SetBlock(false);
		}
	}
}
