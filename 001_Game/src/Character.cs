/*
 * Simulates one racer character each frame during a race: it adds up acceleration and speed caps,
 * turns speed into movement of the owning player's transform, drains and clamps stamina, and
 * counts down the skill cooldown. Several kinds of boost (dash, after-jump, start dash, speed-up
 * board, other gimmicks, attribute scale) each add a max-speed bonus while they are active; when
 * one ends it stores a per-frame decrement that UpdateGainMaxSpeed uses to drain the bonus.
 * Collisions come in through the 2D trigger callbacks and are sent on by tag; hits against other
 * characters use weight tables and set a one-shot speed penalty that the next UpdatePosition
 * applies. SetRacer must run before Update can do anything, because info and player are only
 * assigned there. Animations play on Spine track 1 with a one-shot completion callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Util;
using Race.Item;
using Skill;
using Spine;
using Spine.Unity;
using UnityEngine;

public class Character : MonoBehaviour
{
	/// <summary>
	/// Every value from WIN upward indexes ANIMATION_NAMES, so the order here must match that
	/// array; NONE (-1) is only the starting state and must never reach SetAnimation's array
	/// lookup.
	/// </summary>
	public enum AnimationType
	{
		NONE = -1,
		WIN,
		DASH,
		FATIGUE,
		HIT,
		IN,
		OUT,
		SKILL,
		STAY,
		SPIN_BEFORE,
		SPIN_AFTER
	}

	/// <summary>
	/// Used in three places: stamina below staminaMax / 10 scales speed down, 10 is the speed floor
	/// when not boosting, and UpdateShadow uses it as the divisor for shadow growth.
	/// </summary>
	private const float STAMINA_MIN_SPEED = 10f;// 基礎スタミナ最小速度
	/// <summary>
	/// Indexed [own weightType - 1][target weightType - 1], so weightType must be 1 to 4. Every
	/// entry is zero, so the racer behind in a same-lane hit takes no penalty from it.
	/// </summary>
	private static readonly float[][] frontHitRate = { new float[4], new float[4], new float[4], new float[4] }; // 自分の斜め前にいる敵にぶつかった時のスピード低下率
	/// <summary>
	/// A rate of 1 or more makes the racer spin instead of slowing down. Example: own weight 1
	/// against target weight 1 gives 0.5; if the target is boosting, GetHitSpeedRate doubles it to
	/// 1.0, which causes a spin.
	/// </summary>
	private static readonly float[][] backHitRate = { new float[] { 0.5f, 1, 1, 1 }, new float[] { 0.4f, 0.4f, 1, 1 }, new float[] { 0.1f, 0.1f, 0.1f, 1 }, new float[] { 0.05f, 0.05f, 0.05f, 0.05f } }; // 自分の後ろにいる敵にぶつかった時のスピード低下率
	/// <summary>
	/// Same layout and values as backHitRate; used whenever the two racers are in different lanes.
	/// </summary>
	private static readonly float[][] sideHitRate = { new float[] { 0.5f, 1, 1, 1 }, new float[] { 0.4f, 0.4f, 1, 1 }, new float[] { 0.1f, 0.1f, 0.1f, 1 }, new float[] { 0.05f, 0.05f, 0.05f, 0.05f } }; // 自分の他レーンにいる敵にぶつかった時のスピード低下率
	/// <summary>
	/// Spine animation names, looked up by (int)AnimationType.
	/// </summary>
	public static readonly string[] ANIMATION_NAMES = {	"win", "dash", "fatigue", "hit", "in", "out", "skill", "stay", "spin_before", "spin_after" };

	[NonSerialized]
	public List<GimmickSpeedInfo> speadUpBoardSpeedInfo = new List<GimmickSpeedInfo>(); // 加速板スピード情報
	[NonSerialized]
	public List<GimmickSpeedInfo> otherSpeedInfo = new List<GimmickSpeedInfo>(); // 加速板・大麻草以外のギミックスピード情報

	[NonSerialized]
	public Player player;
	[NonSerialized]
	public CharacterData info;
	[NonSerialized]
	public int index;
	/// <summary>
	/// Kept between 0 and staminaMax by AddStamina.
	/// </summary>
	[NonSerialized]
	public float stamina;			// スタミナ
	/// <summary>
	/// Speed after rank, weather, stamina, hit and status modifiers; player.speed stays the base
	/// that acceleration builds on.
	/// </summary>
	[NonSerialized]
	public float totalSpeed;		// 最終的な速さ
	[NonSerialized]
	public bool isBoost;
	[NonSerialized]
	public bool isStaminaStop;
	[NonSerialized]
	public bool isAfterJumpBoost;
	/// <summary>
	/// Lets UpdatePosition and UpdateStamina run at most once for each Time.time value; setting it
	/// from outside to the current time skips Update's integration for that frame.
	/// </summary>
	[NonSerialized]
	public float lastUpdateSyncTime;
	[NonSerialized]
	public Bounds bounds;
	[NonSerialized]
	public EnemyAi enemyAi;
	[SerializeField]
	private SkeletonAnimation boostAnimation;
	[SerializeField]
	private SkeletonAnimation speedUpAnimation;

	private RaceScene gameScene;
	private RaceController gameController;
	private SkeletonAnimation skeletonAnimation;
	private const int GAIN_COUNT_MAX = 5;
	/// <summary>
	/// Bonus to the speed cap from the player's attribute speed scale; it follows the scale while
	/// the scale is above 1 and then drains by attributeMaxSpeedDown.
	/// </summary>
	private float attributeMaxSpeed;
	private float attributeMaxSpeedDown;
	/// <summary>
	/// NaN means the racer is not in a swamp; any other value is the speed captured on the first
	/// swamp frame.
	/// </summary>
	private float swampStartSpeed = float.NaN;
	/// <summary>
	/// Remaining cooldown in seconds; the skill is ready only when this is 0.
	/// </summary>
	private float skillWaitTime;				// スキルのクールタイム
	/// <summary>
	/// Base stamina drain per second; GetDecreaseStamina adjusts it and UpdateStamina multiplies it
	/// by dt.
	/// </summary>
	private float staminaConsumption = 18f;
	private float startSweatEffectTime; // 汗開始時間
	private float startDownAnimationTime; // ぐぬぬのアニメーション開始時間
	/// <summary>
	/// Reference cooldown that the percentage changes and the leader-skill shortening are measured
	/// against; SetSkillWaitTime overwrites it too.
	/// </summary>
	private float startSkillWaitTime; // スキルのクールタイム（検証用）
	private bool isSpeedUpBoard; // 加速板効果中か
	private GimmickSpeedInfo nowEffectBoard; // 加速板の現在効果
	/// <summary>
	/// Time.time when nowEffectBoard started; boardTimer is how many seconds it lasts.
	/// </summary>
	private float boardStartTime;
	private float boardTimer;
	private float boardMaxSpeed; // このキャラクターが超えられる最高速
	private float boardMaxSpeedDown; // boardMaxSpeedの減少速度
	/// <summary>
	/// Kept so that SetAnimation can stop a pending SPIN_BEFORE to SPIN_AFTER sequence.
	/// </summary>
	private Coroutine spinRoutine;
	private bool isCoffinState;				// 呪い箱の状態異常か
	private bool isAbnormalStateBySandStorm;// 砂嵐の状態異常か
	private bool isAbnormalStateByFog;		// 霧の状態異常か
	private float staminaStopTime;			// スタミナの増減が止まっている時間
	private float startStaminaStopTime;		// スタミナの増減が止まった時間

	/// <summary>
	/// True while the hit animation and blink run, so that overlapping contacts in that time are
	/// ignored.
	/// </summary>
	private bool isHit; // 当たり判定
	/// <summary>
	/// Penalty fraction set by Hit and used exactly once by the next UpdatePosition, which then
	/// resets it to 0.
	/// </summary>
	private float hitSpeedRate; // 被ダメージ割合

	private float boostMaxSpeed; // このキャラクターが超えられる最高速
	private float boostMaxSpeedDown; // boostMaxSpeedの減少速度
	/// <summary>
	/// Time.time when the dash started; 0 means no dash timer is running, which UpdateDash relies
	/// on.
	/// </summary>
	private float startBoostTime; // ブースト開始時間
	private float boostTime; // ブースト出来る時間

	private float startDashMaxSpeed; // このキャラクターが超えられる最高速
	private float startDashMaxSpeedDown; // startDashMaxSpeedの減少速度

	private float afterJumpBoostMaxSpeed; // このキャラクターが超えられる最高速
	private float afterJumpBoostMaxSpeedDown; // afterJumpBoostMaxSpeedの減少速度

	/// <summary>
	/// Stamina after the previous applied change; CheckRemainingStamina compares it with the
	/// current value to detect the moment a threshold is crossed.
	/// </summary>
	private float lastStamina;
	/// <summary>
	/// timeSinceLevelLoad at which stamina reached 0; 0 means not counting.
	/// </summary>
	private float startStamina0Time;

	private Transform shadow;
	private bool isFixedShadow;
	private Vector3 shadowScale;
	/// <summary>
	/// Height offset applied to the shadow each frame while the shadow is fixed.
	/// </summary>
	private float shadowY; // 影位置調整用

	/// <summary>
	/// One-shot callback: OnCompleteSpineAnim calls it on the next Spine completion and then clears
	/// it.
	/// </summary>
	private Action CompleteAnimationHandler;

	private AnimationType currentAnimation = AnimationType.NONE;

	/// <summary>
	/// Last running-style animation (DASH, FATIGUE or STAY) that was set, so SetRunAnimation can go
	/// back to it after a hit.
	/// </summary>
	private AnimationType runType = AnimationType.DASH;

	public float staminaMax
	{
		get
		{
			// Recomputed on every read, so a change in the leader-skill bonus takes effect at
			// once, including in the clamp inside AddStamina.
			return info.staminaMax + player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.STAMINA_UP);
		}
	}

	public float addedDash
	{
		get
		{
			return info.dash;
		}
	}

	/// <summary>
	/// Upper limit on the sprite width used to size the shadow in AdjustSize.
	/// </summary>
	public static readonly float SHADOW_MAX = 3.826f;

	private void Awake()
	{
		// Cached once here because Start, Update and every animation call use it.
		skeletonAnimation = GetComponent<SkeletonAnimation>();
	}

	private void Start()
	{
		// Every Spine completion on this skeleton goes through OnCompleteSpineAnim.
		skeletonAnimation.state.Complete += OnCompleteSpineAnim;

		SetVisibleBoost(false);
		// Measures the mesh and positions the shadow, effects and collider; it must come after the
		// Awake cache, since it relies on the shadow and effect children being present.
		AdjustSize();

		gameScene = transform.root.GetComponent<RaceScene>();
		// Outside a race the root has no RaceScene, gameController stays null, and Update then
		// only moves the shadow.
		if (gameScene == null)
		{
			return;
		}
		gameController = gameScene.gameController;
	}

	private void Update()
	{
		if (isFixedShadow)
		{
			UpdateShadow();
		}
		if (gameController == null)
		{
			return;
		}
		if (!gameController.isStarted)
		{
			return;
		}
		// Each player has several characters; only the active one simulates, so an inactive one
		// never moves or loses stamina.
		if (player.GetActiveRacerInfo().id != info.id)
		{
			return;
		}

		if (lastUpdateSyncTime != Time.time)
		{
			// Position first, then stamina, so this frame's speed uses the stamina left over from
			// the previous frame.
			UpdatePosition(Time.deltaTime);
			UpdateStamina(Time.deltaTime);
			lastUpdateSyncTime = Time.time;
		}
		// Gimmick state is updated after the position step, so a board that starts this frame only
		// changes the speed from the next frame on.
		UpdateGimmick();
		UpdateWaitTime();
		UpdateGainMaxSpeed();
		UpdateDash();

		// ブースト
		SetVisibleSpeedUp(!player.isSpin && (0 < speadUpBoardSpeedInfo.Count || isBoost || isAfterJumpBoost || attributeMaxSpeed > 0f || player.isStartDash || player.isArenaSameLane));
		// The speed-up lines above cover more cases (boards, attribute bonus, arena same lane)
		// than the boost effect, which shows only for the three dash-type states.
		SetVisibleBoost(!player.isSpin && (isBoost || isAfterJumpBoost || player.isStartDash));
		// The sweat effect shows below half stamina, inside an ant lion or confine, or during the
		// one-second window started by StartSweatEffect.
		player.SetVisibleSweat(stamina < staminaMax * 0.5f || player.isEnterAntLion || player.isEnterConfine || startSweatEffectTime > 0f);
	}

	public bool IsCoffinState
	{
		get
		{
			return isCoffinState;
		}
		set
		{
			isCoffinState = value;
		}
	}

	/// <summary>
	/// Only sandstorm and fog have flags, both fixed by SetRacer; any other weather returns false.
	/// </summary>
	public bool IsAbnormalState(WeatherData.Type weatherType)
	{
		if (weatherType == WeatherData.Type.SANDSTORM)
		{
			return isAbnormalStateBySandStorm;
		}
		else if (weatherType == WeatherData.Type.FOG)
		{
			return isAbnormalStateByFog;
		}

		return false;
	}

	// プレイヤーの座標更新
	public void UpdatePosition(float dt)
	{
		// In a multiplayer race, a racer whose player is not connected stays where it is. The rest
		// of the method builds an acceleration and a cap, adds to player.speed and caps it,
		// applies multipliers to get totalSpeed, and moves the player's transform.
		if (UserData.GetRaceData().IsMulti() && !gameController.multiRaceManager.GetIsConnect(player.id))
		{
			return;
		}

		// dash gathers the bonuses, while _dash stays the base value, so each boost adds a
		// multiple of the base instead of compounding on the bonuses already added.
		float dash = this.addedDash;
		float _dash = this.addedDash;
		float speedMax = info.speedMax;
		// maxSpeed gathers cap bonuses from sources that are active now; _maxSpeed gathers the
		// bonuses still decaying from sources that have ended.
		float maxSpeed = 0f;
		float _maxSpeed = 0f;

		//---------------------------------------
		// 最高速
		//---------------------------------------
		speedMax += player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.SPEED_UP);
		dash += player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.DASH_UP);
		speedMax += GetSameLaneSpeedUpRate();

		// CPU弱体
		if (player.type == Player.ControlType.CPU && player.downShadowCpuSpeed > 0f)
		{
			// The reduction is a percentage of the unmodified info.speedMax: base 100 with
			// downShadowCpuSpeed 20 lowers the cap by 20 whatever other bonuses apply.
			speedMax = speedMax - (info.speedMax * (player.downShadowCpuSpeed / 100f));
		}

		// ブースト
		if (isBoost)
		{
			// The setting is looked up and parsed again on each frame that a boost is active.
			string _SPEED_UP_RATE = MasterData.GetInstance().settingMaster["SPEED_UP_RATE"].value;
			dash += _dash * float.Parse(_SPEED_UP_RATE);
			maxSpeed += boostMaxSpeed;
		}
		else
		{
			// After the boost ends, boostMaxSpeed keeps shrinking in UpdateGainMaxSpeed, and until
			// it reaches 0 it is counted here as a decaying bonus.
			_maxSpeed += boostMaxSpeed;
		}
		if (isAfterJumpBoost)
		{
			string _SPEED_UP_RATE = MasterData.GetInstance().settingMaster["SPEED_UP_RATE"].value;
			dash += _dash * float.Parse(_SPEED_UP_RATE);
			maxSpeed += afterJumpBoostMaxSpeed;
		}
		else
		{
			_maxSpeed += afterJumpBoostMaxSpeed;
		}
		if (player.isStartDash)
		{
			string _START_DASH_RATE = MasterData.GetInstance().settingMaster["START_DASH_RATE"].value;
			dash += _dash * float.Parse(_START_DASH_RATE);
			maxSpeed += startDashMaxSpeed;
		}
		else
		{
			_maxSpeed += startDashMaxSpeed;
		}

		// 加速板
		if (0 < speadUpBoardSpeedInfo.Count)
		{
			// Any number of queued boards gives one acceleration bonus and only the current
			// board's cap.
			dash += _dash * float.Parse(MasterData.GetInstance().settingMaster["SPEED_UP_RATE"].value);
			maxSpeed += boardMaxSpeed;
		}
		else
		{
			_maxSpeed += boardMaxSpeed;
		}
		// 加速板、大麻草以外のギミック
		if (0 < otherSpeedInfo.Count)
		{
			// Gimmicks stack: each active entry adds its own cap change, so a negative maxSpeed
			// lowers the cap without adding acceleration.
			for (int i = 0; i < otherSpeedInfo.Count; i++)
			{
				if (otherSpeedInfo[i].state == GimmickSpeedInfo.State.ACTIVE)
				{
					if (otherSpeedInfo[i].maxSpeed > 0f)
					{
						dash += _dash * float.Parse(MasterData.GetInstance().settingMaster["SPEED_UP_RATE"].value);
					}
					maxSpeed += otherSpeedInfo[i].maxSpeed;
				}
				else if (otherSpeedInfo[i].state == GimmickSpeedInfo.State.REMAIN)
				{
					_maxSpeed += otherSpeedInfo[i].maxSpeed;
				}
			}
		}
		// 大麻草
		if (player.skillManager.gainMaxSpeed > 0f)
		{
			// The skill manager's gain is a cap bonus only; its acceleration part is gainAccel,
			// added further down.
			maxSpeed += player.skillManager.gainMaxSpeed;
		}

		// 属性で増えた分
		if (attributeMaxSpeed > 0f)
		{
			// The cap line that follows adds maxSpeed plus _maxSpeed, but leaves out _maxSpeed
			// when it is negative: with maxSpeed 20 and _maxSpeed 5 the cap rises by 25; with
			// _maxSpeed -5 it rises by only 20.
			maxSpeed += attributeMaxSpeed;
		}

		// 最高速
		speedMax += maxSpeed > _maxSpeed + maxSpeed ? maxSpeed : _maxSpeed + maxSpeed;
		//---------------------------------------
		// 最高速
		//---------------------------------------

		dash += _dash * player.skillManager.gainAccel;
		// The speed is capped only after acceleration is added, so a cap that drops (for example
		// as boosts decay) brings player.speed down to it in a single frame.
		player.speed += dash * dt;
		if (player.speed > speedMax)
		{
			player.speed = speedMax;
		}
		float velocity = 1f;	// 速さ倍率 (1 == 100%)
		float upSpeed = 0f;
		// Each sand-smoke entry multiplies by itself: entries of 20 and 50 give 0.8 * 0.5 = 0.4 of
		// the speed.
		foreach (KeyValuePair<int, float> value in player.skillManager.sandSmokeDownSpeedDic)
		{
			velocity *= 1f - value.Value / 100f;
		}
		// アビリティなどで減速している場合
		float downSpeedRate = player.skillManager.downSpeedRate;

		// 属性スタミナ装備 / 速度減少
		if (player.nowAttribute == (int)Attribute.AttributeId.SWAMP)
		{
			// The speed on the first swamp frame is the fixed reference for the whole stay in the
			// swamp.
			if (float.IsNaN(swampStartSpeed))
			{
				swampStartSpeed = player.speed;
			}
			float speed = 1f;
			float minlimit = 0f;
			AttributeMaster swamp = MasterData.GetInstance().attributeMaster[((int)Attribute.AttributeId.SWAMP).ToString()];

			// Weight types 1 to 4 take their drop rate from param[1..4] and their floor fraction
			// from param[5..8]; any other weight keeps speed 1 and floor 0.
			switch(info.weightType)
			{
				case 1:
					speed = swamp.param[1] / 100f;
					minlimit = swamp.param[5] / 100f;
					break;

				case 2:
					speed = swamp.param[2] / 100f;
					minlimit = swamp.param[6] / 100f;
					break;

				case 3:
					speed = swamp.param[3] / 100f;
					minlimit = swamp.param[7] / 100f;
					break;

				case 4:
					speed = swamp.param[4] / 100f;
					minlimit = swamp.param[8] / 100f;
					break;
			}

			// If the racer is already below the floor, the floor becomes the current speed, so the
			// swamp can slow the racer but never speed it up.
			float minSpeed = swampStartSpeed * minlimit;
			if (player.speed < minSpeed)
			{
				minSpeed = player.speed;
			}

			// param[0] is the number of seconds over which the speed falls by start * speed.
			// Example: start 100, speed 0.5, param[0] 2 loses 25 per second. When param[0] is 0
			// the speed does not drop.
			if (swamp.param[0] != 0f)
			{
				upSpeed = swampStartSpeed * speed * (dt / swamp.param[0]);
			}

			player.speed -= upSpeed;
			if (player.speed < minSpeed)
			{
				player.speed = minSpeed;
			}
		}
		else
		{
			// Clearing the reference means the next swamp entry captures a fresh start speed.
			if (!float.IsNaN(swampStartSpeed))
			{
				swampStartSpeed = float.NaN;
			}
		}

		// Rank multiplier: GetRankSpeedUpRate indexes by player.rank, which must be 1 to 4.
		totalSpeed = player.speed * velocity * downSpeedRate * GetRankSpeedUpRate();

		// 天候効果
		if (gameController.CheckWeather(WeatherData.Type.HEADWIND))
		{
			// Weather changes only totalSpeed, never player.speed, so the wind does not build up
			// in the speed that acceleration works on.
			totalSpeed *= 1f - gameController.GetWeatherParam(info.master.personality) / 100f;
		}
		else if (gameController.CheckWeather(WeatherData.Type.TAILWIND))
		{
			totalSpeed *= 1f + gameController.GetWeatherParam(info.master.personality) / 100f;
		}

		// スタミナ減少速度変更
		if (stamina < staminaMax / STAMINA_MIN_SPEED)
		{
			// Below 10% stamina the speed scales in a straight line: staminaMax 100 with stamina 5
			// gives a factor of 5 * 10 / 100 = 0.5. The result is then held at no less than
			// boostMinSpeed while boosting, or 10 otherwise.
			totalSpeed *= stamina * STAMINA_MIN_SPEED / staminaMax;
			float minSpeed = isBoost || isAfterJumpBoost ? gameController.boostMinSpeed : STAMINA_MIN_SPEED;
			if (totalSpeed < minSpeed)
			{
				totalSpeed = minSpeed;
			}
		}

		// ダメージ処理
		if (hitSpeedRate > 0)
		{
			// The gap between totalSpeed and player.speed is kept, so the penalty comes out of the
			// base speed. Example: total 120, base 100, rate 0.4 gives total 72 and base 52.
			float speedDiff = totalSpeed - player.speed;
			totalSpeed *= 1f - hitSpeedRate;
			player.speed = totalSpeed - speedDiff;
			if (player.speed < 0)
			{
				player.speed = 0;
			}
			hitSpeedRate = 0f;
		}

		// 魔法陣、呪い箱、アリ地獄内ではスピードを強制的に0にする
		if (player.isSpin || player.isEnterAntLion || player.skillManager.isEnterConfine || player.isEnterConfine)
		{
			// This runs after the penalty and stamina floor, so it overrides both; the top-speed
			// statistic below then sees 0.
			player.speed = 0f;
			totalSpeed = 0f;
		}

		if (player.IsMine())
		{
			// 最高速度記録
			RaceStatisticalData stat = UserData.GetRaceData().stat;
			// Only the local player's record is updated, and it uses totalSpeed after every
			// modifier.
			if (totalSpeed > stat.speedMax)
			{
				stat.speedMax = totalSpeed;
			}
		}

		if (player.speed < 0)
		{
			player.speed = 0;
		}
		if (totalSpeed < 0)
		{
			totalSpeed = 0;
		}
		// 1000 / 3600 converts per-hour units to per-second units, and distanceConvValue / 100
		// scales the result to world units. Example: totalSpeed 36 gives 10 * distanceConvValue /
		// 100 per second.
		float distance = totalSpeed * 1000 / 3600 * gameController.distanceConvValue / 100f;

		// Moves the player's transform, not this character's, so every character under the player
		// moves with it.
		player.transform.localPosition += Vector3.right * distance * dt;
	}

	/// <summary>
	/// 順位による速度超過のパラメータを決定して返す
	/// </summary>
	/// <returns></returns>
	private float GetRankSpeedUpRate()
	{
		// Rank 1 to 4 picks the key; any other rank goes outside the array.
		string[] keys = { "RANK_1ST_SPEED_UP_RATE", "RANK_2ND_SPEED_UP_RATE", "RANK_3RD_SPEED_UP_RATE", "RANK_4TH_SPEED_UP_RATE" };
		return SettingMaster.Get<float>(keys[player.rank - 1]);
	}

	/// <summary>
	/// アリーナで相手と同じレーンを走っているときに速度増加するプロパティを返す
	/// </summary>
	/// <returns></returns>
	private float GetSameLaneSpeedUpRate()
	{
		// Outside the arena this adds nothing to the cap.
		if (!UserData.GetRaceData().IsArena())
		{
			return 0f;
		}

		// Pairs ids 1 with 2 and 3 with 4: id 1 gives 0 + 2 = 2, id 2 gives 1 + 0 = 1, id 3 gives
		// 4, id 4 gives 3.
		Player opponent = gameController.GetPlayer((player.id - 1) + (player.id % 2) * 2);
		if (opponent == null) return 0f;

		float rate = 1f;

		// 自分と相手が同じレーンなら抜き効果発動開始・合計1秒経過で効果反映
		if (player.lane == opponent.lane && player.targetLane == opponent.targetLane)
		{
			// sameLaneTime 0 means no timing is running, so the first frame in the same lane only
			// records the time.
			if (player.sameLaneTime == 0f)
			{
				player.sameLaneTime = Time.time;
			}
			else if (Time.time - player.sameLaneTime > SettingMaster.Get<float>("ARENA_SAME_LANE_INTERVAL"))
			{
				// Takes effect only after ARENA_SAME_LANE_INTERVAL seconds in the same current and
				// target lane; until then rate stays 1 and nothing is added.
				Dictionary<int, SameLaneRateMaster> table = MasterData.GetInstance().sameLaneRateMaster;
				foreach (SameLaneRateMaster data in table.Values)
				{
					// A table row matches whichever of the pair is ahead; the first matching row
					// wins.
					if ((player.rank == data.rank_1 && opponent.rank == data.rank_2) || (player.rank == data.rank_2 && opponent.rank == data.rank_1))
					{
						if (player.IsMine() && !player.isGoaled)
						{
							// Players 1 and 2 show red and players 3 and 4 show blue.
							gameController.SlipStreamEffect.SetState((player.id <= 2) ? SlipStreamEffect.State.RED : SlipStreamEffect.State.BLUE, player.lane);
						}

						rate = data.rate;
						// The balloon, name tag and sound are triggered once, when isArenaSameLane
						// turns from false to true.
						if (!player.isArenaSameLane)
						{
							player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_UP, () => player.isArenaSameLane);
							player.PlayerNameTag.SetSlipStreamEffect((player.id <= 2) ? SlipStreamEffect.State.RED : SlipStreamEffect.State.BLUE);
							if (player.IsMine())
							{
								player.PlaySeVisible(49, false);
							}
						}
						player.isArenaSameLane = true;
						break;
					}
				}
			}
		}
		else
		{
			// Any lane difference clears the state and restarts the interval timer.
			player.isArenaSameLane = false;
			if (player.IsMine())
			{
				gameController.SlipStreamEffect.SetState(SlipStreamEffect.State.NONE, player.lane);
			}
			player.PlayerNameTag.SetSlipStreamEffect(SlipStreamEffect.State.NONE);
			player.sameLaneTime = 0f;
		}

		if (player.IsMine() && player.isGoaled)
		{
			gameController.SlipStreamEffect.SetState(SlipStreamEffect.State.NONE, player.lane);
		}

		// Returns only the extra amount: base 100 with rate 1.1 adds 10, and rate 1 adds 0. It
		// uses info.master.speedMax, not info.speedMax.
		return info.master.speedMax * rate - info.master.speedMax;
	}

	// ブーストが失速するのを計算する
	private void UpdateGainMaxSpeed()
	{
		// Each decrement was fixed when its source ended as value * deltaTime /
		// BOOST_DECREASE_TIME and is taken off once per frame. Example: 30 with dt 0.02 and a
		// decrease time of 1 takes 0.6 a frame, which clears in 50 frames at that frame rate.
		if (!isBoost && boostMaxSpeed > 0f)
		{
			boostMaxSpeed -= boostMaxSpeedDown;
			if (boostMaxSpeed < 0f)
			{
				boostMaxSpeed = 0f;
			}
		}
		if (!isAfterJumpBoost && afterJumpBoostMaxSpeed > 0f)
		{
			afterJumpBoostMaxSpeed -= afterJumpBoostMaxSpeedDown;
			if (afterJumpBoostMaxSpeed < 0f)
			{
				afterJumpBoostMaxSpeed = 0f;
			}
		}
		if (!player.isStartDash && startDashMaxSpeed > 0f)
		{
			startDashMaxSpeed -= startDashMaxSpeedDown;
			if (startDashMaxSpeed < 0f)
			{
				startDashMaxSpeed = 0f;
			}
		}
		// The board bonus decays only when no board is active and none is queued; a queued board
		// would reset it instead.
		if (!isSpeedUpBoard && speadUpBoardSpeedInfo.Count == 0 && boardMaxSpeed > 0f)
		{
			boardMaxSpeed -= boardMaxSpeedDown;
			if (boardMaxSpeed < 0f)
			{
				boardMaxSpeed = 0f;
			}
		}
		// Decay starts only once UpdateGimmick sets a decrement; reaching 0 clears the decrement
		// too, so a later attribute boost starts from a clean state.
		if (attributeMaxSpeedDown > 0f && attributeMaxSpeed > 0f)
		{
			attributeMaxSpeed -= attributeMaxSpeedDown;
			if (attributeMaxSpeed < 0f)
			{
				attributeMaxSpeed = 0f;
				attributeMaxSpeedDown = 0f;
			}
		}
	}

	/// <summary>
	/// ギミック判定
	/// </summary>
	private void UpdateGimmick()
	{
		// 汗エフェクト終了
		if (startSweatEffectTime > 0f && Time.time - startSweatEffectTime >= 1f)
		{
			// The sweat and "down" effects each run for a one-second window from their start time.
			startSweatEffectTime = 0f;
		}
		// ぐぬぬのアニメーション終了
		if (startDownAnimationTime > 0f)
		{
			if (Time.time - startDownAnimationTime >= 1f)
			{
				player.SetVisibleAttributeDown(false);
				startDownAnimationTime = 0f;
			}
			else
			{
				player.SetVisibleAttributeDown(true);
			}
		}

		// 加速板判定
		if (speadUpBoardSpeedInfo.Count != 0)
		{
			// The first frame a board is queued sets its cap bonus as a fraction of info.speedMax.
			// The decay rate is computed at once, but UpdateGainMaxSpeed only uses it after no
			// boards remain.
			if (!isSpeedUpBoard)
			{
				isSpeedUpBoard = true;
				boardStartTime = Time.time;
				nowEffectBoard = speadUpBoardSpeedInfo[0];
				boardTimer = nowEffectBoard.effectTime;
				boardMaxSpeed = info.speedMax * nowEffectBoard.speedRate;
				boardMaxSpeedDown = boardMaxSpeed * Time.deltaTime / float.Parse(MasterData.GetInstance().settingMaster["BOOST_DECREASE_TIME"].value);
			}
			else if (Time.time - boardStartTime > boardTimer)
			{
				// Removing the finished board and clearing the flag lets the next queued board
				// start on the following frame with a new cap, or lets decay begin if the queue is
				// empty.
				speadUpBoardSpeedInfo.Remove(nowEffectBoard);
				isSpeedUpBoard = false;
			}
		}

		// 加速板、大麻草以外のギミック判定
		if (otherSpeedInfo.Count != 0)
		{
			// Each entry moves its own state first, and then entries in NONE are filtered out. The
			// filter assigns a new list, so anyone holding the old list reference no longer sees
			// this field.
			for (int i = 0; i < otherSpeedInfo.Count; ++i)
			{
				otherSpeedInfo[i].UpdateState();
			}
			otherSpeedInfo = otherSpeedInfo.Where(i => !(i.state == GimmickSpeedInfo.State.NONE)).ToList();
		}

		// パーソナリティ属性状態異常が終了した時点、上昇分リセット
		float scale = player.GetAttributeSpeedScale() - 1f;
		// While the scale is above 1 the bonus follows it every frame. The frame it falls to 1 or
		// less, a decay rate is computed once from the current bonus, and the bonus then drains.
		if (scale > 0f)
		{
			attributeMaxSpeed = info.speedMax * scale;
			attributeMaxSpeedDown = 0f;
		}
		else if (attributeMaxSpeed != 0f && attributeMaxSpeedDown == 0f)
		{
			attributeMaxSpeedDown = attributeMaxSpeed * Time.deltaTime / float.Parse(MasterData.GetInstance().settingMaster["BOOST_DECREASE_TIME"].value);
		}
	}

	/// <summary>
	/// 初期化処理
	/// </summary>
	public void Init()
	{
		// Stops every coroutine on this component, including the blink and the timers for start
		// dash and after-jump boost, and resets the boost and gimmick queue state. Stamina,
		// cooldown and decaying cap bonuses stay as they are.
		StopAllCoroutines();
		SetColor(Color.white);
		isHit = false;
		isBoost = false;
		boostTime = 0f;
		startBoostTime = 0f;
		isAfterJumpBoost = false;
		boostMaxSpeed = 0f;
		afterJumpBoostMaxSpeed = 0f;
		isSpeedUpBoard = false;
		if (speadUpBoardSpeedInfo != null)
		{
			speadUpBoardSpeedInfo.Clear();
		}
		if (otherSpeedInfo != null)
		{
			otherSpeedInfo.Clear();
		}
		nowEffectBoard = null;
	}

	/// <summary>
	/// ステートの初期化
	/// </summary>
	public void SetRacer(CharacterData info, int index)
	{
		// Assigns info and player before staminaMax is read, because that property depends on
		// both.
		this.info = info;
		this.index = index;
		player = info.player;
		stamina = staminaMax;
		attributeMaxSpeed = 0f;
		// This also sets the reference cooldown to 0, which the next statement replaces.
		SetSkillWaitTime(0f);

		// スキルのクールタイム（検証用）
		float time = info.master.evolutionLevel > 0 ? info.skill.chargeTime : 0f;
		// Example: waitTime 30, skillLevel 3, waitTimeLevelUp 2, and an evolved character with
		// chargeTime 5 gives 30 - 4 - 5 = 21 seconds.
		startSkillWaitTime = info.skill.waitTime - (info.skillLevel - 1) * info.skill.waitTimeLevelUp - time;

		RaceController gameController = RaceScene.GetInstance().gameController;
		// The weather status is fixed once per racer: each flag is set when that weather is on and
		// the personality's type list does not contain 11 (sandstorm) or 10 (fog).
		isAbnormalStateBySandStorm = gameController.CheckWeather(WeatherData.Type.SANDSTORM) && !info.master.personality.type.Contains(11);
		isAbnormalStateByFog = gameController.CheckWeather(WeatherData.Type.FOG) && !info.master.personality.type.Contains(10);
	}

	/// <summary>
	/// アクティブ・非アクティブ状態の設定
	/// </summary>
	/// <param name="b"></param>
	public void SetActive(bool b)
	{
		// The collider is switched along with the object, and activation resets the boost state
		// through Init.
		gameObject.SetActive(b);
		GetComponent<Collider2D>().enabled = b;
		if (b)
		{
			Init();
		}
	}

	/// <summary>
	/// アクティブ状態かどうか
	/// </summary>
	/// <returns>true:アクティブ false:非アクティブ</returns>
	public bool IsActive()
	{
		// Compares ids with the player's active racer, the same check Update uses to decide
		// whether to simulate.
		return player.GetActiveRacerInfo().id == info.id;
	}

	private void SetColor(Color color)
	{
		if (skeletonAnimation != null)
		{
			skeletonAnimation.skeleton.SetColor(color);
		}
	}

	/// <summary>
	/// スキルのクールタイムの設定
	/// </summary>
	public void SetSkillWaitTime(float time)
	{
		// The clamped value also becomes the new reference, so later percentage changes are
		// measured against it.
		skillWaitTime = time;
		if (skillWaitTime < 0f)
		{
			skillWaitTime = 0f;
		}
		// スキルのクールタイム（検証用）
		startSkillWaitTime = skillWaitTime;
	}

	/// <summary>
	/// スキルのクールタイムの増加
	/// </summary>
	public void SetSkillWaitTimeIncrease(float percent, bool isOver = false)
	{
		// The increase is a percentage of the reference. Example: reference 20, remaining 15,
		// percent 50 gives 25, which is cut back to 20 unless isOver allows going past it.
		skillWaitTime += startSkillWaitTime * percent / 100;
		player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SKILL_DOWN);
		if (skillWaitTime > startSkillWaitTime && !isOver)
		{
			skillWaitTime = startSkillWaitTime;
		}
	}

	/// <summary>
	/// スキルのクールタイムの減少
	/// </summary>
	public void SetSkillWaitTimeDecrease(float percent)
	{
		// Like the increase, this is a percentage of the reference and never goes below 0.
		skillWaitTime -= startSkillWaitTime * percent / 100;
		player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SKILL_UP);
		if (skillWaitTime < 0f)
		{
			skillWaitTime = 0f;
		}
	}

	/// <summary>
	/// スキルのクールタイムの取得
	/// </summary>
	public float GetSkillWaitTime()
	{
		// Never returns a negative value.
		float time = skillWaitTime;
		if (time < 0f)
		{
			time = 0f;
		}
		return time;
	}

	// スキルの経過時間
	private void UpdateWaitTime()
	{
		// The cooldown pauses inside a confine. The leader-skill shortening makes it run faster:
		// reference 20 with shortening 5 gives a scale of 20 / 15, so it clears in 15 seconds. A
		// shortening at or above the reference gives float.MaxValue and clears it in one frame.
		// The last-spurt scale multiplies on top.
		if (0f < skillWaitTime)
		{
			if (player.skillManager.isEnterConfine)
			{
				return;
			}

			float scale = 1f;
			if (gameController.isLastSpart)
			{
				scale *= gameController.lastSpartSkillScale;
			}
			float time = startSkillWaitTime - player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.SKILL_WAIT_SHORTENING);
			float skillScale = time > 0.0f ? startSkillWaitTime / time : float.MaxValue;
			skillWaitTime -= Time.deltaTime * scale * skillScale;

			if (skillWaitTime < 0)
			{
				skillWaitTime = 0;
			}
		}
	}

	/// <summary>
	/// スタミナの増加量の設定
	/// </summary>
	/// <param name="param">変化量</param>
	/// <param name="isPercent">true:スタミナ量に対する割合　false:数値</param>
	public void FluctuationStamina(float param, bool isPercent = true)
	{
		// As a percentage, param 20 with staminaMax 200 adds 40. The recovery commentary depends
		// only on the sign of push, not on whether AddStamina applied it.
		float push = isPercent ? staminaMax * (param / 100) : param;
		AddStamina(push);
		if (0 < push)
		{
			if (gameController == null)
			{
				return;
			}
			if (player.IsMine())
			{
				gameController.AddCommentary(CommentaryMaster.Condition.RECOVERY_STAMINA);
			}
		}
	}

	/// <summary>
	/// スタミナ増減を止める
	/// </summary>
	/// <param name="effectTime">効果時間</param>
	public void StaminaStop(float effectTime)
	{
		// The balloon stays while its predicate returns isStaminaStop.
		staminaStopTime = effectTime;
		startStaminaStopTime = Time.time;
		isStaminaStop = true;
		player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.STOP_STAMINA, () => isStaminaStop);
	}

	/// <summary>
	/// スタミナ増減停止の終了判定
	/// </summary>
	public void UpdateStaminaStop()
	{
		// Only this method clears isStaminaStop, and nothing in this class calls it.
		if (startStaminaStopTime > 0f && Time.time - startStaminaStopTime >= staminaStopTime)
		{
			startStaminaStopTime = 0f;
			staminaStopTime = 0f;
			isStaminaStop = false;
		}
	}

	/// <summary>
	/// 汗開始
	/// </summary>
	public void StartSweatEffect()
	{
		// UpdateGimmick clears this after one second.
		startSweatEffectTime = Time.time;
	}

	/// <summary>
	/// ぐぬぬのアニメーション開始
	/// </summary>
	public void StartDownAnimation()
	{
		// UpdateGimmick keeps the effect showing and hides it once one second has passed.
		player.SetVisibleAttributeDown(true);
		startDownAnimationTime = Time.time;
	}

	/// <summary>
	/// スキル使用判定
	/// </summary>
	public bool IsEnabledSkill()
	{
		// Ready only when the cooldown is 0, the race has started, and the racer is not spinning,
		// trapped, jumping or changing.
		return skillWaitTime <= 0 && gameController.isStarted && !player.isSpin && !player.isEnterAntLion && !player.isEnterConfine && !player.isJump && !player.isChange;
	}

	/// <summary>
	/// スキル使用不可マーク表示チェック
	/// </summary>
	/// <returns>true : 表示 / false: 非表示</returns>
	public bool ViewDisabledSkillMark()
	{
		// Leaves out the skill manager's confine flag, which IsEnabledSkill does check.
		return player.isSpin || player.isEnterAntLion || player.isJump || player.isChange;
	}

	/// <summary>
	/// マシン変更可能か
	/// </summary>
	/// <returns>変更できるならtrue・対象外ならfalse</returns>
	public bool IsEnabledChange()
	{
		// The blocked conditions are exactly the union of those in IsEnabledChangeUsual and
		// IsEnabledChangeUnusual, so this is true only when both are true.
		if (!gameController.isStarted || player.isGoaled)
		{
			return false;
		}
		return !(player.isSpin || isBoost || isAfterJumpBoost || player.isStartDash || player.isChange || player.isLockChange || player.isJump || player.isEnterAntLion || player.isEnterConfine || player.isCharaChangeNotPossible);
	}

	/// <summary>
	/// チェンジ可能か
	/// </summary>
	/// <returns>チェンジ可能ならtrue・対象外ならfalse</returns>
	public bool IsEnabledForcedChange()
	{
		// Stricter cases only: boosts, start dash, change lock and player.isCharaChangeNotPossible
		// do not block a forced change.
		if (!gameController.isStarted || player.isGoaled)
		{
			return false;
		}
		return !(player.isSpin || player.isChange || player.isJump || player.isEnterAntLion || player.isEnterConfine);
	}

	/// <summary>
	/// 通常状態でマシン変更可能か
	/// </summary>
	/// <returns></returns>
	public bool IsEnabledChangeUsual()
	{
		if (!gameController.isStarted || player.isGoaled)
		{
			return false;
		}

		return !(player.isSpin || isBoost || isAfterJumpBoost || player.isStartDash || player.isChange || player.isJump);
	}

	/// <summary>
	/// 非通常状態でマシン変更可能か
	/// </summary>
	/// <returns></returns>
	public bool IsEnabledChangeUnusual()
	{
		if (!gameController.isStarted || player.isGoaled)
		{
			return false;
		}

		return !(player.isLockChange || player.isEnterAntLion || player.isEnterConfine || player.isCharaChangeNotPossible);
	}

	/// <summary>
	/// 加速演出（気流線）を非表示にするアニメーションのチェック
	/// ※Spineアニメーションの細かい判定は面倒なので、全部の加速演出に関わる動きが同時に実行されたタイミングを狙ってエフェクトを非表示にします。
	/// </summary>
	/// <returns>true = 非表示 / false = 表示</returns>
	public bool IsHideSpeedUpEffect()
	{
		// The speed-up effect hides during fatigue, in/out, spin and skill animations.
		AnimationType type = GetCurrentAnimationType();
		return type == AnimationType.FATIGUE || type == AnimationType.IN || type == AnimationType.OUT ||
				type == AnimationType.SPIN_AFTER || type == AnimationType.SPIN_BEFORE || type == AnimationType.SKILL;
	}

	// コリジョン継続判定
	private void OnTriggerStay2D(Collider2D collider)
	{
		// Only in the home scene: contacts are sent on to the MovingCharacter found from this
		// object's parent upward.
		if (HomeScene.GetInstance() == null)
		{
			return;
		}
		string tag = collider.gameObject.tag;
		switch (tag)
		{
			case "HomeArea":
			case "Player":
				MovingCharacter movingCharacter = transform.parent.GetComponentInParent<MovingCharacter>();
				if (movingCharacter == null)
				{
					return;
				}
				movingCharacter.OnTriggerStay2D(collider);
				break;
		}
	}

	// コリジョン開始判定
	private void OnTriggerEnter2D(Collider2D collider)
	{
		// Does nothing without a race controller. In the curse-box state only tracking missiles
		// and target-following ammo can hit; every other tag is ignored.
		string tag = collider.gameObject.tag;
		if (gameController == null)
		{
			return;
		}
		if (isCoffinState)
		{
			// ミサイル & 呪い箱 & 隠れ呪い箱
			if (tag == "Effect")
			{
				string subTag = collider.transform.parent.tag;
				if (subTag == "TrackingMissile")
				{
					TrackingMissile trackingMissile = collider.transform.parent.GetComponent<TrackingMissile>();
					if (trackingMissile != null)
					{
						trackingMissile.Hit(player, true);
					}
				}
			}
			else if (tag == "Ammo")
			{
				Ammo ammo = collider.GetComponent<Ammo>();
				// In the curse-box state only ammo with a follow target counts, and ammo owned by
				// this player is ignored.
				if (ammo.FollowTarget != null)
				{
					if (ammo.Owner != null && player.id == ammo.Owner.player.id)
					{
						return;
					}
					player.AmmoHit(ammo.id, (int)ammo.type);
				}
			}
		}
		else
		{
			// 常時トラップ
			if (tag == "Effect")
			{
				// Effect colliders are told apart by their parent's tag, and the parent's
				// component handles the hit.
				string subTag = collider.transform.parent.tag;
				if (subTag == "Gimmick")
				{
					Gimmick gimmick = collider.transform.parent.GetComponent<Gimmick>();
					if (gimmick != null)
					{
						gimmick.Enter(this);
					}
				}
				else if (subTag == "Banana")
				{
					Banana banana = collider.transform.parent.GetComponent<Banana>();
					if (banana != null)
					{
						banana.Hit(player);
					}
				}
				else if (subTag == "Missile")
				{
					Missile missile = collider.transform.parent.GetComponent<Missile>();
					if (missile != null)
					{
						missile.Hit(player);
					}
				}
				else if (subTag == "TrackingMissile")
				{
					TrackingMissile trackingMissile = collider.transform.parent.GetComponent<TrackingMissile>();
					if (trackingMissile != null)
					{
						trackingMissile.Hit(player, true);
					}
				}
				else if (subTag == "LaneChangeDisabledSign")
				{
					// レーンチェンジ禁止
					LaneChangeDisabledSign laneChangeDisabledSign = collider.transform.parent.GetComponent<LaneChangeDisabledSign>();
					if (laneChangeDisabledSign != null)
					{
						laneChangeDisabledSign.Hit(player);
					}
				}
				else if (subTag == "ChangeDisableIndicator")
				{
					// チェンジ使用不可
					ChangeDisableIndicator changeDisableIndicator = collider.transform.parent.GetComponent<ChangeDisableIndicator>();
					if (changeDisableIndicator != null)
					{
						changeDisableIndicator.Hit(player);
					}
				}
				else if (subTag == "PoisonMushroom")
				{
					// 毒キノコ
					PoisonMushroom poisonMushroom = collider.transform.parent.GetComponent<PoisonMushroom>();
					if (poisonMushroom != null)
					{
						poisonMushroom.Hit(player);
					}
				}
				else if (subTag == "SpiderNest")
				{
					// クモの巣
					SpiderNest spiderNest = collider.transform.parent.GetComponent<SpiderNest>();
					if (spiderNest != null)
					{
						// GetComponentInChildren checks this GameObject first, so this passes this
						// component.
						spiderNest.Hit(player, GetComponentInChildren<Character>(true));
					}
				}
				else if (subTag == "JumpSpring")
				{
					// バネ
					JumpSpring jumpSpring = collider.transform.parent.GetComponent<JumpSpring>();
					if (jumpSpring != null)
					{
						jumpSpring.Hit(player);
					}
				}
				else if (subTag == "GuerillaHeavyRain")
				{
					GuerillaHeavyRain guerillaHeavyRait = collider.transform.parent.GetComponent<GuerillaHeavyRain>();
					if (guerillaHeavyRait != null)
					{
						guerillaHeavyRait.Hit(player);
					}
				}
			}
			else if (tag == "Player")
			{
				// Skips contacts while either side is changing, contacts with this player's own
				// other characters (same parent), and characters with no player. Both characters
				// get this callback, so each runs Hit against the other and takes its own penalty.
				if (player.isChange)
				{
					return;
				}
				if (collider.transform.parent == transform.parent)
				{
					return;
				}
				Character opponent = collider.GetComponent<Character>();
				if (opponent.player == null)
				{
					return;
				}
				if (opponent.player.isChange)
				{
					return;
				}
				StartCoroutine(Hit(opponent));
			}
			else if (tag == "Gimmick")
			{
				Gimmick gimmick = collider.GetComponent<Gimmick>();
				gimmick.Enter(this);
			}
			else if (tag == "TreasureBox")
			{
				// 宝箱
				gameController.treasureManager.Hit(collider.gameObject, player.IsMine());
				// Treasure boxes and coins both play sound 51; the managers get whether this racer
				// is the local player.
				player.PlaySeVisible(51, false);
			}
			else if (tag == "CountItem")
			{
				// コイン
				gameController.countItemManager.Hit(collider.gameObject, player.IsMine());
				player.PlaySeVisible(51, false);
			}
			else if (tag == "Ammo")
			{
				// ARミサイル / 追尾ミサイル
				Ammo ammo = collider.GetComponent<Ammo>();
				if (ammo.Owner != null && player.id == ammo.Owner.player.id)
				{
					return;
				}
				player.AmmoHit(ammo.id, (int)ammo.type);
			}
			else if (tag == "Trap")
			{
				// 各トラップ
				Trap trap = collider.GetComponent<Trap>();
				// Traps skip their owner unless SelfHit is set.
				if (trap.Owner != null && player.id == trap.Owner.player.id && !trap.SelfHit)
				{
					return;
				}
				player.TrapHit(trap.Id);
			}
			else if (tag == "Beam")
			{
				// レーザー
				Beam beam = collider.GetComponent<Beam>();
				beam.Hit(this);
			}
			else if (tag == "AttackEffect")
			{
				// ブレードストーム
				StateEffect stateEffect = collider.GetComponent<StateEffect>();
				stateEffect.Hit(this);
			}
			else if (tag.StartsWith("Attribute"))
			{
				// 属性スタミナコライダー
				if (player.GetActiveIndex() == index)
				{
					// The attribute id is the tag's last character as a digit, so "Attribute3"
					// gives 3; a tag that does not end in a digit throws. Only the active
					// character records it, and each enter adds another entry.
					int attribute = int.Parse(tag.Substring(tag.Length - 1, 1));
					player.affectedAttrIdList.Add(attribute);
				}
			}
		}
	}

	// コリジョン終了判定
	private void OnTriggerExit2D(Collider2D collider)
	{
		// Exit mirrors enter: home-scene contacts are sent on, and an attribute id is removed once
		// per exit.
		string tag = collider.gameObject.tag;
		if (tag == "HomeArea" || tag == "Player")
		{
			if (HomeScene.GetInstance() == null)
			{
				return;
			}
			MovingCharacter movingCharacter = transform.parent.GetComponentInParent<MovingCharacter>();
			if (movingCharacter == null)
			{
				return;
			}
			movingCharacter.OnTriggerExit2D(collider);
		}
		else if (tag.StartsWith("Attribute"))
		{
			// 属性スタミナコライダー
			if (player.GetActiveIndex() == index)
			{
				int attribute = int.Parse(tag.Substring(tag.Length - 1, 1));
				player.affectedAttrIdList.Remove(attribute);
			}
		}
	}

	/// <summary>
	/// ダメージ処理
	/// </summary>
	/// <param name="target"></param>
	/// <returns></returns>
	public IEnumerator Hit(Character target)
	{
		// Ignored during the hit blink or a spin; the leader skill and sound still fire for every
		// hit that gets past this check.
		if (isHit || player.isSpin)
		{
			yield break;
		}

		// リーダーのヒット時スキル判定
		player.CheckLeaderSkillMonmentCondition(LeaderSkillMaster.Condition.HIT_CHARACTER);

		player.PlaySeVisible(62, false);
		// Of two colliding racers, only the one in the higher lane, or with the smaller id when
		// lanes are equal, shows the hit effect, so a pair shows it once.
		if (player.lane > target.player.lane || (player.lane == target.player.lane && player.id < target.player.id))
		{
			if (!player.skillManager.IsBarrierState(Barrier.Type.COLLISION, false))
			{
				player.SetVisibleHit(true);
			}
		}
		if (target.player.lane == player.lane)
		{
			// 自分の後方に相手がいたらレーンチェンジさせる
			if (target.player.transform.localPosition.x > player.transform.localPosition.x)
			{
				// When the other racer is ahead in the same lane, it is pushed into another lane
				// if this racer is boosting or at least as heavy, unless it has a collision
				// barrier.
				if (!target.player.skillManager.IsBarrierState(Barrier.Type.COLLISION, false))
				{
					if (isBoost)
					{
						target.player.ForceChangeLane();
					}
					else if (info.weightType >= target.info.weightType)
					{
						target.player.ForceChangeLane();
					}
				}
			}
		}

		// 衝突バリアによる衝突回避チェック
		if (player.skillManager.IsBarrierState(Barrier.Type.COLLISION, true))
		{
			// This racer's own collision barrier cancels the slowdown and spin; the lane push
			// above has already happened.
			yield break;
		}
		hitSpeedRate = GetHitSpeedRate(target);
		float reverseHitSpeedRate = GetHitSpeedRateReverse(target);
		// The reverse rate is what the other racer suffers; 1 or more means it spins, which is
		// counted as a spin caused by the local player.
		if (reverseHitSpeedRate >= 1f && player.IsMine())
		{
			// 自分以外がスピンした場合、故意の事故スピン数を加算する
			UserData.GetRaceData().stat.spinCount++;
		}

		// A zero rate (for example being the one behind in the same lane) ends here without
		// counting a collision.
		if (hitSpeedRate == 0f)
		{
			yield break;
		}

		if (player.IsMine())
		{
			//衝突した相手の数をカウント
			UserData.GetRaceData().stat.hitEnemyCount++;
		}

		// スピンする
		if (hitSpeedRate >= 1f)
		{
			// A spin replaces the slowdown, so hitSpeedRate is cleared to stop UpdatePosition from
			// applying it as well.
			hitSpeedRate = 0f;
			player.StartSpin(1f);
			if (player.IsMine())
			{
				gameController.AddCommentary(CommentaryMaster.Condition.HIT_ENEMY);
			}
			yield break;
		}
		// The hit animation goes back to the running animation when it completes, and isHit stays
		// set through the 0.6-second blink.
		isHit = true;
		SetAnimation(AnimationType.HIT, SetRunAnimation);
		yield return StartBlink();
		isHit = false;
	}

	/// <summary>
	/// Callers can yield on the returned coroutine to wait for the blink to finish.
	/// </summary>
	public Coroutine StartBlink()
	{
		return StartCoroutine(Blink());
	}

	// 点滅
	private IEnumerator Blink()
	{
		// Three red/white cycles of 0.1 s each, 0.6 s in all, ending on white.
		for (int i = 0; i < 3; i++)
		{
			SetColor(Color.red);
			yield return new WaitForSeconds(0.1f);
			SetColor(Color.white);
			yield return new WaitForSeconds(0.1f);
		}
	}

	// キャラクター同士がぶつかった時のペナルティ処理
	private float GetHitSpeedRate(Character target)
	{
		// A target with greater x is ahead of this racer and gives a front-table rate of 0.
		// Otherwise the back table applies, doubled if the target is boosting: own weight 2
		// against target weight 1 gives 0.4, or 0.8 when the target boosts.
		float rate = 0f;
		// 自分の後方に相手がいた時
		if (target.player.lane == player.lane)
		{
			if (target.player.transform.localPosition.x > player.transform.localPosition.x)
			{
				rate = frontHitRate[info.weightType - 1][target.info.weightType - 1];
			}
			else
			{
				rate = backHitRate[info.weightType - 1][target.info.weightType - 1];
				if (target.isBoost || target.isAfterJumpBoost)
				{
					rate = rate * 2f;
				}
			}
		}
		else
		{
			rate = sideHitRate[info.weightType - 1][target.info.weightType - 1];
		}

		return rate;
	}

	/// <summary>
	/// Mirror of GetHitSpeedRate: it swaps the table indexes and checks this racer's boost, giving
	/// the rate the target will compute for itself.
	/// </summary>
	private float GetHitSpeedRateReverse(Character target)
	{
		float rate = 0f;
		// 自分の後方に相手がいた時
		if (target.player.lane == player.lane)
		{
			if (target.player.transform.localPosition.x < player.transform.localPosition.x)
			{
				rate = frontHitRate[target.info.weightType - 1][info.weightType - 1];
			}
			else
			{
				rate = backHitRate[target.info.weightType - 1][info.weightType - 1];
				if (isBoost || isAfterJumpBoost)
				{
					rate = rate * 2f;
				}
			}
		}
		else
		{
			rate = sideHitRate[target.info.weightType - 1][info.weightType - 1];
		}

		return rate;
	}

	// ダッシュ開始
	public void Dash(float syncTime = 0f)
	{
		// A dash cannot start while confined.
		if (player.skillManager.isEnterConfine)
		{
			return;
		}
		DashRoutine(syncTime);
	}

	private void DashRoutine(float syncTime = 0f)
	{
		// Calling this while already boosting recomputes the cap bonus and restarts the timer, and
		// the zeroed decay means the bonus stays flat until EndDash.
		player.PlaySeVisible(49, false);
		RaceData raceData = UserData.GetRaceData();

		player.ResetLaneShadow();
		if (player.isOctopus)
		{
			player.isForcedReleaseOctopus = true;
		}
		if (player.IsMine())
		{
			raceData.stat.boostCount++;
		}
		// リーダーのブースト時スキル判定
		player.CheckLeaderSkillMonmentCondition(LeaderSkillMaster.Condition.USE_BOOST);
		isBoost = true;
		player.dashPower = 0f;
		// The cap bonus is (dash + leader dash bonus) * BOOST_MAX_SPEED_VALUE, and it holds until
		// the dash ends.
		boostMaxSpeed = (addedDash + player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.DASH_UP)) * SettingMaster.Get<float>("BOOST_MAX_SPEED_VALUE");
		boostMaxSpeedDown = 0f;
		float append = player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.BOOST_LENGTH_UP);
		float characterBonus = info.boostPlus * SettingMaster.Get<float>("CHARACTER_OVERLAP_BOOST_LENGTH");

		// Duration is the base setting plus the leader-skill extension plus boostPlus times the
		// overlap setting.
		boostTime = float.Parse(MasterData.GetInstance().settingMaster["BOOST_TIME"].value ) + append + characterBonus;
		if (syncTime != 0f)
		{
			// A synced start takes away the race time already gone by: BOOST_TIME 3 with syncTime
			// 10 and race time 10.4 lasts 2.6 seconds, so remote copies end together.
			boostTime -= gameController.GetRaceTime() - syncTime;
		}
		startBoostTime = Time.time;
	}

	/// <summary>
	/// ダッシュ終了判定
	/// </summary>
	private void UpdateDash()
	{
		// startBoostTime above 0 marks a running dash. After it ends, the controlling client sends
		// its position, speed and race time to the other clients.
		if (startBoostTime > 0f && Time.time - startBoostTime >= boostTime )
		{
			EndDash();
			// タイミングずれ防止
			RaceData raceData = UserData.GetRaceData();
			if (raceData.IsMulti() && player.IsMyControl())
			{
				player.view.RPC("ForcedSync", PhotonTargets.Others, index, player.transform.localPosition, player.speed, gameController.GetRaceTime());
			}
		}
	}

	// ダッシュ終了
	public void EndDash()
	{
		if (isBoost)
		{
			// The decay rate is fixed here from the current bonus and this frame's deltaTime.
			boostMaxSpeedDown = boostMaxSpeed * Time.deltaTime / float.Parse(MasterData.GetInstance().settingMaster["BOOST_DECREASE_TIME"].value);
			isBoost = false;
			boostTime = 0f;
			startBoostTime = 0f;
		}
	}

	/// <summary>
	/// ダッシュ演出表示状態の切り替え
	/// </summary>
	/// <param name="b"></param>
	public void SetVisibleBoost(bool b)
	{
		boostAnimation.gameObject.SetActive(b);
	}

	public void SetVisibleSpeedUp(bool b)
	{
		speedUpAnimation.gameObject.SetActive(b);
	}

	// スタートダッシュ開始
	public void StartDash()
	{
		// Runs at most once while a start dash is in progress.
		if (player.isStartDash)
		{
			return;
		}
		player.isStartDash = true;
		if (player.IsMine())
		{
			UserData.GetRaceData().stat.isStartDash = true;
		}
		StartCoroutine(StartDashRoutine());
	}

	/// <summary>
	/// スタートダッシュ開始判定
	/// </summary>
	private IEnumerator StartDashRoutine()
	{
		player.PlaySeVisible(49, false);
		// The start dash uses the same cap formula as a normal dash.
		startDashMaxSpeed = (addedDash + player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.DASH_UP)) * SettingMaster.Get<float>("BOOST_MAX_SPEED_VALUE");
		startDashMaxSpeedDown = 0f;

		RaceData raceData = UserData.GetRaceData();
		float startDashTime = SettingMaster.Get<float>("START_DASH_TIME");
		// Duration source: the local player's saved setting (except in the second tutorial); in
		// the arena, the partner's or an opponent's profile dash_time in milliseconds; in friend
		// battles, friendStartDashRate in milliseconds; otherwise START_DASH_TIME.
		if (player.IsMine() && !UserData.GetRaceData().IsTutorialSecondTime())
		{
			startDashTime = UserData.GetPlayerData().startDashTime;
		}
		else if (raceData.IsArena())
		{
			ArenaData arenaData = ArenaData.GetInstance();
			int id = gameController.GetMyPlayer().id;
			// The team is decided by comparing both ids with the 2/3 split: same side as the local
			// player means the partner.
			if ((id <= 2 && player.id <= 2) || (id >= 3 && player.id >= 3))
			{
				startDashTime = arenaData.response.partner.profile.dash_time.ToFloat() / 1000f;
			}
			else
			{
				// Odd ids use opponent1 and even ids use opponent2; a dash_time of 1500 gives 1.5
				// seconds.
				string dash = (player.id % 2 == 1) ? arenaData.response.opponent1.profile.dash_time : arenaData.response.opponent2.profile.dash_time;
				startDashTime = dash.ToFloat() / 1000f;
			}
		}
		else if (raceData.IsFriendBattle() || raceData.IsFriendChickenBattle())
		{
			startDashTime = info.friendStartDashRate.ToFloat() / 1000f;
		}
		yield return new WaitForSeconds(startDashTime);
		EndStartDash();
		// タイミングずれ防止
		if (raceData.IsMulti() && player.IsMyControl())
		{
			player.view.RPC("ForcedSync", PhotonTargets.Others, index, player.transform.localPosition, player.speed, gameController.GetRaceTime());
		}
	}

	/// <summary>
	/// スタートダッシュ終了判定
	/// </summary>
	public void EndStartDash()
	{
		if (player.isStartDash)
		{
			startDashMaxSpeedDown = startDashMaxSpeed * Time.deltaTime / float.Parse( MasterData.GetInstance().settingMaster["BOOST_DECREASE_TIME"].value );
			player.isStartDash = false;
		}
	}

	/// <summary>
	/// ジャンプ直後ブースト開始
	/// </summary>
	/// <param name="time"></param>
	public void AfterJumpDash(float time)
	{
		// The flag is set before the coroutine starts, so callers see the boost state at once.
		isAfterJumpBoost = true;
		StartCoroutine(AfterJumpDashRoutine(time));
	}

	private IEnumerator AfterJumpDashRoutine(float time)
	{
		player.PlaySeVisible(49, false);
		isAfterJumpBoost = true;
		// Same cap formula as the other dashes; it holds for the given time and then decays.
		afterJumpBoostMaxSpeed = (addedDash + player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.DASH_UP)) * SettingMaster.Get<float>("BOOST_MAX_SPEED_VALUE");
		afterJumpBoostMaxSpeedDown = 0f;
		yield return new WaitForSeconds(time);
		EndAfterJumpDash();
		// タイミングずれ防止
		RaceData raceData = UserData.GetRaceData();
		if (raceData.IsMulti() && player.IsMine())
		{
			player.view.RPC("ForcedSync", PhotonTargets.Others, index, player.transform.localPosition, player.speed, gameController.GetRaceTime());
		}
	}

	/// <summary>
	/// ジャンプ直後ブースト終了
	/// </summary>
	public void EndAfterJumpDash()
	{
		// Only decays a boost that is active, so calling it twice has no effect the second time.
		if (isAfterJumpBoost)
		{
			afterJumpBoostMaxSpeedDown = afterJumpBoostMaxSpeed * Time.deltaTime / float.Parse(MasterData.GetInstance().settingMaster["BOOST_DECREASE_TIME"].value);
			isAfterJumpBoost = false;
		}
	}

	/// <summary>
	/// スタミナの更新
	/// </summary>
	public void UpdateStamina(float dt)
	{
		// Stamina freezes once the race or this player has finished, and while confined.
		if (gameController.isGoaled)
		{
			return;
		}
		if (player.isGoaled)
		{
			return;
		}
		if (player.skillManager.isEnterConfine)
		{
			return;
		}

		// スタミナを減らす
		if (!player.isSpin)
		{
			// No drain while spinning; the drain goes through AddStamina as automatic, so no
			// balloon shows.
			AddStamina(-GetDecreaseStamina() * dt, true);
		}

		// 疲れてるかどうか
		if (stamina < staminaMax * 0.1f)
		{
			// Below 10% only DASH switches to FATIGUE, and back above it only FATIGUE switches to
			// DASH; other animations are left alone, and runType follows whichever one was set.
			if (GetCurrentAnimationType() == AnimationType.DASH)
			{
				SetAnimation(AnimationType.FATIGUE, null);
			}
		}
		else
		{
			if (GetCurrentAnimationType() == AnimationType.FATIGUE)
			{
				SetAnimation(AnimationType.DASH, null);
			}
		}
	}

	// スタミナの減少量
	private float GetDecreaseStamina()
	{
		// Example: 18 + attribute rate 5 - leader easing 3 = 20 per second, and a last-spurt scale
		// of 0.5 makes it 10. A result of exactly 0 stays 0.
		float burden = staminaConsumption;
		burden += player.GetAttributeRate(info.master.attribute);
		burden -= player.GetLeaderSkillEffectValue(index, LeaderSkillMaster.EffectType.STAMINA_DOWN_EASING);
		if (burden < 0f)
		{
			burden = 1f;	// 減少割合が0以下の時はここでdtをかけて計算させるため、1を返す
		}
		// ラストスパートならさらにスタミナ消費減らす
		if (gameController.isLastSpart)
		{
			burden *= gameController.lastSpartStaminaScale;
		}
		if (player.isStaminaDecrease)
		{
			burden *= player.staminaDecreaseRate;
		}
		return burden;
	}

	// スタミナ増加
	public void AddStamina(float add, bool isAutoRecover = false)
	{
		// A stamina stop blocks every change, recovery included; the stamina barrier blocks
		// decreases only.
		if (isStaminaStop)
		{
			return;
		}
		if (player.skillManager.IsBarrierState(Barrier.Type.STAMINA, true) && add < 0f)
		{
			return;
		}

		// Balloons show only for changes that are not automatic, so the per-frame drain shows
		// none.
		if (!isAutoRecover)
		{
			if (add > 0f)
			{
				player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.STAMINA_UP);
			}
			else
			{
				player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.STAMINA_DOWN);
			}
		}

		stamina += add;
		if (stamina < 0)
		{
			stamina = 0;
		}
		if (stamina > staminaMax)
		{
			stamina = staminaMax;
		}

		if (player.IsMine())
		{
			// Each threshold fires once, on the call that crosses it, based on lastStamina.
			// Example: staminaMax 100, last 31, now 29 fires the 30% comment. Because this is an
			// else-if chain, a single drop past several thresholds fires only the highest.
			if (CheckRemainingStamina(0.3f))
			{
				gameController.AddCommentary(CommentaryMaster.Condition.STAMINA30);
			}
			else if (CheckRemainingStamina(0.1f))
			{
				gameController.AddCommentary(CommentaryMaster.Condition.STAMINA10);
			}
			else if (CheckRemainingStamina(0f))
			{
				gameController.AddCommentary(CommentaryMaster.Condition.STAMINA0);
				startStamina0Time = Time.timeSinceLevelLoad;
				UserData.GetRaceData().stat.staminaZeroCount++;
			}
			if (stamina > 0f)
			{
				startStamina0Time = 0f;
			}

			// The five-second comment is checked only inside this method, which UpdateStamina
			// calls each frame unless it returns early.
			if (startStamina0Time > 0f && Time.timeSinceLevelLoad - startStamina0Time > 5f)
			{
				if (UserData.GetRaceData().IsFriendChickenBattle())
				{
					gameController.AddCommentary(CommentaryMaster.Condition.STAMINA0_5SEC, null, CommentaryMaster.RaceType.CHICKEN);
				}
				else
				{
					gameController.AddCommentary(CommentaryMaster.Condition.STAMINA0_5SEC);
				}
				startStamina0Time = 0f;
			}
		}

		// Only updated for a change that was applied, because blocked calls return before reaching
		// here.
		lastStamina = stamina;
	}

	// 指定した割合のスタミナ残量判定
	private bool CheckRemainingStamina(float rate)
	{
		// For rate 0 the check is for exactly zero now after a positive value before; any other
		// rate checks for a drop from at or above the threshold to below it.
		if (rate == 0f)
		{
			return stamina == 0f && lastStamina > 0f;
		}

		float targetStamina = staminaMax * rate;
		return stamina < targetStamina && lastStamina >= targetStamina;
	}

	public bool IsFixedShadow
	{
		get
		{
			return isFixedShadow;
		}
	}

	/// <summary>
	/// true caches the shadow and its scale so UpdateShadow can lift it each frame; false puts it
	/// back to y 0 and the scale captured by the last true call.
	/// </summary>
	public void SetFixedShadow(bool b)
	{
		isFixedShadow = b;
		if (b)
		{
			shadow = transform.Find("Shadow");
			shadowScale = shadow.localScale;
		}
		else
		{
			shadow.SetLocalPositionY(0f);
			shadow.localScale = shadowScale;
		}
	}

	/// <summary>
	/// Called from Update before any race check. The shadow grows with height: shadowY 2 gives 1 +
	/// 2 / 10 = 1.2 times the cached scale.
	/// </summary>
	private void UpdateShadow()
	{
		shadow.SetLocalPositionY(shadowY);
		shadow.localScale = shadowScale * (1 + shadowY / STAMINA_MIN_SPEED);
	}

	/// <summary>
	/// Reparents keeping local position, rotation and scale, not world ones.
	/// </summary>
	public void SetShadowParent(Transform parent)
	{
		shadow.SetParent(parent, false);
	}

	/// <summary>
	/// 影表示位置の設定
	/// </summary>
	/// <param name="y"></param>
	public void SetShadowPositionY(float y)
	{
		// Read every frame by UpdateShadow while the shadow is fixed.
		shadowY = y;
	}

	/// <summary>
	/// 影の表示・非表示
	/// </summary>
	/// <param name="b"></param>
	public void SetShadow(bool b)
	{
		// Finds the "Shadow" child of this transform again on every call.
		shadow = transform.Find("Shadow");
		shadow.gameObject.SetActive(b);
	}

	/// <summary>
	/// 走ってるアニメーションの設定
	/// 疲れてる状態になるので、ラストスパートなどの状態と状態遷移する時に使用する
	/// </summary>
	public void SetRunAnimation()
	{
		// Leaves the current animation as it is after time-up.
		if (gameController != null && gameController.IsTimeUp)
		{
			return;
		}
		SetAnimation(runType, null);
	}

	/// <summary>
	/// 各アニメーション終了時イベント
	/// </summary>
	/// <param name="trackEntry"></param>
	private void OnCompleteSpineAnim(TrackEntry trackEntry)
	{
		// The callback is cleared after it runs, so a looping animation's later completions do not
		// call it again.
		if (CompleteAnimationHandler != null)
		{
			CompleteAnimationHandler();
		}
		CompleteAnimationHandler = null;
	}

	/// <summary>
	/// アニメーションのセット
	/// </summary>
	/// <param name="type"></param>
	/// <param name="callback"></param>
	/// <returns></returns>
	public TrackEntry SetAnimation(AnimationType type, Action callback = null)
	{
		// Setting the same type again returns the current track-1 entry and leaves the callback
		// and runType unchanged.
		if (type == currentAnimation)
		{
			return skeletonAnimation.state.GetCurrent(1);
		}

		if (IsRunAnimation(type))
		{
			runType = type;
		}

		// A null callback keeps any callback already pending, which then fires on the next
		// completion.
		if (callback != null)
		{
			CompleteAnimationHandler = callback;
		}

		if (spinRoutine != null)
		{
			StopCoroutine(spinRoutine);
		}

		// Clears all tracks; the pose resets to setup except when leaving a spin animation, so a
		// spin can continue smoothly from its last pose.
		skeletonAnimation.AnimationState.ClearTracks();
		if (!IsSpinAnimation(currentAnimation))
		{
			skeletonAnimation.Skeleton.SetToSetupPose();
		}

		TrackEntry entry = null;
		try
		{
			// Only running animations loop. A name missing from the skeleton data is swallowed,
			// leaving entry null, but currentAnimation still records the type.
			entry = skeletonAnimation.state.SetAnimation(1, ANIMATION_NAMES[(int)type], IsRunAnimation(type));
		}
		catch (ArgumentException)
		{
		}
		currentAnimation = type;

		return entry;
	}

	/// <summary>
	/// アニメーションのセット
	/// </summary>
	/// <param name="type"></param>
	/// <param name="isLoop"></param>
	/// <returns></returns>
	public TrackEntry SetAnimation(AnimationType type, bool isLoop)
	{
		// Same as the other overload but with explicit looping; it does not change runType, the
		// pending callback or the spin routine.
		if (type == currentAnimation)
		{
			return skeletonAnimation.state.GetCurrent(1);
		}

		skeletonAnimation.AnimationState.ClearTracks();
		if (!IsSpinAnimation(currentAnimation))
		{
			skeletonAnimation.Skeleton.SetToSetupPose();
		}

		TrackEntry entry = null;
		try
		{
			entry = skeletonAnimation.state.SetAnimation(1, ANIMATION_NAMES[(int)type], isLoop);
		}
		catch (ArgumentException)
		{
		}
		currentAnimation = type;

		return entry;
	}

	/// <summary>
	/// Replaces any pending completion callback without changing the animation.
	/// </summary>
	public void SetAnimationCallBack(Action callback)
	{
		CompleteAnimationHandler = callback;
	}

	/// <summary>
	/// Stored so a later SetAnimation call can stop the sequence before SPIN_AFTER.
	/// </summary>
	public void SetSpinAnimation(float delay = 0f, Action callback = null)
	{
		spinRoutine = StartCoroutine(SpinAnimationRoutine(delay, callback));
	}

	/// <summary>
	/// SPIN_AFTER starts after the full SPIN_BEFORE length plus delay, and the callback fires when
	/// SPIN_AFTER completes.
	/// </summary>
	private IEnumerator SpinAnimationRoutine(float delay = 0f, Action callback = null)
	{
		SetAnimation(AnimationType.SPIN_BEFORE);
		float duration = GetAnimationTime(AnimationType.SPIN_BEFORE);
		yield return new WaitForSeconds(duration + delay);
		SetAnimation(AnimationType.SPIN_AFTER, callback);
	}

	public void SetTimeScale(float scale)
	{
		skeletonAnimation.timeScale = scale;
	}

	/// <summary>
	/// Length in seconds of the named animation in the skeleton data.
	/// </summary>
	public float GetAnimationTime(AnimationType type)
	{
		return skeletonAnimation.state.Data.SkeletonData.FindAnimation(ANIMATION_NAMES[(int)type]).Duration;
	}

	public AnimationType GetCurrentAnimationType()
	{
		return currentAnimation;
	}

	/// <summary>
	/// These are the looping types, and the ones SetRunAnimation can return to.
	/// </summary>
	private static bool IsRunAnimation(AnimationType type)
	{
		return type == AnimationType.DASH || type == AnimationType.FATIGUE || type == AnimationType.STAY;
	}

	/// <summary>
	/// Leaving one of these skips the setup-pose reset in SetAnimation.
	/// </summary>
	private static bool IsSpinAnimation(AnimationType type)
	{
		return type == AnimationType.SPIN_BEFORE || type == AnimationType.SPIN_AFTER;
	}

	/// <summary>
	/// Shadow width is min(SHADOW_MAX, sprite width) / 1.42: a sprite 5 wide gives 3.826 / 1.42,
	/// about 2.69.
	/// </summary>
	private void AdjustSize()
	{
		bounds = GetLocalBounds(transform);
		shadow = transform.Find("Shadow");
		shadow.SetLocalPosition(0, float.NaN, float.NaN);
		float scale = Mathf.Min(SHADOW_MAX, bounds.size.x);
		shadow.SetLocalScale(scale / 1.42f, float.NaN, float.NaN);

		AdjustSpeedUp();
		AdjustBoost();
		AdjustCollider();
	}

	/// <summary>
	/// The effect is turned on briefly so that its mesh bounds can be read, then turned off again.
	/// Example: body center x 0 and width 4 put it at x -1.2.
	/// </summary>
	private void AdjustSpeedUp()
	{
		Transform speedUp = transform.Find("SpeedUp");
		speedUp.gameObject.SetActive(true);
		Bounds speedUpBounds = GetLocalBounds(speedUp);

		float distanceX = bounds.center.x - (bounds.size.x * 0.3f);
		float distanceY = bounds.center.y - speedUpBounds.size.y / 2f;
		speedUp.SetLocalPosition(distanceX, distanceY, float.NaN);
		speedUp.gameObject.SetActive(false);
	}

	/// <summary>
	/// Places the boost effect so it ends at the body's right edge and sits 0.5 above the centered
	/// height; like the speed-up effect it is hidden again after measuring.
	/// </summary>
	private void AdjustBoost()
	{
		Transform boost = transform.Find("Boost");
		boost.gameObject.SetActive(true);
		Bounds boostBounds = GetLocalBounds(boost);

		float distanceX = bounds.max.x - boostBounds.size.x / 2f;
		float distanceY = bounds.center.y - boostBounds.size.y / 2f + 0.5f;
		boost.SetLocalPosition(distanceX, distanceY, float.NaN);
		boost.gameObject.SetActive(false);
	}

	/// <summary>
	/// The width is 70% of the sprite, kept between 1.5 and 3.8: width 4 gives 2.8, width 1 gives
	/// 1.5. The height is 1 with offset y 0.5, so the box runs from the pivot upward.
	/// </summary>
	private void AdjustCollider()
	{
		BoxCollider2D collider = GetComponent<BoxCollider2D>();
		float width = bounds.size.x * 0.7f;
		if (width < 1.5f)
		{
			width = 1.5f;
		}
		if (width > 3.8f)
		{
			width = 3.8f;
		}
		collider.size = new Vector2(width, 1f);
		collider.offset = new Vector2(bounds.center.x, 0.5f);
	}

	/// <summary>
	/// Converts the renderer's world-space bounds to local space; the parameter hides the
	/// component's own transform, and z size is 0.
	/// </summary>
	private Bounds GetLocalBounds(Transform transform)
	{
		MeshRenderer mesh = transform.GetComponent<MeshRenderer>();
		Vector3 center = transform.InverseTransformPoint(mesh.bounds.center);
		Vector3 max = transform.InverseTransformPoint(mesh.bounds.max);
		Vector3 min = transform.InverseTransformPoint(mesh.bounds.min);
		Vector3 size = new Vector3(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
		return new Bounds(center, size);
	}

	/// <summary>
	/// Only the character the player currently shows updates the visibility flag, so characters
	/// switched in by a spin are ignored.
	/// </summary>
	private void OnBecameVisible()
	{
		if (player == null)
		{
			return;
		}

		// 描画されるケースは３パターン
		// ①回転によって描画
		// ②チェンジによって描画
		// ③カメラの範囲に入ったため描画

		// 回転中で、自分以外のキャラクターが描画される時は描画しない
		if (index != player.GetMomentActiveIndex())
		{
			return;
		}

		player.isVisible = true;
	}

	/// <summary>
	/// Mirrors OnBecameVisible: only the character currently shown can clear the player's
	/// visibility flag.
	/// </summary>
	private void OnBecameInvisible()
	{
		if (player == null)
		{
			return;
		}

		// 描画されなくなるケースは３パターン
		// ①チェンジによって描画されなくなる
		// ②回転時に設置される背景オブジェクトで描画されなくなる
		// ③カメラの範囲外へいくと描画されなくなる

		// 回転中で、自分以外のキャラクターが描画されなくなった時は処理を受け付けない
		if (index != player.GetMomentActiveIndex())
		{
			return;
		}

		player.isVisible = false;
	}
}
