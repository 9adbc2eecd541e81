/*
 * Message box shown when an event cannot be played for lack of an item: it fills in the item name,
 * icon and the held versus required count, then calls the base Init.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EventMenu
{
    public class ConditionalEventItemNo : MessageBox
    {

        [SerializeField] private Text number;
        [SerializeField] private Text eventText;
        [SerializeField] private Image itemIcon;

        public void Init(Info.LimitedTimeInfo limitedTimeInfo)
        {
            SetMessage(limitedTimeInfo.ItemName);

            SetNumber(limitedTimeInfo.NumberItemPossession, limitedTimeInfo.ItemRequiredNumber);

            itemIcon.sprite = limitedTimeInfo.ItemIcon;

            Init();
        }



        private void SetMessage(string itemName)
        {
            message.text = "このイベントをプレイするためには、\n「" + itemName + "」が必要です。";
        }

        private void SetNumber(int numberItemPossession, int itemRequiredNumber)
        {
            // Rich text colors only the held count red; for example, holding 1 of 3 reads as a red
            // 1 followed by /3.
            number.text = "<color=red>" + numberItemPossession + "</color>" + "/" + itemRequiredNumber;
        }

    }
}
