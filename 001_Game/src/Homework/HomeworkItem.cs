/*
 * Renders one task row from a HomeworkInfo and reports user actions through a callback. Init fills
 * the icon, the texts, the clear, get and screen button states, the progress gauge and the digit
 * images. When the task is cleared it may also send one analytics event. Init relies on Awake
 * having already recorded the gauge's full width. Each frame, Update ticks the HomeworkInfo
 * countdown, refreshes the remaining-time label and raises Expired through the same callback once
 * time is up.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Homework {
	public class HomeworkItem : MonoBehaviour {
		/// <summary>
		/// Notifications passed to the callback given to Init.
		/// </summary>
		public enum Type{
			Expired,
			ClickGetButton,
			ClickScreenButton,
		}

		[SerializeField]
		private Image itemIcon;
		[SerializeField]
		private Text itemName;
		[SerializeField]
		private Text issueContents;
		[SerializeField]
		private Text dueDate;
		[SerializeField]
		private GameObject clear;
		[SerializeField]
		private GameObject getButton;
		[SerializeField]
		private GameObject screenButton;
		[SerializeField]
		private Sprite[] numberSprites = new Sprite[10];

		[SerializeField]
		private Image[] numberAssignments = new Image[9];

		[SerializeField]
		private Image[] maxNumberAssignments = new Image[9];

		[SerializeField]
		private RectTransform gauge;

		private HomeworkInfo homeworkInfo;
		private Action<Type, HomeworkInfo> eventAction;

		/// <summary>
		/// Full gauge width read in Awake; Init scales the gauge from it.
		/// </summary>
		private float gaugeWidth;

		/// <summary>
		/// Limits the analytics event to once per component, even if Init runs again.
		/// </summary>
		private bool isSend = false;

		public void Init(HomeworkInfo homeworkInfo, string kind, Action<Type, HomeworkInfo> eventAction){
			itemIcon.sprite = homeworkInfo.ItemIcon;
			itemIcon.enabled = true;
			itemIcon.preserveAspect = true;
			itemIcon.gameObject.SetActive(true);

			itemName.text = homeworkInfo.ItemName + "   × " + homeworkInfo.ItemNumber;

			issueContents.text = homeworkInfo.IssueContents;

			this.homeworkInfo = homeworkInfo;
			this.eventAction = eventAction;

			if(homeworkInfo.IsClear){
				clear.SetActive(true);
				getButton.SetActive(true);
				screenButton.SetActive(false);
				if(homeworkInfo.IsDaily){
					if(!isSend){
						Game.Core.Net.Analytics.TrackTapjoyEvent("課題", "デイリー", homeworkInfo.IssueContents);
						isSend = true;
					}
				}else{
					// Only kind "0" and kind "1" send an event for non-daily tasks; any other kind
					// sends nothing.
					if(kind == "0"){
						if(!isSend){
							Game.Core.Net.Analytics.TrackTapjoyEvent("課題", "通常", homeworkInfo.IssueContents);
							isSend = true;
						}
					}else if(kind == "1"){
						if(!isSend){
							Game.Core.Net.Analytics.TrackTapjoyEvent("課題", "イベント", homeworkInfo.IssueContents);
							isSend = true;
						}
					}
				}
			}else{
				clear.SetActive(false);
				getButton.SetActive(false);
				screenButton.SetActive(true);
			}

			int number = homeworkInfo.NumberAssignments;
			int max = homeworkInfo.MaxNumberAssignments;

			// 実際の達成数が最大数より多い可能性があるので矯正
			if (number > max) {
				number = max;
			}

			// ゲージの長さを調節
			Vector2 size = gauge.sizeDelta;
			// Float division through gaugeWidth: number 3, max 10 and gaugeWidth 200 give width
			// 60.
			size.x = number * gaugeWidth / max;
			gauge.sizeDelta = size;

			// 達成数表示を更新
			if(homeworkInfo.NumberAssignments < 1){
				gauge.gameObject.SetActive(false);
			}else{
				gauge.gameObject.SetActive(true);
			}

			SetNumber(numberSprites, numberAssignments, number);
			SetNumber(numberSprites, maxNumberAssignments, max);
		}

		public void OnClickGetButton(){
			// 受け取りボタンを押したか通知
			eventAction(Type.ClickGetButton, homeworkInfo);
		}

		public void OnClickScreenButton(){
			eventAction(Type.ClickScreenButton, homeworkInfo);
		}

		// Use this for initialization
		private void Awake () {
			// プロパティから対象を参照
			gaugeWidth =  gauge.sizeDelta.x;
		}

		// Update is called once per frame
		void Update () {
			// 課題の残り時間表示
			SetDueDate();
		}

		/// <summary>
		/// Writes the digits from least significant upward. Slot 0 is always shown, so 0 displays
		/// as a single "0". Higher slots hide once the remaining quotient is zero. Example: 47 sets
		/// slot 0 to 7 and slot 1 to 4, and hides the rest.
		/// </summary>
		private void SetNumber(Sprite[] sprites, Image[] numbers, int value){
			int num = value;

			for(int i=0;i<numbers.Length;i++){
				if(num == 0 && i > 0){
					numbers[i].gameObject.SetActive(false);
				}else{
					numbers[i].sprite = sprites[num % 10];
					numbers[i].gameObject.SetActive(true);
				}
				num /= 10;
			}
		}

		private void SetDueDate(){
			if(homeworkInfo == null){
				return;
			}
			homeworkInfo.Update();
			if(homeworkInfo.Forever){
				dueDate.text = "期限：なし";
			}else{
				if(homeworkInfo.Second <= 0){
					// Raised on every frame for as long as the countdown stays at zero and this
					// row keeps updating.
					eventAction (Type.Expired, homeworkInfo);
				}else{
					int value = (int)homeworkInfo.Second;
					// Shows only the largest whole unit: 90000 seconds gives 1 day, 7200 gives 2
					// hours, and anything under a minute shows 1 minute.
					int dueDay = value / (60*60*24);
					if(dueDay == 0){
						int dueTime = value / (60*60);
						if(dueTime == 0){
							int dueMinute = value / 60;
							if(dueMinute > 0){
								dueDate.text = "期限：あと" + dueMinute + "分";
							}else{
								dueDate.text = "期限：あと1分";
							}
						}else{
							dueDate.text = "期限：あと" + dueTime + "時間";
						}
					}else{
						dueDate.text = "期限：あと" + dueDay + "日";
					}
				}
			}
		}
	}
}
