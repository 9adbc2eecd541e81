using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Game.Core.Data;
using Game.Core.Net;
using Home;

using Base.Ui;
using Base.Util;

/// <summary>
/// ホームシーン.
/// </summary>
public class HomeScene : BaseMenuScene, IEscapeHandler {

	public enum Mode
	{
		HOME,
		FARM,
		RACE_MENU,  
	}

	[SerializeField]
	private CharacterPanel characterPanel;

	[SerializeField]
	private BannerBoard bannerBoard;

	[SerializeField]
	private BonusDialog bonusDialog;

	[SerializeField]
	private SceneScroller sceneScroller;

	[SerializeField]
	private GameObject treasureButton;

	[SerializeField]
	private Seagull seagull;

	[SerializeField]
	private GameObject presentBadge;

	[SerializeField]
	private GameObject friendBadge;

	[SerializeField]
	private GameObject missionBadge;

	[SerializeField]
	private Tutorial.HomeScenario homeScenario;

	[SerializeField]
	private UnityStandardAssets.ImageEffects.BlurOptimized blur;

	[SerializeField]
	private GameObject blurScreen;

	[SerializeField]
	private RawImage blurImage;

	[SerializeField]
	private Canvas bgCanvas;

	[SerializeField]
	private GameObject fgView;

	[SerializeField]
	private Animator homeWorkIcon;

	[SerializeField]
	private YesNoDialog applicationQuitDialog;

	[SerializeField]
	private PlayMovieConfirmDialog moviePlayDialog;

	[SerializeField]
	private Transform bgParent;

	[SerializeField]
	private TrainingChecker trainingChecker;

	/// <summary>
	/// Static so a caller can choose the opening view with SetStartMode before this scene is built;
	/// it survives between scene loads until set again.
	/// </summary>
	private static Mode startMode = Mode.HOME;
	private static HomeScene instance;
	public static bool preloaded = false;

	private bool isNeedUpdateInfo = false;
	private bool existsAutoInformation = false;
	private bool isNeedOpenInfomation = false;

	private bool isPresent = false;
	private bool isHomework = false;

	private AssetLoader loader;
	private List<NewsResponseData> banners = new List<NewsResponseData>();
	private Dictionary<string, Sprite> bannerSprites = new Dictionary<string, Sprite>();

	private TreasureCharacter treasureCharacter;
	private int movieRewardNum;

	private bool shouldTrainingCheck = false;
	private bool isOpenScene = false;

	private HomeAnimationController homeAnim;
	private float inactiveHomeAnimTime;

	private Camera blurCamera;

	/// <summary>
	/// The constructor, not Awake, sets the static instance, so static accessors work as soon as
	/// Unity creates the component; Dispose clears it again, after which static calls would throw.
	/// </summary>
	public HomeScene() { instance = this; }

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// Read once here, so a change to this setting takes effect only when the scene is next
		// created.
		movieRewardNum = SettingMaster.Get<int>("movie_played_reward_num");

		SetBg();
	}

	/// <summary>
	/// Init this instance.
	/// </summary>
	public override void Init()
	{
		base.Init();

		InitAnimation();

		existsAutoInformation = false;
		isNeedOpenInfomation = false;

		// The farm needs its own Init before Setup snaps the scroller to the farm view.
		if (startMode == Mode.FARM)
		{
			FarmScene.GetInstance().Init();
		}
	}

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The instance.</returns>
	public static HomeScene GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Sets the start mode.
	/// </summary>
	/// <param name="mode">Mode.</param>
	public static void SetStartMode(Mode mode)
	{
		startMode = mode;
	}

	/// <summary>
	/// Gets the start mode.
	/// </summary>
	/// <returns>The start mode.</returns>
	public static Mode GetStartMode()
	{
		return startMode;
	}

	/// <summary>
	/// Gets the scene scroller.
	/// </summary>
	/// <returns>The scene scroller.</returns>
	public static SceneScroller GetSceneScroller()
	{
		return instance.sceneScroller;
	}

	/// <summary>
	/// Gets the current mode.
	/// </summary>
	/// <returns>The current mode.</returns>
	public static Mode GetCurrentMode()
	{
		return instance.sceneScroller.GetCurrentView();
	}

	/// <summary>
	/// Determines whether this instance is active static.
	/// </summary>
	/// <returns><c>true</c> if this instance is active static; otherwise, <c>false</c>.</returns>
	public static bool IsActiveStatic()
	{
		return instance.IsFront();
	}

	/// <summary>
	/// Gets the character prefab.
	/// </summary>
	/// <returns>The character prefab.</returns>
	/// <param name="characterId">Character identifier.</param>
	public static GameObject GetCharacterPrefab(int characterId)
	{
		return AssetData.GetCharacter<GameObject>(characterId);
	}

	/// <summary>
	/// Gets the UI character prefab.
	/// </summary>
	/// <returns>The UI character prefab.</returns>
	/// <param name="id">Identifier.</param>
	public static GameObject GetUiCharacterPrefab(int id)
	{
		return AssetData.GetUiCharacter<GameObject>(id);
	}

	/// <summary>
	/// Raises the escape event.
	/// </summary>
	public bool OnEscape()
	{
		// 自シーンがアクティブでなければ何もする必要はない
		if (!IsActiveAndFront())
		{
			return false;
		}

		// MessageBoxが出ている場合は何もしない
		MessageBox[] messageBoxes = GetComponentsInChildren<MessageBox>();
		if (messageBoxes.Length > 0)
		{
			return false;
		}

		// Ignoring the key while the scroller is mid-snap avoids a second transition on top of a
		// view that is still moving.
		if (sceneScroller.GetIsSnapping())
		{
			return false;
		}

		// 牧場が開かれている時は何もしない
		if (FarmScene.GetInstance().isOpen() || FarmScene.GetInstance().isTeamWindows())
		{
			return false;
		}

		// Escape backs out of the farm to home; only on the home view does it offer to quit.
		if( GetCurrentMode() == Mode.FARM )
		{
			GoHome();
			return true;
		}
		else if( GetCurrentMode() == Mode.HOME )
		{
			applicationQuitDialog.Open(o=>
				{
					// The quit dialog reports 1 for the confirming button; any other value leaves
					// the app running.
					if( o == 1 )
					{
						Debug.Log("quit");
						Application.Quit();
					}
				});

			return true;
		}

		return false;
	}

	/// <summary>
	/// Goes the home.
	/// </summary>
	public void GoHome()
	{
		// The blur is cleared first in both modes so the background is visible again after the
		// dialogs close.
		SetActiveBlur(false);

		if( GetCurrentMode() == Mode.FARM )
		{
			FarmScene.GoHome();
		}
		else if( GetCurrentMode() == Mode.HOME )
		{
			FarmScene.CloseTrainingFinishDialog();

			if( bonusDialog.gameObject.activeSelf )
			{
				bonusDialog.OnClickClose();
			}

			if( applicationQuitDialog.gameObject.activeSelf )
			{
				applicationQuitDialog.OnClickClose();
			}

			if( moviePlayDialog.gameObject.activeSelf )
			{
				moviePlayDialog.OnClickClose();
			}
		}
	}

	/// <summary>
	/// Loads the assets.
	/// </summary>
	/// <returns>The assets.</returns>
	public override IEnumerator LoadAssets()
	{
		yield return base.LoadAssets();

		// Each network step is followed by ThrowException so a failed request stops loading before
		// Setup runs on partial data.
		ThrowException();

		Game.Sound.SoundPlayer.PlayBgm(SoundConstants.BGM_MAIN);

		// During the tutorial the home info request is skipped, so badges, login bonuses and the
		// timers in player data keep their earlier values.
		if (!homeScenario.GetCanStart())
		{
			yield return StartCoroutine(GetHomeInfo());
			ThrowException();
		}

		// News must be fetched before LoadBundles, because it fills the banner list whose textures
		// are queued there.
		yield return StartCoroutine(CheckInformationAutoOpen());
		ThrowException();

		yield return StartCoroutine(LoadBundles());
		ThrowException();


		// Recorded only after every request has succeeded.
		BaseSystem.SetLastDateTime(ServerDateTime.Now);

		// アセットの読み込みが終わった
		// Setupの処理をしていく
		Setup();
		FarmScene.Setup();
	}

	/// <summary>
	/// Gets the home info.
	/// </summary>
	/// <returns>The home info.</returns>
	private IEnumerator GetHomeInfo()
	{
		HomeConnection con = new HomeConnection();
		con.Connect(true);

		while(!con.isDone)
		{
			yield return null;
		}

		// On error nothing is updated and isNeedUpdateInfo stays set, so the next activation asks
		// again.
		if(string.IsNullOrEmpty(con.error))
		{
			HomeResponse response = con.GetResponse();

			PlayerData playerData = UserData.GetPlayerData();

			playerData.treasureTime = ServerDateTime.ToDateTime(response.treasure_chick_on);
			playerData.lampTime = ServerDateTime.ToDateTime(response.light_bulb_on);
			playerData.movieTime = ServerDateTime.ToDateTime(response.movie_playable_on);

			ArenaData.GetInstance().openStatus = (ArenaData.ArenaOpenStatus)StringUtil.ToInt(response.arena_open_status);

			SetBadges(response.badges);

			LoginBonusContext.GetInstance().Set(response.master_login_bonuses, response.login_bonuses);

			// Cleared only on success, so a refresh requested by the present or homework screens
			// is retried on failure.
			isNeedUpdateInfo = false;
		}
	}

	/// <summary>
	/// Loads the bundles.
	/// </summary>
	/// <returns>The bundles.</returns>
	private IEnumerator LoadBundles()
	{
		loader = new AssetLoader();

		AddCharacterRequests();

		if (!homeScenario.GetCanStart())
		{
			foreach (NewsResponseData banner in banners)
			{
				string path = ServerSettings.GetStorageUrl(banner.banner_path);
				loader.AddTextureRequest(path);
			}

			// First() throws if the days or vip tables are empty, so the server must send at least
			// one entry in each.
			HomeResponse.LoginBonusMasters loginBonusMasters = LoginBonusContext.GetInstance().master;
			loader.AddLoginBonusRequest(loginBonusMasters.normal.image_path);
			loader.AddLoginBonusRequest(loginBonusMasters.days.First().Value.image_path);
			loader.AddLoginBonusRequest(loginBonusMasters.vip.First().Value.image_path);
		}

		yield return StartCoroutine(loader.Load());
	}

	/// <summary>
	/// Adds the character requests.
	/// </summary>
	private void AddCharacterRequests()
	{
		//プレイヤーチーム登録情報を取得しアセット表示するキャラを決める 2017/9/19
		TeamData teamData = PlayerData.GetSelectTeamData();
		foreach (CharacterData characterData in teamData.characterList) {
			loader.AddCharacterRequest (characterData.GetAppearanceId());
		}
    }
	

	/// <summary>
	/// Sets the badges.
	/// </summary>
	private void SetBadges(HomeResponse.BadgesData badges)
	{
		// All badges are hidden first so a null badge block leaves none of them showing.
		presentBadge.SetActive(false);
		friendBadge.SetActive(false);
		missionBadge.SetActive(false);

		if(badges == null)
		{
			return;
		}

		PlayerData playerData = UserData.GetPlayerData();
		// int.Parse throws on a non-numeric or missing friend count; the other counts are only
		// compared with the text "0".
		playerData.newFollower = int.Parse(badges.friend);

		if(badges.present != "0" || badges.not_received_present != "0")
		{
			isPresent = true;
			presentBadge.SetActive(true);
		}
		else
		{
			isPresent = false;
		}

		if(badges.friend != "0")
		{
			friendBadge.SetActive(true);
		}

		if(badges.new_mission != "0")
		{
			isHomework = true;
			missionBadge.SetActive(true);
		}
		else
		{
			isHomework = false;
		}

		// This check runs after the new_mission one and overwrites isHomework, so only mission and
		// not_received_mission decide the ticker; new_mission controls only its badge.
		if(badges.mission != "0" || badges.not_received_mission != "0")
		{
			homeWorkIcon.Play("Homework");
			isHomework = true;
		}
		else
		{
			homeWorkIcon.Play("Homework_wait");
			isHomework = false;
		}
	}

	/// <summary>
	/// Raises the show event.
	/// </summary>
	public override void OnShow()
	{
		base.OnShow();

		ActiveAnimation();
		CommonMenuScene.UpdateHomeButton();

		// Reset on every show; it is set again only when no login bonus or news screen is about to
		// open over home.
		shouldTrainingCheck = false;

		if (GetCurrentMode() != Mode.HOME)
		{
			return;
		}

		if (!homeScenario.GetCanStart())
		{
			if (LoginBonusContext.ExistsNewBonus())
			{
				// The login bonus takes priority; automatic news waits and is opened later through
				// isNeedOpenInfomation.
				isOpenScene = true;
				OpenScene(
					Game.Constants.SCENE_LOGIN_BONUS,
					2,
					false
				);
			}
			else if (existsAutoInformation)
			{
				isOpenScene = true;
				OpenInfomation();
			}

			shouldTrainingCheck = !isOpenScene;
		}
	}

	/// <summary>
	/// Opens the infomation.
	/// </summary>
	private void OpenInfomation()
	{
		// Saving the open time stops the same news from opening itself again, since
		// CheckInformationAutoOpen compares start times with this value.
		SaveData.GetInstance().lastOpenHomeTime = TimeUtil.GetUnixTime(ServerDateTime.Now);
		SaveData.GetInstance().Save();

		OnClickInformation();
		existsAutoInformation = false;
	}

	/// <summary>
	/// Raises the activate event.
	/// </summary>
	public override void OnActivate()
	{
		base.OnActivate();

		FarmScene.Active();

		if (GetCurrentMode() != Mode.HOME)
		{
			return;
		}

		MessageBox[] messageBoxes = GetComponentsInChildren<MessageBox>();

		// A message box under this scene means a dialog is still up, so the scene stays in its
		// deactivated, blurred state.
		if (messageBoxes.Length > 0)
		{
			OnDeactivate();
			return;
		}

		SetActiveBlur(false);
		characterPanel.OnActivate();
		StartCoroutine(ActivateRoutine());
	}

	/// <summary>
	/// Activates the routine.
	/// </summary>
	/// <returns>The routine.</returns>
	private IEnumerator ActivateRoutine()
	{
		// Pending news opens a new screen over home, so the rest of the routine waits for the next
		// activation.
		if (isNeedOpenInfomation)
		{
			OpenInfomation();
			isNeedOpenInfomation = false;
			yield break;
		}

		if (isNeedUpdateInfo)
		{
			yield return StartCoroutine(GetHomeInfo());

			if (BaseSystem.GetException() != null)
			{
				HandlingException();
				yield break;
			}

			FarmScene.listSet();
		}

		SetTickerMessage();

		sceneScroller.SetEnabled(true);

		if (homeScenario.GetCanStart())
		{
			homeScenario.StartFirstExplanation(
				OnTutorialEnd,
				sceneScroller.GetCurrentView() == Mode.HOME
			);
		}

		CommonMenuScene.UpdateHomeButton();
		CommonMenuScene.UpdateShopButton();

		// The checker is rebuilt first so characters whose training ended while another screen was
		// open are included.
		if (shouldTrainingCheck)
		{
			trainingChecker.Setup();
			yield return trainingChecker.FinishTraining();

			if (BaseSystem.GetException() != null)
			{
				HandlingException();
				yield break;
			}

			// When more finished training remains, the next activation handles it, one character
			// at a time.
			shouldTrainingCheck = (trainingChecker.GetFinishedCount() > 0);
		}

		// After a login bonus or news screen closes, the next activation runs the training check
		// that OnShow held back.
		if (isOpenScene)
		{
			shouldTrainingCheck = true;
			isOpenScene = false;
		}
	}

	/// <summary>
	/// Sets the ticker message.
	/// </summary>
	private void SetTickerMessage()
	{
		TickerController.RemoveTickerMessage();

		// The two ticker ids passed look like ones to exclude: with a present and homework both
		// pending, nothing is excluded.
		if(isPresent && isHomework)
		{
			TickerController.SetTickerMessage(TickerMaster.SCREEN_HOME, 0, 0);
		}
		else if(isPresent)
		{
			TickerController.SetTickerMessage(TickerMaster.SCREEN_HOME, TickerMaster.HOME_HOMEWORK, 0);
		}
		else if(isHomework)
		{
			TickerController.SetTickerMessage(TickerMaster.SCREEN_HOME, TickerMaster.HOME_PRESENT, 0);
		}
		else if(sceneScroller.GetCurrentView() != Mode.FARM)
		{
			TickerController.SetTickerMessage(TickerMaster.SCREEN_HOME, TickerMaster.HOME_PRESENT, TickerMaster.HOME_HOMEWORK);
		}
	}

	/// <summary>
	/// Inactives this instance.
	/// </summary>
	public override IEnumerator InactiveEffect()
	{
		yield return base.InactiveEffect();

		yield return StartCoroutine(InActiveAnimation());
	}

	/// <summary>
	/// Raises the deactivate event.
	/// </summary>
	public override void OnDeactivate()
	{
		base.OnDeactivate();

		// Remembers automatic news that a login bonus screen pushed aside, so it opens when home
		// is active again.
		if (LoginBonusContext.ExistsNewBonus() && GetCurrentMode() == Mode.HOME && existsAutoInformation)
		{
			isNeedOpenInfomation = true;
		}

		sceneScroller.SetEnabled(false);

		// The screen is captured for blur only on the home view; the farm view is never blurred.
		if (GetCurrentMode() == Mode.HOME)
		{
			SetActiveBlur(true);
		}

		FarmScene.Deactive();
		CommonMenuScene.UpdateHomeButton();
	}

	/// <summary>
	/// Dispose this instance.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();

		sceneScroller.Dispose();
		bannerBoard.Dispose();
		bannerSprites.Clear();

		// The blur texture is created by a screen capture and is not an asset, so it must be
		// destroyed by hand.
		if (blurImage.texture != null)
		{
			Destroy(blurImage.texture);
		}

		if(loader != null)
		{
			loader.Dispose();
		}
		loader = null;
		instance = null;
	}

	/// <summary>
	/// Sets up view.
	/// </summary>
	private void Setup()
	{
		SetActiveBlur(false);
		SetupBanner();
		characterPanel.Setup();

		int step = UserData.GetPlayerData().step;

		// Players below step 29 get no banners; CheckInformationAutoOpen uses the same limit and
		// leaves the banner list empty.
		if(step < 29)
		{
			bannerBoard.gameObject.SetActive(false);
		}
		else
		{
			bannerBoard.gameObject.SetActive(true);
			bannerBoard.Setup(banners);
		}

		treasureCharacter.Setup(this, treasureButton);
		seagull.Setup();
		trainingChecker.Setup();

		sceneScroller.Setup();
		// The listener is added on every Setup; a second Setup on this scroller would call
		// OnScrollFinished twice.
		sceneScroller.onChange.AddListener(OnScrollFinished);
		sceneScroller.SetEnabled(true);
		// Set after Setup and the listener, so the view the caller chose with SetStartMode is
		// shown at once.
		sceneScroller.SetCurrentView(startMode);

		if (startMode == Mode.HOME && prevSceneName == Game.Constants.SCENE_RACE_MENU)
		{
			characterPanel.MoveInitPosition(true);
		}
		if (prevSceneName == Game.Constants.SCENE_HOMEWORK)
		{
			characterPanel.MoveInitPosition(false);
			SetActiveBg(true);
		}
	}

	/// <summary>
	/// Sets up.
	/// </summary>
	private void SetupBanner()
	{
		// チュートリアルでは利用しない
		if (homeScenario.GetCanStart())
		{
			return;
		}

		bannerSprites.Clear();

		foreach (NewsResponseData banner in banners)
		{
			string path = ServerSettings.GetStorageUrl(banner.banner_path);
			// Add throws if two banners share a path, so duplicate banner paths from the server
			// stop setup.
			bannerSprites.Add(path, loader.GetTexture(path));
		}
	}

	/// <summary>
	/// ホームと牧場が切り替わったタイミングで呼ばれる
	/// </summary>
	private void OnScrollFinished()
	{
		CommonMenuScene.UpdateHomeButton();

		Mode mode = sceneScroller.GetCurrentView();

		if (mode != Mode.HOME)
		{
			return;
		}

		homeScenario.Run(OnTutorialEnd);

		// チーム表示
		FarmScene.SetCharacterTeamPosition();
		characterPanel.MoveInitPosition(false);	//位置リセット 

		// Marks the return from the farm so later code treats it like coming back from the farm
		// scene.
		prevSceneName = Game.Constants.SCENE_FARM;

		shouldTrainingCheck = true;
		// Automatic news left unopened while on the farm is shown once the player returns home.
		isNeedOpenInfomation = existsAutoInformation;

		StartCoroutine(ActivateRoutine());
	}

	/// <summary>
	/// Gets the moving characters.
	/// </summary>
	/// <returns>The moving characters.</returns>
	public static List<MovingCharacter> GetMovingCharacters()
	{
		return instance.characterPanel.GetMovingCharcters();
	}

	/// <summary>
	/// Reloads the characters.
	/// </summary>
	public static IEnumerator ReloadCharacters()
	{
		yield return instance.characterPanel.ReloadCharacters();
	}

	/// <summary>
	/// Creates the character.
	/// </summary>
	/// <returns>The character.</returns>
	/// <param name="data">Data.</param>
	public static Character CreateCharacter(CharacterData data)
	{
		Character character = Utility.CreateGameObject<Character>(GetCharacterPrefab(data.GetAppearanceId()), null);
		character.info = data;
		return character;
	}

	/// <summary>
	/// Gets the name of the prev scene.
	/// </summary>
	/// <returns>The prev scene name.</returns>
	public static string GetPrevScene()
	{
		return instance.prevSceneName;
	}

	/// <summary>
	/// Gotoes the race menu.
	/// </summary>
	/// <returns>The race menu.</returns>
	private IEnumerator GotoRaceMenu()
	{
		FarmScene.SetEnabledSceneChange(false);

		using (var locker = new UiLocker())
		{
			// The UI stays locked while the characters slide off, so no second scene change can
			// start meanwhile.
			float time = characterPanel.MoveRightPosition();
			yield return new WaitForSeconds(time);

			ChangeScene(Game.Constants.SCENE_RACE_MENU, false, false);
		}
	}

	/// <summary>
	/// Gotoes the farm.
	/// </summary>
	/// <returns>The farm.</returns>
	private IEnumerator GotoFarm()
	{
		FarmScene.GetInstance().Init();

		// Snap(1) moves to the second page, the farm; the farm's OnShow waits until the snap ends.
		sceneScroller.Snap(1);

		while (sceneScroller.GetIsSnapping())
		{
			yield return null;
		}

		FarmScene.GetInstance().OnShow();
	}

	/// <summary>
	/// Raises the tutorial end event.
	/// </summary>
	private void OnTutorialEnd()
	{
		ChangeScene(Game.Constants.SCENE_ANNOUNCEMENT, false, false);
	}


	/// <summary>
	/// Checks the information auto open.
	/// </summary>
	/// <returns>The information auto open.</returns>
	private IEnumerator CheckInformationAutoOpen()
	{
		int step = UserData.GetPlayerData().step;
		if(step < 29)
		{
			yield break;
		}

		NewsConnection con = new NewsConnection();
		con.Connect(true);

		while(!con.isDone)
		{
			yield return null;
		}

		// 200以外のResponseはExceptionになるはずなのでここでは処理しない
		if(string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
		{
			NewsResponse response = con.GetResponse();

			for(int i = 0; i < response.news.Length; i++)
			{
				// News without a start time is not treated as new for the automatic open.
				DateTime? newsStart = ServerDateTime.ToDateTime(response.news[i].start_on);
				if(newsStart == null)
				{
					continue;
				}
				long unixTime = TimeUtil.GetUnixTime(newsStart.Value);

				// News counts as new when it started after the last automatic open, for example
				// start 1000 after last open 900.
				if(unixTime > SaveData.GetInstance().lastOpenHomeTime)
				{
					existsAutoInformation = true;
					break;
				}
			}

			SetBanner(response.news);
		}
	}

	/// <summary>
	/// Sets the banner.
	/// </summary>
	/// <param name="news">News.</param>
	private void SetBanner(NewsResponseData[] news)
	{
		DateTime serverNow = ServerDateTime.Now;

		banners.Clear();
		foreach (NewsResponseData newsResponse in news)
		{
			if(newsResponse.flg_show_home != "1")
			{
				continue;
			}

			DateTime? newsStart = ServerDateTime.ToDateTime(newsResponse.start_on);
			// A missing start or end date leaves that side open, so news with neither is always
			// shown while flagged.
			if(newsStart != null && newsStart > serverNow)
			{
				continue;
			}

			DateTime? newsEnd   = ServerDateTime.ToDateTime(newsResponse.end_on);
			if(newsEnd != null && newsEnd < serverNow)
			{
				continue;
			}

			banners.Add(newsResponse);
		}
	}

	/// <summary>
	/// Gets the banner sprite.
	/// </summary>
	/// <returns>The banner sprite.</returns>
	/// <param name="path">Path.</param>
	public Sprite GetBannerSprite(string path)
	{
		// Throws KeyNotFoundException for a path that SetupBanner did not load.
		return bannerSprites[path];
	}

	#region UI Event
	/// <summary>
	/// Raises the click farm event.
	/// </summary>
	public void OnClickFarm()
	{
		// チュートリアル中の場合は特別処理
		if (homeScenario.GetIsOnClickFarmScenario())
		{
			// In the tutorial the move is queued as a tutorial step instead of running at once.
			Tutorial.TutorialScreen.Instance.AddStep(() => StartCoroutine(GotoFarm()), true);
		}
		else
		{
			StartCoroutine(GotoFarm());
		}
	}

	/// <summary>
	/// Raises the click right event.
	/// </summary>
	public void OnClickRight()
	{
		Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);

		StartCoroutine(GotoFarm());
	}

	/// <summary>
	/// Raises the click shop event.
	/// </summary>
	public void OnClickShop()
	{
		ChangeScene(Game.Constants.SCENE_SHOP, false, false);
	}

	/// <summary>
	/// Raises the click gacha event.
	/// </summary>
	public void OnClickGacha()
	{
		ChangeScene(Game.Constants.SCENE_GACHA, false, false);
	}

	/// <summary>
	/// 
	/// Raises the click friend event.
	/// </summary>
	public void OnClickFriend()
	{

		ChangeScene(Game.Constants.SCENE_FRIEND, false, false);
	}

	/// <summary>
	/// Raises the click race event.
	/// </summary>
	public void OnClickRace()
	{
		StartCoroutine(GotoRaceMenu());
	}

	/// <summary>
	/// Raises the click information event.
	/// </summary>
	public void OnClickInformation()
	{
		OpenScene(Game.Constants.SCENE_INFORMATION, 2, false);
	}

	/// <summary>
	/// Raises the click present event.
	/// </summary>
	public void OnClickPresent()
	{
		OpenScene(Game.Constants.SCENE_PRESENT, 2, false);
		isNeedUpdateInfo = true;
	}

	/// <summary>
	/// Raises the click homework event.
	/// </summary>
	public void OnClickHomework()
	{
		OpenScene(Game.Constants.SCENE_HOMEWORK, 2, false);
		isNeedUpdateInfo = true;
	}

	/// <summary>
	/// Raises the click menu event.
	/// </summary>
	public void OnClickMenu()
	{
		OpenScene(Game.Constants.SCENE_MENU, 2, false);
	}

	/// <summary>
	/// Raises the treasure click event.
	/// </summary>
	public void OnClickTreasure()
	{
		treasureCharacter.OnClickTreasure();
	}
	#endregion

	/// <summary>
	/// Opens the item bonus dialog.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="name">Name.</param>
	/// <param name="num">Number.</param>
	/// <param name="onClose">On close.</param>
	public void OpenItemBonusDialog(int id, string name, int num, System.Action<int> onClose)
	{
		// ダイアログ表示中はスクロールさせない
		sceneScroller.SetEnabled(false);

		// Re-enabling the scroll is added to the caller's callback, so it runs whatever button
		// closes the dialog.
		onClose += (o) =>
		{
			sceneScroller.SetEnabled(true);
		};

		string message = name + "\u3000ｘ" + StringUtil.ToWide(num.ToString());
		Sprite sprite = AssetData.GetItemIcon(id);
		bonusDialog.Open(false, sprite, message, onClose);
	}

	/// <summary>
	/// Opens the character bonus dialog.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="name">Name.</param>
	/// <param name="onClose">On close.</param>
	public void OpenCharacterBonusDialog(int id, string name, System.Action<int> onClose)
	{
		// ダイアログ表示中はスクロールさせない
		sceneScroller.SetEnabled(false);

		onClose += (o) =>
		{
			sceneScroller.SetEnabled(true);
		};

		Sprite sprite = AssetData.GetCharacterIcon(id);
		bonusDialog.Open(true, sprite, name, onClose);
	}

	/// <summary>
	/// Opens the play movie confirm dialog.
	/// </summary>
	/// <param name="onClose">On close.</param>
	public void OpenPlayMovieConfirmDialog(System.Action<int> onClose)
	{
		moviePlayDialog.Open(movieRewardNum, onClose);
	}

	#region HomeAnimation

	protected void InitAnimation()
	{
		// The time is read from a controller on this object, but the one that plays is searched in
		// children too, including inactive ones.
		HomeAnimationController control = GetComponent<HomeAnimationController>();
		if (control != null)
		{
			inactiveHomeAnimTime = control.GetInactiveTime();
		}

		RefreshHomeAnimation();
	}

	protected void RefreshHomeAnimation()
	{
		homeAnim = GetComponentInChildren<HomeAnimationController>(true);
	}

	protected void ActiveAnimation()
	{
		StartCoroutine(homeAnim.Active());
	}

	protected IEnumerator InActiveAnimation()
	{
		StartCoroutine(homeAnim.Inactive());
		// Waits the full exit time even when the controller skips its animation.
		yield return new WaitForSeconds(inactiveHomeAnimTime);
	}

	#endregion

	/// <summary>
	/// ぼかし画面の表示を切り替える
	/// </summary>
	public void SetActiveBlur (bool b) {
		// Returning early when nothing changes stops the same frame from being captured again and
		// the old texture from leaking.
		if (b == blurScreen.activeSelf)
		{
			return;
		}

		if (b) {
			if (blurImage.texture != null)
			{
				// The previous capture is freed before the new one replaces it.
				Destroy(blurImage.texture);
			}

			blurImage.texture = Game.Util.ScreenUtil.CaptureScreen(blur, GetBlurCamera());
		}

		// The live background is hidden while the blurred copy is shown, and shown again when the
		// blur is removed.
		SetActiveBg(!b);
		blurScreen.SetActive(b);
	}

	public static Camera GetBlurCamera()
	{
		if (instance.blurCamera == null)
		{
			instance.blurCamera = instance.blur.GetComponent<Camera>();
		}

		return instance.blurCamera;
	}

	/// <summary>
	/// 背景のBGを設定する
	/// </summary>
	/// <param name="b">If set to <c>true</c> b.</param>
	public void SetActiveBg(bool b)
	{
		bgCanvas.gameObject.SetActive(b);
		fgView.SetActive(b);
	}

	/// <summary>
	/// 背景設定を行う
	/// </summary>
	private void SetBg()
	{
		//背景
		GameObject bg = CommonScene.GetInstance().GetHomeBgPrefab();

		GameObject obj = Utility.CreateGameObject(bg, bgParent);
		// Setup later calls this, so the background prefab must contain a TreasureCharacter.
		treasureCharacter = obj.GetComponentInChildren<TreasureCharacter>();			//お宝

	}
}
