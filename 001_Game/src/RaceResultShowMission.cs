/*
 * Fills the race result's mission panel from RaceResultData: rank, this time against the best
 * time, the clear reward (coins or an item) and the three missions, and writes each mission's
 * achieved flag into the race data. Init sets the texts and images and starts Show, a coroutine
 * that plays the new-record sound, counts the coin reward into the total, stamps newly achieved
 * missions, then waits on the scene's touch layer and hands over with GotoNextState. Taps, mouse
 * releases and the escape key all call skipAction, which Show rebinds to cut its pauses and
 * counting short. Update blinks the best time while a record is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Game.Core.Net;
using Game.Core.Data;
using Game.Core;
using Game.Sound;
using Base.Ui;

public class RaceResultShowMission : MonoBehaviour, IEscapeHandler
{
    [SerializeField]
    private RaceResultScene raceResultScene;

    [SerializeField]
    private GameObject GetItemFrame;
    [SerializeField]
    private GameObject GetCoinFrame;
    [SerializeField]
    private Image getItemImage;
    [SerializeField]
    private Text getItemName;
    [SerializeField]
    private Text getItemCount;
    [SerializeField]
    private Text getCoinCount;
    [SerializeField]
    private Text totalCoinCount;
    [SerializeField]
    private Image rankImage;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Text bestTimeText;

    [SerializeField]
    private GameObject missionRewardDescription;

    [SerializeField]
    private GameObject rank1stIcon;
    [SerializeField]
    private Sprite[] rankSprites;

    [SerializeField]
    private Mission[] missions = new Mission[3];

    [SerializeField]
    private Text overText;

    [SerializeField]
    private GameObject[] missionBalloons;
    [SerializeField]
    private GameObject goalRewardItemBalloon;
    [SerializeField]
    private Text goalRewardItemText;
    [SerializeField]
    private GameObject goalRewardCoinBalloon;
    [SerializeField]
    private Text goalRewardCoinText;

    /// <summary>
    /// Coins still to be counted into the total; Show lowers it each frame until it reaches zero.
    /// </summary>
    private double getCoin;
    /// <summary>
    /// Running total on screen during the count; lastTotalCoin is the value the count ends on and a
    /// skip jumps to, both capped at CoinMaxNum.
    /// </summary>
    private double totalCoin;
    private double lastTotalCoin;
    /// <summary>
    /// Does nothing until Show rebinds it, so taps before that have no effect.
    /// </summary>
    private System.Action skipAction = () => { };

    private readonly Color defaultRecordColor = new Color(1.0f, 1.0f, 1.0f);
    private readonly Color breakRecordColor = new Color(0.67f, 1.0f, 0.24f);

    private bool flashBestTime = false;
    private double CoinMaxNum = 9.99999999e+08;

    /// <summary>
    /// Value in itemKinds that marks the clear gift as coins rather than an item.
    /// </summary>
    private const int coinKindId = 2;
    private ButtonAnimationController button;
    private float inactiveTime;
    /// <summary>
    /// Called by RaceResultScene when the mission state begins; sets up every display and starts
    /// Show.
    /// </summary>
    public void Init()
    {
        button = GetComponentInChildren<ButtonAnimationController>();
        if (button != null)
        {
            inactiveTime = button.GetInactiveTime();
        }
        RaceResultData _resultData = RaceResultData.GetData();

		PlayersResult record = raceResultScene.myData;

		if (record.rank != 1)
        {
            rank1stIcon.SetActive(false);
        }
        // Rank 1 uses index 0, so rankSprites needs an entry for every rank a player can finish
        // with.
        rankImage.sprite = rankSprites[(record.rank - 1)];

		string timeString = raceResultScene.ConvertTime(_resultData.thisTime);
		// A negative best time means no earlier record.
		string bestTimeString = _resultData.bestTime >= 0.0f ? raceResultScene.ConvertTime(_resultData.bestTime) : "記録なし";
		timeText.text = timeString;
		bestTimeText.text = bestTimeString;
        bestTimeText.color = defaultRecordColor;

        float newTime, oldTime;
        // Times compare as digits with the colons removed, e.g. 01:23:46 gives 12346 and 01:30:00
        // gives 13000, so 12346 < 13000 is a new record; the time-up text fails to parse.
        bool newTimeParsed = float.TryParse(timeString.Replace(":", string.Empty), out newTime);
		float.TryParse(bestTimeString.Replace(":", string.Empty), out oldTime);

        // On a faster time or with no earlier record, the best time shows this time in the record
        // color and blinks.
        if ((newTimeParsed && newTime < oldTime) || _resultData.bestTime < 0.0f)
        {
            bestTimeText.text = timeString;
            flashBestTime = true;
            bestTimeText.color = breakRecordColor;
        }

        var itemKinds = _resultData.itemKinds;
		int kind = itemKinds[_resultData.clearGiftId.ToString()];

        goalRewardItemBalloon.gameObject.SetActive(false);
        goalRewardCoinBalloon.gameObject.SetActive(false);

		if (kind == coinKindId)
        {
            GetCoinFrame.SetActive(true);
            GetItemFrame.SetActive(false);

            getCoin = _resultData.clearGiftNum;
            getCoinCount.text = "+" + getCoin.ToString("N0");
            if (getCoin == 0d)
            {
                rank1stIcon.SetActive(false);
            }

            // Up to step 18 the count starts from zero instead of the old coin total.
            if (UserData.GetPlayerData().step <= 18)
            {
                totalCoin = 0d;
            }
            else
            {
 				totalCoin = _resultData.oldCoin;
            }
            if (totalCoin >= CoinMaxNum)
            {
                totalCoin = CoinMaxNum;
            }
            totalCoinCount.text = totalCoin.ToString("N0");

            // The final total is capped too, e.g. 999,999,900 old coins plus 500 ends at
            // 999,999,999.
            lastTotalCoin = totalCoin + getCoin;
            if (lastTotalCoin >= CoinMaxNum)
            {
                lastTotalCoin = CoinMaxNum;
            }
            goalRewardCoinText.text = _resultData.goalRewardName;
        }
        else
        {
            GetCoinFrame.SetActive(false);
            GetItemFrame.SetActive(true);

            getItemImage.sprite = AssetData.GetItemIcon(_resultData.clearGiftId);
            getItemName.text = _resultData.itemNames[_resultData.clearGiftId.ToString()];
            getItemCount.text = "+" + _resultData.clearGiftNum.ToString();
            goalRewardItemText.text = _resultData.goalRewardName;
        }
        
        bool isMission = false;

        for (int i = 0; i < missions.Length; i++)
        {
            // Slot i reads entry i of each parallel mission array; tapping a mission closes every
            // balloon first.
            missions[i].Init(_resultData.missionContent[i], _resultData.missionOldFlag[i], _resultData.missionId[i], _resultData.missionNum[i], _resultData.missionKind[i], _resultData.missionRewardName[i], () => { DeleteAllBalloon(); });
            if (_resultData.missionId[i] > 0)
            {
                isMission = true;
            }
        }

        missionRewardDescription.SetActive(isMission);

        RaceData raceData = UserData.GetRaceData();
        // Gold, silver and copper are missions 0, 1 and 2; each stays achieved once it was
        // achieved before.
        raceData.gold.isAchieved = _resultData.missionNewFlag[0] || _resultData.missionOldFlag[0];
        raceData.silver.isAchieved = _resultData.missionNewFlag[1] || _resultData.missionOldFlag[1];
        raceData.copper.isAchieved = _resultData.missionNewFlag[2] || _resultData.missionOldFlag[2];

        if (_resultData.overItems.Count > 0)
        {
            overText.gameObject.SetActive(true);
        }

        if (button != null)
        {
            StartCoroutine(button.Active());
        }
        StartCoroutine(Show());
    }

    void Update()
    {
        if (flashBestTime)
        {
            // Visible in the first half of each second: at 12.3 s, 0.3 × 10 = 3 shows the text, at
            // 12.7 s it hides.
            if ((Time.time - (int)Time.time) * 10.0f < 5.0f)
            {
                bestTimeText.enabled = true;
            }
            else
            {
                bestTimeText.enabled = false;
            }
        }

        // A finished touch, or without touches a released mouse button, counts as a skip tap.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                skipAction();
            }
        }
        // エディタ用
        else if (Input.GetMouseButtonUp(0))
        {
            skipAction();
        }
    }

    private IEnumerator Show()
    {
        RaceResultData resultData = RaceResultData.GetData();

        if (flashBestTime)
        {
            SoundPlayer.PlaySe(SoundConstants.SE_RESULT_NEW_RECORD, false);
        }

        bool isSkip = false;
        // From here on a tap ends the current pause or count.
        skipAction = () => { isSkip = true; };

        float startTime = Time.time;
        double getCoinTmp = getCoin;

        // Waits up to two seconds before counting; with no coins to count it goes on at once.
        while(Time.time - startTime < 2.0f && isSkip == false && getCoinTmp != 0d)
        {
            yield return null;
        }


        int viewMax = 999999999;

        while (getCoin > 0d)
        {
            double gainSpeed;
            if (isSkip)
            {
                break;
            }
            else
            {
                // Moves a fixed share of the starting amount per frame so the count takes about
                // two seconds, e.g. 1000 coins at 0.02 s per frame move 10 each frame.
                gainSpeed = getCoinTmp * (Time.deltaTime / 2.0f);
                getCoin -= gainSpeed;
                if (totalCoin >= CoinMaxNum)
                {
                    totalCoin = CoinMaxNum;
                }
                else
                {
                    totalCoin += gainSpeed;
                }
            }

            // The last step overshoots, so the numbers snap to the exact final values.
            if (getCoin < 0d)
            {
                getCoin = 0d;
                totalCoin = lastTotalCoin;
            }
            getCoinCount.text = "+" + System.Math.Round(getCoin, System.MidpointRounding.AwayFromZero).ToString("N0");

            // The rounded total is held to nine digits before display.
            int viewTotalCoin = (int)System.Math.Round(totalCoin, System.MidpointRounding.AwayFromZero);
            if (viewTotalCoin > viewMax)
            {
                viewTotalCoin = viewMax;
            }
            totalCoinCount.text = viewTotalCoin.ToString("N0");

            yield return null;
        }
        // A skip during the count shows the final numbers at once.
        if (isSkip)
        {
            getCoinCount.text = "+" + System.Math.Round(0.0d, System.MidpointRounding.AwayFromZero).ToString("N0");

            int viewTotalCoin = (int)System.Math.Round(lastTotalCoin, System.MidpointRounding.AwayFromZero);
            if (viewTotalCoin > viewMax)
            {
                viewTotalCoin = viewMax;
            }
            totalCoinCount.text = viewTotalCoin.ToString("N0");
        }
        // Cleared so a new tap is needed; a tap during this pause also ends the next one, as
        // isSkip is not cleared between them.
        isSkip = false;

        startTime = Time.time;
        while (Time.time - startTime < 1.0f && !isSkip)
        {
            yield return null;
        }

        bool isStamp = false;
        // Missions achieved before this race keep their look; the others are marked now, with the
        // stamp sound when any was newly achieved.
        for (int i = 0; i < resultData.missionNewFlag.Length; i++)
        {
            if (resultData.missionOldFlag[i] == true)
            {
                continue;
            }

            missions[i].SetAchieveMission(resultData.missionNewFlag[i]);
            if (resultData.missionNewFlag[i] == true)
            {
                isStamp = true;
            }
        }
        if (isStamp)
        {
            SoundPlayer.PlaySe(SoundConstants.SE_FARM_STAMP, false);
        }

        startTime = Time.time;
        while (Time.time - startTime < 1.0f && !isSkip)
        {
            yield return null;
        }

        isSkip = false;

        // The first call opens the touch layer; the loop ends on the call after it is tapped.
        while (!raceResultScene.AcceptTouchScreen())
        {
            yield return null;
        }
        if (button != null)
        {
            StartCoroutine(button.Inactive());
        }
        // Lets the button's inactive animation run before the panel is hidden.
        yield return new WaitForSeconds(inactiveTime);
        flashBestTime = false;
        // Blinking could have left the text disabled.
        bestTimeText.enabled = true;
        // Hides this panel and starts the reward state.
        raceResultScene.GotoNextState(gameObject);
    }

    public void OnClickItemIcon()
    {
        DeleteAllBalloon();
        if (goalRewardItemBalloon != null)
        {
            goalRewardItemBalloon.SetActive(true);

            // Drops a pending hide so the new balloon gets its full three seconds.
            CancelInvoke();
            Invoke("InactiveItemName", 3.0f);
        }
    }

    public void OnClickCoinIcon()
    {
        DeleteAllBalloon();
        if (goalRewardCoinBalloon != null)
        {
            goalRewardCoinBalloon.SetActive(true);

            CancelInvoke();
            Invoke("InactiveItemName", 3.0f);
        }
    }

    private void InactiveItemName()
    {
        goalRewardItemBalloon.SetActive(false);
        goalRewardCoinBalloon.SetActive(false);
    }

    /// <summary>
    /// Hides the mission balloons and, inside the same loop, both goal reward balloons.
    /// </summary>
    private void DeleteAllBalloon()
    {
        foreach (var i in missionBalloons)
        {
            i.gameObject.SetActive(false);
            goalRewardItemBalloon.gameObject.SetActive(false);
            goalRewardCoinBalloon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The back key acts as a skip tap only while the scene is active and in front; returning false
    /// leaves the key to other handlers.
    /// </summary>
    public bool OnEscape()
    {
        if (!raceResultScene.IsActiveAndFront())
        {
            // 各画面表示中以外は何もしない
            return false;
        }

        skipAction();
        return true;
    }
}
