/*
 * After a friend race, lists the members the player does not yet follow so they can be followed,
 * along with a first-meeting reward message. When there is no one to list, Init hands control
 * straight back to raceResultScene.NextFriendRaceMenu. Otherwise it builds the dialogs and a
 * FriendListManager under the scroll view and activates the panel, which runs OnEnable's button
 * animation. Update keeps the follow counters current on every frame, and onClickClose moves on to
 * the next screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Friend;

public class RaceResultMemberFollowList : MonoBehaviour
{
    [SerializeField] RaceResultScene raceResultScene;

    [SerializeField] GameObject scrollViewSize;
    [SerializeField] GameObject dialogParent;
    [SerializeField] Text followNum;
    [SerializeField] Text followMaxNum;
    [SerializeField] Text followNumTitle;
    [SerializeField] GameObject[] arrows;
    [SerializeField] Friend.FriendListManager mFriendListManager;
    /// <summary>
    /// The instance cloned from mFriendListManager in Init; the serialized field serves only as its
    /// template.
    /// </summary>
    private Friend.FriendListManager mFriendListManagerInstance;
    [SerializeField] Text helpText;
    #region フォロー可能上限数エラー
    [SerializeField] Friend.FollowErrorDialog FollowErrorDialogData;
    private Friend.FollowErrorDialog FollowErrorDialogInstance;
    #endregion

    #region フォロー解除ダイアログ
    [SerializeField]
    Friend.FollowCancellDialog FollowCancellDialogData;
    private Friend.FollowCancellDialog FollowCancellDialogInstance;
    #endregion

    private static readonly string FOLLOW_NUM = "フォロー数";
    private static readonly string HELP_TEXT = "フレンド対戦で戦った対戦メンバーをフォローしよう。";

    private ButtonAnimationController button;

    private float inactiveTime;

    public void Init()
    {
        if (FriendRaceData.GetData().endResponse == null)
        {
            //対戦メンバーがいない場合は次の処理へ.
            raceResultScene.NextFriendRaceMenu();
            return;
        }
        if (FriendRaceData.GetData().endResponse.not_follow_members == null
            || FriendRaceData.GetData().endResponse.not_follow_members.Length == 0)
        {
            //対戦メンバーがいない場合は次の処理へ.
            raceResultScene.NextFriendRaceMenu();
            return;
        }

        // num_first_meeting is parsed with StringUtil.ToInt, and any nonzero value shows the
        // reward message.
        var isPresent = Base.Util.StringUtil.ToInt(FriendRaceData.GetData().endResponse.num_first_meeting) == 0 ? false : true;
        if (isPresent)
        {
            var num = Base.Util.StringUtil.ToInt(FriendRaceData.GetData().endResponse.num_first_meeting);
            var settingMaster = MasterData.GetInstance();
            var itemId = settingMaster.settingMaster["first_meeting_reward_item_id"].value;
            // The reward total is the per-player setting times the player count, so 10 per player
            // with 3 players gives 30.
            var itemNum = Base.Util.StringUtil.ToInt(settingMaster.settingMaster["first_meeting_reward_item_num"].value) * num;
            // The item name comes from the race response, looked up by the id stored in the
            // setting.
            var itemName = FriendRaceData.GetData().endResponse.items[itemId].name;
            helpText.text = "初顔合わせのプレイヤーが<color=#FFc600>" + num + "人</color>いたので、<color=#FFc600>" + itemName + itemNum + "個</color>がプレゼントボックスに送られます。";
        }
        else
        {
            helpText.text = HELP_TEXT;
        }

        //Instance生成
        FollowErrorDialogInstance = Utility.CreateGameObject(FollowErrorDialogData.gameObject, dialogParent.transform).GetComponent<Friend.FollowErrorDialog>();
        // Both dialogs are cloned under dialogParent and start hidden; the list manager receives
        // these copies through param.
        FollowErrorDialogInstance.gameObject.SetActive(false);
        //Instance生成
        FollowCancellDialogInstance = Utility.CreateGameObject(FollowCancellDialogData.gameObject, dialogParent.transform).GetComponent<Friend.FollowCancellDialog>();
        FollowCancellDialogInstance.gameObject.SetActive(false);

        //スクロールビューElement
        Vector2 gakuScrollViewSize = scrollViewSize.GetComponent<RectTransform>().sizeDelta;

        mFriendListManagerInstance = Utility.CreateGameObject(mFriendListManager.gameObject, scrollViewSize.transform).GetComponent<Friend.FriendListManager>();

        FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
        param.GiftDialogInstance = null;
        param.FollowCancellDialogInstance = FollowCancellDialogInstance;
        param.FollowErrorDialogInstance = FollowErrorDialogInstance;
        // The list is sized to the scroll view's RectTransform sizeDelta.
        param.sizeDelta = gakuScrollViewSize;
        param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME;
        // This list has no gift dialog and no follow-cancel button, and its entries sort by follow
        // time.
        param.bIsShowFollowCancelBtn = false;
        param.bRefresh = false;


        followNumTitle.text = FOLLOW_NUM;

        // The counts are blanked here and then filled in by Update on every frame.
        followNum.text = string.Empty;
        followMaxNum.text = string.Empty;

        mFriendListManagerInstance.Init(raceResultScene);
        // arrows needs at least two entries.
        mFriendListManagerInstance.setArrow(arrows[0], arrows[1]);
        mFriendListManagerInstance.setUpRaceResultList(ref param, FriendRaceData.GetData().endResponse.not_follow_members);
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        button = GetComponentInChildren<ButtonAnimationController>();
        if (button != null)
        {
            StartCoroutine(button.Active());
        }
    }

    private void Update()
    {
        // Read on every frame, so the counts reflect any follows made from the list.
        followNum.text = "" + UserData.GetPlayerData().numFollow;
        followMaxNum.text = "" + UserData.GetPlayerData().maxFollow;
    }

    public void onClickClose()
    {
        raceResultScene.NextFriendRaceMenu();
    }
}
