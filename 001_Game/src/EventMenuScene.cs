/*
 * Hosts the event-race menu scene and passes show, activate, back and escape events to
 * EventMenuController. LoadAssets runs base loading, then character bundles for every team member,
 * then controller setup. Departure goes from OnClickRace through a deadline check and
 * RaceRunCheck.Run to ConnectStartQuest. That method sends the selected team and boost items,
 * copies the confirmation info into RaceData and changes to the race scene. The scene exposes
 * itself through a static instance so the controller can switch the blurred backdrop.
 */
using Base.Ui;
using Base.Util;
using EventMenu;
using Game.Core.Net;
using Game.Sound;
using Game.Util;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class EventMenuScene : BaseMenuScene, IEscapeHandler
{
    /// <summary>
    /// Set in the constructor, so it holds the most recently constructed scene object.
    /// GetBlurCamera and the controller depend on it being set.
    /// </summary>
    static EventMenuScene instance = null;

    [SerializeField]
    EventMenuController eventMenuController = null;

    [SerializeField]
    Quest.RaceRunCheck raceRunCheck = null;

    [SerializeField]
    Quest.MerchandiseItem piyoCoin = null;

    [SerializeField]
    Quest.MerchandiseItem characterExp = null;

    [SerializeField]
    Quest.MerchandiseItem treasureBoxItem = null;

    [SerializeField]
    Quest.ImpossibleStartDialog impossibleStart = null;

    /// <summary>
    /// Disabled when departure is pressed and re-enabled by OnClickCancle or OnEscape.
    /// </summary>
    [SerializeField]
    Animator[] departureButtonAnimators;

    [SerializeField]
    BlurOptimized blur = null;

    [SerializeField]
    GameObject blurScreen = null;

    [SerializeField]
    RawImage blurImage = null;

    /// <summary>
    /// Created in LoadBundles and disposed and cleared in Dispose.
    /// </summary>
    AssetLoader loader = null;

    Camera blurCamera = null;

    public EventMenuScene()
    {
        instance = this;
    }

    public static EventMenuScene GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// 出発
    /// </summary>
    public void OnClickRace()
    {
        for (int i = 0; i < departureButtonAnimators.Length; i++)
        {
            departureButtonAnimators[i].enabled = false;
        }

        var raceInfo = eventMenuController.RaceConfirmationInfo;
        // ParseExact throws FormatException when the string does not match the 14-digit format.
        DateTime eventKeyEndTime = DateTime.ParseExact(raceInfo.can_play_end_on, "yyyyMMddHHmmss", null);
        DateTime nowTime = ServerDateTime.Now;
        if (eventKeyEndTime < nowTime)
        {
            // Past the deadline, stages with no required item show the end-of-period dialog, and
            // the others show the item-timeout dialog.
            if (raceInfo.needItemId == 0)
            {
                // パスポート無し期間外
                raceRunCheck.openEndPeriod();
            }
            else
            {
                // アイテム欠品
                raceRunCheck.openIitemTimeout();
            }
        }
        else
        {
            // Run receives the start callback and the stamina cost. The stage id and number are
            // read from the shared info only when the callback runs.
            raceRunCheck.Run(() =>
            {
                StartQuest(eventMenuController.RaceConfirmationInfo.stageId, eventMenuController.RaceConfirmationInfo.stageNumber);
            }, eventMenuController.RaceConfirmationInfo.costNumber);
        }
    }

    public void OnClickRaceMenu()
    {
        eventMenuController.SetSubInactive();
        SetActiveBlur(false);
        ChangeScene(Game.Constants.SCENE_EVENT_MENU);
    }

    public void OnClickReturn()
    {
        // Leaves to the race menu only when the controller is already at the event list.
        if (!eventMenuController.SetReturn())
        {
            ChangeScene("RaceMenu");
        }
    }

    public void OnClickCancle()
    {
        for (int i = 0; i < departureButtonAnimators.Length; i++)
        {
            departureButtonAnimators[i].enabled = true;
        }
    }

    /// <summary>
    /// While a message box, the run-check window or a common effect is open, this re-enables the
    /// departure animations and reports the key as unhandled. Otherwise it steps back only when
    /// this scene is active and in front.
    /// </summary>
    public bool OnEscape()
    {
        MessageBox[] msgs = GetComponentsInChildren<MessageBox>();
        if (msgs.Length > 0 || raceRunCheck.isOpenWindow() || CommonScene.GetInstance().IsActiveEffect())
        {
            OnClickCancle();
            return false;
        }

        if (IsActiveAndFront())
        {
            OnClickReturn();
            return true;
        }
        return false;
    }

    public void OnClickFarm()
    {
        ChangeScene("Farm");
    }

	public override void Init ()
    {
        base.Init();
    }

    public override void OnShow()
    {
        base.OnShow();
        eventMenuController.Show();
    }

    public override void OnActivate()
    {
        base.OnActivate();
        eventMenuController.OnActivate();
    }

    /// <summary>
    /// The loader is disposed once and then cleared, so calling this again is harmless.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        if (loader != null)
        {
            loader.Dispose();
        }
        loader = null;
    }

    public override IEnumerator LoadAssets()
    {
        yield return base.LoadAssets();

        // A pending exception from each loading step is raised before the next step starts, so a
        // failed bundle load never goes on to the setup, which takes its characters from them.
        ThrowException();

        yield return StartCoroutine(LoadBundles());

        ThrowException();

        yield return StartCoroutine(eventMenuController.Setup(() =>
        {
            OpenScene(Game.Constants.SCENE_INFORMATION_WEB_VIEW, 2);
        }));

        ThrowException();

        SoundPlayer.PlayBgm(SoundConstants.BGM_RACE02);
    }

    void SetRaceData()
    {
        RaceData data = UserData.GetRaceData();
        data.type = GameController.NetworkType.SINGLE;
        data.areaName = "草の島";
        data.stageName = "初めての草原レース";
        data.limitName = "制限時間    01:30:00";
        data.conditionName = "クリア条件：1位でクリア";
        data.color = "#B5FF31FF";
        data.areaId = 1;
        data.stageId = 1;        
    }

    /// <summary>
    /// Copies the confirmation info and the start response into the shared RaceData used by the
    /// race scene. Both end times use the same 14-digit format as OnClickRace.
    /// </summary>
    void SetRaceData(QuestStartResponse response)
    {
        Quest.RaceConfirmation.Info raceConfirmationInfo = eventMenuController.RaceConfirmationInfo;

        RaceData data = UserData.GetRaceData();
        data.countItemId = raceConfirmationInfo.countItemId;
        data.SetStageResponse(response);
        // ここでレース結果の操作を行った場合、
        // レースチェック担当クラスに入っているデータも操作しなければいけない
        data.eventEndTime = DateTime.ParseExact(eventMenuController.RaceConfirmationInfo.end_on, "yyyyMMddHHmmss", null);
        data.eventKeyEndTime = DateTime.ParseExact(eventMenuController.RaceConfirmationInfo.can_play_end_on, "yyyyMMddHHmmss", null);
        data.type = GameController.NetworkType.SINGLE;
        data.areaName = raceConfirmationInfo.areaName;
        data.stageName = raceConfirmationInfo.stageName;
        data.conditionName = raceConfirmationInfo.clearCondition;
        data.color = raceConfirmationInfo.areaColor;
        data.areaNum = 0;
        data.areaId = raceConfirmationInfo.areaId;
        data.stageId = raceConfirmationInfo.stageId;
        data.gold = raceConfirmationInfo.gold;
        data.silver = raceConfirmationInfo.silver;
        data.copper = raceConfirmationInfo.copper;
        data.isStaminaZeroCampaign = raceConfirmationInfo.isCampaign;
    }

    void StartQuest(int stageId, int stageNumber)
    {
        StartCoroutine(ConnectStartQuest(stageId, stageNumber));
    }

    /// <summary>
    /// Later nonzero ids overwrite earlier ones, so at most one event is sent. Example: ids 5, 0
    /// and 9 send a single event with "9"; all zero sends nothing.
    /// </summary>
    void SetBoostItemKpi(int piyoCoinId, int characterExpId, int treasureBoxItemId)
    {
        string value = string.Empty;
        if (piyoCoinId != 0)
        {
            value = piyoCoinId.ToString();
        }
        if (characterExpId != 0)
        {
            value = characterExpId.ToString();
        }
        if (treasureBoxItemId != 0)
        {
            value = treasureBoxItemId.ToString();
        }
        if (!string.IsNullOrEmpty(value))
        {
            StartCoroutine(Analytics.TrackEvent(Analytics.RACE_ITEM, value, 1));
        }
    }

    IEnumerator LoadBundles()
    {
        loader = new AssetLoader();

        // A set, so an appearance shared by several team members is requested only once.
        System.Collections.Generic.HashSet<int> ids = new System.Collections.Generic.HashSet<int>();

        foreach (TeamData team in UserData.GetPlayerData().team)
        {
            foreach (var character in team.characterList)
            {
                ids.Add(character.GetAppearanceId());
            }
        }

        foreach (int id in ids)
        {
            loader.AddCharacterRequest(id);
        }

        yield return StartCoroutine(loader.Load());
    }

    IEnumerator ConnectStartQuest(int stageId, int stageNumber)
    {
        int unitNo = UserData.GetPlayerData().selectTeamId;
        // An item not in the set is sent as id 0.
        int piyoCoinId = piyoCoin.GetIsInSet() ? piyoCoin.Id : 0;
        int characterExpId = characterExp.GetIsInSet() ? characterExp.Id : 0;
        int treasureBoxItemId = treasureBoxItem.GetIsInSet() ? treasureBoxItem.Id : 0;

        Game.Core.Net.EventStartConnection con = new Game.Core.Net.EventStartConnection(stageId, unitNo, piyoCoinId, characterExpId, treasureBoxItemId);
        con.Connect(true);

        while (!con.isDone)
        {
            yield return null;
        }

        // codeによって処理を分ける
        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            Game.Core.Net.QuestStartResponse response = con.GetResponse();

            MasterData.GetInstance().SetStageMaster(response);

            SetRaceData(response);

            // KPI計測（イベント別出発）
            StartCoroutine(Analytics.TrackEvent(Analytics.RACE_SINGLE, response.stage.id, 1));

            // アイテムを使用した場合
            if (response.unit.item != null)
            {
                UserData.GetRaceData().myItemId = StringUtil.ToInt(response.unit.item.item_id);
                // The stored count is the item_num the server returned, minus one.
                PlayerData.SetRaceItemCount(StringUtil.ToInt(response.unit.item.item_id), StringUtil.ToInt(response.unit.item.item_num) - 1);

                StartCoroutine(Analytics.TrackEvent(Analytics.RACE_ITEM, UserData.GetRaceData().myItemId.ToString(), 1));
            }
            else
            {
                UserData.GetRaceData().myItemId = 0;
            }

            SetBoostItemKpi(piyoCoinId, characterExpId, treasureBoxItemId);

            ChangeScene(Game.Constants.SCENE_RACE, true);
        }
        else if (con.responseCode == HttpStatus.BAD_REQUEST)
        {
            // For a bad request the response message picks the dialog. Unknown messages fall back
            // to a generic exception.
            switch (con.GetResponse().message)
            {
                case "dont met conditions":
                    impossibleStart.Setup(eventMenuController.RaceConfirmationInfo.leavingConditions);
                    impossibleStart.gameObject.SetActive(true);
                    SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
                    break;
                case "cant play this area":
                    SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);
                    raceRunCheck.openEndPeriod();
                    break;
                default:
                    if (BaseSystem.GetException() == null)
                    {
                        BaseSystem.SetException(new Exception());
                    }
                    break;
            }
        }
        else if (BaseSystem.GetException() == null)
        {
            BaseSystem.SetException(new Exception());
        }

        BaseSystem.HandlingException();
    }

    /// <summary>
    /// The previous capture is destroyed before a new one replaces it, so at most one captured
    /// texture is held. Turning the blur off only hides the screen and keeps the texture.
    /// </summary>
    public void SetActiveBlur(bool b)
    {
        if (b)
        {
            if (blurImage.texture != null)
            {
                Destroy(blurImage.texture);
            }
            blurImage.texture = ScreenUtil.CaptureScreen(blur, GetBlurCamera());
        }
        blurScreen.SetActive(b);
    }

    /// <summary>
    /// The camera is looked up once and cached. This needs instance to be set.
    /// </summary>
    public static Camera GetBlurCamera()
    {
        if (instance.blurCamera == null)
        {
            instance.blurCamera = instance.blur.GetComponent<Camera>();
        }
        return instance.blurCamera;
    }
}
