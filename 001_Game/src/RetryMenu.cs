/*
 * Drives the retry screen shown after a race. LoadAssets resets the screen and reads the stamina
 * cost. LoadCharacter queues the team's character models once. ShowRetry then stores a callback
 * and fills in the stamina or diamond cost, the item count, the leader icon, the gauges and the
 * spawned models. Yes runs a chain of checks: event periods, team level cap, then stamina or
 * diamond recovery. It ends in a quest or event start request, whose success updates race data and
 * invokes the stored callback. No, escape and some server errors clear the screen and return to
 * the quest or event menu, depending on the race data.
 */
using System.Collections;
using Game.Util;
using System;
using Farm;
using System.Collections.Generic;
using Game.Core.Data;
using Game.Core.Net;
using Base.Util;
using Base.Ui;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Assumes LoadAssets and LoadCharacter have run before ShowRetry, which reads needActivity and
/// instantiates models from the loader.
/// </summary>
public class RetryMenu : BaseGameScene, IEscapeHandler {
	/// <summary>
	/// Written by every constructor call and returned by GetInstance, so it refers to the most
	/// recently constructed menu.
	/// </summary>
	private static RetryMenu instance = null;

	[SerializeField]
	private GameObject mainCamera;
	[SerializeField]
	private GameObject[] mainCanvases;
	[SerializeField]
	private GameObject activityInfo;
	[SerializeField]
	private GameObject diamondInfo;
	[SerializeField]
	private Text needActivityText;//スタミナのテキスト
	[SerializeField]
	private Text needDiamondText;//ダイヤのテキスト
	[SerializeField]
	private Text nowDiamondCount;//所有ダイヤのテキスト
	[SerializeField]
	private Transform[] charaCreateRoots = new Transform[3];
	[SerializeField]
	private CharacterExpGauge[] expGauges = new CharacterExpGauge[3];
	[SerializeField]
	private TrainingTimer[] trainingTimer = new TrainingTimer[3];
	[SerializeField]
	private Image[] attrImages = new Image[3];
	[SerializeField]
	private Image[] weightImages = new Image[3];
	[SerializeField]
	private Image[] activityImages = new Image[5];
	/// <summary>
	/// Indexed by character attribute minus one in ShowRetry, so attribute 1 uses element 0.
	/// </summary>
	[SerializeField]
	private Sprite[] attrSprites = new Sprite[6];
	/// <summary>
	/// Indexed by weight type minus one, the same way as attrSprites.
	/// </summary>
	[SerializeField]
	private Sprite[] weightSprites = new Sprite[4];
	[SerializeField]
	private Button[] buttons = new Button[2];
	[SerializeField]
	private Image xImage;
	[SerializeField]
	private Image[] itemCountNumbers = new Image[3];
	[SerializeField]
	private Image itemCountTextImage;
	[SerializeField]
	private Image itemImage;
	[SerializeField]
	private List<Sprite> itemSprites;
	[SerializeField]
	private Sprite itemNothingSprite;
	/// <summary>
	/// Digit sprites for 0 to 9, picked by SetNumber from each decimal digit.
	/// </summary>
	[SerializeField]
	private Sprite[] itemCountSprites = new Sprite[10];
	[SerializeField]
	private GameObject shortageDialog;//ダイヤ不足ダイアログ
	[SerializeField]
	private GameObject endPeriodDialog;//イベント終了ダイアログ
	[SerializeField]
	private GameObject endItemDialog;//イベントアイテム終了ダイアログ
	[SerializeField]
	private YesNoDialog expLevelMaxDialog;
	[SerializeField]
	private GameObject[] leaderIcons = new GameObject[3];
	[SerializeField]
	private GameObject RecoveryNotDialog;
	[SerializeField]
	private ButtonAnimationController frame;
	[SerializeField]
	private ButtonAnimationController yesButton;
	[SerializeField]
	private ButtonAnimationController noButton;
	/// <summary>
	/// Set by the first LoadCharacterCoroutine run; later LoadCharacter calls exit at once, so
	/// models are requested only once per menu instance.
	/// </summary>
	private bool firstLoad = false;
	private AssetLoader loader = new AssetLoader();
	/// <summary>
	/// Character ids already requested from the loader, used to skip repeat requests.
	/// </summary>
	private List<int> addedIds = new List<int>();
	/// <summary>
	/// Supplied by ShowRetry and invoked after a successful quest or event start.
	/// </summary>
	private Action onClickYesButton;
	private List<GameObject> characterObjects = new List<GameObject>();
	/// <summary>
	/// True when current stamina covers the cost. It makes Yes start the race directly instead of
	/// first buying stamina through AddStamina, and it selects which counters RetryCoroutine
	/// refreshes.
	/// </summary>
	private bool showActivityInfo = false;
	/// <summary>
	/// Placeholder until LoadAssets copies the race's stamina cost.
	/// </summary>
	private int needActivity = 1;
	/// <summary>
	/// Read from the setting master each time ShowRetry runs.
	/// </summary>
	private int needDiamond = 0;

	[SerializeField]
	private Text itemName;
	[SerializeField]
	private Image itemNameFukidashi;
	public RetryMenu() {
		instance = this;
	}

	/// <summary>
	/// Turns the item count digits, label and "x" back on, because ShowRetry hides them when the
	/// team has no item. Hides the camera, canvases and dialogs until ShowRetry.
	/// </summary>
	public override IEnumerator LoadAssets() {
		yield return base.LoadAssets();

		addedIds.Clear();
		for (int i = 0; i < itemCountNumbers.Length; i++){
			itemCountNumbers[i].gameObject.SetActive(true);
		}
		itemCountTextImage.gameObject.SetActive(true);
		xImage.gameObject.SetActive(true);
		mainCamera.SetActive(false);
		for (int i = 0; i < mainCanvases.Length; ++ i) {
			mainCanvases[i].SetActive(false);
		}
		shortageDialog.SetActive(false);
		endPeriodDialog.SetActive(false);
		needActivity = UserData.GetRaceData().stamina;

	}
	/// <summary>
	/// Reads exactly the first three characters, so the list needs at least three entries.
	/// </summary>
	public IEnumerator LoadCharacter(List<Character> characters){
		if (firstLoad) {
			yield break;
		}
		int[] ids = new int[3];
		for (int i = 0; i < 3; i ++) {
			ids[i] = characters[i].info.characterId;
		}
		yield return LoadCharacterCoroutine (ids);
	}
	/// <summary>
	/// Queues only ids not yet requested, then runs a single loader pass for the whole batch.
	/// </summary>
	IEnumerator LoadCharacterCoroutine(int[] charaIds){
		for (int i = 0; i < charaIds.Length; ++ i) {
			if (!this.addedIds.Contains (charaIds [i])) {
				this.loader.AddUiCharacterRequest (charaIds [i]);
			}
			// Recorded even when already present; Contains still matches, so no second request is
			// made.
			this.addedIds.Add (charaIds [i]);
		}
		firstLoad = true;
		yield return StartCoroutine (loader.Load ());
	}
	public static RetryMenu GetInstance() {
		return instance;
	}
	public void OnClickYesButton() {
		// Event races check event time limits first; plain quests go straight to the level cap
		// check.
		if (UserData.GetRaceData().eventType != RaceData.EventType.NONE) {//イベント
			CheckEventTime();
		} else {//クエスト
			CheckExpLevelMax();
		}
	}

	/// <summary>
	/// Tests whether the whole event has ended before the event-item period. Either case shows its
	/// dialog and stops the Yes flow there.
	/// </summary>
	void CheckEventTime(){
		RaceData raceData = UserData.GetRaceData();
		DateTime now = ServerDateTime.Now;
		if (raceData.eventEndTime < now) {//イベント期間中かどうか
			endPeriodDialog.SetActive(true);
		} else if (raceData.eventKeyEndTime < now) {//イベントアイテム期間中かどうか
			endItemDialog.SetActive(true);
		} else {
			CheckExpLevelMax();
		}
	}

	/// <summary>
	/// When the selected team is at level cap, a dialog asks first: answer 1 continues, any other
	/// answer behaves like No. For events, the time limits are checked again after this point,
	/// including when no dialog appears.
	/// </summary>
	void CheckExpLevelMax(){
		if (PlayerData.CheckSelectTeamLvMax()) {
			expLevelMaxDialog.Open ((n) => {
				if(n == 1){
					if(UserData.GetRaceData().eventType != RaceData.EventType.NONE){//イベント
						CheckEventTimeSecond();
					}else{
						CheckActivity();
					}
				}else{
					this.OnClickNoButton();
				}
			});
		} else if(UserData.GetRaceData().eventType != RaceData.EventType.NONE){//イベント
			CheckEventTimeSecond();
		}else{
			CheckActivity();
		}
	}
	/// <summary>
	/// With enough stamina the race starts directly; otherwise AddStamina asks the server to
	/// recover stamina first.
	/// </summary>
	void CheckActivity(){
		if(showActivityInfo){
			StartCoroutine(ChangeRaceScene());
		}else{
			StartCoroutine(AddStamina());
		}
	}
	/// <summary>
	/// Starts the close animation and changes scene in the same call. For event races it stores the
	/// area id and open type on the player data before moving to the event menu.
	/// </summary>
	public void OnClickNoButton() {
		StartCoroutine (ClearRetryScreen ());
		// The destination is chosen by eventOpenType, not by eventType as in the Yes checks.
		if (UserData.GetRaceData ().eventOpenType == RaceData.EventOpenType.NONE) {
			this.ChangeScene (Game.Constants.SCENE_QUEST, true, false);
		} else {
			//最後に行ったイベントクエスト情報（エリアID）を保存
			UserData.GetPlayerData().lastEventAreaId = UserData.GetRaceData().areaId;
			UserData.GetPlayerData().eventOpenType = UserData.GetRaceData().eventOpenType;
			this.ChangeScene (Game.Constants.SCENE_EVENT_MENU, true, false);
		}
		SoundManager.StopBgm ();
		//ダイヤ不足ダイアログ
		shortageDialog.SetActive(false);
		//イベント期間終了ダイアログ
		endPeriodDialog.SetActive(false);
	}

	/// <summary>
	/// Reports escape as unhandled when the menu is not in front, when any MessageBox child exists,
	/// or when the No button is hidden. Otherwise it acts exactly like pressing No.
	/// </summary>
	public bool OnEscape() {
		if (!IsActiveAndFront()) {
			return false;
		}
		MessageBox[] dialogs = this.GetComponentsInChildren<MessageBox>();

		if (dialogs.Length > 0 || noButton.gameObject.GetActive() == false) {
			return false;
		}

		OnClickNoButton();

		return true;
	}
	/// <summary>
	/// Same two period tests as CheckEventTime, but on success it goes on to the stamina check
	/// instead of the level cap check.
	/// </summary>
	void CheckEventTimeSecond(){
		RaceData raceData = UserData.GetRaceData();
		DateTime now = ServerDateTime.Now;
		if (raceData.eventEndTime < now) {//イベント期間中かどうか
			endPeriodDialog.SetActive(true);
		} else if (raceData.eventKeyEndTime < now) {//イベントアイテム期間中かどうか
			endItemDialog.SetActive(true);
		} else {//スタミナ消費確認に行く
			CheckActivity();
		}
	}
	IEnumerator ChangeRaceScene(){
		// Both buttons are disabled so the start request cannot be sent twice.
		foreach (var button in buttons) {
			button.interactable = false;
		}
		PlayerData playerData = UserData.GetPlayerData();
		// selectTeamId counts from 1, so team 1 is at index 0.
		int itemID = playerData.team[playerData.selectTeamId-1].itemId;
		if(itemID != 0){
			// Shows the item count minus one, the item that the new race will consume; a count of
			// 5 displays 4.
			SetNumber(playerData.team[playerData.selectTeamId-1].itemCount - 1, itemCountNumbers, itemCountSprites);
		}
		// Any exception thrown inside RetryCoroutine is passed to BaseSystem.HandlingException
		// instead of ending silently.
		yield return CoroutineUtil.StartThrowingCoroutine(this, RetryCoroutine(), e => {
			BaseSystem.HandlingException(e);
		});
	}
	/// <summary>
	/// Plays the three close animations in parallel and waits only for the frame's duration. It
	/// then hides the canvases and destroys the models spawned by ShowRetry.
	/// </summary>
	IEnumerator ClearRetryScreen() {
		StartCoroutine(frame.Inactive());
		StartCoroutine(yesButton.Inactive());
		StartCoroutine(noButton.Inactive());
		yield return new WaitForSeconds(frame.GetInactiveTime());
		for (int i = 0; i < mainCanvases.Length; ++ i) {
			mainCanvases[i].SetActive(false);
		}
		for(int i = 0; i < this.characterObjects.Count; ++ i){
			UnityEngine.Object.Destroy(this.characterObjects[i]);
		}
		this.characterObjects.Clear();

	}
	/// <summary>
	/// Sends a quest start or an event start request depending on the event type, polling isDone
	/// once per frame. Both success paths do the same work: refresh the counters, store stage and
	/// item data, wait half a second, clear the screen and invoke the stored callback.
	/// </summary>
	IEnumerator RetryCoroutine(){
		RaceData raceData = UserData.GetRaceData();
		var selectTeamId = UserData.GetPlayerData().selectTeamId;

		if (raceData.eventType == RaceData.EventType.NONE) {
			QuestStartConnection questContinueConnection = new QuestStartConnection(raceData.stageId, selectTeamId, 0, 0, 0);
			questContinueConnection.Connect(true);
			while (!questContinueConnection.isDone) {
				yield return null;
			}

			ThrowException();

			if (string.IsNullOrEmpty(questContinueConnection.error) && questContinueConnection.responseCode == HttpStatus.OK) {
				PlayerData playerData = UserData.GetPlayerData();
				// Refreshes whichever counter ShowRetry displayed, since the server has now
				// charged stamina or diamonds.
				if(showActivityInfo){					
					for (int i = 0; i < activityImages.Length; i ++) {
						activityImages [i].gameObject.SetActive (playerData.activity > i);
					}
				}else{
					nowDiamondCount.text = playerData.diamond.ToString();
				}

				QuestStartResponse questStartResponse = questContinueConnection.GetResponse();
				MasterData.GetInstance().SetStageMaster(questStartResponse);
				if(questStartResponse.unit.item != null){
					UserData.GetRaceData().myItemId = StringUtil.ToInt(questStartResponse.unit.item.item_id);
					// Stores the server item count minus one; an item_num of "3" is stored as 2.
					PlayerData.SetRaceItemCount(StringUtil.ToInt(questStartResponse.unit.item.item_id), StringUtil.ToInt(questStartResponse.unit.item.item_num)-1);
					MasterData.GetInstance().SetRaceItemMaster(questStartResponse.race_items);
				}else{
					// Zero means no item, which onClickItemIcon treats as nothing to show.
					UserData.GetRaceData().myItemId = 0;
				}

				// Only the quest branch saves the current stage number locally.
				SaveData saveData = SaveData.GetInstance();
				saveData.questNowStage = UserData.GetRaceData().stageNum;
				saveData.Save();

				yield return new WaitForSeconds (0.5f);
				mainCamera.SetActive(false);
				raceData.SetStageResponse(questContinueConnection.GetResponse());
				StartCoroutine (ClearRetryScreen ());
				onClickYesButton();
			} else {
				BaseSystem.ThrowException(new HttpConnectException(questContinueConnection.responseCode, questContinueConnection.error));
			}
		} else {
			EventStartConnection eventStartConnection = new EventStartConnection(raceData.stageId, selectTeamId, 0, 0, 0);
			eventStartConnection.Connect(true);
			while (!eventStartConnection.isDone) {
				yield return null;
			}
			if (string.IsNullOrEmpty(eventStartConnection.error) && eventStartConnection.responseCode == HttpStatus.OK) {
				PlayerData playerData = UserData.GetPlayerData();
				if(showActivityInfo){					
					for (int i = 0; i < activityImages.Length; i ++) {
						activityImages [i].gameObject.SetActive (playerData.activity > i);
					}
				}else{
					nowDiamondCount.text = playerData.diamond.ToString();
				}

				QuestStartResponse questStartResponse = eventStartConnection.GetResponse();
				MasterData.GetInstance().SetStageMaster(questStartResponse);
				if(questStartResponse.unit.item != null){
					UserData.GetRaceData().myItemId = StringUtil.ToInt(questStartResponse.unit.item.item_id);
					PlayerData.SetRaceItemCount(StringUtil.ToInt(questStartResponse.unit.item.item_id), StringUtil.ToInt(questStartResponse.unit.item.item_num)-1);
					MasterData.GetInstance().SetRaceItemMaster(questStartResponse.race_items);
				}else{
					UserData.GetRaceData().myItemId = 0;
				}

				raceData.SetStageResponse(eventStartConnection.GetResponse());
				yield return new WaitForSeconds (0.5f);
				mainCamera.SetActive(false);
				StartCoroutine (ClearRetryScreen ());
				onClickYesButton();
			} else {
				// This specific server error is shown as the event-ended dialog instead of an
				// exception.
				if(eventStartConnection.error == "cant play this area"){
					endPeriodDialog.SetActive(true);
				}else{
					BaseSystem.ThrowException(new HttpConnectException(eventStartConnection.responseCode, eventStartConnection.error));
				}
			}
		}
	}
	/// <summary>
	/// Hides the main canvases so that only the shortage dialog is visible.
	/// </summary>
	void ShowDiamondShortageDialog(){
		for (int i = 0; i < mainCanvases.Length; ++ i) {
			mainCanvases[i].SetActive(false);
		}
		shortageDialog.SetActive(true);
	}
	/// <summary>
	/// Shows the menu only if stamina or diamonds cover the cost; otherwise it shows the shortage
	/// dialog. For example, with a cost of 1 stamina or 10 diamonds, 0 stamina and 5 diamonds gives
	/// the dialog, and 0 stamina and 12 diamonds shows the diamond panel.
	/// </summary>
	public void ShowRetry(Action onClickYesButton) {
		this.onClickYesButton = onClickYesButton;
		this.mainCamera.SetActive(true);
		PlayerData playerData = UserData.GetPlayerData();
		var activity = playerData.activity;
		var diamond = playerData.diamond;
		needDiamond = SettingMaster.Get<int>("stamina_heal_use_diamond");
		if(activity >= needActivity || diamond >= needDiamond){
			// Stamina is preferred whenever both would suffice.
			showActivityInfo = activity >= needActivity;
			activityInfo.SetActive(showActivityInfo);
			diamondInfo.SetActive(!showActivityInfo);
			foreach (var button in buttons) {
				button.interactable = true;
			}
			for (int i = 0; i < mainCanvases.Length; ++i) {
				mainCanvases[i].SetActive(true);
			}

			StartCoroutine(yesButton.Active());
			StartCoroutine(noButton.Active());
			StartCoroutine(frame.Active());

			if(showActivityInfo){
				// Pip i is lit when activity exceeds i, so activity 3 lights the first three of
				// five.
				for (int i = 0; i < activityImages.Length; i ++) {
					activityImages [i].gameObject.SetActive (activity > i);
				}
				// During a campaign only the text colour changes; the number shown is the same.
				if (UserData.GetRaceData ().isStaminaZeroCampaign) {
					needActivityText.color = Game.Constants.CAMPAIGN_BONUS_COLOR;
					needActivityText.text = needActivity.ToString();
				}else{
					needActivityText.text = needActivity.ToString();
				}
			}else{
				needDiamondText.text = needDiamond.ToString();
				nowDiamondCount.text = playerData.diamond.ToString();
			}

			int itemID = playerData.team[playerData.selectTeamId - 1].itemId;
			// With no item, the empty sprite replaces the icon and all count visuals are hidden.
			if(itemID == 0){
				itemImage.sprite = itemNothingSprite;
				for(int i = 0; i < itemCountNumbers.Length; i++){
					itemCountNumbers[i].gameObject.SetActive(false);
				}
				itemCountTextImage.gameObject.SetActive(false);
				xImage.gameObject.SetActive(false);
			}else{
				itemImage.sprite = AssetData.GetItemIcon(itemID);
				SetNumber(playerData.team[playerData.selectTeamId-1].itemCount, itemCountNumbers, itemCountSprites);
			}

			PlayersResult myPlayersResult = null;
			// Uses this player's entry from the race result; if none is marked mine, the method
			// returns before setting leader icons, gauges or models.
			PlayersResult[] playersResults = RaceResultData.GetData().playersResults;
			for(int i = 0; i < playersResults.Length; i++){
				if(playersResults[i].isMine){
					myPlayersResult = playersResults[i];//リタイア前のプレイヤーリザルトを使用
					break;
				}
			}
			if(myPlayersResult == null)return;
			for (int i = 0; i < leaderIcons.Length; i++) {
				leaderIcons[i].SetActive(false);
				// leaderCharaId is compared with the slot index 0 to 2, so exactly one slot is lit
				// when it lies in that range.
				if(myPlayersResult.leaderCharaId == i)leaderIcons[i].SetActive(true);
			}
			
			for (int i = 0; i < 3; ++i) {
				CharacterData characterData = playerData.team[playerData.selectTeamId-1].characterList[i];
				bool isLevelMax = characterData.level == characterData.master.levelMax;	
				bool isEvolutionMax = characterData.master.evolutionLevel > 0;
				bool isTrainging = characterData.trainingCourseId > 0;
				// The gauge's total is levelMax times expPerLevel; for example, 50 levels at 100
				// exp gives 5000.
				expGauges [i].Init (characterData.level, characterData.master.levelMax, characterData.exp, characterData.master.expPerLevel, characterData.master.totalExp, characterData.master.levelMax * characterData.master.expPerLevel, characterData.master.rarity, isTrainging, isEvolutionMax, isLevelMax);
				attrImages[i].sprite = attrSprites[(int)characterData.master.attribute -1];
				weightImages[i].sprite = weightSprites[(int)characterData.weightType - 1];
				// Models come from assets loaded by LoadCharacter and are tracked so that
				// ClearRetryScreen can destroy them.
				GameObject character = Utility.CreateGameObject(this.loader.GetUiCharacter<GameObject>(myPlayersResult.characterIds[i]), charaCreateRoots[i]);
				Spine.Unity.SkeletonGraphic skeletonAnimation = character.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();
				// Loops the "stay" animation on track 1.
				skeletonAnimation.AnimationState.SetAnimation(1, "stay", true);
				this.characterObjects.Add (character);
				trainingTimer[i].gameObject.SetActive(isTrainging);
				if(isTrainging)trainingTimer[i].Setup(characterData.trainingEndTime);
			}
		}else{//コンティニュー不足
			ShowDiamondShortageDialog();
		}
	}
	/// <summary>
	/// Asks the server to recover stamina. On "max stamina" it shows a dialog and re-evaluates
	/// which cost panel to show. With no error it starts the race. On "shortage diamond" it leaves
	/// the menu like No, without clearing the dialogs. Any other error goes to
	/// BaseSystem.HandlingException.
	/// </summary>
	IEnumerator AddStamina(){
		MemberAddStaminaConnection addDiamondConnection = new MemberAddStaminaConnection ();
		addDiamondConnection.Connect (true);
		while (!addDiamondConnection.isDone) {
			yield return null;
		}

		if (addDiamondConnection.error == "max stamina") {
			RecoveryNotDialog.SetActive(true);

			PlayerData playerData = UserData.GetPlayerData();
			var activity = playerData.activity;
			showActivityInfo = activity >= needActivity;
			activityInfo.SetActive(showActivityInfo);
			diamondInfo.SetActive(!showActivityInfo);
			for (int i = 0; i < activityImages.Length; i ++) {
				activityImages [i].gameObject.SetActive (activity > i);
			}
			needActivityText.text = needActivity.ToString();

		} else if (string.IsNullOrEmpty(addDiamondConnection.error)) {
			StartCoroutine(ChangeRaceScene());
		} else if(addDiamondConnection.error == "shortage diamond"){
			StartCoroutine (ClearRetryScreen ());
			if (UserData.GetRaceData().eventOpenType == RaceData.EventOpenType.NONE) {
				this.ChangeScene (Game.Constants.SCENE_QUEST, true, false);
			} else {
				//最後に行ったイベントクエスト情報（エリアID）を保存
				UserData.GetPlayerData().lastEventAreaId = UserData.GetRaceData().areaId;
				UserData.GetPlayerData().eventOpenType = UserData.GetRaceData().eventOpenType;
				this.ChangeScene (Game.Constants.SCENE_EVENT_MENU, true, false);
			}
		} else {
			BaseSystem.HandlingException();
		}
	}
	/// <summary>
	/// Fills digits from the right, with images[0] as the ones digit, which always stays visible.
	/// The value 7 shows one digit and 125 shows all three. Values above 999 keep only the last
	/// three digits, so 1234 shows 234. Arrays of any length other than 2 or 3 are left unchanged.
	/// </summary>
	void SetNumber(int value, Image[] images, Sprite[] sprites){
		int length = images.Length;
		if(length == 3){
			images[1].gameObject.SetActive(value > 9);
			images[2].gameObject.SetActive(value > 99);
			images[2].sprite = sprites[value/10/10%10];
			images[1].sprite = sprites[value/10%10];
			images[0].sprite = sprites[value%10];
		}else if(length == 2){
			images[1].gameObject.SetActive(value > 9);
			images[1].sprite = sprites[value/10%10];
			images[0].sprite = sprites[value%10];
		}
	}

	public void onClickItemIcon(){
		// Cancelling first restarts the three-second timer, so repeated taps keep the name bubble
		// open.
		CancelInvoke();
		// The name appears only when an item id is set and the race item master knows it.
		if(UserData.GetRaceData().myItemId != 0 && RaceItemMaster.Get(UserData.GetRaceData().myItemId) != null){
			itemName.text = RaceItemMaster.Get(UserData.GetRaceData().myItemId).name;
			itemNameFukidashi.gameObject.SetActive(true);
			Invoke("InactiveItemName", 3f);
		}
	}
	void InactiveItemName(){
		itemNameFukidashi.gameObject.SetActive (false);
	}
}
