/*
 * Holds one player's skill state in a race and runs its skills. Each skill RPC creates a per-skill
 * helper object, starts its Play coroutine on this component and records the handle so ChangeChara
 * can stop it. Init must run before SkillUpdate does anything; SkillUpdate then expires timed stat
 * gains, the sand storm and the speed-down rate each tick. SetSkillEffect applies numbered effect
 * types to target players by writing into their own SkillManager fields. GetSkillTargets turns
 * target categories into a deduplicated player list, and IsBarrierState gates most harmful
 * effects.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Skill;

/*
 * スキル管理クラス
 */
public class SkillManager : MonoBehaviour {

	/** view ID */
	[System.NonSerialized]
	public PhotonView view;

	/** レースコントローラー */
	RaceController controller;

	/** 自分が使用するプレイヤー */
	Player player;

	/** バリア状態 */
	[System.NonSerialized]
	public Skill.Barrier barrier;

	//死角の範囲
	public const float screenRangeFront = 18.0f;
	/// <summary>
	/// Horizontal window used by UpdateSandSmoke: a target counts as covered when it is less than
	/// screenRangeFront ahead and less than screenRangeBack behind on x. Example: caster at x=100,
	/// target at 115 gives 15 &lt; 18 and -15 &lt; 10, so it is inside; a target at 89 gives 11
	/// behind, not under 10, so it is outside.
	/// </summary>
	public const float screenRangeBack = 10.0f;

    /// <summary>
    /// False until Init has set controller, player and barrier; SkillUpdate returns at once while
    /// it is false, so no timer reads a null player.
    /// </summary>
    private bool isLoad;

    /// <summary>
    /// A sand storm is active only while this is above zero; the value is copied into each covered
    /// victim's sandSmokeDownSpeedDic under this caster's id.
    /// </summary>
    [System.NonSerialized]
    public float sandSmokeParam;
    /// <summary>
    /// Written by other players' managers, keyed by the caster's player id, so one storm per caster
    /// counts at most once; the SPEED_DOWN balloon stays up while the dictionary is non-empty.
    /// </summary>
    [System.NonSerialized]
    public Dictionary<int,float> sandSmokeDownSpeedDic = new Dictionary<int,float>();
    /// <summary>
    /// Ids of targets that were in the SKILL barrier state when the current storm reached them;
    /// they are skipped for the rest of that storm and the list is cleared only when a new type 9
    /// storm starts.
    /// </summary>
    List<int> preventedSandSmokePlayerIdList = new List<int>();
    /// <summary>
    /// Reset to 1 by UpdateSpeedDown once the elapsed time passes downSpeedLimitTime.
    /// </summary>
    [System.NonSerialized]
    public float downSpeedRate = 1;
    private float sandSmokeLimit;
    /// <summary>
    /// Start and limit times compared against Time.time. In the shown code they are set only to 0,
    /// and while both are 0 the expiry checks pass for any positive Time.time.
    /// </summary>
    private float sandSmokeStartTime;
    private float downSpeedStartTime;
    private float downSpeedLimitTime;
    /// <summary>
    /// Set by the Devil RPC and cleared through the callback that UpdateDevilState passes in;
    /// DeleateEffect resets its limit time.
    /// </summary>
    private HiyokoDevilPlayer devil;

    [System.NonSerialized]
    public Effect numbEffect;

    [System.NonSerialized]
    public Effect heartEffect;

    /// <summary>
    /// ChangeChara looks up a StateEffect on this effect and deletes it, so the effect object needs
    /// that component for the reset to remove it.
    /// </summary>
    [System.NonSerialized]
    public Effect windEffect;

    /** スキル使用中エフェクト削除リスト */
    List<Coroutine> changedDeleteEffects = new List<Coroutine>();

    /// <summary>
    /// Only one snipe is kept: Snipe deletes the previous one before storing a new one, and
    /// UpdateSnipe drops the reference when its callback fires.
    /// </summary>
    private SnipePlayer snipe;
    /// <summary>
    /// Kept so ChangeChara can delete a running beam; the reference is replaced by each Beam RPC.
    /// </summary>
    private BeamPlayer beam;

    [System.NonSerialized]
    public Effect charmEffect;

    [System.NonSerialized]
    public Effect statusEffect;

    /// <summary>
    /// Ticked by UpdateFrog and dropped when FrogPlayer.UpdateFrog invokes the callback.
    /// </summary>
    private FrogPlayer frogPlayer;

    /// <summary>
    /// Caps type 5 and type 6 gains at one active grant per target; UpdateStatusUp's expiry sets
    /// the counts back to 0 and a new grant becomes possible.
    /// </summary>
    const int GAIN_COUNT_MAX = 1;

    /// <summary>
    /// Absolute speed added by a type 6 gain. Example: speedMax 20 with param0 150 adds 20 *
    /// (150/100 - 1) = 10.
    /// </summary>
    [System.NonSerialized]
    public float gainMaxSpeed;

    /// <summary>
    /// Accel bonus added by a type 5 gain as param0 - 1, so param0 1.2 gives 0.2; type 5 treats
    /// param0 as a ratio while type 6 treats it as a percent.
    /// </summary>
    [System.NonSerialized]
    public float gainAccel;

    /// <summary>
    /// Looping aura shared by the max speed gain, the accel gain and skillGainSpeedRate.
    /// UpdateStatusUp creates it and toggles its visibility; UpdateSpeedUp and ChangeChara delete
    /// it.
    /// </summary>
    Effect speedUpEffect;

    int maxSpeedGainCount;

    /// <summary>
    /// Shared by the max speed and accel gains: a later grant of either type overwrites start and
    /// limit for both. Example: a speed gain at t=0 with limit 10, then an accel gain at t=5 with
    /// limit 3, clears both gains once t passes 8.
    /// </summary>
    float statusGainLimitTime;

    float statusGainStartTime;

    int accelGainCount;

    /// <summary>
    /// Effect id for the aura, taken from the latest type 5 or 6 grant; it is read only when
    /// UpdateStatusUp creates speedUpEffect, so a later grant does not change an aura that is
    /// already showing.
    /// </summary>
    int statusGainAnimId;

    [System.NonSerialized]
    public float skillGainSpeedAccel;

    private float skillGainSpeedTime;

    /// <summary>
    /// Any value other than 1 makes UpdateStatusUp create the aura; UpdateSpeedUp puts it back to 1
    /// when skillGainSpeedLimit has elapsed since skillGainSpeedTime.
    /// </summary>
    [System.NonSerialized]
    public float skillGainSpeedRate = 1f;

    private float skillGainSpeedLimit;

    /// <summary>
    /// Ticked by UpdateTori3D and told about gimmick hits through HitGimmick.
    /// </summary>
    private OldBarrierPlayer tori3D;

    [System.NonSerialized]
    public bool isEnterConfine;
	[System.NonSerialized]
	public int ConfineLane;

	/// <summary>
	/// Set by the Berserker RPC, cleared by its update callback; ChangeChara and
	/// ResetBerserkerState reset its limit time.
	/// </summary>
	private BerserkerPlayer berserker;

	/// <summary>
	/// AI制御に戻った時の各種初期化処理
	/// </summary>
	public void Init(RaceController controller, Player player)
	{
		// Stops every coroutine on this component first, so skill coroutines from the previous
		// controller stop before the references change.
		StopEffectCoroutines();
		this.view = GetComponent<PhotonView>();
		this.controller = controller;
		this.player = player;
		// AddComponent attaches a new Barrier on each Init call, and this field then points at the
		// newest one; Barrier.Init needs controller and player, which are set just above.
		this.barrier = gameObject.AddComponent<Skill.Barrier>();
		this.barrier.Init(controller, player);
		// Zeroing the limit makes UpdateStatusUp clear any leftover accel gain on its next tick,
		// because Time.time minus the start time exceeds 0 once time has moved on; only the max
		// speed fields are zeroed directly.
		statusGainLimitTime = 0;
		this.maxSpeedGainCount = 0;
		this.gainMaxSpeed = 0;
		// Set last so SkillUpdate sees a fully set-up manager.
		isLoad = true;
	}

    // エフェクトのコルーチンを停止
    public void StopEffectCoroutines()
    {
        // StopAllCoroutines covers the skill Play coroutines, actionDelay and the one-frame effect
        // hides alike; the handles already stored in changedDeleteEffects stay in the list.
        StopAllCoroutines();
    }

    /// <summary>
    /// Not a Unity message, so Unity does not call it by name; it does nothing until Init has run.
    /// UpdateStatusUp runs before UpdateSpeedUp so that counts cleared in this tick are already 0
    /// when UpdateSpeedUp decides whether to delete the shared aura.
    /// </summary>
    public void SkillUpdate()
    {
        if (!isLoad)
        {
            return;
        }

        UpdateStatusUp();

        UpdateSpeedUp();

        UpdateSandSmoke();

        UpdateSpeedDown();

        UpdateSnipe();

        UpdateTori3D();

        UpdateFrog();

        UpdateDevilState();
        UpdateBerserkerState();
    }


    /**
     * キャラ変更に伴うスキルリセット
     */
    public void ChangeChara()
    {
        // Stops only the coroutines recorded by the skill RPCs and empties the list, so a skill
        // started by the previous character does not go on acting after the change.
        foreach (Coroutine c in changedDeleteEffects)
        {
            StopCoroutine(c);
        }
        changedDeleteEffects.Clear();
        RemoveBarrier();

        // Timed gains are cleared here; statusGainLimitTime is left alone, and with the start time
        // at 0 any later grant sets both again.
        maxSpeedGainCount = 0;
        gainMaxSpeed = 0;
        statusGainStartTime = 0;
        accelGainCount = 0;
        gainAccel = 0;
        // A zero limit makes UpdateSpeedUp put skillGainSpeedRate back to 1 on the next tick; the
        // zero downSpeedLimitTime does the same for downSpeedRate.
        skillGainSpeedLimit = 0;
        downSpeedLimitTime = 0;

        // Removes this caster's storm entries from every other player, so a character change also
        // lifts the slowdown this player caused.
        ResetSandSmoke();

        if (beam != null)
        {
            beam.Delete();
        }

        if (speedUpEffect != null)
        {
            // The aura goes through the effect manager and the reference is nulled, so
            // UpdateStatusUp can build a fresh one if a gain is still active.
            controller.effectManager.DeleteEffect(speedUpEffect.gameObject);
            speedUpEffect = null;
        }

        if (windEffect != null)
        {
            StateEffect state = windEffect.GetComponent<StateEffect>();
            if (state != null)
            {
                state.Delete();
            }
        }

		// Same step as ResetBerserkerState.
		if (berserker != null)
		{
			berserker.BerserkerLimitTimeReset();
		}
    }

    /// <summary>
    /// Applies effect type to each target in turn; most harmful types skip a target whose
    /// IsBarrierState(SKILL) is true, and that check can also play the barrier hit animation. Here
    /// player is the caster and the target's own SkillManager holds the gain state. The se sound
    /// plays for every target even when blocked or when type has no branch.
    /// </summary>
    public void SetSkillEffect(List<Player> targetList,int type,float param0,float param1,float param2,float skillLevel, float levelupGain,
                                int effectId = 0,
                                string se = "")
    {
        // Level correction applies to param0 only and comes before any type-specific handling.
        // Example: param0 10, skillLevel 3, levelupGain 2 gives 10 + 2 * 2 = 14. The -1 tests for
        // types 11 and 14 therefore match only when the corrected value is -1, such as at level 1.
        param0 = param0 + ((skillLevel-1) * levelupGain);//レベル補正
        foreach (var target in targetList)
        {
            if (type == 1)//スタン付与
            {
                // Spin count statistics grow only on the client that owns the caster; the note
                // animation plays on the caster's balloon only when the target belongs to someone
                // else.
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    if (player.IsMine()) {
                        //スピンアウト回数
                        UserData.GetRaceData().stat.spinCount += 1;
                    }
                    if(!target.IsMine()){
                        player.StatusBalloon.PlayNoteAnimation();
					}
                    //スタン付与
                    target.StartSpin(param0);
                }
            }
            else if (type == 6)//スピードアップ倍率付与
            {
                // A second type 6 grant is ignored while the first is active. The balloon
                // predicate keeps SPEED_UP shown until the count drops back to 0 in
                // UpdateStatusUp.
                if (target.skillManager.maxSpeedGainCount < GAIN_COUNT_MAX) {
                    target.skillManager.gainMaxSpeed += target.GetActiveRacerInfo().speedMax * (param0 / 100 - 1);
                    target.skillManager.maxSpeedGainCount++;
                    target.skillManager.statusGainLimitTime = param1;
                    target.skillManager.statusGainStartTime = Time.time;
                    target.skillManager.statusGainAnimId = effectId;

                    target.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_UP, delegate { return target.skillManager.maxSpeedGainCount > 0; });
                    if (target.IsMine()) {
                        controller.AddCommentary( CommentaryMaster.Condition.SPEED_UP );
                    }
                }
            }
            else if (type == 5)//加速力アップ倍率付与
            {
                // GAIN_COUNT_MAX is 1, so a second accel gain on the same target is ignored
                // while the first one is active. It is not stacked.
                if (target.skillManager.accelGainCount < GAIN_COUNT_MAX) {
                    // No balloon or commentary is added for type 5; the aura from UpdateStatusUp
                    // is the only visible sign.
                    target.skillManager.gainAccel += param0 - 1;
                    target.skillManager.accelGainCount++;
                    target.skillManager.statusGainLimitTime = param1;
                    target.skillManager.statusGainStartTime = Time.time;
                    target.skillManager.statusGainAnimId = effectId;
                }
            }
            else if (type == 4)//スピードアップ付与
            {
                // Uses the caster's speedMax, not the target's, scaled by param0/100, with param1
                // passed first; the balloon then stays while any entry in the target's list is not
                // NONE and has isSpeedUp true.
                target.GetActiveRacer().otherSpeedInfo.Add( new GimmickSpeedInfo(param1,player.GetActiveRacerInfo().speedMax * (param0 / 100), player.GetActiveRacerInfo().speedMax ,true));

                target.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_UP, delegate{ return target.GetActiveRacer().otherSpeedInfo.Exists(s => s.state != GimmickSpeedInfo.State.NONE && s.isSpeedUp == true); });

                if (target.IsMine()) {
                    controller.AddCommentary(CommentaryMaster.Condition.SPEED_UP);
                }
			}
            else if (type == 3)//スタミナ操作
            {
                // No barrier check, so a negative param0 lowers stamina even on a shielded target.
                target.GetActiveRacer().FluctuationStamina(param0);
            } 
            else if (type == 8)//バリア解除
            {
                // IsBarrierState(SKILL) is true for both SKILL and NEW_BARRIER states, so only
                // other barrier kinds are removed by this type.
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
				    target.skillManager.RemoveBarrier ();
                }
            }
            else if (type == 10)//速度ダウン付与
            {
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    // The factor is (100 - param0)/100, so param0 30 keeps 0.7, built from the
                    // target's own speedMax; unlike type 4 no duration comes from the caster.
                    target.GetActiveRacer().otherSpeedInfo.Add(new GimmickSpeedInfo(param1, (100-param0)/100, target.GetActiveRacerInfo().speedMax,false));
                    target.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_DOWN, delegate { return target.GetActiveRacer().otherSpeedInfo.Exists(s => s.state != GimmickSpeedInfo.State.NONE && s.isSpeedUp == false); });

					if(!target.IsMine()){
                        player.StatusBalloon.PlayNoteAnimation();
					}
				}
            }
            else if (type == 11)//スタミナ減少付与
            {
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    //無限スタミナの場合
                    if (param0 == -1)
                    {
                        // A -1 drain turns into float.MaxValue and is negated below, so the whole
                        // stamina is taken. param0 is overwritten for the rest of the loop, so
                        // later targets also get the full drain.
                        param0 = float.MaxValue;
                    }
                    target.GetActiveRacer().FluctuationStamina(-param0);
                    if (!target.IsMine())
                    {
                        player.StatusBalloon.PlayNoteAnimation();
                    }
                }
            }
            else if (type == 12)//ブーストゲージ回復
            {
                target.StartRecoverBoostEffect(param0 );
            }
            else if (type == 14)//速度固定
            {
                //データ渡しがintなので、補正
                if (param0 == -1) {
                    param0 = 0;
                }
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    // The balloon kind depends on whether the fixed speed is above or below the
                    // current speed; a null predicate is passed here.
                    if (target.speed < param0) {
                        target.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_UP, null);
                    } else {
                        target.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_DOWN, null);
                    }
                    target.speed = param0;
                    if (!target.IsMine()) {
                        player.StatusBalloon.PlayNoteAnimation();
					}
				}
            }
            else if(type == 16)//オーラ戻し
            {
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    //これをキックするとスピードが通常時に戻ります
                    //ハイテンションモードを解除して、３分の１を回復
                    target.StartBoostDecreaseEffect(param0);

                    if (!target.IsMine()) {
                        player.StatusBalloon.PlayNoteAnimation();
                    }
				}
            }
            else if (type == 17)//レーンチェンジ不能
            {
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    target.StartLaneChangeNotPossible(param0 );
                    if (!target.IsMine()) {
                        player.StatusBalloon.PlayNoteAnimation();
                    }
                }
            }
            else if (type == 18)//キャラチェンジ不能
            {
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    target.StartCharaChangeNotPossible(param0 );
                    if (!target.IsMine()) {
                        player.StatusBalloon.PlayNoteAnimation();
                    }
                }
            }
            else if (type == 19)//ブースト不能
            {
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    target.StartNoBoost(param0 );
                    if (!target.IsMine()) {
                        player.StatusBalloon.PlayNoteAnimation();
                    }
                }
            }
            else if (type == 20)//大ジャンプ
            {
                target.StartJumpAndBoost(param0);
            }
            else if (type == 21)//角”ー切りオーラ
            {
                if (!target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL)) {
                    if (player.IsMine()) {
                        UserData.GetRaceData().stat.spinCount += 1;
                    }
                    if (!target.IsMine()) {
                        player.StatusBalloon.PlayNoteAnimation();
                    }
                    //スタン付与
                    target.StartSpin(param0);
                    // Unlike type 1, this spin also strips the target's barrier.
                    target.skillManager.RemoveBarrier();
                } 
            }
            else if (type == 23)//ジャンプ後ダッシュ
            {
                target.GetActiveRacer().AfterJumpDash(param0);
            }
            else if (type == 24)//スタミナ全体化
            {
                // Applies to every racer the target holds, not only the active one; type 26 does
                // the same.
                target.racerList.ForEach(r =>
                {
                    r.FluctuationStamina(param0);
                });
            }
            else if (type == 25)//状態異常無効
            {
                target.ResetStatus();
            }else if (type == 2){
                //レーンを暗黒にする
                target.SetLaneShadow(effectId, param0 , (int)param1 , param2,se);
            }
            else if (type == 26) //スタミナ止める
            {
                target.racerList.ForEach(r =>
                {
                    r.StaminaStop(param0);
                });
                target.StartStaminaStopEffect(param0);
            }

            target.PlaySeVisible(se);
        }

        // The sand storm is the caster's own state, set once after the loop; targetList is not
        // read. Clearing the blocked list lets players who blocked the previous storm be covered
        // again.
        if (type == 9)//砂嵐
        {
            this.sandSmokeStartTime = Time.time;
            this.sandSmokeLimit = param1;
            this.sandSmokeParam = param0;
            this.preventedSandSmokePlayerIdList.Clear();
        }
    }

    /// <summary>
    /// Coroutine version: the effect is requested at once and its reference is discarded; plusAct
    /// runs after waitTime whether or not the effect has ended. If no effect is created, endAct is
    /// not called here, unlike PlayAnimation.
    /// </summary>
    public IEnumerator PlayAnimationWithWait(Transform targetTransform, int effectId, bool isLoop, bool isFront, bool isClear,float waitTime,System.Action plusAct = null,System.Action endAct = null)
    {
        controller.effectManager.GetEffect(effectId, targetTransform, 0,
                                           isLoop, isFront, isClear, endAct);

        yield return new WaitForSeconds(waitTime);
        if (plusAct != null)
        {
            plusAct();
        }
    }

    /**
     * エフェクトを再生
     */
    public Effect PlayAnimation(Transform targetTransform, int animId, bool isLoop, bool isFront, bool isClear, System.Action endAct = null, int clipId = 0, bool setParent = true, Vector3? forcedPos = null,bool isPudding = false,string clipName = "")
    {
        Effect effect = controller.effectManager.GetEffect(animId, targetTransform, clipId,
                                           isLoop, isFront, isClear, endAct, setParent, forcedPos,isPudding, clipName);
        // When the effect manager gives no effect, endAct runs at once so chained callbacks still
        // move on; in that case the caller's assignment of the return value happens after the
        // callback has run.
        if (effect == null)
        {
            if (endAct != null)
            {
                endAct();
            }
        }

        return effect;
    }

    private void ViewAura(Transform tran, int effectId, int animId_1, int animId_2, int animId_3)
    {
        // Three-stage chain: each stage's end callback starts the next clip and hides the previous
        // stage one frame later. The array is captured by the closures; when a stage yields no
        // effect its slot stays null and the null checks skip the hide.
        Effect[] auraEffect = new Effect[3];
        auraEffect[0] = PlayAnimation(tran, effectId, false, true, false, delegate () {
            auraEffect[1] = PlayAnimation(tran, effectId, false, true, false, delegate () {
                auraEffect[2] = PlayAnimation(tran, effectId, false, true, true, null, animId_3);
                if (auraEffect[1] != null) StartCoroutine(deleteEffectOneFrame(auraEffect[1].gameObject));
            }, animId_2);
            if (auraEffect[0] != null) StartCoroutine(deleteEffectOneFrame(auraEffect[0].gameObject));
        }, animId_1);
    }

    /// <summary>
    /// エフェクトの削除１フレーム待ち
    /// </summary>
    public IEnumerator deleteEffectOneFrame(GameObject obj)
    {
        // Waits one frame so the next stage, started just before, is already showing when this one
        // is deactivated; the object is only disabled, not destroyed, and a destroyed object fails
        // the null check.
        yield return null;
        if (obj != null)
        {
            obj.SetActive(false);
        }
    }

    public IEnumerator actionDelay(System.Action act,float waitTime)
    {
        // Runs act after waitTime; since it runs on this component, StopAllCoroutines or Init
        // cancels a pending act.
        yield return new WaitForSeconds(waitTime);
        act();
    }

	public void OnHitSkill(Player from, List<Player> targets, int type)
	{
		// An empty target list adds no commentary.
		if (targets.Count == 0)
		{
			return;
		}
		controller.AddHitSkillCommentary(from, targets, type); 
	}

	public void OnHitSkill(Player from, Player target, int type)
	{
		// A null target adds no commentary; otherwise it is wrapped in a one-element list for the
		// same controller call.
		if (target == null)
		{
			return;
		}
        controller.AddHitSkillCommentary(from, new List<Player> { target }, type); 
	}

    /**
     * ターゲットに使うスキルを取得
     */
    public List<Player> GetSkillTargets(List<int> targetChara,List<int> skillTypes,int animationType)
    {
        /**選ばれたスキルプレイヤーグループ*/
        HashSet<Player> allSkillTargets = new HashSet<Player>();

		// teamPlayer can be null outside team play; comparisons with null never match a real
		// player, so the teammate checks then have no effect.
		var teamPlayer = controller.GetTeamPlayer(player);

        // Each entry adds to a HashSet, so a player chosen by several categories appears once.
        foreach (int target in targetChara)
        {
            if (target == (int)SkillMaster.Target.ONE)//一位
            {
				Player selectPlayer = controller.GetPlayerInfoOnRank(1);
                var isGoodSkill = IsGoodSkill(skillTypes);
                // For shoot-follow animations the leader is dropped when it is the caster or the
                // teammate, whatever the skill type.
                if ((IsShootFollowSkill(animationType) && selectPlayer == player) ||
					(IsShootFollowSkill(animationType) && selectPlayer == teamPlayer))
				{
					selectPlayer = null;
                }
                else if (!isGoodSkill)
                {
                    // Harmful skills move past the caster or teammate: rank 2, then rank 3.
                    // Example: caster rank 1 with teammate rank 2 ends on rank 3. Helpful skills
                    // keep rank 1 even when it is the caster.
                    if ((selectPlayer == player && controller.GetPlayers().Count >= 2)
                        || selectPlayer == teamPlayer)
                    {
                        //自分が一位で2Pプレイの時は2位隣のプレイヤーが選ばれます
                        //必殺技を放つのが4位だったら、2位のプレイヤーが被弾
                        selectPlayer = controller.GetPlayerInfoOnRank(2);
                        if ((selectPlayer == player && controller.GetPlayers().Count >= 2)
                            || selectPlayer == teamPlayer)
                        {
                            selectPlayer = controller.GetPlayerInfoOnRank(3);
                        }
                    }
                    //自分、もしくは相棒が一位の時は、NewShootFollow専用
                    if (selectPlayer == player || selectPlayer == teamPlayer)
                    {
                        // Still the caster or teammate after the fallback, such as in a two-player
                        // race, so nobody is chosen.
                        selectPlayer = null;
                    }
                }

                if(selectPlayer != null)
                {
                    allSkillTargets.UnionWith(new List<Player>(){selectPlayer});
                }
            }
            else if (target == (int)SkillMaster.Target.AHEAD_FIRST)//前方先頭
            {
                // The ahead and behind categories hand the caster's rank to the controller and add
                // whatever it returns.
                allSkillTargets.UnionWith(controller.GetAheadPlayers(player.rank));
            }
            else if (target == (int)SkillMaster.Target.OTHER_ALL)//自分以外全員
            {
                allSkillTargets.UnionWith(controller.GetOtherPlayersAll(player.id));
            }
            else if (target == (int)SkillMaster.Target.MY_SELF)//自分自身
            {
                allSkillTargets.UnionWith(new List<Player>(){player});
            }
            else if (target == (int)SkillMaster.Target.AHEAD_ONE)//前方一人
            {
                // Rank 1 has no one ahead, so nothing is added.
                if (player.rank != 1)
                {
					Player selectPlayer = controller.GetPlayerInfoOnRank(player.rank - 1);
                    // When the player just ahead is the teammate, the choice moves one further
                    // ahead. Example: caster rank 4, teammate rank 3 gives rank 2; caster rank 2,
                    // teammate rank 1 gives nobody.
                    if (selectPlayer == teamPlayer)
                    {
                        if (teamPlayer.rank != 1)
                        {
                            selectPlayer = controller.GetPlayerInfoOnRank(player.rank - 2);
							allSkillTargets.UnionWith(new List<Player>(){selectPlayer});
                        }
                        else
                        {
                            selectPlayer = null;
                        }
                    }
                    else
                    {
                        selectPlayer = controller.GetPlayerInfoOnRank(player.rank - 1);
                    }

					if (selectPlayer != null)
                    {
						allSkillTargets.UnionWith(new List<Player>(){selectPlayer});
                    }
				}
            }
            else if (target == (int)SkillMaster.Target.BEHIND_ONE)//後方一人
            {
				int playerNum = controller.GetPlayers().Count;
                // Mirror of the ahead case: the last-ranked caster adds nobody, and a teammate
                // directly behind moves the choice one rank further back unless the teammate is
                // last.
                if (player.rank != playerNum)
                {
					Player selectPlayer = null;
					selectPlayer = controller.GetPlayerInfoOnRank(player.rank + 1);
					if (selectPlayer == teamPlayer)
					{
						if (teamPlayer.rank != playerNum)
						{
							selectPlayer = controller.GetPlayerInfoOnRank(player.rank + 2);
						}
						else
						{
							selectPlayer = null;
						}
					}

					if (selectPlayer != null)
					{
						allSkillTargets.UnionWith(new List<Player>(){selectPlayer});
					}
				}
            }
            else if (target == (int)SkillMaster.Target.NEW_AHEAD_FIRST)//コンビ以前
            {
                // The caster is always added; in arena races the teammate is added too. For a
                // skill that is not helpful the final filter removes the teammate again.
                if (UserData.GetRaceData().IsArena())
                {
                    allSkillTargets.UnionWith(new List<Player>(){teamPlayer});
                }
                allSkillTargets.UnionWith(new List<Player>(){player});
            }
            else if (target == (int)SkillMaster.Target.BEHIND_FIRST)//後方先頭
            {
                allSkillTargets.UnionWith(controller.GetBehindPlayers(player.rank));
            }
            else if (target == (int)SkillMaster.Target.LAST)//最下位
            {
                // The player count is the rank of the last place.
                Player selectPlayer = controller.GetPlayerInfoOnRank(controller.GetPlayers().Count());
                var isGoodSkill = IsGoodSkill(skillTypes);
                if (IsShootFollowSkill(animationType) && selectPlayer == player)
                {
                    selectPlayer = null;
                }
                else if(!isGoodSkill)
                {
                    // For harmful skills a last-place caster or teammate moves the choice up one
                    // rank. Example: 4 players, teammate rank 4, caster rank 3: rank 3 is the
                    // caster, so the check below gives nobody.
                    if(( selectPlayer == player && controller.GetPlayers().Count >= 2)
                       || selectPlayer == teamPlayer)
                    {
                        //自分がラスト２Pプレイの時は自分一個下にしたい
                        //または相棒がビリの時も一個下
                        selectPlayer = controller.GetPlayerInfoOnRank(controller.GetPlayers().Count() - 1);
                    }

                    //まだ自分か相棒がビリのままだったらnull
                    if(selectPlayer == player || selectPlayer == teamPlayer)
                    {
                        selectPlayer = null;
                    }
                }

                if (selectPlayer != null)
                {
                    allSkillTargets.UnionWith(new List<Player>(){selectPlayer});
                }
            }
			else if (target == (int)SkillMaster.Target.RANDOM_OTHER)//ランダムな相手
			{
                List<Player> players = controller.GetPlayers();
                int playerNum = players.Count;
                // With a single player there is no one else to pick.
                if (playerNum == 1) {
                    continue;
                }
                List<int> playerIds = new List<int>(playerNum - 1);

				foreach (Player p in players) {
					// This leaves out the caster, along with players who have finished and the
					// teammate.
					if (p != player && !p.isGoaled && p != teamPlayer) {
						playerIds.Add(p.id);
					}
				}

				if (playerIds.Count == 0) {
					continue;
				}
				// UnityEngine.Random.Range with ints excludes the upper bound, so the index runs
				// from 0 to Count - 1; the pick is made with this client's random state.
				int result = UnityEngine.Random.Range(0, playerIds.Count);
                allSkillTargets.UnionWith(new List<Player>(){controller.GetPlayer(playerIds[result])});
            }
            else if(target == (int)SkillMaster.Target.GRASS)//草レーン
            {
                // Lane attribute categories exclude only the caster here; the teammate is removed
                // at the end for harmful skills.
                allSkillTargets.UnionWith(controller.GetPlayersOnAttribute(Attribute.AttributeId.GRASS).Where(p => p != player).ToList());
            }
            else if (target == (int)SkillMaster.Target.WATER)//水レーン
            {
                allSkillTargets.UnionWith(controller.GetPlayersOnAttribute(Attribute.AttributeId.WATER).Where(p => p != player).ToList());
            }
            else if (target == (int)SkillMaster.Target.SAND)//砂嵐レーン
            {
                allSkillTargets.UnionWith(controller.GetPlayersOnAttribute(Attribute.AttributeId.SAND).Where(p => p != player).ToList());
            }
            else if (target == (int)SkillMaster.Target.FIRE)//炎レーン
            {
                allSkillTargets.UnionWith(controller.GetPlayersOnAttribute(Attribute.AttributeId.FIRE).Where(p => p != player).ToList());
            }
            else if (target == (int)SkillMaster.Target.ICE)//氷レーン
            {
                allSkillTargets.UnionWith(controller.GetPlayersOnAttribute(Attribute.AttributeId.ICE).Where(p => p != player).ToList());
            }
            else if (target == (int)SkillMaster.Target.POISON)//毒レーン
            {
                allSkillTargets.UnionWith(controller.GetPlayersOnAttribute(Attribute.AttributeId.POISON).Where(p => p != player).ToList());
            }
            else if (target == (int)SkillMaster.Target.SAME_LANE)//同じレーンの相手
            {
                // Same-lane targets exclude both the caster and the teammate directly.
                List<Player> tmp = controller.GetSameLanePlayers(player.lane).Where(p => p != player).ToList();
                allSkillTargets.UnionWith(tmp.Where(p => p != teamPlayer).ToList());
            }
        }

		// For harmful skills the teammate is removed by id from every category; helpful skills
		// return the set as built, which can include the caster.
		if (!IsGoodSkill(skillTypes) && teamPlayer != null)
		{
			return allSkillTargets.Where(p => p.id != teamPlayer.id).ToList();
		}
		return allSkillTargets.ToList();
    }

    /// <summary>
    /// Helpful or harmful is decided by the last non-zero entry. Example: [10, 6, 0] ends on 6 and
    /// is helpful; [6, 10] ends on 10 and is harmful. An empty or all-zero list gives -1 and counts
    /// as harmful.
    /// </summary>
    private bool IsGoodSkill(List<int> skillType)
    {
		int target = -1;
		foreach (int type in skillType)
		{
			if (type == 0)
			{
				continue;
			}
			target = type;
        }
    
        switch (target)
        {
		case 3: //スタミナ操作
		case 4: //スピードアップ付与
		case 5: //加速力アップ倍率付与
		case 6: //スピードアップ倍率付与
		case 7: //コンビ入れ替え
		case 12://ブーストゲージ回復
		case 20://大ジャンプ
		case 22://ジャンプ
		case 23://ジャンプ後ダッシュ
		case 24://スタミナ全体化
		case 25://状態異常無効
		case 26://スタミナ止める
            return true;
		default:
            return false;
        }
    }

	private bool IsShootFollowSkill(int animationType)
	{
		// The int is cast straight to the enum; any value not listed returns false.
		switch ((SkillMaster.AnimationType)animationType)
		{
		case SkillMaster.AnimationType.MARIA:
		case SkillMaster.AnimationType.RUSH:
		case SkillMaster.AnimationType.SHOOT_FOLLOW:
			return true;
		}
		return false;
    }

    /// <summary>
    /// Pattern shared by the skill RPCs: a new helper object runs its Play coroutine with this
    /// manager and the controller, and the handle is stored so ChangeChara can stop it. The same
    /// arguments reach every client, and randNum is passed through to the helper.
    /// </summary>
    [PunRPC]
    public void ThunderBolt(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        ThunderPlayer player = new ThunderPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void LaneShadow(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        LaneShadowPlayer player = new LaneShadowPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void CatsEye(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        CatsEyePlayer player = new CatsEyePlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void Heal(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        HealPlayer player = new HealPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    /// <summary>
    /// Starts the same HealPlayer.Play call as Heal with the same arguments.
    /// </summary>
    [PunRPC]
    public void HealDelay(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        HealPlayer player = new HealPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    void UpdateSandSmoke()
    {
        // A storm started with param0 at zero or below never becomes active.
        if (sandSmokeParam > 0)
        {
            //時間が過ぎたら無効に
            if (Time.time - sandSmokeStartTime > sandSmokeLimit)
            {
                ResetSandSmoke();
            }
            else
            {
                // Runs on the caster's manager and writes into every other player's dictionary
                // under the caster's id.
                int myId = player.id;
                var myPlayerPos = player.transform.localPosition;
                var remainPlayers = controller.GetPlayers().Where(p => p.id != myId).ToList();

                foreach (var target in remainPlayers)
                {
                    //2回以上当たっている対象外のプレイヤーは何もしない
                    if (preventedSandSmokePlayerIdList.Contains(target.id))
                    {
                        continue;
                    }

                    // Uses localPosition x only; lane and y do not matter for coverage.
                    var targetPos = target.transform.localPosition;

                    //指定範囲内のプレイヤー
                    if (targetPos.x - myPlayerPos.x < screenRangeFront && myPlayerPos.x - targetPos.x < screenRangeBack)
                    {
                        // A target already marked by this caster, or in the SPEED barrier state,
                        // is not marked again. SPEED is not among the types that match
                        // NEW_BARRIER, so this check plays no hit animation.
                        if (!target.skillManager.sandSmokeDownSpeedDic.ContainsKey(myId)
                            && !target.skillManager.IsBarrierState(Skill.Barrier.Type.SPEED))
                        {
                            if (target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL))
                            {
                                // The SKILL check above played the hit animation once; adding the
                                // id skips this target for the rest of the storm, so the animation
                                // does not repeat every tick.
                                preventedSandSmokePlayerIdList.Add(target.id);
                            }
                            else
                            {
                                target.skillManager.sandSmokeDownSpeedDic.Add(myId, sandSmokeParam);
                                player.StatusBalloon.PlayNoteAnimation();

                                // The predicate stays true while any caster's storm still marks
                                // the target, so overlapping storms share one SPEED_DOWN balloon.
                                target.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_DOWN, delegate { return target.skillManager.sandSmokeDownSpeedDic.Count > 0; });
                            }
                        }

                        //ハイテンション中は補正無効
                        if (target.skillManager.sandSmokeDownSpeedDic.ContainsKey(myId)
                            && target.skillManager.IsBarrierState(Skill.Barrier.Type.SPEED))
                        {
                            // A target that gains the SPEED barrier while inside the window loses
                            // this caster's slowdown but may be marked again once it ends.
                            target.skillManager.sandSmokeDownSpeedDic.Remove(myId);
                        }

                        //無敵バリアの中は補正無効
                        if (target.skillManager.sandSmokeDownSpeedDic.ContainsKey(myId)
                            && target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL, false))
                        {
                            // Passes false so this per-tick check plays no hit animation.
                            target.skillManager.sandSmokeDownSpeedDic.Remove(myId);
                        }
                    }
                    else
                    {
                        // Leaving the window removes the mark; coming back marks the target again
                        // and adds the balloon again.
                        if (target.skillManager.sandSmokeDownSpeedDic.ContainsKey(myId))
                        {
                            target.skillManager.sandSmokeDownSpeedDic.Remove(myId);
                        }
                    }
                }
            }
          }
    }

    private void ResetSandSmoke()
    {
        // Clears the storm and every mark this caster left; the blocked list is kept until the
        // next storm starts.
        sandSmokeStartTime = 0;
        sandSmokeParam = 0;
        sandSmokeLimit = 0;
        int myId = player.id;
        var remainPlayers = controller.GetPlayers().Where(p => p.id != myId).ToList();

        foreach (var target in remainPlayers)
        {
            if (target.skillManager.sandSmokeDownSpeedDic.ContainsKey(myId))
            {
                target.skillManager.sandSmokeDownSpeedDic.Remove(myId);
            }
        }
    }

    private void UpdateSpeedDown()
    {
        // While start and limit are both 0 this is true for any positive Time.time, so
        // downSpeedRate goes back to 1 on each tick.
        if (Time.time - downSpeedStartTime > downSpeedLimitTime)
        {
            downSpeedRate = 1;
            downSpeedStartTime = 0;
            downSpeedLimitTime = 0;
        }
    }

    [PunRPC]
    public void CatFlower(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        NekoHealPlayer player = new NekoHealPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }


  

    [PunRPC]
	public void Shoot(int fromId,int fromLane, Vector3 fromPosition,int[] targetIds, int randNum, int charaIndex, float useTime)
    {
		ShootPlayer player = new ShootPlayer();
        Coroutine c = StartCoroutine(player.Play(this,controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void ShootFollow(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        ShootPlayer player = new ShootPlayer();
        Coroutine c = StartCoroutine(player.PlayFollowShoot(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
    }

	//2連発
	[PunRPC]
    public void DoubleShoot(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex,float useTime)
    {
        ShootPlayer player = new ShootPlayer();
		Coroutine c = StartCoroutine(player.PlayDoubleShoot(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }
    /// <summary>
    ///  たまご
    /// </summary>
    [PunRPC]
    public void Egg(int fromId,int fromLane, Vector3 fromPosition,int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        EggPlayer player = new EggPlayer();
        Coroutine c =  StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }



    [PunRPC]
    public void Maria(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        MariaPlayer player = new MariaPlayer();
        Coroutine c =  StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }

	//突進
	[PunRPC]
    public void Rush(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex,float useTime)
	{
		var player = new ShootPlayer();
		var c = StartCoroutine(player.PlayRushShot(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
		changedDeleteEffects.Add(c);
	}


    /// <summary>
    /// Athena runs inline instead of through a helper. It reads skill.se[0..3],
    /// skill.effectId[0..2], skill.type[3] and skill.param[0][0] and param[3][0..2], so the skill
    /// data needs those entries; param[0][0] is the charge delay in seconds.
    /// </summary>
    [PunRPC]
    public void Athena(int fromId,int[] targetIds, int randNum, int charaIndex)
    {
        var fromPlayer = controller.GetPlayer(fromId);
        // charaIndex picks the casting racer, which need not be the active one.
        var fromRacer = fromPlayer.racerList[charaIndex];
        var skill = fromRacer.info.skill;
        // The skill animation plays once and the run animation is restored from its end callback.
        fromRacer.SetAnimation(Character.AnimationType.SKILL, ()=>{
            fromRacer.SetRunAnimation();
        });
        // Targets come in the controller's player order; ids with no player are dropped.
        var targetList = controller.GetPlayers().Where(p => targetIds.Contains(p.id)).ToList();

        fromPlayer.PlaySeVisible(skill.se[0]);
        Effect[] auraEffect = new Effect[3];
        // Charge aura on the caster: clips 1, 3 and 2 on effectId[0], each stage hidden one frame
        // after the next starts.
        auraEffect[0] = PlayAnimation(fromPlayer.dependedTransform, skill.effectId[0], false, true, false, delegate() {
            auraEffect[1] = PlayAnimation(fromPlayer.dependedTransform, skill.effectId[0], false, true, false, delegate() {
                auraEffect[2] = PlayAnimation(fromPlayer.dependedTransform, skill.effectId[0], false, true, false, delegate() {
                    if (auraEffect[2] != null) StartCoroutine(deleteEffectOneFrame(auraEffect[2].gameObject));
                }, 2);
                if (auraEffect[1] != null) StartCoroutine(deleteEffectOneFrame(auraEffect[1].gameObject));
            }, 3);
            if (auraEffect[0] != null) StartCoroutine(deleteEffectOneFrame(auraEffect[0].gameObject));
        }, 1);

        // hitList is filled synchronously in the loop below, so OnHitSkill after the loop already
        // sees every unblocked target even though the effects land later in callbacks.
        List<Player> hitList = new List<Player>();
        //溜め時間終了
        StartCoroutine(actionDelay(delegate () {
            fromPlayer.PlaySeVisible(skill.se[1]);
            ViewAthenaEffect(fromPlayer.transform, skill.effectId[0], new int[3] { 0, 5, 4 }, delegate ()
            {
                foreach (var target in targetList)
                {
                    var isBlock = false;
                    // This SKILL check also plays the barrier hit animation on a blocked target;
                    // the target's effect still plays, but no stamina changes.
                    if (target.skillManager.IsBarrierState(Skill.Barrier.Type.SKILL))
                    {
                        isBlock = true;
                    }

                    if (!isBlock) {
                        hitList.Add(target);
                    }

                    target.PlaySeVisible(skill.se[2]);
                    // The target's max stamina is read now, before the effect chain, and that
                    // value sizes both the drain and the gain.
                    var targetStaminaMax = target.GetActiveRacer().staminaMax;
                    // middleAct, after the first stage, hits the target; endAct, after the third,
                    // starts the caster's returning effect, whose middleAct gives the caster the
                    // amount for type 15.
                    ViewAthenaEffect(target.transform, skill.effectId[1], new int[3] { 0, 2, 1 }, delegate () {
                        if (isBlock)
                        {
                            return;
                        }
                        fromPlayer.PlaySeVisible(skill.se[3]);
                        ViewAthenaEffect(fromPlayer.transform, skill.effectId[2], new int[3] { 0, 2, 1 } , null ,delegate () {
                            if (skill.type[3] == 15)
                            {
                                // Level-corrected percent. Example: param 20, level 2,
                                // paramLevelUp 5 gives 25; with a target max of 1000 the caster
                                // gains 250.
                                var value = skill.param[3][0] + (fromRacer.info.skillLevel - 1) * skill.paramLevelUp;
                                fromRacer.FluctuationStamina(targetStaminaMax * (value / 100), false);
                            }
                        });


                    }, delegate () {
                        if (!isBlock)
                        {
                            fromPlayer.StatusBalloon.PlayNoteAnimation();
                            // Type 15 takes the same percent of the target's max as the caster
                            // later gains, so stamina moves from target to caster; any other type
                            // goes through SetSkillEffect for this one target without se or effect
                            // id.
                            if (skill.type[3] == 15)
                            {
                                var value = skill.param[3][0] + (fromRacer.info.skillLevel - 1) * skill.paramLevelUp;
                                target.GetActiveRacer().FluctuationStamina(-(targetStaminaMax * (value / 100)), false);
                            }
                            else
                            {
                                List<Player> list = new List<Player>();
                                list.Add(target);
                                SetSkillEffect(list, skill.type[3], skill.param[3][0], skill.param[3][1], skill.param[3][2],
                                      fromRacer.info.skillLevel, skill.paramLevelUp);
                            }
                        }
                    });
                }
                // With no unblocked target OnHitSkill returns without commentary.
                OnHitSkill(fromPlayer, hitList ,skill.type[3]);
            }, null);
        }, skill.param[0][0]));

    }

    /**
     * アテナ用のエフェクト(/無駄な...)
     */
    private void ViewAthenaEffect(Transform tran, int effectId,int[] animIds, System.Action endAct = null,System.Action middleAct = null)
    {
        // Like ViewAura, but middleAct runs after the first stage and before the second, endAct
        // runs after the third, and the third stage is hidden as well.
        Effect[] effects = new Effect[3];
        effects[0] = PlayAnimation(tran, effectId, false, true, false, delegate () {
            if (middleAct != null)
            {
                middleAct();
            }
            effects[1] = PlayAnimation(tran, effectId, false, true, false, delegate () {
                effects[2] = PlayAnimation(tran, effectId, false, true, false, delegate () {
                    if (endAct != null)
                    {
                        endAct();
                    }
                    if (effects[2] != null) StartCoroutine(deleteEffectOneFrame(effects[2].gameObject));
                }, animIds[2]);
                if (effects[1] != null) StartCoroutine(deleteEffectOneFrame(effects[1].gameObject));
            }, animIds[1]);
            if (effects[0] != null) StartCoroutine(deleteEffectOneFrame(effects[0].gameObject));
        }, animIds[0]);
    }

    [PunRPC]
    public void Theif(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		var player = new ShootPlayer();
		Coroutine c = StartCoroutine(player.PlayTheifShoot(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
		changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void Archer(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		var player = new ShootPlayer();
		Coroutine c = StartCoroutine(player.PlayArcherShoot(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
		changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void Devil(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        // A new Devil replaces the stored reference without stopping the previous coroutine, which
        // stays in changedDeleteEffects.
        devil = new HiyokoDevilPlayer();
        Coroutine c = StartCoroutine(devil.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }

    void UpdateDevilState()
    {
        if (devil != null)
        {
            // The helper calls the callback to signal it is done, which drops the reference so
            // later ticks skip it.
            devil.UpdateDevilState(() =>
            {
                devil = null;
            });
        }
    }

    [PunRPC]
    public void Dragon(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        DragonPlayer player = new DragonPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void Mushroom(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		var player = new MushroomPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
		changedDeleteEffects.Add(c);
    }

    /// <summary>
    /// Only the devil state is reset here; other effects are left alone.
    /// </summary>
    public void DeleateEffect()
    {
        if (devil != null)
        {
            devil.DevilLimitTimeReset();
        }
    }


    [PunRPC]
    public void Mary(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        MaryPlayer player = new MaryPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }


    [PunRPC]
    public void TsukkomiRobo(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        TsukkomiRoboPlayer player = new TsukkomiRoboPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }

	//ダンディ
	[PunRPC]
    public void Gentleman(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        JumpPlayer player = new JumpPlayer();
        Coroutine c = StartCoroutine(player.PlayGentleman(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
		changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void FireRing(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        FireRingPlayer player = new FireRingPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    //狙撃
    [PunRPC]
    public void Snipe(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        // Only one snipe is kept: the previous one is deleted before a new one is stored.
        if (snipe != null) {
            snipe.Delete();
        }
        snipe = new SnipePlayer();
        Coroutine c = StartCoroutine(snipe.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    /** 狙撃の状態更新 */
    void UpdateSnipe()
    {
        if (snipe != null)
        {
            snipe.UpdateSnipe(() =>
            {
                snipe = null;
            });
        }
    }
    [PunRPC]
    public void Wave(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        ShootPlayer player = new ShootPlayer();
		Coroutine c = StartCoroutine(player.PlayWaveShoot(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }



    //グローブアタック
    [PunRPC]
    public void Glove(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        GlovePlayer player = new GlovePlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    //光線
    [PunRPC]
    public void Beam(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        // The reference is kept so ChangeChara can call Delete on it.
        beam = new BeamPlayer();
        Coroutine c = StartCoroutine(beam.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void Frog(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        frogPlayer = new FrogPlayer();
        Coroutine c = StartCoroutine(frogPlayer.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    void UpdateFrog()
    {
        if (frogPlayer != null)
        {
            frogPlayer.UpdateFrog(()=>{
                frogPlayer = null;
            });
        }
    }

    //荷物持ち
    [PunRPC]
    public void Box(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        BoxCarryPlayer player = new BoxCarryPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

	//ジャンプ
	[PunRPC]
	public void Jump(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		JumpPlayer player = new JumpPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
	}

    [PunRPC]
    public void GainStatus(int fromId,int fromLane,Vector3 fromPosition,int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        StatusGainPlayer player = new StatusGainPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }  

    void UpdateStatusUp()
    {
        if (maxSpeedGainCount > 0 || accelGainCount > 0)
        {
            // Once the limit passes, the counts go back to 0. This allows a new type 5 or 6 gain
            // again, because of the GAIN_COUNT_MAX check.
            if (Time.time - statusGainStartTime > statusGainLimitTime)
            {
                maxSpeedGainCount = 0;
                gainMaxSpeed = 0;
                accelGainCount = 0;
                gainAccel = 0;
                statusGainStartTime = 0;
            }
        }

        if (speedUpEffect != null) {
            // The aura is expected to carry a MeshRenderer; it is looked up on each tick.
            MeshRenderer meshRenderer = speedUpEffect.GetComponent<MeshRenderer>();

            var animType = player.GetActiveRacer().GetCurrentAnimationType();
            // The aura is hidden, not deleted, during fatigue, lane-change, spin and skill
            // animations and shows again afterwards.
            if (animType == Character.AnimationType.FATIGUE ||
                animType == Character.AnimationType.IN ||
                animType == Character.AnimationType.OUT ||
                animType == Character.AnimationType.SPIN_AFTER ||
                animType == Character.AnimationType.SPIN_BEFORE ||
                animType == Character.AnimationType.SKILL) {
                //ショックをうけた時消す
                meshRenderer.enabled = false;
            } else {
                meshRenderer.enabled = true;
            }
        }else if (maxSpeedGainCount > 0 || accelGainCount > 0 || skillGainSpeedRate != 1f)
        {
            // Created once any gain is active, using the latest statusGainAnimId; if no effect
            // comes back the field stays null and creation is tried again next tick.
            speedUpEffect = PlayAnimation( player.dependedTransform, statusGainAnimId, true, false, false);
        }
    }

	void UpdateSpeedUp()
	{
        // While skillGainSpeedLimit and skillGainSpeedTime are both 0 this passes on each tick, so
        // the rate is held at 1.
        if (Time.time - skillGainSpeedTime > skillGainSpeedLimit)
        {
            skillGainSpeedRate = 1f;
            skillGainSpeedLimit = 0;
            skillGainSpeedAccel = 0;
            skillGainSpeedTime = 0;

            // The shared aura is deleted only when no max speed or accel gain remains as well.
            // Note that accelGainCount is cleared when its limit passes or by ChangeChara.
            if (accelGainCount == 0 && maxSpeedGainCount == 0 && speedUpEffect != null)
            {//加速力のエフェクトも同時に削除
                controller.effectManager.DeleteEffect(speedUpEffect.gameObject);
                speedUpEffect = null;
            }
        }
	}

    [PunRPC]
    public void ReleaseStatus(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        StatusReleasePlayer player = new StatusReleasePlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }  

    [PunRPC]
    public void Oniohashi(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
		var player = new BirdPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
	}

    // バリア状態
    public bool IsBarrierState(Skill.Barrier.Type type, bool playHitEffect = true)
    {
        // Exact match first; a NEW_BARRIER state also counts as SKILL, ITEM, GIMMICK, COLLISION
        // and BLOCKER, but not SPEED.
        bool ret = (barrier.nowState == type);
        if (((type == Skill.Barrier.Type.SKILL)
             && (barrier.nowState == Skill.Barrier.Type.NEW_BARRIER))
            || ((type == Skill.Barrier.Type.ITEM)
                && (barrier.nowState == Skill.Barrier.Type.NEW_BARRIER))
           || ((type == Skill.Barrier.Type.GIMMICK)
                && (barrier.nowState == Skill.Barrier.Type.NEW_BARRIER))
           || ((type == Skill.Barrier.Type.COLLISION)
                && (barrier.nowState == Skill.Barrier.Type.NEW_BARRIER))
		   || ((type == Skill.Barrier.Type.BLOCKER)
				&& (barrier.nowState == Skill.Barrier.Type.NEW_BARRIER))
           )
        {
            ret = true;
            // The hit animation plays only for the NEW_BARRIER match; an exact SKILL state returns
            // true silently. Per-tick checks pass false to avoid repeats.
            if (playHitEffect)
            {
                // Offline, or when this player is not connected, the animation plays locally;
                // otherwise only the owner sends the RPC to all clients, itself included, so it
                // plays once per client.
                if (controller.networkType == GameController.NetworkType.SINGLE || !controller.multiRaceManager.GetIsConnect(player.id))
                {
                    PlayBarrierHitAnimation((int)type);
                }else{
                    if(player.IsMine()){
                        view.RPC("PlayBarrierHitAnimation", PhotonTargets.All, (int)type);
                    }
                }
            }
        }
        return ret;
    }

    [PunRPC]
    public void SetOldBarrier(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        Skill.OldBarrierPlayer player = new OldBarrierPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    public void RemoveBarrier()
    {
        barrier.Reset (Skill.Barrier.Type.NEW_BARRIER);
    }

    [PunRPC]
    public void SetBarrier(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        BarrierPlayer player = new BarrierPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
        changedDeleteEffects.Add(c);
    }

    /// <summary>
    /// Takes an int so the barrier type can go over the RPC; it is cast back to the enum.
    /// </summary>
    [PunRPC]
    public void PlayBarrierHitAnimation(int type)
    {
        barrier.PlayHitAnimation((Skill.Barrier.Type)type);
    }

    [PunRPC]
    public void Tori3D(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		tori3D = new OldBarrierPlayer();
		Coroutine c = StartCoroutine(tori3D.PlayTori3D(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
    }

    void UpdateTori3D()
    {
        if (tori3D != null)
        {
            tori3D.UpdateTori3D(() =>
            {
                tori3D = null;
            });
        }
    }

    /// <summary>
    /// Passes a gimmick hit to the running tori3D skill, if any.
    /// </summary>
    public void HitGimmick() {
        if (tori3D != null) {
            tori3D.HitGimmickTori3D();
        }
	}

    //置くトラップ　ビリの人
    [PunRPC]
    public void SetTrap(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        SetTrapPlayer player = new SetTrapPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
    }

    [PunRPC]
	public void Bomb(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        BombPlayer player = new BombPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
    }

    [PunRPC]
    public void Coffin(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		CoffinPlayer player = new CoffinPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
	}


    [PunRPC]
    public void Pudding(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		PuddingPlayer player = new PuddingPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
	}

    [PunRPC]
    public void TrapFall(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		TrapFallPlayer player = new TrapFallPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
	}

    [PunRPC]
    public void Boost(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
	{
		BoostPlayer player = new BoostPlayer();
		Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, false));
		changedDeleteEffects.Add(c);
	}

    [PunRPC]
    public void ConfineShoot(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        ConfineShootPlayer player = new ConfineShootPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }

    //ならず者
    [PunRPC]
    public void Berserker(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
		berserker = new BerserkerPlayer();
		Coroutine c = StartCoroutine(berserker.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }


    void UpdateBerserkerState()
    {
		if (berserker != null)
        {
			berserker.UpdateBerserkerState(() =>
            {
				berserker = null;
            });
        }
    }

    void ResetBerserkerState()
    {
		if (berserker != null)
		{
			berserker.BerserkerLimitTimeReset();
		}
    }

    //木こり
    [PunRPC]
    public void Lumberjack(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        LumberjackPlayer player = new LumberjackPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }


    /// <summary>
    /// The methods from here on have no PunRPC attribute of their own; SkillEffectRPC dispatches to
    /// them by typeId.
    /// </summary>
    public void MultpleTrap(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        CoffinPlayer player = new CoffinPlayer();
        Coroutine c = StartCoroutine(player.PlayMultiple(this,controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true, true));

        changedDeleteEffects.Add(c);
    }

    public void RandomCharm(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        RandomCharmPlayer player = new RandomCharmPlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }

    public void DoubleLaneShoot(int fromId,int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        ShootPlayer player = new ShootPlayer();
        Coroutine c = StartCoroutine(player.PlayDoubleLaneShoot(this,controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true, true));
        changedDeleteEffects.Add(c);
    }

    public void OwnStatusChange(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        OwnStatusChangePlayer player = new OwnStatusChangePlayer();
        Coroutine c = StartCoroutine(player.Play(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }

    public void SetExplosion(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
		var player = new SetExplosionPlayer();
        Coroutine c = StartCoroutine(player.Play(this,controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }

    //設置爆弾(Cコース用っぽい)
    public void SetCenterExplosion(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        SetExplosionPlayer player = new SetExplosionPlayer();
        Coroutine c = StartCoroutine(player.SetCenterPlay(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));
        changedDeleteEffects.Add(c);
    }


    public void BarrierHeal(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        Skill.BarrierPlayer player = new Skill.BarrierPlayer();
        Coroutine c = StartCoroutine(player.HealPlay(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));

        changedDeleteEffects.Add(c);
    }

    public void HealShoot(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        ShootPlayer player = new ShootPlayer();
        Coroutine c = StartCoroutine(player.PlayHealShoot(this, controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));

        changedDeleteEffects.Add(c);
    }

    /// <summary>
    /// 追尾棺桶
    /// </summary>
    public void AimCoffin(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        CoffinPlayer player = new CoffinPlayer();
        Coroutine c = StartCoroutine(player.AimConffinPlay(this,controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));

        changedDeleteEffects.Add(c);
    }

    /// <summary>
    /// レーンを指定して３本ダメージを与える
    /// </summary>
    public void LaneDamage(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        LaneDamagePlayer player = new LaneDamagePlayer();
        Coroutine c = StartCoroutine(player.Play(this,controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));

        changedDeleteEffects.Add(c);
    }

    /// <summary>
    /// 指定範囲爆発
    /// </summary>
    public void AimExplosion(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        SetExplosionPlayer player = new SetExplosionPlayer();
        Coroutine c = StartCoroutine(player.SetAimPlay(this,controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true ));
        changedDeleteEffects.Add(c);
    }

    /// <summary>
    /// 置くやつ＠指定範囲
    /// </summary>
    public void AhedTrap(int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        SetTrapPlayer player = new SetTrapPlayer();
        Coroutine c = StartCoroutine(player.AheadPlay(this,controller, targetIds, fromId, fromLane, fromPosition, randNum, charaIndex, useTime, true));

        changedDeleteEffects.Add(c);
    }


    /// <summary>
    /// One RPC for typeIds 45 to 56; any other id does nothing.
    /// </summary>
    [PunRPC]
    public void SkillEffectRPC(int typeId, int fromId, int fromLane, Vector3 fromPosition, int[] targetIds, int randNum, int charaIndex, float useTime)
    {
        switch (typeId)
        {
            case 45:
                MultpleTrap(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 46:
                RandomCharm(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 47:
                DoubleLaneShoot(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 48:
                OwnStatusChange(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
			case 49:
				SetExplosion(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
				break;
            case 50:
                SetCenterExplosion(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 51:
                BarrierHeal(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 52:
                HealShoot(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 53:
                AimCoffin(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 54:
                LaneDamage(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 55:
                AimExplosion(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
            case 56:
                AhedTrap(fromId, fromLane, fromPosition, targetIds, randNum, charaIndex, useTime);
                break;
        }
    }

    /**
     * スキル使用時に確定する情報を纏めたオブジェクト
     */
    public class UseSkillInfo
    {
        public SkillMaster skill;                  //使用するスキルマスター
        public Player fromPlayer;                  //スキルを放つプレイヤー
        public Character fromChara;                //スキルを放つキャラクター
        public List<Player> targetPlayerList;      //対象プレイヤーリスト
        public int randNum; //ランダム乱数（同期して使う）


        /// <summary>
        /// Static, so it takes the controller from RaceScene instead of a manager's field.
        /// fromChara and skill come from the active racer at call time, and targets come in
        /// controller order with unknown ids dropped.
        /// </summary>
        public static UseSkillInfo GetUseSkillInfo(int fromId, int[] targetIds, int randNum)
        {
            var controller = RaceScene.GetGameController();
            UseSkillInfo info = new UseSkillInfo();
            info.fromPlayer = controller.GetPlayer(fromId);
            info.fromChara = info.fromPlayer.GetActiveRacer();
            info.skill = info.fromPlayer.GetActiveRacerInfo().skill;
            info.targetPlayerList = controller.GetPlayers().Where(p => targetIds.Contains(p.id)).ToList();
            info.randNum = randNum;
            return info;
        }
    }
}
