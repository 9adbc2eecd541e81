/*
 * Drives a header showing the player name, stamina ("activity") with its recovery timer, coin and
 * diamond counters, and a rank number with an experience bar, all read from
 * UserData.GetPlayerData. Each frame, Update advances stamina locally from activityRemainingTime,
 * decides whether the add-stamina button is usable in the active scene and picks the rank
 * animation. The view fields hold the displayed values, so the count-up coroutines can animate
 * from them to the stored values. Adding stamina runs a confirm dialog, a local diamond check, a
 * server connection and a result dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Game.Core.Net;

public class CommonHeader : MonoBehaviour {
	[SerializeField] private YesNoDialog recoveryConfirm;
	[SerializeField] private YesNoDialog diamondShortage;
	[SerializeField] private MessageBox recoveryMessage;
	[SerializeField] private MessageBox recoveryNotDialog;
	[SerializeField] private Text useDiamondText;
	[SerializeField] private Text nameText;
	[SerializeField] private Image expBar;
	[SerializeField] private Button expInfo;
	[SerializeField] private Text expInfoText;
	[SerializeField] private Text activityNumText;

	[SerializeField] private RectTransform activityTransform;
	[SerializeField] private GameObject activityInfo;
	[SerializeField] private Text activityTime;
	[SerializeField] private Text activityNotDecreasingTime;

	[SerializeField] private GameObject activityFrame;
	[SerializeField] private GameObject activityNotDecreasingInfo;
    [SerializeField] private GameObject activityMask;

	[SerializeField] private Button addActivityButton;
	[SerializeField] private Button addCoinButton;
	[SerializeField] private Button addDiamondButton;

	[SerializeField] private GameObject activityButtonFocus;
	[SerializeField] private GameObject coinButtonFocus;
	[SerializeField] private GameObject diamondButtonFocus;

	[SerializeField] private GameObject dialogs;

	[SerializeField] private Animator noticeCallFriendAnimator;
	[SerializeField] private Animator noticeCallFriendRaceAnimator;

	[SerializeField] private NumericalValueView coinNum;
	[SerializeField] private NumericalValueView stoneNum;

	[SerializeField] private UnityEngine.UI.Image[] rankNum = new UnityEngine.UI.Image[2];
	[SerializeField] private Sprite[] rankSprites = new Sprite[10];

	[SerializeField] private CommonMenu.ActivityEgg[] activityEgg = new CommonMenu.ActivityEgg[5];
	[SerializeField] private GameObject inActivityFrame;
	[SerializeField] private UnityEngine.UI.Image[] inActivityImage = new UnityEngine.UI.Image[5];
	[SerializeField] private Image noConsumption;
	[SerializeField] private Text noticeCallText;
	[SerializeField] private Text noticeFriendRaceCallText;
	[SerializeField] private Animator headerRankAnime;

	/// <summary>
	/// While true, SetupActivity shows inActivityFrame with its egg images and the noConsumption
	/// image, and UpdateActivity keeps the add-stamina button disabled.
	/// </summary>
	private bool mbInActibityFlame;
	public bool inActibityFlame
	{
		get { return mbInActibityFlame; }
		set { mbInActibityFlame = value; }
	}
	/// <summary>
	/// Upper bound for the displayed diamond count; InitValues and the diamond count-up clamp to
	/// it.
	/// </summary>
	private long diaMaxNum = 999999999;
	private static readonly float COUNT_UP_WAIT = 0.6f;
	private static readonly float COUNT_UP_TIME = 0.5f;
	private string senderRoomId;
	private int raceType;

	private int activityMax;
	private float activityInterval;

	void Start ()
	{
		Init ();
	}

	void Update ()
	{
		UpdateActivity ();
		UpdateHeaderRank ();
	}

	/// <summary>
	/// Also reached from OnHide, so hiding the header rereads the settings, clears the button focus
	/// and resets the rank and exp bar to the stored values.
	/// </summary>
	private void Init()
	{
		activityMax = SettingMaster.Get<int>( "stamina_max" );
		activityInterval = SettingMaster.Get<float>( "stamina_interval" );
		InitButtonFocus ();

		int useDiamondCount = SettingMaster.Get<int>("stamina_heal_use_diamond");
		useDiamondText.text = "消費ぴよダイヤ:      " + useDiamondCount;


		
		InitExp();
	}
	
	//============================
	//最新情報Noticeのアニメーション
	private void UpdateHeaderRank()
	{
		PlayerData earnData = UserData.GetPlayerData();

		// Skipped while RankPressedAnim runs, so its ButtonPressed clip is not replaced by the
		// state animations.
		if (isPressed)
		{ //if pressed. Do not update.
            return;
		}
        
		// A non-zero viewCompCollection selects Header_rank_active, otherwise Header_rank_stop;
		// Play is skipped while the layer-0 transition info carries the target name.
		if (earnData.viewCompCollection != 0)
		{
            if(!headerRankAnime.GetAnimatorTransitionInfo(0).IsName("Header_rank_active"))
                headerRankAnime.Play("Header_rank_active");
		}
		else
        {
            if(!headerRankAnime.GetAnimatorTransitionInfo(0).IsName("Header_rank_stop"))
                headerRankAnime.Play("Header_rank_stop");
		}
	}

	private bool isPressed;
	public IEnumerator RankPressedAnim()
	{
		isPressed = true;

		// play press anim
		headerRankAnime.Play("ButtonPressed");

		// wait anim length
		float waitTime = Base.Util.AnimationUtil.GetAnimationLength(headerRankAnime.runtimeAnimatorController, "ButtonPressed");
		yield return new WaitForSeconds(waitTime);

		isPressed = false;
	}

	public void OnHide()
	{
		Init ();
	}
	
	public void Setup()
	{
		InitValues ();
		UpdateValues ();
		InitButtonFocus ();
	}

	private void SetupRank(int rank)
	{
		// Always two digits with a leading zero: rank 7 shows 0 and 7, and rank 37 shows 3 and 7.
		rankNum [0].sprite = rankSprites [(rank / 10) % 10];
		rankNum [1].sprite = rankSprites [(rank) % 10];
	}
	
	/// <summary>
	/// Displayed values, which lag the stored values until a count-up catches them up; viewRankExp
	/// is assigned only at the end of CountUpExpAnimation.
	/// </summary>
	private int viewExp;
	private int viewRankExp;
	private int viewRank;
	private long viewCoin;
	private long viewDiamond;

	private bool isEnabled;

	private void InitValues()
	{
		PlayerData playerData = UserData.GetPlayerData();

		long diamond = playerData.diamond;
		if ( diamond >= diaMaxNum ) {
			diamond = diaMaxNum;
		}


		this.viewCoin = playerData.coin;
		this.viewDiamond = diamond;
		this.viewExp = playerData.exp;
		this.viewRank = playerData.rank;
	}

	public void UpdateValues()
	{
		PlayerData playerData = UserData.GetPlayerData();

		nameText.text = playerData.name;

		// スタミナ
		SetupActivity(playerData.activity);

		UpdateCountUpValues ();
		
	}

	private void UpdateCountUpValues()
	{
		PlayerData playerData = UserData.GetPlayerData();

		// Only decreases are applied here; an increase stays pending so the coin or diamond
		// count-up can animate it later.
		if (this.viewCoin > playerData.coin)
        {
			this.viewCoin = playerData.coin;
        }

		if (this.viewDiamond > playerData.diamond)
        {
			this.viewDiamond = playerData.diamond;
        }

		coinNum.SetValue(this.viewCoin, true);
		stoneNum.SetValue(this.viewDiamond, true);
	}

	/// <summary>
	/// isEnabled is read back by UpdateActivity in the information scene. Because UpdateActivity
	/// rewrites addActivityButton.interactable every frame, b lasts for that button only through
	/// isEnabled.
	/// </summary>
	public void SetEnabledHeaderButton(bool b)
	{
		isEnabled = b;

		addActivityButton.interactable = b;
		addCoinButton.interactable = b;
		addDiamondButton.interactable = b;
	}

	public void SetEnabledShopButton(bool b)
	{
		addCoinButton.interactable = b;
		addDiamondButton.interactable = b;
	}

	public void SetEnabledShopButton(ShopScene.Mode mode)
	{
		// The button for the shop mode already open is disabled: DEPART disables the coin button
		// and DIAMOND the diamond button.
		addCoinButton.interactable = (mode != ShopScene.Mode.DEPART);
		addDiamondButton.interactable = (mode != ShopScene.Mode.DIAMOND);
	}

	public void SetFocusActivityButton(bool b)
	{
		activityButtonFocus.SetActive (b);
	}

	public void SetFocusCoinButton(bool b)
	{
		coinButtonFocus.SetActive (b);
	}

	public void SetFocusDiamondButton(bool b)
	{
		diamondButtonFocus.SetActive (b);
	}

	public void InitButtonFocus()
	{
		activityButtonFocus.SetActive (false);
		coinButtonFocus.SetActive (false);
		diamondButtonFocus.SetActive (false);
	}

	public void PlayCountUpExpAnimation()
	{
		StartCoroutine (CountUpExpAnimation ());
	}

	public void PlayCountUpCoinAnimation()
	{
		StartCoroutine (CountUpCoinAnimation ());
	}

	public void PlayCountUpDiamondAnimation()
	{
		StartCoroutine (CountUpDiamondAnimation ());
	}

	/// <summary>
	/// Public so a caller can yield on it. The difference is taken before the COUNT_UP_WAIT pause,
	/// so data changing during the pause appears only at the final snap.
	/// </summary>
	public IEnumerator CountUpExpAnimation()
	{
		expInfo.gameObject.SetActive (true);

		PlayerData playerData = UserData.GetPlayerData();
		int diff = playerData.exp - this.viewExp;

		yield return new WaitForSeconds(COUNT_UP_WAIT);

		float startTime = Time.timeSinceLevelLoad;
		float elapsed = 0f;
		int startExp = this.viewExp;
		while (elapsed < COUNT_UP_TIME)
		{
			// Linear over COUNT_UP_TIME: going from 100 to 200 exp, at 0.25 s elapsed the bar
			// shows 100 + (int)(100 * 0.25 / 0.5) = 150. elapsed is updated after drawing, so the
			// first frame shows the start value.
			this.viewExp = startExp + (int)(diff * elapsed / COUNT_UP_TIME);
			SetupExp ();
			elapsed = Time.timeSinceLevelLoad - startTime;
			yield return null;
		}

		// The loop stops before elapsed reaches COUNT_UP_TIME, so the exact values are written
		// here; viewRankExp becomes the current rank's start for later SetupExp calls.
		this.viewExp = playerData.exp;
		this.viewRank = playerData.rank;
		this.viewRankExp = playerData.currentRankExp;
		SetupExp ();

		yield return new WaitForSeconds(1f);
		expInfo.gameObject.SetActive (false);
	}

	private IEnumerator CountUpCoinAnimation()
	{
		PlayerData playerData = UserData.GetPlayerData();
		long diff = playerData.coin - this.viewCoin;

		yield return new WaitForSeconds(COUNT_UP_WAIT);

		float startTime = Time.timeSinceLevelLoad;
		float elapsed = 0f;
		long startCoin = this.viewCoin;
		while (elapsed < COUNT_UP_TIME)
		{
			coinNum.SetValue(startCoin + (int)(diff * elapsed / COUNT_UP_TIME), true);
			elapsed = Time.timeSinceLevelLoad - startTime;
			yield return null;
		}

		this.viewCoin = playerData.coin;
		coinNum.SetValue(this.viewCoin, true);
	}

	private IEnumerator CountUpDiamondAnimation()
	{
		PlayerData playerData = UserData.GetPlayerData();
		// The difference is capped so the count stops at diaMaxNum: showing 999999990 with
		// 1000000050 stored gives maxDiff 9 and diff 9, so the count ends at 999999999.
		long maxDiff = diaMaxNum - this.viewDiamond;
		long diamond = playerData.diamond;
		long diff = diamond - this.viewDiamond;
		if (diff >= maxDiff) {
			diff = maxDiff;
		}

		yield return new WaitForSeconds(COUNT_UP_WAIT);

		float startTime = Time.timeSinceLevelLoad;
		float elapsed = 0f;
		long startDiamond = this.viewDiamond;
		while (elapsed < COUNT_UP_TIME)
		{
			stoneNum.SetValue(startDiamond + (int)(diff * elapsed / COUNT_UP_TIME), true);
			elapsed = Time.timeSinceLevelLoad - startTime;
			yield return null;
		}

		if (playerData.diamond >= diaMaxNum) {
			this.viewDiamond = diaMaxNum;
		}
		else {
			this.viewDiamond = playerData.diamond;
		}
		stoneNum.SetValue(this.viewDiamond, true);
	}

	private void SetupExp()
	{
		int exp;
		int max;
		PlayerData playerData = UserData.GetPlayerData();

		// Below currentRankExp, the count-up is still inside the previous rank, so the bar spans
		// viewRankExp to currentRankExp and the old rank stays shown. Past it, the bar spans the
		// current rank and the rank switches. With viewRankExp 0, currentRankExp 100 and
		// nextRankExp 250, viewExp 80 gives 80/100 and viewExp 130 gives 30/150.
		if (this.viewExp < playerData.currentRankExp) {
			exp = this.viewExp - this.viewRankExp;
			max = playerData.currentRankExp - this.viewRankExp;
		}
		else {
			this.viewRank = playerData.rank;
			exp = this.viewExp - playerData.currentRankExp;
			max = playerData.nextRankExp - playerData.currentRankExp;
		}

		SetupRank (this.viewRank);
		SetExpInfo (exp, max);
	}

	private void InitExp()
	{
		PlayerData playerData = UserData.GetPlayerData();

		int exp = playerData.exp - playerData.currentRankExp;
		int max = playerData.nextRankExp - playerData.currentRankExp;

		SetupRank (playerData.rank);
		SetExpInfo (exp, max);

		this.viewExp = playerData.exp;
		this.viewRank = playerData.rank;
	}

	private void SetExpInfo(int exp, int max)
	{
		// rest never goes negative, and a non-positive max gives an empty bar instead of a
		// division by zero; exp 30 of max 150 gives fill 0.2 and 120 remaining.
		int rest = Mathf.Max(0, max - exp);
		expBar.fillAmount = (max > 0) ? (float)exp / max : 0f;
		expInfoText.text = "ランクアップまで\nあと <color=\"red\">" + rest + "</color>";
	}

	public void OnClickExpBar()
	{
		OpenExpInfo ();
	}

	private IEnumerator OpenExpInfoRoutine()
	{
		yield return new WaitForSeconds(5f);
		expInfo.gameObject.SetActive (false);
	}

	public void OnClickExpInfo()
	{
		expInfo.gameObject.SetActive (false);
	}

	private void OpenExpInfo()
	{
		// Stops every coroutine on this component, including an earlier hide timer, so the
		// 5-second timer starts over.
		StopAllCoroutines ();
		expInfo.gameObject.SetActive (true);
		StartCoroutine (OpenExpInfoRoutine ());
	}

	private void SetupActivity(int activity)
	{
		PlayerData playerData = UserData.GetPlayerData();
		DateTime now = ServerDateTime.Now;

		// The number is written only outside the no-decrease period, meaning no tutorial end time
		// or the period is over; during the period UpdateActivity shows ∞ instead. Values above
		// activityMax are coloured.
		if (string.IsNullOrEmpty(playerData.endTutrialTime) || now >= playerData.activityNotDecreasingTime)
		{
			if (activity > activityMax)
			{
				string overColor = "#04E7E5";
				string activityStr = string.Format("<color={0}>{1}</color>", overColor, activity);
				activityNumText.text = activityStr + " / " + activityMax;
			}
			else
			{
				activityNumText.text = activity + " / " + activityMax;
			}
		}

		for (int i = 0; i < activityEgg.Length; i++)
		{
			activityEgg[i].SetActive(activity > i);
		}

		if (mbInActibityFlame)
		{
			inActivityFrame.SetActive(true);
			for (int i = 0; i < inActivityImage.Length; i++)
			{
				inActivityImage[i].gameObject.SetActive(activity > i);
			}
			noConsumption.gameObject.SetActive(true);
		}
		else
		{
			inActivityFrame.SetActive(false);
			for (int i = 0; i < inActivityImage.Length; i++)
			{
				inActivityImage[i].gameObject.SetActive(false);
			}
			noConsumption.gameObject.SetActive(false);
		}
	}

	private void UpdateActivity()
	{
		PlayerData playerData = UserData.GetPlayerData();
		DateTime now = ServerDateTime.Now;

		// During the no-decrease period the countdown uses TotalHours, so 26 h 5 min shows
		// 26:05:00. activityMask marks that this display is up, so the else branch restores the
		// number once when the period ends.
		if (!string.IsNullOrEmpty(playerData.endTutrialTime) && now < playerData.activityNotDecreasingTime)
		{
			activityNumText.text = "∞";
			TimeSpan remaining = playerData.activityNotDecreasingTime - now;
			activityNotDecreasingTime.text = string.Format("{0:00}:{1:00}:{2:00}", (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
			activityNotDecreasingInfo.SetActive(true);
			activityMask.SetActive(true);
		}
		else if (activityMask.activeSelf)
		{
			SetupActivity(playerData.activity);
			activityNotDecreasingInfo.SetActive(false);
			activityMask.SetActive(false);
		}

		// Local recovery adds one point per frame: with an interval of 300 and
		// activityRemainingTime 10:00:00, at 10:00:01 activity rises by one and the next point is
		// due at 10:05:00. If several intervals have passed, later frames add the rest one at a
		// time up to activityMax.
		if (playerData.activity < activityMax && now >= playerData.activityRemainingTime)
		{
			playerData.activity++;
			playerData.activityRemainingTime += TimeSpan.FromSeconds(activityInterval);
			SetupActivity(playerData.activity);
		}

		bool isRecovering = playerData.activity < activityMax && now < playerData.activityRemainingTime;
		if (isRecovering)
		{
			TimeSpan remaining = playerData.activityRemainingTime - now;
			activityTime.text = string.Format("{0:00}:{1:00}", remaining.Minutes, remaining.Seconds);
		}
		activityInfo.SetActive(isRecovering);

		// The baseline is enabled below activityMax. Any MessageBox under dialogs then disables
		// the button, and the first matching scene branch below may override it.
		addActivityButton.interactable = playerData.activity < activityMax;

		MessageBox[] openDialogs = dialogs.GetComponentsInChildren<MessageBox>();
		if (openDialogs.Length > 0)
		{
			addActivityButton.interactable = false;
		}

		string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		if (mbInActibityFlame)
		{
			addActivityButton.interactable = false;
		}
		else if (sceneName.Contains(Game.Constants.SCENE_INFORMATION))
		{
			if (playerData.activity < activityMax)
			{
				addActivityButton.interactable = isEnabled;
			}
		}
		else if (sceneName.Contains(Game.Constants.SCENE_INFORMATION_WEB_VIEW))
		{
			addActivityButton.interactable = false;
		}
		else if (sceneName == Game.Constants.SCENE_GACHA)
		{
			if (addActivityButton.interactable)
			{
				addActivityButton.interactable = !GachaScene.IsDrawConnect();
			}
		}
		else if (sceneName == Game.Constants.SCENE_PROFILE)
		{
			if (addActivityButton.interactable && ProfileScene.getInstance() != null)
			{
				addActivityButton.interactable = !ProfileScene.getInstance().isGetCollection();
			}
		}
		else if (sceneName == Game.Constants.SCENE_SHOP)
		{
			if (ShopScene.GetIsOpenSetBirthdayDialogs())
			{
				addActivityButton.interactable = false;
			}
		}
		else if (sceneName == Game.Constants.SCENE_FRIEND_RACE_MENU)
		{
			addActivityButton.interactable = false;
		}
		else if (sceneName == Game.Constants.SCENE_ARENA)
		{
			addActivityButton.interactable = false;
		}
		else if (sceneName == Game.Constants.SCENE_HOME && FarmScene.GetInstance() != null && FarmScene.GetInstance().IsOpenStatusUpDialog())
		{
			addActivityButton.interactable = false;
		}
	}

	public void OnClickAddActivity()
	{
		recoveryConfirm.Open((int result) => {
			if (result == 1) {
				RecoveryActivity();
			}
		});
	}

	private void RecoveryActivity()
	{
		// This is only a local check; the server can still answer "shortage diamond", which
		// AddStamina routes back to the same shortage dialog.
		if (UserData.GetPlayerData().diamond > 0) {
			StartCoroutine (AddStamina ());
		}
		else {
			OpenShortageDiamondDialog ();
		}
	}

	private void OpenShortageDiamondDialog()
	{
		diamondShortage.Open((int result) => {
			if (result == 1) {
				// When a profile scene exists and the shop is already on the scene stack with its
				// birthday dialogs open, the profile scene goes back instead of opening the shop
				// again.
				if (ProfileScene.getInstance() != null
					&& ShopScene.GetInstance() != null
					&& SceneController.GetStackIndex(Game.Constants.SCENE_SHOP) >= 0
					&& ShopScene.GetIsOpenSetBirthdayDialogs()) {
					ProfileScene.getInstance().GoBackScene(false);
					return;
				}
				CommonMenuScene.GotoShop(ShopScene.Mode.DIAMOND);
			}
		});
	}

	private IEnumerator AddStamina()
	{
		MemberAddStaminaConnection connection = new MemberAddStaminaConnection();
		connection.Connect(true);
		while (!connection.isDone) {
			yield return null;
		}

		// An error of "max stamina" opens recoveryNotDialog and an empty error means success, with
		// an analytics event and recoveryMessage. "shortage diamond" reopens the shortage dialog,
		// and anything else goes to BaseSystem.HandlingException.
		if (connection.error == "max stamina") {
			recoveryNotDialog.Open(null);
		}
		else if (string.IsNullOrEmpty(connection.error)) {
			StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.STAMINA, "1", 20));
			recoveryMessage.Open(null);
		}
		else if (connection.error == "shortage diamond") {
			OpenShortageDiamondDialog ();
		}
		else {
			BaseSystem.HandlingException();
		}
	}

	public void UpdateCoin()
	{
		coinNum.SetValue(UserData.GetPlayerData().coin, true);
	}

	private void SetActiveActivityEnabled(bool flag)
	{
		activityTransform.localScale = flag ? Vector3.one : Vector3.zero;
	}

	public void NoticeCallFriend(string senderName, string senderRoomId, int raceType)
	{
		// raceType 0 is the doubles arena and 1 the friend race; other values keep the previous
		// text but still play the notice and are stored for OnClickArenaNotice.
		if (raceType == 0) {
			noticeCallText.text = string.Format("ダブルスアリーナで{0}に招待されたよ！", senderName);
		}
		else if (raceType == 1) {
			noticeCallText.text = string.Format("フレンド対戦で{0}に招待されたよ！", senderName);
		}
		noticeCallFriendAnimator.Play("NoticeCallFriend");

		this.senderRoomId = senderRoomId;
		this.raceType = raceType;
	}

	public void OnClickArenaNotice()
	{
		if (raceType == 0) {
			bool isArenaScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Game.Constants.SCENE_ARENA;
			// The room id string is converted with StringUtil.ToInt and stored in ArenaData before
			// either path; inside the arena scene DirectJoinRoom runs in place, and elsewhere the
			// Arena scene is loaded.
			ArenaData.GetInstance().directRoomId = Base.Util.StringUtil.ToInt(senderRoomId);
			if (isArenaScene) {
				ArenaScene.GetInstance().DirectJoinRoom();
			}
			else {
				SceneController.ChangeScene("Arena", false, false, 1);
			}
		}
		else if (raceType == 1) {
			bool isFriendRaceScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == Game.Constants.SCENE_FRIEND_RACE_MENU;
			FriendRaceMenu.DirectJump.getInstance().roomId = Base.Util.StringUtil.ToInt(senderRoomId);
			// Both branches make the same scene change, so the friend race menu is loaded whether
			// or not it is already active.
			if (isFriendRaceScene) {
				SceneController.ChangeScene(Game.Constants.SCENE_FRIEND_RACE_MENU, false, false, 1);
			}
			else {
				SceneController.ChangeScene(Game.Constants.SCENE_FRIEND_RACE_MENU, false, false, 1);
			}
		}
	}
}
