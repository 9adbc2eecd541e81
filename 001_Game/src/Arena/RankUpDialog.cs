/*
 * Dialog shown on an arena rank change. Setup looks up the previous and current arena records by
 * the ids in ArenaTransitionData, shows their rank strings, and fills exactly three reward slots
 * from first_reward with an icon, an item name and "×count". OnClickClose runs the base close
 * first and then the optional callback passed to Setup.
 */
namespace Arena
{
    using System;
    using Base.Util;
    using Game.Core.Data;
    using Game.Core.Net;
    using static Game.Core.Net.ArenaResponse;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// ランクアップダイアログ
    /// </summary>
    public class RankUpDialog : MessageBox
    {
        #region INSPECTOR_FIELDS

        [SerializeField]
        private Text beforeRank = null;

        [SerializeField]
        private Text afterRank = null;

        /// <summary>
        /// The three Inspector arrays must each hold at least three elements, because Setup writes
        /// indices 0 to 2.
        /// </summary>
        [SerializeField]
        private Image[] icons = new Image[3];

        [SerializeField]
        private Text[] names = new Text[3];

        [SerializeField]
        private Text[] nums = new Text[3];

        #endregion

        /// <summary>
        /// 閉じた時の挙動。
        /// </summary>
        private Action endAct;

        public void Setup(ArenaTransitionData transition, Action endAct = null)
        {
            // The ids are converted with ToInt, and the returned records are dereferenced without
            // a null check.
            var before = ArenaData.GetArenaData(transition.before_arena_id.ToInt());
            var after = ArenaData.GetArenaData(transition.current_arena_id.ToInt());

            string beforeRankStr = before.rank;
            string afterRankStr = after.rank;

            this.beforeRank.text = beforeRankStr.ToString();
            this.afterRank.text = afterRankStr.ToString();

            // Always three rewards, in the order reward1, reward2, reward3.
            var rewards = new[]
            {
                transition.first_reward.reward1,
                transition.first_reward.reward2,
                transition.first_reward.reward3
            };
            for (int i = 0; i < rewards.Length; i++)
            {
                // Each slot is reactivated on every Setup, so all three are shown.
                this.icons[i].sprite = AssetData.GetItemIcon(rewards[i].data_id);
                this.icons[i].gameObject.SetActive(true);

                this.names[i].text = ItemMaster.Get(rewards[i].data_id.ToInt()).name;
                // For example, a data_num of 5 shows "×5".
                this.nums[i].text = "×" + rewards[i].data_num;
            }

            this.endAct = endAct;
        }

        public override void OnClickClose()
        {
            base.OnClickClose();

            // The callback may be null; it runs only after the base close.
            if (this.endAct != null)
            {
                this.endAct();
            }
        }
    }
}
