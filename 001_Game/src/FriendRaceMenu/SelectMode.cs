/*
 * Drives the friend race selection screen: a main menu with create, join-by-ID and free-join
 * buttons, and the rule setup, rule detail, matching lobby and mutual-follow call list that open
 * from it. The meMode field records which layer is on top. Each click handler switches panels and
 * sets meMode, and SetInactive reads it to undo just that layer when back or escape is pressed. A
 * looping balloon coroutine captions the menu buttons, and startBalloon and stopBalloon keep at
 * most one running. While the follow list is open, Update polls the list and a server-time
 * cooldown, and ConnectCallFriend sends the selected IDs and stamps the recruit time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Friend;

namespace FriendRaceMenu
{
    public class SelectMode : MonoBehaviour, Base.Ui.IEscapeHandler
    {
        /// <summary>
        /// Sort labels: setSortText shows FOLLOW_SORT_LOGIN only for the login-time sort and
        /// FOLLOW_SORT_FOLLOW for every other sort mode.
        /// </summary>
        private static readonly string FOLLOW_SORT_LOGIN = "最終プレイ";
        private static readonly string FOLLOW_SORT_FOLLOW = "フォロー順";

		/// <summary>
		/// モードの識別
		/// </summary>
		public enum MODE
		{
			MAIN_MENU,			// メニュー画面
			INPUT_ROOM_ID,		// 参加するルーム番号入力画面
			RULE_SET,			// ルーム作成時のルール設定
			RULE_DETAIL,		// ルーム作成時のルール解説 SelectModeはここまで
			/// <summary>
			/// Set by OpenMatchingLobby, InactiveRuleDetail, resetCallFriendDialog and the
			/// CROSS_FOLLOW back step; back from this mode runs SetInactiveMatchingLobby.
			/// </summary>
			MATCHING_LOBBY,
            /// <summary>
            /// Set while the mutual-follow call list is open; Update polls the list and the call
            /// cooldown only in this mode.
            /// </summary>
            CROSS_FOLLOW         // クロスフォロー
		}


        /// <summary>
        /// 親のボタン
        /// </summary>
        [SerializeField]
        private Button parentButton;

        /// <summary>
        /// 子供のボタン
        /// </summary>
        [SerializeField]
        private Button childButton;

        /// <summary>
        /// エラー表示スクリプト
        /// </summary>
        [SerializeField]
        private RaceMenuErrorDialog errorDialog;

        /// <summary>
        /// 吹き出しコントローラー
        /// </summary>
        [SerializeField]
        private RaceMenu.BalloonController balloonController;

        /// <summary>
        /// 親のボタンの吹き出しテキスト
        /// </summary>
        [SerializeField]
        private Text balloonParentText;

        /// <summary>
        /// 子供のボタンの吹き出しテキスト
        /// </summary>
        [SerializeField]
        private Text balloonChildText;

        /// <summary>
        /// フリーマッチのボタンの吹き出しテキスト
        /// </summary>
        [SerializeField]
        private Text balloonFreeMatchText;

        /// <summary>
        /// 詳細画面のOKボタン
        /// </summary>
        [SerializeField]
        private Button detailConfirmButton;

        /// <summary>
        /// REC
        /// </summary>
        [SerializeField]
        private Quest.UI.SwitchingImage rec;
		
		/// <summary>
		/// フレンドルーム最上部の「ルームID入力」
		/// </summary>
        [SerializeField]
		private FriendRaceInputRoomId inputRoomId;

        /// <summary>
        /// ルーム作成時のルール設定
        /// </summary>
        [SerializeField]
        private FriendRaceRuleSetting ruleSetting;

        /// <summary>
        /// ルーム作成時のルール説明とチーム情報
        /// </summary>
        [SerializeField]
        private RaceMenuTeamDetailDialog detailDialog;

        /// <summary>
        /// メインメニュー
        /// </summary>
        [SerializeField]
        private GameObject mainMenuTitle;

        /// <summary>
        /// フレンドレース 親階層スクリプト
        /// </summary>
        [SerializeField]
        private FriendRaceMenu parent;

        /// <summary>
        /// マッチング待機画面
        /// </summary>
        [SerializeField]
        private FriendMatchingLoby friendMatchingLoby;

        /// <summary>
        /// チェックマーク
        /// </summary>
        [SerializeField]
        private Quest.Flashing check;

        /// <summary>
        /// 戻るボタン
        /// </summary>
        [SerializeField]
        private Button exitButton;

        /// <summary>
        /// メニューに戻るボタン
        /// </summary>
        [SerializeField]
        private Button exitMenuButton;

        /// <summary>
        /// フレンドリスト
        /// </summary>
        [SerializeField]
        private FriendRaceInviteFriendList raceFriendList;

        /// <summary>
        /// Panel holding the mutual-follow list; it is activated before its open animation starts
        /// and deactivated only after the close animation wait.
        /// </summary>
        [SerializeField]
        private GameObject followList;

        /// <summary>
        /// Animation controller for followList; its GetInactiveTime sets how long
        /// followListInactive waits.
        /// </summary>
        [SerializeField]
        private ButtonAnimationController followListAnim;

        /// <summary>
        /// フォロワーリストを表示するサイズ
        /// </summary>
        [SerializeField]
        private GameObject followScrollViewSize;

        /// <summary>
        /// フレンドリスト プレファブ
        /// </summary>
        [SerializeField]
        private FriendListManager mFriendListManager;

        /// <summary>
        /// フレンドリスト プレファブ
        /// </summary>
        private FriendListManager mFriendListManagerInstance;

        /// <summary>
        /// よびだしボタン
        /// </summary>
        [SerializeField]
        private Button callButton;

        /// <summary>
        /// Turned on by Update once the list has finished its request with no entries;
        /// OnClickCrossFollow hides it again on each open.
        /// </summary>
        [SerializeField]
        private Text noneMutualFollower;

        /// <summary>
        /// フォロワーのソート方式を表示するテキスト
        /// </summary>
        [SerializeField]
        private Text followSortText;

        /// <summary>
        /// Arrow start positions taken from the first list instance and reused by every later one.
        /// </summary>
        private bool followDialogCreateFirst = false;
        private Vector3 upArrowDefaultPos;
        private Vector3 downArrowDefaultPos;

        /// <summary>
        /// Cooldown indicator that updateCallFriend shows only while a recruit is still inside
        /// recruit_expired_sec and the list has entries.
        /// </summary>
        [SerializeField]
        private GameObject WaitTexts;

        [SerializeField]
        private Text WaitText2;

        /// <summary>
        /// Accumulates deltaTime while the cooldown text is shown; its whole seconds modulo 3
        /// choose how many dots follow the first.
        /// </summary>
        private float waitText2Counter = 0.0f;

        /// <summary>
        /// 吹き出しの表示ができる状態か
        /// ボタンが止まっている時のみ表示する
        /// </summary>
        private bool isBalloonActive = false;
        /// <summary>
        /// 自分のモード
        /// </summary>
        private MODE meMode;

        /// <summary>
        /// 選択中の呼び出しフレンドのリスト
        /// </summary>
        private List<string> callFriendIdList = new List<string>();
        /// <summary>
        /// Number of friends currently selected for calling, changed together with callFriendIdList
        /// by SelectCallPlayer; updateCallFriend enables callButton only when it is above zero
        /// after the cooldown.
        /// </summary>
        int pressedButtonCount;

        /// <summary>
        /// True while the coroutine started by startBalloon runs. It blocks a second coroutine and
        /// keeps stopBalloon from stopping a handle that was never set.
        /// </summary>
        private bool isBalloon = false;

        private Coroutine balloonCoroutine;

		/// <summary>
		/// 現在の自分のモード
		/// </summary>
		/// <returns></returns>
		public SelectMode.MODE getMode()
		{
			return meMode;
		}

        /// <summary>
        /// 吹き出し初期設定
        /// </summary>
        public void setUpBalloon()
        {
            // The three captions are written before balloonController.Setup(true), so the view
            // routine starts with them.
            balloonParentText.text = "ルームを作り\n対戦しよう!";
            balloonChildText.text = "ルームIDを\n入力して対戦\nしよう!!";
            balloonFreeMatchText.text = "とびいりOKの\nルームに参加!";
            balloonController.Setup(true);
        }

        public void startBalloon()
        {
            // Only one ViewRoutine may run; a repeated call while isBalloon is true does nothing.
            if (!isBalloon)
            {
                setUpBalloon();
                balloonCoroutine = StartCoroutine(balloonController.ViewRoutine());
                balloonController.gameObject.SetActive(true);
                isBalloon = true;
            }
        }

        public void stopBalloon()
        {
            if (isBalloon)
            {
                // Stops the routine through the handle saved by startBalloon and hides the
                // balloon.
                StopCoroutine(balloonCoroutine);
                balloonController.gameObject.SetActive(false);
                isBalloon = false;
            }
        }
		
        /// <summary>
        /// Exit button scale recorded in Awake and written back by setUp each time the menu is
        /// reset.
        /// </summary>
        private Vector3 exitButtonLocalScale;
        /// <summary>
        /// 初期化
        /// </summary>
        public void setUp(Quest.TeamConfirmation.Info teamConfirmationInfo)
        {
            // Returns the screen to its main menu state: sub-panels closed, title shown, selection
            // cleared, meMode set to MAIN_MENU.
            exitButton.gameObject.SetActive(false);
            exitButton.transform.localScale = exitButtonLocalScale;
            inputRoomId.gameObject.SetActive(false);
            ruleSetting.gameObject.SetActive(false);
            followList.gameObject.SetActive(false);
            mainMenuTitle.SetActive(true);
            pressedButtonCount = 0;
            meMode = MODE.MAIN_MENU;
            callFriendIdList.Clear();
            // The check mark's Run is started, and the mark is then hidden; Update decides each
            // frame whether it shows.
            check.Run();
            check.gameObject.SetActive(false);
            // Runs after meMode is set to MAIN_MENU, so a pending direct-jump room ID can switch
            // the screen straight to joining that room.
            setDirectMatchingLobby();
            startBalloon();
        }

        public FriendMatchingLoby GetFriendMatchingLoby()
        {
            return friendMatchingLoby;
        }

        private void Awake()
        {
            exitButtonLocalScale = exitButton.transform.localScale;
        }

        private void Start()
        {
            // The balloon starts hidden; Update shows it once the parent button's entry animation
            // has finished.
            balloonController.gameObject.SetActive(false);
        }

        private void Update()
        {
			// Polls the parent button's Animator on layer 0 until the Button_in state reaches
			// normalizedTime 1.0, one full play. The balloon is then shown, and polling stops
			// until OnEnable clears isBalloonActive.
			if (!isBalloonActive) {
				Animator Anim = parentButton.GetComponent<Animator> ();
				AnimatorStateInfo animatorState = Anim.GetCurrentAnimatorStateInfo (0);
				if (animatorState.shortNameHash.Equals (Animator.StringToHash ("Button_in"))) {
					if (animatorState.normalizedTime >= 1.0f) {
						isBalloonActive = true;
						balloonController.gameObject.SetActive (true);
					}
				}
			}

			// The check mark's visibility follows CheckVoluntaryTraining every frame.
			if (!CheckVoluntaryTraining()) {
					check.gameObject.SetActive (false);
				} else {
					check.gameObject.SetActive (true);
				}

			// With the follow list open, the empty-list text is turned on once the list reports
			// its request finished with zero entries. The call button and wait text are refreshed
			// every frame.
			if (meMode == MODE.CROSS_FOLLOW && mFriendListManagerInstance != null) {
				if (mFriendListManagerInstance.getListNum() == 0 && mFriendListManagerInstance.isRequestEnd() && !noneMutualFollower.gameObject.GetActive()) {
					noneMutualFollower.gameObject.SetActive(true);
				}
				this.updateCallFriend();
			}

		}

		private void OnEnable()
		{
			// Re-arms the Button_in poll on each enable. It also installs handlers on the shared
			// menu so its depart, shop and home clicks stop the balloon.
			isBalloonActive = false;
			CommonMenuScene scene = CommonMenuScene.GetInstance ();
			if (scene != null) {
				scene.ClickDepartEvent = OnClickDepartEvent;
				scene.ClickDiamondShopEvent = OnClickDiamondShopEvent;
				scene.ClickHomeEvent = OnClickHomeEvent;
			}
		}

        private void OnDisable()
        {
            // The shared menu's callbacks are plain assignments, so setting them to null removes
            // whatever handler is currently set.
            CommonMenuScene scene = CommonMenuScene.GetInstance();
            if (scene != null)
            {
                scene.ClickDepartEvent = null;
                scene.ClickDiamondShopEvent = null;
                scene.ClickHomeEvent = null;
            }
        }

        public void setSortText()
        {
            // Reads the sort from the live list instance, so it may only be called after
            // OnClickCrossFollow has created one.
            if (mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME)
            {
                followSortText.text = FOLLOW_SORT_FOLLOW;
            }
            else if (mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME)
            {
                followSortText.text = FOLLOW_SORT_LOGIN;
            }
            else
            {
                followSortText.text = FOLLOW_SORT_FOLLOW;
            }

        }

        public void OnClickFollowSort()
        {
            // Toggles between follow-time and login-time order, rebuilding the list with
            // sortAndCreate. Any other sort mode is left as it is, but the label is still
            // refreshed.
            if (mFriendListManagerInstance == null)
            {
                return;
            }
            if (mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME)
            {
                mFriendListManagerInstance.sortAndCreate(FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME);
            }
            else if (mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME)
            {
                mFriendListManagerInstance.sortAndCreate(FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME);
            }
            setSortText();

        }

        /// <summary>
        /// ボイス練習モード中か
        /// </summary>
        /// <returns>true:ボイス練習モード中</returns>
        protected bool CheckVoluntaryTraining()
        {
            // ボイス練習では無効
            return false;
        }

		/// <summary>
		/// ダイレクトマッチングを立ち上げる
		/// </summary>
		public void setDirectMatchingLobby()
		{
			// A nonzero DirectJump roomId is a room to join on entry; 0 means there is none.
			int directJumpRoomId = DirectJump.getInstance().roomId;
			
			if(directJumpRoomId == 0){
				return;
			}
			
			// Cleared before joining so each jump is used once. With roomId 1234, it becomes 0,
			// meMode becomes INPUT_ROOM_ID and parent.joinRoom(1234) runs; the next setUp returns
			// at the zero check.
			DirectJump.getInstance().roomId = 0;
			
			if(CheckVoluntaryTraining())
			{
				showErrorDialog (RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_TRAINING);
			}
			else
			{
				this.meMode = MODE.INPUT_ROOM_ID;
				parent.joinRoom (directJumpRoomId);
			}
		}

        /// <summary>
        /// RECボタンクリック
        /// </summary>
        public void OnClickRec()
        {
            rec.SetSwich();
        }

        /// <summary>
        /// 親ボタンがクリックされた場合
        /// </summary>
        public void OnClickParent()
        {
            
            if (CheckVoluntaryTraining())
            {
                showErrorDialog (RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_TRAINING);
            }
            else
            {
                // With meMode RULE_SET, back animates ruleSetting out and shows the title again.
                this.mainMenuTitle.SetActive(false);
                this.ruleSetting.gameObject.SetActive(true);
                this.ruleSetting.SetUp();
                this.meMode = MODE.RULE_SET;
            }
			Debug.Log ("SelectMode OnClickParent");
        }

        /// <summary>
        /// 子供ボタンがクリックされた場合
        /// </summary>
        public void OnClickChild()
        {
            
            if (CheckVoluntaryTraining())
            {
                showErrorDialog (RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_TRAINING);
            }
            else
            {
                // Blur and the room ID panel open together; OpenMatchingLobby, or back in
                // INPUT_ROOM_ID, turns both off.
                FriendRaceMenu.GetInstance().SetActiveBlur(true);
                this.inputRoomId.gameObject.SetActive(true);
                this.meMode = MODE.INPUT_ROOM_ID;
            }
            Debug.Log ("SelectMode OnClickChild");
        }

		/// <summary>
		/// とびいりの部屋に参加が押された場合
		/// </summary>
		public void OnClickFreeMatch()
		{
			Debug.Log ("SelectMode OnClickFreeMatch");
			if(CheckVoluntaryTraining())
			{
				showErrorDialog (RaceMenuErrorDialog.ERROR_TEXT_INDEX.IS_TRAINING);
			}
			else{
                //ここから入室待機画面
				OpenMatchingLobby (FriendRaceMenu.MATCHING_TYPE.JOIN, -1);
			}         
		}

        public void OnClickRuleDetail()
        {
            // Swaps the exit button for exitMenuButton and hides the confirm button. Back in
            // RULE_DETAIL restores all three through InactiveRuleDetail.
            this.meMode = MODE.RULE_DETAIL;
            exitButton.gameObject.SetActive(false);
            exitMenuButton.gameObject.SetActive(true);
            detailConfirmButton.gameObject.SetActive(false);
            // フレンド戦用ルール解説表示
            detailDialog.Setup(friendMatchingLoby.getRoomStageDetail());
            detailDialog.gameObject.SetActive(true);
        }

		/// <summary>
		/// マッチング画面へ移行
		/// </summary>
		/// <param name="matchingType">Matching type.</param>
		/// <param name="inputRoomID">Input room I.</param>
		public void OpenMatchingLobby(FriendRaceMenu.MATCHING_TYPE matchingType,int inputRoomID)
		{
            // Turns off the blur and the room ID panel that OnClickChild may have opened, so the
            // join-by-ID and free-join paths both leave only the lobby showing.
            FriendRaceMenu.GetInstance().SetActiveBlur(false);
            inputRoomId.gameObject.SetActive(false);
			this.mainMenuTitle.SetActive(false);
			this.meMode = MODE.MATCHING_LOBBY;
			friendMatchingLoby.gameObject.SetActive(true);
			friendMatchingLoby.setUp(matchingType,inputRoomID);
			// Footer shop and home buttons are refreshed after the panel switch.
			CommonMenuScene.UpdateShopButton ();
			CommonMenuScene.UpdateHomeButton ();
		}

        public void OnClickCrossFollow()
        {
            this.noneMutualFollower.gameObject.SetActive(false);
            this.detailConfirmButton.gameObject.SetActive(false);
            mFriendListManagerInstance = null;
            followList.gameObject.SetActive(true);      // リスト開始アニメーションを表示する為、先に表示しておく
            StartCoroutine(followListAnim.Active());


            Vector2 size = followScrollViewSize.GetComponent<RectTransform>().sizeDelta;    //リストサイズを保存
            // A new FriendListManager is instantiated under followScrollViewSize on every open,
            // using the container size saved just before and follow-time order.
            // resetCallFriendDialog destroys it when the list closes.
            mFriendListManagerInstance = Utility.CreateGameObject(mFriendListManager.gameObject, followScrollViewSize.transform).GetComponent<FriendListManager>();
            FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
            param.sizeDelta = size;     // リストサイズを設定
            param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME;
            // The instance gets the parent menu and raceFriendList before setUpMutualFollow
            // applies param, and setSortText reads the sort only after that.
            mFriendListManagerInstance.Init(parent);
            mFriendListManagerInstance.changeFriendList(this.raceFriendList);

            mFriendListManagerInstance.setUpMutualFollow(ref param);

            setSortText();

            this.exitButton.gameObject.SetActive(false);
            meMode = MODE.CROSS_FOLLOW;
            // The first opened list supplies the arrow default positions. Every later list has
            // those same positions written back into it.
            if (!followDialogCreateFirst)
            {
                upArrowDefaultPos = mFriendListManagerInstance.getUpArrowPosDefault();
                downArrowDefaultPos = mFriendListManagerInstance.getDownArrowPosDefault();
                followDialogCreateFirst = true;
            }
            else
            {
                mFriendListManagerInstance.setUpArrowPosDefault(upArrowDefaultPos);
                mFriendListManagerInstance.setDownArrowPosDefault(downArrowDefaultPos);
            }
        }
        
        public void OnClickNoticeUser()
        {
            StartCoroutine(SetNoticeUser());
        }

        IEnumerator SetNoticeUser()
        {
            // ConnectCallFriend runs as its own coroutine and is not awaited. The close animation
            // and lobby buttons go ahead while the request is in flight, and the request's
            // completion later destroys the list.
            StartCoroutine(ConnectCallFriend());
            yield return followListInactive();
            this.exitButton.gameObject.SetActive(true);
            this.detailConfirmButton.gameObject.SetActive(true);
            raceFriendList.gameObject.SetActive(false);
            followList.gameObject.SetActive(false);
            Debug.Log("OnClickNoticeUser");
        }

        IEnumerator followListInactive()
        {
            // Inactive is started, not yielded, so the wait uses GetInactiveTime to last as long
            // as the close animation.
            float inactiveTime = followListAnim.GetInactiveTime();
            StartCoroutine(followListAnim.Inactive());
            yield return new WaitForSeconds(inactiveTime);
        }

        IEnumerator ConnectCallFriend()
        {
            // Joins the selected IDs with commas. IDs a, b and c give a,b,c, a single ID is sent
            // alone, and an empty selection gives an empty string.
            string callIds = string.Empty;
            for (int i = 0; i < callFriendIdList.Count; i++)
            {
                callIds += callFriendIdList[i];
                if (i + 1 < callFriendIdList.Count)
                {
                    callIds += ",";
                }
            }

            // Reads PhotonNetwork.room.Name, so a Photon room must be joined when this runs.
            Game.Core.Net.RecruitStartConnection con = new Game.Core.Net.RecruitStartConnection("2", callIds, PhotonNetwork.room.Name);
            con.Connect(true);
            // Polls isDone once per frame. Afterwards the selection and list are reset, and
            // lastFriendRecruit is set to server time, which starts the cooldown read by
            // updateCallFriend.
            while (!con.isDone) { yield return null; }
            
            resetCallFriendDialog();
            UserData.GetPlayerData().lastFriendRecruit = Game.Core.Net.ServerDateTime.Now;
        }

        public void SelectCallPlayer(string id, bool flag)
        {
            // Checked adds the ID and raises the count; unchecked removes the first matching ID
            // and lowers the count. List.Add does not filter duplicates.
            if(flag)
            {
                pressedButtonCount++;
                callFriendIdList.Add(id);
            }
            else
            {
                pressedButtonCount--;
                callFriendIdList.Remove(id);
            }
        }

        public void updateCallFriend()
        {
            // Cooldown ends recruit_expired_sec after lastFriendRecruit. With 60 seconds and a
            // recruit at server time T, the call button stays disabled until server time passes
            // T+60s; exactly T+60s still counts as waiting.
            System.DateTime nowTime = Game.Core.Net.ServerDateTime.Now;
            System.DateTime beforeNotTime = UserData.GetPlayerData().lastFriendRecruit.AddSeconds(SettingMaster.Get<int>("recruit_expired_sec"));

            // The wait text is hidden first and turned back on only in the waiting branch, so it
            // disappears as soon as the cooldown ends.
            WaitTexts.SetActive(false);

            if (beforeNotTime < nowTime)
            {
                callButton.interactable = pressedButtonCount > 0;
            }
            else
            {
                callButton.interactable = false;
                if (mFriendListManagerInstance.getListNum() > 0)
                {
                    WaitTexts.SetActive(true);
                    waitText2Counter += UnityEngine.Time.deltaTime;
                    // Whole seconds of the counter modulo 3 add 0 to 2 dots after the first: 0.5s
                    // shows one dot, 1.2s two, 2.7s three, 3.1s one again.
                    int time = (int)System.Math.Abs(waitText2Counter) % 3;
                    this.WaitText2.text = ".";
                    for (int i = 0; i < time; i++)
                    {
                        this.WaitText2.text = WaitText2.text + ".";
                    }
                }
            }
        }

        public void OnClickBack()
        {
            // ここでは、モード値を使って分岐しただけで、入れ子になっている画面をどうやって閉じるかは別処理
            StartCoroutine(SetInactive());
        }

        /// <summary>
        /// エラー用戻るボタン
        /// </summary>
        public void OnClickErrorBack()
        {
            // isError lets the RULE_DETAIL case go on to leave the lobby after closing the detail
            // dialog.
            StartCoroutine(SetInactive(true));
        }

        public bool OnEscape()
        {
            // 退避中 or 確認ポップアップ開いてる
            if (parent.GetNotEscape())
            {
                return false;
            }
            // 操作できない時は、ダメです
            if (!parent.IsActiveAndFront())
            {
                return false;
            }

            // Returning true marks the escape as handled after starting the same back step the
            // back button uses.
            OnClickBack();
            return true;
        }

        /// <summary>
        /// ボタンが戻るが呼ばれたとき
        /// </summary>
        /// <returns></returns>
        public IEnumerator SetInactive(bool isError = false)
        {
			// Each case closes only the layer meMode names and sets the mode it returns to. The
			// yield returns wait for close animations before panels are deactivated, so this must
			// run as a coroutine.
			switch (meMode) 
			{
			case MODE.MAIN_MENU://ホーム画面

                    // In MAIN_MENU, back leaves the friend race menu through parent.OnClickReturn
                    // after stopping the balloon.
                    stopBalloon();
                    parent.OnClickReturn();

                break;

			case MODE.INPUT_ROOM_ID://IDの入力画面
				// The balloon is stopped during the close animation and restarted once the main
				// menu is back.
				stopBalloon();
				yield return this.inputRoomId.InactiveAnim();
				this.inputRoomId.gameObject.SetActive(false);
                FriendRaceMenu.GetInstance().SetActiveBlur(false);
				startBalloon();
				this.meMode = MODE.MAIN_MENU;

                break;

			case MODE.RULE_SET://ルーム作成入力画面
				stopBalloon();
				yield return this.ruleSetting.InactiveAnim();
                mainMenuTitle.SetActive(true);
				this.ruleSetting.gameObject.SetActive(false);
				startBalloon();
				this.meMode = MODE.MAIN_MENU; 
                break;

			case MODE.MATCHING_LOBBY://ルームのロビー画面
				// Can end without leaving the lobby when a race is starting or getting ready; see
				// SetInactiveMatchingLobby.
				yield return StartCoroutine(SetInactiveMatchingLobby());
                break;

            case MODE.RULE_DETAIL://ルーム作成時のルール説明
                yield return this.detailDialog.Inactive();
                exitMenuButton.gameObject.SetActive(false);
                // exitMenuButton's scale is reset to 1 after hiding it, and InactiveRuleDetail
                // returns meMode to MATCHING_LOBBY. With isError, the lobby is then left as well.
                Utility.SetLocalScale(exitMenuButton.transform, 1.0f, 1.0f);
                this.InactiveRuleDetail();
                if (isError) // エラーの場合、すぐに戻ります
                {
                    yield return StartCoroutine(SetInactiveMatchingLobby());
                }
                break;
            case MODE.CROSS_FOLLOW:
                // Waits for the list close animation, then destroys the list through
                // resetCallFriendDialog and restores the lobby's exit and confirm buttons.
                yield return followListInactive();
                meMode = MODE.MATCHING_LOBBY;
                resetCallFriendDialog();
                followList.gameObject.SetActive(false);
                exitButton.gameObject.SetActive(true);
                detailConfirmButton.gameObject.SetActive(true);
                break;
			}

			// Runs after every case, including MAIN_MENU and the lobby case that returns early.
			CommonMenuScene.UpdateShopButton();
			CommonMenuScene.UpdateHomeButton();
			
		}
		
		/// <summary>
		/// ルールディテールを閉じる・戻る
		/// </summary>
		public void InactiveRuleDetail()
		{
			// Restores the lobby after the rule detail dialog: exit and confirm buttons come back
			// and the dialog hides.
			this.meMode = MODE.MATCHING_LOBBY;
            exitButton.gameObject.SetActive(true);
			this.detailDialog.gameObject.SetActive(false);
            detailConfirmButton.gameObject.SetActive(true);
            
		}

        /// <summary>
        /// フォローのフレンドリストを削除する
        /// </summary>
        public void resetCallFriendDialog()
        {
            // Clears the selection and disables the call button. A live list instance is closed,
            // destroyed and dropped; with none, only the selection is reset. meMode becomes
            // MATCHING_LOBBY either way.
            pressedButtonCount = 0;
            this.callButton.interactable = false;
            callFriendIdList.Clear();
            if (mFriendListManagerInstance != null)
            {
                mFriendListManagerInstance.close(true);
                GameObject.Destroy(mFriendListManagerInstance.gameObject);
                mFriendListManagerInstance = null;
            }
            meMode = MODE.MATCHING_LOBBY;
            
        }

		/// <summary>
		/// エラー表示
		/// </summary>
		/// <param name="id">Identifier.</param>
		public void showErrorDialog(RaceMenuErrorDialog.ERROR_TEXT_INDEX id)
		{
            // Shows nothing unless the friend race menu is the active front screen, and ignores a
            // second error while one is already open.
            if (!FriendRaceMenu.GetInstance().IsActiveAndFront())
            {
                return;
            }

			if (IsActiveErrorDialog()) {
				return;
			}
			errorDialog.Setup (id);
		}

		/// <summary>
		/// 戻るボタンの有効・無効
		/// </summary>
		/// <param name="enabled">invoking.</param>
		public void SetExitButtonEnabled(bool enabled)
		{
			this.exitButton.interactable = enabled;
		}

        /// <summary>
        /// エラー表示をしているか
        /// </summary>
        /// <returns>true:表示している</returns>
        public bool IsActiveErrorDialog()
        {
            return this.errorDialog.gameObject.GetActive();
        }

        /// <summary>
        /// 部屋作成のメニューが開かれてるか
        /// </summary>
        public bool IsActiveRuleSetting()
        {
            return this.ruleSetting.gameObject.GetActive();
        }

        /// <summary>
        /// Installed on the shared menu by OnEnable; leaving through depart, shop or home stops the
        /// balloon coroutine.
        /// </summary>
        private void OnClickDepartEvent()
        {
            stopBalloon();
        }

        private void OnClickDiamondShopEvent()
        {
            stopBalloon();
        }

        private void OnClickHomeEvent()
        {
            stopBalloon();
        }

        /// <summary>
        /// マッチロビー画面から戻る
        /// </summary>
        /// <returns></returns>
        private IEnumerator SetInactiveMatchingLobby()
		{
            Debug.Log("*** SetInactiveMatchingLobby() IsStartRace : " + friendMatchingLoby.IsStartRace + ", IsReadyChangeRace() : " + friendMatchingLoby.IsReadyChangeRace());
            // ゲーム開始するときは、処理ストップ
			if (friendMatchingLoby.IsStartRace)
			{
				yield break;
			}
            // ゲーム開始の準備中も、処理しない
            if(friendMatchingLoby.IsReadyChangeRace())
            {
                yield break;
            }
            // ゲーム開始するより戻るボタンを優先
            mainMenuTitle.SetActive(true);
			friendMatchingLoby.gameObject.SetActive(false);
			FriendMatchingLoby.disconnect(false);
			this.parent.setUpWindow(FriendRaceMenu.MODE.MODE_MAIN_MENU);
            this.meMode = MODE.MAIN_MENU;
            this.exitButton.gameObject.SetActive(false);
            this.exitMenuButton.gameObject.SetActive(true);

            // Sets the ticker back to the friend race screen message.
            TickerController.SetTickerMessage(TickerMaster.SCREEN_RACE_FRIEND_RACE,0,0);
        }

    }
}
