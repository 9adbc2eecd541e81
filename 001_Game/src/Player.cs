/*
 * Runs one racer slot in a lane-based race. Each frame, Update advances attribute state, character
 * swaps, boost and stamina gauges, lane interpolation, jumps, holds, timed penalties, sounds,
 * network correction and skills in a fixed order, then writes the vertical position as lane height
 * z plus jump offset y. The slot owns a team of Character objects in racerList; the one at
 * activeIndex runs while the others recover stamina. In single play the *RPC and Impl methods are
 * called directly; online the same calls go through PhotonView RPCs, mostly sent by the device for
 * which IsMyControl holds. InitState reads gameController, racerList, lane and multiName, so these
 * must be set before it runs.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using Spine.Unity;
using Race;
using Race.Ui;
using Race.Item;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
	/// <summary>
	/// How the slot is driven. In single play only PLAYER counts as local for IsMine and
	/// IsMyControl; online, IsMyControl also accepts CPU slots.
	/// </summary>
	public enum ControlType
	{
		PLAYER,
		CPU,
		MULTI,
	}

	/// <summary>
	/// Ailment flags kept in the status set; in this class only DARKNESS is added and removed, by
	/// the lane shadow methods.
	/// </summary>
	public enum Status
	{
		FINE,
		DARKNESS,
		SPIN,
	}

	/// <summary>
	/// Whether the ground attribute matches the active racer (UP), differs from it (DOWN) or has no
	/// effect (NONE); UpdateAttribute recomputes it every frame.
	/// </summary>
	enum AttributeState
	{
		NONE,
		UP,
		DOWN,
	}

	[SerializeField]
	private SkeletonAnimation sweatAnimation;
	[SerializeField]
	private SkeletonAnimation attributeUpAnimation;
	[SerializeField]
	private SkeletonAnimation attributeDownAnimation;
	[SerializeField]
	private SkeletonAnimation crachAnimation;
	[SerializeField]
	private SkeletonAnimation spinAnimation;
	[SerializeField]
	private SkeletonAnimation hitAnimation;

	[SerializeField]
	private SkillButton mainSkillButton;
	[SerializeField]
	private SkillButton[] subSkillButtons;
	[SerializeField]
	private DashButton dashButton;
	[SerializeField]
	private RacerSelector racerSelector;
	[SerializeField]
	private ItemButton itemButton;

	[SerializeField]
	private Player[] enemys;

	[SerializeField]
	private GameObject tags;

	[SerializeField]
	private ItemManager itemManagerPrefab;

	/// <summary>
	/// Found lazily by StartGoldSwitch and kept for later calls.
	/// </summary>
	private global::Race.Boss boss;

	[NonSerialized]
	public bool isVisible = true;

	/** 選択キャラクター番号 */
	[NonSerialized]
	public int id;

	/** 現在のレーン */
	[NonSerialized]
	public int lane;
	/// <summary>
	/// Lane being moved to; it differs from lane only while MoveLane is interpolating, and
	/// IsMovingLane relies on that.
	/// </summary>
	[NonSerialized]
	public int targetLane;

	/// <summary>
	/// 1-based race position. While it is 0 UpdateDash does not fill the boost gauge, and
	/// GetBoostFullTime and GetRanSpinTimeRate index their tables with rank - 1.
	/// </summary>
	[NonSerialized]
	public int rank;

	[NonSerialized]
	public string multiName;

	public StatusBalloon StatusBalloon{
		get{
			return this.statusBalloon;
		}
	}
	[SerializeField]
	private StatusBalloon statusBalloon;

	public PlayerNameTag PlayerNameTag {
		get {
			return this.playerNameTag;
		}
	}
	[SerializeField]
	private PlayerNameTag playerNameTag;
		
	[NonSerialized]
	public bool isGoaled;

	public List<int> racerNums = new List<int>();

	[NonSerialized]
	public float speed;

	/// <summary>
	/// Multiplier set together with the stamina-decrease timer by SetStaminaDecreaseRate;
	/// isStaminaDecrease tells whether that timer is still running.
	/// </summary>
	[NonSerialized]
	public float staminaDecreaseRate = 1;

	[NonSerialized]
	public List<Character> racerList;

	[NonSerialized]
	public SkillManager skillManager;

	[NonSerialized]
	public HashSet<Status> status = new HashSet<Status>();

	[NonSerialized]
	public ItemManager itemManager;

	[NonSerialized]
	public bool isSpin = false;

	[NonSerialized]
	public bool isChange = false;

	[NonSerialized]
	public bool isJump = false;

	[NonSerialized]
	public bool isEnterJumpStand = false;
	[NonSerialized]
	public bool isEnterAntLion = false;
	[NonSerialized]
	public bool isEnterConfine = false;

	/// <summary>
	/// Attribute id of the ground under the racer, taken from the last entry of affectedAttrIdList;
	/// 0 means none.
	/// </summary>
	[NonSerialized]
	public int nowAttribute;

	/// <summary>
	/// Set to -1 on every lane change and at init.
	/// </summary>
	[NonSerialized]
	public int nowGimmick;

	[NonSerialized]
	public bool isStartDash = false;

	[NonSerialized]
	public bool isLaneChangeNotPossible;
	[NonSerialized]
	public bool isCharaChangeNotPossible;

	[NonSerialized]
	public LeaderSkill leaderSkill = null;
	/// <summary>
	/// Compared with Time.time in SetActiveRacerInfoWait, to push a character change one frame
	/// later when a skill fired in the same frame.
	/// </summary>
	[NonSerialized]
	public float useSkillTime;

	[NonSerialized]
	public float sameLaneTime = 0.0f;

	/// <summary>
	/// Item held by this slot; UseItem passes it as a string to ItemManager.Use.
	/// </summary>
	public int itemId;
	public int itemCount;

	public int leaderIndex;

	[NonSerialized]
	public bool isLockChange;

	[NonSerialized]
	public bool isStaminaDecrease;

	/// <summary>
	/// Seconds left of the change lock; UpdateLockState counts it down and clears isLockChange once
	/// it goes below zero.
	/// </summary>
	private float lockChangeTimer;

	private float staminaDecreaseTimer;

	[NonSerialized]
	public ControlType type = ControlType.PLAYER;

	/// <summary>
	/// Index in racerList of the racer on the track; nextIndex is the one being swapped in during a
	/// change.
	/// </summary>
	private int activeIndex = 0;
	private int nextIndex = 0;
	/// <summary>
	/// Divisor applied to the carried-over speed when characters swap, so every swap costs speed;
	/// see ChangeCharacterRoutine.
	/// </summary>
	private float changeReduceSpeedFactor = 1.25f;

	/// <summary>
	/// Set by ChangeCharacter so that UpdateNextRacer turns on the incoming racer's mesh one frame
	/// later.
	/// </summary>
	private bool isSetNextRacer = false;

	/// <summary>
	/// Seconds for the boost gauge to fill from empty. There is one row per rank from 1st to 4th
	/// and one column per case picked in GetBoostFullTime; in rows 2 to 4, later columns are
	/// shorter.
	/// </summary>
	private static readonly float[][] boostFullTime = new float[][]{
	    new float[]{ 12f  , 12f  , 12f  },
	    new float[]{ 11f  , 10f  , 9f  }, 
		new float[]{ 10f  , 9f  , 8f  }, 
	    new float[]{ 8f  , 7f  , 6f  }
	};

	[NonSerialized]
	public float noBoostSignTime; //ブーストが使えないところに来た時に出るアイコンが出ている時間

	[NonSerialized]
	public float noSkillSignTime; //スキルが使えないところに来た時に出るアイコンが出ている時間

	[NonSerialized]
	public float noItemSignTime; //アイテムが使えないところに来た時に出るアイコンが出ている時間

	/// <summary>
	/// Boost duration to grant on landing, stored by StartJumpAndBoost and consumed by UpdateJump.
	/// </summary>
	private float afterJumpBoostTime;

	/// <summary>
	/// Set to the incoming index as soon as a change starts, while activeIndex changes only after
	/// the swap animation.
	/// </summary>
	private int momentActiveIndex = 0;

	public PhotonView view;
	private AudioSource runAudioSource;
	private AudioSource cheerAudioSource;
	public Transform dependedTransform;

	[NonSerialized]
	public RaceScene gameScene;

	[NonSerialized]
	public RaceController gameController;

	[NonSerialized]
	public string guid;

	[NonSerialized]
	public bool hasJoinedLobby;

	[NonSerialized]
	public bool isArenaSameLane;

	/// <summary>
	/// Vertical offset from a jump or a jump stand, added to z in Update.
	/// </summary>
	private float y = 0;
	/// <summary>
	/// Current lane height, moved between GameController.laneY entries by MoveLane.
	/// </summary>
	private float z = 0;
	/// <summary>
	/// Time.time when the forced-change penalty began; 0 means no forced-change penalty is running.
	/// </summary>
	private float startCharacterForcedChangeTime;
	/// <summary>
	/// Total length of the forced-change penalty, accumulated across hits.
	/// </summary>
	private float characterForcedChangeTime;
	/// <summary>
	/// Elapsed time at which the next forced change fires; it grows by the start interval each time
	/// one fires.
	/// </summary>
	private float characterForcedChangeInterval;
	private float startCharacterForcedChangeInterval;

	/// <summary>
	/// Time.time when the lane-change lock began; while it is above 0, IsMovingLane reports true,
	/// and that blocks lane changes.
	/// </summary>
	private float startLaneChangeNotPossibleTime = 0;
	private float laneChangeNotPossibleTime = 0;

	private float startCharaChangeNotPossibleTime = 0;
	private float charaChangeNotPossibleTime = 0;

	/// <summary>
	/// Local x from the previous UpdateCheatPoint sample; 0 means no sample yet.
	/// </summary>
	private float cheatCheckPreX = 0;

	private float staminaRecoveryRate;

	/// <summary>
	/// Resets per-race state for a new start. It clears effects, timers and flags, refills the
	/// boost gauge, places the slot at its lane height and records the starting entry in
	/// RaceResultData.
	/// </summary>
	public void InitState()
	{
		affectedAttrIdList.Clear();

		timerLaneShadow = 0;
		downShadowAiLevel = 0;
		downShadowCpuSpeed = 0;

		dashPower = maxPower;

		isGoaled = false;

		isSpin = false;
		isChange = false;
		isStartDash = false;
		isJump = false;
		isEnterJumpStand = false;
		isEnterAntLion = false;
		isEnterConfine = false;

		afterJumpBoostTime = 0;

		momentActiveIndex = 0;

		cheerAudioSource = null;
		// Adds a SkillManager component and binds it to this controller and slot; Update then
		// calls its SkillUpdate every frame.
		skillManager = gameObject.AddComponent<SkillManager>();
		skillManager.Init(gameController, this);

		status.Clear();
		ResetStatus();

		y = 0;
		// z starts at the lane height and targetLane equals lane, so MoveLane has nothing to
		// animate.
		z = GameController.laneY[lane];
		targetLane = lane;
		targetY = z;

		// Depth is -lane/100, so lane 2 sits at -0.02; MoveLane and MomentaryChangeLane use the
		// same formula.
		Utility.SetLocalPosition(this.transform, 0, z + y, (float)-lane / 100);
		dependedTransform.localScale = new Vector3(1, 1, 1);

		SetVisibleSweat(false);
		SetVisibleAttributeUp(false);
		SetVisibleAttributeDown(false);
		SetVisibleSpin(false);

		this.PlayerNameTag.Init(this.multiName, this.id);

		noBoostSignTime = 0;
		noSkillSignTime = 0;
		noItemSignTime = 0;

		this.statusBalloon.Setup (this);

		if (octopusEffectObject != null)
		{
			octopusEffectObject.SetActive (false);
		}
		antLionLastIndex = -1;
		confineLastIndex = -1;

		nowGimmick = -1;

		isOctopus = false;
		isForcedReleaseOctopus = false;

		IsLaneShadow = false;

		// Static fields shared by every slot; UpdateJump uses them in its parabola.
		jumpHeight = SettingMaster.Get<float>("JUMP_HEIGHT");
		jumpG = SettingMaster.Get<float>("JUMP_G");

		// アリーナで同じレーンにいる時間を初期化
		isArenaSameLane = false;
		sameLaneTime = 0.0f;

		// Starting speed is the configured non-start-dash speed divided by the meter scale, the
		// same conversion FinishSpin uses for its base speed.
		speed = SettingMaster.Get<float>("NOT_START_DASH_DEFAULT_SPEED") / SettingMaster.Get<float>("SPEED_METER_SCALE");

		// The result entry uses GetIndex() + 1 as the slot number, with the team's character ids
		// and the leader index; the last two values start at 0.
		RaceResultData.SetData(IsMine(), GetIndex() + 1, multiName,
			racerList.Select(r => r.info.characterId).ToArray(), leaderIndex, 0, 0);

		// Passing true forces the fog update even before the race has started.
		UpdateFog (true);
	}

	/// <summary>
	/// Resolves the race scene and controller, and caches the setting values that UpdateStamina and
	/// UpdateCheatPoint read later.
	/// </summary>
	private void Start()
	{
		gameScene = (RaceScene)SceneController.GetBaseScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Race"));
		gameController = gameScene.gameController;
		staminaRecoveryRate = SettingMaster.Get<float>("STAMINA_RECOVERY_RATE");
		cheatSpeedBorder = SettingMaster.Get<float>("CHEAT_SPEED_BORDER");
		speedMeterScale = SettingMaster.Get<float>("SPEED_METER_SCALE");
		cheatCheckInterval = SettingMaster.Get<float>("CHEAT_CHECK_INTERVAL");
	}

	/// <summary>
	/// The per-frame steps run in this order. MoveLane and UpdateJump adjust z and y, and the last
	/// line writes their sum to the transform.
	/// </summary>
	private void Update()
	{
		UpdateAttribute();
		//スタートディレイ中もAIだけは動かす
		if (gameController.isStarted && !gameScene.RaceScenario.GetCanStart())
		{
			// During the start delay the race counts as started but movement is held, so only the
			// active racer's AI is advanced.
			var enemyAi = GetActiveRacer().enemyAi;
			if (enemyAi != null)
			{
				enemyAi.UpdateAi();
			}
		}
		UpdateNextRacer();
		UpdateDash(Time.deltaTime);
		UpdateStamina(Time.deltaTime);
		UpdateLaneShadow();
		UpdateLockState();
		MoveLane();
		UpdateJump();
		UpdateAntLion(Time.deltaTime);
		UpdateConfine(Time.deltaTime);
		UpdateGimmick();
		UpdateRunSe();
		UpdateNearGoalSe();
		UpdateMultiGimmickSign();
		UpdateFog();
		UpdateStaminaStop();

		if (UserData.GetRaceData().IsMulti())
		{
			UpdateSyncRPC();
		}

		UpdateCheatPoint();

		if (skillManager)
		{
			skillManager.SkillUpdate();
		}

		// Only the local y is written here; x and depth are set by other steps.
		Utility.SetLocalPositionY(transform, z + y);
	}

	/// <summary>
	/// Builds this slot's ItemManager with every player of a different id as an opponent. With
	/// isHiyokoBoxSetup the existing manager is kept and only Init runs again, so that manager must
	/// already exist.
	/// </summary>
	public void InitItemManager(bool isHiyokoBoxSetup)
	{
		var players = gameController.GetPlayers();
		var others = new List<Player>();
		//自分のItemManagerじゃない
		for (int i = 0; i < players.Count; i++)
		{
			if (players[i].id != id)
			{
				others.Add(players[i]);
			}
		}
		if (!isHiyokoBoxSetup)
		{
			if (itemManager != null)
			{
				Destroy(itemManager.gameObject);
			}
			itemManager = Utility.CreateGameObject(itemManagerPrefab.gameObject
				, gameController.itemCreatorTransform).GetComponent<ItemManager>();
		}
		itemManager.Init(this, others, isHiyokoBoxSetup);
	}

	/// <summary>
	/// Unlike GetActiveRacer, this does not check racerList for null.
	/// </summary>
	public CharacterData GetActiveRacerInfo()
	{
		return racerList[activeIndex].info;
	}

	public Character GetActiveRacer()
	{
		if (racerList == null)
		{
			return null;
		}

		return racerList[activeIndex];
	}

	/// <summary>
	/// Returns the incoming racer only while a change is in progress, otherwise null.
	/// </summary>
	public Character GetNextRacer()
	{
		if (isChange == false)
		{
			return null;
		}
		if (racerList == null)
		{
			return null;
		}

		return racerList[nextIndex];
	}

	public int GetActiveIndex()
	{
		return activeIndex;
	}

	public int GetMomentActiveIndex()
	{
		return momentActiveIndex;
	}

	/// <summary>
	/// Zero-based slot number: the controller's player index minus one, or -1 when no controller is
	/// set.
	/// </summary>
	public int GetIndex()
	{
		if (this.gameController == null)
		{
			return -1;
		}
		return this.gameController.GetPlayerIndex(this) - 1;
	}

	// チェンジ禁止
	public void LockChange(float time)
	{
		// Starts a change lock of the given seconds, which UpdateLockState ends.
		isLockChange = true;
		lockChangeTimer = time;
	}

	// スタミナ減少
	public void SetStaminaDecreaseRate(float time, float rate)
	{
		// Each call replaces the previous timer and rate instead of adding to them.
		isStaminaDecrease = true;
		staminaDecreaseTimer = time;
		staminaDecreaseRate = rate;
	}
	
	/// <summary>
	/// スキルゲージ減少ビジュアルエフェクト
	/// </summary>
	public void StartSkillDecreaseEffect()
	{
		if (racerSelector != null)
		{
			racerSelector.StartSkillDecreaseEffect();
		}
	}

	/// <summary>
	/// ブーストゲージ減少ビジュアルエフェクト
	/// </summary>
	public void StartBoostDecreaseEffect(float decreaseRate)
	{
		if (dashButton != null)
		{
			dashButton.StartBoostDecreaseEffect();
		}

		// The dash-button visual is optional, but the gauge is reduced in every case.
		DecreaseBoostGauge(decreaseRate);
	}

	/// <summary>
	/// Counts the three no-use sign timers down by the frame time and stops each at zero. The
	/// status balloons added in the Start* methods stay shown while their timer is above zero.
	/// </summary>
	private void UpdateMultiGimmickSign()
	{
		if (noBoostSignTime > 0)
		{
			noBoostSignTime -= Time.deltaTime;
			if (noBoostSignTime < 0.0f)
			{
				noBoostSignTime = 0.0f;
			}
		}
		if (noSkillSignTime > 0)
		{
			noSkillSignTime -= Time.deltaTime;
			if (noSkillSignTime < 0.0f)
			{
				noSkillSignTime = 0.0f;
			}
		}
		if (noItemSignTime > 0)
		{
			noItemSignTime -= Time.deltaTime;
			if (noItemSignTime < 0.0f)
			{
				noItemSignTime = 0.0f;
			}
		}
	}

	public void StartNoBoost(float unavailableTime, GameObject effect=null)
	{
		if (dashButton != null)
		{
			dashButton.StartUnusable(unavailableTime, delegate
				{ });
		}
        
        // Added rather than set, so a 3 s hit while 2 s remain leaves 5 s of sign time.
        this.noBoostSignTime += unavailableTime;
        this.statusBalloon.AddStatus(global::StatusBalloon.BalloonKind.LOCK_BOOST, ()=>{
            return this.noBoostSignTime > 0f;
        });
	}

	public void StartSkillImpossible(float unavailableTime, GameObject effect = null)
	{
		if (racerSelector != null)
		{
			racerSelector.SkillButtons[0].StartUnusable(unavailableTime, delegate
				{ });
			racerSelector.SkillButtons[1].StartUnusable(unavailableTime, delegate
				{ });
			racerSelector.SkillButtons[2].StartUnusable(unavailableTime, delegate
				{ });
		}

        // All three racer skill buttons are disabled for the same duration; the indexing needs
        // SkillButtons to hold at least three entries.
        this.noSkillSignTime += unavailableTime;
        this.statusBalloon.AddStatus(global::StatusBalloon.BalloonKind.LOCK_SKILL, ()=>{
            return this.noSkillSignTime > 0f;
        });
	}

	public void StartItemUnavailable(float unavailableTime, GameObject effect=null)
	{
		if (itemButton != null)
		{
			itemButton.StartUnusable(unavailableTime, delegate
				{ });
		}

        this.noItemSignTime += unavailableTime;
        this.statusBalloon.AddStatus(global::StatusBalloon.BalloonKind.LOCK_ITEM, ()=>{
            return this.noItemSignTime > 0f;
        });
	}

	public void StartForcedChangeCharacter(float effectTime, float effectInterval, GameObject effect=null)
	{
		// The duration accumulates, but the interval and start time are replaced, so a repeat hit
		// restarts the schedule that UpdateGimmick counts.
		this.characterForcedChangeTime += effectTime;
		this.characterForcedChangeInterval = effectInterval;
		this.startCharacterForcedChangeInterval = this.characterForcedChangeInterval;
		this.startCharacterForcedChangeTime = Time.time;

		// キャラチェンジ句を表示
        this.statusBalloon.AddStatus(global::StatusBalloon.BalloonKind.FORCED_CHARA_CHANGE, ()=>{
            return this.characterForcedChangeTime > 0f;
        });
	}

	public void StartLaneChangeNotPossible(float effectTime, GameObject effect=null)
	{
		// The duration accumulates while the start time is reset, and UpdateGimmick ends the lock
		// once Time.time minus start reaches the total. For example, a 4 s lock hit again after 1
		// s by another 4 s runs 8 s from the second hit.
		this.laneChangeNotPossibleTime += effectTime;
		this.startLaneChangeNotPossibleTime = Time.time;

		this.isLaneChangeNotPossible = true;

		this.statusBalloon.AddStatus(global::StatusBalloon.BalloonKind.LOCK_LANE_CHANGE, ()=>{
			return this.isLaneChangeNotPossible;
		});
	}

	public void StartCharaChangeNotPossible(float effectTime, GameObject effect=null)
	{
		// Uses the same accumulate-and-restart timing as the lane lock, and also puts penalty
		// marks on the sub skill buttons and a flag on the racer selector; UpdateGimmick undoes
		// all three.
		this.charaChangeNotPossibleTime += effectTime;

		if (this.racerSelector != null)
		{
			this.racerSelector.IsCharaChangeNotPossible = true;
		}

		for (int i = 0; i < this.subSkillButtons.Length; i++)
		{
			if (this.subSkillButtons[i] != null)
			{
				this.subSkillButtons[i].SetPenaltyActive(true);
			}
		}

		this.startCharaChangeNotPossibleTime = Time.time;
		this.isCharaChangeNotPossible = true;

		this.statusBalloon.AddStatus(global::StatusBalloon.BalloonKind.LOCK_CHARA_CHANGE, ()=>{
			return this.isCharaChangeNotPossible;
		});
	}
	/// <summary>
	/// Clears harmful effects and penalties. StateEffects not marked IsGood are deleted, penalty
	/// timers are zeroed, disabled buttons are re-enabled, the lane shadow is ended and an octopus
	/// hold is flagged for release.
	/// </summary>
	public void ResetStatus()
	{
		var stateEffects = GetComponentsInChildren<StateEffect>();
		if (stateEffects.Length > 0)
		{
			foreach (var stateEffect in stateEffects)
			{
				if (stateEffect.IsGood)
				{
					continue;
				}
				Debug.Log("IsGood = " + stateEffect.IsGood);
				stateEffect.Delete();
			}
		}

		if (skillManager != null)
		{
			skillManager.DeleateEffect();
		}

		// With the durations at zero, the checks in UpdateGimmick pass on its next run, and that
		// run clears the lock flags and UI marks.
		this.charaChangeNotPossibleTime = 0;
		this.laneChangeNotPossibleTime = 0;
		characterForcedChangeTime = 0;

		if (this.racerSelector != null)
		{
			foreach (var skillButton in this.racerSelector.SkillButtons)
			{
				skillButton.EndUnusable();
			}
		}

		if (itemButton != null)
		{
			itemButton.EndUnusable();
		}

		if (dashButton != null)
		{
			dashButton.EndUnusable();
		}

		ResetLaneShadow();

		if (isOctopus)
		{
			this.isForcedReleaseOctopus = true; // タコ足を外す
		}

		this.noSkillSignTime = 0.0f;
		this.noBoostSignTime = 0.0f;
		this.noItemSignTime = 0.0f;
	}

	/// <summary>
	/// スキルゲージ回復ビジュアルエフェクト
	/// </summary>
	public void StartSkillRecoveryEffect()
	{
		if (racerSelector != null)
		{
			racerSelector.StartSkillRecoveryEffect();
		}
	}

	public void StartStaminaStopEffect(float time)
	{
		if (racerSelector != null)
		{
			racerSelector.StartStaminaStopEffect(time);
		}
	}

	/// <summary>
	/// Sends the given chick toward the boss by reparenting it under tags and calling Run; if no
	/// boss exists under the scene root, nothing happens.
	/// </summary>
	public void StartGoldSwitch(BabyChick babyChick) {

		//ボスを探す
		if (boss == null)
		{
			// Passing true includes inactive objects in the search.
			boss = this.transform.root.GetComponentInChildren<global::Race.Boss>(true);
		}
		if (boss != null)
		{

			babyChick.transform.SetParent(tags.transform);
			babyChick.Run(boss.gameObject);
		}
	}




	
	/// <summary>
	/// 色々状態更新
	/// </summary>
	private void UpdateLockState()
	{
		// Both timers end on the first frame they drop below zero, so a 0.5 s lock lasts just over
		// 0.5 s.
		if (isLockChange == true)
		{
			lockChangeTimer -= Time.deltaTime;
			if (lockChangeTimer < 0)
			{
				isLockChange = false;
				lockChangeTimer = 0;
			}
		}
		if (isStaminaDecrease == true)
		{
			staminaDecreaseTimer -= Time.deltaTime;
			if (staminaDecreaseTimer < 0)
			{
				isStaminaDecrease = false;
				staminaDecreaseTimer = 0;
			}
		}
	}

	/// <summary>
	/// Forwards a one-off condition, such as a spin or a skill use, to the leader skill if one is
	/// set.
	/// </summary>
	public void CheckLeaderSkillMonmentCondition(LeaderSkillMaster.Condition condition)
	{
		if (leaderSkill == null)
		{
			return;
		}

		leaderSkill.CheckMomentCondition(condition);
	}

	/// <summary>
	/// Returns 0 when no leader skill is set, so callers can subtract or add the result without a
	/// null check.
	/// </summary>
	public float GetLeaderSkillEffectValue(int index, LeaderSkillMaster.EffectType type)
	{
		var value = 0f;

		if (leaderSkill != null)
		{
			value = leaderSkill.GetEffectValue(index, type);
		}

		return value;
	}

	/// <summary>
	/// Only the local player's slot drives the fog, using the weather parameter for the active
	/// racer's personality; before the start, only a manual call goes through.
	/// </summary>
	private void UpdateFog(bool isManualSet = false)
	{
		if (!this.IsMine())
		{
			return;
		}

		if (!gameController.isStarted && !isManualSet)
		{
			return;
		}

		gameController.UpdateFog( isManualSet, this.gameController.GetWeatherParam(GetActiveRacer().info.master.personality) );
	}

	/// <summary>
	/// Stores the latest remote state for UpdateSyncRPC to apply on the next frame, instead of
	/// applying it at once.
	/// </summary>
	[PunRPC]
	private void SetPlayerState(float time, Vector3 pos, float speed, float stamina, int lane, bool isEnterAntLion)
	{
		syncTime = time;
		syncSpeed = speed;
		syncLane = lane;
		syncPos = pos;
		syncStamina = stamina;
		isSyncNextFrame = true;
		// If this copy is held by an ant lion but the sender reports it free, UpdateAntLion is
		// told to end the hold without the usual jump.
		if (this.isEnterAntLion && !isEnterAntLion)
		{
			//自分用AntLionの抜け出し処置中に送られてきた時は別処理
			this.forcedEscapeAntLion = true;
		}
	}

	/// <summary>
	/// Corrects drift between devices. Race time derived from the room's startTime is compared with
	/// the local race clock, and the size of the gap decides between a time correction and copying
	/// the received state.
	/// </summary>
	private void UpdateSyncRPC()
	{
		// && binds tighter than ||, so this returns when the race has not started, or when the
		// slot is not the local one and no state is pending.
		if (!gameController.isStarted || !IsMine() && !isSyncNextFrame)
		{
			return;
		}

		if (PhotonNetwork.connectionStateDetailed != ClientState.Joined) //おかしなタイミングで呼ばれるのを防ぐ
		{
			return;
		}

		var startTime = (float)PhotonNetwork.room.CustomProperties["startTime"];

		// PhotonNetwork.time minus the room's startTime gives network race time; for example,
		// 130.4 - 100.0 = 30.4 s.
		var time = (float)PhotonNetwork.time - startTime; //開催までの時間を差し引く

		var timeDiff = time - gameController.GetRaceTime();
		
		// A gap of more than 0.5 s either way counts as large; for example, network 30.4 s against
		// local 29.7 s gives +0.7 s.
		if (timeDiff > 0.5f || timeDiff < -0.5f)
		{
            if (IsMyControl())
            {
                GetActiveRacer().lastUpdateSyncTime = Time.time;
                // The position is shifted by the gap only when this slot's subGoalTime room
                // property is not float.MaxValue.
                if ((float)PhotonNetwork.room.CustomProperties["subGoalTime" + id] != float.MaxValue) // ゴール前にタイム補正は不要
                {
                    GetActiveRacer().UpdatePosition(timeDiff);
                }

                // Only the local player's slot moves the race clock.
                if (IsMine())
                {
                    gameController.AddRaceTime(timeDiff);
                }
            }
            else if (lane != syncLane)
            {
                // In the large-gap branch, a slot not under local control only snaps its lane,
                // without animation.
                this.MomentaryChangeLane(syncLane);
            }
		}
		else if (!IsMyControl())
		{
			// Small gap: the received position, speed and stamina are copied, then extrapolated by
			// the time since the sender's timestamp.
			transform.localPosition = syncPos;
			speed = syncSpeed;
			GetActiveRacer().stamina = syncStamina;

			if (lane != syncLane && !IsMine())
			{
				this.ChangeLaneImpl(syncLane);
			}

            GetActiveRacer().UpdatePosition(gameController.GetRaceTime() - syncTime);
            // サーバーとの通信遅延が起きた際、最後のUpdate呼び出しからの経過時間を用いて位置補正を行う
            GetActiveRacer().lastUpdateSyncTime = Time.time;
		}
		// Cleared whichever branch ran, so each received state is applied at most once.
		isSyncNextFrame = false;
	}

	//調査用
	private float cheatCheckInterval;
	/// <summary>
	/// Time.time of the last counted sample; counts are spaced more than cheatCheckInterval apart.
	/// </summary>
	private float lastAddCheatPointTime;
	private float cheatSpeedBorder;
	private float speedMeterScale;

	/// <summary>
	/// Counts frames in which a slot not under local control moves faster than the configured
	/// border speed, adding to stat.multiCheat for that slot's id.
	/// </summary>
	private void UpdateCheatPoint()
	{
		//オンライン対戦時 CPUキャラは少し速くなるので怪しまれないようにする
		if (!IsMyControl() && gameController.isStarted && !gameController.isGoaled && Time.timeScale>0)
		{
			// Converts the border speed to local x per frame: divide by the meter scale, multiply
			// by 1000/3600 to go from per hour to per second, by distanceConvValue/100 for track
			// units, and by the frame time.
			float addXRate = cheatSpeedBorder / speedMeterScale * 1000 / 3600 * gameController.distanceConvValue / 100 * Time.deltaTime;
			float currentX = transform.localPosition.x;

			//認識よりボーダー値高いスピードで進んでいる場合は調査用ポインタ加算
			if (cheatCheckPreX > 0
			    && ((currentX - cheatCheckPreX) >= addXRate )
			    && (Time.time - lastAddCheatPointTime) > cheatCheckInterval)
			{
				// A count needs a previous sample, a step of at least addXRate, and more than
				// cheatCheckInterval since the last count.
				lastAddCheatPointTime = Time.time;
                RaceData data = UserData.GetRaceData();
				// Indexed by id - 1, so ids start at 1.
				data.stat.multiCheat[this.id - 1]++;
			}
			cheatCheckPreX = transform.localPosition.x;
		}
	}

	/// <summary>
	/// Replaces the UI references that the penalty, effect and item methods use.
	/// </summary>
	public void SetMultiPlayerUi(SkillButton mainSkillButton, SkillButton[] subSkillButtons, DashButton dashButton, RacerSelector racerSelector, ItemButton itemButton)
	{
		this.mainSkillButton = mainSkillButton;
		this.subSkillButtons = subSkillButtons;
		this.dashButton = dashButton;
		this.racerSelector = racerSelector;
		this.itemButton = itemButton;
	}

	/// <summary>
	/// Latest state received through SetPlayerState, applied by UpdateSyncRPC.
	/// </summary>
	float syncTime;
	float syncSpeed;
	float syncStamina;
	int syncLane;
	Vector3 syncPos;
	bool isSyncNextFrame = false;
	/// <summary>
	/// Endpoints and start time of the lane-change interpolation used by MoveLane.
	/// </summary>
	float targetY = 0;
	float moveStartY;
	float moveStartTime;
	/// <summary>
	/// Direction queued by ChangeLaneDir while a lane change is running; 0 means none.
	/// </summary>
	int reserveDir;

	/// <summary>
	/// Whether this slot is the local human: in single play the PLAYER slot, online the slot whose
	/// PhotonView id matches the local one.
	/// </summary>
	public bool IsMine()
	{
		if (gameController.IsSingle())
		{
			return type == ControlType.PLAYER;
		}
        else
            return view.viewID == gameController.myViewId;
	}

	/// <summary>
	/// Like IsMine, but online CPU slots also count, so this device sends their RPCs.
	/// </summary>
	public bool IsMyControl()
	{
		if (gameController.IsSingle())
		{
			return type == ControlType.PLAYER;
		}
        else
        return view.viewID == gameController.myViewId || type == ControlType.CPU;
	}

	/** 助っ人ver用 タッチ無しで走っているプレイヤーかどうか */
	public bool IsPartner()
	{
		if (gameController.IsSingle())
		{
			return false; // シングルショットの時は存在しない
		}

		RaceData data = UserData.GetRaceData();

		// Sums of 3 and 7 pair id 1 with 2 and id 3 with 4; the slot's own id never matches,
		// because twice an integer is even.
		if (data.IsArena())
		{
			int my_id = gameController.myId;
			return my_id + id == 3 || my_id + id == 7; // 自身のIDと助っ人のIDの足し算が3か7(1&2 or 3&4)
		}

		return false; // 助っ人ver以外ではfalse
	}

	/// <summary>
	/// The id is an index into SoundConstants.SE_NAMES.
	/// </summary>
	public AudioSource PlaySeVisible(int id, bool isLoop = false)
	{
		return this.PlaySeVisible(SoundConstants.SE_NAMES[id], isLoop);
	}

	public AudioSource PlaySeVisible(string seName, bool isLoop = false)
	{
		// Hidden slots play nothing and return null, so callers that store the source must handle
		// null.
		if (!this.isVisible)
		{
			return null;
		}
		
		return Game.Sound.SoundPlayer.PlaySe(seName, isLoop);
	}
	
	/// <summary>
	/// Boost gauge, between 0 and maxPower after clamping; UpdateDash refills it and the
	/// Recover/Decrease methods change it.
	/// </summary>
	[NonSerialized]
	public float dashPower;

	[NonSerialized]
	public float maxPower = 100;
	/// <summary>
	/// Playback speed of the lane-shadow fade. ResetLaneShadow raises it to end the fade faster,
	/// and the fade callback sets it back to 1.
	/// </summary>
	private float shadowSpeed = 1;

	/// <summary>
	/// Built on the first UseSkill call; see there for how the entries are indexed.
	/// </summary>
	private Action<int, int[], int>[] skillActions;
	private string[] rpcNames;

	/// <summary>
	/// Keeps a looping run sound on the local slot that matches the attribute state. The sound
	/// stops whenever the racer is changing, spinning, jumping, held, hidden or paused.
	/// </summary>
	private void UpdateRunSe()
	{
		if (!gameController.isStarted) {
			return;
		}
		
		bool isPlay = !this.isChange && !this.isSpin && !this.isJump && !this.isEnterAntLion && !this.isEnterConfine && this.isVisible && Time.timeScale > 0;
		if (isPlay && runAudioSource == null)
		{
			if (this.IsMine())
			{
				// 通常走行中
				if (attributeState == AttributeState.UP) {
					// Sound index 74 loops in UP state, and 63 in DOWN state or on attribute 7;
					// any other state stops the sound.
					runAudioSource = PlaySeVisible(74, true);
				}
				else if (attributeState == AttributeState.DOWN || nowAttribute == 7) {
					runAudioSource = PlaySeVisible(63, true);
				}else {
					StopRunSe();
				}
			}
		}
		else if (!isPlay && runAudioSource != null)
		{
			// Stops an existing loop once the play conditions fail.
			StopRunSe();
		}
		// 歩行中
		else if (this.IsMine() && attributeState == AttributeState.NONE && nowAttribute != 7)
		{
			// Also stops the loop when the slot is back on ground with no attribute effect.
			StopRunSe();
		}
	}

	private void StopRunSe()
	{
		if (this.runAudioSource != null)
		{
			this.runAudioSource.Stop();
			this.runAudioSource = null;
		}
	}

	public void StopCheerSe()
	{
		if (this.cheerAudioSource != null)
		{
			this.cheerAudioSource.Stop();
			this.cheerAudioSource = null;
		}
	}

	private void UpdateNearGoalSe()
	{
		if (!gameController.isStarted || gameController.isGoaled)
		{
			return;
		}

		if (!this.IsMine())
		{
			return;
		}

		// Starts the looping cheer once, when x passes 20 units before goalX; StopCheerSe ends it.
		if (this.transform.localPosition.x > (gameController.goalX - 20) && this.cheerAudioSource == null)
		{
			this.cheerAudioSource = Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_RACE_CHEER, true);
		}
	}
	
	/// <summary>
	/// Clamps the index into range first (with three racers, -1 becomes 0 and 5 becomes 2), then
	/// refreshes which racer is active.
	/// </summary>
	public void SetActiveIndex(int index)
	{
		if (index < 0)
		{
			index = 0;
		}
		if (index > racerList.Count - 1)
		{
			index = racerList.Count - 1;
		}
		activeIndex = index;

		UpdateActiveRacer();
	}

	/// <summary>
	/// In single play the change happens at once; online, every device runs it through
	/// SetActiveRacerInfoRPC.
	/// </summary>
	public void SetActiveRacerInfo(int index)
	{
		if (gameController.IsSingle())
		{
			ChangeCharacter(index);
		}
		else
		{
			view.RPC("SetActiveRacerInfoRPC", PhotonTargets.All, new object[] { index });
		}
	}

	[PunRPC]
	public void SetActiveRacerInfoRPC(int id)
	{
		StartCoroutine(SetActiveRacerInfoWait(id));
	}

	private IEnumerator SetActiveRacerInfoWait(int id)
	{
		// If a skill was used this frame, the change waits one frame.
		if (Time.time == this.useSkillTime)
		{
			yield return null;
		}

		ChangeCharacter(id);
	}

	/// <summary>
	/// Starts a swap. The incoming racer is activated with its collider and mesh off and the change
	/// flag is set; ChangeCharacterRoutine finishes the swap after the longer of the out and in
	/// animations.
	/// </summary>
	private void ChangeCharacter(int nextIndex)
	{
		this.nextIndex = nextIndex;

		// The collider stays off until UpdateActiveRacer turns it on after the swap;
		// UpdateNextRacer turns the mesh on next frame.
		var newRacerCollider = racerList [nextIndex].GetComponent<Collider2D>();
		newRacerCollider.enabled = false;
		racerList [nextIndex].gameObject.SetActive(true);
		racerList [nextIndex].SetShadow (false);
		var newRacerMesh = racerList [nextIndex].GetComponent<MeshRenderer> ();
		newRacerMesh.enabled = false;
		isSetNextRacer = true;

		isChange = true;

		skillManager.ChangeChara();

		PlaySeVisible(50, false);

		momentActiveIndex = nextIndex;

		// The outgoing racer's speed-info lists are cleared so they do not carry over to its next
		// run.
		racerList[activeIndex].speadUpBoardSpeedInfo.Clear();
		racerList[activeIndex].otherSpeedInfo.Clear();

		// While skill-confined, no animation plays and the swap finishes after a zero wait.
		if (!skillManager.isEnterConfine)
		{
			racerList [activeIndex].SetAnimation(Character.AnimationType.OUT);
			racerList [nextIndex].SetAnimation(Character.AnimationType.IN);

			float outTime = racerList[activeIndex].GetAnimationTime(Character.AnimationType.OUT);
			float inTime = racerList[nextIndex].GetAnimationTime(Character.AnimationType.IN);

			StartCoroutine(ChangeCharacterRoutine(Mathf.Max(outTime, inTime), nextIndex));
		}
		else
		{
			StartCoroutine(ChangeCharacterRoutine(0, nextIndex));
		}
	}

	private IEnumerator ChangeCharacterRoutine(float changeTime, int nextIndex)
	{
		yield return new WaitForSeconds(changeTime);

		// Attribute effects are cleared for the incoming racer. The speed then keeps the same
		// share of max speed, divided by 1.25: at speed 8 with maxes 10 and 12, 12 * 0.8 / 1.25 =
		// 7.68.
		affectedAttrIdList.Clear();

		// 速度の調整
		speed = racerList [nextIndex].info.speedMax * 
			(speed / racerList [activeIndex].info.speedMax) 
				/ changeReduceSpeedFactor;

		// キャラクター入れ替え
		activeIndex = nextIndex;
		racerList [activeIndex].SetRunAnimation();
		// The incoming racer runs normally and drops any start-dash state.
		racerList [activeIndex].EndStartDash();

		UpdateActiveRacer();

		// A skill-confined racer stays invisible after the swap.
		if (skillManager.isEnterConfine)
		{
			racerList [activeIndex].GetComponent<MeshRenderer> ().enabled = false;
		}

		// A swap during a jump hands the jump pose and collider handling to the new racer.
		if (isJump == true)
		{
			SetJumper();
		}

		// Outside a jump, the fixed shadow is released.
		if (isJump == false && racerList[activeIndex].IsFixedShadow)
		{
			racerList[activeIndex].SetFixedShadow(false);
		}

		isChange = false;

		this.gameController.ChangedRacer (this);
		racerList [activeIndex].SetShadow (true);

		// A running skill lock is shown again on the main skill button for the new racer.
		if (this.noSkillSignTime > 0f && this.mainSkillButton != null)
		{
			this.mainSkillButton.SetPenaltyActive (true);
		}
	}

	/// <summary>
	/// Only the active racer is shown; its BoxCollider2D is on unless it is jumping.
	/// </summary>
	private void UpdateActiveRacer()
	{
		for (int i = 0; i < racerList.Count; i++)
		{
			racerList[i].SetActive(i == activeIndex);

			if (i == activeIndex)
			{
				racerList[i].GetComponent<BoxCollider2D>().enabled = !isJump;
			}
		}
	}

	/// <summary>
	/// Online the lane change is sent to every device, including this one, through ChangeLaneRPC.
	/// </summary>
	public void ChangeLane(int lane)
	{
		if (gameController.IsSingle())
		{
			ChangeLaneImpl(lane);
		}
		else
		{
			view.RPC("ChangeLaneRPC", PhotonTargets.All, new object[] { lane });
		}
	}

	public void ChangeLaneDirection(int dir, bool enabledReserve = false, bool ignoreTire = false)
	{
		if (UserData.GetRaceData().IsSingle())
		{
			ChangeLaneDir(dir, enabledReserve, ignoreTire);
		}
		else
		{
			// Online only the controlling device sends; on other devices the request does nothing.
			if (this.IsMyControl())
			{
				view.RPC("ChangeLaneDir", PhotonTargets.All, new object[] { dir, enabledReserve, ignoreTire });
			}
		}
	}

	/// <summary>
	/// With enabledReserve, a request made during a lane change is stored and replayed when
	/// MoveLane finishes; otherwise any stored request is dropped.
	/// </summary>
	[PunRPC]
	public void ChangeLaneDir(int dir, bool enabledReserve = false, bool ignoreTire = false)
	{
		if (enabledReserve && IsMovingLane())
		{
			reserveDir = dir;
			return;
		}
		reserveDir = 0;
		// A positive dir calls Up, which lowers the lane index; zero or negative calls Down.
		if (dir > 0)
		{
			Up(ignoreTire);
		}
		else
		{
			Down(ignoreTire);
		}
	}
	
	/// <summary>
	/// Begins an animated move to the given lane, unless movement is blocked or a move is already
	/// running.
	/// </summary>
	private void ChangeLaneImpl(int lane)
	{
		if (!IsEnabledChangeLane())
		{
			return;
		}

		if (IsMovingLane())
		{
			return;
		}

		nowGimmick = -1;
		targetLane = lane;
		targetY = GameController.laneY[lane];
		// The move starts from the current lane's table height, which is where MoveLane's lerp
		// begins.
		moveStartY = GameController.laneY[this.lane];
		moveStartTime = Time.timeSinceLevelLoad;

		if (IsMine())
		{
            gameController.SetTranslucentTimer(false);
        }
	}

	/// <summary>
	/// True only after the start, and only while not spinning, jumping, held by an ant lion or in
	/// either kind of confine.
	/// </summary>
	public bool IsEnabledChangeLane()
	{
		return gameController.isStarted
			&& !isSpin && !isJump && !isEnterAntLion && !isEnterConfine && !skillManager.isEnterConfine;
	}

	/// <summary>
	/// Also true during the lane-change lock, which is how that lock blocks ChangeLaneImpl.
	/// </summary>
	public bool IsMovingLane()
	{
		return targetLane != lane || startLaneChangeNotPossibleTime > 0;
	}

	/// <summary>
	/// Moves one lane at random, steered away from the track edges and from tires; lane 0, for
	/// example, goes to lane 1 unless a tire blocks it.
	/// </summary>
	public void ForceChangeLane()
	{
		if (gameController.networkType != GameController.NetworkType.SINGLE && !IsMine())
		{
			return;
		}

		// Random.Range(0, 2) yields 0 or 1, so the step is -1 or +1.
		int lane = this.lane + UnityEngine.Random.Range(0, 2) * 2 - 1;
		if (this.lane == 0)
		{
			lane = this.lane + 1;
		}
		if (this.lane == gameController.laneNum - 1)
		{
			lane = this.lane - 1;
		}

		// Tile index is x divided by 1.92, truncated, so x = 10 gives tile 5; the two flags check
		// the lane above and the lane below.
		var isExistTire1 = IsExistTire(this.lane, (int)(transform.localPosition.x / 1.92f), true);
		var isExistTire2 = IsExistTire(this.lane, (int)(transform.localPosition.x / 1.92f), false);

		// Gives up when both neighbours have tires or when the only open side is off the track;
		// otherwise it moves away from the tire.
		if ((isExistTire1 && isExistTire2) || (isExistTire1 && !GetCanDown()) || (isExistTire2 && !GetCanUp()))
		{
			return;
		}
		else if (isExistTire1)
		{
			lane = this.lane + 1;
		}
		else if (isExistTire2)
		{
			lane = this.lane - 1;
		}
		ChangeLane(lane);
	}

	/// <summary>
	/// Snaps to the lane without animation. lane and targetLane become equal, so MoveLane does
	/// nothing, and z and depth are set at once.
	/// </summary>
	public void MomentaryChangeLane(int lane)
	{
		nowGimmick = -1;

        targetLane = lane;
		targetY = GameController.laneY[lane];
		moveStartY = GameController.laneY[this.lane];
		moveStartTime = Time.timeSinceLevelLoad;
		if (IsMine())
		{
            gameController.SetTranslucentTimer(false);
        }

        this.lane = lane;
        z = targetY;
        Utility.SetLocalPositionZ(transform, (float)-lane / 100);
	}

	[PunRPC]
	public void ChangeLaneRPC(int l)
	{
		ChangeLaneImpl(l);
	}

	/// <summary>
	/// Advances an animated lane change by lerping z from the start height to the target height
	/// over laneChangeSpeed seconds, with extra time in snow.
	/// </summary>
	private void MoveLane()
	{
		if (targetLane == lane)
		{
			return;
		}

		var permitTime = Time.timeSinceLevelLoad - moveStartTime;
		var reqTime = GameController.laneChangeSpeed;
		
		// A skill-confined slot is pinned to the confine lane's height, and the move is left
		// unfinished.
		if (skillManager.isEnterConfine)
		{
			z = GameController.laneY[skillManager.ConfineLane];
			return;
		}

		//雪の場合 時間を延ばす
		if (gameController.CheckWeather(WeatherData.Type.SNOW)) {
			// Snow adds the weather parameter divided by 1000 seconds; for example, 200 adds 0.2
			// s.
			reqTime += this.gameController.GetWeatherParam(GetActiveRacer().info.master.personality)/1000;
		}

		// The move finishes when z reaches the target or the time runs out; lane, z and depth are
		// then set to the target.
		if (Mathf.Approximately(targetY, z) || permitTime > reqTime)
		{
			lane = targetLane;
			z = targetY;
			Utility.SetLocalPositionZ(transform, (float)-lane / 100);
			//レーンチェンジ中にレーンチェンジ禁止によりレーン移動出来ない場合は次の移動先を継続する
			if (reserveDir != 0f)
			{
				ChangeLaneDir(reserveDir, false, false); // enableReserve == false: 無限ループを防ぐ
			}
			return;
		}

		// For example, 0.1 s into a 0.2 s move, z is halfway between the two lane heights.
		z = Mathf.Lerp(moveStartY, targetY, permitTime / reqTime);
	}

	/// <summary>
	/// Moves to the next lower lane index. It is blocked at lane 0, by a tire in that lane at this
	/// tile unless ignoreTire is set, or when the tutorial screen refuses the flick.
	/// </summary>
	public void Up(bool ignoreTire = false)
	{
		int currentLane = lane;
		currentLane--;

		if (currentLane < 0)
		{
			return;
		}

		if (!ignoreTire)
		{
            var posX = transform.localPosition.x;
            var tileNum = (int)(posX / 1.92f);
            if (this.IsExistTire(this.lane, tileNum, true))
            {
			    return;
		    }
        }

		if (!Tutorial.TutorialScreen.Instance.SetEndFlickAnimation(true))
		{
			return;
		}

		ChangeLaneImpl(currentLane);
	}

	/// <summary>
	/// Mirror of Up toward higher indexes, blocked at laneNum - 1.
	/// </summary>
	public void Down(bool ignoreTire = false)
	{
		int currentLane = lane;
		currentLane++;

		if (currentLane >= gameController.laneNum)
		{
			return;
		}
        
        if (!ignoreTire)
        {
            var posX = transform.localPosition.x;
            var tileNum = (int)(posX / 1.92f);
            if (this.IsExistTire(this.lane, tileNum, false))
            {
                return;
            }
        }

		if (!Tutorial.TutorialScreen.Instance.SetEndFlickAnimation(false))
		{
			return;
		}

		ChangeLaneImpl(currentLane);
	}

	/// <summary>
	/// Checks only the track edges, not tires or locks.
	/// </summary>
	public bool GetCanUp()
	{
		int currentLane = lane;
		currentLane--;

		if (currentLane < 0)
		{
			return false;
		}

		return true;
	}

	public bool GetCanDown()
	{
		int currentLane = lane;
		currentLane++;

		if (currentLane >= gameController.laneNum)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Online with the slot connected, only the controlling device sends SetSpin to every device;
	/// in single play or when disconnected, the spin runs locally.
	/// </summary>
	public void StartSpin(float time)
	{
		//マルチショット時は同期用RPCを呼ぶ
		if (gameController.networkType != GameController.NetworkType.SINGLE && gameController.multiRaceManager.GetIsConnect(this.id))
		{
			if (IsMyControl())
			{
				view.RPC("SetSpin", PhotonTargets.All, new object[] { time });
			}
		}
		else
		{
			SetSpin(time);
		}
		
	}

	[PunRPC]
	private void SetSpin(float time)
	{
		StartCoroutine(Spin(time));
	}

	[PunRPC]
	private void SetFinishSpin()
	{
		StartCoroutine(FinishSpin());
	}

	/// <summary>
	/// The spin length is shortened by the leader skill and scaled by rank, then the closing
	/// animation's length is taken off before the wait.
	/// </summary>
	private IEnumerator Spin(float time)
	{
		if (isSpin)
		{
			yield break;
		}

		CheckLeaderSkillMonmentCondition(LeaderSkillMaster.Condition.SPIN);

		// Waits for any running character change, so the spin applies to the racer that ends up
		// active.
		yield return new WaitWhile(() => isChange);

		// For example, 3 s minus 0.5 s, times a rank rate of 1.2, gives 3 s; with a 0.8 s closing
		// animation the wait is 2.2 s.
		time -= GetLeaderSkillEffectValue(GetActiveRacer().index, LeaderSkillMaster.EffectType.SPIN_SHORTENING);
		time *= GetRanSpinTimeRate();
		isSpin = true;

		gameController.SetSpinCursor(this);

		// The spin effect is shown only for spins longer than 1 s after these adjustments.
		if (time > 1)
		{
			SetVisibleSpin(true);
		}

		var racer = GetActiveRacer();
		var afterTime = racer.GetAnimationTime(Character.AnimationType.SPIN_AFTER);
		//スピンの時間からアフターの時間を引いた時間
		time -= afterTime;
		if (time < 0)
		{
			time = 0;
		}
		racer.StartBlink();

		racer.SetAnimation(Character.AnimationType.SPIN_BEFORE);

		yield return new WaitForSeconds(time);

		//マルチショットの時は同期用RPCを挟む
		if (gameController.networkType == GameController.NetworkType.SINGLE || !gameController.multiRaceManager.GetIsConnect(this.id))
		{
			// Online the finish is sent by the controlling device, so every copy ends together.
			yield return FinishSpin();
		}
		else if (IsMyControl())
		{
			view.RPC("SetFinishSpin", PhotonTargets.All);
		}
	}

	/// <summary>
	/// Plays the closing animation, then clears the spin and sets a new speed from a base value
	/// plus the pre-spin speed scaled by dash bonuses.
	/// </summary>
	private IEnumerator FinishSpin()
	{
		var racer = GetActiveRacer();

		var prevSpeed = speed;
		var afterTime = racer.GetAnimationTime(Character.AnimationType.SPIN_AFTER);
		racer.SetAnimation(Character.AnimationType.SPIN_AFTER, racer.SetRunAnimation);

		yield return new WaitForSeconds(afterTime);
		
		isSpin = false;

		SetVisibleSpin(false);

		gameController.SetSpinCursor(this);

		var baseSpeed = SettingMaster.Get<float>("AFTER_SPIN_BASE_SPEED") / SettingMaster.Get<float>("SPEED_METER_SCALE");
		// speed = base + prevSpeed * (addedDash + leader dash bonus) / divide value; for example,
		// base 5, prev 10, bonus 2 and divide 10 give 7.
		speed = baseSpeed + prevSpeed * ((racer.addedDash + GetLeaderSkillEffectValue(racer.index, LeaderSkillMaster.EffectType.DASH_UP)) /
			SettingMaster.Get<float>("AFTER_SPIN_DIVIDE_VALUE"));

		//マルチショット時は終了時同期にseepを強制
		if (UserData.GetRaceData().IsMulti() && IsMyControl())
		{
			// The controlling device then pushes its position and speed to the others through
			// ForcedSync.
			view.RPC("ForcedSync", PhotonTargets.Others, new object[] { racer.index, transform.localPosition, speed, gameController.GetRaceTime() });
		}
	}

	/// <summary>
	/// Ranks 1 to 4 pick the matching setting key; rank must be in that range.
	/// </summary>
	private float GetRanSpinTimeRate()
	{
		string[] settingKeys = new string[]{ "RANK_1ST_SPIN_TIME_RATE", "RANK_2ND_SPIN_TIME_RATE", "RANK_3RD_SPIN_TIME_RATE", "RANK_4TH_SPIN_TIME_RATE" };
		return SettingMaster.Get<float>(settingKeys[this.rank - 1]);
	}

	/// <summary>
	/// スタミナを更新
	/// </summary>
	/// <param name="dt">前フレームから経過した時間（秒</param>
	private void UpdateStamina(float dt)
	{
		// Benched racers recover stamina and the active one is skipped; nothing recovers before
		// the start or while skill-confined.
		if (!gameController.isStarted || skillManager.isEnterConfine)
		{
			return;
		}

		for (int i = 0; i < racerList.Count; i++)
		{
			if (i == activeIndex)
			{
				continue;
			}

			var stamina = racerList[i];
			// Recovery per second is staminaMax times the recovery rate plus the leader bonus,
			// then multiplied by dt; for example, 100 * 0.05 + 1 = 6.
			var recover = stamina.staminaMax * staminaRecoveryRate;
			//チェンジ待ちリーダースキルのタイム短縮の影響をなくす
			recover += GetLeaderSkillEffectValue(stamina.index, LeaderSkillMaster.EffectType.STAMINA_RECOVER_SHORTENING);
			recover *= dt;

			stamina.AddStamina(recover);
		}
	}

	/// <summary>
	/// スタミナ停止時間を更新
	/// </summary>
	private void UpdateStaminaStop()
	{
		if (racerList == null)
		{
			return;
		}
		// Every racer updates its own stamina-stop timer, active or not.
		racerList.ForEach(r =>
		{
			r.UpdateStaminaStop();
		});
	}

	/// <summary>
	/// ブーストゲージを更新
	/// </summary>
	/// <param name="dt">前フレームから経過した時間（秒</param>
	private void UpdateDash(float dt)
	{
		if (!gameController.isStarted)
		{
			return;
		}

		// Rank 0 means no rank yet, and the gauge does not fill.
		if (this.rank == 0)
		{
			return;
		}

		// Fills maxPower over GetBoostFullTime seconds, so 100 over 12 s is about 8.3 per second.
		// A full time of 0 fills the gauge at once, because the infinite step is clamped.
		dashPower += dt * maxPower / GetBoostFullTime();

		if (maxPower < dashPower)
		{
			dashPower = maxPower;
		}
	}

	/// <summary>
	/// Picks a column of boostFullTime from how soon this racer would close on the one ranked just
	/// ahead, then subtracts the leader skill shortening, floored at 0.
	/// </summary>
	private float GetBoostFullTime()
	{
		var index = 0;

		if (this.rank > 1)
		{
			var nextRankPlayer = gameController.GetPlayerInfoOnRank(this.rank - 1);

			// If no one is ahead or that player has finished, column 2 is used.
			if (nextRankPlayer == null || nextRankPlayer.isGoaled)
			{
				index = 2;
			}
			else
			{
				var myRacerTotalSpeed = GetActiveRacer().totalSpeed;
				var nextRankRacerTotalSpeed = nextRankPlayer.GetActiveRacer().totalSpeed;

				var speedDiff = myRacerTotalSpeed - nextRankRacerTotalSpeed;
				// The x gap is scaled by 40 before being divided by the speed difference.
				var xDiff = (this.transform.localPosition - nextRankPlayer.transform.localPosition).x * 40;

				// With estimateTime = xDiff / speedDiff, xDiff -2 and speedDiff -1 give 2, which
				// picks column 1; a negative result or one above 3 picks column 2.
				var estimateTime = xDiff / speedDiff;

				if (estimateTime < 0 || estimateTime > 3)
				{
					index = 2;
				}
				else if (estimateTime < 3)
				{
					index = 1;
				}
			}
		}

		// For example, rank 2 in column 1 gives 10 s, minus a 1 s leader shortening, so 9 s.
		var waitTime = boostFullTime[this.rank - 1][index] - GetLeaderSkillEffectValue(GetActiveRacer().index, LeaderSkillMaster.EffectType.BOOST_WAIT_SHORTENING);

		return (waitTime > 0) ? waitTime : 0;
	}

	/// <summary>
	/// ブースト回復のビジュアルエフェクト
	/// </summary>
	public void StartRecoverBoostEffect(float increaseRate)
	{
		if (dashButton != null)
		{
			dashButton.StartBoostRecoveryEffect();
		}

		if (IsMine())
		{
			gameController.AddCommentary(CommentaryMaster.Condition.BOOST_UP, null, CommentaryMaster.RaceType.ALL);
		}

		RecoverBoostGauge(increaseRate);
	}

	/// <summary>
	/// ブーストゲージを回復させる
	/// </summary>
	/// <param name="recoverRate">回復率</param>
	public void RecoverBoostGauge(float recoverRate)
	{
		// Zero or negative rates are ignored. The addition is not capped here; UpdateDash clamps
		// the gauge on a later run.
		if (recoverRate <= 0)
		{
			return;
		}

        this.statusBalloon.AddStatus(global::StatusBalloon.BalloonKind.BOOST_UP);
		// For example, rate 25 with maxPower 100 adds 25.
		dashPower += this.maxPower * (recoverRate / 100);
	}

	/// <summary>
	/// ブーストゲージを減らす
	/// </summary>
	/// <param name="decreaseRate">減衰率</param>
	public void DecreaseBoostGauge(float decreaseRate)
	{
		// For example, rate 30 removes 30 of 100; the result is floored at 0.
		dashPower -= this.maxPower * (decreaseRate / 100);
        this.statusBalloon.AddStatus(global::StatusBalloon.BalloonKind.BOOST_DOWN);

		if (dashPower < 0)
		{
			dashPower = 0;
		}
	}

	/// <summary>
	/// Applies the sender's position and speed only if the same character is active here, then
	/// extrapolates by the race time elapsed since syncTime.
	/// </summary>
	[PunRPC]
	public void ForcedSync(int characterIndex, Vector3 syncPos, float syncSpeed, float syncTime)
	{
		if (!gameController.isStarted)
		{
			return;
		}

		if (this.GetActiveIndex() != characterIndex)
		{
			return;
		}

		transform.localPosition = syncPos;
		speed = syncSpeed;
		GetActiveRacer().UpdatePosition(gameController.GetRaceTime() - syncTime);
		// Drops any pending SetPlayerState data so older values do not override this.
		isSyncNextFrame = false;
	}

	/// <summary>
	/// Fires the active racer's skill on every device if it is ready or forceUse is set, then
	/// starts its cooldown; returns whether it fired.
	/// </summary>
	public bool UseSkill(bool forceUse = false)
	{
		// A skill-confined slot cannot use skills.
		if (skillManager.isEnterConfine)
		{
			return false;
		}

		// The delegates here and the names below are two parallel lists of 44 entries in the same
		// order. skill.animationType 1 to 44 selects index animationType - 1, so both lists must
		// change together.
		if (skillActions == null)
		{
			skillActions = new Action<int, int[], int>[]
			{
				(int id,int[] targetIds,int randNum) => {skillManager.ThunderBolt(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.LaneShadow(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Frog(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.GainStatus(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Heal(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Shoot(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.SetOldBarrier(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Bomb(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.CatsEye(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Egg(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.SetTrap(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Oniohashi(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Glove(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.CatFlower(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.ShootFollow(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Tori3D(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.Coffin(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time);},
                (int id,int[] targetIds,int randNum) => {skillManager.Beam(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.Wave(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.Box(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.Snipe(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.FireRing(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.Pudding(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.HealDelay(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time);},
                (int id,int[] targetIds,int randNum) => {skillManager.DoubleShoot(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.Maria(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {skillManager.Rush(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
                (int id,int[] targetIds,int randNum) => {this.skillManager.Athena(id,targetIds, randNum, activeIndex); },
                (int id,int[] targetIds,int randNum) => {skillManager.Theif(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Archer(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Devil(id,lane,transform.localPosition,targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Dragon(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Mushroom(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Mary(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.TsukkomiRobo(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Gentleman(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Jump(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.SetBarrier(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.Boost(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.ConfineShoot(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.ReleaseStatus(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); }, 
				(int id,int[] targetIds,int randNum) => {skillManager.Berserker(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); }, 
				(int id,int[] targetIds,int randNum) => {skillManager.Lumberjack(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); },
				(int id,int[] targetIds,int randNum) => {skillManager.TrapFall(id,lane,transform.localPosition, targetIds, randNum, activeIndex, (float)PhotonNetwork.time); }
			};
		}

		// RPC method names on the SkillManager's PhotonView, in the same order as the delegates
		// above.
		if (rpcNames == null)
		{
			rpcNames = new string[]
			{
				"ThunderBolt",
				"LaneShadow",
				"Frog",
				"GainStatus",
				"Heal",
				"Shoot",
				"SetOldBarrier",
				"Bomb",
				"CatsEye",
				"Egg",
				"SetTrap",
				"Oniohashi",
				"Glove",
				"CatFlower",
				"ShootFollow",
				"Tori3D",
                "Coffin",
                "Beam",
                "Wave",
                "Box",
                "Snipe",
                "FireRing",
                "Pudding",
                "HealDelay",
                "DoubleShoot",
                "Maria",
                "Rush",
				"Athena",
                "Theif",
				"Archer",
				"Devil",
				"Dragon",
				"Mushroom",
				"Mary",
				"TsukkomiRobo",
				"Gentleman",
				"Jump",
				"SetBarrier",
				"Boost",
				"ConfineShoot",
				"ReleaseStatus",
				"Berserker",
				"Lumberjack",
				"TrapFall"
			};
		}

		var skill = GetActiveRacerInfo().skill;
		var racer = GetActiveRacer();

		if (racer.IsEnabledSkill() || forceUse)
		{
			// In single play the skill marker and commentary are shown here; online, UseSkillRPC
			// shows them on the other devices.
			if (gameController.IsSingle())
			{
				this.gameController.ShowSkillExclamation(this.id);
				this.gameController.AddUseSkillCommentary(this);
			}
			else
			{
				view.RPC("UseSkillRPC", PhotonTargets.Others, new object[] { this.id });
			}

			CheckLeaderSkillMonmentCondition(LeaderSkillMaster.Condition.USE_SKILL);

			// Only the local slot records the skill id in the race stats.
			if (IsMine())
			{
				RaceData data = UserData.GetRaceData();
				data.stat.skillIds.Add(skill.id);
			}

			// Targets are chosen once on this device and sent as ids, so every device hits the
			// same players.
			List<Player> targets = skillManager.GetSkillTargets(skill.targetChara, skill.type, skill.animationType);
			int[] targetIds = targets.Select(t => t.id).ToArray();

			// A single random roll from 0 to 99 is drawn here and passed along, so every device
			// uses the same value.
			if (gameController.networkType == GameController.NetworkType.SINGLE)
			{
				// Animation types 45 and above go through the generic SkillEffectRPC path instead
				// of the lists.
				if (skill.animationType >= 45)
				{
					this.skillManager.SkillEffectRPC((int)skill.animationType, this.id, lane, transform.localPosition,
						targetIds, UnityEngine.Random.Range(0, 100), activeIndex, (float)PhotonNetwork.time);
				}
				else
				{
					skillActions[skill.animationType - 1](this.id, targetIds, UnityEngine.Random.Range(0, 100));
				}
			}
			else
			{
				if (skill.animationType >= 45)
				{
					// 名前の変換とか想定して文字列で
					this.skillManager.view.RPC("SkillEffectRPC", PhotonTargets.All, new object[] { (int)skill.animationType, this.id, lane, transform.localPosition,
						targetIds, UnityEngine.Random.Range(0, 100), activeIndex, (float)PhotonNetwork.time });
				}
				else
				{
					// Athena's RPC takes no lane, position or timestamp, so it gets a shorter
					// argument list.
					if (rpcNames[skill.animationType - 1] != "Athena")
					{
						this.skillManager.view.RPC(rpcNames[skill.animationType - 1], PhotonTargets.All,
							new object[] { this.id, lane, transform.localPosition, targetIds, UnityEngine.Random.Range(0, 100), activeIndex, (float)PhotonNetwork.time });
					}
					else
					{
						this.skillManager.view.RPC(rpcNames[skill.animationType - 1], PhotonTargets.All,
							new object[] { this.id, targetIds, UnityEngine.Random.Range(0, 100), activeIndex });
					}
				}
			}

			// Cooldown = waitTime - (skillLevel - 1) * waitTimeLevelUp, minus chargeTime when
			// evolved; for example, 30 - 2 * 2 - 5 = 21.
			float skillChargeReduceTime = (racer.info.master.evolutionLevel > 0) ? racer.info.skill.chargeTime : 0.0f;
			racer.SetSkillWaitTime(skill.waitTime - (racer.info.skillLevel - 1) * racer.info.skill.waitTimeLevelUp - skillChargeReduceTime);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Sent only to other devices; on the local slot's own device the marker is not shown again.
	/// </summary>
	[PunRPC]
	private void UseSkillRPC(int playerId)
	{
		this.gameController.AddUseSkillCommentary(this);
		if (!IsMine())
		{
			this.gameController.ShowSkillExclamation(playerId);
		}
	}

	/// <summary>
	/// Seconds left of the lane shadow; 0 means none.
	/// </summary>
	private float timerLaneShadow;
	[NonSerialized]
	public int downShadowAiLevel;
	[NonSerialized]
	public float downShadowCpuSpeed;
	private Effect laneShadowEffect;
	private int laneShadowEffectId;
	private AudioSource shadowAudio;
	private float shadowClipLength;
	/// <summary>
	/// Set through ResetOctpusAction and run once by ResetLaneShadow.
	/// </summary>
	private Action resetOctopusAction;
	[NonSerialized]
	public bool isOctopus;
	[NonSerialized]
	public bool isForcedReleaseOctopus;
	[NonSerialized]
	public GameObject octopusEffectObject;
	[NonSerialized]
	public bool IsLaneShadow;
	/// <summary>
	/// True while the shadow's closing animation is playing.
	/// </summary>
	private bool isFadeOut;

	/// <summary>
	/// Ends shadow-type effects early. It runs the octopus reset once, speeds up an active shadow's
	/// fade, and shortens the timer to 0.001 s so that UpdateLaneShadow expires it on the next
	/// frame.
	/// </summary>
	public void ResetLaneShadow()
	{
		// Octopusの解除
		if (resetOctopusAction != null)
		{
			resetOctopusAction();
			resetOctopusAction = null;
		}

		// LaneShadowの解除
		if (IsLaneShadow) {
			float forcedSPeed = SettingMaster.Get<float> ("FORCED_LANESHADOW_SPEED");
			shadowSpeed = forcedSPeed;
		}
		// タイマーの解除
		if (timerLaneShadow > 0) {
			timerLaneShadow = 0.001f;
		}
	}

	public bool IsAliveLaneShadowEffect(){
		return 0f < timerLaneShadow;
	}

	public Action ResetOctpusAction
	{
		set
		{
			resetOctopusAction = value;
		}
	}

    /// <summary>
    /// Starts darkness for the given seconds. It is ignored if the slot is already shadowed,
    /// shielded by a SHADOW or SKILL barrier, or held by an octopus.
    /// </summary>
    public void SetLaneShadow(int effectId, float time, int downAiLevel, float downCpuSpeed, string seName = "")
    {
        if (IsLaneShadow || skillManager.IsBarrierState(Skill.Barrier.Type.SHADOW) || skillManager.IsBarrierState(Skill.Barrier.Type.SKILL) || isOctopus)
        {
            return;
        }

        status.Add(Status.DARKNESS);
        IsLaneShadow = true;
        timerLaneShadow = time;
        downShadowAiLevel = downAiLevel;
        downShadowCpuSpeed = downCpuSpeed;

        // The effect, sound and commentary are only for the local slot; other copies just track
        // the state.
        if (IsMine())
        {
			laneShadowEffectId = effectId;
            shadowAudio = PlaySeVisible(seName, true);
			// This effect id is created with a different index argument and loops animation 0; all
			// other ids loop animation 1.
			if (laneShadowEffectId == 200062) {
				laneShadowEffect = this.gameController.effectManager.GetEffect(laneShadowEffectId, transform, 1, false, true, false, delegate
					{
						laneShadowEffect.SetAnimation(0, true, false, null, 1f, false);
					});
			}else {
				laneShadowEffect = this.gameController.effectManager.GetEffect(laneShadowEffectId, transform, 0, false, true, false, delegate
				{
						laneShadowEffect.SetAnimation(1, true, false, null, 1f, false);
				});
			}

			Utility.SetLocalPositionZ (laneShadowEffect.transform, -0.4f);

            this.gameController.AddAilmentCommentary(Status.DARKNESS);
        }
    }

    /// <summary>
    /// Counts the shadow down and clears the AI and speed penalties at zero. On expiry it starts
    /// the fade or clears the flag, and the looped sound stops once the timer is 0.
    /// </summary>
    private void UpdateLaneShadow()
    {
        if (timerLaneShadow > 0)
        {
            timerLaneShadow -= Time.deltaTime;
			if (timerLaneShadow < 0f) {
				timerLaneShadow = 0f;
				downShadowAiLevel = 0;
				downShadowCpuSpeed = 0f;
			}
            // Expiry. On the local device the fade callback clears IsLaneShadow, so it stays true until the fade ends.
            if (timerLaneShadow <= 0)
            {
                if (IsMine() && laneShadowEffectId != 0)
                {
                    laneShadowEffect.SetAnimation(2, false, true, delegate
					{
						IsLaneShadow = false;
						isFadeOut = false;

						shadowSpeed = 1f;
					},shadowSpeed,false);
					Utility.SetLocalPositionZ(laneShadowEffect.transform, -0.4f);
					isFadeOut = true;
                }
                else
                {
                    IsLaneShadow = false;
                }

				laneShadowEffectId = 0;
                status.Remove(Status.DARKNESS);
            }
        }
		// A speed above 1, set by ResetLaneShadow, is applied to the fade every frame.
		if (laneShadowEffect != null && isFadeOut && shadowSpeed > 1) {
			laneShadowEffect.SetAnimationSpeed (shadowSpeed);
		}
        if (shadowAudio != null && timerLaneShadow <= 0)
        {
            SoundManager.StopSe(shadowAudio);
            shadowAudio = null;
        }
    }

    /// <summary>
    /// Only the local slot shows the lane effect.
    /// </summary>
    public void SetLaneSkillEffect(int effectId, int fromLane)
	{
		if (IsMine())
		{
			LaneSkillEffect fx = gameController.CreateLaneSkillEffect().GetComponent<LaneSkillEffect>();
			fx.Init(gameController);
			fx.SetState(effectId, fromLane);
		}
	}

    /// <summary>
    /// Shows the hit effect. Unless a BLOCKER barrier is up, it then applies the boss's penalty for
    /// spinTime seconds: a spin, darkness, a change lock or faster stamina drain.
    /// </summary>
    public void HitBossAttack(BossMaster.Type bossType, float spinTime, int effectId, string shadowSe = "")
	{
		this.gameController.effectManager.GetEffect(
			effectId, this.transform, 0, false, true, true 
		);

		if (!this.skillManager.IsBarrierState(Skill.Barrier.Type.BLOCKER))
		{
			var spin = spinTime;
			if (bossType == BossMaster.Type.USATAUR || bossType == BossMaster.Type.LEVIAUTHAN || bossType == BossMaster.Type.RABBIX)
			{
				StartCoroutine(this.Spin(spin));
			}

			if (bossType == BossMaster.Type.GOBBIT)
			{
                this.SetLaneShadow(BossMaster.LANE_SHADOW_EFFECT_ID, spin, 0, 0, shadowSe);
			}

			if (bossType == BossMaster.Type.RABBINRIR)
			{
				this.LockChange(spin);
			}

			if (bossType == BossMaster.Type.USALISK)
			{
                this.SetStaminaDecreaseRate(spin, STAMINA_DECREASE_RATE);
			}

			if (IsMine())
			{
				RaceData data = UserData.GetRaceData();
				data.stat.bossHitCount++;

				if (bossType != BossMaster.Type.GOBBIT)
				{
					this.gameController.Commentary.AddPlayerCommentary(CommentaryMaster.Condition.HIT_BOSS_ATTACK, "ぬし");
				}
			}
		}
	}

	private static readonly float STAMINA_DECREASE_RATE = 4f;

	[NonSerialized]
	public List<int> affectedAttrIdList = new List<int>(); // 空なら属性効果無し,[0] = 0 で属性なし

	private AttributeState attributeState;
	
	private static float jumpHeight = 0;
	private static float jumpG = 0;

	/// <summary>
	/// 属性状態を更新
	/// </summary>
	private void UpdateAttribute()
	{
		// Recomputes the attribute state every frame after the start, and the last list entry
		// wins. For example, [2, 3] gives 3, which is UP for a racer of attribute 3 and DOWN for
		// any other.
		if (!gameController.isStarted)
		{
			return;
		}

		if (0 < affectedAttrIdList.Count)
		{
			nowAttribute = affectedAttrIdList[affectedAttrIdList.Count - 1];
		}
		else
		{
			this.nowAttribute = 0;
		}

		// Attributes 0 and 7 never produce UP or DOWN.
		bool isAffected = nowAttribute != 0 && nowAttribute != 7;
		int racerAttr = GetActiveRacerInfo().master.attribute;
		var prevValue = attributeState;
		attributeState = isAffected ? (nowAttribute == racerAttr ? AttributeState.UP : AttributeState.DOWN ) : AttributeState.NONE;
		SetVisibleAttributeUp(attributeState == AttributeState.UP);
		// The down icon also shows for attribute 7, for any sand-smoke slowdown, or for a
		// down-speed rate other than 1.
		SetVisibleAttributeDown(attributeState == AttributeState.DOWN || nowAttribute == 7 || this.skillManager.sandSmokeDownSpeedDic.Count > 0 || (this.skillManager.downSpeedRate != 1.0f));

        // The sound and commentary play only on the frame the state turns to UP.
        if (attributeState != prevValue)
        {
			//属性UP状態になった時
			if (attributeState == AttributeState.UP)
            {
                this.PlaySeVisible(49, false);

                if (IsMine())
                {
                    gameController.AddCommentary(CommentaryMaster.Condition.SPEED_UP, null, CommentaryMaster.RaceType.ALL);
                }
            }
        }

        // This commentary is requested on every frame that attribute 7 applies to the local slot.
        if (nowAttribute == 7 && IsMine())
        {
            gameController.AddCommentary(CommentaryMaster.Condition.ABILITY_DOWN, null, CommentaryMaster.RaceType.ALL);
        }
	}

	/// <summary>
	/// Returns 1 for no attribute or swamp. Otherwise it returns the negated param[1] when the
	/// attribute matches the racer, or param[3] when it does not.
	/// </summary>
	public float GetAttributeRate(int racerAttr)
	{
		if (nowAttribute == (int)Attribute.AttributeId.NONE || nowAttribute == (int)Attribute.AttributeId.SWAMP)
		{
			return 1;
		}

		float result = 1;

		//1,2,3,4
		AttributeMaster attributeMaster = MasterData.GetInstance().attributeMaster[nowAttribute.ToString()];

		if (nowAttribute == racerAttr)
		{
			result = -attributeMaster.param[1];
		}
		else
		{
			result = attributeMaster.param[3];
		}

		return result;
	}

	/// <summary>
	/// The speed bonus applies only in UP state.
	/// </summary>
	public float GetAttributeSpeedScale()
	{
		return (this.attributeState == AttributeState.UP) ? SettingMaster.Get<float>("SAME_ATTRIBUTE_SPEED_UP_RATE") : 1f;
 	}

	/// <summary>
	/// Draws an item from box boxId using cumulative weights for the player's rank. Each item's
	/// weight is added in turn, and the first whose running total exceeds randNum wins; weights 30
	/// and 50 with randNum 45 give the second item.
	/// </summary>
	[PunRPC]
	public void OpenHiyokoBox(int rank, int randNum, int boxId)
	{
		int itemId = 0;
		int rankNum = 0;

		var hiyokoBoxMasters = MasterData.GetInstance().hiyokoBoxMaster;

		foreach (var masterFromItemType in hiyokoBoxMasters)
		{
			if (!masterFromItemType.Value.ContainsKey(boxId))
			{
				continue;
			}

			// The weight column comes from GetHiyokoBoxRank for the current player count and rank.
			rankNum += int.Parse(masterFromItemType.Value[boxId].rank[GetHiyokoBoxRank(gameController.GetPlayers().Count, rank)].value);

			if (randNum < rankNum)
			{
				itemId = masterFromItemType.Key;
				break;
			}
		}

		//不正エラー対策
		if (itemId == 0)
		{
			// itemId 0 means no weight covered randNum or no item lists this box, so nothing is
			// given.
			return;
		}

		// CPU slots hand the item to their AI. A human slot adds it only on its own device, where
		// a preselected item id from the race scenario replaces the drawn one if it is above 0.
		if (type == ControlType.CPU)
		{
			GetActiveRacer().enemyAi.AddItemEnemy(this, itemId);
		}
		else
		{
			if (this.IsMine())
			{
				var selectedId = this.gameScene.RaceScenario.GetItemSelcectID();
				if (selectedId > 0)
				{
					itemId = selectedId;
				}
				itemButton.AddItemPlayer(this, itemId);
			}
		}
	}

	/// <summary>
	/// Maps a rank to a 0-based weight column through a row chosen by player count and finished
	/// players. The offsets are 0, 2 and 5 for 2, 3 and any other count, so 3 players with 1
	/// finished uses row 3.
	/// </summary>
	private int GetHiyokoBoxRank(int maxPlayer, int nowRank)
	{
		var hiyokoBoxRanks = MasterData.GetInstance().hiyokoBoxRankMaster;

		int rank = 0;
		int indexOffset = maxPlayer == 2 ? 0 : maxPlayer == 3 ? 2 : 5;
		HiyokoBoxRankMaster hiyokoBoxRank = hiyokoBoxRanks[indexOffset + gameController.goaledPlayerCount];

		int[] rankUp = { hiyokoBoxRank.rank_1,
			hiyokoBoxRank.rank_2,
			hiyokoBoxRank.rank_3,
			hiyokoBoxRank.rank_4 };
		// Values outside 1 to 4 fall back to 4, so the result is always 0 to 3.
		rank = rankUp[nowRank - 1];

		if (rank < 1 || rank > 4)
		{
			rank = 4;
		}

		return rank - 1;
	}

	public void UseItem()
	{
		if (gameController.IsSingle())
		{
			UseItem(this.itemId.ToString());
		}
		else
		{
			// Online, every device runs UseItem(string) through the RPC.
			view.RPC("UseItem", PhotonTargets.All, new object[]{this.itemId.ToString()});
		}
	}

	[PunRPC]
	public void UseItem(string itemId)
	{
		itemManager.Use(itemId);
	}

	public void EnterStaminaRecoveryBox(int gimmickPositionId)
	{
		if (gameController.IsSingle())
		{
			EnterStaminaRecoveryBoxRPC(gimmickPositionId);
		}
		else
		{
			// Online only the controlling device sends, and every device applies the box to its
			// copy of the active racer.
			if (this.IsMyControl())
			{
				view.RPC("EnterStaminaRecoveryBoxRPC", PhotonTargets.All, new object[] { gimmickPositionId });
			}
		}
	}

	[PunRPC]
	private void EnterStaminaRecoveryBoxRPC(int gimmickPositionId)
	{
		// The gimmick is looked up by position id on each device.
		var gimmick = gameController.gimmickManager.GetGimmick(gimmickPositionId);
		gimmick.EnterStaminaRecoveryBox(GetActiveRacer());
	}

	public void AmmoHit(int ammoId, int type)
	{
		if (gameController.IsSingle())
		{
			AmmoHitRPC(ammoId, type);
		}
		else
		{
			if (this.IsMyControl())
			{
				view.RPC("AmmoHitRPC", PhotonTargets.All, new object[] { ammoId, type });
			}
		}
	}

	[PunRPC]
	private void AmmoHitRPC(int ammoId, int type)
	{
		var ammo = gameController.ammoManager.GetAmmo(ammoId, (Ammo.AmmoType)type);
		// Ammo that cannot be found is ignored.
		if (ammo != null) ammo.Hit(GetActiveRacer());
    }

	private IEnumerator WaitShoot(int ammoId,int type)
    {
		for (int i = 0; i < 1; i++)
        {
			var ammo = gameController.ammoManager.GetAmmo(ammoId, (Ammo.AmmoType)type);
			if (ammo != null)
			{
				ammo.Hit(GetActiveRacer());
				yield break;
			}
			yield return null;
        }
    }

	/// <summary>
	/// Online, the hit is sent by the device controlling the trap's owner, not by the device of the
	/// player who was hit.
	/// </summary>
	public void TrapHit(int trapId)
	{
		var trap = gameController.trapManager.GetTrap(trapId);

		if (gameController.IsSingle())
		{
			TrapHitRPC(trapId);
		}
		else
		{
			if (trap.Owner.player.IsMyControl())
			{
				view.RPC("TrapHitRPC", PhotonTargets.All, new object[] { trapId });
			}
		}
	}

	[PunRPC]
	private void TrapHitRPC(int trapId)
	{
		StartCoroutine(WaitTrap(trapId));
	}

	/// <summary>
	/// Retries for up to three frames until the trap is found on this device; if it is never found,
	/// the hit is dropped.
	/// </summary>
	private IEnumerator WaitTrap(int trapId)
	{
		for (int i = 0; i < 3; i++)
		{
			var trap = gameController.trapManager.GetTrap(trapId);
			if (trap != null)
			{
				trap.Hit(GetActiveRacer());
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// 汗エフェクト表示切り替え
	/// </summary>
	public void SetVisibleSweat(bool b)
	{
		// No effect icon is shown while the racer plays its OUT animation; the same rule holds in
		// the other SetVisible methods.
		var data = GetActiveRacer();
		if (data.GetCurrentAnimationType() == Character.AnimationType.OUT)
		{
			b = false;
		}
		// The icon is repositioned only when it turns on: 1.2 units right of the bounds' left edge
		// and 1 unit below their centre.
		var isActiveOff = b && !sweatAnimation.gameObject.activeSelf;

		sweatAnimation.gameObject.SetActive(b);
		//表示を開始したら位置を調整
		if (isActiveOff)
		{
			var racer = this.GetActiveRacer();
			var bounds = racer.bounds;
			var min_x = bounds.min.x + 1.2f;
			var mid_y = bounds.center.y - 1.0f;
			Utility.SetLocalPosition(sweatAnimation.transform, min_x, mid_y, float.NaN);
		}
	}

	public void SetVisibleAttributeUp(bool b)
	{
		if (GetActiveRacer().GetCurrentAnimationType() == Character.AnimationType.OUT)
		{
			b = false;
		}
		attributeUpAnimation.gameObject.SetActive(b);
	}

	public void SetVisibleAttributeDown(bool b)
	{
		if (GetActiveRacer().GetCurrentAnimationType() == Character.AnimationType.OUT)
		{
			b = false;
		}
		attributeDownAnimation.gameObject.SetActive(b);
	}

	/// <summary>
	/// 衝突エフェクト
	/// </summary>
	public void SetVisibleCrash(bool b)
	{
		if (GetActiveRacer().GetCurrentAnimationType() == Character.AnimationType.OUT)
		{
			b = false;
		}
		crachAnimation.gameObject.SetActive(b);
		if (b)
		{
			crachAnimation.state.SetAnimation(1, "animation", false);
			// The handler unsubscribes itself and hides the effect when the animation completes.
			crachAnimation.state.Complete += OnCompleteCrashAnimation;
		}
	}

	private void OnCompleteCrashAnimation(Spine.TrackEntry trackEntry)
	{
		crachAnimation.state.Complete -= OnCompleteCrashAnimation;
		SetVisibleCrash(false);
	}

	/// <summary>
	/// スピンエフェクト表示切り替え
	/// </summary>
	public void SetVisibleSpin(bool isDisplay)
	{
		if (GetActiveRacer().GetCurrentAnimationType() == Character.AnimationType.OUT)
		{
			isDisplay = false;
		}

		// Showing plays "in" and then loops "normal"; hiding plays "out" and then deactivates, but
		// only if the effect is visible.
		if (isDisplay)
		{
			spinAnimation.gameObject.SetActive(true);
			spinAnimation.state.SetAnimation(1, "in", false);
			spinAnimation.state.Complete += OnCompleteSpinAnimation;
		}
		else if (spinAnimation.gameObject.activeSelf)
		{
			spinAnimation.state.SetAnimation(1, "out", false);
			spinAnimation.state.Complete += OnCompleteSpinOutAnimation;
		}
	}
	private void OnCompleteSpinAnimation(Spine.TrackEntry trackEntry)
	{
		spinAnimation.state.Complete -= OnCompleteSpinAnimation;

		spinAnimation.state.SetAnimation(1, "normal", true);
	}
	private void OnCompleteSpinOutAnimation(Spine.TrackEntry trackEntry)
	{
		spinAnimation.state.Complete -= OnCompleteSpinOutAnimation;

		spinAnimation.gameObject.SetActive(false);
	}

	/// <summary>
	/// キャラクター同士の衝突演出を表示
	/// </summary>
	public void SetVisibleHit(bool b)
	{
		if (GetActiveRacer().GetCurrentAnimationType() == Character.AnimationType.OUT)
		{
			b = false;
		}
		hitAnimation.gameObject.SetActive(b);
		if (b)
		{
			hitAnimation.state.SetAnimation(1, "effect_clash", false);
			hitAnimation.state.Complete += OnCompleteHitAnimation;
		}
	}
	private void OnCompleteHitAnimation(Spine.TrackEntry trackEntry)
	{
		hitAnimation.state.Complete -= OnCompleteHitAnimation;
		SetVisibleHit(false);
	}

	/// <summary>
	/// A jump needs the race started and no spin, jump, ant-lion hold, confine or coffin state.
	/// </summary>
	public bool IsEnabledJump()
	{
		return gameController.isStarted
			&& !isSpin && !isJump && !isEnterAntLion && !isEnterConfine && !GetActiveRacer().IsCoffinState;
	}

	/// <summary>
	/// Starts a jump from y = 0; UpdateJump then moves y along a parabola.
	/// </summary>
	public void StartJump()
	{
		if (!IsEnabledJump())
		{
			return;
		}

		if (IsMine())
		{
			gameController.AddCommentary(CommentaryMaster.Condition.JUMP, null, CommentaryMaster.RaceType.ALL);
		}

		PlaySeVisible(55, false);

		jumpStartTime = Time.timeSinceLevelLoad;
		isJump = true;
		y = 0;
		SetJumper();
	}

	/// <summary>
	/// Caches the jumper and its collider so UpdateJump can restore them on landing; also called
	/// when a racer is swapped in mid-jump.
	/// </summary>
	private void SetJumper()
	{
		jumper = GetActiveRacer();

		jumper.SetFixedShadow(true);
		jumper.SetAnimation(Character.AnimationType.SKILL, jumper.SetRunAnimation);

		jumperCollider = jumper.GetComponent<BoxCollider2D>();
		jumperCollider.enabled = false;
	}

	/// <summary>
	/// The landing boost is stored only if the jump can start.
	/// </summary>
	public void StartJumpAndBoost(float time)
	{
		if (IsEnabledJump())
		{
			afterJumpBoostTime = time;
		}

		StartJump();
	}

	private void UpdateJump()
	{
		// On a jump stand, y climbs with the distance run: size (4, 1) and 2 units in give y =
		// 0.5. Past size.x the stand ends and y returns to 0, and the normal jump is not updated
		// that frame.
		if (isEnterJumpStand)
		{
			//開始からの移動距離
			var dist = this.transform.localPosition.x - overJumpStandX;
			//ジャンプ台の描画領域を抜けたらそっちの計算をやめる
			if (dist > jumpStandSize.x)
			{
				isEnterJumpStand = false;
				y = 0;
			}
			else
			{
				//ジャンプ台の描画範囲内
				y = jumpStandSize.y * dist / jumpStandSize.x;
			}
			return;
		}

		if (isJump)
		{
			var jumpTime = Time.timeSinceLevelLoad - jumpStartTime;
			// Skips the first frame, when y would be 0 and the jump would end at once.
			if (jumpTime == 0)
			{
				return;
			}
			// A launch speed of sqrt(2hg) peaks at height h. With h = 2 and g = 8 the speed is
			// about 5.66, the peak comes at 0.71 s, and y falls back to 0 at about 1.41 s.
			y = Mathf.Sqrt(2 * jumpHeight * jumpG) * jumpTime - 0.5f * jumpG * jumpTime * jumpTime;

			// The shadow is shifted down by y so it stays on the ground.
			jumper.SetShadowPositionY(-y);

			if (y > 0)
			{
				return;
			}

			// Landing: y is reset, the collider turned back on, the shadow released and any stored
			// boost started.
			y = 0;
			isJump = false;

			jumperCollider.enabled = true;

			jumper.SetFixedShadow(false);

			if (afterJumpBoostTime > 0)
			{
				GetActiveRacer().AfterJumpDash(afterJumpBoostTime);
				afterJumpBoostTime = 0;
			}

		}
	}

	private float jumpStartTime;
	private BoxCollider2D jumperCollider;
	private Character jumper;

	//ジャンプ台開始位置
	private float overJumpStandX;
	/// <summary>
	/// Size of the jump stand, with x its length and y its height; overJumpStandX is where the
	/// racer entered it.
	/// </summary>
	private Vector2 jumpStandSize;

	public void EnterJumpStand(Vector2 v)
	{
		// A stand already running is not restarted.
		if (isEnterJumpStand)
		{
			return;
		}
		jumpStandSize = v;
		overJumpStandX = this.transform.localPosition.x;
		isEnterJumpStand = true;
	}

	/// <summary>
	/// On hitting a tire, speed drops unless a GIMMICK barrier, boost or after-jump boost is
	/// active; then the racer is steered into a neighbouring lane.
	/// </summary>
	public void HitTireBarrier(int tileNum, int laneNum, float param)
	{
		var racer = GetActiveRacer();

		//バリアとディスタートでタイヤを回避した時は 速度が下がらない
		if (!skillManager.IsBarrierState(Skill.Barrier.Type.GIMMICK)
			&& !racer.isBoost
			&& !racer.isAfterJumpBoost)
		{
			// For example, param 60 keeps 60% of the speed.
			this.speed *= param / 100;
			racer.StartBlink();
			racer.SetAnimation(Character.AnimationType.HIT, racer.SetRunAnimation);
			if (IsMine())
			{
				RaceData data = UserData.GetRaceData();
				data.stat.hitObstacleCount++;
			}
		}

		//回避システム
		bool isExistTire1 = IsExistTire(laneNum, tileNum, true) || IsExistTire(laneNum, (int)(transform.localPosition.x / 1.92f), true);
		// Each flag counts a tire at either the hit tile or the racer's current tile.
		bool isExistTire2 = IsExistTire(laneNum, tileNum, false) || IsExistTire(laneNum, (int)(transform.localPosition.x / 1.92f), false);

		//上下端にレーンがない出口がタイヤ
		if (!GetCanUp())
		{
			// At the top edge -1 calls Down, and at the bottom edge 1 calls Up; both skip the tire
			// check.
			ChangePlayerLaneOnTire(-1, true);
		}
		else if (!GetCanDown())
		{
			ChangePlayerLaneOnTire(1, true);
		}
		//単レーンで前後にタイヤがある時
		else if (isExistTire1)
		{
			ChangePlayerLaneOnTire(-1, false);	//下へ移動
		}
		else if (isExistTire2)
		{
			ChangePlayerLaneOnTire(1, false);	//上へ移動
		}
		//上下端に出口があるレーンがなくかつ上下にタイヤがない時はランダムに選択(レーン上2本タイヤ等の時に有効)
		else
		{
			// Random.Range(0, 2) gives 0 or 1; 0 calls Down and 1 calls Up.
			int rand = UnityEngine.Random.Range(0, 2);
			ChangePlayerLaneOnTire(rand, false);	//下へ移動など
		}
	}

	private void ChangePlayerLaneOnTire(int num, bool ignoreTire)
	{
		this.ChangeLaneDirection(num, false, ignoreTire);
	}

	/// <summary>
	/// Looks for a TIRE_BARRIER gimmick at tileNum in the lane just above (index - 1) or just below
	/// (index + 1) the slot's current lane.
	/// </summary>
	public bool IsExistTire(int laneNum, int tileNum, bool isCheckUpLane)
	{
		var info = gameController.gimmickManager.gimmickList;

		return info.Exists(g => {
			return g.type == GimmickMaster.TIRE_BARRIER && g.tileNum == tileNum && g.lane == this.lane + (isCheckUpLane ? -1 : 1);
		});
	}

	// 閉じ込められフラグをPlayerにいれておいて、毎フレーム
	// それで ジャンプ台と同じように移動を制御する

	private Vector3 confinePosition;
	/// <summary>
	/// Taps still needed to escape; each OnClickConfineRPC takes one.
	/// </summary>
	private int confineCount;
	/// <summary>
	/// Whether the racer creeps forward while held; see UpdateConfine.
	/// </summary>
	private bool confineEnableMove;
	/// <summary>
	/// Run once by EscapeConfineRPC when the hold ends.
	/// </summary>
	private Action confineEscapeAction;
	private string confineSeName;
	/// <summary>
	/// When set, escaping a confine does not trigger the usual jump.
	/// </summary>
	[NonSerialized]
	public bool isReservedConfine = false;
	/// <summary>
	/// positionIndex of the last confine, so the same one does not catch the racer twice; -1 means
	/// none.
	/// </summary>
	private int confineLastIndex;

	/// <summary>
	/// 閉じ込め開始
	/// </summary>
	[PunRPC]
	private void EnterConfineRPC(Vector3 position, int count, string seName, int confineLane, int positionIndex = -1, bool isMove = true)
	{
		if (this.isEnterConfine)
		{
			return;
		}
		//閉じ込まれた時に 他のレーンに移動中の時は自分用判定のレーン変更をする(橋の下など)
		if (targetLane != lane)
		{
			// A racer caught mid lane change is placed on confineLane at once.
			this.lane = confineLane;
			this.targetLane = lane;
		}
		//まだ移動中の時はキャンセル
		if (targetLane != lane && targetLane != confineLane)
		{
			return;
		}
		//前回閉じ込められた場所と同じところで閉じ込められた時はキャンセル
		if (positionIndex >= 0 && confineLastIndex >= 0 && confineLastIndex == positionIndex)
		{
			return;
		}
		confineLastIndex = positionIndex;

		this.isEnterConfine = true;

		this.confinePosition = position;
		this.confineCount = count;
		this.confineSeName = seName;
		//棺桶で捨てられないでレーン移動できるフラグ
		confineEnableMove = isMove;
		// The local slot shows the tap count.
		if (IsMine())
		{
			gameController.CountBalloon(confineCount);
		}
	}

	/// <summary>
	/// The escape action is stored on every device that calls this. The hold itself starts through
	/// EnterConfineRPC, which online is sent only by the controlling device.
	/// </summary>
	public void EnterConfine(Vector3 position, int count, string seName, int confineLane, int positionIndex = -1, bool isMove = true, Action escapeAction = null)
	{
		//Actionは受け取っておいて
		this.confineEscapeAction = escapeAction;

		if (this.gameController.IsSingle())
		{
			EnterConfineRPC(position, count, seName, confineLane, positionIndex, isMove);
		}
		else
		{
			if (IsMyControl())
			{
				//MULTIの時は棺桶にいれるために別デバイス（スキル受けた側から 受けられた側にRPCをしないといけないので
				view.RPC("EnterConfineRPC", PhotonTargets.All, new object[] { position, count, seName, confineLane, positionIndex, isMove });
			}
		}
	}

	//コフィン開けられて閉じ込められ系スキルの効果が終わった時の処理
	[PunRPC]
	private void EscapeConfineRPC()
	{
		// Ends the hold: speed is set to 100, the stored escape action runs, and a jump follows
		// unless isReservedConfine is set.
		isEnterConfine = false;

		speed = 100;

		
		if (confineEscapeAction != null)
		{
			confineEscapeAction();
		}

		//棺桶勝負に巻き込まれてない時に 閉じ込め系が終わった時にジャンプ
		if (!isReservedConfine)
		{
			StartJump();
		}
	}

	/// <summary>
	/// While held with movement allowed, the racer creeps right at 0.3 units per second up to the
	/// confine x, where it is clamped; 0.5 s adds 0.15.
	/// </summary>
	private void UpdateConfine(float dt)
	{
		if (!isEnterConfine)
		{
			return;
		}

		if (!confineEnableMove)
		{
			return;
		}

		if (this.transform.localPosition.x > confinePosition.x)
		{
			var temppos = this.transform.localPosition;
			temppos.x = confinePosition.x;
			this.transform.localPosition = temppos;
		}
		else
		{
			this.transform.localPosition += Vector3.right * InconfineSpeed * dt;
		}
	}

	//閉じ込められた時の移動速度
	private static readonly float InconfineSpeed = 0.3f;

	//バルーン押した時
	public void OnClickConfine()
	{
		// Online, the tap goes to every device as a buffered RPC.
		if (UserData.GetRaceData().IsMulti())
		{
			view.RPC("OnClickConfineRPC", PhotonTargets.AllBuffered, new object[] {  });
		}
		else
		{
			OnClickConfineRPC();
		}
	}

	[PunRPC]
	private void OnClickConfineRPC()
	{
		//閉じ込め中にしか動作しないように
		if (confineCount <= 0)
		{
			return;
		}

		//バルーンの数を減らす
		confineCount--;

		//ゲージを減らして
		if (IsMine())
		{
			// The count goes down by one per tap; the local slot updates the counter and plays the
			// tap sound.
			gameController.CountBalloon(confineCount);
			Game.Sound.SoundPlayer.PlaySe(confineSeName);
		}

		// At zero the escape runs; online it is sent by the controlling device.
		if (confineCount == 0)
		{
			if (gameController.IsSingle())
			{
				EscapeConfineRPC();
			}
			else
			{
				if (IsMyControl())
				{
					view.RPC("EscapeConfineRPC", PhotonTargets.All);
				}
			}
		}
	}

	// ----ここからバズーカアントリオンの話-----------------

	private Vector3 antLionPosition;
	/// <summary>
	/// Taps still needed to escape the ant lion.
	/// </summary>
	private int antLionCount;
	private bool antLionEnableMove;
	private Action antLionEscapeAction;
	private string antLionSeName;
	private int antLionLastIndex;
	private bool forcedEscapeAntLion = false; //アントリオン抜け出し中に同期がかかってきた時の処理に使う
	/// <summary>
	/// When set, escaping the ant lion does not trigger the usual jump.
	/// </summary>
	[NonSerialized]
	public bool isReservedCoffin;

	/// <summary>
	/// Starts an ant-lion hold locally, with the same lane snap and repeat check as
	/// EnterConfineRPC; unlike a confine, it is not sent as an RPC here.
	/// </summary>
	public void EnterAntLion(Vector3 position, int count, string seName, int antLionLane, int positionIndex = -1, bool isMove = true, Action escapeAction = null)
	{
		//既に捕まっている時はキャンセル
		if (this.isEnterAntLion)
		{
			return;
		}
		//閉じ込まれた時に 他のレーンに移動中の時は自分用判定のレーン変更をする(橋の下など)
		if (targetLane != lane)
		{
			this.lane = antLionLane;
			this.targetLane = lane;
		}
		//まだ移動中の時はキャンセル
		if (targetLane != lane && targetLane != antLionLane)
		{
			return;
		}
		//前回閉じ込められた場所と同じところで閉じ込められた時はキャンセル
		if (positionIndex >= 0 && antLionLastIndex >= 0 && antLionLastIndex == positionIndex)
		{
			return;
		}
		antLionLastIndex = positionIndex;

		isEnterAntLion = true;
		antLionPosition = position;
		antLionCount = count;
		antLionEnableMove = isMove;
		antLionSeName = seName;
		if (IsMine())
		{
			gameController.CountBalloon(antLionCount);
		}
		this.antLionEscapeAction = escapeAction;
	}

	/// <summary>
	/// Ends the hold when the taps run out or a remote state forces it; otherwise it creeps the
	/// racer toward the ant lion's x, as UpdateConfine does.
	/// </summary>
	private void UpdateAntLion(float dt)
	{
		if (!isEnterAntLion)
		{
			return;
		}

		if (antLionCount <= 0 || forcedEscapeAntLion)
		{
			this.isEnterAntLion = false;

			speed = 100;

			// A normal escape jumps and snaps z to the lane height; a forced one does neither.
			if (!isReservedCoffin && !forcedEscapeAntLion)
			{
				this.StartJump();
				z = GameController.laneY[lane];
			}
			// The forced flag is consumed here.
			forcedEscapeAntLion = false;

			if (this.antLionEscapeAction != null)
			{
				this.antLionEscapeAction();
			}
			return;
		}

		if (!antLionEnableMove)
		{
			return;
		}

		if (this.transform.localPosition.x > antLionPosition.x)
		{
			var temppos = this.transform.localPosition;
			temppos.x = antLionPosition.x;
			this.transform.localPosition = temppos;
		}
		else
		{
			this.transform.localPosition += Vector3.right * InconfineSpeed * dt;
		}
	}

	/// <summary>ギミック特殊処理</summary>
	private void UpdateGimmick()
	{
		//キャラチェンジ強制
		if (this.startCharacterForcedChangeTime > 0f)
		{
			//　初回をキャラチェンジ句表示のみにするためにインターバルを足すタイミングを変更
			if ((Time.time - this.startCharacterForcedChangeTime) >= this.characterForcedChangeInterval)
			{
				// Each time the elapsed time passes the interval, the selector starts a switch and
				// the interval grows by its start value, so with 3 s a human slot changes at 3, 6
				// and 9 s.
				if (this.racerSelector != null && this.mainSkillButton != null)
				{
					this.racerSelector.StartCharaSwitching(this.mainSkillButton);
					this.characterForcedChangeInterval += this.startCharacterForcedChangeInterval;
				}

				if (type == ControlType.CPU && this.GetActiveRacer().IsEnabledForcedChange())
				{
					// CPU slots pick one of the other two racers: index 2 plus 1 or 2, modulo 3,
					// gives 0 or 1.
					var nextIdx = (this.GetActiveRacer().index + UnityEngine.Random.Range(1, 3)) % 3;
					this.SetActiveRacerInfo(nextIdx);

					this.characterForcedChangeInterval += this.startCharacterForcedChangeInterval;
				}
			}

			// The penalty ends once the elapsed time reaches the accumulated duration.
			if ((Time.time - this.startCharacterForcedChangeTime) >= this.characterForcedChangeTime)
			{
				this.characterForcedChangeTime = 0;
				this.startCharacterForcedChangeTime = 0;
			}
		}


		//レーンチェンジ不可
		if (this.startLaneChangeNotPossibleTime > 0f
			&& (Time.time - this.startLaneChangeNotPossibleTime) >= this.laneChangeNotPossibleTime)
		{
			// The lane lock ends once its duration has passed, and then it no longer counts in
			// IsMovingLane.
			this.startLaneChangeNotPossibleTime = 0;
			this.laneChangeNotPossibleTime = 0;
			this.isLaneChangeNotPossible = false;
		}

		//キャラチェンジ不可
		if (this.startCharaChangeNotPossibleTime > 0f
			&& (Time.time - this.startCharaChangeNotPossibleTime) >= this.charaChangeNotPossibleTime)
		{
			// Ending the change lock removes the sub-button penalty marks and the selector flag.
			for (int i = 0; i < this.subSkillButtons.Length; i++)
			{
				if (this.subSkillButtons[i] != null)
				{
					this.subSkillButtons[i].SetPenaltyActive(false);
				}
			}
			if (this.racerSelector != null)
			{
				this.racerSelector.IsCharaChangeNotPossible = false;
			}
			this.startCharaChangeNotPossibleTime = 0;
			this.charaChangeNotPossibleTime = 0;
			this.isCharaChangeNotPossible = false;
		}
	}

	/// <summary>バルーン押した時</summary>
	public void OnClickAntLion()
	{
		if (UserData.GetRaceData().IsMulti())
		{
			// Uses the same tap path as a confine, but the escape happens in UpdateAntLion when
			// the count reaches 0.
			view.RPC("OnClickAntLionRPC", PhotonTargets.AllBuffered, new object[] { });
		}
		else
		{
			OnClickAntLionRPC();
		}
	}

	[PunRPC]
	private void OnClickAntLionRPC()
	{
		//閉じ込め中にしか動作しないように
		if (this.antLionCount <= 0)
		{
			return;
		}

		//バルーンの数を減らす
		this.antLionCount--;

		//ゲージを減らして
		if (this.IsMine())
		{
			this.gameController.CountBalloon(this.antLionCount);
			Game.Sound.SoundPlayer.PlaySe(this.antLionSeName);
		}
	}

	/// <summary>
	/// Turns on the incoming racer's mesh one frame after ChangeCharacter hid it.
	/// </summary>
	void UpdateNextRacer()
	{
		if (isSetNextRacer)
		{
			var newRacerMesh = racerList[nextIndex].GetComponent<MeshRenderer>();
			newRacerMesh.enabled = true;
			isSetNextRacer = false;
		}
	}
}
