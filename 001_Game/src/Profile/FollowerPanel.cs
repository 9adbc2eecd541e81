/*
 * Shows another player's profile from the response already cached in ProfileContext and lets the
 * user follow or unfollow that player. Setup reads the cached response once and registers the
 * team's character and skill masters. It then fills the name, id, rank, comment and last-play
 * texts and derives a follow state from the two server flags. Follow and unfollow run as
 * coroutines that poll a connection every frame. On success they flip isFollow and redraw the icon
 * and button through SetFollowInfo; on failure, known server error strings are mapped to a follow
 * error dialog.
 */
using Game.Core.Data;
using Game.Core.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Friend;

namespace Profile
{
    /// <summary>
    /// フォロワーページ
    /// </summary>
    public class FollowerPanel : MonoBehaviour
    {
        [SerializeField]
        private Text playerName; //プレイヤー名
        [SerializeField]
        private Text playerId;	//プレイヤーID
        [SerializeField]
        private Text playerRank;	//プレイヤーランク
        [SerializeField]
        private Text trophy;	//プレイヤートロフィー（ハカセ）
        [SerializeField]
        private Text comment; //一言
        [SerializeField]
        private MessageBox messageBox; //ID,一言をコピーしたときに出す

        [SerializeField]
        private List<ProfileCharacter> characters; //チームのキャラクター

        [SerializeField]
        private Image followerIcon; //フォロー/フォロワー
        /// <summary>
        /// Indexed by (int)state - 1, so it needs at least three sprites, for follower, following
        /// and mutual in that order.
        /// </summary>
        [SerializeField]
        private List<Sprite> followerIcons; //フォロー/フォロワー アイコン
        [SerializeField]
        private Button followButton; //フォロー/フォロワー
        /// <summary>
        /// Index 0 is used when we do not follow the player (NONE or FOLLOWER) and index 1 when we
        /// do (FOLLOW or MUTUAL).
        /// </summary>
        [SerializeField]
        private List<Sprite> followerButtons; //フォローボタン
        [SerializeField]
        private Text lastPlayText; //最後にプレイした時間

        [SerializeField]
        private FollowErrorDialog followErrorDialog; //フォローエラーダイアログ

        //フォロー状態
        enum FollowState
        {
            /// <summary>
            /// The order matters: SetFollowInfo subtracts 1 from the enum value to index
            /// followerIcons, so FOLLOWER, FOLLOW and MUTUAL map to sprites 0, 1 and 2, while NONE
            /// has no sprite.
            /// </summary>
            NONE,		//フォローなし
            FOLLOWER,	//フォロワー
            FOLLOW,		//フォロー中
            MUTUAL,		//相互
        };

        //現在のフォロー状態
        private FollowState state;
        
        //フォローしているか
        private bool isFollow;
        //フォロワーか
        private bool isFollower;
        //メンバーID
        private string memberId;

        // Use this for initialization
        void Start()
        {
            trophy.text = string.Empty;
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// セットアップ
        /// </summary>
        public void Setup()
        {
            // Reads the cached response without a null check; ProfileScene calls this only when
            // that response is non-null.
            ProfileResponse response = ProfileContext.GetInstance().response;

            SetupTeam(response.unit);
            SetPlayer(response.profile);
            SetLastPlayTime(response.profile.last_played_on);
        }

        /// <summary>
        /// プレイヤー情報設定
        /// </summary>
        /// <param name="profile"></param>
        private void SetPlayer(ProfileResponseData profile)
        {
            //メンバーID
            memberId = profile.id;
            playerName.text = profile.nickname;
            playerId.text = profile.rid;
            playerRank.text = profile.rank;
            //一言（未設定の場合はデフォメッセージを設定）
            if (profile.message == null || profile.message == string.Empty)
            {
                // A null or empty message falls back to the shared default comment from
                // ProfileScene.
                comment.text = ProfileScene.getDefaultComment();
            }
            else
            {
                comment.text = profile.message;
            }

            //フォローしているか("0":していない, "1":している)
            isFollow = profile.flg_follow == "1";
            //フォローされているか("0":されていない, "1":されている)
            isFollower = profile.flg_follower == "1";

            //フォロー情報設定
            SetFollowInfo(isFollow);
        }

        /// <summary>
        /// フォロー情報設定
        /// </summary>
        /// <param name="isFollow"></param>
        private void SetFollowInfo(bool isFollow)
        {
            //現在のフォロー状態
            state = FollowState.NONE;

            //相互
            if (isFollow && isFollower)
            {
                // Both flags together win over either one alone. For example, isFollow true with
                // isFollower false gives FOLLOW, and both false leaves NONE.
                state = FollowState.MUTUAL;
            }
            //フォロー中
            else if (isFollow)
            {
                state = FollowState.FOLLOW;
            }
            //フォロワー
            else if (isFollower)
            {
                state = FollowState.FOLLOWER;
            }

            //フォロー・フォロワー表示
            followerIcon.gameObject.SetActive(state != FollowState.NONE);
            //フォロー・フォロワー画像を設定
            if (state != FollowState.NONE)
            {
                // FOLLOWER (1) picks sprite 0, FOLLOW (2) picks 1 and MUTUAL (3) picks 2; NONE
                // hides the icon instead, so no index is taken.
                followerIcon.sprite = followerIcons[(int)state - 1];
            }
            // The button sprite depends only on whether we follow: NONE and FOLLOWER pick 0, and
            // FOLLOW and MUTUAL pick 1.
            followButton.image.sprite = followerButtons[state == FollowState.NONE ? 0 : ((int)state == (int)FollowState.FOLLOWER ? 0 : 1)];
        }

        /// <summary>
        /// フォロー・フォロー解除ボタンを押した時のメソッド
        /// </summary>
        public void OnClickFollow()
        {
            //フォロー中の場合
            if (isFollow)
            {
                // The button toggles on isFollow alone, so a follower who is not followed back
                // gets a follow request.
                UnFollow();
            }
            else {
                Follow();
            }
        }

        /// <summary>
        /// チーム設定
        /// </summary>
        /// <param name="unit"></param>
        private void SetupTeam(UnitListResponse.UnitData unit)
        {
            CharacterResponseData[] dataArr = new CharacterResponseData[] {
                unit.character1, unit.character2, unit.character3
            };
            // The leader is the slot whose character id equals the unit leader's id after
            // conversion with StringUtil.ToInt.
            int leaderId = Base.Util.StringUtil.ToInt(unit.leader.id);
            // Exactly three slots are filled, so the characters list must hold at least three
            // entries.
            for (int i = 0; i < 3; ++i)
            {
                CharacterMaster characterMaster = new CharacterMaster(dataArr[i]);
                // The other player's character and skill masters are written into the shared
                // MasterData tables, keyed by character id and by master_skill.id. Any entry with
                // the same key is overwritten, and this happens before the slot's Setup runs.
                MasterData.GetInstance().characterMaster[characterMaster.id] = characterMaster;
                SkillMaster skillMaster = new SkillMaster(dataArr[i].skill);
                MasterData.GetInstance().skillMaster[dataArr[i].master_skill.id] = skillMaster;
                CharacterData characterData = new CharacterData(dataArr[i]);
                characterData.master = characterMaster;
                characters[i].Setup(characterData, characterData.id == leaderId);
            }
        }

        /// <summary>
        /// 最後にプレイした時間設定
        /// </summary>
        private void SetLastPlayTime(string lastPlay)
        {
            DateTime? lastPlayOn = ServerDateTime.ToDateTime(lastPlay);
            // The elapsed time is the server's current time minus the profile's last_played_on,
            // both taken from ServerDateTime.
            TimeSpan span = ServerDateTime.Now - (DateTime)lastPlayOn;
            lastPlayText.text = GetLastPlayString(span);
        }

        /// <summary>
        /// 表示用テキストを作成
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        private string GetLastPlayString(TimeSpan span)
        {
            // All three totals are truncated integers of the same span; for example, 90 minutes
            // gives 90, 1 and 0.
            int totalMinutes = (int)span.TotalMinutes;
            int totalHours = (int)span.TotalHours;
            int totalDays = (int)span.TotalDays;

            // Anything under 5 minutes is shown as 5 minutes ago rather than as the exact count.
            if (totalMinutes < 5)
            {
                return "5分前";
            }

            if (totalMinutes <= 30)
            {
                return totalMinutes + "分前";
            }

            // Reached only for 31 to 59 minutes, which all show 1 hour ago; 45 minutes is one
            // example.
            if (totalHours < 1)
            {
                return "1時間前";
            }

            // For example, 90 minutes gives totalHours 1 and totalDays 0, so the text is 1 with
            // the hours suffix.
            if (totalDays < 1)
            {
                return totalHours + "時間前";
            }

            // Spans of 1 to 29 days show the day count, and 30 days or more fall through to the
            // fixed text.
            if (totalDays < 30)
            {
                return totalDays + "日前";
            }

            return "30日以上前";
        }

        /// <summary>
        /// フォロー通信
        /// </summary>
        private void Follow()
        {
            StartCoroutine(ConnectFollow());
        }

        /// <summary>
        /// フォロー通信
        /// </summary>
        /// <returns></returns>
        private IEnumerator ConnectFollow()
        {
            FollowConnection con = new FollowConnection(memberId);
            con.Connect(true);
            // Polls once per frame until the connection reports that it is done.
            while (!con.isDone)
            {
                yield return null;
            }
            //成功したか
            if (string.IsNullOrEmpty(con.error) && (con.responseCode == HttpStatus.OK))
            {
                //フォロー中フラグを立てる
                isFollow = true;
                //フォロー情報設定
                SetFollowInfo(isFollow);
            }
            else
            {
                // Any failure goes here, including an empty error with a non-OK status code. The
                // dialog then shows nothing unless the error text matches a known key.
                OpenErrorDialog(con.error);
            }
        }


        /// <summary>
        /// フォロー解除
        /// </summary>
        private void UnFollow()
        {
            StartCoroutine(ConnectUnFollow());
        }

        /// <summary>
        /// フォロー解除通信
        /// </summary>
        /// <returns></returns>
        private IEnumerator ConnectUnFollow()
        {
            UnfollowConnection con = new UnfollowConnection(memberId);
            con.Connect(true);
            while (!con.isDone)
            {
                yield return null;
            }
            // Uses the same success test as ConnectFollow: an empty error together with HTTP OK.
            if (string.IsNullOrEmpty(con.error) && (con.responseCode == HttpStatus.OK))
            {
                //フォロー中フラグを倒す
                isFollow = false;
                //フォロー情報設定
                SetFollowInfo(isFollow);
            }
            else
            {
                // Unlike ConnectFollow, a pending BaseSystem exception is handled here, and the
                // coroutine ends without opening the follow error dialog.
                if (BaseSystem.GetException() != null)
                {
                    BaseSystem.HandlingException();
                    yield break;
                }
                OpenErrorDialog(con.error);
            }
        }

        /// <summary>
        /// フォローエラーダイアログを開く
        /// </summary>
        private void OpenErrorDialog(string message)
        {   // ダイアログ表示
            // Maps exact server error strings to dialog texts; any other message opens no dialog.
            var errorText = new Dictionary<string, FollowErrorDialog.ERROR_TEXT_INDEX>
            {
                { "max follow", FollowErrorDialog.ERROR_TEXT_INDEX.FOLLOW_MAX },
                { "max follower", FollowErrorDialog.ERROR_TEXT_INDEX.FOLLOWER_MAX },
                { "already followed", FollowErrorDialog.ERROR_TEXT_INDEX.ALREADY_FOLOW },
                { "not follow", FollowErrorDialog.ERROR_TEXT_INDEX.ALREADY_CANCEL }
            };
            if (errorText.ContainsKey(message))
            {
                followErrorDialog.Setup(errorText[message]);
            }

        }
    }
}
