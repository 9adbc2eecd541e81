/*
 * Holds one task's reward and progress data and turns a server time pair into a countdown driven
 * by Unity's game clock. SetPresentInfo parses the now and until strings in yyyyMMddHHmmss form,
 * then records the remaining seconds and the Time.time value at that moment. Update must then be
 * called every frame: it recomputes Second from those two anchors, clamps it at zero and
 * deactivates the task when time runs out. IsActive reports true for a cleared but unclaimed task
 * whatever the stored flag says.
 */
using System;
using UnityEngine;

namespace Homework {
	public class HomeworkInfo {
		private string id;
		private Sprite itemIcon;
		private string itemName;
		private int itemNumber;
		private string issueContents;
		private int numberAssignments;
		private int maxNumberAssignments;
		private bool isClear;
		/// <summary>
		/// Remaining seconds; recomputed by Update and never below zero after Update has run.
		/// </summary>
		private float second;
		/// <summary>
		/// Anchors captured by SetPresentInfo: Update subtracts the game time elapsed since
		/// startTime from startSecond.
		/// </summary>
		private float startSecond;
		private float startTime;
		private string kind;
		private bool isForever;
		private string payload;
		private bool isActive = true;
		private int  rewardItemKind;
		private bool isAccept;
		private bool isDaily;

		public HomeworkInfo(
			string id, Sprite itemIcon, string itemName, int itemNumber,
			string issueContents,
			int numberAssignments, int maxNumberAssignments, bool isClear,
			string now, string until){
			SetPresentInfo(id,itemIcon, itemName,itemNumber,
			               issueContents,
			               numberAssignments,maxNumberAssignments,isClear,
			               now,until);
		}

		// 課題Id
		public string Id {
			get{ return id;}
			set{id = value;}
		}

		// アイコン
		public Sprite ItemIcon{
			get{return itemIcon;}
			set{itemIcon = value;}
		}

		// 課題の報酬名
		public string ItemName{
			get{return itemName;}
			set{itemName = value;}
		}

		// 報酬数
		public int ItemNumber{
			get{return itemNumber;}
			set{itemNumber = value;}
		}

		// 課題内容
		public string IssueContents{
			get{return issueContents;}
			set{issueContents = value;}
		}

		// 達成数
		public int  NumberAssignments{
			get{return numberAssignments;}
			set{numberAssignments = value;}
		}

		// 最大達成数
		public int MaxNumberAssignments {
			get{return maxNumberAssignments;}
			set{maxNumberAssignments = value;}
		}

		// 達成状況
		public bool IsClear{
			get{return isClear;}
			set{isClear = value;}
		}

		public bool Forever{
			get{return isForever;}
			set{isForever = value;}
		}

		// 期限
		public float Second{
			get{return second;}
			set{second = value;}
		}

		// アクティブ状態
		public bool IsActive{
			get{
				// A cleared reward that has not been received stays active even after its
				// deadline, so it can still be claimed.
				if (isClear && !isAccept) {
					return true;
				}
				return isActive;
			}
			set{isActive = value;}
		}

		// 通常か
		public string Kind{
			get{return kind;}
			set{kind = value;}
		}

		// 課題達成進捗を進めるために必要なデータ
		public string Payload{
			get{return payload;}
			set{payload = value;}
		}
		
		public bool IsDaily{
			get{return isDaily;}
			set{isDaily = value;}
		}

		// プレゼント情報を更新
		public void SetPresentInfo(
			string id, Sprite itemIcon, string itemName, int itemNumber,
			string issueContents,
			int numberAssignments, int maxNumberAssignments, bool isClear,
			string now, string until){
			this.id = id;
			this.itemIcon = itemIcon;
			this.itemName = itemName;
			this.itemNumber = itemNumber;
			this.issueContents = issueContents;
			this.numberAssignments = numberAssignments;
			this.maxNumberAssignments = maxNumberAssignments;
			this.isClear = isClear;
			
			// ParseExact throws FormatException unless both strings match the 14-digit pattern
			// exactly; the null provider means the current culture.
			DateTime now_day = DateTime.ParseExact(now, "yyyyMMddHHmmss", null);
			DateTime until_day = DateTime.ParseExact(until, "yyyyMMddHHmmss", null);
			TimeSpan span = until_day - now_day;
			// A one-hour gap gives 3600; an until earlier than now gives a negative value, which
			// the next Update clamps to 0.
			second = (float)span.TotalSeconds;
			startSecond = second;
			startTime = Time.time;
		}

		// 更新
		public void Update(){
			// Example: startSecond 3600 with 100 seconds of scaled game time since SetPresentInfo
			// gives 3500.
			second = startSecond - (Time.time-startTime);
			if(second <= 0){
				second = 0;
				// Update never sets isActive back to true; only the setter or the
				// cleared-and-unclaimed rule in IsActive can make the task report active again.
				isActive = false;
			}
		}
		
		// 報酬ジャンル
		public int RewardItemKind{
			get{return rewardItemKind;}
			set{rewardItemKind = value;}
		}
		// 受け取り済か
		public bool IsAccept{
			get{return isAccept;}
			set{isAccept = value;}
		}
	}
}
