/*
 * Lists the stages of one event area from the stages response that LimitedTime passes to Init.
 * SetEventStages starts the countdown, reads the campaign period, and binds one node per stage
 * sorted by descending number, then sets the scroll focus. Every frame, Update toggles the
 * campaign label against server time and redraws the countdown. A stage tap opens the confirmation
 * and records in RaceData the stage one place earlier in the list, which is the next higher
 * number.
 */
using Base.Util;
using EventMenu.Info;
using EventMenu.Item;
using Game.Core;
using Game.Core.Data;
using Game.Core.Net;
using Present.UI;
using Quest;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EventMenu
{
	public class RaceSelection : MonoBehaviour
	{
		[SerializeField]
		private ScrollController scrollController;

		[SerializeField]
		private Text title;

		[SerializeField]
		private Text itemValidTimeText;

		[SerializeField]
		private GameObject itemValidTimeGameObject;

		[SerializeField]
		private GameObject switchingTimeGameObject;

		[SerializeField]
		private EventMenuController eventMenuController;

		[SerializeField]
		private GameObject campaigns;

		[SerializeField]
		private Image campaignImage;

		private bool isCampaign;

		private DateTime campaignStartPeriod;

		private DateTime campaignEndPeriod;

		private ButtonAnimationController button;

		/// <summary>
		/// Duration read from the button when InactiveAnim last found one. Without a button, the
		/// previous value or 0 is used.
		/// </summary>
		private float inactveTime;

		private string campaignImagePath;

		/// <summary>
		/// Countdown started by SetEventStages and read every frame by Update.
		/// </summary>
		private ItemValidTime itemValidTime = new ItemValidTime();

		public void Init(EventStagesResponse response)
		{
			base.gameObject.SetActive(value: true);
			SetEventStages(response);
		}

		private void OnEnable()
		{
			// Takes the first ButtonAnimationController on this object or its children and plays
			// its active animation.
			button = GetComponentInChildren<ButtonAnimationController>();
			if (button != null)
			{
				StartCoroutine(button.Active());
			}
		}

		/// <summary>
		/// A caller can yield on this to wait for the button's inactive animation. The animation
		/// itself runs in a separate coroutine.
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

		private void Update()
		{
			if (isCampaign)
			{
				// The label is shown only from the campaign start to its end, with both bounds
				// inclusive.
				if (ServerDateTime.Now.CompareTo(campaignStartPeriod) < 0)
				{
					campaigns.SetActive(value: false);
				}
				else if (ServerDateTime.Now.CompareTo(campaignEndPeriod) > 0)
				{
					campaigns.SetActive(value: false);
				}
				else
				{
					campaigns.SetActive(value: true);
					campaignImage.sprite = AssetData.GetCampaignLabel(campaignImagePath);
				}
			}
			else
			{
				campaigns.SetActive(value: false);
			}
			SetValidTimeText(itemValidTime);
		}

		/// <summary>
		/// Does nothing while both time markers are hidden. A value of zero or less shows the
		/// expired text. Example: 3725.2 s rounds up to 3726, giving 6 s, 62 min, then 2 min and 1
		/// h, so the text is "あと01:02:06". Hours are not capped, so 100 hours prints as 100.
		/// </summary>
		private void SetValidTimeText(ItemValidTime itemValidTime)
		{
			if (!itemValidTimeGameObject.activeSelf && !switchingTimeGameObject.activeSelf)
			{
				return;
			}
			float time = itemValidTime.GetTime();
			if (time <= 0f)
			{
				itemValidTimeText.text = "時間切れ";
				return;
			}
			int remaining = Mathf.CeilToInt(time);
			int seconds = remaining % 60;
			remaining /= 60;
			int minutes = remaining % 60;
			int hours = remaining / 60;
			itemValidTimeText.text = "あと" + hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
		}

		/// <summary>
		/// When open_seconds is positive, a countdown to can_play_end_on is started. Kind "2", or a
		/// server time outside the area's start to end window, shows the item-validity marker. Any
		/// other case shows the switching-time marker.
		/// </summary>
		private void SetEventStages(EventStagesResponse response)
		{
			EventDetailData event_area = response.event_area;
			if (StringUtil.ToInt(event_area.open_seconds) > 0)
			{
				DateTime canPlayEndTime = System.DateTime.ParseExact(event_area.can_play_end_on, "yyyyMMddHHmmss", null);
				TimeSpan timeSpan = canPlayEndTime - ServerDateTime.Now;
				if (event_area.kind == "2" || GetIsItemValidTime(event_area))
				{
					itemValidTimeGameObject.SetActive(value: true);
					switchingTimeGameObject.SetActive(value: false);
				}
				else
				{
					itemValidTimeGameObject.SetActive(value: false);
					switchingTimeGameObject.SetActive(value: true);
				}
				itemValidTimeText.gameObject.SetActive(value: true);
				itemValidTime.Run((float)timeSpan.TotalSeconds);
				SetValidTimeText(itemValidTime);
			}
			else
			{
				itemValidTimeText.gameObject.SetActive(value: false);
				itemValidTimeGameObject.SetActive(value: false);
				switchingTimeGameObject.SetActive(value: false);
			}
			title.text = response.event_area.name;
			EventStagesData[] stages = response.stages;
			// Asks for nodes with an upper bound of 99. Stages beyond the returned node count are
			// skipped in the loop.
			RectTransform[] items = scrollController.CreateNode(stages.Length, 99);
			int focusStageNumber = 1;
			if (stages.Length > 0)
			{
				stages = (from n in stages
				orderby StringUtil.ToInt(n.num) descending
				select n).ToArray();
			}
			int areaId = StringUtil.ToInt(event_area.id);
			int campaignIndex = CampaignUtitlty.GetCampaignIndex(response.campaigns, areaId, true);
			campaignStartPeriod = CampaignUtitlty.GetCampaignPeriod(response.campaigns, campaignIndex, true);
			campaignEndPeriod = CampaignUtitlty.GetCampaignPeriod(response.campaigns, campaignIndex, false);
			campaignImagePath = CampaignUtitlty.GetCampaignImagePath(response.campaigns, campaignIndex);
			isCampaign = (campaignStartPeriod != DateTime.MinValue || campaignEndPeriod != DateTime.MinValue);
			for (int i = 0; i < stages.Length; i++)
			{
				if (i >= items.Length)
				{
					break;
				}
				EventStagesData eventStagesData = stages[i];
				RaceSelectionInfo info = new RaceSelectionInfo();
				info.AreaId = areaId;
				info.StageId = StringUtil.ToInt(eventStagesData.id);
				info.Title = eventStagesData.content;
				// Every flag counts as true for any value other than "0".
				info.IsOpenCondition = ((!(eventStagesData.can_play == "0")) ? true : false);
				info.Number = StringUtil.ToInt(eventStagesData.num);
				info.IsGold = ((!(eventStagesData.flg_mission1 == "0")) ? true : false);
				info.IsSilver = ((!(eventStagesData.flg_mission2 == "0")) ? true : false);
				info.IsBronze = ((!(eventStagesData.flg_mission3 == "0")) ? true : false);
				info.IsNewMark = ((!(eventStagesData.flg_new == "0")) ? true : false);
				info.IsClearMark = ((!(eventStagesData.flg_clear == "0")) ? true : false);
				// Copied per iteration, so each tap handler sees its own position in the sorted
				// list.
				int stageNum = i;
				items[i].GetComponent<RaceSelectionItem>().Init(info, delegate(RaceSelectionInfo raceSelectionInfo)
				{
					eventMenuController.OpenRaceConfimation(info);
					RaceData raceData = UserData.GetRaceData();
					// Position 0 holds the highest-numbered stage, so that stage has no next
					// stage.
					if (stageNum > 0)
					{
						raceData.isExistNextStage = true;
						raceData.nextStageId = int.Parse(stages[stageNum - 1].id);
						raceData.nextAreaId = int.Parse(event_area.id);
						raceData.isOpenNextStage = (stages[stageNum - 1].can_play == "1");
					}
					else
					{
						raceData.isExistNextStage = false;
						raceData.nextStageId = 0;
						raceData.nextAreaId = 0;
						raceData.isOpenNextStage = false;
					}
					UserData.GetPlayerData().eventNowStage = raceSelectionInfo.Number;
				});
				// focusStageNumber ends as the largest number among playable stages, and it is
				// never below 1.
				if (info.IsOpenCondition)
				{
					int stageNumber = StringUtil.ToInt(eventStagesData.num);
					if (focusStageNumber < stageNumber)
					{
						focusStageNumber = stageNumber;
					}
				}
			}
			PlayerData playerData = UserData.GetPlayerData();
			// Returning to the remembered area focuses on eventNowStage - 1. Any other area
			// focuses on focusStageNumber.
			if (StringUtil.ToInt(event_area.id) == playerData.lastEventAreaId)
			{
				scrollController.SetFocusY(3, playerData.eventNowStage - 1);
			}
			else
			{
				scrollController.SetFocusY(3, focusStageNumber);
			}
			// Updated after the focus is chosen, so the next visit compares against this area.
			playerData.lastEventAreaId = StringUtil.ToInt(event_area.id);
		}

		/// <summary>
		/// Returns true when the server time is outside the area's start_on to end_on window, with
		/// both ends inclusive.
		/// </summary>
		private bool GetIsItemValidTime(EventDetailData eventArea)
		{
			DateTime startTime = System.DateTime.ParseExact(eventArea.start_on, "yyyyMMddHHmmss", null);
			DateTime endTime = System.DateTime.ParseExact(eventArea.end_on, "yyyyMMddHHmmss", null);
			if (ServerDateTime.Now.CompareTo(startTime) >= 0 && ServerDateTime.Now.CompareTo(endTime) <= 0)
			{
				return false;
			}
			return true;
		}
	}
}
