/*
 * Plain data record for one received-gift history entry, which HistoryItem reads to fill a row.
 * The constructor delegates to SetHistoryInfo, so an existing instance can be refilled in place.
 * The date is kept as the string given, without parsing.
 */
using UnityEngine;

namespace Present.Info
{
	public class HistoryInfo
	{
		private Sprite itemIcon;
		private string itemName;
		private string id;
		private int itemNumber;
		private string title;
		private string date;
		private string kind;

		public HistoryInfo(string id, Sprite itemIcon, string itemName, int itemNumber, string title, string kind, string date)
		{
			SetHistoryInfo(id, itemIcon, itemName, itemNumber, title, kind, date);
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

		public string Id
		{
			get { return id; }
			set { id = value; }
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
		
		public string Date
		{
			get { return date; }
			set { date = value; }
		}
		
		public string Kind
		{
			get { return kind; }
			set { kind = value; }
		}

		/// <summary>
		/// Assigns every field directly; no value is checked or converted.
		/// </summary>
		public void SetHistoryInfo(string id, Sprite itemIcon, string itemName, int itemNumber, string title, string kind, string date)
		{
			this.id = id;
			this.itemIcon = itemIcon;
			this.itemName = itemName;
			this.itemNumber = itemNumber;
			this.title = title;
			this.kind = kind;
			this.date = date;
		}
	}
}
