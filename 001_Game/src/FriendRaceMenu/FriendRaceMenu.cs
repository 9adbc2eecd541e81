/*
 * Drives the friend race menu scene. LoadAssets drops any Photon connection, fetches course and
 * stamp data from the server, loads course thumbnails, stamp icons and the character bundles for
 * the player's teams, then builds sprite lookups and shows the main menu. Button handlers then
 * move between the main menu, the matching lobby and overlays such as team details and stamps,
 * storing the match type, room ID and chosen rule for the lobby to read back. A static instance,
 * set in the constructor, lets child panels reach the menu, its lobby and its blur. All overlays
 * share one blur screen captured through the blur camera.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Game.Core;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using Game.Util;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Debug = UnityEngine.Debug;

namespace FriendRaceMenu {

    public class FriendRaceMenu : BaseMenuScene, Base.Ui.IEscapeHandler
	{
		public enum MATCHING_TYPE
		{
			CREATE,
			JOIN,
		}
	
		public enum MODE
		{
			MODE_MAIN_MENU,
			MODE_MATCHING_LOBY,
			MODE_MATCHING_NONE,
		}

        [SerializeField]
        private GameObject teamIdField;

        [SerializeField]
        private GameObject ratingField;

        [SerializeField]
        private Slider ratingSlider;

        [SerializeField]
        private Text teamMatchDebugText;

        [SerializeField]
        private Text ratingRangeText;

        [SerializeField]
        private GameObject TestMatch;

		[SerializeField]
		private GameObject mainMenu;

		[SerializeField]
		private BlurOptimized blur;

		[SerializeField]
		private GameObject blurScreen;
		
		[SerializeField]
		private RawImage blurImage;

		[SerializeField]
		private SelectMode selectMode;
		
		[SerializeField]
		private FriendRaceRuleSetting ruleSetting;
		
		[SerializeField]
		private FriendMatchingLoby friendMatchingLoby;

        [SerializeField]
        private RaceMenuTeamDetailDialog detailDialog;

        [SerializeField]
        private GameObject selectModeCanvas;

        [SerializeField]
        private GameObject teamDetailCanvas;

        [SerializeField]
        private GameObject teamConfirmationHeader;

        [SerializeField]
        private GameObject StampCanvas;

        [SerializeField]
        private RaceMenuErrorDialog errorDialog;

        [SerializeField]
        private Button teamCheckBtn;

		/// <summary>
		/// Assigned by the constructor, so the most recently constructed menu is the one returned;
		/// isMatch and GetBlurCamera dereference it directly and need a menu to exist.
		/// </summary>
		private static FriendRaceMenu instance = null;

		public FriendRaceMenu() { instance = this; }

		private DetailParam mRuleParam = null;

		[SerializeField]
		private Button[] mainButton = null;
		[SerializeField]
		private ButtonAnimationController bannerAnimationController;
		[SerializeField]
		private Text bannerText;

		[SerializeField]
		private Quest.TeamConfirmation teamConfirmation = null;


		private Quest.TeamConfirmation.Info teamConfirmationInfo = new Quest.TeamConfirmation.Info();

		public static FriendRaceMenu GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// True when the lobby object is active; otherwise true unless the select mode reports the
		/// main menu or rule-setting screen.
		/// </summary>
		public static bool isMatch()
		{
			if (instance.friendMatchingLoby.gameObject.GetActive())
			{
				return true;
			}
			if (GetMatchingLobby().getMode() == SelectMode.MODE.MAIN_MENU || GetMatchingLobby().getMode() == SelectMode.MODE.RULE_SET)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		/// <summary>
		/// Server response filled in LoadAssets; its course dictionary also feeds the rule setting
		/// panel through getFriendRaceResponse.
		/// </summary>
		private Game.Core.Net.FriendRaceResponse mCourseData;

		[ SerializeField ]
		private Quest.QuestFarmScene questFarmScene;

		public Game.Core.Net.FriendRaceResponse getFriendRaceResponse()
		{
			return mCourseData;
		}

		/// <summary>
		/// Course key to thumbnail sprite, rebuilt in LoadAssets; the indexer in courseThumbnail
		/// throws KeyNotFoundException for a key that was not in the response.
		/// </summary>
		private Dictionary< string, Sprite > mCourseImages = new Dictionary< string, Sprite >();

		public bool isHelp
		{
			set{ mIsHelp = value; }
		}

		public Sprite courseThumbnail( string key )
		{
			return mCourseImages[ key ];
		}

		private Sprite[] mStampImages;

		public Sprite[] stampSprites()
		{
			return mStampImages;
		}

		/// <summary>
		/// While true, OnDeactivate skips the blur capture and OnActivate keeps the blur on;
		/// OnActivate resets it, so it covers one trip to the help screen.
		/// </summary>
		bool mIsHelp = false;

		void Start()
		{

		}

		public void changeRace()
		{
			ChangeScene("Race", true );
		}

		public override IEnumerator LoadAssets()
		{
			// Any earlier Photon session is closed before the new fetch starts.
			if (PhotonNetwork.connected)
			{
                PhotonNetwork.Disconnect();
            }
			yield return null;

            yield return base.LoadAssets();
            
            ThrowException();

			FriendRaceConnection con = new FriendRaceConnection();

			con.Connect(true);
			
			// The connection is polled once per frame until it reports completion.
			while (!con.isDone)
			{
				yield return null;
			}

			ThrowException();

			mCourseData = con.GetResponse();

			AssetLoader loader = new AssetLoader();

			// One thumbnail request is queued per course so a single Load call fetches them all
			// together with the stamp icons.
			foreach( string key in mCourseData.course.Keys )
			{
				loader.AddFriendRaceCourseThumbnailRequest( mCourseData.course[ key ].image_path );
			}

			loader.AddLobbyStampIconRequest();

			ThrowException();

            yield return StartCoroutine(loader.Load());

			ThrowException();

			yield return StartCoroutine(this.LoadBundles());

			ThrowException();

			// Cleared first because Add throws on a duplicate key if assets are loaded again.
			mCourseImages.Clear();

			foreach( string key in mCourseData.course.Keys )
			{
				mCourseImages.Add( key, AssetData.GetFriendRaceThumbnail( mCourseData.course[ key ].image_path ) );
			}

			// Stamp sprites keep the same order and length as the response's stamp list, so index
			// i in both refers to the same stamp.
			mStampImages = new Sprite[ mCourseData.stamp.Length ];

			for( int i = 0; i < mCourseData.stamp.Length; i++ )
			{
				mStampImages[ i ] = AssetData.GetLobbyStampIcon( mCourseData.stamp[ i ].image_path );
			}

			// The banner's existing text is used as a format template: {0} receives the remaining
			// first-meeting count from the server and {1} the limit_member_first_meeting setting.
			bannerText.text = string.Format(bannerText.text, mCourseData.residue_first_meeting, SettingMaster.Get<string>("limit_member_first_meeting"));




			this.Setup();

			selectMode.gameObject.SetActive( true );
		}

		private AssetLoader loader;

		/// <summary>
		/// Appearance IDs go into a HashSet so a character present in several teams is requested
		/// once; two teams both holding appearance 5 produce one request. The loader is kept in a
		/// field so Dispose can release it.
		/// </summary>
		private IEnumerator LoadBundles()
		{
			loader = new AssetLoader();

			HashSet<int> ids = new HashSet<int>();

			foreach (var team in UserData.GetPlayerData().team)
			{
				foreach (var character in team.characterList)
				{
					ids.Add(character.GetAppearanceId());
				}
			}

			foreach (int id in ids)
			{
				loader.AddCharacterRequest(id);
			}

			yield return StartCoroutine(loader.Load());
		}

		/// <summary>
		/// Restores the blur on return: it is cleared unless coming back from help, then captured
		/// again if an error dialog, the rule setting panel (outside help) or the team confirmation
		/// is showing.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			if (!mIsHelp)
			{
				SetActiveBlur ( false );
			}
			if (selectMode.IsActiveErrorDialog() || (selectMode.IsActiveRuleSetting() && !mIsHelp))
			{
				SetActiveBlur(true);
			}

			if (this.teamConfirmation.gameObject.activeInHierarchy)
			{
				this.SetActiveBlur(true);
			}

			TickerController.SetTickerMessage( TickerMaster.SCREEN_RACE_FRIEND_RACE, 0, 0 );

			mIsHelp = false;
		}

		/// <summary>
		/// Captures the current screen into the blur before another scene covers this one, except
		/// when help is opening.
		/// </summary>
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			if (!mIsHelp)
			{
				SetActiveBlur(true);
			}
		}

		/// <summary>
		/// Resets state to the main menu: test and error panels hidden, blur off, stored room ID
		/// back to 0, and the select-mode balloon started.
		/// </summary>
		private void Setup()
		{
            TestMatch.SetActive(false);
            errorDialog.gameObject.SetActive(false);

            SetActiveBlur( false );
			miInputRoomID = 0;
			setUpWindow(MODE.MODE_MAIN_MENU);
			selectMode.setUpBalloon();
			selectMode.startBalloon();
		}

		public override IEnumerator InactiveEffect()
		{
			return base.InactiveEffect();
		}

		int miInputRoomID = 0;

		MATCHING_TYPE meMatchType = MATCHING_TYPE.CREATE;

        /// <summary>
        /// Hides the lobby, dialogs, team confirmation and stamps; note the team detail canvas is
        /// switched on here, not off.
        /// </summary>
        public void commonClearobject()
        {
            friendMatchingLoby.gameObject.SetActive(false);
            detailDialog.gameObject.SetActive(false);
            teamDetailCanvas.gameObject.SetActive(true);
            this.teamConfirmation.gameObject.SetActive(false);
            this.teamConfirmationHeader.gameObject.SetActive(false);
            StampCanvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// MODE_MATCHING_NONE has no case and leaves the screen unchanged.
        /// </summary>
        public void setUpWindow(MODE eMode)
		{
			switch(eMode)
			{
				case MODE.MODE_MAIN_MENU:
                    commonClearobject();
                    mainMenu.SetActive(true);

                    selectMode.gameObject.SetActive(true);
                    selectModeCanvas.gameObject.SetActive(true);
                    selectMode.setUp(this.teamConfirmationInfo);
                    StampCanvas.gameObject.SetActive(false);
                    teamCheckBtn.gameObject.SetActive(true);

					this.SetEnabledTransitionAnimation(true);
					break;

				case MODE.MODE_MATCHING_LOBY:
					changeLobby();
					break;
			}
		}

		/// <summary>
		/// Each main button needs a ButtonAnimationController component, because the loop
		/// dereferences GetComponent's result without checking it.
		/// </summary>
		public void SetEnabledTransitionAnimation(bool b)
		{
			for (int i = 0; i < mainButton.Length; i++)
			{
				ButtonAnimationController buttonAnimationController = mainButton[i].gameObject.GetComponent<ButtonAnimationController>();
				buttonAnimationController.gameObject.SetActive(b);
				buttonAnimationController.SetEnabledTransitionAnimation(b);
			}
			bannerAnimationController.gameObject.SetActive(b);
			bannerAnimationController.SetEnabledTransitionAnimation(b);
		}

		/// <summary>
		/// Hides the rule panel and opens the lobby with the stored match type and room ID; for
		/// CREATE the ID passed is whatever is stored, 0 after Setup.
		/// </summary>
		public void changeLobby()
		{
			ruleSetting.gameObject.SetActive(false);
			

            commonClearobject();
            mainMenu.SetActive(true);

            selectMode.OpenMatchingLobby( meMatchType, miInputRoomID );
		
		}

		public void closeMainMenu()
		{
			this.SetEnabledTransitionAnimation(false);

			mainMenu.SetActive(false);
		}

        public void OnClickMoveFarm()
        {
			this.SetEnabledTransitionAnimation(true);
            ChangeScene(Game.Constants.SCENE_FARM);
            teamDetailCanvas.gameObject.SetActive(false);
        }

        public void OnClickReturn()
        {
            ChangeScene(Game.Constants.SCENE_RACE_MENU);
        }

        /// <summary>
        /// The blur is captured before the team confirmation is shown, so the blurred backdrop
        /// doesn't include the dialog.
        /// </summary>
        public void OnClickTeamDetail()
        {
            this.teamCheckBtn.gameObject.SetActive(false);
            this.SetActiveBlur(true);
            this.questFarmScene.Setup();
            this.teamDetailCanvas.gameObject.SetActive(true);
			this.teamConfirmation.SetDialog(this.teamConfirmationInfo, null);
            this.teamConfirmation.gameObject.SetActive(true);
            this.teamConfirmationHeader.gameObject.SetActive(true);
            this.questFarmScene.SetPlaySelectSe(false);
        }

        /// <summary>
        /// The blur goes off at once while the confirmation's exit animation runs in the coroutine.
        /// </summary>
        public void OnClickCloseTeamDetail()
        {
            this.teamCheckBtn.gameObject.SetActive( true );
            this.StartCoroutine( this.SetOnClickCloseTeamDetail() );
            this.SetActiveBlur(false);
        }

        public void OnClickHelp()
        {
			mIsHelp = true;
            HelpScreen.Instance.Open(HelpScreen.Timing.FriendRaceMenu, null, false);
        }

        /// <summary>
        /// Waits for the confirmation's inactive animation before hiding it and its header, so the
        /// animation plays out.
        /// </summary>
        private IEnumerator SetOnClickCloseTeamDetail()
        {
            yield return this.teamConfirmation.Inactive();
            this.selectModeCanvas.gameObject.SetActive( true );
			this.teamConfirmation.gameObject.SetActive(false);
			this.teamConfirmationHeader.gameObject.SetActive(false);
        }

        public void OnClickCreateRoom()
		{
			StartCoroutine( SetCreateRoom() );
		}

		/// <summary>
		/// Waits for the rule panel's exit animation, then reads the centred rule so getRuleParam
		/// returns it once the lobby opens.
		/// </summary>
		public IEnumerator SetCreateRoom()
		{
			yield return ruleSetting.InactiveAnim();
			
			mRuleParam = ruleSetting.getRule();

			meMatchType = MATCHING_TYPE.CREATE;

			setUpWindow(MODE.MODE_MATCHING_LOBY);
		}


		public void OnClickJoinRoom( int id )
		{
			joinRoom(id);
		}

		/// <summary>
		/// Stores the ID and JOIN type before the lobby opens, since changeLobby reads both fields.
		/// </summary>
		public void joinRoom( int id )
		{
			miInputRoomID = id;
			meMatchType = MATCHING_TYPE.JOIN;
			setUpWindow(MODE.MODE_MATCHING_LOBY);
		}

		public int getinoutRoomID()
		{
			return miInputRoomID;
		}

        #region Stamp

        public void OnClickOpenStamp()
        {
            StampCanvas.gameObject.SetActive(true);
        }

        public void OnClickCloseStamp()
        {
            StampCanvas.gameObject.SetActive(false);
        }

        #endregion

        public DetailParam getRuleParam()
		{
			return mRuleParam;
		}

		public void OnDisable()
		{
			if (CommonMenuScene.GetInstance() != null)
			{
				CommonMenuScene.GetInstance().setEnableActionIcons( false );
			}
		}

		public static SelectMode GetMatchingLobby()
		{
			if (instance == null)
				return null;
			return instance.selectMode;
		}

		/// <summary>
		/// Returns true when it handled the back key: team detail closes first, then stamps,
		/// otherwise the scene returns to the race menu, unless select mode is active, in which
		/// case it returns false.
		/// </summary>
		public bool OnEscape()
		{
			if (!this.IsActiveAndFront())
			{
				return false;
			} 

			var questRaceItemWindow = this.GetComponentInChildren<Quest.QuestRaceItemWindow>();
			if (questRaceItemWindow != null || CommonScene.GetInstance().IsActiveEffect())
			{
				return false;
			}


            if (teamConfirmation.gameObject.GetActive())
			{
				this.OnClickCloseTeamDetail();
			}
            else if (this.StampCanvas.GetActive())
            {
                this.OnClickCloseStamp();
            }
            else
            {
                if (selectMode.gameObject.activeSelf)
                {
                    return false;
                }

				this.OnClickReturn();
			}
			return true;
		}

		/// <summary>
		/// True while any message box, team detail, stamp canvas or race item window is open.
		/// </summary>
		public bool GetNotEscape()
		{
			MessageBox[] msgBoxList = GetComponentsInChildren<MessageBox>();
			var questRaceItemWindow = this.GetComponentInChildren<Quest.QuestRaceItemWindow>();
			return msgBoxList.Length > 0 || teamConfirmation.gameObject.GetActive() || this.StampCanvas.GetActive() || questRaceItemWindow != null;
		}

		void OnEnable()
		{
            SoundPlayer.PlayBgm( SoundConstants.BGM_LOADING );
        }

        void Update()
		{

		}
		
		public override void OnShow()
		{
			base.OnShow();
        }

		#region UI Event

		public void OnClickServer()
		{
			UserData.GetRaceData().type = GameController.NetworkType.SERVER; 
            SoundPlayer.PlaySe( SoundConstants.SE_BUTTON );
            ChangeScene( "FriendRaceLobby" );
		}
	
		public void OnClickClient()
		{
			UserData.GetRaceData().type = GameController.NetworkType.CLIENT; 
            SoundPlayer.PlaySe( SoundConstants.SE_BUTTON );
            ChangeScene( "FriendRaceLobby" );
		}
	
		public void OnEndEditTeamId()
		{
			
		}
	
		public void OnClickTeamMatchButton()
		{
			
		}

		public void OnClickLeaveButton()
		{

		}
        
		public void OnEndEditRating()
		{
			int rate;
			bool success = int.TryParse(ratingField.GetComponent<InputField>().text, out rate);
			
			if ( !success )
			{
				rate = 0;
			}
		}
	
		/// <summary>
		/// The slider value is cast to int, so 12.7 shows "12"; at the slider's maximum a fixed
		/// label is shown in place of a number.
		/// </summary>
		public void OnChangeRateSlider()
		{
            int wideRate = (int)ratingSlider.value;
			if (wideRate == ratingSlider.maxValue)
			{
				ratingRangeText.text = "無制限";
			}
			else
			{
	            ratingRangeText.text = "" + wideRate;
			}
        }
        
		#endregion



		/// <summary>
		/// Destroys the captured blur texture and releases the bundle loader created in
		/// LoadBundles.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			Destroy( blurImage.texture );

			if ( loader != null )
			{
				loader.Dispose();
			}

			loader = null;
		}
		
		/// <summary>
		/// Each capture destroys the previous texture first so repeated captures don't pile up
		/// textures; turning the blur off only hides the screen and keeps the last texture.
		/// </summary>
		public void SetActiveBlur (bool b) {
			if ( b )
			{
				if ( blurImage.texture != null )
				{
					Destroy ( blurImage.texture );
				}
				
				blurImage.texture = ScreenUtil.CaptureScreen( blur, GetBlurCamera() );
			}
			
			blurScreen.SetActive ( b );	
		}

		private Camera blurCamera;

		/// <summary>
		/// The Camera component on the blur object is looked up once and cached in the instance.
		/// </summary>
		public static Camera GetBlurCamera()
		{
			if ( instance.blurCamera == null )
			{
				instance.blurCamera = instance.blur.GetComponent<Camera>();
			}

			return instance.blurCamera;
		}
	}
}
