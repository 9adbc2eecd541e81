/*
 * Runs the event-race menu as a small state machine over four panels: the event list, race
 * selection, race confirmation and team confirmation. nowScene records which panel is in front.
 * Setup must run first. It stores the web-view callback, sets up the farm scene, loads the default
 * event tab and hides every sub-panel. OpenRaceConfimation and OpenTeamConfirmation move forward,
 * and SetReturn steps one panel back. Each server call is a coroutine that polls until the
 * connection is done, fills the shared raceConfirmationInfo or the race list, and passes any
 * failure to BaseSystem's exception handling.
 */
using Base.Util;
using EventMenu.Info;
using Game.Core.Net;
using Quest.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EventMenu
{
    public class EventMenuController : MonoBehaviour
    {
        /// <summary>
        /// Panels tracked in nowScene. SetInactive's switch picks the back step from this value,
        /// and EventMenu means there is nothing left to step back from.
        /// </summary>
        public enum Scene
        {
            EventMenu,
            RaceSelect,
            RaceConfimation,
            TeamConfimation,
        }

        [SerializeField]
        GameObject eventMenu = null;

        [SerializeField]
        GameObject raceSelection = null;

        [SerializeField]
        Quest.QuestFarmScene questFramScene = null;

        /// <summary>
        /// レース一覧からのレースモード
        /// </summary>
        [SerializeField]
        Quest.RaceConfirmation raceConfirmation = null;

        /// <summary>
        /// レースモードからのチーム変え
        /// </summary>
        [SerializeField]
        Quest.TeamConfirmation teamConfirmation = null;

        [SerializeField]
        GameObject raceItemWindow = null;

        [SerializeField]
        LimitedTime limitedTime = null;

        [SerializeField]
        LimitedTime day = null;

        [SerializeField]
        LimitedTime noTimeLimit = null;

        [SerializeField]
        GameObject limitedTimeBackground = null;

        [SerializeField]
        GameObject dayBackground = null;

        [SerializeField]
        GameObject noTimeLimitBackground = null;
        
        [SerializeField]
        Button limitedTimeButton = null;

        [SerializeField]
        Button dayButton = null;

        [SerializeField]
        Button noTimeLimitButton = null;

        [SerializeField]
        RaceSelection raceSelectionData = null;

        [SerializeField]
        Quest.RaceRunCheck runCheck = null;

        /// <summary>
        /// Set back to EventMenu at the end of Setup. Outside classes can also overwrite it through
        /// NowScene, which skips the panel changes that normally go with it.
        /// </summary>
        Scene nowScene = Scene.EventMenu;

        /// <summary>
        /// Kept only for callers of ActiveAreaId; nothing else in this class reads it.
        /// </summary>
        int activeAreaId = 0;

        /// <summary>
        /// Received in Setup and passed to each of the three LimitedTime tabs in
        /// SetDefaultEventType.
        /// </summary>
        Action onWebView = null;

        /// <summary>
        /// True when the confirmation panel was opened straight from GotoNextRace rather than from
        /// the race list. Stepping back then fetches the stage list with GetEventStages instead of
        /// simply re-showing race selection.
        /// </summary>
        bool isInitRaceSelection = false;

        Quest.TeamConfirmation.Info teamConfirmationInfo = new Quest.TeamConfirmation.Info();

        /// <summary>
        /// One instance shared for the life of the controller. GetEventStage overwrites it, and
        /// OpenTeamConfirmation and EventMenuScene read it. A field a response does not set, such
        /// as a reward name whose id is in neither dictionary, keeps its value from the earlier
        /// stage.
        /// </summary>
        Quest.RaceConfirmation.Info raceConfirmationInfo = new Quest.RaceConfirmation.Info();

        /// <summary>
        /// The tab load is awaited before the panels are hidden, so callers that yield on Setup get
        /// a populated event list.
        /// </summary>
        public IEnumerator Setup(Action onWebView)
        {
            this.onWebView = onWebView;

            // 牧場
            questFramScene.Setup();

            // EventMenu
            yield return StartCoroutine(SetDefaultEventType());

            // When the player is heading to the next race the list stays hidden, and Show later
            // opens the confirmation panel directly.
            eventMenu.SetActive(!UserData.GetPlayerData().isGotoNextRace);
            raceSelection.SetActive(false);
            raceConfirmation.gameObject.SetActive(false);
            teamConfirmation.gameObject.SetActive(false);
            raceItemWindow.gameObject.SetActive(false);

            runCheck.Reset();

            nowScene = Scene.EventMenu;
        }

        /// <summary>
        /// Called from EventMenuScene.OnShow. It does nothing unless the next-race flag is set.
        /// </summary>
        public void Show()
        {
            PlayerData player = UserData.GetPlayerData();

            if (player.isGotoNextRace)
            {
                StartCoroutine(GotoNextRace());
            }
        }

        public void OnActivate()
        {
            // The ticker message follows whichever of the two screens is visible when the scene
            // becomes active.
            int screen = raceConfirmation.gameObject.activeSelf ? TickerMaster.SCREEN_RACE_CONFIRMATION : TickerMaster.SCREEN_RACE_EVENT;

            TickerController.SetTickerMessage(screen);
        }

        /// <summary>
        /// Fetches the stage list for the stored next area and opens confirmation for the stored
        /// next stage. It then works out which stage follows and records it in RaceData.
        /// </summary>
        IEnumerator GotoNextRace()
        {
            PlayerData player = UserData.GetPlayerData();

            Game.Core.Net.EventStagesConnection con = new Game.Core.Net.EventStagesConnection(player.nextRaceAreaId);
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            Game.Core.Net.EventStagesResponse response = con.GetResponse();
            // Success needs both an empty error and HTTP OK. Any other result takes the exception
            // path below.
            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                var note = new RaceSelectionInfo();

                note.AreaId = player.nextRaceAreaId;
                note.StageId = player.nextRaceStageId;

                // This starts a separate coroutine, so the flag changes below happen before the
                // confirmation details arrive.
                OpenRaceConfimation(note);

                isInitRaceSelection = true;

                // Cleared so a later Show does not start the same jump again.
                player.isGotoNextRace = false;

                // サーバーからの返却値にソート処理を掛ける
                var eventStages = response.stages;
                if (eventStages.Length > 0)
                {
                    // The sort is descending by stage number, parsed with StringUtil.ToInt.
                    eventStages = eventStages.OrderByDescending(n => StringUtil.ToInt(n.num)).ToArray();
                }
                var nowRaceIndex = -1;
                // The loop keeps the last matching index, or -1 if the old stage is not in the
                // list. int.Parse throws on a non-numeric id.
                for (var index = 0; index < eventStages.Length; index++)
                {
                    if (player.oldRaceStageId == int.Parse(eventStages[index].id))
                    {
                        nowRaceIndex = index;
                    }
                }
                // Example with stage numbers sorted as [4,3,2,1]. If the old stage is at index 3,
                // next is 2 and the entry at index 1 is recorded. At index 1 or 2, or when there
                // is no match, next is 0 or less and nothing is recorded.
                var next = nowRaceIndex - 1;
                if (next > 0)
                {
                    var data = UserData.GetRaceData();
                    data.isExistNextStage = true;
                    data.nextStageId = int.Parse(eventStages[next - 1].id);
                    data.nextAreaId = note.AreaId;
                    // Only the exact string "1" marks the next stage as open.
                    data.isOpenNextStage = (eventStages[next - 1].can_play == "1");
                }
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }

            // Runs on both the success and the failure paths.
            BaseSystem.HandlingException();
        }
        public int ActiveAreaId
        {
            get { return activeAreaId; }
            set { activeAreaId = value; }
        }

        /// <summary>
        /// Hides every sub-panel at once. Race selection is the only one that plays its exit
        /// animation before being hidden, and it does so in its own coroutine.
        /// </summary>
        public void SetSubInactive()
        {
            eventMenu.SetActive(false);
            teamConfirmation.gameObject.SetActive(false);
            raceConfirmation.gameObject.SetActive(false);
            raceItemWindow.gameObject.SetActive(false);
            if (raceSelection.activeSelf)
            {
                StartCoroutine(SetRaceSelectInactive());
            }
        }

        IEnumerator SetRaceSelectInactive()
        {
            yield return raceSelectionData.InactiveAnim();

            raceSelection.SetActive(false);
        }

        /// <summary>
        /// Returns false at the event list so the caller can leave the scene. Otherwise it starts
        /// the back step and returns true before any animation finishes.
        /// </summary>
        public bool SetReturn()
        {
            if (nowScene == Scene.EventMenu)
            {
                return false;
            }

            StartCoroutine(SetInactive());

            return true;
        }

        IEnumerator SetInactive()
        {
            switch (nowScene)
            {
                // The exit animation finishes before the panel is disabled and the event list
                // returns.
                case Scene.RaceSelect:
                    yield return raceSelectionData.InactiveAnim();

                    raceSelection.SetActive(false);

                    eventMenu.SetActive(true);
                    nowScene = Scene.EventMenu;
                    break;

                case Scene.RaceConfimation:
                    raceConfirmation.gameObject.SetActive(false);
                    TickerController.SetTickerMessage(TickerMaster.SCREEN_RACE_EVENT);
                    // When the list was never filled, GetEventStages loads it and sets nowScene
                    // only on success. Until then nowScene still reads RaceConfimation.
                    if (isInitRaceSelection)
                    {
                        PlayerData player = UserData.GetPlayerData();

                        StartCoroutine(GetEventStages(player.nextRaceAreaId, player.isCampaign));
                    }
                    else
                    {
                        raceSelection.SetActive(true);
                        nowScene = Scene.RaceSelect;
                    }
                    break;

                // Steps back to confirmation using the existing raceConfirmationInfo, with no new
                // fetch, and removes the blur added by OpenTeamConfirmation.
                case Scene.TeamConfimation:
                    teamConfirmation.gameObject.SetActive(false);
                    EventMenuScene.GetInstance().SetActiveBlur(false);
                    raceConfirmation.gameObject.SetActive(true);
                    nowScene = Scene.RaceConfimation;
                    break;
            }
        }

        /// <summary>
        /// Returns at once. The panel appears only after GetEventStage's request succeeds.
        /// </summary>
        public void OpenRaceConfimation(RaceSelectionInfo raceSelectionInfo)
        {
            StartCoroutine(GetEventStage(raceSelectionInfo));
        }

        /// <summary>
        /// Needs raceConfirmationInfo filled by an earlier GetEventStage. The confirmation panel is
        /// hidden before the blurred capture is taken.
        /// </summary>
        public void OpenTeamConfirmation()
        {
            raceConfirmation.gameObject.SetActive(false);
            EventMenuScene.GetInstance().SetActiveBlur(true);
            teamConfirmationInfo.Setup(raceConfirmationInfo);

            teamConfirmation.SetDialog(teamConfirmationInfo);

            nowScene = Scene.TeamConfimation;
        }

        public Scene NowScene
        {
            get { return nowScene; }
            set { nowScene = value; }
        }

        /// <summary>
        /// レース確認情報
        /// </summary>
        public Quest.RaceConfirmation.Info RaceConfirmationInfo
        {
            get
            {
                return raceConfirmationInfo;
            }
        }

        public Quest.RaceRunCheck RaceRunCheck
        {
            get { return runCheck; }
        }

        /// <summary>
        /// On success it fills RaceSelection from the response, clears isInitRaceSelection and
        /// moves nowScene to RaceSelect.
        /// </summary>
        IEnumerator GetEventStages(int areaId, bool isCampaign)
        {
            Game.Core.Net.EventStagesConnection con = new Game.Core.Net.EventStagesConnection(areaId);
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            Game.Core.Net.EventStagesResponse response = con.GetResponse();
            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                raceSelection.GetComponent<RaceSelection>().Init(response);

                isInitRaceSelection = false;

                nowScene = Scene.RaceSelect;
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }

            BaseSystem.HandlingException();
        }

        /// <summary>
        /// デフォルトの表示をどうするか決める
        /// </summary>
        /// <returns></returns>
        IEnumerator SetDefaultEventType()
        {
            // For the stored open type, only that tab and its background are shown. Its own button
            // is made non-interactable with its SwitchingImage set off, while the other two are
            // left on. NONE is handled like LIMITED, and any other value leaves every object as it
            // was and loads no area.
            switch (UserData.GetPlayerData().eventOpenType)
            {
                case RaceData.EventOpenType.DAY:
                    limitedTime.gameObject.SetActive(false);
                    day.gameObject.SetActive(true);
                    noTimeLimit.gameObject.SetActive(false);
                    limitedTimeBackground.SetActive(false);
                    dayBackground.SetActive(true);
                    noTimeLimitBackground.SetActive(false);
                    limitedTimeButton.interactable = true;
                    limitedTimeButton.GetComponent<SwitchingImage>().SetIsOn(true);
                    dayButton.interactable = false;
                    dayButton.GetComponent<SwitchingImage>().SetIsOn(false);
                    noTimeLimitButton.interactable = true;
                    noTimeLimitButton.GetComponent<SwitchingImage>().SetIsOn(true);
                    yield return StartCoroutine(day.GetEventArea(true));
                    break;
                case RaceData.EventOpenType.NONE:
                case RaceData.EventOpenType.LIMITED:
                    limitedTime.gameObject.SetActive(true);
                    day.gameObject.SetActive(false);
                    noTimeLimit.gameObject.SetActive(false);
                    limitedTimeBackground.SetActive(true);
                    dayBackground.SetActive(false);
                    noTimeLimitBackground.SetActive(false);
                    limitedTimeButton.interactable = false;
                    limitedTimeButton.GetComponent<SwitchingImage>().SetIsOn(false);
                    dayButton.interactable = true;
                    dayButton.GetComponent<SwitchingImage>().SetIsOn(true);
                    noTimeLimitButton.interactable = true;
                    noTimeLimitButton.GetComponent<SwitchingImage>().SetIsOn(true);
                    yield return StartCoroutine(limitedTime.GetEventArea(true));
                    break;
                case RaceData.EventOpenType.NO_TIME_LIMIT:
                    limitedTime.gameObject.SetActive(false);
                    day.gameObject.SetActive(false);
                    noTimeLimit.gameObject.SetActive(true);
                    limitedTimeBackground.SetActive(false);
                    dayBackground.SetActive(false);
                    noTimeLimitBackground.SetActive(true);
                    limitedTimeButton.interactable = true;
                    limitedTimeButton.GetComponent<SwitchingImage>().SetIsOn(true);
                    dayButton.interactable = true;
                    dayButton.GetComponent<SwitchingImage>().SetIsOn(true);
                    noTimeLimitButton.interactable = false;
                    noTimeLimitButton.GetComponent<SwitchingImage>().SetIsOn(false);
                    yield return StartCoroutine(noTimeLimit.GetEventArea(true));
                    break;
                default:
                    break;
            }

            // All three tabs get the callback and a zero area id whichever tab was loaded, and
            // only after that tab's area request has finished.
            limitedTime.Setup(onWebView);
            day.Setup(onWebView);
            noTimeLimit.Setup(onWebView);
            limitedTime.NowAreaId = 0;
            day.NowAreaId = 0;
            noTimeLimit.NowAreaId = 0;
        }

        /// <summary>
        /// レース詳細を取得して確認画面を開く
        /// </summary>
        IEnumerator GetEventStage(RaceSelectionInfo raceSelectionInfo)
        {
            // Unlike the other requests, success here is judged from the parsed response's status
            // string and not from the connection error or HTTP code.
            Game.Core.Net.EventStageConnection con = new Game.Core.Net.EventStageConnection(raceSelectionInfo.AreaId, raceSelectionInfo.StageId);
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            Game.Core.Net.EventStageResponse response = con.GetResponse();
            if (response != null && response.status == "200")
            {
                var info = raceConfirmationInfo;
                EventDetailData area = response.event_area;
                QuestStagesResponseData stage = response.stage;
                string[] elements = stage.elements;

                info.areaName = area.name;
                info.areaId = StringUtil.ToInt(area.id);
                info.clearCondition = stage.clear_content;
                info.clearGiftId = StringUtil.ToInt(stage.goal_gift_id);
                info.clearReward = stage.goal_gift_num;

                // 島の属性
                info.isIslandTypeGrass = false;
                info.isIslandTypeWater = false;
                info.isIslandTypeDesert = false;
                info.isIslandTypeFire = false;
                info.isIslandTypeIce = false;
                info.isIslandTypePoison = false;
                foreach (string element in elements)
                {
                    switch (element)
                    {
                        case "32":
                            info.isIslandTypeGrass = true;
                            break;
                        case "16":
                            info.isIslandTypeWater = true;
                            break;
                        case "8":
                            info.isIslandTypeDesert = true;
                            break;
                        case "4":
                            info.isIslandTypeFire = true;
                            break;
                        case "2":
                            info.isIslandTypeIce = true;
                            break;
                        case "1":
                            info.isIslandTypePoison = true;
                            break;
                    }
                }

                info.leavingConditions = stage.condition_content;
                // A best time of "0" is replaced by a fixed display text.
                info.selfBestTime = (stage.best_time == "0") ? "記録なし" : stage.best_time;
                info.stageId = StringUtil.ToInt(stage.id);
                info.stageName = stage.name;
                info.stageNumber = StringUtil.ToInt(stage.num);

                // ミッション
                info.gold.missionName = stage.mission1_content;
                info.gold.missionKey = StringUtil.ToInt(stage.mission1_key);
                info.gold.kind = StringUtil.ToInt(stage.mission1_kind);
                // A mission counts as achieved when its flag parses to any nonzero value.
                info.gold.isAchieved = StringUtil.ToInt(stage.flg_mission1) != 0;
                info.gold.rewardId = StringUtil.ToInt(stage.mission1_id);
                info.gold.rewardCount = StringUtil.ToInt(stage.mission1_num);

                info.silver.missionName = stage.mission2_content;
                info.silver.missionKey = StringUtil.ToInt(stage.mission2_key);
                info.silver.kind = StringUtil.ToInt(stage.mission2_kind);
                info.silver.isAchieved = StringUtil.ToInt(stage.flg_mission2) != 0;
                info.silver.rewardId = StringUtil.ToInt(stage.mission2_id);
                info.silver.rewardCount = StringUtil.ToInt(stage.mission2_num);

                info.copper.missionName = stage.mission3_content;
                info.copper.missionKey = StringUtil.ToInt(stage.mission3_key);
                info.copper.kind = StringUtil.ToInt(stage.mission3_kind);
                info.copper.isAchieved = StringUtil.ToInt(stage.flg_mission3) != 0;
                info.copper.rewardId = StringUtil.ToInt(stage.mission3_id);
                info.copper.rewardCount = StringUtil.ToInt(stage.mission3_num);

                info.title = stage.name;
                info.areaColor = area.color;
                info.countItemId = StringUtil.ToInt(area.target_item_id);
                info.needItemId = StringUtil.ToInt(area.need_item_id);
                info.end_on = area.end_on;
                info.can_play_end_on = area.can_play_end_on;
                info.weatherName = stage.weather.name;
                info.weatherImagePath = stage.weather.image_path;

                // キャンペーン
                List<CampaignResponse> campaigns = new List<CampaignResponse>();
                if (response.campaigns != null)
                {
                    for (int index = 0; index < response.campaigns.Count; index++)
                    {
                        if (response.campaigns[index].target_kind == "2")
                        {
                            campaigns.Add(response.campaigns[index]);
                        }
                    }
                }
                int campaignIndex = Quest.CampaignUtitlty.GetCampaignIndex(campaigns, info.areaId, true);
                info.campaignStartPeriod = Quest.CampaignUtitlty.GetCampaignPeriod(campaigns, campaignIndex, true);
                info.campaignEndPeriod = Quest.CampaignUtitlty.GetCampaignPeriod(campaigns, campaignIndex, false);
                info.isCampaign = info.campaignStartPeriod != DateTime.MinValue || info.campaignEndPeriod != DateTime.MinValue;

                // int.Parse throws on a missing or non-numeric stamina value, unlike the
                // StringUtil.ToInt conversions above.
                info.costNumber = int.Parse(stage.stamina);

                // 報酬名
                Dictionary<string, ItemResponseData> items = response.items;
                if (items != null)
                {
                    if (items.ContainsKey(stage.goal_gift_id))
                    {
                        info.clearItemName = items[stage.goal_gift_id].name;
                    }
                    string goldKey = info.gold.rewardId.ToString();
                    if (items.ContainsKey(goldKey))
                    {
                        info.gold.rewardName = items[goldKey].name;
                    }
                    string silverKey = info.silver.rewardId.ToString();
                    if (items.ContainsKey(silverKey))
                    {
                        info.silver.rewardName = items[silverKey].name;
                    }
                    string copperKey = info.copper.rewardId.ToString();
                    if (items.ContainsKey(copperKey))
                    {
                        info.copper.rewardName = items[copperKey].name;
                    }
                }

                Dictionary<string, PresentCharacterData> characters = response.characters;
                if (characters != null)
                {
                    string goldKey = info.gold.rewardId.ToString();
                    if (characters.ContainsKey(goldKey))
                    {
                        info.gold.rewardName = characters[goldKey].name;
                    }
                    string silverKey = info.silver.rewardId.ToString();
                    if (characters.ContainsKey(silverKey))
                    {
                        info.silver.rewardName = characters[silverKey].name;
                    }
                    string copperKey = info.copper.rewardId.ToString();
                    if (characters.ContainsKey(copperKey))
                    {
                        info.copper.rewardName = characters[copperKey].name;
                    }
                }

                // The confirmation panel is filled before race selection is hidden and the state
                // changes.
                raceConfirmation.SetDialog(info);
                raceSelection.SetActive(false);
                nowScene = Scene.RaceConfimation;
            }
            else if (response != null)
            {
                // These two server messages open RaceRunCheck dialogs instead of raising an error.
                // Any other message raises a generic exception if none is pending.
                if (response.message == "cant play this area")
                {
                    runCheck.openIitemTimeout();
                }
                else if (response.message == "term expired")
                {
                    runCheck.openEndPeriod();
                }
                else if (BaseSystem.GetException() == null)
                {
                    BaseSystem.SetException(new Exception());
                }
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }

            BaseSystem.HandlingException();
        }
    }
}
