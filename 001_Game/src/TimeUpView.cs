/*
 * Shows the time-up results screen for a race. Init hides everything and drops the previous result
 * rows, and the Show coroutine reveals the screens and buttons after a one-second pause. In
 * multiplayer, Show reads the goal times for ids 1 to 4 from the room's custom properties and
 * sorts them into finishing order. It then fills one stats row per player with rank, time, name
 * and icons, and pushes the ranks into the race results. isWait blocks OnTouchScreen until the
 * results are final, which in arena races happens only in the ConnectFinishArena callback.
 * Inactive animates the buttons out and Hide clears the time-up display.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Race.Result;

public class TimeUpView : MonoBehaviour
{
    [SerializeField]
    GameObject commonScreen;
    [SerializeField]
    GameObject timeupText;
    [SerializeField]
    GameObject singleScreen;
    [SerializeField]
    GameObject arenaScreen;
    [SerializeField]
    Stats stats;
    [SerializeField]
    RectTransform[] statsRoot;
    [SerializeField]
    ButtonAnimationController retryButton;
    [SerializeField]
    ButtonAnimationController menuButton;
    [SerializeField]
    ButtonAnimationController eventButton;

    RaceController controller;
    /// <summary>
    /// Rows are created in Show; Init deactivates them and clears the list, but does not destroy
    /// them.
    /// </summary>
    List<Stats> statsList = new List<Stats>();

    [SerializeField]
	UnityEngine.UI.Image bg;
    [SerializeField]
    UnityEngine.UI.Text waitText;
	[SerializeField]
    GameObject touchScreen;
	/// <summary>
	/// While true, touching the screen does nothing, so the player cannot leave before the results
	/// are ready.
	/// </summary>
	bool isWait = false;

	/// <summary>
	/// Set at the end of Show for every race type; this class does not read it.
	/// </summary>
	[System.NonSerialized]
	public bool isShowNextButton;

    public void Init()
    {
        controller = RaceScene.GetGameController();

        statsList.ForEach(s => { s.gameObject.SetActive(false); });
        statsList.Clear();

        timeupText.gameObject.SetActive(false);
        gameObject.SetActive(false);
        bg.gameObject.SetActive(false);
		isWait = false;
		isShowNextButton = false;
    }

    public IEnumerator Show(bool isSingle)
    {
        var raceData = UserData.GetRaceData();
        if (raceData.IsMulti())
        {
            controller.SetJudgeText(true);
        }

        isWait = true;
        var timeUpAnimation = timeupText.GetComponent<Spine.Unity.SkeletonGraphic>();
        yield return new WaitForSeconds(1f);

        bg.gameObject.SetActive(true);
        bg.GetComponent<UnityEngine.UI.Image>().enabled = true;
        timeupText.gameObject.SetActive(true);
        commonScreen.SetActive(true);
        singleScreen.SetActive(isSingle);
        var isEvent = (raceData.eventOpenType != RaceData.EventOpenType.NONE);
        StartCoroutine(retryButton.Active());
        menuButton.gameObject.SetActive(!isEvent);
        eventButton.gameObject.SetActive(isEvent);
        if (!isEvent)
        {
            StartCoroutine(menuButton.Active());
        }
        else
        {
            StartCoroutine(eventButton.Active());
        }
        arenaScreen.SetActive(isSingle == false);
        timeUpAnimation.AnimationState.SetAnimation(1, "normal", false);
        // The text is moved 2000 units up for exactly one frame while its animation starts, then
        // moved back.
        timeupText.transform.Translate(Vector3.up * 2000f);
        yield return null;
        timeupText.transform.Translate(Vector3.down * 2000f);

        var playersResults =  RaceResultData.GetData().playersResults;
        var players = controller.GetPlayers();
        int playerCount = players.Count;
        if (raceData.IsMulti())
        {
            if (raceData.IsArena())
            {
                // Arena races show the waiting text and hide the touch area until the arena
                // callback below reverses both.
                waitText.gameObject.SetActive(true);
                touchScreen.gameObject.SetActive(false);
            }
            else
            {
                waitText.gameObject.SetActive(false);
            }

            float leaderGoalTime = 0f;
            if (!raceData.IsArena())
            {
                controller.SetJudgeText(false);
            }

            var goalInfos = new List<KeyValuePair<int, float>>();
            if (raceData.IsSingle() == false)
            {
                for (int id = 1; id <= 4; id++)
                {
                    var roomProps = PhotonNetwork.room.CustomProperties;
                    var goalTime = (float)roomProps["goalTime" + id];
                    var subGoalTime = (float)roomProps["subGoalTime" + id];

                    // A player with no goal time (MaxValue) but with a sub goal time has that sub
                    // goal time written back as the goal time.
                    if (goalTime == float.MaxValue && subGoalTime != float.MaxValue)
                    {
                        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable() { { "goalTime" + id, subGoalTime } });
                    }
                }

                for (int id = 1; id <= 4; id++)
                {
                    // Ids 1 to 4 are read unconditionally, and each value is cast to float, so
                    // every key must hold a float.
                    goalInfos.Add(new KeyValuePair<int, float>(id, (float)PhotonNetwork.room.CustomProperties["goalTime" + id]));
                }

                if (raceData.IsFriendChickenBattle())
                {
                    // Chicken battles put the largest goal time first, and non-finishers
                    // (MaxValue) are mapped to MinValue so they sort last. Ties go to the player
                    // further right, then to the lower id; for example, times 30, Max, 45 order as
                    // 45, 30, Max.
                    goalInfos = goalInfos.OrderByDescending(info =>
                    {
                        var goalTime = info.Value;
                        return goalTime != float.MaxValue ? goalTime : float.MinValue;
                    })
                        .ThenByDescending(info =>
                        {
                            return controller.GetPlayer(info.Key) != null ? controller.GetPlayer(info.Key).transform.localPosition.x : 0;
                        })
                        .ThenBy(info => info.Key)
                        .ToList();
                }
                else
                {
                    // Other battles put the smallest goal time first, so non-finishers with
                    // MaxValue sort last on their own.
                    goalInfos = goalInfos.OrderBy(info =>
                    {
                        var goalTime = info.Value;
                        return goalTime;
                    })
                    .ThenByDescending(info =>
                    {
                        return controller.GetPlayer(info.Key) != null ? controller.GetPlayer(info.Key).transform.localPosition.x : 0;
                    })
                    .ThenBy(info => info.Key)
                    .ToList();
                }
            }

            // One row per player, parented to statsRoot[i], so statsRoot needs at least as many
            // entries as there are players.
            for (int i = 0; i < players.Count; i++)
            {
                var statsObj = Instantiate(stats.gameObject);
                statsObj.transform.SetParent(statsRoot[i]);
                statsObj.transform.localPosition = Vector3.zero;
                statsObj.transform.localScale = Vector3.one;
                var s = statsObj.GetComponent<Stats>();
                s.Init();
                statsList.Add(s);
                statsObj.SetActive(false);
            }

            var goaledPlayerIds = new List<int>();
            int skipCount = 0;
            // goalInfos always has four entries, but there may be fewer players. An entry with no
            // player raises skipCount, which extends the loop and keeps the row index i -
            // skipCount dense. For example, with players 1 and 3 and order [3, 2, 1, 4], id 3
            // fills row 0 with rank 1, id 2 is skipped, and id 1 fills row 1 with rank 3.
            for (int i = 0; i < statsList.Count + skipCount; i++)
            {
                var player = players.FirstOrDefault(p => p.id == goalInfos[i].Key);
                bool isDNF = goalInfos[i].Value == float.MaxValue;

                if (player != null)
                {
                    var index = player.GetIndex();
                    if (raceData.IsMulti())
                    {
                        // The rank is the position in the sorted order, so skipped ids still count
                        // toward it.
                        player.rank = i + 1;
                        RaceResultData.GetData().playersResults[index].rank = i + 1;
                        controller.IsRankSet = true;
                    }

                    goaledPlayerIds.Add(player.id);

                    // Outside arena races each row appears at once; arena rows are revealed in the
                    // ConnectFinishArena callback.
                    if (raceData.IsArena() == false)
                    {
                        statsList[i - skipCount].gameObject.SetActive(true);
                    }
                    if (UserData.GetRaceData().IsFriendBattle() || UserData.GetRaceData().IsFriendChickenBattle())
                    {
                        statsList[i - skipCount].SetRank(player.rank);
                    }
                    else
                    {
                        // Outside friend battles, a player who did not reach the goal shows rank
                        // 0.
                        statsList[i - skipCount].SetRank(player.isGoaled ? player.rank : 0);
                    }

                    statsList[i - skipCount].SetPlayerNum(index + 1, UserData.GetRaceData().IsArena());

                    if (UserData.GetRaceData().IsFriendChickenBattle())
                    {
                        // The time shown is the limit minus the goal time; for example, limit 60
                        // and goal 45 show 15.
                        var remainTime = raceData.limitTime - goalInfos[i].Value;

                        statsList[i - skipCount].SetTime(raceData.limitTime - goalInfos[i].Value, isDNF);
                        playersResults[index].goalRemainTime = remainTime;
                        // leaderGoalTime ends up holding the goal time of the last row filled, and
                        // that value is passed to ForcedSetTimer.
                        leaderGoalTime = goalInfos[i].Value;
                    }
                    else
                    {
                        if (raceData.IsMulti())
                        {
                            float goalTime = goalInfos[i].Value;
                            statsList[i - skipCount].SetTime(goalTime, isDNF);
                            // The sentinel values MaxValue and MinValue are stored as 0.
                            playersResults[index].goalTime = goalTime < float.MaxValue && goalTime > float.MinValue ? goalTime : 0;

                            leaderGoalTime = goalInfos[i].Value;
                        }
                        else
                        {
                            statsList[i - skipCount].SetTime(playersResults[index].goalTime, isDNF);
                        }
                    }

                    statsList[i - skipCount].SetMyColor(player.IsMine());
                    statsList[i - skipCount].SetPartnerColor(player.IsPartner());
                    if (UserData.GetRaceData().isDestroyBoss && player.id == UserData.GetRaceData().destroyBossPlayerId)
                    {
                        statsList[i - skipCount].SetBossDestoryed();
                    }
                    statsList[i - skipCount].SetCharacter(playersResults[index].characterIds);
                    statsList[i - skipCount].SetLeaderIcon(player.leaderIndex);

                    // The second argument is true only for a result playerId of 1 or 2.
                    if (raceData.IsMulti()) statsList[i - skipCount].SetName(player.multiName, playersResults[index].playerId <= 2);
                }
                else
                {
                    skipCount++;
                }
            }

            controller.ForcedSetTimer(leaderGoalTime);
        }
		isShowNextButton = true;


		if (UserData.GetRaceData().IsArena())
		{
            StartCoroutine(controller.ConnectFinishArena(() =>
			{
			    isWait = false;
			    waitText.gameObject.SetActive(false);
			    touchScreen.gameObject.SetActive(true);

			    foreach(var s in statsList) s.gameObject.SetActive(true);
			}));
		}
		else
		{
            isWait = false;
            touchScreen.gameObject.SetActive(true);
		}
				    
        // Friend battles also run ConnectFinishFriend, alongside the arena handling when both
        // apply.
        if (UserData.GetRaceData().IsFriendBattle() || UserData.GetRaceData().IsFriendChickenBattle())
        {
            StartCoroutine(controller.ConnectFinishFriend());
        }
    }

    public IEnumerator Inactive()
    {
        // The retry button's inactive time is used as the wait for both button animations.
        var inactiveTime = retryButton.GetInactiveTime();
        Debug.Log("inactivetime = " + inactiveTime);
        StartCoroutine(retryButton.Inactive());
        StartCoroutine(menuButton.Inactive());
        yield return new WaitForSeconds(inactiveTime);
    }

    public void Hide()
    {
        // Clears track 1, the track Show started the time-up animation on.
        timeupText.GetComponent<Spine.Unity.SkeletonGraphic>().AnimationState.ClearTrack(1);

        timeupText.gameObject.SetActive(false);
        singleScreen.gameObject.SetActive(false);
        arenaScreen.gameObject.SetActive(false);
    }

	public void OnTouchScreen()
	{
		if (isWait) return;
		controller.OnClickBack();
	}
}
