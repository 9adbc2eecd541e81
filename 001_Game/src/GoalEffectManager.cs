/*
 * Shows the finish animation and the result panels when a race ends, and waits for the player to
 * tap before moving on. Init builds one hidden panel per player and deactivates the object.
 * ShowEffect starts the animations and runs ViewResult. In single play, ViewResult reveals panels
 * as players reach the goal until a time limit. In multiplayer, it waits on Photon room
 * properties. Both end with a forced SetStatsInfo call that fills every remaining panel.
 * nextStatsRank is the state shared across SetStatsInfo calls. Taps are read only after
 * enableTouchScreen is set, and each tap or back press calls OnClickResultNext once.
 */
using Base.Ui;
using Game.Sound;
using Race.Result;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゴール演出制御クラス
/// </summary>
public class GoalEffectManager : MonoBehaviour, IEscapeHandler {

	/// <summary>
	/// レースコントローラ
	/// </summary>
	[SerializeField] RaceController raceController;

	/// <summary>
	/// 背景イメージ
	/// </summary>
	[SerializeField] Image bgImage;

	/// <summary>
	/// 全画面ボタン
	/// </summary>
	[SerializeField] Button screenButton;

	/// <summary>
	/// ゴールタイトルアイメーション
	/// </summary>
	[SerializeField] SkeletonGraphic finishAnimation;

	/// <summary>
	/// ゴール順位アニメーション
	/// </summary>
	[SerializeField] SkeletonGraphic rankAnimation;

	/// <summary>
	/// 画面下部track上部FINISH表側アニメ
	/// </summary>
	[SerializeField] Animator finishSpriteAnimator;

	/// <summary>
	/// リザルト情報プレハブ
	/// </summary>
	[SerializeField] Stats stats;

	/// <summary>
	/// リザルト情報トランスフォーム
	/// </summary>
	[SerializeField] RectTransform[] statsRoot;

	/// <summary>
	/// 次リザルトボタン押下可能イメージ
	/// </summary>
	[SerializeField] Image touchScreen;

	/// <summary>
	/// リザルト情報トランスフォーム
	/// </summary>
	[SerializeField] RectTransform statsRootParent;

	/// <summary>
	/// 待機テキスト
	/// </summary>
	[SerializeField] Text waitText;

	/// <summary>
	/// 自動遷移用カウントダウン表示
	/// </summary>
	[SerializeField] Text countText;

	/// <summary>
	/// 待機メッセージ表示
	/// </summary>
	[SerializeField] Text arenaCountText;

	/// <summary>
	/// リザルトリスト
	/// </summary>
	List<Stats> statsList = new List<Stats>();

	/// <summary>
	/// ゴール演出表示後、何秒後に結果演出を表示するか[sec]
	/// </summary>
	const float effectShowDelay = 1.0f;

	/// <summary>
	/// 次に表示するリザルト順位
	/// </summary>
	int nextStatsRank = 0;

	/// <summary>
	/// 次リザルトボタンが表示されているか
	/// </summary>
	[System.NonSerialized]
	public bool isShowNextButton = false;

	/// <summary>
	/// タッチスクリーンがおしこまれたかどうか
	/// </summary>
	private bool enableTouchScreen;

	/// <summary>
	/// 待機開始時間
	/// </summary>
	private float waitTextStartTime;

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init()
	{
		// Resets every visible part to its state before the finish. The two animations are scaled
		// to 0 until StartFinishAnimation scales them back up.
		isShowNextButton = false;
		enableTouchScreen = false;
		waitText.gameObject.SetActive(false);
		countText.gameObject.SetActive(false);
		arenaCountText.gameObject.SetActive(false);
		screenButton.gameObject.SetActive(false);
		screenButton.interactable = false;
		SetScale(rankAnimation.transform, 0.0f);
		SetScale(finishAnimation.transform, 0.0f);
		touchScreen.gameObject.SetActive(false);

		// Panels from an earlier race are only hidden, not destroyed, before the list is rebuilt.
		statsList.ForEach(s => s.gameObject.SetActive(false));
		statsList.Clear();

		bgImage.enabled = false;

		nextStatsRank = 0;

		List<Player> playerList = raceController.GetPlayers();
		// Creates one panel for each player, placed under statsRoot[i], so statsRoot needs at
		// least as many entries as there are players. statsList keeps the same order as the player
		// list.
		for (int i = 0; i < playerList.Count; ++i)
		{
			GameObject panelObject = Instantiate(stats.gameObject);
			panelObject.transform.SetParent(statsRoot[i]);
			panelObject.transform.localPosition = Vector3.zero;
			panelObject.transform.localScale = Vector3.one;
			Stats panel = panelObject.GetComponent<Stats>();

			//それぞれのポジションパネルを初期化する
			panel.Init();

			//displayStatsListの順番を狂わさず記録する
			statsList.Add(panel);

			panelObject.SetActive(false);
		}

		// The object stays inactive until ShowEffect activates it.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// フレーム処理
	/// </summary>
	private void Update()
	{
		if (enableTouchScreen)
		{
			// Reacts to the end of the first touch, or to a mouse button release when there is no
			// touch. The flag is cleared so that only one advance happens.
			if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				if (touch.phase == TouchPhase.Ended)
				{
					raceController.OnClickResultNext();
					enableTouchScreen = false;
				}
			}
			else if (Input.GetMouseButtonUp(0))
			{
				raceController.OnClickResultNext();
				enableTouchScreen = false;
			}
		}
		
		// Refreshes the animated wait message while it is shown.
		if (arenaCountText.gameObject.activeInHierarchy)
		{
			UpdateWaitText(Time.time - waitTextStartTime);
		}
	}

	/// <summary>
	/// ゴール演出
	/// </summary>
	/// <returns>The effect.</returns>
	public IEnumerator ShowEffect()
	{
		gameObject.SetActive(true);
		rankAnimation.AnimationState.ClearTracks();
		rankAnimation.AnimationState.SetAnimation(1, "ui_finish", false);
		// When the one-shot "ui_finish" completes, track 1 switches to the looping "roop".
		rankAnimation.AnimationState.Complete += delegate (TrackEntry trackEntry) {
			rankAnimation.AnimationState.SetAnimation(1, "roop", true);
		};
		yield return this.ViewResult();
	}

	/// <summary>
	/// 結果表示演出
	/// </summary>
	private IEnumerator ViewResult()
	{
		// マルチ対戦時に待機メッセージ表示のためself表示をオフ
		if (UserData.GetRaceData().IsMulti())
		{
			raceController.SetJudgeText(true);
		}
		screenButton.gameObject.SetActive(true);
		StartCoroutine(StartFinishAnimation());
		StartCoroutine(HideOneFrame(rankAnimation.transform));
		// The last-placed player gets no delay. For example, with 4 players a rank of 4 waits 0
		// seconds and any other rank waits 1 second.
		float waitLength = raceController.GetMyPlayer().rank == raceController.GetPlayers().Count ? 0.0f : effectShowDelay;
		yield return new WaitForSeconds(waitLength);

		raceController.GetMyPlayer().StopCheerSe();

		finishSpriteAnimator.SetTrigger("Slide");

		// Waits frame by frame until the slide animation has moved the finish sprite up to a local
		// y of 10.
		while (finishSpriteAnimator.transform.localPosition.y < 10.0f)
		{
			yield return null;
		}

		//画面を黒く覆う
		bgImage.enabled = true;

		waitTextStartTime = Time.time;

		statsRootParent.gameObject.SetActive(true);

		int[] goalSe = { SoundConstants.SE_RACE_LAST_GOAL_1, SoundConstants.SE_RACE_LAST_GOAL_2, SoundConstants.SE_RACE_LAST_GOAL_3, SoundConstants.SE_RACE_LAST_GOAL_4 };
		// Ranks 1 to 4 map to indices 0 to 3, so rank 1 plays SE_RACE_LAST_GOAL_1.
		SoundPlayer.PlaySe(goalSe[raceController.GetMyPlayer().rank - 1]);

		//演出には結構時間を使います。
		float effectShowLength = SettingMaster.Get<float>("AFTER_FINISH_WAIT_TIME");
		RaceData raceData = UserData.GetRaceData();
		if (UserData.GetRaceData().type == GameController.NetworkType.SINGLE)
		{
			// Each frame, shows panels for players who have just reached the goal. The loop stops
			// once the wait time has passed, all ranks are shown, or race time goes past the
			// limit. For example, a 10-second wait with 3.4 seconds elapsed passes (int)6.6 = 6,
			// and 7 is shown.
			while (Time.time - waitTextStartTime < effectShowLength && nextStatsRank < Game.Constants.MAX_PLAYER && (raceController.GetRaceTime() <= raceController.GetLimitTime()))
			{
				SetStatsInfo();
				yield return null;
				UpdateCountText((int)(effectShowLength - (Time.time - waitTextStartTime)));
			}
			countText.gameObject.SetActive(false);
		}
		else
		{
			//シングルは規定秒後に次ボタン押下可能となるが、マルチは全プレイヤーが規定秒経過するまで次ボタン押下不可
			statsRootParent.gameObject.SetActive(false);
			waitText.gameObject.SetActive(true);
		}

		// マルチ時の待機メッセージ表示
		if (raceData.IsMulti())
		{
			if (!raceData.IsFriendChickenBattle())
			{
				arenaCountText.gameObject.SetActive(true);
			}
			// Waits until every player has a goal time or sub-goal time in the room, or until the
			// number of ended slots reaches the number of connected Photon players.
			while (GetGoalPlayerCount() < raceController.GetPlayers().Count && GetEndPlayerCount() < PhotonNetwork.playerList.Length)
			{
				yield return null;
			}

			if (raceData.IsFriendChickenBattle())
			{
				raceController.setResultChiklenInfo();
				StartCoroutine(raceController.ConnectFinishFriend());
			}
			
			// In arena mode the wait message stays up and panels stay hidden until
			// EnableTouchScreen is called.
			if (!raceData.IsArena())
			{
				arenaCountText.gameObject.SetActive(false);
				waitText.gameObject.SetActive(false);
				statsRootParent.gameObject.SetActive(true);
			}
		}

		// The forced call fills every remaining panel, whether or not that player has reached the
		// goal.
		SetStatsInfo(true);

		if (!raceData.IsArena())
		{
			// マルチ対戦時、待機メッセージ非表示
			raceController.SetJudgeText(false);
		}

		for (int i = 0; i < raceController.GetPlayers().Count; ++i)
		{
			Player player = raceController.GetPlayers()[i];

			if (!player.isGoaled)
			{
				// Players who did not reach the goal are recorded without result data, with rank 0
				// in arena mode. Their coroutines are then stopped and they are set to the
				// pre-spin animation.
				int rank = UserData.GetRaceData().IsArena() ? 0 : player.rank;
				// ゴールしてないプレイヤーのデータはリザルトには送らないが、順位だけはメインメニューの全国ランキングに送りたい
				RaceResultData.SetData(player.IsMine(), player.GetIndex() + 1, player.multiName, player.racerList.Select(r => r.info.characterId).ToArray(), player.leaderIndex, rank, null, !raceController.IsRankSet);

				player.StopAllCoroutines();
				player.isSpin = true;
				player.GetActiveRacer().SetAnimation(Character.AnimationType.SPIN_BEFORE, null);
			}
		}

		if (!raceData.IsArena())
		{
			EnableTouchScreen();
		}

		SoundPlayer.playBgmFadeIn(SoundConstants.BGM_RESULT, 1.5f, 2f);
	}

	/// <summary>
	/// タッチを有効にする
	/// </summary>
	public void EnableTouchScreen()
	{
		statsRootParent.gameObject.SetActive(true);

		//全角生き残ってるアリーナなら、タッチで終われるようにする
		if (UserData.GetRaceData().IsArena())
		{
			// Arena panels are switched on only here, because SetStatsInfo does not activate them
			// in arena mode.
			for (int i = 0; i < statsList.Count; ++i)
			{
				statsList[i].gameObject.SetActive(true);
			}
		}
		arenaCountText.gameObject.SetActive(false);
		waitText.gameObject.SetActive(false);
		isShowNextButton = true;
		touchScreen.gameObject.SetActive(true);
		screenButton.interactable = true;
		enableTouchScreen = true;
	}

	/// <summary>
	/// ゴールしているプレイヤーの人数を取得する
	/// </summary>
	/// <returns>The goal player count.</returns>
	private int GetGoalPlayerCount()
	{
		int count = 0;
		// Counts slots 1 to MAX_PLAYER whose goal time or sub-goal time is below float.MaxValue,
		// which marks a slot with no time. The count is 0 when there is no room.
		for (int i = 1; i <= Game.Constants.MAX_PLAYER; ++i)
		{
			if (PhotonNetwork.room != null)
			{
				if ((float)(PhotonNetwork.room.CustomProperties["goalTime" + i]) < float.MaxValue)
				{
					count++;
				}
				else if ((float)PhotonNetwork.room.CustomProperties["subGoalTime" + i] < float.MaxValue)
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// 終了したプレイヤーの人数を取得する
	/// </summary>
	/// <returns>The end player count.</returns>
	private int GetEndPlayerCount()
	{
		int count = 0;
		for (var i=1; i <= Game.Constants.MAX_PLAYER; ++i) {
			// A slot counts only when its endPlayer flag is 1 and a connected player still has
			// that playerNum, so slots of players who have left are not counted.
			if (PhotonNetwork.room != null && (int)(PhotonNetwork.room.CustomProperties["endPlayer" + i]) == 1 && PhotonNetwork.playerList.Any (p => (int)(p.CustomProperties ["playerNum"]) == i)) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// 次のフレームに動かす
	/// </summary>
	/// <param name="trans"></param>
	/// <returns></returns>
	private IEnumerator HideOneFrame(Transform trans)
	{
		// Keeps the transform 2000 units off-screen for the frame after a new animation is set,
		// then moves it back.
		trans.Translate(Vector3.up * 2000);
		yield return null;
		trans.Translate(Vector3.down * 2000);
	}

	/// <summary>
	/// ゴール演出アニメーション開始
	/// </summary>
	/// <returns></returns>
	private IEnumerator StartFinishAnimation()
	{
		// Reads the length of the one-shot animation so that the loop can start once it has
		// finished.
		float duration = finishAnimation.AnimationState.Data.SkeletonData.FindAnimation("ui_finish_confetti_start").Duration;
		finishAnimation.AnimationState.ClearTracks();
		finishAnimation.AnimationState.SetAnimation(1, "ui_finish_confetti_start", false);
		yield return StartCoroutine(HideOneFrame(finishAnimation.transform));
		yield return null;
		// Scales both animations back to 1 only after the one-frame hide and one more frame.
		SetScale(rankAnimation.transform, 1.0f);
		SetScale(finishAnimation.transform, 1.0f);
		yield return new WaitForSeconds(duration);
		finishAnimation.AnimationState.ClearTrack(1);
		finishAnimation.AnimationState.SetAnimation(1, "ui_finish_confetti_roop", true);
	}

	/// <summary>
	/// 拡大率を設定する
	/// </summary>
	/// <param name="transform"></param>
	/// <param name="size"></param>
	private void SetScale(Transform transform, float size)
	{
		// Sets all three axes to the same size.
		Vector3 scale = transform.transform.localScale;
		scale.x = size;
		scale.y = size;
		scale.z = size;

		transform.transform.localScale = scale;
	}

	/// <summary>
	/// リザルト表示
	/// </summary>
	private void SetStatsInfo(bool forcedShow = false)
	{
		RaceData raceData = UserData.GetRaceData();
		bool arenaEnabled = raceData.IsArena();
		PlayersResult[] results = RaceResultData.GetData().playersResults;
		bool isFriendChickenBattle = raceData.IsFriendChickenBattle();
		int racerCount = raceController.GetPlayers().Count;
		float forceMyGoalTimeOnMulti = 0.0f;

		// 各プレイヤーのゴールタイムを取得する
		List<KeyValuePair<int, float>> goalInfos = new List<KeyValuePair<int, float>>();

		// Where a slot has no goal time but does have a sub-goal time, the sub-goal time is copied
		// into the goal time before ranking.
		if (!raceData.IsSingle())
		{
			// 念のため、保存しておいた代替ゴールタイムをゴールタイムに反映
			for (int i = 1; i <= Game.Constants.MAX_PLAYER; ++i)
			{
				ExitGames.Client.Photon.Hashtable roomProp = PhotonNetwork.room.CustomProperties;
				float goalTime = (float)(roomProp["goalTime" + i]);
				float subGoalTime = (float)roomProp["subGoalTime" + i];
				if (goalTime == float.MaxValue && subGoalTime != float.MaxValue)
				{
					PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { "goalTime" + i, subGoalTime } });
				}
			}
			for (int i = 1; i <= Game.Constants.MAX_PLAYER; ++i)
			{
				goalInfos.Add(new KeyValuePair<int, float>(i, (float)PhotonNetwork.room.CustomProperties["goalTime" + i]));
			}

			if (raceData.IsFriendChickenBattle())
			{
				// チキンレースの場合、ステージ上の位置でソートする
				goalInfos = goalInfos
					.OrderByDescending(info => info.Value != float.MaxValue ? info.Value : float.MinValue)
					.ThenByDescending(info => raceController.GetPlayer(info.Key) != null ? raceController.GetPlayer(info.Key).transform.localPosition.x : 0.0f)
					.ThenBy(info => info.Key)
					.ToList();
			}
			else
			{
				// Earliest goal time first, so empty float.MaxValue times come last. Ties are
				// broken by x and then by slot, as in the branch above.
				goalInfos = goalInfos
					.OrderBy(info => info.Value)
					.ThenByDescending(info => raceController.GetPlayer(info.Key) != null ? raceController.GetPlayer(info.Key).transform.localPosition.x : 0.0f)
					.ThenBy(info => info.Key)
					.ToList();
			}
		}

		List<int> displayList = new List<int>();

		int displayedCount = 0;
		//ここまできたらリザルト用の演出に移行する。
		for (int rank = nextStatsRank; rank < statsList.Count + displayedCount; ++rank)
		{
			Player player = null;
			if (raceData.IsSingle())
			{
				// Single play looks players up by rank, and multiplayer looks them up by the slot
				// number of the sorted entry.
				player = raceController.GetPlayers().FirstOrDefault(p => p.rank == rank + 1);
			}
			else
			{
				player = raceController.GetPlayers().FirstOrDefault(p => p.id == goalInfos[rank].Key);
			}

			bool isNotStop = false;
			if (raceData.IsMulti())
			{
				isNotStop = (goalInfos[rank].Value == float.MaxValue);
			}

			if (player != null)
			{
				if (player.isGoaled || forcedShow)
				{
					int playerIndex = player.GetIndex();
					if (raceData.IsMulti())
					{
						// In multiplayer the displayed rank comes from the sorted order and
						// overwrites the player's rank and the stored result.
						player.rank = rank + 1;
						RaceResultData.GetData().playersResults[playerIndex].rank = rank + 1;
						raceController.IsRankSet = true;

						// ゴールタイム調整    
						if ((float)PhotonNetwork.room.CustomProperties["goalTime" + player.id] < float.MaxValue ||
							(float)PhotonNetwork.room.CustomProperties["subGoalTime" + player.id] < float.MaxValue)
						{
							player.isGoaled = true;
						}
					}

					displayList.Add(player.id);

					if (!arenaEnabled)
					{
						//プレイヤーの数から順位パネルを表示する
						statsList[rank - displayedCount].gameObject.SetActive(true);
					}

					//情報更新
					statsList[rank - displayedCount].SetRank(arenaEnabled && !player.isGoaled ? 0 : player.rank);
					statsList[rank - displayedCount].SetPlayerNum(playerIndex + 1, arenaEnabled);

					if (isFriendChickenBattle)
					{
						// チキンレースは他のモードとリザルトの空気がちがうからね
						float goalRetainTime = raceData.limitTime - goalInfos[rank].Value;
						statsList[rank - displayedCount].SetTime(raceData.limitTime - goalInfos[rank].Value, isNotStop);
						results[playerIndex].goalTime = (goalInfos[rank].Value < float.MaxValue && goalInfos[rank].Value > float.MinValue) ? goalInfos[rank].Value : 0.0f;
						results[playerIndex].goalRemainTime = goalRetainTime;
						if (player.IsMine())
						{
							forceMyGoalTimeOnMulti = goalInfos[rank].Value;
							// A missing goal time becomes 0, which is then passed to
							// ForcedSetTimer.
							if (forceMyGoalTimeOnMulti == float.MaxValue)
							{
								forceMyGoalTimeOnMulti = 0.0f;
							}
						}
					}
					else if (raceData.IsMulti())
					{
						float goalTime = goalInfos[rank].Value;
						statsList[rank - displayedCount].SetTime(goalTime, isNotStop);
						results[playerIndex].goalTime = (goalTime < float.MaxValue && goalTime > float.MinValue) ? goalTime : 0.0f;
						if (player.IsMine())
						{
							forceMyGoalTimeOnMulti = goalInfos[rank].Value;
							if (forceMyGoalTimeOnMulti == float.MaxValue)
							{
								forceMyGoalTimeOnMulti = 0.0f;
							}
						}
					}
					else
					{
						statsList[rank - displayedCount].SetTime(results[playerIndex].goalTime, isNotStop);
					}

					statsList[rank - displayedCount].SetMyColor(player.IsMine());
					statsList[rank - displayedCount].SetPartnerColor(player.IsPartner());
					statsList[rank - displayedCount].SetCharacter(results[playerIndex].characterIds);
					statsList[rank - displayedCount].SetLeaderIcon(player.leaderIndex);

					if (raceData.IsMulti())
					{
						statsList[rank - displayedCount].SetName(player.multiName, results[playerIndex].playerId <= 2);
					}

					if (raceData.eventType == RaceData.EventType.DOT_EAT && player.IsMine() && !raceData.IsCheckPointMission())
					{
						statsList[rank - displayedCount].SetCountItemNum();
					}

					if (raceData.isDestroyBoss)
					{
						if (player.id == raceData.destroyBossPlayerId)
						{
							statsList[rank - displayedCount].SetBossDestoryed();
						}
					}

					// Advances once per panel shown, so the next call starts from the first rank
					// not yet shown.
					++nextStatsRank;
				}
			}
			else
			{
				++displayedCount;
			}
		}

		if (raceData.IsMulti() && forcedShow)
		{
			// After the forced pass in multiplayer, the race timer is set to this player's own
			// goal time, or to 0 if there is none.
			raceController.ForcedSetTimer(forceMyGoalTimeOnMulti);
		}
	}

	/// <summary>
	/// ゴールするまでの経過時間表示
	/// </summary>
	/// <param name="count"></param>
	private void UpdateCountText(int count)
	{
		countText.gameObject.SetActive(true);

		//何故か0秒が表示されることがあるので、苦肉の策である。
		if (count < 0)
		{
			// Negative values are clamped to 0, and 1 is added for display, so a count of 0 shows
			// as 1.
			count = 0;
		}
		countText.text = string.Format("終了まであと {0}", (count + 1));
	}

	/// <summary>
	/// ゴールするまでの待機メッセージ表示
	/// </summary>
	/// <param name="count"></param>
	private void UpdateWaitText(float count)
	{
		arenaCountText.gameObject.SetActive(true);
		arenaCountText.text = "他のプレイヤーを待っています";
		// Shows 1 to 3 dots, cycling every 1.5 seconds. For example, 1.2 seconds gives (int)(2.4 %
		// 3) + 1 = 3 dots.
		for (int t=0;t<(int)((count*2) % 3)+1;t++) {
			arenaCountText.text += "・";
		}
	}

	//リザルト表示中より前の演出中のときはバックを押しても何もおこらないように。
	public bool OnEscape()
	{
		// Until the result screen accepts taps, the back key is not handled and false is returned.
		// After that, it acts like a tap.
		if (!enableTouchScreen)
		{
			return false;
		}
		raceController.OnClickResultNext();
		enableTouchScreen = false;
		return true;
	}
}
