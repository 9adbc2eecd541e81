/*
 * Fills and runs the race confirmation dialog for one stage. A caller builds an Info with the
 * texts, island flags, three mission tiers, cost and campaign window, then calls SetDialog.
 * SetDialog copies that data into the UI, greys out inactive island icons, sets up the gold,
 * silver and copper missions, and enables or disables the team and item buttons according to the
 * player's tutorial step. Activating the object fires OnEnable, which hides the item balloon and
 * starts the button's entry animation. Update then redraws the cost every frame from the server
 * clock, so info must be set before the first frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Game.Core.Net;
using Game.Core.Data;
using System;

namespace Quest
{
    public class RaceConfirmation : MonoBehaviour
    {
        [SerializeField]
        private Text message;

        [SerializeField]
        private Text clearCondition;

        [SerializeField]
        private Text leavingConditions;

        [SerializeField]
        private Text clearReward;

        [SerializeField]
        private Text selfBestTime;

        [SerializeField]
        private Text costNumber;

        [SerializeField]
        private Image islandTypeGrass;

        [SerializeField]
        private Image islandTypeFire;

        [SerializeField]
        private Image islandTypeWater;

        [SerializeField]
        private Image islandTypeDesert;

        [SerializeField]
        private Image islandTypeIce;

        [SerializeField]
        private Image islandTypePoison;

        [SerializeField]
        private Mission goldMission;

        [SerializeField]
        private Mission silverMission;

        [SerializeField]
        private Mission copperMission;

        [SerializeField]
        private Flashing check;

        [SerializeField]
        private Button itemButton;

        [SerializeField]
        private Image itemButtonInSet;

        [SerializeField]
        private Image itemButtonSet;

        [SerializeField]
        private Image goalRewardIcon;

        [SerializeField]
        private Text goalRewardText;

        [SerializeField]
        private GameObject balloon;

        [SerializeField]
        private WeatherIcon weatherIcon;

        [SerializeField]
        private Button teamConfirmationButton;

        [SerializeField]
        private GameObject[] missionBallons;

        /// <summary>
        /// Per-tier mission data that SetDialog passes straight to one Mission's Init; rewardId and
        /// kind are forwarded without being read here.
        /// </summary>
        public class MissionInfo
        {
            public string missionName;
            public int missionKey;
            public bool isAchieved;
            public int rewardId;
            public int rewardCount;
            public string rewardName;
            public int kind;
        }

        /// <summary>
        /// Everything the dialog may show for one stage; this class reads only the title,
        /// conditions, reward texts, best time, island flags, cost, campaign window, stage id,
        /// clear gift, weather and the three tiers. selfBestTime is a string that is parsed as
        /// seconds.
        /// </summary>
        public class Info
        {
            public string title;
            public string areaName;
            public int areaId;
            public int stageId;
            public int stageNumber;
            public string stageName;
            public string clearCondition;
            public string leavingConditions;
            public string clearReward;
            public string selfBestTime;
            public int costNumber;
            public bool isCampaign;
            public bool isIslandTypeGrass;
            public bool isIslandTypeWater;
            public bool isIslandTypeFire;
            public bool isIslandTypeDesert;
            public bool isIslandTypeIce;
            public bool isIslandTypePoison;
            public string areaColor;
            public int countItemId;
            public int needItemId;
            public int clearGiftId;
            public string clearItemName;
            public string end_on;
            public string can_play_end_on;
            public string weatherName;
            public string weatherImagePath;

            public DateTime campaignStartPeriod;
            public DateTime campaignEndPeriod;

            /// <summary>
            /// Each tier is preallocated, so SetDialog can read its fields even when the caller
            /// fills none.
            /// </summary>
            public MissionInfo gold = new MissionInfo();
            public MissionInfo silver = new MissionInfo();
            public MissionInfo copper = new MissionInfo();
        }

        /// <summary>
        /// Shown by ConvertTime instead of a time when the stored best time parses to zero.
        /// </summary>
        public const string timeUpText = "記録なし";

        [SerializeField]
        private ButtonAnimationController button;
        /// <summary>
        /// Length of the button's exit animation, stored by InactiveAnim and then used as its wait.
        /// </summary>
        private float inactveTime;
        private bool isCheckActive;
        
        private Info info;

        /// <summary>
        /// Runs on every activation, including the one at the end of SetDialog, so the item balloon
        /// always starts hidden and the button replays its entry animation.
        /// </summary>
        private void OnEnable()
        {
            if (balloon != null) {
                balloon.SetActive(false);
            }
        	TickerController.SetTickerMessage(TickerMaster.SCREEN_RACE_CONFIRMATION, 0, 0);

            StartCoroutine(button.Active());
        }

        /// <summary>
        /// Must run before the dialog's first Update, because Update reads info every frame. It
        /// ends with SetActive(true), which triggers OnEnable if the object was inactive.
        /// </summary>
        public void SetDialog(RaceConfirmation.Info info)
        {
            this.info = info;
            if (QuestScene.GetInstance() != null)
            {
                QuestScene.GetInstance().SetActiveBlur(true);
            }

            message.text = info.title;
            leavingConditions.text = info.leavingConditions;
            clearCondition.text = info.clearCondition;
            clearReward.text = info.clearReward;

            // For example, "83.456" is shown as "01:23:46"; see ConvertTime.
            selfBestTime.text = ConvertTime(Base.Util.StringUtil.ToFloat( info.selfBestTime));

            SetIslandType(islandTypeDesert, info.isIslandTypeDesert);
            SetIslandType(islandTypeFire, info.isIslandTypeFire);
            SetIslandType(islandTypeGrass, info.isIslandTypeGrass);
            SetIslandType(islandTypeIce, info.isIslandTypeIce);
            SetIslandType(islandTypePoison, info.isIslandTypePoison);
            SetIslandType(islandTypeWater, info.isIslandTypeWater);

            // SetHideBallon is handed to each mission as a callback, so a mission can close every
            // open balloon, including the item balloon.
            goldMission.Init(info.gold.missionName, info.gold.isAchieved, info.gold.rewardId, info.gold.rewardCount, info.gold.kind, info.gold.rewardName, SetHideBallon);
            silverMission.Init(info.silver.missionName, info.silver.isAchieved, info.silver.rewardId, info.silver.rewardCount, info.silver.kind, info.silver.rewardName, SetHideBallon);
            copperMission.Init(info.copper.missionName, info.copper.isAchieved, info.copper.rewardId, info.copper.rewardCount, info.copper.kind, info.copper.rewardName, SetHideBallon);

            // マニュアルのプレイ幅拡張シナリオ突破後かどうか
            var isAfterBreakthrough = Tutorial.TutorialScreen.Instance.GetIsAfterBreakthroughTutorial(info.stageId);
            // Steps S3_1, S4_1, S5_2 and S5_3 hide the check marker and enable the team button.
            // S6_1 and S6_2 enable the button and show the marker flashing. At any other step, the
            // stage's breakthrough state decides, and after breakthrough the team button is
            // disabled.
            switch (UserData.GetPlayerData().step)
            {
                case (int)Game.StepType.S3_1:
                case (int)Game.StepType.S4_1:
                case (int)Game.StepType.S5_2:
                case (int)Game.StepType.S5_3:
                    check.gameObject.SetActive(false);
                    teamConfirmationButton.interactable = true;
                	break;
                case (int)Game.StepType.S6_1:
                case (int)Game.StepType.S6_2:
                    teamConfirmationButton.interactable = true;
                    check.gameObject.SetActive(true);
                    check.Run();
                    break;
                default:
                    if (isAfterBreakthrough)
                    {
                        check.gameObject.SetActive(false);
                        teamConfirmationButton.interactable = false;
                    }
                    else
                    {
                        teamConfirmationButton.interactable = true;
                        check.gameObject.SetActive(true);
                        check.Run();
                    }
                    break;
            }

            isCheckActive = check.gameObject.activeSelf;
            
            isCheckActive = false;

            // After breakthrough, the item button is disabled and both of its images are dimmed to
            // half brightness. Otherwise they are restored to full white, so reusing the dialog
            // for another stage resets the look.
            if (isAfterBreakthrough)
            {
                itemButton.interactable = false;
                itemButtonInSet.color = new Color(0.5f, 0.5f, 0.5f, 1f);
                itemButtonSet.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            }
            else
            {
                itemButton.interactable = true;
                itemButtonInSet.color = new Color(1, 1, 1, 1f);
                itemButtonSet.color = new Color(1, 1, 1, 1f);
            }

            // The reward icon, reward text and weather icon are optional references and are
            // skipped when unassigned.
            if (goalRewardIcon != null) {
                goalRewardIcon.sprite = AssetData.GetItemIcon(info.clearGiftId);
            }
            
            if (goalRewardText != null) {
                goalRewardText.text = info.clearItemName;
            }

            if (weatherIcon != null) {
                weatherIcon.Setup(info.weatherName, AssetData.GetWeatherIcon(info.weatherImagePath));
            }
            
            check.gameObject.SetActive(false);
            
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows the item-name balloon for three seconds. Other balloons are closed first.
        /// CancelInvoke drops any pending hide on this component, so a repeated tap restarts the
        /// three-second timer instead of hiding the balloon early.
        /// </summary>
        public void OnClickItemIcon() {
            if (balloon != null) {
                SetHideBallon();
                balloon.SetActive(true);
                CancelInvoke();
                Invoke("InactiveItemName", 3f);
            }
        }

        private void SetHideBallon() {
            // すべて非表示にする
            if (balloon != null) {
                balloon.SetActive(false);
            }

            // Every element of missionBallons must be assigned, because each one is deactivated
            // without a null check.
            if (missionBallons != null) {
                for (int i = 0, im = missionBallons.Length; i < im; i++) {
                    missionBallons[i].SetActive(false);
                }
            }
        }

        private void InactiveItemName()
        {
            balloon.SetActive(false);
        }

        /// <summary>
        /// Recomputes the cost display every frame, so the price switches to or from the campaign
        /// price as the server clock crosses the window without reopening the dialog. Both ends of
        /// the window count as inside: at exactly campaignStartPeriod or campaignEndPeriod the cost
        /// shows as free.
        /// </summary>
        private void Update() {
            
            if (info.isCampaign)
            {
                // キャンペーン期間前
                if (ServerDateTime.Now.CompareTo(info.campaignStartPeriod) < 0)
                {
                    SetCampaign(info.costNumber, false);
                }
                // キャンペーン期間後
                else if (ServerDateTime.Now.CompareTo(info.campaignEndPeriod) > 0)
                {
                    SetCampaign(info.costNumber, false);
                }
                // キャンペーン期間中
                else
                {
                    SetCampaign(info.costNumber, true);
                }
            }
            else
            {
                SetCampaign(info.costNumber, false);
            }
            
            // While isCheckActive is set, the check marker follows
            // PlayerData.CheckSelectTeamTraining every frame, and the activeness tests avoid
            // redundant SetActive calls. Otherwise the marker is forced off.
            if (isCheckActive)
            {
                if (PlayerData.CheckSelectTeamTraining())
                {
                    if (!check.gameObject.GetActive())
                    {
                        check.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (check.gameObject.GetActive())
                    {
                        check.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                check.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// During a campaign, the stamina cost is shown as "0" in the campaign bonus color;
        /// otherwise the real cost is shown in red.
        /// </summary>
        private void SetCampaign(int stamina, bool isCampaign)
        {
            if (isCampaign)
            {
                costNumber.text = "0";
                costNumber.color = Game.Constants.CAMPAIGN_BONUS_COLOR;
            }
            else
            {
                costNumber.text = stamina.ToString();
                costNumber.color = Color.red;
            }
        }


        /// <summary>
        /// Formats seconds as minutes:seconds:hundredths with at least two digits each, or returns
        /// timeUpText for zero. Example 83.456: minute 1, second 23, and the fraction 0.456 rounds
        /// to 0.46, giving "01:23:46". Minutes above 99 print with more digits.
        /// </summary>
        private string ConvertTime(float totalSecond)
        {
            string time = timeUpText;
            if (totalSecond != 0)
            {
                int minute = (int)(totalSecond / 60);
                int second = (int)(totalSecond % 60);
                // Rounds the fractional part to two places. Multiplying it back by 100 and taking
                // modulo 100 gives the hundredths as a number from 0 to 99 for the format below.
                float decimalSecond = Mathf.RoundToInt((totalSecond - (int)totalSecond) * 100) / 100f;
                float decimalSecondInt = decimalSecond * 100 % 100;
                time = string.Format("{0:00}", minute) + ":" + string.Format("{0:00}", second) + ":" + string.Format("{0:00}", decimalSecondInt);
            }
            return time;
        }

        /// <summary>
        /// Active islands are shown in full white. Inactive ones get a half-bright grey with alpha
        /// 1, the same dimming used for the item button.
        /// </summary>
        private void SetIslandType(Image image, bool isActive)
        {
            if (isActive)
            {
                image.color = Color.white;
            }
            else
            {
                image.color = new Color(0.5f, 0.5f, 0.5f);
            }
        }

        /// <summary>
        /// Starts the button's exit animation and waits for its length, so a caller yielding on
        /// this coroutine resumes after the animation ends. If button is unassigned, the wait uses
        /// whatever inactveTime was stored earlier, which is zero at first.
        /// </summary>
        public IEnumerator InactiveAnim()
        {
            if (button != null)
            {
                inactveTime = button.GetInactiveTime();
                StartCoroutine(button.Inactive());
            }
            yield return new WaitForSeconds(inactveTime);
        }
    }
}
