/*
 * Holds the data for one entry in the limited-time event list: schedule times, display flags,
 * campaign period, item-condition data, sprites and a web-view callback. Every property reads and
 * writes its field with no validation. The only logic is UpdateBannerDisplay, which derives
 * IsBannerDisplay from the category and the current server time. LimitedTimeItem reads an instance
 * to lay out a banner row, and its Update and SetValidTimeText write IsEventPlayCondition back
 * while the row is shown.
 */
using System;
using UnityEngine;
using Game.Core.Net;

namespace EventMenu.Info
{
	public class LimitedTimeInfo
	{
		/// <summary>
		/// Day entries always get IsBannerDisplay true in UpdateBannerDisplay. LimitedTimeItem also
		/// gives them a switching-time display and a weekday-based play condition.
		/// </summary>
		public enum Category
		{
			LimitedTime,
			Day,
			NoTimeLimit,
		}

		private int			areaId;
		private Category	eventCategory;
		private bool		isBannerDisplay;
		/// <summary>
		/// Preformatted text that LimitedTimeItem copies into both its normal and its endless
		/// duration labels.
		/// </summary>
		private string		eventDuration;
		private DateTime	eventStartTime;
		private DateTime	eventEndTime;
		private DateTime	canPlayStartTime;
		private DateTime	canPlayEndTime;
		private bool		isEventDuration;
		private string		eventStatement;
		/// <summary>
		/// Read by LimitedTimeItem as a news id: null or "0" hides the info button, and any other
		/// value is looked up in the news response when the button is clicked.
		/// </summary>
		private string		infomation;
		private bool		isNewMark;
		private bool		isClearMark;
		private bool		isCompleteMark;

		private bool		isCampaign;
		private DateTime	campaignStartPeriod;
		private DateTime	campaignEndPeriod;
		private string		campaignImagePath;
		/// <summary>
		/// Null means the entry has no countdown, and LimitedTimeItem then hides every countdown
		/// widget.
		/// </summary>
		private ItemValidTime	itemValidTime;
		/// <summary>
		/// True makes LimitedTimeItem show the key icon and message over a darkened banner. It is
		/// recomputed every frame for Day entries and forced to true once the countdown reaches
		/// zero.
		/// </summary>
		private bool		isEventPlayCondition;
		private bool		isItemCondition;
		private int			numberItemPossession;
		private int			itemRequiredNumber;
		private string		itemName;
		private CurrentTime	currentTime;

		private Sprite		itemIcon;
		private Sprite		banner;

		private Action		onWebView;

		/// <summary>
		/// Weekday codes compared with the server's current weekday by
		/// LimitedTimeItem.GetIsActiveDayOfWeek. LimitedTimeItem.Update reads its Length for Day
		/// entries, so it must be set for those.
		/// </summary>
		private string[]	dayOfWeeks;
		public int AreaId
		{
			get { return areaId; }
			set { areaId = value; }
		}

		public Category EventCategory
		{
			get { return eventCategory ; }
			set { eventCategory = value; }
		}

		public bool IsBannerDisplay
		{
			get								{ return isBannerDisplay; }
			set								{ isBannerDisplay = value; }
		}

		public string EventDuration
		{
			get								{ return eventDuration; }
			set								{ eventDuration = value; }
		}

		public DateTime EventStartTime
		{
			get								{ return eventStartTime; }
			set								{ eventStartTime = value; }
		}

		public DateTime EventEndTime
		{
			get								{ return eventEndTime; }
			set								{ eventEndTime = value; }
		}

		public DateTime CanPlayStartTime
		{
			get								{ return canPlayStartTime; }
			set								{ canPlayStartTime = value; }
		}

		public DateTime CanPlayEndTime
		{
			get								{ return canPlayEndTime; }
			set								{ canPlayEndTime = value; }
		}

		public bool IsEventDuration
		{
			get								{ return isEventDuration; }
			set								{ isEventDuration = value; }
		}

		public string EventStatement
		{
			get								{ return eventStatement; }
			set								{ eventStatement = value; }
		}

		public string Infomation
		{
			get								{ return infomation; }
			set								{ infomation = value; }
		}

		public bool IsNewMark
		{
			get								{ return isNewMark; }
			set								{ isNewMark = value; }
		}

		public bool IsClearMark
		{
			get								{ return isClearMark; }
			set								{ isClearMark = value; }
		}

		public bool IsCompleteMark
		{
			get								{ return isCompleteMark; }
			set								{ isCompleteMark = value; }
		}

		public DateTime CampaignStartPeriod
		{
			get								{ return campaignStartPeriod; }
			set								{ campaignStartPeriod = value; }
		}

		public DateTime CampaignEndPeriod
		{
			get								{ return campaignEndPeriod; }
			set								{ campaignEndPeriod = value; }
		}

		public string CampaignImagePath
		{
			get								{ return campaignImagePath; }
			set								{ campaignImagePath = value; }
		}

		public bool IsCampaign
		{
			get								{ return isCampaign; }
			set								{ isCampaign = value;}
		}

		public ItemValidTime ItemValidTime
		{
			get								{ return itemValidTime; }
			set								{ itemValidTime = value; }
		}

		public bool IsEventPlayCondition
		{
			get								{ return isEventPlayCondition; }
			set								{ isEventPlayCondition = value; }
		}

		public int NumberItemPossession
		{
			get								{ return numberItemPossession; }
			set								{ numberItemPossession = value; }
		}

		public int ItemRequiredNumber
		{
			get								{ return itemRequiredNumber; }
			set								{ itemRequiredNumber = value; }
		}

		public string ItemName
		{
			get								{ return itemName; }
			set								{ itemName = value; }
		}

		public Sprite ItemIcon
		{
			get								{ return itemIcon; }
			set								{ itemIcon = value; }
		}

		public Sprite Banner
		{
			get								{ return banner; }
			set								{ banner = value; }
		}

		public Action OnWebView
		{
			get								{ return onWebView; }
			set								{ onWebView = value; }
		}

		public string[] DayOfWeeks
		{
			get								{ return dayOfWeeks; }
			set								{ dayOfWeeks = value; }
		}

		public CurrentTime CurrentTime
		{
			get 							{ return currentTime; }
			set 							{ currentTime = value; }	
		}

		// バナーの表示フラグを更新
		public void UpdateBannerDisplay()
		{
			// Day entries skip the time checks entirely.
			if(eventCategory == Category.Day)
			{
				IsBannerDisplay = true;
			}
			else if(ServerDateTime.Now.CompareTo(EventStartTime) < 0)
			{
				IsBannerDisplay = false;
			}
			else if(ServerDateTime.Now.CompareTo(EventEndTime) > 0)
			{
				IsBannerDisplay = false;
			}
			else
			{
				IsBannerDisplay = true;
			}
		}

		/// <summary>
		/// A count of seconds that LimitedTimeItem shows as whole hours, truncating, so 5400
		/// displays as 1.
		/// </summary>
		private int openSecond;
		public int OpenSecond
		{
			get
			{
				return this.openSecond;
			}
			set
			{
				this.openSecond = value;
			}
		}
		
		
		/// <summary>
		/// A value of 1 makes LimitedTimeItem show the endless duration label and hide the open
		/// title, the same as a far-future end year.
		/// </summary>
		private int kind;
		public int Kind
		{
			get
			{
				return this.kind;
			}
			set
			{
				this.kind = value;
			}
		}


	}
}
