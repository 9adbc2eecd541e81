/*
 * Drives a friends screen with a main menu and five sub-pages: invite, ID search, follow list,
 * follower list and recommendations. Each button handler goes through setUpMenu or directly to the
 * btnWait coroutine. btnWait tears down the current dialogs and list, shows one panel and waits
 * for its window animation. It then creates the dialogs under that page's parent and builds a
 * FriendListManager list that receives those dialogs. The field m_eMode records the current page;
 * Update reads it every frame to refresh the follow and follower counters. Leaving the screen
 * captures a blurred screenshot; returning hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Game.Core.Data;
using Game.Util;
using System;
using System.Text.RegularExpressions;
using UnityStandardAssets.ImageEffects;
using Base.Ui;
using Tutorial;

namespace Friend
{
	/// <summary>
	/// Registers itself as an escape handler, so OnEscape decides what the back key does on each
	/// page.
	/// </summary>
	public class FriendScene : BaseMenuScene ,IEscapeHandler
	{
		/// <summary>
		/// メインタイトル
		/// </summary>
		[SerializeField]
		private GameObject mainTitle= null;

		/// <summary>
		/// 仮ボタンデータ親
		/// </summary>
		[SerializeField]
		private GameObject dummyButtons= null;

		/// <summary>
		/// 本番ボタンデータ親
		/// </summary>
		[SerializeField]
		private GameObject trueButtons= null;
		
		/// <summary>
		/// フォローする
		/// </summary>
		[SerializeField]
		private GameObject follow_btn= null;
		
		/// <summary>
		/// フォロワー
		/// </summary>
		[SerializeField]
		private GameObject follower_btn= null;

		/// <summary>
		/// 友達招待
		/// </summary>
		[SerializeField]
		private GameObject friend_invite_btn= null;
	
		/// <summary>
		/// ID検索
		/// </summary>
		[SerializeField]
		private GameObject id_search_btn= null;

		/// <summary>
		/// おすすめ検索
		/// </summary>
		[SerializeField]
		private GameObject recommend_search_btn= null;
		
		/// <summary>
		/// フォロワー
		///
		/// 通知アイコン
		/// </summary>
		[SerializeField]
		private GameObject follower_icon= null;
		
		/// <summary>
		/// フォロワー
		///
		/// 通知アイコン
		/// </summary>
		[SerializeField]
		private GameObject follower_dummy_icon= null;
		
		/// <summary>
		/// line招待
		/// </summary>
		[SerializeField]
		private GameObject line_btn= null;
		
		/// <summary>
		/// Twitter招待
		/// </summary>
		[SerializeField]
		private GameObject twitter_btn= null;
		
		/// <summary>
		/// ReturnButton
		/// （メニュー画面に戻る）
		/// </summary>
		[SerializeField]
		private GameObject return_menu_btn= null;
		
		/// <summary>
		/// メニュー画面
		/// </summary>
		[SerializeField]
		private GameObject friendMenu= null;
		
		/// <summary>
		/// 友達招待
		/// </summary>
		[SerializeField]
		private GameObject friendInvite= null;
		
		/// <summary>
		/// ID検索画面
		/// </summary>
		[SerializeField]
		private GameObject idSearch= null;
		
		/// <summary>
		/// フォロー一覧
		/// </summary>
		[SerializeField]
		private GameObject followList= null;
		/// <summary>
		/// フォローリスト用の矢印ボタンを格納
		/// [0]最終プレイ時間ソート
		/// [1]フォローした時間ソート
		/// </summary>
		[SerializeField]
		private GameObject[] FollowArrows = new GameObject[2];

		/// <summary>
		/// おすすめ検索画面
		/// </summary>
		[SerializeField]
		private GameObject recommendSearch= null;
		
		/// <summary>
		/// フォローワー一覧
		/// </summary>
		[SerializeField]
		private GameObject followerList= null;
		/// <summary>
		/// フォローワーリスト用の矢印ボタンを格納
		/// [0]最終プレイ時間ソート
		/// [1]フォローした時間ソート
		/// </summary>
		[SerializeField]
		private GameObject[] followeArrows = new GameObject[2];

		/// <summary>
		/// 仮まいいdテキスト
		/// </summary>
		[SerializeField]
		private Text myIdText= null;
		
		/// <summary>
		/// 仮自分のid
		/// </summary>
		[SerializeField]
		private Text myIdTitleText= null;
		
		/// <summary>
		/// 仮検索するIDタイトルテキスト
		/// </summary>
		[SerializeField]
		private Text searchIdTitleText= null;
		
		/// <summary>
		/// 仮お知らせテキスト
		/// </summary>
		[SerializeField]
		private Text helpText= null;

		/// <summary>
		/// 検索結果
		/// </summary>
		[SerializeField]
		private Text searchResultText= null;
		
		/// <summary>
		/// おすすめリストのScrollViewの大きさ
		/// </summary>
		[SerializeField]
		private GameObject recommendScrollViewSize= null;
		
		/// <summary>
		/// 仮お知らせテキスト
		/// </summary>
		[SerializeField]
		private Text recommendHelpText= null;
		
		/// <summary>
		/// おすすめリスト用の矢印ボタンを格納
		/// [0]最終プレイ時間ソート
		/// [1]フォローした時間ソート
		/// </summary>
		[SerializeField]
		private GameObject[] recommendArrows = new GameObject[2];
		
		/// <summary>
		/// Twitter文字列
		/// </summary>
		[SerializeField]
		private Text twitterText= null;
		
		/// <summary>
		/// Line文字列
		/// </summary>
		[SerializeField]
		private Text lineText= null;
		
		/// <summary>
		/// 検索するID文字列
		/// </summary>
		[SerializeField]
		private Text searchIdInputFieldText= null;
		
		/// <summary>
		/// 検索Text
		/// </summary>
		[SerializeField]
		private InputField searchIdInputField= null;
		
		/// <summary>
		/// IDサーチUserData配置場所
		/// </summary>
		[SerializeField]
		private GameObject idSearchUserDataParent= null;
		
		/// <summary>
		/// IDサーチ画面のScrollViewの大きさ
		/// </summary>
		[SerializeField]
		private GameObject idSearchScrollViewSize= null;
		
		/// <summary>
		/// Shown by setErrorText in place of the result placeholder. It is hidden again when a
		/// search starts or the ID search page opens.
		/// </summary>
		[SerializeField]
		private Text searchErrorText= null;
		
		/// <summary>
		/// 自分のフォローリストScrollViewの大きさ
		/// </summary>
		[SerializeField]
		private GameObject followScrollViewSize= null;
		
		/// <summary>
		/// フォロー数文字列
		/// </summary>
		[SerializeField]
		private	Text followNumTitleText = null;
		
		/// <summary>
		/// フォロー数説明文字列
		/// </summary>
		[SerializeField]
		private	Text followHelpText = null;
		
		/// <summary>
		/// コインの画像
		/// </summary>
		[SerializeField]
		private	Image[] coinImages = null;
		
		/// <summary>
		/// フォロー数
		/// </summary>
		[SerializeField]
		private	Text followNumText = null;
		
		/// <summary>
		/// フォロー数最大数
		/// </summary>
		[SerializeField]
		private	Text followNumMaxText = null;
		
		/// <summary>
		/// ギフトダイアログ
		/// </summary>
		[SerializeField]
		private GiftDialog GiftDialogData = null;
		/// <summary>
		/// Live copy of GiftDialogData made by createDialog and destroyed by closeDialog. It is
		/// null between those calls.
		/// </summary>
		private GiftDialog GiftDialogInstance = null;
		
		/// <summary>
		/// フォローCancellダイアログ
		/// </summary>
		[SerializeField]
		private FollowCancellDialog FollowCancellDialogData = null;
		/// <summary>
		/// Live copy of FollowCancellDialogData, created and destroyed together with the other
		/// dialog instances.
		/// </summary>
		private FollowCancellDialog FollowCancellDialogInstance = null;

		/// <summary>
		/// フォロワーキャンセルダイアログ
		/// </summary>
		[SerializeField]
		private FollowerCancelDialog FollowerCancelDialogData = null;
		/// <summary>
		/// Live copy of FollowerCancelDialogData, handed to each list through FRIEND_MANAGER_PARAM.
		/// </summary>
		private FollowerCancelDialog FollowerCancelDialogInstance = null;
		
		/// <summary>
		/// フォローエラー用ダイアログ
		/// </summary>
		[SerializeField]
		private FollowErrorDialog FollowErrorDialogData = null;
		/// <summary>
		/// Live copy of FollowErrorDialogData, passed to every list page, including the ID search
		/// results.
		/// </summary>
		private FollowErrorDialog FollowErrorDialogInstance = null;
		
		/// <summary>
		/// ギフトを送信できるView
		/// </summary>
		[SerializeField]
		private GameObject getDialogParent= null;
		
		/// <summary>
		/// フォロワーを削除できるView
		/// </summary>
		[SerializeField]
		private GameObject followerDialogParent= null;
		
		/// <summary>
		/// IDで検索したときフォローができるView
		/// </summary>
		[SerializeField]
		private GameObject idSearchDialogParent= null;
		
		/// <summary>
		/// おすすめ検索でフォローができるView
		/// </summary>
		[SerializeField]
		private GameObject RecDialogParent= null;
		
		/// <summary>
		/// 相手にフォローされている人のリストのViewの大きさ
		/// </summary>
		[SerializeField]
		private GameObject followerScrollViewSize= null;
		
		/// <summary>
		/// フォロワー数文字列
		/// </summary>
		[SerializeField]
		private	Text followerNumTitleText = null;
		
		/// <summary>
		/// フォロワー数説明文字列
		/// </summary>
		[SerializeField]
		private	Text followerHelpText = null;
		
		/// <summary>
		/// 卵の画像
		/// </summary>
		[SerializeField]
		private	Image[] eggImages = null;
		
		/// <summary>
		/// フォロワー数
		/// </summary>
		[SerializeField]
		private	Text followerNumText = null;
		
		/// <summary>
		/// フォロワー数最大数
		/// </summary>
		[SerializeField]
		private	Text followerNumMaxText = null;
		
				/// <summary>
		/// フォロワーのInfoボタン
		/// </summary>
		[SerializeField]
		private	Button followerInfoBtn = null;

		/// <summary>
		/// 仮ソート文署
		/// </summary>
		[SerializeField]
		Text followSortText = null;
		/// <summary>
		/// Follower-list sort label, written by setSortText and cleared when the main menu opens.
		/// </summary>
		[SerializeField]
		Text followerSortText = null;
		
		/// <summary>
		/// Turned on by Update when the follow list has finished loading with zero entries. btnWait
		/// turns it off on every page change.
		/// </summary>
		[SerializeField]
		Text ListNoneFollow = null;
		
		/// <summary>
		/// Same empty-list label for the follower list, with the same on and off rules.
		/// </summary>
		[SerializeField]
		Text ListNoneFollower = null;

		/// <summary>
		/// Prefab that is cloned under a page's scroll view each time a list is built.
		/// </summary>
		[SerializeField]
		FriendListManager mFriendListManager = null;
		/// <summary>
		/// The single live list. Every builder overwrites it, so btnWait and OnClickSearch destroy
		/// the old one through clearFriendList first. Update and the sort handlers check it for
		/// null.
		/// </summary>
		FriendListManager mFriendListManagerInstance = null;
		
		/// <summary>
		/// Item ID whose icon Setup loads into miFollowHelpItemIcon1.
		/// </summary>
		[SerializeField]
		private	int miFollowHelpItemID1 = 0;
		
		/// <summary>
		/// Item ID whose icon Setup loads into miFollowHelpItemIcon2.
		/// </summary>
		[SerializeField]
		private	int miFollowHelpItemID2 = 0;
		
		/// <summary>
		/// Shows the icon for miFollowHelpItemID1.
		/// </summary>
		[SerializeField]
		private	Image miFollowHelpItemIcon1 = null;
		
		/// <summary>
		/// Shows the icon for miFollowHelpItemID2.
		/// </summary>
		[SerializeField]
		private	Image miFollowHelpItemIcon2 = null;
		
		/// <summary>
		/// Item ID whose icon Setup loads into miFollowerHelpItemIcon.
		/// </summary>
		[SerializeField]
		private	int miFollowerHelpItemID = 0;
		
		/// <summary>
		/// Shows the icon for miFollowerHelpItemID.
		/// </summary>
		[SerializeField]
		private	Image miFollowerHelpItemIcon = null;

		/// <summary>
		/// ID sent with the button-push request before the LINE invite page opens.
		/// </summary>
		[SerializeField]
		string lineButtonID = "";
		
		/// <summary>
		/// ID sent with the button-push request before the Twitter invite page opens.
		/// </summary>
		[SerializeField]
		string twitterButtonID = "";
		
		/// <summary>
		/// Disabled on every page change and when a list is built. Update enables it only on the
		/// follow list after loading, and only while the list reports isGift.
		/// </summary>
		[SerializeField]
		Button allGiftBtn = null;
		
		/// <summary>
		/// Follow count on the ID search page. Update refreshes it each frame and setUpMenu blanks
		/// it.
		/// </summary>
		[SerializeField]
		Text followNumIdText = null;
		
		/// <summary>
		/// Follow maximum on the ID search page, refreshed like followNumIdText.
		/// </summary>
		[SerializeField]
		Text followNumMaxIdText = null;
		
		/// <summary>
		/// Follow count on the recommend page. Update writes it in both of its switches while in
		/// that mode.
		/// </summary>
		[SerializeField]
		Text followNumRecText = null;
		
		/// <summary>
		/// Follow maximum on the recommend page.
		/// </summary>
		[SerializeField]
		Text followNumMaxRecText = null;
		
		/// <summary>
		/// Its Camera component is what GetBlurCamera returns and what the screen capture uses.
		/// </summary>
		[SerializeField]
		BlurOptimized blur = null;

		/// <summary>
		/// Visible only while the scene is deactivated; SetActiveBlur toggles it.
		/// </summary>
		[SerializeField]
		GameObject blurScreen = null;
		
		/// <summary>
		/// Holds the captured texture. This class destroys it before each new capture and again in
		/// Dispose, so at most one capture is alive.
		/// </summary>
		[SerializeField]
		RawImage blurImage = null;
		
		/// <summary>
		/// フォロワーリストにいるかどうか
		/// </summary>
		bool inFollowerList = false;
		
		/// <summary>
		/// 初期化用のTickerID
		/// </summary>
		static private readonly int[] TICKER_ID  =
		{
			TickerMaster.SCREEN_FRIEND,
			TickerMaster.SCREEN_FRIEND_INVITE,
			TickerMaster.SCREEN_FRIEND_SEACH,
			TickerMaster.SCREEN_FRIEND_FOLLOW,
			TickerMaster.SCREEN_FRIEND_FOLLOWER,
			TickerMaster.SCREEN_FRIEND_RECOMMEND
		};
		
		/// <summary>
		/// 招待文字列
		/// </summary>
		static private readonly string INVITE_TEXT	= "「はばたけ！ひよこ小競争」でみんなと一緒に遊ぼう！https://www.invite-game.example/";
		/// <summary>
		/// Appended after a newline to INVITE_TEXT, for the Twitter share only.
		/// </summary>
		static private readonly string HASH_TAG	    = "#ひよこ小競争";
		
		/// <summary>
		/// 自分のIDタイトル文字列
		/// </summary>
		static private readonly string MY_ID_TITLE_TEXT	    = "あなたのID:";
		
		/// <summary>
		/// 検索して追加するタイトル文字列
		/// </summary>
		static private readonly string SEARCH_ID_TITLE_TEXT = "検索するID:";
		
		/// <summary>
		/// 警告文字列文字列
		/// </summary>
		static private readonly string HELP_TEXT = "※プレイヤーIDを半角数字で入力してください";
		
		/// <summary>
		/// 検索結果テキスト
		/// </summary>
		static private readonly string SEARCH_RESULT_TEXT ="検索結果が表示されます。";

		/// <summary>
		/// フォロー数のタイトル文字列
		/// </summary>
		static private readonly string FOLLOW_NUM	    = "フォロー数:";
		
		/// <summary>
		/// フォロー数の説明文字列
		/// </summary>
		static private readonly string FOLLOW_HELP	    = "それぞれのプレイヤーに1日2回      ×20ギフトで贈れます。\n親切にしてくれたあなたにも      ×60をプレゼントします。";
		/// <summary>
		/// The same run of spaces that FOLLOW_HELP leaves as gaps. Setup uses it as the pattern for
		/// ReplaceImage, which places one coin image over each run.
		/// </summary>
		static private readonly string COIN_MARK	    = "      ";

		/// <summary>
		/// フォローソート文字列
		/// </summary>
		static private readonly string FOLLOW_SORT_LOGIN 	= "最終プレイ";
		/// <summary>
		/// Follow-list label used when the list is sorted by follow time.
		/// </summary>
		static private readonly string FOLLOW_SORT_FOLLOW 	= "フォロー順";
		/// <summary>
		/// Follower-list label used when the list is sorted by follow time.
		/// </summary>
		static private readonly string FOLLOW_SORT_FOLLOWER = "フォロワー順";
		
		/// <summary>
		/// フォロワー数の文字列
		/// </summary>
		static private readonly string FOLLOWER_NUM	= "フォロワー数:";
		
		/// <summary>
		/// おすすめリスト説明文字列
		/// </summary>
		static private readonly string RECOMMEND_HELP	= "最近ログインしているプレイヤーがランダムに表示されます。";
		
		/// <summary>
		/// Twetter文字列
		/// </summary>
		static private readonly string TWITTER_TEXT	= "Twitterで招待";
		
		/// <summary>
		/// Line文字列
		/// </summary>
		static private readonly string LINE_TEXT	= "LINEで招待";
		
		/// <summary>
		/// lineの招待先
		/// </summary>
		static private readonly string OPEN_URL_LINE	= "http://line.naver.jp/R/msg/text/?";
		
		/// <summary>
		/// twitterの招待先
		/// </summary>
		static private readonly string OPEN_URL_TWITTER	= "http://twitter.com/intent/tweet?text=";
		
		/// <summary>
		/// 今選択されているフォロータイプ
		/// </summary>
		public enum Mode
		{
			//メインページ
			MAIN_MENU =0,
			//友達招待
			FRIEND_INVITE,
			//検索して追加
			ID_SEARCH,
			//フォロー一覧
			FLLOW_LIST,
			//フォローワー一覧
			FLLOWER_LIST,
			//おすすめ検索
			RECOMMEND_SEARCH,
		}
		/// <summary>
		/// Current page. It indexes TICKER_ID, so Mode values must stay in the same order as that
		/// array (MAIN_MENU=0 through RECOMMEND_SEARCH=5, six entries each).
		/// </summary>
		private	Mode m_eMode;
		/// <summary>
		/// Last constructed scene. GetInstance and the static GetBlurCamera read it and need it to
		/// be set.
		/// </summary>
		static FriendScene		instance = null;
		/// <summary>
		/// Cache for the blur object's Camera, filled on the first GetBlurCamera call.
		/// </summary>
		Camera blurCamera = null;



		/// <summary>
		/// Records this object in the static instance field. A later construction replaces the
		/// earlier reference.
		/// </summary>
		public FriendScene()
		{
			instance = this;
		}
		
		public static FriendScene GetInstance()
		{
			return instance;
		}

		void Start ()
		{
	
		}

		/// <summary>
		/// Plays the title animation each time the object becomes enabled.
		/// </summary>
		private void OnEnable()
		{
			ActiveAnimationTitle();
		}

		public void Update()
		{
			// The loaded-state checks below run only once the current list has finished its
			// request. Before that, the gift button and the empty labels keep the off state that
			// btnWait gave them.
			if(mFriendListManagerInstance != null && mFriendListManagerInstance.isRequestEnd()){
				switch(m_eMode){
					case Mode.FLLOW_LIST:
						if(mFriendListManagerInstance.isGift()){
							allGiftBtn.interactable = true;
						}else{
							allGiftBtn.interactable = false;
						}
						// An empty follow list shows the empty-list label; a non-empty one leaves
						// it hidden.
						if(mFriendListManagerInstance.getListNum() == 0){
							ListNoneFollow.gameObject.SetActive(true);
						}
						break;
					case Mode.FLLOWER_LIST:
						if(mFriendListManagerInstance.getListNum() == 0){
							ListNoneFollower.gameObject.SetActive(true);
						}
						break;
					case Mode.RECOMMEND_SEARCH:
						followNumRecText.text =  ""+ UserData.GetPlayerData().numFollow;
						followNumMaxRecText.text = ""+ UserData.GetPlayerData().maxFollow;
						break;
				}	
			}
			
			// Counters are rewritten from player data every frame, so follows or unfollows made
			// inside a list appear without a rebuild. On the main menu and invite pages nothing is
			// written.
			switch(m_eMode){
				case Mode.FLLOW_LIST:
					followNumText.text =  ""+ UserData.GetPlayerData().numFollow;
					followNumMaxText.text = ""+ UserData.GetPlayerData().maxFollow;
					break;
				case Mode.FLLOWER_LIST:
					followerNumText.text =  ""+ UserData.GetPlayerData().numFollower;
					followerNumMaxText.text = ""+ UserData.GetPlayerData().maxFollower;
					break;
				case Mode.ID_SEARCH:
					followNumIdText.text =  ""+ UserData.GetPlayerData().numFollow;
					followNumMaxIdText.text = ""+ UserData.GetPlayerData().maxFollow;
					break;
				case Mode.RECOMMEND_SEARCH:
					followNumRecText.text =  ""+ UserData.GetPlayerData().numFollow;
					followNumMaxRecText.text = ""+ UserData.GetPlayerData().maxFollow;
					break;
			}	
		}
		
		/// <summary>
		/// The base class loads its resources first; the button mode and Setup run only after that
		/// finishes.
		/// </summary>
		public override IEnumerator LoadAssets ()
		{
			// リソース解放用の読み込み.
			yield return base.LoadAssets();
			
			//一時的に本番ボタンを作ったのでこれで本番か仮かを判断
			bool inviteFlag = SettingMaster.Get<int>("invite_friend_btn_flg") == 1;
			if(!inviteFlag){
				//仮ボタン用処理をを有効化
				dummyButtons.gameObject.SetActive(true);
				//本番用ボタン用処理を非表示化
				trueButtons.gameObject.SetActive(false);
			}
			Setup();
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			SetActiveBlur(false);
			HelpScreen.Instance.Open(HelpScreen.Timing.Friend);
			// Restores the ticker for whichever page was open when the scene was deactivated.
			TickerController.SetTickerMessage(TICKER_ID[(int)m_eMode]);
		}
		
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			// Captures the current screen into blurImage before the scene goes inactive.
			// SetActiveBlur also shrinks the menu.
			SetActiveBlur(true);
		}
		public override void Dispose()
		{
			base.Dispose();
			// Frees the last captured texture, which no other code destroys after this point.
			Destroy(blurImage.texture);
		}
		
		/// <summary>
		/// One-time text setup, called from LoadAssets. The help texts must be assigned before
		/// ReplaceImage runs, because it lays out the current string. followerHelpText keeps
		/// whatever text it already holds and is searched for a full-width double space.
		/// </summary>
		private void Setup()
		{
			myIdTitleText.text 		= MY_ID_TITLE_TEXT;
			
			searchIdTitleText.text 	= SEARCH_ID_TITLE_TEXT;
			
			helpText.text 			= HELP_TEXT;
			
			searchResultText.text 			= SEARCH_RESULT_TEXT;
			searchResultText.gameObject.SetActive(true);
			
			recommendHelpText.text 	= RECOMMEND_HELP;
			
			// 説明文字列
			followNumTitleText.text		= FOLLOW_NUM;
			
			followHelpText.text 		= FOLLOW_HELP;
			ReplaceImage(followHelpText, COIN_MARK,   coinImages);
			ReplaceImage(followerHelpText, "　　",   eggImages);
						// 説明文字列
			followerNumTitleText.text		= FOLLOWER_NUM;
			
			twitterText.text	= TWITTER_TEXT;
			lineText.text		= LINE_TEXT;

			// Set directly before setUpMenu, so btnWait sees MAIN_MENU as the previous page and
			// skips the return-button animations on first display.
			m_eMode = Mode.MAIN_MENU;

			//アイテムの表示
			miFollowHelpItemIcon1.sprite = AssetData.GetItemIcon(miFollowHelpItemID1);
			miFollowHelpItemIcon2.sprite = AssetData.GetItemIcon(miFollowHelpItemID2);

			miFollowerHelpItemIcon.sprite = AssetData.GetItemIcon(miFollowerHelpItemID);
			setUpMenu(Mode.MAIN_MENU);
		}

		/// <summary>
		/// Blanks all eight counters so values from the old page do not show while the transition
		/// runs. Update fills them again once m_eMode changes.
		/// </summary>
		private void setUpMenu(Mode mode, bool skip = false)
		{
			followNumText.text = string.Empty;
			followNumMaxText.text = string.Empty;
			followerNumText.text = string.Empty;
			followerNumMaxText.text = string.Empty;
			followNumIdText.text = string.Empty;
			followNumMaxIdText.text = string.Empty;
			followNumRecText.text = string.Empty;
			followNumMaxRecText.text = string.Empty;
			StartCoroutine(btnWait(mode, skip));
		}

		/// <summary>
		/// フォロー一覧へいくボタン
		/// </summary>
		public void	OnClickFollow()
		{
			setUpMenu(Mode.FLLOW_LIST);
		}
		
		/// <summary>
		/// フォロワー一覧へいくボタン
		/// </summary>
		public void	OnClickFollower()
		{
			setUpMenu(Mode.FLLOWER_LIST);
		}
		
		/// <summary>
		/// 友達招待へ行くキー
		/// </summary>
		public void	OnClickFriendInvite()
		{
			setUpMenu(Mode.FRIEND_INVITE);
		}
		
		/// <summary>
		/// IDを検索しに行くボタン
		/// </summary>
		public void	OnClickIdSearch()
		{
			setUpMenu(Mode.ID_SEARCH);
		}

		/// <summary>
		/// おすすめをみるボタン
		/// </summary>
		public void	OnClickIdRecommendSearch()
		{
			setUpMenu(Mode.RECOMMEND_SEARCH);
			// The recommend button also sends an analytics event; the other page buttons do not.
			StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.FRIEND,"4", 1));
		}
		
		/// <summary>
		/// IDをコピーするボタン
		/// </summary>
		public void	OnClickIdCopy()
		{
			Debug.Log("OnClickIdCopy" + myIdText.text);
			// Copies the displayed ID text, which btnWait fills with playerData.rid on the ID
			// search page.
			ClipboardPlugin.Copy(myIdText.text);
		}
		

		
		/// <summary>
		/// 検索ボタン
		/// </summary>
		public void OnClickSearch()
		{
			
			//フォロー一覧初期化
			if(mFriendListManagerInstance != null){
				clearFriendList();
			}
			StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.FRIEND,"3", 1));
			Vector2 sizeDelta = idSearchScrollViewSize.GetComponent<RectTransform>().sizeDelta;
			mFriendListManagerInstance = Utility.CreateGameObject(mFriendListManager.gameObject,idSearchScrollViewSize.transform).GetComponent<FriendListManager>();
			searchErrorText.gameObject.SetActive(false);
			FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
			param.FollowCancellDialogInstance = FollowCancellDialogInstance;
			param.FollowerCancelDialogInstance = FollowerCancelDialogInstance;
			param.FollowErrorDialogInstance = FollowErrorDialogInstance;
			
			param.sizeDelta = sizeDelta;
			param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME;
			mFriendListManagerInstance.Init(this);
			// Passes the raw text of the input field, with no check here that it is numeric.
			mFriendListManagerInstance.setUpIdSearch(ref param,searchIdInputFieldText.text);
		}
		
		/// <summary>
		/// Swaps the result placeholder for the given message.
		/// </summary>
		public void setErrorText(string message){
			searchResultText.gameObject.SetActive(false);
			searchErrorText.gameObject.SetActive(true);
			searchErrorText.text = message;
		}
		
		/// <summary>
		/// Closes the list, destroys its object and clears the reference. It does nothing when no
		/// list exists, so it is safe to call twice.
		/// </summary>
		public void clearFriendList(){
			if(mFriendListManagerInstance != null){
				mFriendListManagerInstance.close();
				Destroy(mFriendListManagerInstance.gameObject);
				mFriendListManagerInstance = null;
			}
		}
		
		/// <summary>
		/// Clones each of the four dialog templates under the given parent and hides them. Each
		/// call overwrites the instance fields, so callers run closeDialog first, as btnWait does.
		/// </summary>
		public void createDialog(Transform parent){
			GiftDialogInstance =
			Utility.CreateGameObject( GiftDialogData.gameObject, parent )
			.GetComponent<GiftDialog>();
			
			GiftDialogInstance.gameObject.SetActive(false);		
			
			FollowCancellDialogInstance =
			Utility.CreateGameObject( FollowCancellDialogData.gameObject, parent )
			.GetComponent<FollowCancellDialog>();
			
			FollowCancellDialogInstance.gameObject.SetActive(false);
			
			FollowerCancelDialogInstance =
			Utility.CreateGameObject( FollowerCancelDialogData.gameObject, parent )
			.GetComponent<FollowerCancelDialog>();
			
			FollowerCancelDialogInstance.gameObject.SetActive(false);
			
			FollowErrorDialogInstance =
			Utility.CreateGameObject( FollowErrorDialogData.gameObject, parent )
			.GetComponent<FollowErrorDialog>();
			
			FollowErrorDialogInstance.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Destroys each live dialog and nulls its field. Null checks let this run when none exist.
		/// </summary>
		public void closeDialog(){
			if(FollowCancellDialogInstance != null){
				Destroy(FollowCancellDialogInstance.gameObject);
				FollowCancellDialogInstance = null;
			}
			if(FollowerCancelDialogInstance != null){
				Destroy(FollowerCancelDialogInstance.gameObject);
				FollowerCancelDialogInstance = null;
			}
			if(GiftDialogInstance != null){
				Destroy(GiftDialogInstance.gameObject);
				GiftDialogInstance = null;
			}
			if(FollowErrorDialogInstance != null){
				Destroy(FollowErrorDialogInstance.gameObject);
				FollowErrorDialogInstance = null;
			}
		}
		
		/// <summary>
		/// 戻るボタン
		/// </summary>
		public void	OnClickReturnMenu()
		{
			// Goes straight to btnWait, so the counters are not blanked as they are by setUpMenu.
			// Update does not write them on the main menu anyway.
			StartCoroutine(btnWait(Mode.MAIN_MENU));
		}
		
		/// <summary>
		/// LINEで招待
		/// </summary>
		public void OnClickLine()
		{	
			StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.FRIEND,"5", 1));
			StartCoroutine(RequestPushLine());

		}

		/// <summary>
		/// Sends the button-push request, then polls once per frame until it is done. The invite
		/// page opens only on no error and HTTP OK; any other outcome goes to
		/// BaseSystem.HandlingException.
		/// </summary>
		private IEnumerator RequestPushLine()
		{
			Game.Core.Net.ButtonPushConnection con = new Game.Core.Net.ButtonPushConnection(lineButtonID);
			con.Connect();

			while (!con.isDone)
				yield return null;

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				// The invite text is URL-escaped as UTF-8 so the Japanese text and the URL survive
				// as a query value.
				Application.OpenURL(OPEN_URL_LINE + WWW.EscapeURL(INVITE_TEXT, System.Text.Encoding.UTF8));
			}
			else
			{
				BaseSystem.HandlingException();
			}
		}
		
		/// <summary>
		/// Twitterで招待
		/// </summary>
		public void OnClickTwitter()
		{
			StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.FRIEND,"6", 1));
			StartCoroutine(RequestPushTwitter());

		}

		/// <summary>
		/// Same request, poll and branch sequence as RequestPushLine, with the Twitter button ID
		/// and share address.
		/// </summary>
		private IEnumerator RequestPushTwitter()
		{
			Game.Core.Net.ButtonPushConnection con = new Game.Core.Net.ButtonPushConnection(twitterButtonID);
			con.Connect();

			while (!con.isDone)
				yield return null;

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				Application.OpenURL(OPEN_URL_TWITTER + WWW.EscapeURL(INVITE_TEXT+"\n" + HASH_TAG, System.Text.Encoding.UTF8));
			}
			else
			{
				BaseSystem.HandlingException();
			}
		}
		
		/// <summary>
		/// Builds the follow list inside the follow scroll view. It starts sorted by follow time
		/// with animation on. The dialog instances from createDialog go in through
		/// FRIEND_MANAGER_PARAM, so this must run after createDialog. setSortText needs the new
		/// manager, so it comes last.
		/// </summary>
		public void setUpFollowListPage(){
			allGiftBtn.interactable = false;
			followList.SetActive(true);
			Vector2 sizeDelta = followScrollViewSize.GetComponent<RectTransform>().sizeDelta;
			mFriendListManagerInstance = Utility.CreateGameObject(mFriendListManager.gameObject,followScrollViewSize.transform).GetComponent<FriendListManager>();
			FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
			param.GiftDialogInstance = GiftDialogInstance;
			param.FollowCancellDialogInstance = FollowCancellDialogInstance;
			param.FollowerCancelDialogInstance = FollowerCancelDialogInstance;
			param.FollowErrorDialogInstance = FollowErrorDialogInstance;
			param.sizeDelta = sizeDelta;
			param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME;
			param.bIsAnime = true;
			mFriendListManagerInstance.Init(this);
			mFriendListManagerInstance.setArrow(FollowArrows[0],FollowArrows[1]);
			mFriendListManagerInstance.setUpFollow(ref param);
			setSortText();
		}
		
		/// <summary>
		/// Same as setUpFollowListPage, but for the follower view, the follower sort arrows and
		/// setUpFollower.
		/// </summary>
		public void setUpFollowerListPage(){
			allGiftBtn.interactable = false;
			followerList.SetActive(true);
			Vector2 sizeDelta = followerScrollViewSize.GetComponent<RectTransform>().sizeDelta;
			mFriendListManagerInstance = Utility.CreateGameObject(mFriendListManager.gameObject,followerScrollViewSize.transform).GetComponent<FriendListManager>();
			FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
			param.GiftDialogInstance = GiftDialogInstance;
			param.FollowCancellDialogInstance = FollowCancellDialogInstance;
			param.FollowerCancelDialogInstance = FollowerCancelDialogInstance;
			param.FollowErrorDialogInstance = FollowErrorDialogInstance;
			param.sizeDelta = sizeDelta;
			param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME;
			param.bIsAnime = true;
			mFriendListManagerInstance.Init(this);
			mFriendListManagerInstance.setArrow(followeArrows[0],followeArrows[1]);
			mFriendListManagerInstance.setUpFollower(ref param);
			setSortText();
		}
		
		/// <summary>
		/// Builds the recommend list with sort mode NONE. The sort handlers then leave it unsorted,
		/// and setSortText writes only the follower label.
		/// </summary>
		public void setUpRecommendListPage(){
			recommendSearch.SetActive(true);
			Vector2 sizeDelta = recommendScrollViewSize.GetComponent<RectTransform>().sizeDelta;
			mFriendListManagerInstance = Utility.CreateGameObject(mFriendListManager.gameObject,recommendScrollViewSize.transform).GetComponent<FriendListManager>();
			FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
			param.GiftDialogInstance = GiftDialogInstance;
			param.FollowCancellDialogInstance = FollowCancellDialogInstance;
			param.FollowerCancelDialogInstance = FollowerCancelDialogInstance;
			param.FollowErrorDialogInstance = FollowErrorDialogInstance;
			param.sizeDelta = sizeDelta;
			param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_NONE;
			param.bIsAnime = true;
			mFriendListManagerInstance.Init(this);
			mFriendListManagerInstance.setArrow(recommendArrows[0],recommendArrows[1]);
			mFriendListManagerInstance.setUpRecmmendSearch(ref param);
		}
		
		/// <summary>
		/// フォロー一覧のソートボタン
		/// </summary>
		public void OnClickFollowSort()
		{
			if(mFriendListManagerInstance == null){
				return;
			}
			
			if(mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME){
				mFriendListManagerInstance.sortAndCreate(FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME);
			}else
			if(mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME){
				mFriendListManagerInstance.sortAndCreate(FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME);
			}
			setSortText();
		}
		
		/// <summary>
		/// Same toggle as OnClickFollowSort, but wired to the follower list's button.
		/// </summary>
		public void OnClickFollowerSort(){
			if(mFriendListManagerInstance == null){
				return;
			}
			
			if(mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME){
				mFriendListManagerInstance.sortAndCreate(FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME);
			}else
			if(mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME){
				mFriendListManagerInstance.sortAndCreate(FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME);
			}
			setSortText();
		}
		
		/// <summary>
		/// Reads the live manager's sort mode and needs a non-null manager. Callers either have
		/// just created one or have checked for null. For example, FOLLOW_TIME gives
		/// FOLLOW_SORT_FOLLOW on the follow label and FOLLOW_SORT_FOLLOWER on the follower label.
		/// </summary>
		public void setSortText(){
			if(mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME){
				followSortText.text = FOLLOW_SORT_FOLLOW;
				followerSortText.text = FOLLOW_SORT_FOLLOWER;
			}else
			if(mFriendListManagerInstance.getSort() == FriendListManager.SortMode.FOLLOW_SORT_MODE_LOGIN_TIME){
				followSortText.text = FOLLOW_SORT_LOGIN;
				followerSortText.text = FOLLOW_SORT_LOGIN;
			}else{
				followerSortText.text = FOLLOW_SORT_LOGIN;
			}
		}
		
		/// <summary>
		/// Uses mFriendListManagerInstance without a null check. The button is enabled only by
		/// Update while a follow list exists.
		/// </summary>
		public void OnClickAllGift(){
			mFriendListManagerInstance.sendAllGift();
		}
		
		public void OnClickInfo(){
			Debug.Log("OnClickInfo");
			
			//call HelpScreen
			HelpScreen.Instance.Open(HelpScreen.Timing.Friend, null, false);
		}
		
		/// <summary>
		/// Page switch coroutine. It hides every sort arrow and plays the button-out animation
		/// unless skip is set. It then records the previous page and decides the follower notice.
		/// Next it destroys dialogs and the list, hides every panel, and shows the chosen one. List
		/// pages wait for the window-in animation, then create dialogs, then build the list.
		/// </summary>
		public IEnumerator btnWait( Mode mode, bool skip = false) {
			//先ににアニメーションの矢印を消す
			//消し忘れがあるかもしれないので一通り消す
			for(int idx = 0; idx < 2;idx++){
				FollowArrows[idx].gameObject.SetActive(false);
				followeArrows[idx].gameObject.SetActive(false);
				recommendArrows[idx].gameObject.SetActive(false);
			}
			
			if(!skip)
			{
				// キャンセルボタンアニメーション.
				yield return InactiveAnimationButton();
			}
			mainTitle.SetActive(mode == Mode.MAIN_MENU);
			Mode prevMode = m_eMode;
			allGiftBtn.interactable = false;
			var playerData = UserData.GetPlayerData();
			// Computed before the FLLOWER_LIST case sets inFollowerList. After the follower list
			// has been opened once, the flag stays true for this scene object, and the notice
			// icons stay off even if newFollower is above zero.
			bool bFollowerNotice = false;
			//フォローワーを見ているときは通知を表示しないようにしている
			if(inFollowerList == false)
			{
				if( playerData.newFollower > 0 )
				{
					bFollowerNotice = true;
				}
			}
			
			m_eMode = mode;
			
			//今あるダイアログをすべて消す
			closeDialog();
			
			//フォローリストのユーザーを削除
			clearFriendList();
			follower_icon.SetActive(false);
			follower_dummy_icon.SetActive(false);
			friendMenu.SetActive(false);
			friendInvite.SetActive(false);
			idSearch.SetActive(false);
			followList.SetActive(false);
			recommendSearch.SetActive(false);
			followerList.SetActive(false);
			followerInfoBtn.gameObject.SetActive(false);
			
			searchIdInputField.text = string.Empty;
			
			ListNoneFollow.gameObject.SetActive(false);
			ListNoneFollower.gameObject.SetActive(false);
			
			switch(m_eMode)
			{
			case Mode.MAIN_MENU:
				followerInfoBtn.gameObject.SetActive(true);
				followSortText.text = string.Empty;
				followerSortText.text = string.Empty;
				
				friendMenu.SetActive(true);
				follower_icon.SetActive( bFollowerNotice );
				follower_dummy_icon.SetActive( bFollowerNotice );
				break;
			case Mode.FRIEND_INVITE:
				friendInvite.SetActive(true);
				yield return StartCoroutine(settingStartWindowIn());
				break;
				
			case Mode.ID_SEARCH:
				searchResultText.gameObject.SetActive(true);
				searchErrorText.gameObject.SetActive(false);
				idSearch.SetActive(true);
				yield return StartCoroutine(settingStartWindowIn());
				// Dialogs for the ID search are created here, but the result list itself is built
				// later by OnClickSearch.
				createDialog(idSearchDialogParent.transform);
				myIdText.text = ""+playerData.rid;
				searchErrorText.text = string.Empty;
				break;
				
			case Mode.FLLOW_LIST:
				followList.SetActive(true);
				yield return StartCoroutine(settingStartWindowIn());
				createDialog(getDialogParent.transform);
				setUpFollowListPage();
				break;
			case Mode.RECOMMEND_SEARCH:
				recommendSearch.SetActive(true);
				yield return StartCoroutine(settingStartWindowIn());
				createDialog(RecDialogParent.transform);
				setUpRecommendListPage();
				break;
			case Mode.FLLOWER_LIST:
				//一度でも開いたらフォロワーの通知を消すようにしている
				inFollowerList = true;
				followerList.SetActive(true);
				yield return StartCoroutine(settingStartWindowIn());
				createDialog(followerDialogParent.transform);
				setUpFollowerListPage();
				break;
			}
			// The return-button animation sequence runs only when leaving a sub-page. Opening a
			// sub-page from the menu, or the first display after Setup, skips it. The yields space
			// the animation steps one frame apart.
			if(prevMode != Mode.MAIN_MENU)
			{
				// きっかり終わるタイミング.
				InitAnimationButton();
				yield return null;
				RefreshAnimationButton();
				RefreshAnimationTitle();
				yield return null;
				ActiveAnimationButton();
				yield return null;
			}
			
			// Ticker is updated after all waits, so it reflects the page just shown.
			TickerController.SetTickerMessage(TICKER_ID[(int)m_eMode]);
		}
		
		
		//画面遷移の時
		public IEnumerator settingStartWindowIn()
		{
			float activeTime = 0.0f;
			using (new UiLocker())
			{
				ButtonAnimationController button =  this.GetComponentInChildren<ButtonAnimationController>();
				if(button != null)
				{
					activeTime = button.GetInactiveTime();
				}
				yield return null;
				yield return null;
				ActiveAnimationButton();
				yield return new WaitForSeconds(activeTime);		
				yield return null;
			}
		}
		
		public override void OnShow()
		{
			base.OnShow();
			StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.FRIEND,"1", 1));
		}

		/// <summary>
		/// Returns false, doing nothing, while the tutorial blocks input, while the scene is not
		/// active and in front, or while any MessageBox is among its children. Otherwise the main
		/// menu goes to the home scene, any sub-page goes back to the menu, and it returns true.
		/// </summary>
		public bool OnEscape()
		{
			if (Tutorial.TutorialScreen.Instance.GetIsBlock())
			{
				return false;
			}

			if(!IsActiveAndFront())return false;

			var messageBox = GetComponentsInChildren<MessageBox>();
			
			if(messageBox.Length > 0)return false;
			
			if( (Mode.MAIN_MENU) == m_eMode)
			{
				ChangeScene(Game.Constants.SCENE_HOME, false, false);				
			}
			else{
				OnClickReturnMenu();
			}
			
			return true;
		}
		
		/// <summary>
		/// When turning the blur on, the previous capture is destroyed before a new one is taken,
		/// so textures do not pile up. The menu is scaled to zero while blurred and back to one
		/// when not.
		/// </summary>
		public void SetActiveBlur (bool b) {
			if(b)
			{
				if (blurImage.texture != null) Destroy(blurImage.texture);
				blurImage.texture = ScreenUtil.CaptureScreen(blur, GetBlurCamera());
			}
			
			//自分で縮小させた。ほんとはAnimationにしたい
			if(b)
			{
				Utility.SetLocalScale(friendMenu.transform,0.0f,0.0f);
			}
			else{
				Utility.SetLocalScale(friendMenu.transform,1.0f,1.0f);
			}
			
			blurScreen.SetActive(b);
		}
		
		/// <summary>
		/// Static, so it depends on the static instance being set. The Camera lookup runs once and
		/// is then cached on that instance.
		/// </summary>
		public static Camera GetBlurCamera () {
			if (instance.blurCamera == null) {
				instance.blurCamera = instance.blur.GetComponent<Camera>();
			}
			return instance.blurCamera;
		}
		
		/// <summary>
		/// 文字列中の指定のサブ文字列を画像で置換する
		/// </summary>
		/// <param name="text">テキスト</param>
		/// <param name="replace">置換対象の文字列</param>
		public static void ReplaceImage (Text text, string replace, Image[] images ) {
			// 文字列の頂点情報を生成.
			var generator = new TextGenerator();
			generator.Populate(text.text, text.GetGenerationSettings(text.rectTransform.rect.size));
			// 置換対象となる文字列の開始位置を取得.
			var matches = Regex.Matches(text.text, replace);
			// For example, with fontSize 24 the offset is 12. If the match starts at x=100 and the
			// next character starts at x=160, x becomes 130 and y sits 12 above the first matched
			// character's bottom edge.
			var offset  = text.fontSize / 2f;
			// 文字列からベクター座標に変換して画像の位置を調整.
			for (int i = 0; i < images.Length && i < matches.Count; i++) {
				int startIndex = matches[i].Index;
				
				//文字列からベクター矩座標に変換
				Vector3 vertex1 = generator.verts[(startIndex) * 4    ].position; //置換対象文字の左上座標
				Vector3 vertex3 = generator.verts[(startIndex) * 4 + 2].position; //置換対象文字の右下座標
				Vector3 vertex5 = generator.verts[(startIndex + replace.Length) * 4].position;  //置換対象の次の文字の左上座標
				float x = vertex1.x + (vertex5.x - vertex1.x) / 2;
				float y = vertex3.y + offset;
				
				images[i].rectTransform.SetAnchoredPosition( x, y);
			}

		}

	}
}
