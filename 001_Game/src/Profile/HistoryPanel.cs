/*
 * Fills the battle-record texts of the profile page from ProfileContext.response. When no response
 * is cached, it fetches a profile, stores it in ProfileContext and writes the player's own fields.
 * When a response is already cached, it treats it as a friend's profile and writes the Friend*
 * fields instead. A failed request records a BaseSystem exception and ends the coroutine before
 * any text is set; ProfileScene checks for that exception after Setup returns.
 */
using Game.Core.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Profile
{
    /// <summary>
    /// 戦歴ページ
    /// </summary>
    public class HistoryPanel : MonoBehaviour
    {
        [SerializeField]
        private Text LoginDays;
        [SerializeField]
        private Text CoinTotal;
        [SerializeField]
        private Text GiftCount;
        [SerializeField]
        private Text CharacterTotal;
        [SerializeField]
        private Text SingleGoalTotal;
        [SerializeField]
        private Text FirstGoalTotal;
        [SerializeField]
        private Text MultiGoalTotal;
        [SerializeField]
        private Text MultiWinTotal;
        [SerializeField]
        private Text TrophyTotal;
        [SerializeField]
        private Text ArenaTrophy;
        [SerializeField]
        private Text Arena;
        [SerializeField]
        private Text FollowMax;
        [SerializeField]
        private Text Training;
        [SerializeField]
        private Text StartDash;
        [SerializeField]
        private Text FriendArena;
        [SerializeField]
        private Text FriendFollowMax;
        [SerializeField]
        private Text FriendTraining;
        [SerializeField]
        private Text FriendStartDash;
        [SerializeField]
        private Text FriendArenaTrophy;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <returns></returns>
        public IEnumerator Setup()
        {
            // Waits for the whole request, so a caller yielding on Setup resumes only after the
            // texts are filled or an exception is recorded.
            yield return StartCoroutine(RequestProfile());
        }

        /// <summary>
        /// プロフィール通信
        /// </summary>
        /// <returns></returns>
        public IEnumerator RequestProfile()
        {
            // Decided by whether a response was cached before this call, not after it, because the
            // fetch path stores one.
            bool isFriend;
            if (ProfileContext.GetInstance().response == null)
            {
                isFriend = false;
                var con = new ProfileConnection(string.Empty);
                con.Connect(true);

                while (!con.isDone)
                    yield return null;

                var response = con.GetResponse();
                // A new exception is recorded only if none is pending, so an earlier one is kept.
                // In either case, the check below ends the routine before the profile is read.
                if (string.IsNullOrEmpty(con.error))
                    ProfileContext.GetInstance().response = response;
                else if (BaseSystem.GetException() == null)
                    BaseSystem.SetException(new System.Exception(con.error));

                if (BaseSystem.GetException() != null)
                    yield break;
            }
            else
            {
                isFriend = true;
                yield return null;
            }

            // The texts are touched only when the response carries a profile.
            if (ProfileContext.GetInstance().response.profile != null)
            {
                //戦歴
                ProfileResponseData profile = ProfileContext.GetInstance().response.profile;
                LoginDays.text = profile.login_days;
                CoinTotal.text = profile.total_coin;
                GiftCount.text = profile.num_follow_gift_send;
                CharacterTotal.text = profile.num_get_character;
                SingleGoalTotal.text = profile.num_quest_goal;
                FirstGoalTotal.text = profile.num_quert_clear_in_first;
                MultiGoalTotal.text = profile.num_multi_clear;
                MultiWinTotal.text = profile.num_multi_win;
                TrophyTotal.text = profile.num_trophy;
                // Both arena texts start as a dash. Only the one matching isFriend is replaced,
                // and only when arena_rank is present and not 0.
                Arena.text = "-";
                FriendArena.text = "-";

                if (profile.arena_rank != null && int.Parse(profile.arena_rank) != 0)
                {
                    if (!isFriend)
                    {
                        Arena.text = profile.arena_rank;
                    }
                    else
                    {
                        FriendArena.text = profile.arena_rank;
                    }
                }

                //最大フォロー、トレーニング上限回数、ダッシュ時間、トロフィー
                if (!isFriend)
                {
                    // The own texts and the Friend* texts are separate fields, and only the set
                    // matching isFriend is written.
                    FollowMax.text = profile.max_follow;
                    Training.text = profile.training_limit;
                    // dash_time is divided by 1000 for display; for example, "1500" is shown as
                    // 1.5.
                    StartDash.text = string.Empty + float.Parse(profile.dash_time) / 1000.0f;
                    ArenaTrophy.text = profile.trophy;
                }
                else
                {
                    FriendFollowMax.text = profile.max_follow;
                    FriendTraining.text = profile.training_limit;
                    FriendStartDash.text = string.Empty + float.Parse(profile.dash_time) / 1000.0f;
                    FriendArenaTrophy.text = profile.trophy;
                }
            }
        }
    }


}
