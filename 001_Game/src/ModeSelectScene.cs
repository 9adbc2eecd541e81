/*
 * Mode selection scene. Single play and both server and client go to character select, and single
 * play also saves data. Multi reveals the team match test controls, which Start hides. The rating
 * slider writes its value, or a no-limit label at maximum, into the range text.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Sound;

public class ModeSelectScene : BaseMenuScene {

	[SerializeField]
	private GameObject teamMatchTestObjects;

	[SerializeField]
	private GameObject teamIdField;

	[SerializeField]
	private GameObject ratingField;

	[SerializeField]
	private Slider ratingSlider;

	[SerializeField]
	private Text teamMatchDebugText;

	[SerializeField]
	private Text ratingRangeText;

	
	void Start () {
		teamMatchTestObjects.SetActive(false);
	}

	void OnEnable() {
		// The main BGM starts each time the scene is enabled.
		Game.Sound.SoundPlayer.PlayBgm(SoundConstants.BGM_MAIN);
	}
	
	void Update () {

	}

	public override void OnShow () {
	}

	public void OnClickSingle() {
		Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
		ChangeScene("CharacterSelect");
		// Save runs after the scene change is requested.
		SaveData.GetInstance().Save();
	}

	public void OnClickMulti() {
		Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
		teamMatchTestObjects.SetActive(true);
	}
	
	public void OnClickServer() {
		Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
		ChangeScene("CharacterSelect");
	}

	public void OnClickClient() {
		Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
		ChangeScene("CharacterSelect");
	}

	public void OnEndEditTeamId() {

	}

	public void OnClickTeamMatchButton() {
	}

	public void OnClickLeaveButton() {
	}

	public void OnEndEditRating() {
		int rating;
		// A non-numeric entry falls back to 0.
		bool success = int.TryParse(ratingField.GetComponent<InputField>().text, out rating);
		if (!success) {
			rating = 0;
		}
	}

	public void OnChangeRateSlider() {
		// The cast truncates toward zero, so 12.9 becomes 12.
		int rating = (int)ratingSlider.value;
		// Only the exact maximum shows the 無制限 label; for example, with a maximum of 100, a value
		// of 100 shows the label and 99 shows "99".
		if (rating == ratingSlider.maxValue) {
			ratingRangeText.text = "無制限";
		} else {
			ratingRangeText.text = "" + rating;
		}
	}
}
