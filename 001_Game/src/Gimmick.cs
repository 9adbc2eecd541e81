/*
 * A race-track gimmick whose behaviour is chosen by the integer type. Init stores the master data:
 * parameters, time values in milliseconds, and production and sound ids. It also picks a respawn
 * delay; after that, SetEffect fills the effect slots Init allocated, one per production id. When
 * a racer arrives, Enter applies the type's effect to that racer's player, where boost breaks and
 * skill barriers can cancel or absorb it, and clears alive for one-shot types. The shared end
 * block then plays the hit animation only if the camera sees the gimmick and starts the Revival
 * coroutine. Update handles timed work for the web sound, the darkness overlay fade and delayed
 * switch damage, using startTime and fromPlayer set by Enter and the animation callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Spine.Unity;
using Game.Sound;

public class Gimmick : MonoBehaviour
{
	/// <summary>
	/// 有利不利
	/// </summary>
	public enum Desirable
	{
		/// <summary>
		/// 有利
		/// </summary>
		GOOD = 1,

		/// <summary>
		/// 不利
		/// </summary>
		BAD,

		/// <summary>
		/// 無し
		/// </summary>
		NONE
	}

	/// <summary> 有利不利 </summary>
	[NonSerialized]
	public Gimmick.Desirable desirable;

	/// <summary> レーンid </summary>
	[NonSerialized]
	public int lane;

	/// <summary> 配置id </summary>
	[NonSerialized]
	public int positionId;

	/// <summary> View </summary>
	[NonSerialized]
	public PhotonView view;

	/// <summary> x座標(固有値) </summary>
	[NonSerialized]
	public float x;

	/// <summary> タイル番号 </summary>
	[NonSerialized]
	public int tileNum;

	/// <summary>
	/// Gimmick kind id. Every switch in SetEffect, Enter, Update and Revival branches on it, and
	/// Init chooses the respawn delay from it.
	/// </summary>
	[NonSerialized]
	public int type;

	/// <summary> 生きているかどうか </summary>
	[NonSerialized]
	public bool alive = true;

	/// <summary>
	/// Race controller fetched in Init. It is used for camera visibility checks, commentary, skill
	/// recovery and boss damage.
	/// </summary>
	private RaceController gameController;

	/// <summary> ギミックid </summary>
	private int gimmickId;

	/// <summary> パラメータ </summary>
	private List<float> param = new List<float>();

	/// <summary> 時間パラメータ </summary>
	private List<float> time = new List<float>();

	/// <summary> 復活時間(0以下で処理しない) </summary>
	private float respawnTime = -1f;

	/// <summary> 通常アニメーション名 </summary>
	private string idleAnim = "normal";

	/// <summary> 死亡時アニメーション名 </summary>
	private string hitAnim = "hit";

	/// <summary>
	/// Played instead of hitAnim when the darkness gimmick is broken by a boost, or when a boosting
	/// racer hits the tire barrier.
	/// </summary>
	private string hitBoostAnim = "hitboost";

	/// <summary> スケルトンアニメーター </summary>
	private SkeletonAnimation skeletonAnimation;

	/// <summary> 子供エフェクトスケルトンアニメーター </summary>
	private SkeletonAnimation effectSkeletonAnimation;

	/// <summary> プロダクションIDs </summary>
	private int[] productionIds;

	/// <summary> サウンドIDs </summary>
	private string[] soundIds;

	/// <summary> エフェクトたち </summary>
	private GameObject[] effects;

	/// <summary> クモの巣音 </summary>
	private AudioSource spiderNestSource;

	/// <summary>
	/// Start of a running timer, in Time.time seconds; zero means no timer. The darkness type sets
	/// it when its fade-in finishes, the switch type when it is hit, and Update resets it to zero
	/// when the timer fires.
	/// </summary>
	private float startTime;

	/// <summary>
	/// Player who triggered the darkness overlay or the switch. Update and OnFadeOutComplete act on
	/// this player after Enter has returned.
	/// </summary>
	private Player fromPlayer;

	/// <summary> フェードアウトするかどうか </summary>
	private bool isFadeOutOctpus = false;

	/// <summary> ルートからの座標 </summary>
	private Vector3 localPosition;

	private static System.Action atn;

	/// <summary>
	/// Exposes the production id array given to Init. Its length sets how many effect slots exist.
	/// </summary>
	public int[] ProductionIds { get { return productionIds; } }

	/// <summary>
	/// Call after Init, which reallocates the effects array and would drop slots set earlier. Slot
	/// 0 is usually the idle visual, slot 1 the hit visual and higher slots extra effects. idleAnim
	/// and hitAnim take the animation names of the assigned skeletons.
	/// </summary>
	public void SetEffect(int number, GameObject effect)
	{
		effects[number] = effect;
		switch (type)
		{
			//スピード
			case 1:
				// Speed boards use one skeleton for both idle and hit, so both names come from
				// slot 0.
				if (number == 0) {
					skeletonAnimation = effect.GetComponent <SkeletonAnimation>();
					idleAnim = skeletonAnimation.AnimationName;
					hitAnim = skeletonAnimation.AnimationName;
					effect.SetActive(true);
				}
				break;
			//ヒット時エフェクト切替
			case 2:
			case 6:
			case 7:
			case 8:
			case 12:
			case 13:
			case 14:
			case 15:
			case 16:
			case 17:
			case 18:
			case 19:
			case 20:
			case 25:
			case 26:
				// Slot 0 is shown and drives idle. Slot 1 only supplies the hit animation name and
				// stays hidden until SetHitEffect swaps it in.
				if (number == 0) {
					skeletonAnimation = effect.GetComponent <SkeletonAnimation>();
					idleAnim = skeletonAnimation.AnimationName;
					effect.SetActive(true);
				}
				else if (number == 1) {
					hitAnim = effect.GetComponent<SkeletonAnimation>().AnimationName;
				}
				break;
			//暗闇
			case 11:
				if (number == 0) {
					skeletonAnimation = effect.GetComponent <SkeletonAnimation>();
					idleAnim = skeletonAnimation.AnimationName;
					effect.SetActive(true);
				} else if (number == 1) {
					hitAnim = effect.GetComponent<SkeletonAnimation>().AnimationName;
				} else if (number == 2) {
					// Slot 2 is the overlay that Enter later moves onto the victim's player. This
					// offset is its resting place under the gimmick.
					effectSkeletonAnimation = effect.GetComponent<SkeletonAnimation>();
					Utility.SetLocalPosition(effect.transform, 0.8f, 1.25f, -0.4f);
				} else if (number == 3) {
					// Slot 3 is the boost-break visual, so its name becomes hitBoostAnim for the
					// isBreak path at the end of Enter.
					hitBoostAnim = effect.GetComponent<SkeletonAnimation>().AnimationName;
				}
				break;
			//トラップ・ジャンプ台・ヒヨコ
			case 3:
			case 4:
			case 5:
			case 23:
			case 24:
				if (number == 0)
				{
					effect.SetActive(true);
					skeletonAnimation = effect.GetComponent <SkeletonAnimation>();
					idleAnim = skeletonAnimation.AnimationName;
					// Fixed name, because these types play the hit on the slot 0 skeleton rather
					// than on a separate hit slot.
					hitAnim = "hit";
				}
				break;
			//スイッチ
			case 21:
			case 22:
				if (number == 0) {
					effect.SetActive(true);
					skeletonAnimation = effect.GetComponent<SkeletonAnimation>();
					hitAnim = "hit";
				}
				break;
			//タイヤバリア
			case 27:
				// There is no slot check here, so each slot passed in is activated and becomes the
				// current skeleton; the last one set wins.
				effect.SetActive(true);
				skeletonAnimation = effect.GetComponent<SkeletonAnimation>();
				idleAnim = skeletonAnimation.AnimationName;
				hitAnim = "hit3";
				hitBoostAnim = "hit1";
				break;
			//水たまり
			case 28:
				effect.SetActive(true);
				skeletonAnimation = effect.GetComponent<SkeletonAnimation>();
				idleAnim = skeletonAnimation.AnimationName;
				break;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(int positionId, int gimmickId, int type, int desirable, int lane, List<float> param, List<float> time, int[] productionIds, string[] soundIds, int tileNum)
	{
		// Resets hitAnim to the value idleAnim holds at this point, so no hit name from an earlier
		// setup survives. SetEffect calls made afterwards overwrite both names.
		hitAnim = idleAnim;
		// Cancels a pending Revival from an earlier use of this object before the fields it reads
		// are replaced.
		StopAllCoroutines();
		view = GetComponent<PhotonView>();
		this.positionId = positionId;
		this.gimmickId = gimmickId;
		this.type = type;
		this.lane = lane;
		this.desirable = (Gimmick.Desirable)desirable;
		this.param = param;
		this.time = time;
		this.productionIds = productionIds;
		this.soundIds = soundIds;
		this.tileNum = tileNum;
		// Only these seven types respawn, and Revival's switch restores these same types. The
		// settings key chosen here gives the delay in seconds that Enter passes to Revival.
		if (type == 2 ||
			type == 19 ||
			type == 20) {
			respawnTime = SettingMaster.Get<float>("GIMMICK_RESPAWN_RECOVER");
		} else if (type == 7 ||
					type == 25 ||
					type == 26) {
			respawnTime = SettingMaster.Get<float>("GIMMICK_RESPAWN_DECREASE");
		} else  if (type == 24) {
			respawnTime = SettingMaster.Get<float>("GIMMICK_RESPAWN_HIYOKO");
		} else {
			respawnTime = -1f; //0以下は無し
		}
		// Picks up a skeleton on the gimmick object itself, if there is one. SetEffect later
		// replaces this reference with the slot 0 skeleton.
		skeletonAnimation = GetComponent <SkeletonAnimation>();
		if (skeletonAnimation != null) {
			skeletonAnimation.state.SetAnimation(0, idleAnim, true);
		}
		gameController = RaceScene.GetGameController();
		// One slot per production id. SetEffect fills them by index.
		effects = new GameObject[productionIds.Length];
		// Cached so that camera checks and sounds use the spawn position. x keeps the same value
		// for the ant lion comparison in Enter.
		localPosition = transform.localPosition;
		x = localPosition.x;
	}

	/// <summary>
	/// ギミック突入
	/// </summary>
	public void Enter(Character racer)
	{
		//同じギミックの場所に居たら終了
		if (racer.player.nowGimmick == positionId) {
			return;
		}
		// Recorded before the alive check. A racer crossing a dead gimmick still counts as having
		// entered it, and cannot trigger it again until it has stood on another position id.
		racer.player.nowGimmick = positionId;
		if (alive) {
			var localPosition = this.localPosition;
			Race.Boss boss = null;
			bool isBreak = false;
			switch (type)
			{
				//スピード
				case 1:
					PlaySound(0, localPosition);
					racer.player.PlaySeVisible(49);
					// time values are milliseconds and param values are percentages. For example,
					// time[0] = 3000 and param[0] = 30 give 3 seconds and a factor of 0.3, passed
					// together with the racer's speedMax.
					racer.speadUpBoardSpeedInfo.Add(new GimmickSpeedInfo(time[0] / 1000.0f, param[0] / 100.0f, racer.info.speedMax));
					// The balloon stays up while the player's active racer still has speed-up
					// entries.
					racer.player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_UP, () => racer.player.GetActiveRacer().speadUpBoardSpeedInfo.Count > 0);
					racer.player.ResetLaneShadow();
					// A speed board flags any active darkness overlay for forced release. The
					// darkness gimmick's Update sees the flag and fades the overlay out early.
					if (racer.player.isOctopus) {
						racer.player.isForcedReleaseOctopus = true;
					}
					if (racer.player.IsMine()) {
						gameController.AddCommentary(CommentaryMaster.Condition.SPEED_UP);
					}
					AddHitObstacleCount (racer, desirable);
					break;
				//スタミナ回復
				case 2:
					 PlaySound(0, localPosition);
					// Killed here so that the end block plays the hit animation and schedules
					// Revival.
					alive = false;
					SetHitEffect();
					racer.player.EnterStaminaRecoveryBox(positionId);
					break;
				//トラップ
				case 3:
				case 4:
				case 5:
					PlaySound(0, localPosition);
					alive = false;
					// A break still uses up the trap but skips the spin, the crash visual and the
					// hit count. IsBoostBreak records the break itself.
					if (IsBoostBreak(racer)) {
						break;
					}
					racer.player.StartSpin(time[0] / 1000.0f);
					racer.player.SetVisibleCrash(true);
					if (racer.player.IsMine()) {
						gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
					}
					AddHitObstacleCount (racer, desirable);
					break;
				//ヒヨコ召喚
				case 24:
					PlaySound(0, localPosition);
					alive = false;
					// param[0] is passed on as the box id.
					HiyokoEffect(gimmickId, racer,(int)param[0]);
					AddHitObstacleCount (racer, desirable);
					break;
				//アリジゴク
				case 6:
					// The ant lion stays alive, so it can catch any racer that enters it. Only its
					// visual switches to the hit slot.
					SetHitEffect();
					// A racer already past the gimmick's x is not pulled in.
					if (racer.player.transform.localPosition.x > x) {
						break;
					}
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.GIMMICK)) {
						racer.player.skillManager.HitGimmick();
					} else {
						PlaySound(1, localPosition);
						// The callback puts the idle slot back when the player leaves the ant
						// lion, undoing SetHitEffect.
						racer.player.EnterAntLion(this.localPosition, (int)param[0], soundIds[0], lane, positionId, true, () => {
							effects[1].SetActive(false);
							effects[0].SetActive(true);
							skeletonAnimation = effects[0].GetComponent<SkeletonAnimation>();
						});
						if (racer.player.IsMine()){
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
					}
					break;
				//スタミナ減少
				case 7:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					// A gimmick barrier absorbs the effect, but the box is still used up and shows
					// its hit visual.
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.GIMMICK)) {
						racer.player.skillManager.HitGimmick();
					} else {
						if (racer.player.IsMine()){
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
						// Subtracts param[0] from stamina. EnterStaminaRecoveryBox adds the same
						// kind of value for the recovery box.
						racer.FluctuationStamina(-param[0], true);
						racer.StartDownAnimation();
						racer.StartSweatEffect();
					}
					break;
				//スキル待機時間増加
				case 25:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.GIMMICK)) {
						racer.player.skillManager.HitGimmick();
					} else {
						racer.SetSkillWaitTimeIncrease(param[0]);
						racer.player.StartSkillDecreaseEffect();
						if (racer.player.IsMine()){
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
					}
				break;
				//クモの巣
				case 8:
					alive = false;
					// When broken by a boost, the web uses slot 2 and sound 2. A normal hit uses
					// slot 1 and sound 1.
					if (IsBoostBreak(racer)) {
						SetHitBoostEffect(2);
						PlaySound(2, localPosition);
					} else {
						 PlaySound(1, localPosition);
						SetHitEffect();
						// Either a gimmick barrier or a speed barrier absorbs the slowdown.
						if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.GIMMICK) || racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.SPEED)) {
							racer.player.skillManager.HitGimmick();
						} else {
							racer.otherSpeedInfo.Add(new GimmickSpeedInfo(time[0] / 1000.0f, param[0] / 100.0f, racer.info.speedMax));
							// The speed-down balloon lasts while any slowdown entry is still
							// running and this racer is the player's active one.
							racer.player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_DOWN, () =>
								racer.otherSpeedInfo.Exists((s) => s.state != GimmickSpeedInfo.State.NONE && s.isSpeedUp == false) && racer.player.GetActiveIndex() == racer.index);
							racer.StartDownAnimation();
							if (racer.player.IsMine()){
								gameController.AddCommentary(CommentaryMaster.Condition.ABILITY_DOWN);
							}
							AddHitObstacleCount (racer, desirable);
						}
					}
					break;
				//ブースト減少
				case 26:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.GIMMICK)) {
						racer.player.skillManager.HitGimmick();
					} else {
						racer.player.StartBoostDecreaseEffect(param[0]);
						if (racer.player.IsMine()){
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
					}
					break;
				//暗闇
				case 11:
					alive = false;
					// isBreak makes the end block play hitBoostAnim from slot 3 instead of
					// hitAnim.
					if (IsBoostBreak(racer)) {
						SetHitBoostEffect(3);
						PlaySound(1, localPosition);
						isBreak = true;
					} else {
						 PlaySound(0, localPosition);
						SetHitEffect();
						// The overlay is shown only for the locally owned player, and only when no
						// barrier, shadow effect or existing overlay is present. Every other case,
						// remote players included, goes to HitGimmick.
						if (racer.player.IsMine () && !racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.GIMMICK) && !racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.SHADOW) && !racer.player.IsAliveLaneShadowEffect() && !racer.player.isOctopus && !racer.player.IsLaneShadow) {
							effects [2].SetActive (true);
							// When the fade-in completes, OnFadeInComplete switches to the looping
							// overlay and starts the timer that Update uses for the fade-out.
							effectSkeletonAnimation.AnimationState.Complete += new Spine.AnimationState.TrackEntryDelegate(OnFadeInComplete);
							effectSkeletonAnimation.AnimationState.SetAnimation (0, "Shadow_effect_fade_in", false);
							// Reparenting makes the overlay follow the victim until
							// OnFadeOutComplete hides it.
							effectSkeletonAnimation.transform.SetParent (racer.player.transform);
							racer.player.octopusEffectObject = effectSkeletonAnimation.gameObject;
							Utility.SetLocalPosition(effectSkeletonAnimation.transform, 0, 0, float.NaN);
							racer.player.ResetOctpusAction = () => { };
							racer.player.isOctopus = true;
							fromPlayer = racer.player;

							gameController.AddAilmentCommentary (Player.Status.DARKNESS);
							AddHitObstacleCount (racer, desirable);

						} else {
							racer.player.skillManager.HitGimmick();
						}
					}
					break;
				//タイヤ
				case 12:
					alive = false;
					 PlaySound(0, localPosition);
					// The slot 2 effect is placed 0.1 below the racer's z, on the racer's depth
					// rather than the gimmick's.
					effects[2].SetActive(true);
					Utility.SetLocalPositionZ(effects[2].transform, racer.player.transform.localPosition.z - 0.1f);
					SetHitEffect();
					if (IsBoostBreak(racer)) {
						break;
					}
					// Tires in both neighbour lanes, or a tire on the only side the player can
					// move to, leave the racer where it is.
					bool tireUp = racer.player.IsExistTire(lane, tileNum, true);
					bool tireDown = racer.player.IsExistTire(lane, tileNum, false);
					if ((tireUp && tireDown) || (tireUp && !racer.player.GetCanDown()) || (tireDown && !racer.player.GetCanUp())) {
						break;
					}
					// Direction choice: if the upper side is blocked, -1 is passed; if the lower
					// side is blocked, 1 is passed; otherwise the side holding a tire decides.
					// Example: tireUp true, tireDown false and both sides open gives -1.
					if (!racer.player.GetCanUp()) {
						ChangePlayerLane(racer, -1);
					} else if (!racer.player.GetCanDown()) {
						ChangePlayerLane(racer, 1);	
					} else if (tireUp) {
						ChangePlayerLane(racer, -1);
					} else if (tireDown) {
						ChangePlayerLane(racer, 1);
					} else {
						int moveLane = UnityEngine.Random.Range(0, 2);
						ChangePlayerLane(racer, moveLane);
					}
					if (racer.player.IsMine()){
						gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
					}
					AddHitObstacleCount (racer, desirable);
					break;
				//ブースト使用不可
				case 13:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					if (IsBoostBreak(racer)) {
						break;
					}
					// The sign types 13 to 18 are absorbed only by the SIGN barrier. The effect
					// lasts time[0] milliseconds, and effects[2] is handed to the player.
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.SIGN)) {
						racer.player.skillManager.HitGimmick();
					} else {
						racer.player.StartNoBoost(time[0] / 1000.0f, effects[2]);
						if (racer.player.IsMine()) {
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount(racer, desirable);
					}
					break;
				//スキル使用不可
				case 14:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					if (IsBoostBreak(racer)) {
						break;
					}
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.SIGN)) {
						racer.player.skillManager.HitGimmick();
					} else {
						racer.player.StartSkillImpossible(time[0] / 1000.0f, effects[2]);
						if (racer.player.IsMine()) {
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
					}
					break;
				//アイテム使用不可
				case 15:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					if (IsBoostBreak(racer)) {
						break;
					}
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.SIGN)) {
						racer.player.skillManager.HitGimmick();
					} else {
						racer.player.StartItemUnavailable(time[0] / 1000.0f, effects[2]);
						if (racer.player.IsMine()) {
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
					}
					break;
				//強制キャラチェンジ
				case 16:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					if (IsBoostBreak(racer)) {
						break;
					}
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.SIGN)) {
						racer.player.skillManager.HitGimmick();
					} else {
						racer.player.StartForcedChangeCharacter(time[0] / 1000.0f, 1.5f, effects[2]);
						if (racer.player.IsMine()) {
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
					}
					break;
				//レーン変更不可
				case 17:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					if (IsBoostBreak(racer)) {
						break;
					}
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.SIGN)) {
						racer.player.skillManager.HitGimmick();
					} else {
						racer.player.StartLaneChangeNotPossible(time[0] / 1000.0f, effects[2]);
						if (racer.player.IsMine()) {
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
					}
					break;
				//キャラ変不可
				case 18:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					if (IsBoostBreak(racer)) {
						break;
					}
					if (racer.player.skillManager.IsBarrierState(Skill.Barrier.Type.SIGN)) {
						racer.player.skillManager.HitGimmick();
					} else {
						racer.player.StartCharaChangeNotPossible(time[0] / 1000.0f, effects[2]);
						if (racer.player.IsMine()) {
							gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						}
						AddHitObstacleCount (racer, desirable);
					}
					break;
				//スキル待機時間減少
				case 19:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					// The beneficial types 19 and 20 ignore barriers and boost breaks.
					racer.SetSkillWaitTimeDecrease(param[0]);
					racer.player.StartSkillRecoveryEffect();
					AddHitObstacleCount (racer, desirable);
					break;
				//ブースト回復
				case 20:
					alive = false;
					 PlaySound(0, localPosition);
					SetHitEffect();
					racer.player.StartRecoverBoostEffect(param[0]);
					AddHitObstacleCount (racer, desirable);
					break;
				//スイッチ
				case 21:
				case 22:
					// The boss is searched for among all children of the root object. Without a
					// boss, no damage timer starts.
					boss = transform.root.GetComponentInChildren<Race.Boss>();
					PlaySound(0, racer.player.transform.localPosition);
					//スイッチエフェクトを疑似再生
					if (boss != null) {
						// The switch effect is moved onto the boss so it plays there.
						// OnAnimationComplete moves it back and hides it.
						effects[1].transform.parent = boss.transform;
						effects[1].transform.localPosition = new Vector3(0f, 0f, -0.4f);
						effects[1].SetActive(true);
						effectSkeletonAnimation = effects[1].GetComponent<SkeletonAnimation>();
						effectSkeletonAnimation.AnimationState.Complete += new Spine.AnimationState.TrackEntryDelegate(OnAnimationComplete);
						// Starts the countdown. Update deals param[0] damage to the boss time[0]
						// milliseconds later.
						startTime = Time.time;
						fromPlayer = racer.player;
					}
					alive = false;
					// No commentary is added once the boss is already destroyed.
					if (racer.player.IsMine() && !UserData.GetRaceData().isDestroyBoss) {
						gameController.AddCommentary(CommentaryMaster.Condition.HIT_SWITCH);
					}
					AddHitObstacleCount(racer, desirable);
					break;
				//ジャンプ台
				case 23:
					// A jump pad stays alive and fires only when the player can jump, but the hit
					// count is added either way.
					if (racer.player.IsEnabledJump()) {
						 PlaySound(0, localPosition);
						if (skeletonAnimation.enabled) {
							skeletonAnimation.AnimationState.ClearTracks();
							skeletonAnimation.AnimationState.SetAnimation(0, hitAnim, false);
						}
						racer.player.StartJump();
					}
					AddHitObstacleCount(racer, desirable);
					break;
				//タイヤバリアトリック
				case 27:
					 PlaySound(0, localPosition);
					if (skeletonAnimation.enabled) {
						// Boosting racers get hitBoostAnim (hit1) and others get hitAnim (hit3).
						// HitTireBarrier receives param[0].
						if (racer.isBoost || racer.isAfterJumpBoost) {
							skeletonAnimation.state.SetAnimation(0, hitBoostAnim, false);
						} else {
							skeletonAnimation.state.SetAnimation(0, hitAnim, false);
						}
					}
					racer.player.HitTireBarrier(tileNum, lane, param[0]);
					if (racer.player.IsMine()) {
						gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
					}
					IsBoostBreak(racer);
					break;
				//水たまり
				case 28:
					// A puddle acts only in rain, and only when the active racer's personality
					// types do not contain the value 9. The commentary here is not limited to the
					// local player.
					if (gameController.CheckWeather(WeatherData.Type.RAIN) && Array.IndexOf(racer.player.GetActiveRacerInfo().master.personality.type, 9) < 0) {
						PlaySound(0, localPosition);
						racer.player.StartSpin(time[0] / 1000.0f);
						gameController.AddCommentary(CommentaryMaster.Condition.HIT_TRAP);
						AddHitObstacleCount(racer, desirable);
					}
					break;
			}
			//死亡時
			if (!alive) {
				//画面内ならHitアニメーションを追加
				if (skeletonAnimation != null) {
					// On screen, the hit animation plays once. Off screen, the hit visual is
					// hidden instead, and ResetEffect turns the renderers back on at respawn.
					if (gameController.ContainsCamera(localPosition)) {
						skeletonAnimation.loop = false;
						skeletonAnimation.AnimationState.SetAnimation(0, isBreak ? hitBoostAnim : hitAnim, false);
					} else {
						skeletonAnimation.GetComponent<MeshRenderer>().enabled = false;
					}
				}
				// Stops any earlier Revival so only one respawn timer runs. Types whose
				// respawnTime is -1 stay dead.
				StopAllCoroutines();
				if (respawnTime > 0) {
					StartCoroutine (Revival (respawnTime));
				}
			}
		}
	}

	//リセットする
	public void Clear() {
		// A null array, meaning Init has not run yet, makes this a no-op.
		if (effects == null) {
			return;
		}
		for (int i = 0; i < effects.Length; i++) {
			if (effects[i] == null) {
				continue;
			}
			var skel = effects[i].GetComponent<SkeletonAnimation>();
			if (skel != null) {
				// Tracks are cleared before hiding, so a reused slot starts without its old
				// animation.
				skel.AnimationState.ClearTracks();
			}
			effects [i].gameObject.SetActive (false);
		}
	}

	//ブーストでブレイクできるかどうか
	private bool IsBoostBreak(Character racer) {
		// A break happens when the racer is boosting, is in the post-jump boost, or has a gimmick
		// barrier; the second argument to IsBarrierState is true only when no boost is active. The
		// tire barrier type never breaks.
		if ((racer.isBoost || racer.isAfterJumpBoost || racer.player.skillManager.IsBarrierState (Skill.Barrier.Type.GIMMICK, !racer.isBoost && !racer.isAfterJumpBoost)) && type != 27) {
				// Skill recovery is granted only for a real boost, not for a barrier break.
				if (racer.isBoost || racer.isAfterJumpBoost) {
					gameController.RecoverSkillBreakGimmick(racer, localPosition);
				}
				racer.player.skillManager.HitGimmick();
				racer.player.CheckLeaderSkillMonmentCondition(LeaderSkillMaster.Condition.BREAK_GIMMICK);
				if (racer.player.IsMine()) {
					gameController.AddCommentary(CommentaryMaster.Condition.BREAK_TRAP);
				}
				return true;
			}
		return false;
	}
	//レーン移動
	private void ChangePlayerLane(Character racer, int num)
	{
		 racer.player.ChangeLaneDirection(num);
	}
	//ギミックに引っかかった回数
	private void AddHitObstacleCount(Character racer, Gimmick.Desirable desirable) {
		// Only the local player's stats count, and only for gimmicks marked BAD. The desirable
		// parameter hides the field of the same name; callers pass the field.
		if (racer.player.IsMine()) {
			if (desirable == Gimmick.Desirable.BAD) {
				UserData.GetRaceData().stat.hitObstacleCount += 1;
			}
		}
	}

	//アニメーション終了
	private void OnAnimationComplete (Spine.TrackEntry trackEntry) {
		// Unsubscribing first keeps the handler from running again on later animations of the same
		// skeleton.
		effectSkeletonAnimation.AnimationState.Complete -= OnAnimationComplete;
		// Brings the switch effect back from the boss to this gimmick, ready for the next hit.
		effects[1].transform.parent = transform;
		effects[1].SetActive(false);
	}

	//アニメーション終了
	private void OnFadeInComplete (Spine.TrackEntry trackEntry) {
		effectSkeletonAnimation.AnimationState.Complete -= OnFadeInComplete;
		// Replaces the fade-in with the looping overlay. Setting startTime starts the duration
		// that Update measures.
		effectSkeletonAnimation.AnimationState.ClearTrack(0);
		effectSkeletonAnimation.AnimationState.SetAnimation(0, "Shadow_effect", true);
		startTime = Time.time;
	}
	//アニメーション終了
	private void OnFadeOutComplete (Spine.TrackEntry trackEntry) {
		effectSkeletonAnimation.AnimationState.Complete -= OnFadeOutComplete;
		effects[2].SetActive(false);
		// Clears the victim's overlay flag, so later darkness hits and speed boards see no active
		// overlay. Restores the time scale after a forced fast fade.
		fromPlayer.isOctopus = false;
		isFadeOutOctpus = false;
		effectSkeletonAnimation.AnimationState.TimeScale = 1f;
	}

	/// <summary>
	/// 死亡エフェクトセット
	/// </summary>
	private void SetHitEffect()
	{
		// Swaps idle slot 0 for hit slot 1 and retargets skeletonAnimation, so the end of Enter
		// plays the hit on slot 1. Both slots must be set.
		effects[0].SetActive(false);
		effects[1].SetActive(true);
		skeletonAnimation = effects[1].GetComponent<SkeletonAnimation>();
	}

	/// <summary>
	/// エフェクトリセット.
	/// </summary>
	private void ResetEffect()
	{
		// Undoes SetHitEffect and the off-screen renderer hide, then rewinds the current track of
		// both slots to the start. Both slots need track 0 playing, because GetCurrent(0) is used
		// without a check.
		skeletonAnimation = effects[0].GetComponent<SkeletonAnimation>();
		effects[1].SetActive(false);
		effects[0].SetActive(true);
		effects[0].GetComponent<MeshRenderer>().enabled = true;
		effects[1].GetComponent<MeshRenderer>().enabled = true;
		effects[0].GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0).TrackTime = 0;
		effects[1].GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0).TrackTime = 0;
	}

	/// <summary>
	/// Works like SetHitEffect, but shows the slot the caller picks: 2 for the spider web, 3 for
	/// darkness.
	/// </summary>
	private void SetHitBoostEffect(int breakId) {
		effects[0].SetActive(false);
		effects[breakId].SetActive(true);
		skeletonAnimation = effects[breakId].GetComponent<SkeletonAnimation>();
	}

	/// <summary>
	/// 音を鳴らすか確認
	/// </summary>
	private void PlaySound(int track, Vector3 localPosition) {
		// カメラに映っていれば音を鳴らす
		if (gameController.ContainsCamera (localPosition)) {
			// track indexes soundIds. Enter uses 0 for the usual hit and 1 or 2 for the alternate
			// outcomes.
			SoundPlayer.PlaySe (soundIds[track]);
		}
	}

	/// <summary>
	/// ヒヨコ召喚ギミック
	/// </summary>
	private void HiyokoEffect(int id, Character racer, int boxId){
		// Random.Range(0, 100) gives an integer from 0 to 99. It is passed along with the player's
		// rank and the box id.
		racer.player.OpenHiyokoBox(racer.player.rank, UnityEngine.Random.Range(0, 100), boxId);
	}

	private void Update() {
		// Only the spider web, darkness and switch types do per-frame work.
		switch (type) {
			//クモの巣
			case 8:
				// The web's looping sound plays while its idle visual is active and on camera. It
				// is stopped and released as soon as either condition fails.
				if (effects != null && effects[0] != null && effects[0].gameObject.activeSelf && gameController.ContainsCamera(localPosition)) {
					if (spiderNestSource == null) {
						spiderNestSource = Game.Sound.SoundPlayer.PlaySe(soundIds[0], true);
					}
				} else if (spiderNestSource != null) {
					spiderNestSource.Stop();
					spiderNestSource = null;
				}
				break;
			//暗闇
			case 11:
				// Speed factor for a forced fade-out, read from settings every frame.
				var time = SettingMaster.Get<float>("FORCED_LANESHADOW_SPEED");
				// If a forced release arrives while a normal fade is running, the fade speeds up
				// and the flag is cleared.
				if (isFadeOutOctpus && fromPlayer.isForcedReleaseOctopus) {
					effectSkeletonAnimation.AnimationState.TimeScale = time;
					fromPlayer.isForcedReleaseOctopus = false;
				}
				// The fade-out starts time[0] milliseconds after the fade-in finished, or at once
				// on a forced release. For time[0] = 5000, the overlay loops for 5 seconds.
				// Setting startTime to 0 stops this from firing again.
				if (startTime > 0 && (fromPlayer.isForcedReleaseOctopus || (Time.time - startTime >= this.time[0] / 1000f ))) {
					isFadeOutOctpus = true;
					effectSkeletonAnimation.AnimationState.Complete += new Spine.AnimationState.TrackEntryDelegate(OnFadeOutComplete);
					effectSkeletonAnimation.AnimationState.TimeScale = fromPlayer.isForcedReleaseOctopus ? time: 1;
					effectSkeletonAnimation.AnimationState.ClearTrack(0);
					effectSkeletonAnimation.AnimationState.SetAnimation(0, "Shadow_effect_fade_out", false);
					fromPlayer.isForcedReleaseOctopus = false;
					startTime = 0;
				}
				break;
			//スイッチ
			case 21:
			case 22:
				// Fires once, time[0] milliseconds after the switch was hit, and only if a boss
				// was found.
				if (startTime > 0 && (Time.time - startTime >= this.time[0] / 1000f)) {
					// The impact effect takes the switch effect's world position, is moved 0.1
					// lower in z, and is then parented to it.
					effects[2].transform.position = effects[1].transform.position;
					var position = effects[2].transform.localPosition;
					position.z -= 0.1f;
					effects[2].transform.localPosition = position;
					effects[2].transform.SetParent (effects[1].transform);
					effects[2].SetActive(true);
					// While the timer runs, the switch effect's parent is the boss, so the camera
					// check for the sound uses the boss position.
					PlaySound (1, effects [1].transform.parent.transform.localPosition);
					gameController.bossManager.AddDamage (fromPlayer,(int)param[0]);
					startTime = 0;
				}
				break;
		}
	}

	/// <summary>
	/// 蘇生
	/// </summary>
	private IEnumerator Revival(float seconds){
		// Waits for the respawn delay set in Init.
		yield return new WaitForSeconds(seconds);

		switch (type) {
			case 19:
			case 20:
			case 25:
			case 26:
			case 2:
			case 7:
				// These types return to slot 0. Slot 2 may have been parented to a player by
				// EnterStaminaRecoveryBox, so it is moved back under the gimmick manager, hidden
				// and placed at its origin.
				ResetEffect();
			if (effects[2] != null) {
				effects[2].transform.SetParent(gameController.gimmickManager.transform);
				effects[2].SetActive (false);
				Utility.SetLocalPosition(effects[2].transform, 0, 0, 0);
			}
				break;
			//ヒヨコボックス
			case 24:
				// The chick box uses slot 0, whose renderer may have been hidden off screen and
				// whose loop was turned off at death.
				skeletonAnimation.GetComponent<MeshRenderer>().enabled = true;
				skeletonAnimation.loop = true;
				break;
			default:
				break;
		}
		// Runs for every type after the wait, so skeletonAnimation must be set. Once alive is
		// true, the gimmick can be triggered again.
		skeletonAnimation.state.SetAnimation(0, idleAnim, true);
		alive = true;
	}

	/// <summary> スタミナ回復ボックス突入 </summary>
	public void EnterStaminaRecoveryBox(Character racer) {
		// Adds param[0] to stamina, the opposite of the drain in Enter's type 7. The heal effect
		// in slot 2 plays once, attached to the player at its origin.
		racer.FluctuationStamina(param[0], true);
		if (effects[2] != null) {
			effects[2].SetActive(true);
			effects[2].GetComponent<SkeletonAnimation>().AnimationState.ClearTrack(0);
			effects[2].GetComponent<SkeletonAnimation>().AnimationState.SetAnimation(0, "Heel_effect", false);
			effects[2].transform.SetParent(racer.player.transform);
			Utility.SetLocalPosition(effects[2].transform, 0, 0, 0);
		}
		AddHitObstacleCount (racer, desirable);
	}
}
