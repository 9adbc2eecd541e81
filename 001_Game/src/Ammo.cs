/*
 * Drives one projectile sprite. Setup loads its parameters and places it. Then, every frame,
 * Update moves it according to its move type, hides it once it passes the controller's goal X, and
 * ends it after its time limit. Movement speed is scaled by the race controller's
 * distanceConvValue, which Awake fetches, so Awake must run before Setup or UpdatePosition. The
 * object is deactivated rather than destroyed, and later Setup calls restore the Spine animation
 * recorded at the first call, so one instance can be set up again. Hit runs the caller's hit
 * callback and, when isHitClear is set, also removes the ammo from the controller's ammoManager by
 * id. A looping sound plays only while the renderer is visible.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using System;

public class Ammo : MonoBehaviour
{

    private RaceController gameController;
    /// <summary>
    /// Speed in the units Setup receives; UpdatePosition converts it each frame. StopAmmo sets it
    /// to zero, which halts travel while the timers keep running.
    /// </summary>
    private float speed = 500f;
    private Character owner;
    /// <summary>
    /// Time.time at Setup; both the time limit and the waveform phase count from it.
    /// </summary>
    private float startTime;
    /// <summary>
    /// Seconds the ammo may live; 0 means no limit.
    /// </summary>
    private float limitTime;
    private bool isHitClear;
    private Player followTarget;
    private MoveType moveType;
    private AudioSource audioSource;
    private Action<Player, Ammo> hitAction = null;
    private Action<Ammo> limitAction = null;
    public enum MoveType
    {
        RIGHT,
        LEFT,
        LEFT_NOT_REVERSE,
        FOLLOW,
        WAVEFORM, // 波形
    }
    /// <summary>
    /// defaultY is the wave's baseline, waveformRate its signed amplitude (±0.96), and period the
    /// divisor of the sine's angular speed; only WAVEFORM movement reads them.
    /// </summary>
    private float defaultY;
    private float waveformRate;
    private float period;

    /// <summary>
    /// Animation name recorded at the first Setup; it stays empty until then, which is how Setup
    /// tells a first setup from a reuse.
    /// </summary>
    private string defaultAnimName = string.Empty;

    [NonSerialized]
    public float baseX = 0f; //オブジェクトが表示開始する座標
    [NonSerialized]
    public float baseY = 0f; //オブジェクトが表示開始する座標
    [NonSerialized]
    public AmmoType type = AmmoType.NONE;
    [NonSerialized]
    public int effectId = 0; //弾丸が発射された時に出すエフェクトのID
    [NonSerialized]
    public string seName = null;
    [NonSerialized]
    public int lane = 0;
    [NonSerialized]
    public int id = 0;
    public Player FollowTarget { get { return this.followTarget; } }
    public Character Owner { get { return owner; } }

    public enum AmmoType
    {   // 通常スキルか必殺技か
        NONE = 0,
        SKILL = 1,
        BOSS = 2,
    }

    void Awake()
    {
        gameController = RaceScene.GetGameController();

        // baseX and baseY keep the local position the object had at Awake, before any Setup moves
        // it.
        baseX = transform.localPosition.x;
        baseY = transform.localPosition.y;
    }

    void Start()
    {
    }

    void Update()
    {
        // Moves first, then tests the goal line and the time limit against the new position and
        // time.
        UpdatePosition(Time.deltaTime);
        CheckGoal();
        CheckLimitTime();
    }

    /// <summary>
    /// 弾のセットアップ
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="owner">Player</param>
    /// <param name="speed">速度</param>
    /// <param name="limitTime">制限時間</param>
    /// <param name="moveType">移動タイプ</param>
    /// <param name="isHitClear">ヒット時に自動削除するかどうか</param>
    /// <param name="dt">経過時間</param>
    /// <param name="hitAction">ヒット時の処理</param>
    /// <param name="fromPosition">指定位置</param>
    /// <param name="followTarget">ターゲット</param>
    /// <param name="lane">レーン</param>
    /// <param name="limitAction">制限時間になったら呼ばれるアクション</param>
    /// <param name="period">周期</param>
    /// <param name="seName">出てる間にループで再生するサウンドのファイル名</param>
    /// <param name="wavefromDirection">波形の移動方向 0:up 1:down</param>
    public void Setup(int id,
                      Character owner,
                      float speed,
                      float limitTime,
                      MoveType moveType,
                      bool isHitClear,
                      float dt,
                      System.Action<Player, Ammo> hitAction,
                      System.Nullable<Vector3> fromPosition = null,
                      Player followTarget = null,
                      int lane = 0,
                      System.Action<Ammo> limitAction = null,
                      float period = 1f, // 波形のみ使用　波のサイクル 小さいほど細かい波になる 2にすれば半円
                      string seName = null,
                      int wavefromDirection = 0 // 波形のみ使用
                    )
    {
        this.id = id;
        this.owner = owner;
        this.speed = speed;
        this.seName = seName;
        this.moveType = moveType;
        this.isHitClear = isHitClear;
        this.hitAction = hitAction;
        this.limitTime = limitTime;
        this.followTarget = followTarget;
        this.lane = lane;
        this.limitAction = limitAction;
        this.period = period;
        startTime = Time.time;
        // Wave baseline: the given start Y, or the current local Y when no start position is
        // passed.
        this.defaultY = fromPosition.HasValue ? fromPosition.Value.y : this.transform.localPosition.y;

        // 分かりやすくするために左から右はwavefromDirection:0で同じにしちゃう
        // レーンと上下の挙動に一貫性持たせる
        // 0で上ならwavefromDirection:0のlane!=0 || lane !=3つながり　1なら全て逆
        waveformRate = wavefromDirection == 0 ? 0.96f : -0.96f;
        // Lane 0 always ends with a negative amplitude and lane 3 with a positive one, whatever
        // wavefromDirection says; other lanes keep the sign chosen above (0 gives +0.96, anything
        // else −0.96).
        if ( lane == 0 && waveformRate > 0f ||
            lane == 3 && waveformRate < 0f )
        {
            waveformRate *= -1f;
        }

        if (fromPosition.HasValue)
        {
            Utility.SetLocalPosition(this.transform, fromPosition.Value.x, fromPosition.Value.y);
        }
        // Advances by dt at once, so ammo set up late is placed where it would be after dt seconds
        // of travel.
        UpdatePosition(dt);
        // On reuse, drops any Complete handler added by ChangeAnimation and restarts the recorded
        // animation looping, so a leftover completion cannot hide the reused ammo.
        if(defaultAnimName == string.Empty)
        {
            defaultAnimName = GetComponent<SkeletonAnimation>().AnimationName;
        }
        else
        {
            // 前のアニメーション設定が残っていると正しく再生されないので再度設定する
            var skeltenAnimation = GetComponent<SkeletonAnimation>();
            skeltenAnimation.state.Complete -= OnChangedAnimationComplete;
            skeltenAnimation.state.SetAnimation(0, defaultAnimName, true);
        }
    }

    public void UpdatePosition(float dt)
    {
        // Per-second distance is speed × 1000/3600 × distanceConvValue/100; for example, speed 36
        // with distanceConvValue 100 gives 10 local units per second.
        float move = (speed * 1000.0f / 3600.0f) * gameController.distanceConvValue / 100.0f; // 脳死で書き換えないこと
        // Passes −1 to SetLocalScaleX only for LEFT ammo that is not BOSS; LEFT_NOT_REVERSE, BOSS
        // ammo and the other move types pass 1.
        int direction2flip = (moveType == Ammo.MoveType.LEFT && type != AmmoType.BOSS) ? -1 : 1; // ボスはやられると位置を入れ替えて右から左に進むので向きが左振り向き
        Utility.SetLocalScaleX(transform, direction2flip);

        if (moveType == Ammo.MoveType.RIGHT || 
            moveType == Ammo.MoveType.LEFT ||
            moveType == Ammo.MoveType.LEFT_NOT_REVERSE)
        {
            // RIGHT adds +x; LEFT and LEFT_NOT_REVERSE both move toward −x and differ only in the
            // scale value passed above.
            transform.localPosition += (moveType == Ammo.MoveType.RIGHT ? Vector3.right : Vector3.left) * move * dt;
        }
        else if (moveType == Ammo.MoveType.FOLLOW)
        {
            if (followTarget != null)
            {
                // Direction comes from world positions and is added to the local position; with no
                // target the ammo stays where it is.
                Vector3 direction = (followTarget.transform.position - this.transform.position).normalized;
                transform.localPosition += direction * move * dt;
            }
        }
        else if (moveType == Ammo.MoveType.WAVEFORM)
        {
            // Wave ammo travels right, except BOSS ammo, which travels left.
            var direction = type != AmmoType.BOSS ? (Vector3.right) : Vector3.left;
            transform.localPosition += direction * move * dt;
            // Y = defaultY + A + sin(π/period × t) × A. With A = 0.96 it swings between defaultY
            // and defaultY + 1.92, starting at the midpoint, and with period 1 a full cycle takes
            // 2 seconds; a negative A mirrors the range below defaultY.
            Utility.SetLocalPositionY(transform, defaultY + waveformRate + Mathf.Sin( ( Mathf.PI / period ) * ( Time.time - startTime ) ) * waveformRate );
        }
    }

    public void StopAmmo()
    {
        // Only speed is cleared, so the time limit and goal checks still run and a WAVEFORM ammo
        // keeps bobbing in place.
        this.speed = 0f;
    }

    public void ChangeAnimation(string animName, bool isLoop)
    {
        SkeletonAnimation skeltonAnimation = GetComponent<SkeletonAnimation>();
        skeltonAnimation.state.SetAnimation(0, animName, isLoop);
        // A single Complete handler is kept, and any later completion hides the object.
        skeltonAnimation.state.Complete -= OnChangedAnimationComplete;
        skeltonAnimation.state.Complete += OnChangedAnimationComplete;
    }

    /// <summary>
    /// Only deactivates the object, so Setup can reuse it later.
    /// </summary>
    private void OnChangedAnimationComplete(TrackEntry trackEntry)
    {
        gameObject.SetActive(false);
    }

    public void CheckGoal()
    {
        // Hidden once local X reaches goalX; this test applies to every move type, including the
        // ones moving left.
        if (transform.localPosition.x < gameController.goalX)
        {
            return;
        }
        gameObject.SetActive(false);
    }

    public void CheckLimitTime()
    {
        // A limit of 0 turns the time check off.
        if (limitTime == 0f) return;

        if (Time.time - startTime > limitTime)
        {
            // limitAction runs before deactivation, so the callback sees the object still active.
            if (limitAction != null) limitAction(this);
            gameObject.SetActive(false);
        }
    }

    public void Hit(Character target)
    {
        // hitAction is called without a null check, so Setup must have supplied one; the ammo
        // stays active unless isHitClear is set.
        hitAction(target.player, this);
        if (isHitClear)
        {
            gameObject.SetActive(false);
            gameController.ammoManager.Remove(id);
        }
    }

    void OnBecameVisible()
    {
        // Starts the looping sound only when seName is set and none is already playing, so
        // repeated visibility events do not stack sources.
        if (seName == null || this.audioSource != null) return;
        this.audioSource = Game.Sound.SoundPlayer.PlaySe(seName, true);
    }
    void OnBecameInvisible()
    {
        // Stops the source and clears it so the next OnBecameVisible can start a new one.
        if (this.audioSource == null) return;
        SoundManager.StopSe(this.audioSource);
        this.audioSource = null;
    }
}
