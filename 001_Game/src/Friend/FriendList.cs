/*
 * Drives one row of a friend list, showing another user's rank, name, comment, last-play age,
 * leader character icon and follow-state badges and buttons. Setup must run first: it copies a
 * FRIEND_LIST_PARAM into private flags, turns its timestamp strings into tick values and then
 * calls activeFollowIcon, which rebuilds every badge and button from those flags. Update polls
 * server time so a held follower-cancel button can be enabled later, and setRemainTime turns the
 * stored next-gift ticks into a countdown label. The click handlers play a press animation while
 * input is blocked, then hand the stored user ID to the FriendListManager or open a dialog given
 * by Setup.
 */
namespace Friend
{
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row component. Most visible state is held in private flags that Setup fills, so calling
/// activeFollowIcon again redraws the same layout from those flags without needing the param again.
/// </summary>
public class FriendList : MonoBehaviour
{
    private static readonly string    RANK_TITLE_TEXT   = "ランク";
    private static readonly string    LAST_LOGIN_TEXT   = "最終プレイ";

    [SerializeField]
    protected Text              userRank;                   //ローカルユーザーランク
    [SerializeField]
    protected Text              userName;                   //ローカルユーザー名
    [SerializeField]
    protected Text              lastLoginTimeText;        //最終ログインテキスト
    [SerializeField]
    protected Text              lastLoginTime;             //最終ログイン時間
    [SerializeField]
    protected Text              comment;                    //一言コメント

    [SerializeField]
    protected Image             maxIconImage;

    [SerializeField]
    protected ListCharacterFriend listCharacterPrefab;     //ローカルユーザのキャラクター画像
    [SerializeField]
    protected GameObject        charIconParent;             //キャラクタのアイコンの親

    [SerializeField]            // フォローBtn
    protected Button            followBtn;                  // フォローBtn
    [SerializeField]
    protected Button            followCancelBtn;            // フォロー解除Btn
    [SerializeField]
    protected Button            followerCancelBtn;            // フォロワー解除Btn
    [SerializeField]
    protected Button            GiftBtn;                    // プレゼントBtn

    [SerializeField]
    protected Image             followImage;
    [SerializeField]
    protected Image             followerImage;
    [SerializeField]
    protected Image             mutualImage;
    [SerializeField]
    protected Text              remainTimeText;  // 残り時間

    [SerializeField]
    protected Image             thanksImage;     // 感謝アイコン

    [SerializeField]
    protected Image             firstmeetingImage;

    // 内部Prm

    private bool mbMax                      = false;    // 最高ランク

    /// <summary>
    /// Together with mbIsFollower this is the two-bit form of FRIEND_LIST_PARAM.eIsFollow, set in
    /// the switch inside Setup and read by activeFollowIcon and changeFollowBtn.
    /// </summary>
    private bool    mbIsFollow              = false;    // フォロー状態
    private bool    mbIsFollower            = false;    // フォロワー状態

    /// <summary>
    /// True only while the parsed next-gift time is still in the future; it disables the gift
    /// button and turns on the countdown in activeFollowIcon.
    /// </summary>
    private bool    mbIsGift                = false;    // プレゼントを送った事があるかどうか
    /// <summary>
    /// Starts as param.bShowGiftImage and is then narrowed in Setup, so the thanks badge shows only
    /// when a gift is pending and its next-gift time is more than 23 hours away.
    /// </summary>
    private bool    mbIsGiftImage           = false;    // 表示状態にしておく事でおくりもの画像を非表示にする

    private bool    mbIsFirstmeetingImage   = false;    // 初対面画像を表示中かどうか

    private bool    mbNew;

    /// <summary>
    /// When false, activeFollowIcon hides the gift button, thanks badge and countdown last,
    /// overriding anything the follow state turned on.
    /// </summary>
    private bool    mbShowGiftBtn = true;

    private GiftDialog GiftDialogInstance = null;
    private FollowCancellDialog FollowCancellDialogInstance = null;

    private FollowerCancelDialog FollowerCancelDialogInstance = null;

    private FollowErrorDialog FollowErrorDialogInstance = null;

    private FriendListManager manager = null;

    private bool mbIsShowFollowCancelBtn = true;
    private bool mbIsShowFollowerCancelBtn = true;

    // 生成済みのキャラクターアイコン
    private ListCharacterFriend mCharIcon = null;

    // 次のギフトを送れる時間（タイムアウト時間）
    private long mlNextGiftTime = 0;
    /// <summary>
    /// Tick value at which followerCancelBtn becomes clickable; 0 means no pending unlock, which is
    /// the value Update checks before reading the clock.
    /// </summary>
    private long mlFollowerCancelTime = 0;

    // 個別ID
    private int     miID    = 0;
    private string  mstUserID;

    // キャラLv
    protected int charLv = 0;
    
    /// <summary>
    /// miID is the row index passed to the cancel dialogs, while mstUserID is the value sent to the
    /// manager's requests.
    /// </summary>
    public int getID()
    {
        return miID;
    }
    
    public string getUserID()
    {
        return mstUserID;
    }

    /// <summary>
    /// Keeps the follower-cancel button off until Setup and activeFollowIcon decide its state.
    /// </summary>
    void Start()
    {
        followerCancelBtn.interactable = false;
    }
    
    void Update()
    {
        // Runs every frame; once server time reaches the unlock tick the button is enabled and the
        // field is zeroed, so the unlock happens once per Setup.
        if(mlFollowerCancelTime > 0)
        {
            if (Game.Core.Net.ServerDateTime.Now.Ticks >= mlFollowerCancelTime)
            {
                followerCancelBtn.interactable = true;
                mlFollowerCancelTime = 0;
            }
        }
    }
    
    //----------------------------------------------------------------------------
    /*!
        @brief  データセットアップ
        
        @param[in]   param  データ情報
        
    */
    //----------------------------------------------------------------------------
    public void Setup( ref FRIEND_LIST_PARAM param )
    {
        // A row may be set up more than once, so every per-row flag and timer below is reset or
        // overwritten from param, not carried over from the last call.
        string rankStr  = RANK_TITLE_TEXT + param.iRank;
        mstUserID = param.stUserID;

        userRank.text   = rankStr;
        userName.text   = param.stName;
        if(param.stComment == null || param.stComment == string.Empty)
        {
            comment.text = ProfileScene.getDefaultComment();
        }
        else
        {
            comment.text    = param.stComment;
        }
        lastLoginTimeText.text = LAST_LOGIN_TEXT;

        mbShowGiftBtn               = param.bShowGiftBtn;
        mbIsGiftImage               = param.bShowGiftImage;

        mbIsFirstmeetingImage       = param.bFirstmeetingImage;

        mbIsShowFollowCancelBtn     = param.bIsShowFollowCancelBtn;

        mbIsShowFollowerCancelBtn   = param.bIsShowFollowerCancelBtn;

        // These three are cleared before the timestamp blocks because those blocks set them only
        // when their strings are present.
        mlNextGiftTime              = 0;
        mlFollowerCancelTime        = 0;
        mbIsGift                    = false;

        GiftDialogInstance = param.GiftDialogInstance;

        FollowCancellDialogInstance = param.FollowCancellDialogInstance;

        FollowerCancelDialogInstance = param.FollowerCancelDialogInstance;

        FollowErrorDialogInstance = param.FollowErrorDialogInstance;

        manager = param.FriendManagerInstance;

        miID = param.iID;

        // 文字列
        
        string sOldStr = param.stLastLoginTime;

        // oDT is reused for each parsed timestamp, and oDTNow is read once so all comparisons in
        // this call use the same server time.
        System.DateTime oDT     = new System.DateTime();
        System.DateTime oDTNow  = Game.Core.Net.ServerDateTime.Now;

        // Each timestamp string is parsed only when non-empty and must match the 14-digit
        // yyyyMMddHHmmss pattern exactly; any other text makes ParseExact throw and ends Setup
        // partway through.
        if( sOldStr != string.Empty && sOldStr != null )
        {
            // 文字列⇒日付
            oDT = System.DateTime.ParseExact( sOldStr, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture );
            // The parsed tick values are written back onto the caller's param object.
            param.lLastLoginTime = oDT.Ticks;

            SetLastPlayTime(param.stLastLoginTime);
        }

        if( param.stFollowTime != string.Empty && param.stFollowTime != null )
        {
            // 文字列⇒日付
            sOldStr = param.stFollowTime;
            oDT = System.DateTime.ParseExact( sOldStr, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture );
            param.lJointTime = oDT.Ticks;

            if (mbIsShowFollowerCancelBtn)
            {
                // Each unit of the follower_delete_limit setting adds 60 * 60 seconds of ticks, so
                // a setting of 24 unlocks the button 24 hours after the follow time; nothing is
                // scheduled when the row hides that button.
                int limit_day = Base.Util.StringUtil.ToInt(MasterData.GetInstance().settingMaster["follower_delete_limit"].value);
                mlFollowerCancelTime = param.lJointTime + limit_day * 60 * 60 * System.TimeSpan.TicksPerSecond;
            }
        }

        if( param.stNextGiftTime != string.Empty && param.stNextGiftTime != null )
        {
            // 文字列⇒日付
            sOldStr = param.stNextGiftTime;
            // A next-gift time in the future means a gift was already sent and the button must
            // wait; a time now or in the past leaves gifting open.
            oDT = System.DateTime.ParseExact( sOldStr, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture );

            // ギフトボタンのアクティブ化/非アクティブ化を決める

            if( oDT.Ticks > oDTNow.Ticks )
            {
                // 残り時間に応じてプレゼントボタンを無効化
                mbIsGift        = true;
                mlNextGiftTime  = oDT.Ticks;

                // Tick constants: one tick is 100 ns, so 3600 s × 10,000,000 = 36,000,000,000
                // ticks per hour.
                const long oneHour  = 36000000000l;    // 1時間

                const long twentyFourHour = 24 * oneHour;      // 24時間

                // The test below keeps the badge only while the next-gift time minus 23 hours is
                // still ahead of now; e.g. 23.5 hours left keeps it, 10 hours left clears it.
                if( mbIsGiftImage == true )
                {
                    // 24時間以内にギフトを送っている場合表示
                    if( ( oDT.Ticks - twentyFourHour + oneHour ) > oDTNow.Ticks )
                    {
                        mbIsGiftImage = true;
                    }
                    else
                    {
                        mbIsGiftImage = false;
                    }
                }
            }
            else
            {
                mbIsGift        = false;
            }
        }

        // フォロー関係
        switch( param.eIsFollow )
        {
            // Any value outside these four cases leaves both follow flags as they were before this
            // call.
            case FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_NONE:
                mbIsFollow      = false;
                mbIsFollower    = false;
                break;
            case FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOW:
                mbIsFollow      = true;
                mbIsFollower    = false;
                break;
            case FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_FOLLOWER:
                mbIsFollow      = false;
                mbIsFollower    = true;
                break;
            case FRIEND_LIST_PARAM.FLLOW_MODE.FOLLOW_MODE_MUTUAL:
                mbIsFollow      = true;
                mbIsFollower    = true;
                break;
        }

        // Chara ID 0 marks a row with no character: every badge and button is hidden and Setup
        // returns before an icon is made or activeFollowIcon runs.
        if( param.iCharaID == 0 )
        {
            followerImage.enabled       = false;
            followImage.enabled         = false;
            mutualImage.enabled         = false;
            thanksImage.enabled         = false;
            maxIconImage.enabled	    = false;
            firstmeetingImage.enabled   = false;
            activeBtn( followBtn, false );
            activeBtn( followCancelBtn, false );
            activeBtn( followerCancelBtn, false );
            activeBtn( GiftBtn, false );
            return;
        }

        //  キャラ

        mbNew = param.bNew;

        // The character icon is instantiated under charIconParent on every Setup call that gets
        // this far; the icon from an earlier call on the same row is destroyed first.
        if( mCharIcon != null )
        {
            // Destroying the previous icon keeps repeated Setup calls on the same row from
            // stacking icons under charIconParent.
            Destroy( mCharIcon.gameObject );
        }
        ListCharacterFriend go       = Utility.CreateGameObject<ListCharacterFriend>( listCharacterPrefab.gameObject, charIconParent.transform );
        mCharIcon = go;
        ListCharacterFriend  character  = go.GetComponent<ListCharacterFriend>();

        //リーダーキャラのみデータを渡す
        string charaID = "" + param.iCharaID;

        // Without leader master data for this character the icon stays without character data, but
        // the new-marker and follow controls are still applied.
        if( param.LeaderMasterData == null )
        {
            activeFollowIcon();
            character.activeNewIcon( mbNew );
            return;
        }

        if( param.LeaderMasterData.ContainsKey( charaID ) == false )
        {
            activeFollowIcon();
            character.activeNewIcon( mbNew );
            return;
        }

        CharacterData data = new CharacterData();

        data.characterId    = param.iCharaID;

        // The master fields are strings and are parsed with int.Parse, so non-numeric text throws
        // here.
        int element = int.Parse( param.LeaderMasterData[charaID].element);

        data.master = new CharacterMaster();

        // Element is a single-bit value mapped to attribute 1 to 6, e.g. element 8 gives attribute
        // 3; any other value leaves attribute at its default.
        if      ( element == 32 )   data.master.attribute = 1;  // 光
        else if ( element == 16 )   data.master.attribute = 2;  // 闇
        else if ( element == 8 )    data.master.attribute = 3;  // 火
        else if ( element == 4 )    data.master.attribute = 4;  // 水
        else if ( element == 2 )    data.master.attribute = 5;  // 風
        else if ( element == 1 )    data.master.attribute = 6;  // 地

        data.level          = param.iLearderCharaLv;
        data.weightType     = int.Parse( param.LeaderMasterData[charaID].weight_class);

        int reality         = int.Parse( param.LeaderMasterData[charaID].reality );


        // Reality is passed separately from data, so the icon gets rarity straight from the master
        // entry.
        character.Setup(data,reality);
        character.activeNewIcon( mbNew );

        activeFollowIcon();
    }

    private void SetLastPlayTime(string lastPlay)
    {
        // interval is server now minus the last-play time; the result feeds the relative label.
        var last = Game.Core.Net.ServerDateTime.ToDateTime(lastPlay);
        var interval = (Game.Core.Net.ServerDateTime.Now - last).Value;
        lastLoginTime.text = GetLastPlayString(interval);
    }

    /// <summary>
    /// Whole minutes, hours and days are truncated, and the first matching bucket wins: under 5
    /// minutes shows a fixed 5, 5 to 30 minutes shows the minutes, 31 to 59 minutes shows a fixed 1
    /// hour, under a day shows hours, under 30 days shows days, and anything longer shows the
    /// 30-plus label. E.g. 45 minutes gives the 1-hour label; 26 hours gives 1 day.
    /// </summary>
    private string GetLastPlayString(System.TimeSpan span)
    {
        int min = (int)span.TotalMinutes;
        int hour = (int)span.TotalHours;
        int day = (int)span.TotalDays;

        if (min < 5)
            return "5分前";

        if (min <= 30)
            return min + "分前";

        if (hour < 1)
            return "1時間前";

        if (day < 1)
            return hour + "時間前";

        if (day < 30)
            return day + "日前";

        return "30日以上前";
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  フォロー関係のボタン表示
    */
    //----------------------------------------------------------------------------
    public void activeFollowIcon()
    {
        // Everything is switched off first so the branches below only turn things on, and calling
        // this again after state changes cannot leave stale badges.
        followerImage.enabled       = false;
        followImage.enabled         = false;
        mutualImage.enabled         = false;
        thanksImage.enabled         = false;
	    maxIconImage.enabled        = false;
        firstmeetingImage.enabled   = false;

        activeBtn( followBtn, false );
        activeBtn( followCancelBtn, false );
        activeBtn( followerCancelBtn, false );
        activeBtn( GiftBtn, false );

        remainTimeText.enabled = false;

        if( mbIsFollow )
        {
            // A mutual relation shows the mutual badge and may offer follower removal; a one-way
            // follow shows only the follow badge.
            if( mbIsFollower )
            {
                mutualImage.enabled = true;
                if( mbIsShowFollowerCancelBtn )
                {
                    activeBtn( followerCancelBtn, true );
                }
            }
            else
            {
                followImage.enabled = true;
            }

            if( mbIsShowFollowCancelBtn )
            {
                activeBtn( followCancelBtn, true );
            }

            // The gift button exists only for users this player follows; a pending gift keeps it
            // visible but not clickable and shows the countdown.
            activeBtn( GiftBtn, true );

            if( mbIsGift )
            {
                GiftBtn.interactable    = false;
                setRemainTime();
            }
        }
        else
        {
            // Not following: offer follow, and optionally follower removal; when mbMax is set the
            // follow button stays visible but cannot be pressed.
            activeBtn( followBtn, true );

            if( mbIsShowFollowerCancelBtn )
            {
                activeBtn( followerCancelBtn, true );
            }

            if( mbMax )
            {
                maxIconImage.enabled    = true;
                followBtn.interactable  = false;
            }
            if( mbIsFollower )
            {
                followerImage.enabled   = true;
            }
        }

        // The thanks badge needs both a pending gift and the 23-hour check made in Setup.
        if( mbIsGift == true )
        {
            if( mbIsGiftImage == true )
            {
                thanksImage.enabled         = true;
            }
        }

        // プレゼントボタンを非表示か
        if( mbShowGiftBtn == false )
        {
            activeBtn( GiftBtn, false );

            thanksImage.enabled             = false;

            remainTimeText.enabled          = false;
        }

        // Applied after the branches above so a follower-cancel button they enabled stays
        // unclickable until Update sees the unlock time.
        if( mlFollowerCancelTime > 0 )
        {
            followerCancelBtn.interactable = false;
        }

        // The first-meeting badge depends only on its flag, not on the follow state.
        firstmeetingImage.enabled = mbIsFirstmeetingImage;
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  ボタンのアクティブ化/非アクティブ化
    */
    //----------------------------------------------------------------------------
    public void activeBtn( Button btn, bool active  )
    {
        // Component, interactable state and image are switched together; isGift tests all three,
        // so a button off by any one counts as unavailable.
        btn.enabled             = active;
        btn.interactable        = active;
        btn.image.enabled       = active;
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  ギフトボタンチェック
    */
    //----------------------------------------------------------------------------
    public bool isGift()
    {
        if ( GiftBtn.interactable
          && GiftBtn.enabled
          && GiftBtn.image.enabled
           )
        {
            return true;
        }

        return false;
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  ギフトボタンの残り時間セット
    */
    //----------------------------------------------------------------------------
    public void setRemainTime()
    {
        // Units here are seconds, not ticks: oneHour is 3600.
        const long oneMinute  = 60;    // 1分
        const long oneHour    = oneMinute * oneMinute;    // 1時間

        long nowTime    = 0;

        string sMsg = string.Empty;

        System.DateTime nowDateTime     = Game.Core.Net.ServerDateTime.Now;
        // Remaining whole seconds until the next gift; this is negative once that time has passed.
        nowTime     = ( ( mlNextGiftTime - nowDateTime.Ticks ) / System.TimeSpan.TicksPerSecond );

        // Under an hour the label is mm:ss, otherwise whole hours, e.g. 5400 s gives 1 hour.
        if( oneHour > nowTime )
        {
            // 残り60分以内
            long minutes    = nowTime / oneMinute;
            if( minutes > 0 )
            {
                // With minutes of at least 1 and under an hour left, this remainder equals the
                // leftover seconds: 125 s gives 2 minutes and 125 % 120 = 5, shown as 02:05.
                long seconds     = ( nowTime % ( ( minutes ) * oneMinute ) );
                sMsg = "残り\n" + minutes.ToString("d2") + ":" + seconds.ToString("d2");
            }
            else
            {
                // At zero or fewer seconds no branch sets sMsg, so the label is shown empty.
                if( nowTime > 0 )
                {
                    long seconds     = ( nowTime % oneMinute );
                    sMsg = "残り\n" + minutes.ToString("d2") + ":" + seconds.ToString("d2");
                }
            }
        }
        else
        {
            // 残り60分以上
            long hours      = ( ( nowTime / oneMinute ) / oneMinute );
            sMsg = "残り\n" + hours + "時間";
        }

        remainTimeText.enabled  = true;
        remainTimeText.text     = sMsg;
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  フォローリクエスト
    */
    //----------------------------------------------------------------------------
    public void onClickFollow()
    {
        StartCoroutine(SetFollow());
    }

    /// <summary>
    /// Each click coroutine follows the same order: block input, play the button sound, play the
    /// press animation, wait its length, act, then unblock.
    /// </summary>
    private IEnumerator SetFollow()
    {
        Tutorial.TutorialScreen.Instance.SetBlock(true);

        // アニメーション/SEセット
        Animator animator = followBtn.GetComponent<Animator>();
        // Without an Animator the wait is zero seconds and the action follows on the next frame.
        float waitTime = 0.00f;
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
        if (animator != null)
        {
            animator.Play("ButtonPressed",0,0f);
            waitTime = Base.Util.AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, "ButtonPressed");
        }

        yield return new WaitForSeconds(waitTime);

        // The follow request runs as its own coroutine, so input is unblocked right after it
        // starts, not when it finishes.
        StartCoroutine( manager.requestFollow( mstUserID ) );

        Tutorial.TutorialScreen.Instance.SetBlock(false);

        Debug.Log("onClickFollow");
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  フォロー解除リクエスト
    */
    //----------------------------------------------------------------------------
    public void onClickFollowCancel()
    {
        StartCoroutine( SetFollowCancel() );
    }

    private IEnumerator SetFollowCancel()
    {
        Tutorial.TutorialScreen.Instance.SetBlock(true);

        // アニメーション/SEセット
        Animator animator = followCancelBtn.GetComponent<Animator>();
        float waitTime = 0.00f;
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
        if (animator != null)
        {
            animator.Play("ButtonPressed",0,0f);
            waitTime = Base.Util.AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, "ButtonPressed");
        }

        yield return new WaitForSeconds(waitTime);

        // Follow removal is not sent here; the dialog gets this row's ID and the manager, and
        // followCancel sends the request.
        FollowCancellDialogInstance.Setup(miID, manager);

        Tutorial.TutorialScreen.Instance.SetBlock(false);

        Debug.Log("onClickFollowCancel");
    }

    /// <summary>
    /// Sends the removal through the manager with the stored user ID; the click path only opens the
    /// confirmation dialog.
    /// </summary>
    public void followCancel()
    {
        StartCoroutine( manager.requestFollowCancel( mstUserID ) );
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  フォロワー解除リクエスト
    */
    //----------------------------------------------------------------------------
    public void onClickFollowerCancel()
    {
        StartCoroutine( SetFollowerCancel() );
    }

    private IEnumerator SetFollowerCancel()
    {
        Tutorial.TutorialScreen.Instance.SetBlock(true);

        // アニメーション/SEセット
        Animator animator = followerCancelBtn.GetComponent<Animator>();
        float waitTime = 0.00f;
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
        if (animator != null)
        {
            animator.Play("ButtonPressed",0,0f);
            waitTime = Base.Util.AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, "ButtonPressed");
        }

        yield return new WaitForSeconds(waitTime);

        // As with follow removal, the dialog receives the row ID and manager and followerCancel
        // makes the request.
        FollowerCancelDialogInstance.Setup(miID, manager);

        Tutorial.TutorialScreen.Instance.SetBlock(false);

        Debug.Log("onClickFollowerCancel");
    }

    /// <summary>
    /// Follower removal request for this row's user, run on this row's coroutine.
    /// </summary>
    public void followerCancel()
    {
        StartCoroutine( manager.requestFollowerCancel( mstUserID ) );
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  ギフトリクエスト
    */
    //----------------------------------------------------------------------------
    public void onClickGift()
    {
        StartCoroutine( SetGift() );
    }

    private IEnumerator SetGift()
    {
        // Rows set up without a gift dialog do nothing on a gift click, not even the sound or
        // input block.
        if( GiftDialogInstance == null )
        {
            yield break;
        }

        Tutorial.TutorialScreen.Instance.SetBlock(true);

        // アニメーション/SEセット
        Animator animator = GiftBtn.GetComponent<Animator>();
        float waitTime = 0.00f;
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
        if (animator != null)
        {
            animator.Play("ButtonPressed", 0, 0f);
            waitTime = Base.Util.AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, "ButtonPressed");
        }

        yield return new WaitForSeconds(waitTime);

        // Input is unblocked before the request; requestGift is called directly, not started as a
        // coroutine, and an analytics event is sent after it.
        Tutorial.TutorialScreen.Instance.SetBlock(false);

        // プレゼントリクエスト
        manager.requestGift( mstUserID );
        StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.FRIEND, "2", 1));

        Debug.Log("onClickGift");
    }

    //----------------------------------------------------------------------------
    /*!
        @brief  個別アイテムクリック時
    */
    //----------------------------------------------------------------------------
    public void onClickProfile()
    {
        Debug.Log("onClickProfile");

        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);

        // A profile tap skips the press animation and input block and starts the manager's profile
        // request right away.
        StartCoroutine( manager.requestProfileData( mstUserID ) );
    }

    /// <summary>
    /// Swaps the row between follow and follow-removal layouts without touching mbIsFollow, gift,
    /// thanks or first-meeting state; the badge still reflects mbIsFollower, so true gives mutual
    /// or follow and false shows the follower badge only when that user follows back.
    /// </summary>
    public void changeFollowBtn( bool flg )
    {
        followerImage.enabled   = false;
        followImage.enabled     = false;
        mutualImage.enabled     = false;

        if( flg == false )
        {
            // フォロー表示
            activeBtn( followBtn, true );
            activeBtn( followCancelBtn, false );
            if( mbIsFollower )
            {
                followerImage.enabled   = true;
            }
        }
        else
        {
            // フォロー解除表示
            activeBtn( followBtn, false );
            activeBtn( followCancelBtn, true );

            if( mbIsFollower )
            {
                mutualImage.enabled         = true;
            }
            else
            {
                followImage.enabled     = true;
            }
        }
    }
}
}
