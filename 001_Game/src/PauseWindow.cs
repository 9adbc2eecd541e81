/*
 * Pauses a race and shows a pause screen with the stage's three medal missions, their rewards and
 * the lane-change control mode, then carries out the player's choice to resume, retire, retry,
 * restart or go home. Open freezes the game with Time.timeScale = 0 and signals raceScene, and
 * Close undoes both. Because scaled time is frozen while the window is open, timed UI work here
 * uses the nested real-time wait. Retire and retry send server requests through connection objects
 * that coroutines poll each frame, pass failures to BaseSystem's exception handling, and then
 * either change scene or have the game controller restart the race. Confirmation dialogs sit
 * between the buttons and these actions, and OnEscape will not close the window while any of them
 * is showing.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Core.Data;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;
using Base.Util;
using Quest;

/// <summary>
/// PauseWindow.cs
/// </summary>
public class PauseWindow : MonoBehaviour, Base.Ui.IEscapeHandler
{

    #region コンポーネント

    [SerializeField] private RaceScene raceScene;

    [SerializeField] private Image flickButtonImage;
    [SerializeField] private Image tapButtonImage;
    [SerializeField] private Sprite flickSpriteOn;
    [SerializeField] private Sprite flickSpriteOff;
    [SerializeField] private Sprite tapSpriteOn;
    [SerializeField] private Sprite tapSpriteOff;
    [SerializeField] private YesNoDialog retireDialog;
    [SerializeField] private YesNoDialog retryDialog;
    [SerializeField] private MessageBox shortageActivityDialog;
    [SerializeField] private MessageBox eventCloseDialog;
    [SerializeField] private MessageBox itemTimeoutDialog;

    /// <summary>
    /// The per-mission arrays below are indexed by mission slot 0–2, which Open fills in gold,
    /// silver, copper order.
    /// </summary>
    [SerializeField] private Text[] missionNames = new Text[3];
    [SerializeField] private Text[] missionCounts = new Text[3];
    [SerializeField] private GameObject[] missionClearStamps = new GameObject[3];
    [SerializeField] private Image[] missionIcons = new Image[3];
    [SerializeField] private Image[] missionCharacterIcons = new Image[3];
    [SerializeField] private Image[] medalImages = new Image[3];
    [SerializeField] private Image[] nameImages = new Image[3]; // ミッションテキストの色を変えるために使用
    [SerializeField] private Image[] countImages = new Image[3]; // ミッションテキストの色を変えるために使用
    /// <summary>
    /// Returned unchanged by InactiveTime.
    /// </summary>
    private const float wait = 0.183f;
    [SerializeField] private Text subTitle;
    [SerializeField] private Text treasureCount;
    [SerializeField] private Text clearCondition;

    [SerializeField] private GameObject[] balloons = new GameObject[3];
    [SerializeField] private Text[] balloonTexts = new Text[3];

    [SerializeField] private GameObject[] numImageWindows = new GameObject[3];
    [SerializeField] private Image[] numImagesX = new Image[3];
    /// <summary>
    /// Digit images for each mission's reward count, most significant first. SetItemCount treats
    /// the last image of each array as the ones digit and uses numberSprites[d] as the sprite for
    /// digit d.
    /// </summary>
    [SerializeField] private Image[] numImages1 = new Image[5];
    [SerializeField] private Image[] numImages2 = new Image[5];
    [SerializeField] private Image[] numImages3 = new Image[5];
    [SerializeField] private Sprite[] numberSprites = new Sprite[10];

    [SerializeField] private Sprite[] getMedals = new Sprite[3];
    [SerializeField] private Sprite[] notGetMedals = new Sprite[3];

    private Color missionDefaultColor = new Color(1f, 1f, 1f);
    private Color missionGrayColor = new Color(0.5f, 0.5f, 0.5f);

    /// <summary>
    /// Holds numImages1..3 so that SetItemCount can pick a slot's digits by index; it is filled on
    /// the first Open.
    /// </summary>
    private List<Image[]> numImages = new List<Image[]>();

    private ButtonAnimationController button;

    /// <summary>
    /// Set by OnClickBack when a close is requested; Open and the end of Close clear it.
    /// </summary>
    private bool isClose;

    /// <summary>
    /// One auto-hide coroutine handle per balloon, so a new tap can stop the pending one.
    /// </summary>
    private Coroutine[] itemBalloonCoroutine = new Coroutine[3];

    #endregion

    public bool IsClose()
    {
        return isClose;
    }

    public float InactiveTime()
    {
        return wait;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    // ポーズ画面を表示
    public void Open()
    {
        isClose = false;

        if (numImages.Count == 0)
        {
            numImages.Clear();
            numImages.Add(numImages1);
            numImages.Add(numImages2);
            numImages.Add(numImages3);
        }

        // Balloons left over from a previous opening are hidden first, even when the early return
        // below is taken.
        if (balloons != null)
        {
            for (int i = 0; i < balloons.Length; i++)
            {
                balloons[i].gameObject.SetActive(false);
            }
        }

        RaceData raceData = UserData.GetRaceData();
        // When there is no race data, or the race is an arena or friend battle, the window is
        // neither shown nor paused.
        if (raceData.IsNone() || raceData.IsArena() || raceData.IsFriendBattle() || raceData.IsFriendChickenBattle()) // 競技場・フレンド対戦の場合は何もない
        {
            return;
        }

        // Freezing timeScale stops scaled-time gameplay. Close, the retire path and the retry
        // error path set it back to 1.
        raceScene.pauseSignal();
        Time.timeScale = 0;

        // Reapplies the saved lane-change mode so both mode buttons show the right sprites; this
        // also saves the setting again.
        SetButtonMode(SaveData.GetInstance().isTouchLaneChange);
        treasureCount.text = "×" + raceData.treasureBoxNum;
        clearCondition.text = raceData.conditionName;
        subTitle.text = raceData.stageName;

        // ミッション情報セット
        if (raceData.gold != null && raceData.silver != null && raceData.copper != null)
        {
            // Missions are filled in only when all three medals exist; slot 0 is gold, 1 is silver
            // and 2 is copper.
            RaceConfirmation.MissionInfo[] medals = new RaceConfirmation.MissionInfo[3] { raceData.gold, raceData.silver, raceData.copper };
            for (int i = 0; i < medals.Length; i++)
            {
                missionNames[i].text = medals[i].missionName;
                missionCounts[i].text = "×" + medals[i].rewardCount;
                missionClearStamps[i].SetActive(medals[i].isAchieved);
                medalImages[i].sprite = medals[i].isAchieved ? getMedals[i] : notGetMedals[i];

                // Achieved missions grey out their name, count, digits and reward icon. The medal
                // works the other way: an achieved medal takes the earned sprite in full colour,
                // and an unachieved one shows its not-earned sprite in grey.
                nameImages[i].color = medals[i].isAchieved ? missionGrayColor : missionDefaultColor;
                countImages[i].color = medals[i].isAchieved ? missionGrayColor : missionDefaultColor;
                medalImages[i].color = medals[i].isAchieved ? missionDefaultColor : missionGrayColor;
                numImagesX[i].color = medals[i].isAchieved ? missionGrayColor : missionDefaultColor;

                balloonTexts[i].text = medals[i].rewardName;
                SetItemCount(medals[i].rewardCount, i, medals[i].isAchieved ? missionGrayColor : missionDefaultColor);

                // A positive missionKey shows a reward icon looked up by rewardId. Kind 1 uses the
                // item icon and any other kind uses the character icon.
                if(medals[i].missionKey > 0)
                {
                    if (medals[i].kind == 1)//アイテム
                    {
                        missionIcons[i].gameObject.SetActive(true);
                        missionCharacterIcons[i].gameObject.SetActive(false);
                        missionIcons[i].sprite = AssetData.GetItemIcon(medals[i].rewardId);
                        missionIcons[i].color = medals[i].isAchieved ? missionGrayColor : missionDefaultColor;
                    }
                    else
                    {
                        missionIcons[i].gameObject.SetActive(false);
                        missionCharacterIcons[i].gameObject.SetActive(true);
                        missionCharacterIcons[i].sprite = AssetData.GetCharacterIcon(medals[i].rewardId);
                        missionCharacterIcons[i].color = medals[i].isAchieved ? missionGrayColor : missionDefaultColor;
                    }
                }
                else
                {
                    // A missionKey of 0 or below shows no reward icon.
                    missionIcons[i].gameObject.SetActive(false);
                    missionCharacterIcons[i].gameObject.SetActive(false);
                }

                // ミッションキーが「0」だったら「ミッションNG」としてバルーンがある部分を箱だけにする。
                if (medals[i].missionKey == 0)
                {
                    numImageWindows[i].SetActive(false);
                    missionNames[i].alignment = TextAnchor.MiddleCenter;
                }
            }
        }

        // The window is activated last, which runs OnEnable and its opening button animation.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// ミッションカードのアイテムアイコンが押されたときに発火
    /// </summary>
    /// <param name="index"></param>
    public void OnClickItemIcon(int index)
    {
        // Hides every balloon and cancels its pending timer, so at most one balloon is visible and
        // an old timer cannot hide the new one.
        for (int i = 0; i < balloons.Length; i++)
        {
            balloons[i].SetActive(false);
            if (itemBalloonCoroutine[i] != null)
            {
                StopCoroutine(itemBalloonCoroutine[i]);
                itemBalloonCoroutine[i] = null;
            }
        }

        if (balloons[index] != null)
        {
            balloons[index].SetActive(true);

            // The handle is kept so that another tap can stop this timer early.
            itemBalloonCoroutine[index] = StartCoroutine(InactiveItemName(index));
        }
    }

    /// <summary>
    /// 3秒後に名前のバルーンを閉じるためのコルーチン
    /// </summary>
    /// <returns></returns>
    private IEnumerator InactiveItemName(int index)
    {
        // Real time is used because Open set timeScale to 0; the name resolves to the nested
        // WaitForSecondsRealtime below.
        yield return new WaitForSecondsRealtime(3f);

        balloons[index].SetActive(false);
    }

    void OnEnable()
    {
        // The child animation controller is looked up on every enable, and Inactive reuses it when
        // the window closes.
        button = GetComponentInChildren<ButtonAnimationController>();
        if (button != null)
        {
            StartCoroutine(button.Active());
        }
    }

    private IEnumerator Inactive()
    {
        yield return StartCoroutine(button.Inactive());
    }

    /// <summary>
    /// ポーズ画面を閉じる
    /// </summary>
    /// <returns></returns>
    public IEnumerator Close()
    {
        // Time is resumed and the race signalled before the closing animation is awaited; the
        // window is deactivated only after that coroutine ends.
        Time.timeScale = 1;
        raceScene.restartSignal();

        yield return Inactive();

        gameObject.SetActive(false);

        isClose = false;

        Time.timeScale = 1;
    }

    // 「ここまで」ボタンを押したときに発火
    public void OnClickRetire()
    {
        // A dialog result of 1 confirms the retire; any result hides the dialog.
        retireDialog.Open(null, subTitle.text, (o) =>
        {
            if (o == 1)
            {
                Retire();
            }
            retireDialog.gameObject.SetActive(false);
        });
    }

    private void Retire()
    {
        // Both flags are set on the game controller before the request starts.
        raceScene.gameController.isRetired = true;
        raceScene.gameController.isConnectingOnPause = true;
        StartCoroutine(IEnumRetire());
    }

    private IEnumerator IEnumRetire()
    {
        var connection = new UnitListConnection();
        connection.Connect(true);
        // The connection is polled once per frame until it reports done.
        while (!connection.isDone)
        {
            yield return null;
        }

        if (string.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
        {
            var response = connection.GetResponse();

            UserData.GetPlayerData().SetUnitResponse(response);
        }
        else
        {
            // A failed request records a generic exception only if none is already pending.
            if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new System.Exception());
            }
        }

        // Any pending exception, including one set elsewhere, ends the retire here after
        // BaseSystem.HandlingException. No scene change happens and the window stays shown.
        if (BaseSystem.GetException() != null)
        {

            BaseSystem.HandlingException();

            yield break;
        }

        // On success, time is resumed and the window hidden before leaving. A race with
        // EventOpenType.NONE returns to the quest scene; otherwise the area id and open type are
        // copied to the player data and the event menu is loaded.
        Time.timeScale = 1;
        gameObject.SetActive(false);
        if (UserData.GetRaceData().eventOpenType == RaceData.EventOpenType.NONE)
        {
            raceScene.ChangeScene(Game.Constants.SCENE_QUEST, true, false);
        }
        else
        {
            UserData.GetPlayerData().lastEventAreaId = UserData.GetRaceData().areaId;
            UserData.GetPlayerData().eventOpenType = UserData.GetRaceData().eventOpenType;
            raceScene.ChangeScene(Game.Constants.SCENE_EVENT_MENU, true, false);
        }
    }

    // 「やりなおす」ボタンを押したときに発火
    public void OnClickRetry()
    {
        // Retry is offered only when current activity covers the stage's stamina. For example,
        // activity 10 with stamina 10 passes, while activity 9 shows the shortage dialog.
        if (UserData.GetPlayerData().activity >= UserData.GetRaceData().stamina)
        {
            retryDialog.Open(null, subTitle.text, (o) =>
            {
                if (o == 1)
                {
                    Retry();
                }
                retryDialog.gameObject.SetActive(false);
            });
        }
        else
        {
            shortageActivityDialog.Open(null);
        }
    }

    private void Retry()
    {
        // This flag is set even when one of the event dialogs below opens instead of a retry.
        raceScene.gameController.isConnectingOnPause = true;
        var raceData = UserData.GetRaceData();
        if (raceData.eventType != RaceData.EventType.NONE)
        {
            // For event stages, server time is checked first against the event end and then
            // against eventKeyEndTime; if both have passed, the event-closed dialog wins.
            System.DateTime now = ServerDateTime.Now;
            if (raceData.eventEndTime < now)
            {
                eventCloseDialog.Open(null);
            }
            else if (raceData.eventKeyEndTime < now)
            {
                itemTimeoutDialog.Open(null);
            }
            else
            {
                StartCoroutine(RetryCoroutine());
            }
        }
        else
        {
            StartCoroutine(RetryCoroutine());
        }
    }

    private IEnumerator RetryCoroutine()
    {
        // もう一度スタート処理
        var raceData = UserData.GetRaceData();
        // The selected team id is sent as the unit number.
        int unitNo = UserData.GetPlayerData().selectTeamId;
        // Normal stages use QuestStartConnection and event stages use EventStartConnection. Both
        // success paths update the same master and race data, then restart through the game
        // controller.
        if (raceData.eventType == RaceData.EventType.NONE)
        {
            var connection = new QuestStartConnection(raceData.stageId, unitNo, 0, 0, 0);
            connection.Connect(true);
            // 待機
            while (!connection.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
            {
                var response = connection.GetResponse();
                MasterData.GetInstance().SetStageMaster(response);
                // If the unit carries an item, its id becomes the race item and the stored count
                // is item_num minus one, so item_num 3 stores 2. Without an item, myItemId is
                // reset to 0.
                if (response.unit.item != null)
                {
                    UserData.GetRaceData().myItemId = StringUtil.ToInt(response.unit.item.item_id);
                    PlayerData.SetRaceItemCount(StringUtil.ToInt(response.unit.item.item_id), StringUtil.ToInt(response.unit.item.item_num) - 1);
                    MasterData.GetInstance().SetRaceItemMaster(response.race_items);
                }
                else
                {
                    UserData.GetRaceData().myItemId = 0;
                }
                // データを保存
                var saveData = SaveData.GetInstance();
                // Only the normal-stage path saves the current stage number locally.
                saveData.questNowStage = UserData.GetRaceData().stageNum;
                saveData.Save();

                // Stage data is stored before the game controller restarts the race.
                raceData.SetStageResponse(connection.GetResponse());

                // レース画面に遷移（親のOnClickで遷移）
                raceScene.gameController.OnClickRestart();
            }
            else
            {
                // The failure is recorded so that BaseSystem.HandlingException acts on it at the
                // end of this coroutine.
                BaseSystem.SetException(new System.Exception());
            }
        }
        else
        {
            var connection = new EventStartConnection(raceData.stageId, unitNo, 0, 0, 0);
            connection.Connect(true);
            // 待機
            while (!connection.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
            {
                var response = connection.GetResponse();
                MasterData.GetInstance().SetStageMaster(response);
                if (response.unit.item != null)
                {
                    UserData.GetRaceData().myItemId = StringUtil.ToInt(response.unit.item.item_id);
                    PlayerData.SetRaceItemCount(StringUtil.ToInt(response.unit.item.item_id), StringUtil.ToInt(response.unit.item.item_num) - 1);
                    MasterData.GetInstance().SetRaceItemMaster(response.race_items);
                }
                else
                {
                    UserData.GetRaceData().myItemId = 0;
                }

                raceData.SetStageResponse(connection.GetResponse());

                // レース画面に遷移（親のOnClickで遷移）
                raceScene.gameController.OnClickRestart();
            }
            else if (connection.error == "cant play this area")
            {
                // エリア開放されていない場合
                eventCloseDialog.Open((o) =>
                {
                    // Closing the not-playable dialog resumes time and loads the home scene.
                    Time.timeScale = 1;
                    raceScene.ChangeScene(Game.Constants.SCENE_HOME, false, false);
                });
            }
            else
            {
                BaseSystem.SetException(new System.Exception());
            }
        }

        // 例外があった時の共通処理
        BaseSystem.HandlingException();

        // After exception handling, the window is hidden on every path, success included.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes num as digits into the images of mission slot index and shows only the digits it
    /// needs. With five images, images 0–3 appear when num is at least 10000, 1000, 100 and 10, and
    /// the last image is never toggled here. For num 250 the sprites become 0,0,2,5,0 and only the
    /// last three are shown, so it reads 250.
    /// </summary>
    private void SetItemCount(int num, int index, Color color)
    {
        for (int i = 0; i < numImages[index].Length - 1; i++)
        {
            numImages[index][i].gameObject.SetActive(false);
        }

        // 桁数を表示したい数だけ表示する（最大桁数以下は自動で0を代入するので考慮しない）
        for (int i = 0; i < numImages[index].Length - 1; i++)
        {
            numImages[index][i].gameObject.SetActive(num >= (int)Mathf.Pow(10, numImages[index].Length - i - 1));
        }

        // 配列数だけ数字を代入する
        for (int i = 0; i < numImages[index].Length; i++)
        {
            // Digit i is num divided by 10 to the power (Length - i - 1), modulo 10.
            numImages[index][i].sprite = numberSprites[num / (int)Mathf.Pow(10, numImages[index].Length - i - 1) % 10];
            numImages[index][i].color = color;
        }
    }

    public void OnClickBack()
    {
        // Ignored while raceScene reports IsOpenWait.
        if (raceScene.IsOpenWait)
        {
            return;
        }

        isClose = true;
        StartCoroutine(Close());
    }

    public bool OnEscape()
    {
        // While any dialog is showing, escape is reported as unhandled and the window stays open.
        // Otherwise the window closes as with the back button and true is returned.
        if (retireDialog.gameObject.GetActive() || retryDialog.gameObject.GetActive() || shortageActivityDialog.gameObject.GetActive() || eventCloseDialog.gameObject.GetActive() || itemTimeoutDialog.gameObject.GetActive())
        {
            return false;
        }
        OnClickBack();
        return true;
    }

    /// <summary>
    /// フリックボタンを押したときにフリック操作に切り替える
    /// </summary>
    public void OnClickFlickMode()
    {
        SetButtonMode(false);
    }

    /// <summary>
    /// タップボタンを押したときにタップ操作に切り替える
    /// </summary>
    public void OnClickTapMode()
    {
        SetButtonMode(true);
    }

    /// <summary>
    /// タップかフリックか設定する
    /// </summary>
    /// <param name="isTouch">true;タップ／false;フリック</param>
    private void SetButtonMode(bool isTouch)
    {
        // true selects tap lane change and false selects flick. The chosen mode's button gets its
        // On sprite, and the setting is saved right away.
        SaveData.GetInstance().isTouchLaneChange = isTouch;
        flickButtonImage.sprite = isTouch ? flickSpriteOff : flickSpriteOn;
        tapButtonImage.sprite = isTouch ? tapSpriteOn : tapSpriteOff;
        SaveData.GetInstance().Save();
    }

    public void OnClickRestart()
    {
        // The close coroutine is started and the restart is called in the same frame, without
        // waiting for the closing animation.
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
        StartCoroutine(Close());
        RaceScene.GetGameController().OnClickRestart();
    }

    public void OnClickHome()
    {
        // The multi-race connection is dropped before the window closes and the home scene loads.
        RaceScene.GetGameController().multiRaceManager.Disconnect();
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
        StartCoroutine(Close());
        raceScene.ChangeScene(Game.Constants.SCENE_HOME, true, false);
    }

    /// <summary>
    /// Waits in unscaled time by comparing Time.realtimeSinceStartup with a deadline fixed at
    /// construction, so it still finishes while timeScale is 0.
    /// </summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitTime;
        public WaitForSecondsRealtime(float time)
        {
            waitTime = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get
            {
                return Time.realtimeSinceStartup < waitTime;
            }
        }
    }
}
