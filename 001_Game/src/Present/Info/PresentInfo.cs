/*
 * Holds one pending gift for a list row and tracks its remaining time. The server's current time
 * and expiry, both yyyyMMddHHmmss strings, give the seconds left at construction. Update then
 * subtracts the game time elapsed since construction and clears IsActive once that reaches zero.
 * The dialog reads IsActive to count, claim and lay out rows.
 */
using System;
using UnityEngine;

namespace Present.Info
{
	public class PresentInfo
	{
		private Sprite itemIcon;
		private string itemName;
		private string id;
		private int itemNumber;
		private string title;
		private float second;
		private float startSecond;
		private float startTime;
		/// <summary>
		/// Starts true. Update sets it false at expiry, or a row sets it false after a claim, and
		/// nothing here sets it back.
		/// </summary>
		private bool isActive = true;
		private bool isAbility;
		private string kind;
		private int rewardItemKind;

		public PresentInfo(string id, Sprite itemIcon, string itemName, int itemNumber, string title, string kind, string now, string until, bool isAbility)
		{
			SetPresentInfo(id, itemIcon, itemName, itemNumber, title, kind, now, until, isAbility);
		}

		public Sprite ItemIcon
		{
			get { return itemIcon; }
			set { itemIcon = value; }
		}

		public string ItemName
		{
			get { return itemName; }
			set { itemName = value; }
		}

		public int ItemNumber
		{
			get { return itemNumber; }
			set { itemNumber = value; }
		}

		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		public float Second
		{
			get { return second; }
			set { second = value; }
		}

		public bool IsActive
		{
			get { return isActive; }
			set { isActive = value; }
		}

		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		public bool IsAbility
		{
			get { return isAbility; }
			set { isAbility = value; }
		}

		public string Kind
		{
			get { return kind; }
			set { kind = value; }
		}

		public void SetPresentInfo(string id, Sprite itemIcon, string itemName, int itemNumber, string title, string kind, string now, string until, bool isAbility)
		{
			this.id = id;
			this.itemIcon = itemIcon;
			this.itemName = itemName;
			this.itemNumber = itemNumber;
			this.title = title;
			this.kind = kind;
			// ParseExact throws FormatException if either string does not match the pattern.
			DateTime nowTime = DateTime.ParseExact(now, "yyyyMMddHHmmss", null);
			DateTime untilTime = DateTime.ParseExact(until, "yyyyMMddHHmmss", null);
			TimeSpan ts = untilTime - nowTime;

			// E.g. an expiry 90 minutes after now gives 5400 seconds; a past expiry gives a
			// negative value, which the first Update turns into 0 and inactive.
			second = (float)ts.TotalSeconds;
			startSecond = second;
			this.isAbility = isAbility;
			// Baseline for Update, so elapsed time counts from this call rather than from the
			// server time.
			startTime = Time.time;
		}

		public void Update()
		{
			// Time.time is scaled game time, so a changed time scale changes how fast the
			// countdown runs.
			second = startSecond - (Time.time - startTime);
			if(second <= 0.0f)
			{
				second = 0.0f;
				isActive = false;
			}
		}

		public int RewardItemKind
		{
			get { return rewardItemKind; }
			set { rewardItemKind = value; }
		}
	}
}
