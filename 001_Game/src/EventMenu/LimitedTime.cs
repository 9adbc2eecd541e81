/*
 * Shows one category of event areas (day-of-week, limited-period or no-time-limit) as a looping
 * banner carousel and turns a banner tap into a stage list. When the object is enabled after
 * Setup, GetEventArea fetches the areas, filters and sorts them, picks a focused area and loads
 * the banner textures. It then builds limitedTimeInfos rotated so the focused area sits at the
 * centre node, and CreateItem binds the nodes. A tap either opens an item-gate dialog, whose
 * confirmation runs GetEventOpen, or goes straight to GetEventStages, which fades into
 * RaceSelection. CreateItem returns early until GetEventArea has filled limitedTimeItems.
 */
using Base.Util;
using EventMenu.Info;
using EventMenu.Item;
using EventMenu.UI;
using Game.Core;
using Game.Core.Data;
using Game.Core.Net;
using Quest;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EventMenu
{
	public class LimitedTime : MonoBehaviour
	{
		[SerializeField]
		private ScrollRectSnap scrollController;

		[SerializeField]
		private RaceSelection raceSelection;

		[SerializeField]
		private GameObject eventMenu;

		[SerializeField]
		private EventMenuController eventMenuController;

		[SerializeField]
		private ConditionalEventItemYes conditionalEventItemYes;

		[SerializeField]
		private ConditionalEventItemNo conditionalEventItemNo;

		[SerializeField]
		private Fade fade;

		[SerializeField]
		private AnimationCurve animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		[SerializeField]
		private float duration = 0.5f;

		[SerializeField]
		private LimitedTimeInfo.Category eventCategory;

		[SerializeField]
		private Quest.OkEventDialog endPeriod;

		[SerializeField]
		private Congraturations congraturations;

		/// <summary>
		/// Number of infos whose banner is currently displayed. SetActiveLimitedTime recomputes it
		/// and hands it to the scroll controller as the node count.
		/// </summary>
		private int activeLimitedTimeNumber;

		private int oldCurrentNodeNumber;

		/// <summary>
		/// Count of reused carousel nodes. The centre node index is (maxNodeNumber - 1) / 2, which
		/// is 2 for the default of 5. GetEventArea reads items[0] to items[maxNodeNumber - 1], so
		/// the scroll controller must return at least this many.
		/// </summary>
		private int maxNodeNumber = 5;

		private int centerNumber;

		/// <summary>
		/// Callback from Setup. Every banner's second handler invokes it when it is non-null.
		/// </summary>
		private Action onWebView;

		/// <summary>
		/// Area whose stages were last fetched successfully. The end-period dialog resets it to 0
		/// when it closes.
		/// </summary>
		private int nowAreaId;

		/// <summary>
		/// Set by Setup. OnEnable starts the fetch only when this is true.
		/// </summary>
		private bool isReady;

		private LimitedTimeItem[] limitedTimeItems;

		private LimitedTimeInfo[] limitedTimeInfos;

		public int NowAreaId
		{
			get
			{
				return nowAreaId;
			}
			set
			{
				nowAreaId = value;
			}
		}

		/// <summary>
		/// Call this before the object is enabled. Calling it later stores the callback but does
		/// not start a fetch.
		/// </summary>
		public void Setup(Action onWebView)
		{
			this.onWebView = onWebView;
			isReady = true;
		}

		public void OnClickEndPeriod()
		{
		}

		/// <summary>
		/// Maps the serialized category to the player's event open type. When that type differs
		/// from the stored one, lastEventAreaId is cleared, so focus remembered for another
		/// category is not applied here.
		/// </summary>
		private void OnEnable()
		{
			PlayerData playerData = UserData.GetPlayerData();
			RaceData.EventOpenType eventOpenType = playerData.eventOpenType;
			switch (eventCategory)
			{
			case LimitedTimeInfo.Category.Day:
				playerData.eventOpenType = RaceData.EventOpenType.DAY;
				break;
			case LimitedTimeInfo.Category.LimitedTime:
				playerData.eventOpenType = RaceData.EventOpenType.LIMITED;
				break;
			case LimitedTimeInfo.Category.NoTimeLimit:
				playerData.eventOpenType = RaceData.EventOpenType.NO_TIME_LIMIT;
				break;
			default:
				playerData.eventOpenType = RaceData.EventOpenType.NONE;
				break;
			}
			if (eventOpenType != playerData.eventOpenType)
			{
				playerData.lastEventAreaId = 0;
			}
			if (limitedTimeItems != null)
			{
				// Relies on limitedTimeItems holding maxNodeNumber entries, which GetEventArea
				// guarantees.
				for (int i = 0; i < maxNodeNumber; i++)
				{
					limitedTimeItems[i].Init();
				}
			}
			if (isReady)
			{
				StartCoroutine(GetEventArea());
			}
		}

		/// <summary>
		/// Converts the scroll controller's signed node position into an info index, counting only
		/// displayed banners, then fills nodes outward from the centre. Example: infos [A shown, B
		/// hidden, C shown] with currentNodeNumber 1. At i=0 the index becomes 0 (A). At i=1 it
		/// becomes 1, B is hidden, so it moves on to 2. The centre therefore shows C.
		/// </summary>
		private void CreateItem()
		{
			if (limitedTimeItems == null)
			{
				return;
			}
			SetActiveLimitedTime();
			// With no displayed banner, the skipping loops below would never stop, so the nodes
			// are left as they are.
			if (activeLimitedTimeNumber <= 0)
			{
				return;
			}
			int centerIndex = (maxNodeNumber - 1) / 2;
			RectTransform[] items = scrollController.Items;
			int currentNodeNumber = scrollController.CurrentNodeNumber;
			int currentInfoIndex;
			if (currentNodeNumber >= 0)
			{
				currentInfoIndex = -1;
				for (int i = 0; i <= currentNodeNumber; i++)
				{
					// Mathf.Repeat wraps the index into range, including for negative values; for
					// example, Repeat(-1, 3) is 2.
					currentInfoIndex = (int)Mathf.Repeat(currentInfoIndex + 1, limitedTimeInfos.Length);
					while (!limitedTimeInfos[(int)Mathf.Repeat(currentInfoIndex, limitedTimeInfos.Length)].IsBannerDisplay)
					{
						currentInfoIndex = (int)Mathf.Repeat(currentInfoIndex + 1, limitedTimeInfos.Length);
					}
				}
			}
			else
			{
				// Negative node numbers walk backwards from info 0. With n infos, one step gives
				// Repeat(-1, n) = n - 1, and hidden banners are skipped in the same direction.
				currentInfoIndex = 0;
				for (int j = 0; j < -currentNodeNumber; j++)
				{
					currentInfoIndex = (int)Mathf.Repeat(currentInfoIndex - 1, limitedTimeInfos.Length);
					while (!limitedTimeInfos[(int)Mathf.Repeat(currentInfoIndex, limitedTimeInfos.Length)].IsBannerDisplay)
					{
						currentInfoIndex = (int)Mathf.Repeat(currentInfoIndex - 1, limitedTimeInfos.Length);
					}
				}
			}
			// Fills the nodes left of centre, moving backwards from currentInfoIndex and skipping hidden
			// banners. With the default of 5 nodes that is items[1] and then items[0].
			int offset = -1;
			for (int k = centerIndex - 1; k >= 0; k--)
			{
				LimitedTimeItem limitedTimeItem = items[k].GetComponent<LimitedTimeItem>();
				while (!limitedTimeInfos[(int)Mathf.Repeat(currentInfoIndex + offset, limitedTimeInfos.Length)].IsBannerDisplay)
				{
					offset--;
				}
				SetItem(limitedTimeItem, (int)Mathf.Repeat(currentInfoIndex + offset, limitedTimeInfos.Length));
				offset--;
			}
			// Fills the centre node and the nodes to its right, moving forwards from currentInfoIndex. The
			// centre node gets currentInfoIndex itself, since offset starts at 0.
			offset = 0;
			for (int l = centerIndex; l < maxNodeNumber; l++)
			{
				LimitedTimeItem limitedTimeItem = items[l].GetComponent<LimitedTimeItem>();
				while (!limitedTimeInfos[(int)Mathf.Repeat(currentInfoIndex + offset, limitedTimeInfos.Length)].IsBannerDisplay)
				{
					offset++;
				}
				SetItem(limitedTimeItem, (int)Mathf.Repeat(currentInfoIndex + offset, limitedTimeInfos.Length));
				offset++;
			}
		}

		/// <summary>
		/// Binds a node to the info at itemIndex and gives it two handlers. The first handles a tap
		/// on the banner, and the second runs onWebView when that is set.
		/// </summary>
		private void SetItem(LimitedTimeItem limitedTimeItem, int itemIndex)
		{
			limitedTimeItem.Init(limitedTimeInfos[itemIndex], delegate(LimitedTimeInfo limitedTimeInfo)
			{
				// IsEventPlayCondition is true when the area lacks either can-play time (see
				// GetEventArea). Such areas go through an item check before the stages are opened.
				if (limitedTimeInfo.IsEventPlayCondition)
				{
					// Equal counts pass; for example, 3 held against 3 required opens the "yes"
					// dialog. Its confirmation calls the open request before the stage fetch.
					if (limitedTimeInfo.NumberItemPossession >= limitedTimeInfo.ItemRequiredNumber)
					{
						conditionalEventItemYes.Init(limitedTimeInfo, delegate
						{
							StartCoroutine(GetEventOpen(limitedTimeInfo));
						});
					}
					else
					{
						conditionalEventItemNo.Init(limitedTimeInfo);
					}
				}
				else
				{
					MoveRaceSelection(limitedTimeInfo);
				}
			}, delegate
			{
				if (onWebView != null)
				{
					onWebView();
				}
			});
		}

		private void MoveRaceSelection(LimitedTimeInfo limitedTimeInfo)
		{
			StartCoroutine(GetEventStages(limitedTimeInfo));
		}

		/// <summary>
		/// Refreshes every info's banner visibility while keeping the same area under the glow.
		/// glowIndex counts displayed banners from zero. The method finds the info at that position
		/// before and after UpdateBannerDisplay and shifts the scroll index by the difference.
		/// Example: displayed [0,1,3] with glowIndex 1 gives old 1. If info 1 hides, displayed is
		/// [0,3] and new is 3, so the index moves by 2. If fewer banners are displayed than
		/// glowIndex + 1, the index stays 0.
		/// </summary>
		private void SetActiveLimitedTime()
		{
			int glowIndex = scrollController.GetGlowIndex();
			int displayCount = 0;
			int oldGlowInfoIndex = 0;
			for (int i = 0; i < limitedTimeInfos.Length; i++)
			{
				if (limitedTimeInfos[i].IsBannerDisplay)
				{
					displayCount++;
					if (displayCount > glowIndex)
					{
						oldGlowInfoIndex = i;
						break;
					}
				}
			}
			for (int j = 0; j < limitedTimeInfos.Length; j++)
			{
				limitedTimeInfos[j].UpdateBannerDisplay();
			}
			displayCount = 0;
			int newGlowInfoIndex = 0;
			for (int k = 0; k < limitedTimeInfos.Length; k++)
			{
				if (limitedTimeInfos[k].IsBannerDisplay)
				{
					displayCount++;
					if (displayCount > glowIndex)
					{
						newGlowInfoIndex = k;
						break;
					}
				}
			}
			// Only a forward move is corrected. When banners ahead of the highlighted one
			// disappear, newGlowInfoIndex is below oldGlowInfoIndex and no shift is made.
			if (oldGlowInfoIndex < newGlowInfoIndex)
			{
				scrollController.AddHorizontalIndex(newGlowInfoIndex - oldGlowInfoIndex);
			}
			activeLimitedTimeNumber = 0;
			for (int l = 0; l < limitedTimeInfos.Length; l++)
			{
				if (limitedTimeInfos[l].IsBannerDisplay)
				{
					activeLimitedTimeNumber++;
				}
			}
			// The scroll controller's node count becomes the number of displayed banners.
			scrollController.SetNumber(activeLimitedTimeNumber);
		}

		private string GetDisplayTime(string time)
		{
			time = time.Insert(4, ".");
			time = time.Insert(7, ".");
			time = time.Insert(10, " ");
			time = time.Insert(13, ":");
			time = time.Remove(16);
			return time;
		}

		/// <summary>
		/// Sends the open request for an item-gated area and polls once per frame until it
		/// finishes. On success it continues to the stage fetch. The message "term expired" opens
		/// the end-period dialog, and any other failure records a generic exception unless one is
		/// already pending. HandlingException runs at the end on every path.
		/// </summary>
		private IEnumerator GetEventOpen(LimitedTimeInfo limitedTimeInfo)
		{
			EventOpenConnection con = new EventOpenConnection(limitedTimeInfo.AreaId);
			con.Connect();
			while (!con.isDone)
			{
				yield return null;
			}
			EventOpenResponse response = con.GetResponse();
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				MoveRaceSelection(limitedTimeInfo);
			}
			else if (response != null)
			{
				if (response.message == "term expired")
				{
					eventMenuController.RaceRunCheck.openEndPeriod();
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

		/// <summary>
		/// Fetches all event areas and builds the carousel for this category. When isFirst is true,
		/// a failure leaves the exception set without handling it here.
		/// </summary>
		public IEnumerator GetEventArea(bool isFirst = false)
		{
			EventAreaConnection con = new EventAreaConnection();
			con.Connect();
			while (!con.isDone)
			{
				yield return null;
			}
			EventAreaResponse response = con.GetResponse();
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				// Input is blocked while the carousel is built. It is released only after the
				// nodes are bound, inside the items != null branch.
				Tutorial.TutorialScreen.Instance.SetBlock(isActive: true);
				EventDetailData[] eventDetailData = null;
				if (eventCategory == LimitedTimeInfo.Category.Day)
				{
					// The Day category uses the dows list as it is. Terms are filtered by kind "2"
					// for LimitedTime and by kind "3" for any other category. A null list becomes
					// empty.
					eventDetailData = response.event_areas.dows ?? new EventDetailData[0];
				}
				else if (eventCategory == LimitedTimeInfo.Category.LimitedTime)
				{
					eventDetailData = (from x in response.event_areas.terms ?? new EventDetailData[0]
					where x.kind == "2"
					select x).ToArray();
				}
				else
				{
					eventDetailData = (from x in response.event_areas.terms ?? new EventDetailData[0]
					where x.kind == "3"
					select x).ToArray();
				}
				// Higher priority comes first. Areas with equal priority keep their response
				// order, since OrderByDescending is a stable sort.
				eventDetailData = (from n in eventDetailData
				orderby StringUtil.ToInt(n.priority) descending
				select n).ToArray();
				int focusIndex = 0;
				// For the Day category, focus goes to the first area by priority whose start to
				// end window contains the server time, with both ends inclusive. If none matches,
				// focus stays at 0.
				if (eventCategory == LimitedTimeInfo.Category.Day)
				{
					for (int j = 0; j < eventDetailData.Length; j++)
					{
						DateTime startTime = DateTime.ParseExact(eventDetailData[j].start_on, "yyyyMMddHHmmss", null);
						DateTime endTime = DateTime.ParseExact(eventDetailData[j].end_on, "yyyyMMddHHmmss", null);
						if (ServerDateTime.Now.CompareTo(startTime) >= 0 && ServerDateTime.Now.CompareTo(endTime) <= 0)
						{
							focusIndex = j;
							break;
						}
					}
				}
				// A remembered area id overrides that choice, but only when the area is still in
				// the filtered list.
				if (UserData.GetPlayerData().lastEventAreaId != 0)
				{
					for (int k = 0; k < eventDetailData.Length; k++)
					{
						if (UserData.GetPlayerData().lastEventAreaId == StringUtil.ToInt(eventDetailData[k].id))
						{
							focusIndex = k;
							break;
						}
					}
				}
				// Node index i is bound to info index i + centre, wrapped. This matches the
				// rotation below; for example, node 0 maps to info 2, which holds the focused
				// area.
				RectTransform[] items = scrollController.CreateNode(eventDetailData.Length, eventDetailData.Length, delegate(int index, RectTransform item)
				{
					SetItem(item.GetComponent<LimitedTimeItem>(), (int)Mathf.Repeat(index + (maxNodeNumber - 1) / 2, limitedTimeInfos.Length));
				}, null, focusIndex);
				if (items != null)
				{
					AssetLoader loader = new AssetLoader();
					List<string> imagePathList = new List<string>();
					for (int l = 0; l < eventDetailData.Length; l++)
					{
						// Identical image paths are requested only once. The load is awaited
						// before textures are read at the Banner assignment.
						if (!imagePathList.Contains(eventDetailData[l].image_path))
						{
							imagePathList.Add(eventDetailData[l].image_path);
						}
					}
					for (int i = 0; i < imagePathList.Count; i++)
					{
						loader.AddTextureRequest(imagePathList[i]);
					}
					yield return StartCoroutine(loader.Load());
					// Reads the first maxNodeNumber nodes, so CreateNode must have returned at
					// least that many.
					limitedTimeItems = new LimitedTimeItem[maxNodeNumber];
					for (int m = 0; m < maxNodeNumber; m++)
					{
						limitedTimeItems[m] = items[m].GetComponent<LimitedTimeItem>();
					}
					// Both arrays are replaced on every successful fetch. Infos from a previous
					// fetch are discarded.
					limitedTimeInfos = new LimitedTimeInfo[eventDetailData.Length];
					for (int n = 0; n < limitedTimeInfos.Length; n++)
					{
						// Rotates the data so that info index (maxNodeNumber-1)/2 holds the
						// focused area. For example, with 7 areas and focusIndex 4, n=2 maps to
						// (2+4-2+7)%7 = 4.
						int dataIndex = (n + focusIndex - (maxNodeNumber - 1) / 2 + limitedTimeInfos.Length) % limitedTimeInfos.Length;
						limitedTimeInfos[n] = new LimitedTimeInfo();
						// If the required item is not in the item table, ItemName and ItemIcon
						// keep their defaults.
						if (response.items != null && response.items.ContainsKey(eventDetailData[dataIndex].need_item_id))
						{
							limitedTimeInfos[n].ItemName = response.items[eventDetailData[dataIndex].need_item_id].name;
							limitedTimeInfos[n].ItemIcon = AssetData.GetItemIcon(eventDetailData[dataIndex].need_item_id);
						}
						// The held count comes from the first member item with a matching id. It
						// stays at its default when none matches.
						if (response.member_items != null)
						{
							for (int i = 0; i < response.member_items.Length; i++)
							{
								if (eventDetailData[dataIndex].need_item_id == response.member_items[i].item_id)
								{
									limitedTimeInfos[n].NumberItemPossession = StringUtil.ToInt(response.member_items[i].item_num);
									break;
								}
							}
						}
						limitedTimeInfos[n].EventCategory = eventCategory;
						limitedTimeInfos[n].AreaId = StringUtil.ToInt(eventDetailData[dataIndex].id);
						// Any flg_new value other than "0", including an empty one, marks the area
						// as new. The clear and complete marks also require a non-empty value.
						limitedTimeInfos[n].IsNewMark = ((!(eventDetailData[dataIndex].flg_new == "0")) ? true : false);
						limitedTimeInfos[n].IsClearMark = ((!(eventDetailData[dataIndex].flg_clear == "0") && !string.IsNullOrEmpty(eventDetailData[dataIndex].flg_clear)) ? true : false);
						limitedTimeInfos[n].IsCompleteMark = ((!(eventDetailData[dataIndex].flg_complete == "0") && !string.IsNullOrEmpty(eventDetailData[dataIndex].flg_complete)) ? true : false);
						if (string.IsNullOrEmpty(eventDetailData[dataIndex].can_play_start_on) || string.IsNullOrEmpty(eventDetailData[dataIndex].can_play_end_on))
						{
							limitedTimeInfos[n].IsEventPlayCondition = true;
						}
						else
						{
							limitedTimeInfos[n].IsEventPlayCondition = false;
						}
						limitedTimeInfos[n].ItemRequiredNumber = StringUtil.ToInt(eventDetailData[dataIndex].need_item_num);
						limitedTimeInfos[n].EventStatement = eventDetailData[dataIndex].content;
						limitedTimeInfos[n].EventDuration = eventDetailData[dataIndex].end_text;
						// ParseExact with yyyyMMddHHmmss throws FormatException when start_on or
						// end_on does not match that pattern exactly.
						limitedTimeInfos[n].EventStartTime = DateTime.ParseExact(eventDetailData[dataIndex].start_on, "yyyyMMddHHmmss", null);
						limitedTimeInfos[n].EventEndTime = DateTime.ParseExact(eventDetailData[dataIndex].end_on, "yyyyMMddHHmmss", null);
						if (!string.IsNullOrEmpty(eventDetailData[dataIndex].can_play_start_on))
						{
							limitedTimeInfos[n].CanPlayStartTime = DateTime.ParseExact(eventDetailData[dataIndex].can_play_start_on, "yyyyMMddHHmmss", null);
						}
						if (!string.IsNullOrEmpty(eventDetailData[dataIndex].can_play_end_on))
						{
							limitedTimeInfos[n].CanPlayEndTime = DateTime.ParseExact(eventDetailData[dataIndex].can_play_end_on, "yyyyMMddHHmmss", null);
						}
						limitedTimeInfos[n].IsEventDuration = true;
						int campaignIndex = CampaignUtitlty.GetCampaignIndex(response.campaigns, limitedTimeInfos[n].AreaId, true);
						limitedTimeInfos[n].CampaignStartPeriod = CampaignUtitlty.GetCampaignPeriod(response.campaigns, campaignIndex, true);
						limitedTimeInfos[n].CampaignEndPeriod = CampaignUtitlty.GetCampaignPeriod(response.campaigns, campaignIndex, false);
						limitedTimeInfos[n].CampaignImagePath = CampaignUtitlty.GetCampaignImagePath(response.campaigns, campaignIndex);
						// The campaign flag is set when either period differs from
						// DateTime.MinValue, which GetCampaignPeriod returns for a missing period.
						limitedTimeInfos[n].IsCampaign = (limitedTimeInfos[n].CampaignStartPeriod != DateTime.MinValue || limitedTimeInfos[n].CampaignEndPeriod != DateTime.MinValue);
						limitedTimeInfos[n].CurrentTime = null;
						limitedTimeInfos[n].Infomation = eventDetailData[dataIndex].news_id;
						limitedTimeInfos[n].DayOfWeeks = eventDetailData[dataIndex].dows;
						limitedTimeInfos[n].OpenSecond = StringUtil.ToInt(eventDetailData[dataIndex].open_seconds);
						limitedTimeInfos[n].Kind = StringUtil.ToInt(eventDetailData[dataIndex].kind);
						// There is no countdown when open_seconds or can_play is "0". Otherwise
						// can_play_end_on must parse, and the countdown starts from the seconds
						// left; for example, 90 minutes past server now gives 5400.
						if (eventDetailData[dataIndex].open_seconds == "0" || eventDetailData[dataIndex].can_play == "0")
						{
							limitedTimeInfos[n].ItemValidTime = null;
						}
						else
						{
							DateTime canPlayEndTime = DateTime.ParseExact(eventDetailData[dataIndex].can_play_end_on, "yyyyMMddHHmmss", null);
							TimeSpan timeSpan = canPlayEndTime - ServerDateTime.Now;
							limitedTimeInfos[n].ItemValidTime = new ItemValidTime((float)timeSpan.TotalSeconds);
						}
						limitedTimeInfos[n].Banner = loader.GetTexture(eventDetailData[dataIndex].image_path);
					}
					loader.Dispose();
					CreateItem();
					Tutorial.TutorialScreen.Instance.SetBlock(isActive: false);
				}
				// Shows the clear-gift dialog. The area name is searched in terms and then in
				// dows, so a later match wins and a dows match overrides a terms match. The item
				// name stays empty when the id is not in the table.
				if (response.area_clear_gift != null)
				{
					int id = StringUtil.ToInt(response.area_clear_gift.id);
					int itemNumber = StringUtil.ToInt(response.area_clear_gift.num);
					string areaName = string.Empty;
					if (response.event_areas.terms != null)
					{
						for (int i = 0; i < response.event_areas.terms.Length; i++)
						{
							if (response.event_areas.terms[i].id == response.area_clear_gift.area_id)
							{
								areaName = response.event_areas.terms[i].name;
							}
						}
					}
					if (response.event_areas.dows != null)
					{
						for (int i = 0; i < response.event_areas.dows.Length; i++)
						{
							if (response.event_areas.dows[i].id == response.area_clear_gift.area_id)
							{
								areaName = response.event_areas.dows[i].name;
							}
						}
					}
					string itemName = string.Empty;
					if (response.items.ContainsKey(response.area_clear_gift.id))
					{
						itemName = response.items[response.area_clear_gift.id].name;
					}
					congraturations.SetDialog(0, areaName, null, isDifficultyRelease: false, false, id, itemName, itemNumber);
				}
			}
			else
			{
				// Failure path: a generic exception is recorded only if none is pending.
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
				if (!isFirst)
				{
					BaseSystem.HandlingException();
				}
			}
		}

		/// <summary>
		/// Fetches the stages for one area. On success it remembers the area, fades in, swaps the
		/// menu for RaceSelection inside the fade-in callback, and then fades out. A 400 response
		/// with "term expired" shows the end-period dialog, and other failures record a generic
		/// exception. HandlingException runs at the end.
		/// </summary>
		private IEnumerator GetEventStages(LimitedTimeInfo limitedTimeInfo)
		{
			EventStagesConnection con = new EventStagesConnection(limitedTimeInfo.AreaId);
			con.Connect();
			while (!con.isDone)
			{
				yield return null;
			}
			EventStagesResponse response = con.GetResponse();
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				nowAreaId = limitedTimeInfo.AreaId;
				// The scene switch happens in the fade-in callback, so the view changes only while
				// the screen is covered.
				fade.SetFadeIn(animationCurve, duration, delegate
				{
					UserData.GetPlayerData().isCampaign = limitedTimeInfo.IsCampaign;
					raceSelection.Init(response);
					eventMenu.SetActive(value: false);
					eventMenuController.NowScene = EventMenuController.Scene.RaceSelect;
					fade.SetFadeOut(animationCurve, duration, delegate
					{
					});
				});
			}
			else if (con.responseCode == HttpStatus.BAD_REQUEST)
			{
				string message = con.GetResponse().message;
				if (!(message == "term expired"))
				{
					if (BaseSystem.GetException() == null)
					{
						BaseSystem.SetException(new Exception());
					}
				}
				else
				{
					endPeriod.Setup(delegate
					{
						NowAreaId = 0;
					});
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
