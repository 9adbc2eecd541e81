using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine.Unity;
using Game;
using Game.Core.Net;
using Game.Sound;
using Game.Util;

/// <summary>
/// レース結果シーン. Runs the result panels in turn (rank, missions, rewards; the follow list after a
/// friend race) and leaves for the quest, event or friend race menu.
/// </summary>
public class RaceResultScene : BaseGameScene
{
	public enum ResultState
	{
		SHOW_RANK,
		SHOW_MISSION,
		SHOW_REWARD,
		END,
		SHOW_FOLLOW_LIST,
	}

	[SerializeField] private RaceResultShowRank showRank;
	[SerializeField] private RaceResultShowMission showMission;
	[SerializeField] private RaceResultShowReward showReward;
	[SerializeField] private RaceResultMemberFollowList memberFollowList;
	[SerializeField] private GameObject touchScreen;
	[SerializeField] private Tutorial.RaceResultScenario raceResultScenario;

	/// <summary>レース後のチームのキャラクター情報</summary>
	public List<CharacterData> oldCharacterList = new List<CharacterData>();
	/// <summary>レース前のチームのキャラクター情報</summary>
	public List<CharacterData> PrevCharaData = new List<CharacterData>();

	private ResultState state;
	private bool isTouched;
	private AssetLoader loader;

	public PlayersResult myData
	{
		get { return RaceResultData.GetData().playersResults.FirstOrDefault(p => p != null && p.isMine); }
	}

	public override IEnumerator LoadAssets()
	{
		yield return base.LoadAssets();

		showRank.gameObject.SetActive(false);
		showMission.gameObject.SetActive(false);
		showReward.gameObject.SetActive(false);
		memberFollowList.gameObject.SetActive(false);
		touchScreen.SetActive(false);
		isTouched = false;

		// The team's exp before the race is kept, then the character list is read again for the exp
		// the race gave.
		TeamData team = PlayerData.GetSelectTeamData();
		PrevCharaData = team.characterList.Select(c => c == null ? null : new CharacterData { id = c.id, characterId = c.characterId, level = c.level, exp = c.exp, master = c.master }).ToList();
		yield return CharacterUtil.GetCharacterList();
		oldCharacterList = team.characterList;

		loader = new AssetLoader();
		foreach (var result in RaceResultData.GetData().playersResults.Where(p => p != null))
		{
			foreach (var id in result.characterIds.Distinct())
			{
				loader.AddUiCharacterRequest(id);
			}
		}
		yield return StartCoroutine(loader.Load());

		SoundPlayer.PlayBgm(SoundConstants.BGM_RESULT);
	}

	public override void OnShow()
	{
		base.OnShow();
		setNextState(null, ResultState.SHOW_RANK);
	}

	/// <summary>
	/// Hides the finished panel and starts the next one; the follow list follows only a friend race.
	/// </summary>
	public void GotoNextState(GameObject current)
	{
		setNextState(current, state == ResultState.SHOW_REWARD ? ResultState.END : state + 1);
	}

	public void setNextState(GameObject current, ResultState next)
	{
		if (current != null)
		{
			current.SetActive(false);
		}
		state = next;
		switch (next)
		{
		case ResultState.SHOW_RANK:
			showRank.gameObject.SetActive(true);
			showRank.Init();
			break;
		case ResultState.SHOW_MISSION:
			showMission.gameObject.SetActive(true);
			showMission.Init();
			break;
		case ResultState.SHOW_REWARD:
			showReward.gameObject.SetActive(true);
			showReward.Init();
			break;
		case ResultState.SHOW_FOLLOW_LIST:
			memberFollowList.gameObject.SetActive(true);
			memberFollowList.Init();
			break;
		default:
			NextScene();
			break;
		}
	}

	/// <summary>
	/// Opens the touch layer on the first call; true once it has been tapped.
	/// </summary>
	public bool AcceptTouchScreen()
	{
		if (isTouched)
		{
			isTouched = false;
			touchScreen.SetActive(false);
			return true;
		}
		// The tutorial's guide points at the last touch layer, the way on to the area selection.
		bool opens = !touchScreen.activeSelf;
		touchScreen.SetActive(true);
		if (opens && state == ResultState.SHOW_REWARD && IsTutorialResult())
		{
			raceResultScenario.StartScenario();
		}
		return false;
	}

	public void OnClickTouchScreen()
	{
		isTouched = touchScreen.activeSelf;
	}

	public void NextFriendRaceMenu()
	{
		ChangeScene(Constants.SCENE_FRIEND_RACE_MENU);
	}

	private void NextScene()
	{
		// As RetryMenu's No button: back to the quest map, or to the event menu the race came from;
		// a tutorial race's result first takes its step, as TutorialScreen.GetReturnPointScene does.
		if (IsTutorialResult())
		{
			Tutorial.TutorialScreen.Instance.AddStep(() => ChangeScene(Constants.SCENE_QUEST));
		}
		else if (UserData.GetRaceData().eventOpenType == RaceData.EventOpenType.NONE)
		{
			ChangeScene(Constants.SCENE_QUEST);
		}
		else
		{
			UserData.GetPlayerData().lastEventAreaId = UserData.GetRaceData().areaId;
			UserData.GetPlayerData().eventOpenType = UserData.GetRaceData().eventOpenType;
			ChangeScene(Constants.SCENE_EVENT_MENU);
		}
	}

	private bool IsTutorialResult()
	{
		int step = UserData.GetPlayerData().step;
		return step == (int)Tutorial.TutorialScreen.Step.Race1Result || step == (int)Tutorial.TutorialScreen.Step.Race2Result
			|| step == (int)Tutorial.TutorialScreen.Step.Race3Result;
	}

	/// <summary>
	/// mm:ss:cc, e.g. 83.456 gives 01:23:46; 0 (no goal) gives the time-up text.
	/// </summary>
	public string ConvertTime(float totalSecond)
	{
		if (totalSecond == 0)
		{
			return "タイムアップ";
		}
		int minute = (int)(totalSecond / 60);
		int second = (int)(totalSecond % 60);
		int hundredth = Mathf.RoundToInt((totalSecond - (int)totalSecond) * 100) % 100;
		return string.Format("{0:00}:{1:00}:{2:00}", minute, second, hundredth);
	}

	public IEnumerator MoveAnimation(Animator animator, string animationName)
	{
		animator.Play(animationName, 0, 0);
		yield return null;
		while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Ends once the crossfade into the new animation is done, not when the animation ends.
	/// </summary>
	public IEnumerator SetSkeletonAnimation(SkeletonGraphic skeleton, string animationName, bool isLoop, bool isClearTracks = false)
	{
		if (isClearTracks)
		{
			skeleton.AnimationState.ClearTracks();
		}
		skeleton.AnimationState.SetAnimation(1, animationName, isLoop);
		while (true)
		{
			var trackEntry = skeleton.AnimationState.GetCurrent(1);
			if (trackEntry.mixDuration <= trackEntry.mixTime)
			{
				break;
			}
			yield return null;
		}
	}
}
