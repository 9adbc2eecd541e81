/*
 * Yes/no dialog for an event that needs an item: Init fills in the item name, count and icon, may
 * show a notice when the quest's open or end time is near, and sets onClose so a close code of 1
 * runs the supplied callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Game.Core.Net;

namespace EventMenu
{
    public class ConditionalEventItemYes : YesNoDialog
    {

        [SerializeField]
        private Text number;
        [SerializeField]
        private Text eventText;
        [SerializeField]
        private Image itemIcon;

        private Info.LimitedTimeInfo limitedTimeInfo;

        public void Init(Info.LimitedTimeInfo limitedTimeInfo, Action onClickYes)
        {

            this.limitedTimeInfo = limitedTimeInfo;

            SetMessage(limitedTimeInfo.ItemName);

            SetNumber(limitedTimeInfo.NumberItemPossession, limitedTimeInfo.ItemRequiredNumber);

            itemIcon.sprite = limitedTimeInfo.ItemIcon;

            // Cleared first, so when neither check below applies the text stays empty.
            eventText.text = string.Empty;

            DateTime now = ServerDateTime.Now;
            // gameStartTime is the server time now shifted by OpenSecond; both checks below
            // compare the event window against it.
            DateTime gameStartTime = now.AddSeconds(this.limitedTimeInfo.OpenSecond);

            //曜日クエストのクエストの開始時間が近づいているかどうか
            if (this.limitedTimeInfo.EventCategory == Info.LimitedTimeInfo.Category.Day)
            {
                // For day quests, a negative difference means the quest start falls before
                // gameStartTime, so the opening notice is shown.
                long timeUntilQuestOpens = this.limitedTimeInfo.EventStartTime.Ticks - gameStartTime.Ticks;

                if (timeUntilQuestOpens < 0)
                {
                    eventText.gameObject.SetActive(true);
                    eventText.text = "※まもなくこの曜日クエストはオープン状態になります。";
                }
            }
            else//イベントクエストの終了時間が近づいているかどうか
            {
                // Positive once gameStartTime is past the end: with OpenSecond 600, now 12:00 and
                // end 12:05, 12:10 minus 12:05 is positive, so the ending notice shows.
                long timeUntilQuestEnds = gameStartTime.Ticks - this.limitedTimeInfo.EventEndTime.Ticks;
                if (timeUntilQuestEnds > 0)
                {
                    eventText.gameObject.SetActive(true);
                    eventText.text = "※まもなくこのイベントの開催期間が終了します。";
                }
            }

            Init();

            onClose = (o) =>
            {
                if (o == 1)
                {
                    if (onClickYes != null)
                    {
                        onClickYes();
                        // Cleared so the captured callback runs at most once even if onClose fires
                        // again with 1.
                        onClickYes = null;
                    }
                }
            };
        }

        public override void OnClickClose()
        {
            var eventListScene = EventMenuScene.GetInstance();
            eventListScene.IsActiveAndFront();

            base.OnClickClose();
        }

        private void SetMessage(string itemName)
        {
            message.text = "このイベントをプレイするためには、\n「" + itemName + "」が必要です。";
        }

        private void SetNumber(int numberItemPossession, int itemRequiredNumber)
        {
            number.text = numberItemPossession + "/" + itemRequiredNumber;
        }

    }
}
