/*
 * Shows a shortage message box for an item and recomputes the shortfall text every frame, so the
 * number drops as the player tops up while the box is open.
 */
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Gacha
{
    public class DiamondShortage : MessageBox
    {
        [SerializeField]
        private Text shortageNumber;

        private int shortageItemID;
        private long useNum;

        /// <summary>
        /// メッセージと不足数の表示
        /// </summary>
        /// <param name="itemName">アイテム名</param>
        /// <param name="shortageNumber">不足数</param>
        /// <param name="itemID">不足アイテムID</param>
        /// <param name="num">使用数</param>
        public void Open(string itemName, long shortageNumber, int itemID, long num)
        {
            title.text = itemName + "が足りません。";
            message.text = "画面上部の「+」ボタンをタップすることで\n" + itemName + "の補充が行えるショップ画面へ進みます。";
            this.shortageNumber.text = shortageNumber.ToString();
            // Init runs after the texts are set; itemID and num are stored for Update to recompute
            // the shortfall.
            Init();
            shortageItemID = itemID;
            useNum = num;
        }

        public override void OnClickClose()
        {
            base.OnClickClose();
            // Resets the shared menu's button focus after the base close.
            CommonMenuScene.InitButtonFocus();
        }

        /// <summary>
        /// 不足時に回復で更新される
        /// </summary>
        public void Update()
        {
            long number;
            // Shortfall is useNum minus what the player holds: ID 900101 counts chargeDiamond plus
            // freeDiamond, 900201 counts coin, and any other ID its item count. For example,
            // useNum 300 with 100 charge and 150 free diamonds shows 50.
            if (shortageItemID == 900101)
            {
                long diamond = UserData.GetPlayerData().chargeDiamond + UserData.GetPlayerData().freeDiamond;
                number = useNum - diamond;
            }
            else if (shortageItemID == 900201)
            {
                long coin = UserData.GetPlayerData().coin;
                number = useNum - coin;
            }
            else
            {
                int num = PlayerData.GetItemCount(shortageItemID);
                number = useNum - num;
            }
            shortageNumber.text = number.ToString();
        }
    }
}
