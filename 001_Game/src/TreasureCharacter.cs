/*
 * Runs a home-screen character that carries a treasure box through the HOME_ONLY, START, STAY and
 * GO_HOME states. Setup must run after Start, because it uses the SkeletonGraphic found there to
 * set HOME_ONLY and read animation durations. Update waits in HOME_ONLY until the player's
 * treasure time passes, then plays the start animation, after which STAY shows the button. A tap
 * plays the go-home animation under a UI lock, then requests the treasure, stores the next
 * treasure time and opens a reward dialog whose close returns to HOME_ONLY.
 */
using System;
using System.Collections;
using UnityEngine;
using Spine.Unity;
using Base.Ui;
using Game.Core.Net;

/// <summary>
/// ホームシーン：宝箱持ちキャラ
/// </summary>
public class TreasureCharacter : MonoBehaviour
{
	private HomeScene	homeScene;
	private GameObject	button;

	SkeletonGraphic		characterAnimation;

	/// <summary>
	/// Values also index ANIMATION_NAMES, so both must keep the same order.
	/// </summary>
	enum STATE
	{
		GO_HOME,
		HOME_ONLY,
		START,
		STAY,
	}

	STATE				state;

	static readonly string[] ANIMATION_NAMES =
	{
		"gohome",
		"homeonly",
		"start",
		"stay",
	};

	/// <summary>
	/// Durations in seconds of the start and go-home animations, set by Setup.
	/// </summary>
	float startTime;
	float goHomeTime;

	// Use this for initialization
	void Start()
	{
		characterAnimation = this.GetComponent<SkeletonGraphic>();
	}

	// Update is called once per frame
	void Update()
	{
		CheckTreasure();
	}

	public void Setup(HomeScene homeScene, GameObject button)
	{
		this.homeScene = homeScene;
		this.button = button;

		SetState(STATE.HOME_ONLY);

		// 各アニメーションの長さを取得
		startTime = characterAnimation.AnimationState.Data.SkeletonData.FindAnimation(ANIMATION_NAMES[(int)STATE.START]).Duration;
		goHomeTime = characterAnimation.AnimationState.Data.SkeletonData.FindAnimation(ANIMATION_NAMES[(int)STATE.GO_HOME]).Duration ;
	}

	void SetState(STATE state)
	{
		this.state = state;
		// Coroutines cannot start on an inactive object, so there the state is stored without
		// playing the animation.
		if (this.gameObject.activeInHierarchy)
		{
			StartCoroutine(SetAnimation(state));
		}
	}

	// 宝箱チェック
	void CheckTreasure()
	{
		// Only HOME_ONLY polls; the other states move on through their animation, a tap or the
		// reward dialog.
		if (state != STATE.HOME_ONLY)
		{
			return;
		}

		if (UserData.GetPlayerData().treasureTime is DateTime time && ServerDateTime.Now >= time)
		{
			SetState(STATE.START);
		}
	}

	public void OnClickTreasure()
	{
		if (state != STATE.STAY) { return; }
		SetState(STATE.GO_HOME);
		StartCoroutine(Analytics.TrackEvent(Analytics.HOME, "1", 1));
	}

	[System.Obsolete]
	public void SetTreasure(int rank)
	{
	}

	IEnumerator SetAnimation(STATE state)
	{
		switch(state)
		{
		case STATE.START:
			characterAnimation.AnimationState.ClearTracks();
			characterAnimation.AnimationState.SetAnimation(0, ANIMATION_NAMES[(int)STATE.START], false);
			// The looping stay animation is queued after start; the state becomes STAY and the
			// button appears only after startTime has passed.
			characterAnimation.AnimationState.AddAnimation(0, ANIMATION_NAMES[(int)STATE.STAY], true, 0.0f);
			yield return new WaitForSeconds(startTime);
			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_HOME_ALERT01);
			this.state = STATE.STAY;
			button.SetActive(true);
			break;
		case STATE.GO_HOME:
			button.SetActive(false);
			// The lock is released when the using block ends, before the treasure request starts.
			using (new UiLocker())
			{
				Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_HOME_TRIGER01);
				characterAnimation.AnimationState.ClearTracks();
				characterAnimation.AnimationState.SetAnimation(0, ANIMATION_NAMES[(int)STATE.GO_HOME], false);
				// The second sound plays 0.5 s before the go-home animation ends; a 2.0 s
				// animation plays it at 1.5 s.
				yield return new WaitForSeconds(goHomeTime - 0.5f);
				Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_HOME_TRIGER02);
				yield return new WaitForSeconds(0.5f);
				characterAnimation.AnimationState.ClearTracks();
				characterAnimation.AnimationState.SetAnimation(0, ANIMATION_NAMES[(int)STATE.HOME_ONLY], true);
			}
			GetTreasure();
			break;
		default:
			// Covers HOME_ONLY and STAY: the button shows only in STAY, and the animation for the
			// state loops.
			button.SetActive(state == STATE.STAY);
			characterAnimation.AnimationState.SetAnimation(0, ANIMATION_NAMES[(int)state], true);
			break;
		}
	}

	void OpenTreasureDialog(int id, PresentCharacterData character, int num)
	{
		if (character == null)
		{
			return;
		}

		var _name = string.Format("[☆{0}] {1}　ｘ{2}", character.reality, character.name, Base.Util.StringUtil.ToWide(num.ToString()));

		homeScene.OpenCharacterBonusDialog(id, _name, o =>
		{
			// Setting the field directly skips SetAnimation, because GO_HOME already left the
			// home-only animation looping.
			state = STATE.HOME_ONLY;
		});
	}

	void OpenTreasureDialog(int id, string name, int num)
	{
		homeScene.OpenItemBonusDialog(id, name, num, o =>
		{
			state = STATE.HOME_ONLY;
		});
	}

	void GetTreasure()
	{
		StartCoroutine( ConnectGetTreasure() );
	}

	IEnumerator ConnectGetTreasure()
	{
		var con = new HomeTreasureChickConnection();
		con.Connect(true);
		while (!con.isDone)
		{
			yield return null;
		}
		if (string.IsNullOrEmpty(con.error) == false || con.responseCode != HttpStatus.OK)
		{
			if (BaseSystem.GetException() == null)
			{
				BaseSystem.SetException(new System.Exception(con.error));
			}
		}
		else
		{
			var response = con.GetResponse();
			if(response.characters == null && response.items == null)
			{
				yield break;
			}
			if (response.treasure_chick == null)
			{
				yield break;
			}

			// The next treasure time is stored before the dialog opens, so CheckTreasure uses it
			// once the state returns to HOME_ONLY.
			UserData.GetPlayerData().treasureTime = ServerDateTime.ToDateTime(response.treasure_chick_on);

			var reward = response.treasure_chick;
			var dataId = reward.data_id;
			// data_kind "1" selects an item and "2" a character, each looked up by data_id in the
			// matching response collection.
			if (reward.data_kind == "1")
			{
				var item = response.items[dataId];
				if (item != null)
				{
					OpenTreasureDialog(Base.Util.StringUtil.ToInt(dataId), item.name, Base.Util.StringUtil.ToInt(reward.data_num));
				}
			}
			else if (reward.data_kind == "2")
			{
				var character = response.characters[dataId];
				OpenTreasureDialog(Base.Util.StringUtil.ToInt(dataId), character, Base.Util.StringUtil.ToInt(reward.data_num));
			}
		}

		BaseSystem.HandlingException();
	}
}
