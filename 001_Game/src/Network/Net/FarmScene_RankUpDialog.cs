/*
 * Fills the rank-up popup from a server response: rank, follow limit, training limit and dash
 * time, each before and after, plus one row per reward. A changed value uses the highlight format
 * so the new number is colored; an unchanged value uses the plain format. The close handler hides
 * the whole DialogManager and then runs the caller's action.
 */
using Game.Core.Net;
using Game.Core.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Base.Util;

namespace Farm
{
    public class RankUpDialog : MessageBox
    {
        [SerializeField]
        DialogManager dialogManager;
        [SerializeField]
        Text rankText;
        [SerializeField]
        Text followText;
        [SerializeField]
        Text trainingText;
        [SerializeField]
        Text dashText;
        [SerializeField]
        VerticalLayoutGroup rewardGroup;
        [SerializeField]
        RankUpRewardItem rewardItemPrefab;

        string rankFormat = string.Empty;
        string followFormat = string.Empty;
        string trainingFormat = string.Empty;
        string dashFormat = string.Empty;
        /// <summary>
        /// Index 0 is for counts and index 1 is for seconds. nomalFormat has the same layout
        /// without the color tag.
        /// </summary>
        string[] upFormat = new string[]
        {
            "{0}→<color=\"#FF9000FF\">{1}</color>",
            "{0}秒→<color=\"#FF9000FF\">{1}秒</color>"
        };
        string[] nomalFormat = new string[]
        {
            "{0}→{1}",
            "{0}秒→{1}秒"
        };
        List<RankUpRewardItem> rewardItems = new List<RankUpRewardItem>();

        void Start()
        {
        }

        void Update()
        {
        }

        public void Setup(CharacterRankUpResponse response, Action closeAction)
        {
            // The template is taken from rankText's original text on the first Setup and reused
            // after that, because the text itself is overwritten.
            if (string.IsNullOrEmpty(rankFormat))
            {
                rankFormat = rankText.text;
            }

            gameObject.SetActive(true);
            CharacterRankUpResponse.RankUp rankup = response.rankup;
            // Each of the three values picks its format separately, so one can be highlighted
            // while another stays plain.
            if (rankup.old_max_follow.ToInt() == rankup.new_max_follow.ToInt())
            {
                followFormat = nomalFormat[0];
            }
            else
            {
                followFormat = upFormat[0];
            }

            if (rankup.old_training_limit.ToInt() == rankup.new_training_limit.ToInt())
            {
                trainingFormat = nomalFormat[0];
            }
            else
            {
                trainingFormat = upFormat[0];
            }

            if (rankup.old_dash_time.ToInt() == rankup.new_dash_time.ToInt())
            {
                dashFormat = nomalFormat[1];
            }
            else
            {
                dashFormat = upFormat[1];
            }

            rankText.text = string.Format(rankFormat, rankup.old_rank.ToWide(), rankup.new_rank.ToWide());
            followText.text = string.Format(followFormat, rankup.old_max_follow, rankup.new_max_follow);
            trainingText.text = string.Format(trainingFormat, rankup.old_training_limit, rankup.new_training_limit);
            // Dash times are in milliseconds, so 2500 becomes 2.5 and prints with the seconds
            // format.
            dashText.text = string.Format(dashFormat, rankup.old_dash_time.ToInt() / 1000f, rankup.new_dash_time.ToInt() / 1000f);
            SetReward(response);
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);
            // Replaces the inherited close callback on every Setup, so the closeAction from the
            // latest call is the one that runs.
            onClose = (int o) =>
            {
                dialogManager.Close();
                if (closeAction != null)
                {
                    closeAction();
                }
            };
        }

        void SetReward(CharacterRankUpResponse response)
        {
            // Rows from an earlier Setup are destroyed and forgotten before new ones are made.
            rewardItems.ForEach(item =>
            {
                Destroy(item.gameObject);
            });
            rewardItems.Clear();

            if (rewardItemPrefab == null)
            {
                rewardItemPrefab = new RankUpRewardItem();
            }
            foreach (RewardResponseData reward in response.rankup.rewards)
            {
                Sprite icon = null;
                string itemName = string.Empty;
                string itemNum = string.Empty;
                // Kind "1" is looked up in response.items and kind "2" in response.characters,
                // both by data_id, and a null entry skips the reward. Any other kind still gets a
                // row with no icon and an empty name and count.
                if (reward.data_kind == "1")
                {
                    ItemResponseData data = response.items[reward.data_id];
                    if (data == null)
                    {
                        continue;
                    }
                    icon = AssetData.GetItemIcon(reward.data_id.ToInt());
                    itemName = data.name;
                    itemNum = reward.data_num;
                }
                else if (reward.data_kind == "2")
                {
                    CharacterResponseData data = response.characters[reward.data_id];
                    if (data == null)
                    {
                        continue;
                    }
                    icon = AssetData.GetCharacterIcon(reward.data_id.ToInt());
                    itemName = data.name;
                    itemNum = reward.data_num;
                }
                // Rows are created under the vertical layout group, which stacks them in the order
                // of response.rankup.rewards.
                RankUpRewardItem rewardItem = Utility.CreateGameObject<RankUpRewardItem>(rewardItemPrefab.gameObject, rewardGroup.transform);
                rewardItem.Setup(icon, itemName, itemNum);
                rewardItems.Add(rewardItem);
            }
        }
    }
}
