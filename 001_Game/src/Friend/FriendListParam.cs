/*
 * Plain data holders for the friend list. FRIEND_LIST_PARAM carries everything one row needs:
 * identity, profile text, follow state, raw timestamp strings, leader character data and the
 * dialogs and manager the row's buttons use; FriendList.Setup reads it and writes the parsed tick
 * values back into it. FRIEND_MANAGER_PARAM carries the settings for a whole list, and
 * FRIEND_CHARACTER holds one character's display fields.
 */
namespace Friend
{
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

/*!
*  @brief フレンド情報構造体
*
*/

public class FRIEND_CHARACTER
{
    /// <summary>
    /// Character display fields; reality, element and weight_class are numbers here, while the
    /// leader master data read by FriendList holds these as strings that it parses.
    /// </summary>
    public string name;
    public string content;
    public int    reality;
    public int    element;
    public int    weight_class;
    public string image_path;

}
/// <summary>
/// Per-row input; the field initializers and the constructor set the same defaults, so a fresh
/// object always starts from these values.
/// </summary>
public class FRIEND_LIST_PARAM
{
    /// <summary>
    /// Values line up with two bits, FOLLOW 1 and FOLLOWER 2, so MUTUAL is 3; FriendList still
    /// switches on each named case instead of testing bits.
    /// </summary>
    public enum FLLOW_MODE
    {
        FOLLOW_MODE_NONE    = 0,
        FOLLOW_MODE_FOLLOW  = 1,
        FOLLOW_MODE_FOLLOWER  = 2,
        FOLLOW_MODE_MUTUAL  = 3,
    }

    /// <summary>
    /// Team arrays below are allocated at this fixed length of 3 per object.
    /// </summary>
    public static readonly int  TEAM_CHARA_MAX  = 3;    // 3枠チーム

    public int[]                teamCharaMasterId       = new int[ TEAM_CHARA_MAX ];        // キャラID　（マスターID）
    public int[]                teamCharaId             = new int[ TEAM_CHARA_MAX ];        // キャラID　（DBID）
    public int[]                teamCharaLevel          = new int[ TEAM_CHARA_MAX ];        // キャラLv
    public int[]                teamCharaRarity         = new int[ TEAM_CHARA_MAX ];        // キャラレアリティ
    public int[]                teamCharaAttribute      = new int[ TEAM_CHARA_MAX ];        // キャラ属性
    public int[]                teamCharaWeight         = new int[ TEAM_CHARA_MAX ];        // キャラ武器タイプ

    public FLLOW_MODE           eIsFollow               = FLLOW_MODE.FOLLOW_MODE_NONE;          // フォロー状態
    public bool                 bIsGift                 = false;                                // ギフト可能状態
    /// <summary>
    /// Defaults to 1, not 0, so a default row takes the character path in Setup; 0 makes Setup hide
    /// every control.
    /// </summary>
    public int                  iCharaID                = 1;                                    // キャラID (本来のマスタとは違う)
    public string               stComment               = string.Empty;                         // コメント記入欄
    public int                  iRank                   = 1;                                    // 表示上のランク
    public string               stName                  = string.Empty;                         // 名前
    public bool                 bNew                    = false;                                // 解放してから最初の表示時のみ新規ピックアップを表示させる
    public bool                 bShowGiftBtn            = true;                                 // ギフトボタンを表示するかどうか
    public GiftDialog           GiftDialogInstance      = null;                                 // ギフトボタンを使用する場合のみ
    public FollowCancellDialog  FollowCancellDialogInstance = null;                             //フォロー解除ダイアログ

    public FollowerCancelDialog FollowerCancelDialogInstance = null;                            // フォロワー解除ダイアログ

    public FollowErrorDialog    FollowErrorDialogInstance = null;                               // フォローエラーダイアログ

    /// <summary>
    /// The string ID is what the manager requests use; iID is the row index passed to dialogs.
    /// </summary>
    public string               stUserID                = "0";                      // ユーザID
    public int                  iID                     = 0;                        // 個別ID

    public FriendListManager    FriendManagerInstance   = null;                     // マネージャ

    /// <summary>
    /// Both default to true; a false value hides that button in the row and, for followers, also
    /// skips the unlock timer.
    /// </summary>
    public bool                 bIsShowFollowCancelBtn  = true;                     // フォロー解除ボタンを出すか
    public bool                 bIsShowFollowerCancelBtn= true;                     // フォロワー解除ボタンを出すか

    //--------------------------------
    // 時間
    //--------------------------------
    public string               stNextGiftTime          = string.Empty;             // 次のギフトの受け取りが可能になる時間
    /// <summary>
    /// The time strings are expected in yyyyMMddHHmmss form; empty means absent and is skipped.
    /// </summary>
    public string               stLastLoginTime         = string.Empty;             // 最終ログイン
    public string               stFollowTime            = string.Empty;             // フォロー開始時間
    /// <summary>
    /// Filled by FriendList.Setup from the matching strings as DateTime ticks; they stay 0 when the
    /// string is empty.
    /// </summary>
    public long                 lLastLoginTime          = 0;                        // 最終ログイン
    public long                 lJointTime              = 0;                        // フォロー開始時間

    /// <summary>
    /// Narrowed by Setup: the thanks badge shows only if this is true and the next gift time is
    /// more than 23 hours ahead.
    /// </summary>
    public bool                 bShowGiftImage          = false;                    // 24時間以内にプレゼントを送っているか

    public bool                 bFirstmeetingImage      = false;                    // 初対面

    public int                  iArenaRank              = 0;                        // アリーナランク
    public int                  iTrophyPoint            = 0;                        // トロフィーポイント

    /// <summary>
    /// Leader level copied into the icon's character data when leader master data has the
    /// character.
    /// </summary>
    public int                  iLearderCharaLv         = 1;                        // リーダーキャラLv

    public int                  teamLeaderIndex         = 0;                        // リーダーキャラインデックス

    /// <summary>
    /// Keyed by the leader character ID as a decimal string; left null by default, and a null or
    /// missing entry leaves the row icon without character data.
    /// </summary>
    public Dictionary<string,Game.Core.Net.FriendCharacterResponseData>  LeaderMasterData;      // リーダーだけ完全にマスタを渡す

    /// <summary>
    /// Resets the same defaults as the initializers; teamLeaderIndex, LeaderMasterData and the team
    /// arrays keep their initializer values.
    /// </summary>
    public FRIEND_LIST_PARAM()
    {
        stUserID                = "0";
        iID                     = 0;
        eIsFollow               = FLLOW_MODE.FOLLOW_MODE_NONE;
        bIsGift                 = false;
        iCharaID                = 1;
        stComment               = string.Empty;
        iRank                   = 1;
        stName                  = string.Empty;
        bNew                    = false;
        bShowGiftBtn            = true;
        GiftDialogInstance      = null;
        FollowCancellDialogInstance = null;
        FollowerCancelDialogInstance = null;
        FollowErrorDialogInstance= null;
        FriendManagerInstance   = null;
        bIsShowFollowCancelBtn  = true;
        bIsShowFollowerCancelBtn= true;
        stNextGiftTime          = string.Empty;
        stLastLoginTime         = string.Empty;
        stFollowTime            = string.Empty;
        lLastLoginTime          = 0;
        lJointTime              = 0;
        bShowGiftImage          = false;
        bFirstmeetingImage      = false;
        iArenaRank              = 0;
        iTrophyPoint            = 0;
        iLearderCharaLv         = 1;
    }
}

/// <summary>
/// List-wide settings, holding the same four dialog references that each row receives.
/// </summary>
public class FRIEND_MANAGER_PARAM
{
    public GiftDialog           GiftDialogInstance      = null;                     // ギフトボタンを使用する場合のみ
    public FollowCancellDialog  FollowCancellDialogInstance = null;                 // フォロー解除ダイアログ

    public FollowerCancelDialog FollowerCancelDialogInstance = null;                // フォロワー解除ダイアログ

    public FollowErrorDialog    FollowErrorDialogInstance = null;                   //フォローエラーダイアログ

    public Vector2              sizeDelta;                                          // サイズ
    /// <summary>
    /// Defaults to no sort mode; sizeDelta is not set here and keeps its zero default.
    /// </summary>
    public FriendListManager.SortMode          sortMode                = FriendListManager.SortMode.FOLLOW_SORT_MODE_NONE;     // ソートモード
    public bool                 bIsShowFollowCancelBtn  = true;                     // フォロー解除ボタンを出すか

    public bool                 bIsAnime                = false;                    // アニメーションさせるかどうか

    /// <summary>
    /// True by default, so a request is made on first start unless the caller clears it.
    /// </summary>
    public bool                 bRefresh                = true;                     // 初回起動時にリクエストをかけるかどうか

    /// <summary>
    /// Sets the same defaults as the initializers; sizeDelta is left as is.
    /// </summary>
    public FRIEND_MANAGER_PARAM()
    {
        GiftDialogInstance      = null;
        FollowCancellDialogInstance = null;
        FollowerCancelDialogInstance = null;
        FollowErrorDialogInstance = null;
        sortMode                = FriendListManager.SortMode.FOLLOW_SORT_MODE_NONE;
        bIsShowFollowCancelBtn  = true;
        bRefresh                = true;
        bIsAnime                = false;
    }
}

}
