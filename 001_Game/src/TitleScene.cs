/*
 * Title scene that first shows the caution screen and, when asked, swaps it for the title screen
 * under a short black fade.
 */
using System.Collections;
using Game.Core.Net;
using UnityEngine;

public class TitleScene : BaseGameScene
{
	private static readonly float FADE_TIME = 0.1f;

	[SerializeField]
	private Title.CautionScreen cautionScreen;

	[SerializeField]
	private Title.TitleScreen titleScreen;

	private void Start()
	{
		this.cautionScreen.Init();
	}

	public override void OnShow()
	{
		base.OnShow();
		this.cautionScreen.OnShow();
		PlayerData playerData = UserData.GetPlayerData();
		// For a player at step 1, the player rank, arena rank and saved play total are sent as
		// analytics cohort values, with total charge set to "0".
		if (playerData.step == 1)
		{
			Analytics.SetTapjoyCohortVariable(Analytics.PLAYER_RANK, playerData.rank.ToString());
			Analytics.SetTapjoyCohortVariable(Analytics.ARENA_RANK, playerData.arenaRank.ToString());
			string value = SaveData.GetInstance().totalPlayCM.ToString();
			Analytics.SetTapjoyCohortVariable(Analytics.TOTAL_PLAY_CM, value);
			Analytics.SetTapjoyCohortVariable(Analytics.TOTAL_CHARGE, "0");
		}
	}

	public override void Dispose()
	{
		base.Dispose();
		IAPManager.Dispose();
	}

	public bool GetIsActivate()
	{
		return SceneController.GetActiveBaseScene() == this;
	}

	public void ChangeTitle()
	{
		this.StartCoroutine(this.ChangeTitleRoutine());
	}

	public void EnabledTouch()
	{
		this.titleScreen.EnabledTouch();
	}

	private IEnumerator ChangeTitleRoutine()
	{
		// Fades to black over 0.1 s, swaps the screens while hidden, fades back, and only then
		// calls titleScreen.OnShow.
		yield return base.StartCoroutine(CommonScene.Fade(Color.black, 0f, 1f, TitleScene.FADE_TIME));
		this.cautionScreen.OnHide();
		this.titleScreen.Init();
		yield return base.StartCoroutine(CommonScene.Fade(Color.black, 1f, 0f, TitleScene.FADE_TIME));
		this.titleScreen.OnShow();
		yield break;
	}
}
