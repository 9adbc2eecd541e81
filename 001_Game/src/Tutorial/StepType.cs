/*
 * Tutorial step values copied one by one from TutorialScreen.Step, so casting between the two
 * enums keeps the same step.
 */
namespace Game
{
	/// <summary>
	/// チュートリアルのステップ (PlayerData.step と比べる値; TutorialScreen.Step の段階)
	/// </summary>
	public enum StepType
	{
		S3_1 = Tutorial.TutorialScreen.Step.Race3Start,
		S4_1 = Tutorial.TutorialScreen.Step.Race3End,
		S5_2 = Tutorial.TutorialScreen.Step.AreaClearPopup,
		S5_3 = Tutorial.TutorialScreen.Step.AreaSelectionScreen,
		S6_1 = Tutorial.TutorialScreen.Step.HomeFarmIndependentTray,
		S6_2 = Tutorial.TutorialScreen.Step.AutonomousTray,
	}
}
