/*
 * Controls one home-screen character: random wandering with timed pauses, bouncing off boundary
 * triggers, scripted walks to a target, spinning on click, press-and-drag lifting and dropping,
 * and the lamp above it. The field position keeps ground x in x, depth in z and lift height in y,
 * and Update writes x and z + y to the transform each frame. Mode picks the behaviour: HOME runs
 * Move and DragRoutine, while MoveTo switches to FARM until the walk ends and then to the
 * requested mode. Drag input moves state through NONE, PRESS, UP, DRAG, DOWN and END, and FallInit
 * returns it to NONE.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using Spine.Unity;
using System;
using System.Collections;
using Base.Util;
using Game.Sound;

/// <summary>
/// キャラクター移動用
/// </summary>
public class MovingCharacter : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
  /// <summary>
  /// ドラッグステート
  /// </summary>
  private enum DragState
  {
    NONE,   // ドラッグされてない.
    PRESS,  // タッチ中
    UP,     // タッチ直後で動きが始まる
    DRAG,   // タッチ中
    DOWN,   // 途中で離した落下中
    END,    // 接地してモーションが終了するまで
  }

  [SerializeField]
  private GameObject lamp;
  [SerializeField]
  private Animator lampAnim;
  [SerializeField]
  private Transform children;
  /// <summary>
  /// Spine animation names indexed by LampState, so the enum order has to match this array.
  /// </summary>
  private static readonly string[] LAMP_ANIMATION_NAMES = { "stay", "touch" };

  private enum LampState
  {
    STAY,
    TOUCH
  }

  protected Character character;
  protected Collider2D characterCollider;
  /// <summary>
  /// Heading in radians; x advances by its cosine and depth by its sine.
  /// </summary>
  public float moveDir;
  private Vector3 position = new Vector3();
  private float moveStartTime;
  private float moveTime;
  /// <summary>
  /// Pause length, set in SetCharacter to eight STAY animation lengths.
  /// </summary>
  private float stayTime;
  /// <summary>
  /// Remaining pause in seconds; above zero the character stands still and boundary triggers are
  /// ignored.
  /// </summary>
  private float stayWaitTime;

  private float height;   // タッチ中の高さ

  /// <summary>
  /// Base depth saved by StartEnterAnimation so SetEndEnterAnimation can restore it.
  /// </summary>
  private float y0;
  /// <summary>
  /// Seconds a press must be held before DragRoutine starts the lift without any drag movement.
  /// </summary>
  public float validTime = 0.3f;
  private bool isSpin;

  private bool isWin;

  /// <summary>
  /// Each flag is set while inside the matching boundary trigger and blocks a second bounce off
  /// that edge until exit.
  /// </summary>
  private bool isLeft;
  private bool isRight;
  private bool isTop;
  private bool isBottom;

  private bool isPlayer;  //プレイヤーに当たった
  private bool isSetStayTime;

  private bool isEnterAnimation;  //登場アニメーション中

  /// <summary>
  /// Time before which CharacterPanel will not turn this character again; it is set by the panel.
  /// </summary>
  public float waitChangeTime;
  private HomeScene.Mode mode;
  private Animator animator;


  /// <summary>
  /// Clamp bounds for a dragged character: x between left and right, depth between bottom and top.
  /// </summary>
  private float left = -4;
  private float right = 8.19f;
  private float top = -1.7f;
  private float bottom = -3;
  private static readonly float TO_TEAM_POSITION_SPEED = 20;

  //　ドラッグ用
  private bool isLeftDirection;
  [SerializeField]
  protected Camera mainCamera;  // 掴む，落とすの座標計算で用いる.
  [SerializeField]
  protected Transform parent;      //どこにいるか？

  public float HEIGHT_SPEED = 55.0f;    // 持ち上げ速度
  /// <summary>
  /// Lift target, overwritten at each drag start with the pointer's depth offset.
  /// </summary>
  private float HEIGHT_MAX = 1.0f;

  private Spine.Unity.SkeletonGraphic lampAnimation;
  private float lampTouchTime;
  private bool activeLamp;

  private float dz;  // ドラッグ開始時の座標との Z 座標の差
  private float dx;  // ドラッグ開始時の座標との X 座標の差

  private Vector2 teamPosition;
  private bool isMoveTeamPosition;  //チームへの移動
  private HomeScene.Mode endMode;
  private bool isScaling;

  private float movePositionStartTime;
  private float movePositionTime;
  private Vector3 moveStartScale;
  private Vector3 moveEndScale;

  private DragState state;  // 現在タッチ中か
  /// <summary>
  /// Time at which a held press turns into a lift.
  /// </summary>
  private float requiredTime;  // 持ち上げの判定用
  private Vector3 localPos;
  private Vector3 DragPos;
  private PointerEventData tapData;

  void Start()
  {
  }

  /// <summary>
  /// Returns the character's box collider width, or 1 without a BoxCollider2D; CharacterPanel uses
  /// it as a turn cooldown in seconds. A character must already exist.
  /// </summary>
  public float ColSize()
  {
    BoxCollider2D bCollider = character.GetComponent<BoxCollider2D>();
    if (bCollider == null)
    {
      return 1.0f;
    }
    return bCollider.size.x;
  }

  /// <summary>
  /// Nothing runs until SetCharacter has created a character; in modes other than HOME and FARM
  /// only the transform write happens.
  /// </summary>
  private void Update()
  {

    if (character == null)
    {
      return;
    }

    if (mode == HomeScene.Mode.HOME)
    {
      Move();
      DragRoutine();
    }
    if (mode == HomeScene.Mode.FARM)
    {
      UpdeteAtFarm();
    }
    Utility.SetLocalPosition(transform, position.x, position.z + position.y);
  }

  /// <summary>
  /// Re-enabling in HOME finishes an interrupted spin with SPIN_AFTER and ends any drag at once.
  /// </summary>
  void OnEnable()
  {
    if (mode != HomeScene.Mode.HOME)
    {
      return;
    }

    if (isSpin)
    {
      StartCoroutine(SetSpinAfter());
    }

    if (character != null && state != DragState.NONE)
    {
      FallInit();
    }
  }

  IEnumerator SetSpinAfter()
  {
    SetAnimation(Character.AnimationType.SPIN_AFTER);
    float duration = character.GetAnimationTime(Character.AnimationType.SPIN_AFTER);
    yield return new WaitForSeconds(duration);
    isSpin = false;
    // Returns to STAY while a pause is running, otherwise DASH.
    SetAnimation((stayWaitTime > 0) ? Character.AnimationType.STAY : Character.AnimationType.DASH);
  }

  /// <summary>
  /// Resets mode and drag state before building the character; CharacterPanel.Setup then calls
  /// MoveTo, which switches to FARM until arrival.
  /// </summary>
  public void Setup(CharacterData data)
  {
    mode = HomeScene.Mode.HOME;
    state = DragState.NONE;

    SetCharacter(data);
    SetupLamp();

    InitMove();
  }

  /// <summary>
  /// 座標の変更．
  /// </summary>
  /// <param name="x">The x coordinate.</param>
  /// <param name="z">The z coordinate.</param>
  public void SetPos(float x, float z)
  {
    position.x = x;
    position.z = z;
  }

  /// <summary>
  /// 高さの変更．
  /// </summary>
  /// <param name="y">Y.</param>
  public void SetY(float y)
  {
    position.y = y;
  }

  /// <summary>
  /// 座標の取得．
  /// </summary>
  /// <returns>The POS.</returns>
  public Vector2 GetPos()
  {
    return new Vector2(position.x, position.z);
  }

  /// <summary>
  /// 現在のモードの取得
  /// </summary>
  /// <returns>The mode.</returns>
  public HomeScene.Mode Mode()
  {
    return mode;
  }

  /// <summary>
  /// キャラクターの変更
  /// </summary>
  /// <param name="data">Data.</param>
  public void SetCharacter(CharacterData data)
  {
    // A running drag is ended first so collider, shadow and animator are restored before
    // replacement.
    if (state != DragState.NONE)
    {
      FallInit();
    }

    Character beforeCharacter = character;
    // CreateCharacter destroys every existing Character child, inactive ones included, before
    // HomeScene builds the new one.
    character = CreateCharacter(data);
    if (children != null)
    {
      character.transform.SetParent(children, false);
    }
    else
    {
      character.transform.SetParent(transform, false);
    }

    // Example: a 1.5 s STAY animation gives a 12 s pause.
    stayTime = character.GetAnimationTime(Character.AnimationType.STAY) * 8;
    stayWaitTime = 0;
    isSpin = false;

    characterCollider = character.GetComponent<Collider2D>();

    animator = GetComponent<Animator>();

    SetAnimation(Character.AnimationType.STAY);

    moveDir = 0;

    // The entry hop plays only when replacing a character with a different id, not on the first
    // setup.
    if (beforeCharacter != null && beforeCharacter.info.id != character.info.id)
    {
      StartCoroutine(StartEnterAnimation());
    }
  }

  private Character CreateCharacter(CharacterData data)
  {
    foreach (Character old in GetComponentsInChildren<Character>(true))
    {
      Destroy(old.gameObject);
    }
    return HomeScene.CreateCharacter(data);
  }

  private IEnumerator StartEnterAnimation()
  {

    float t = 0.1f;
    float t0 = Time.timeSinceLevelLoad;
    float y0 = this.position.z;
    float dy = 0.5f;
    this.y0 = y0;
    this.isEnterAnimation = true;
    // dt runs from 0 to 1 over 0.1 s; each frame position.z comes from Easing.easeIn with start y0
    // + 0.5 and change -0.5, and afterwards it is set to y0 exactly.
    for (float dt; (dt = (Time.timeSinceLevelLoad - t0) / t) <= 1;)
    {
      float y = Easing.easeIn(3f, dt, y0 + dy, -dy, 1f);
      position.z = y;
      yield return null;
    }
    position.z = y0;

    this.isEnterAnimation = false;
  }
  public void SetEndEnterAnimation()
  {
    if (isEnterAnimation)
    {
      position.z = y0;
      isEnterAnimation = false;
    }
  }

  /// <summary>
  /// 移動の初期化
  /// </summary>
  virtual protected void InitMove()
  {
    // A random heading in [0, 2π) and a 5 to 10 s walk; MoveTime restarts from now.
    ChangeDir(UnityEngine.Random.Range(0.0f, Mathf.PI * 2));
    isLeft = false;
    isRight = false;
    isTop = false;
    isBottom = false;
    stayWaitTime = 0;
    moveTime = UnityEngine.Random.Range(5f, 10f);
    moveStartTime = Time.timeSinceLevelLoad;

    SetAnimation(Character.AnimationType.DASH);
  }

  public float MoveDir
  {
    get { return moveDir; }
    set { moveDir = value; }
  }

  /// <summary>
  /// 待機時間の取得
  /// </summary>
  /// <returns>The wait time.</returns>
  public float StayWaitTime()
  {
    return stayWaitTime;
  }

  /// <summary>
  /// Move this instance.
  /// </summary>
  virtual protected void Move()
  {
    if (state != DragState.NONE)
    {	// ドラッグ中なら.
      return;
    }
    if (isSpin)
    {
      return;
    }

    if (isWin)
    {
      return;
    }

    // Depth-based scale is updated only while wandering or pausing, not during drag, spin or win.
    UpdateScale();
    //停止時間
    if (stayWaitTime > 0)
    {
      //離れる位置で止まる時間
      if (isPlayer == true && isSetStayTime == false)
      {
        // While touching a Player collider, the pause is replaced once by a single STAY animation
        // length.
        stayWaitTime = character.GetAnimationTime(Character.AnimationType.STAY);
        isSetStayTime = true;
      }

      // When the countdown runs out, InitMove starts a new walk and the flag is cleared for the
      // next pause.
      stayWaitTime -= Time.deltaTime;
      if (stayWaitTime <= 0)
      {
        InitMove();
        stayWaitTime = 0;
        isSetStayTime = false;
      }
      return;
    }
    //移動時間
    if (Time.timeSinceLevelLoad - moveStartTime > moveTime)
    {
      // After moveTime seconds of walking a pause of stayTime starts; MoveTime keeps counting
      // through it until InitMove.
      stayWaitTime = stayTime;
      character.SetTimeScale(1);
      SetAnimation(Character.AnimationType.STAY);
      return;
    }
    Vector2 pos = new Vector2(position.x, position.z);
    float dTime = Time.deltaTime;
    // Walks at 0.5 units per second; e.g. a 0.02 s frame moves 0.01 along the heading.
    float SPEED = 0.5f;
    float dis = (SPEED * dTime);
    pos.x += Mathf.Cos(moveDir) * dis;
    pos.y += Mathf.Sin(moveDir) * dis;

    SetPos(pos.x, pos.y);
  }

  public float GetRad()
  {
    // Returns moveDir multiplied by 180/π, i.e. in degrees.
    return (moveDir * 57.29578f);
  }

  /// <summary>
  /// Degrees of the direction from p1 to p2; e.g. (0, 0) to (0, 1) gives 90.
  /// </summary>
  public float GetAim(Vector2 p1, Vector2 p2)
  {
    float dx = p2.x - p1.x;
    float dy = p2.y - p1.y;
    float rad = Mathf.Atan2(dy, dx);
    return (rad * 57.29578f);
  }

  /// <summary>
  /// 移動経過時間の取得
  /// </summary>
  /// <returns>The time.</returns>
  public float MoveTime()
  {
    // Seconds since the current walk started, reset only by InitMove.
    return Time.timeSinceLevelLoad - moveStartTime;
  }

  /// <summary>
  /// Raises the click event.
  /// </summary>
  public void OnClick()
  {
    // A spin starts only in HOME with no drag and no spin running; the completion callback
    // restores STAY or DASH and clears isSpin.
    if (mode != HomeScene.Mode.HOME)
    {
      return;
    }
    if (state != DragState.NONE)
    {	// ドラッグ中なら.
      return;
    }
    if (isSpin)
    {
      return;
    }
    isSpin = true;
    SoundPlayer.PlaySe(62);
    character.SetTimeScale(1f);
    character.SetSpinAnimation(0f, () =>
    {
      SetAnimation(stayWaitTime > 0 ? Character.AnimationType.STAY : Character.AnimationType.DASH);
      isSpin = false;
    });
  }

  public bool IsMoveArea()
  {
    return isRight || isLeft || isTop || isBottom;
  }

  /// <summary>
  /// Bounces off triggers named Left, Right, Top and Bottom by forcing the x or y part of the
  /// heading away from that edge. Example: heading π entering Left gives vx 1, vy about 0 and a new
  /// heading of about 0.
  /// </summary>
  virtual public void OnTriggerStay2D(Collider2D collider)
  {
    if (mode != HomeScene.Mode.HOME)
    {
      return;
    }
    if (stayWaitTime > 0)
    {
      return;
    }

    float vx = Mathf.Cos(moveDir);
    float vy = Mathf.Sin(moveDir);
    // A Player-tagged collider is marked only once, and bounces only if it also carries one of the
    // edge names.
    if (collider.gameObject.tag == "Player")
    {
      if (isPlayer == true)
      {
        return;
      }
      isPlayer = true;
    }

    if (collider.name == "Left")
    {
      if (isLeft)
      {
        return;
      }
      vx = Mathf.Abs(vx);
      isLeft = true;
    }
    else if (collider.name == "Right")
    {
      if (isRight)
      {
        return;
      }
      vx = -Mathf.Abs(vx);
      isRight = true;
    }
    else if (collider.name == "Top")
    {
      if (isTop)
      {
        return;
      }
      vy = -Mathf.Abs(vy);
      isTop = true;
    }
    else if (collider.name == "Bottom")
    {
      if (isBottom)
      {
        return;
      }
      vy = Mathf.Abs(vy);
      isBottom = true;
    }
    else
    {
      return;
    }

    ChangeDir(Mathf.Atan2(vy, vx));
  }

  /// <summary>
  /// Clearing a flag on exit lets the next entry to that edge bounce again and turns IsMoveArea
  /// false.
  /// </summary>
  virtual public void OnTriggerExit2D(Collider2D collider)
  {
    if (collider.gameObject.tag == "Player")
    {
      isPlayer = false;
    }

    if (collider.name == "Left")
    {
      isLeft = false;
    }
    else if (collider.name == "Right")
    {
      isRight = false;
    }
    else if (collider.name == "Top")
    {
      isTop = false;
    }
    else if (collider.name == "Bottom")
    {
      isBottom = false;
    }
  }

  /// <summary>
  /// Ignored when the heading is unchanged or a drag is active. The character's x scale takes the
  /// sign of cos(dir), with cos 0 counting as left; isLeftDirection is false only when the
  /// resulting scale x is exactly 1.
  /// </summary>
  public void ChangeDir(float dir)
  {
    if (dir == moveDir)
    {
      return;
    }

    if (state != DragState.NONE)
    {	// ドラッグ中なら.
      return;
    }

    moveDir = dir;

    float vx = Mathf.Cos(moveDir);
    Transform tf = character.transform;
    float x = Mathf.Abs(tf.localScale.x) * (vx > 0 ? 1 : -1);
    isLeftDirection = x == 1 ? false : true;
    Utility.SetLocalScaleX(tf, x);
  }


  /// <summary>
  /// 左向きが判る
  /// </summary>
  /// <returns><c>true</c>, if left direction, <c>false</c> otherwise.</returns>
  public bool IsLeftDirection()
  {
    return isLeftDirection;
  }

  /// <summary>
  /// Deeper characters grow: scale = 0.8 + 0.15 × (-0.6 - z), so depth -1.5 gives 0.935 and -3
  /// gives 1.16; z scale is kept.
  /// </summary>
  protected void UpdateScale()
  {
    float z = -0.6f;
    float scale = 0.8f + 0.15f * -(position.z - z);
    Vector3 tScale = transform.localScale;
    tScale.x = scale;
    tScale.y = scale;
    transform.localScale = tScale;
  }

  /// <summary>
  /// アニメーション変更．
  /// </summary>
  /// <param name="type">Type.</param>
  protected void SetAnimation(Character.AnimationType type)
  {
    // DASH plays at half speed in HOME; every other case plays at normal speed.
    float scale = (mode == HomeScene.Mode.HOME && type == Character.AnimationType.DASH) ? 0.5f : 1;
    character.SetTimeScale(scale);
    character.SetAnimation(type);
  }

  /// <summary>
  /// ランプの準備
  /// </summary>
  private void SetupLamp()
  {
    // Without a SkeletonGraphic under the lamp, setup stops here, leaving lampTouchTime and the
    // lamp's active state as they were.
    lampAnimation = lamp.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();
    if (lampAnimation == null)
    {
      return;
    }
    // Stores the touch clip length for TouchLampRoutine, then loops the stay clip and hides the
    // lamp until SetActiveLamp.
    lampTouchTime = lampAnimation.AnimationState.Data.SkeletonData.FindAnimation(LAMP_ANIMATION_NAMES[(int)LampState.TOUCH]).Duration;
    lampAnimation.AnimationState.ClearTracks();
    lampAnimation.AnimationState.SetAnimation(0, LAMP_ANIMATION_NAMES[(int)LampState.STAY], true);
    lamp.SetActive(false);
  }

  /// <summary>
  /// activeLamp is remembered so the lamp reappears when a MoveTo back to HOME ends.
  /// </summary>
  public void SetActiveLamp(bool b)
  {
    lamp.SetActive(b);
    activeLamp = b;
  }

  public void LampClickAnimation()
  {
    lampAnim.Play("ButtonPressed", 0, 0f);
  }

  public IEnumerator TouchLampRoutine()
  {
    // Input is locked for the whole routine, and isWin keeps Move from walking meanwhile.
    using (new Base.Ui.UiLocker())
    {
      isWin = true;
      lampAnimation.AnimationState.ClearTracks();
      lampAnimation.timeScale = 2;
      lampAnimation.AnimationState.SetAnimation(0, LAMP_ANIMATION_NAMES[(int)LampState.TOUCH], false);

      // The touch clip runs at double speed, so waiting half its length covers all of it.
      yield return new WaitForSeconds(lampTouchTime / 2);
      lampAnimation.timeScale = 1;
      lamp.SetActive(false);

      // The stay loop is set again on the hidden lamp so it is ready when next shown.
      lampAnimation.AnimationState.SetAnimation(0, LAMP_ANIMATION_NAMES[(int)LampState.STAY], true);

      SetAnimation(Character.AnimationType.WIN);

      float winTime = character.GetAnimationTime(Character.AnimationType.WIN);
      yield return new WaitForSeconds(winTime);
      SetAnimation(stayWaitTime > 0 ? Character.AnimationType.STAY : Character.AnimationType.DASH);
      isWin = false;
    }
  }

  /// <summary>
  /// Starts a straight walk to pos (x, depth) in FARM mode and returns its duration at 20 units per
  /// second; e.g. (15, -1.5) to (-2.39, -1.5) is 17.39 units, about 0.87 s. Any drag is ended first
  /// so ChangeDir is not blocked.
  /// </summary>
  public float MoveTo(Vector2 pos, HomeScene.Mode endMode, bool isScaling = true)
  {
    if (state != DragState.NONE)
    {
      FallInit();
    }

    mode = HomeScene.Mode.FARM;
    this.endMode = endMode;
    this.isScaling = isScaling;
    teamPosition = pos;
    SetAnimation(Character.AnimationType.DASH);
    Vector2 now = new Vector2(position.x, position.z);
    float dx = pos.x - now.x;
    float dy = pos.y - now.y;
    ChangeDir(Mathf.Atan2(dy, dx));

    isMoveTeamPosition = true;
    movePositionTime = Vector2.Distance(pos, now) / TO_TEAM_POSITION_SPEED;
    movePositionStartTime = Time.timeSinceLevelLoad;
    moveStartScale = transform.localScale;
    // Scale heads for 1 on x and y while keeping z.
    moveEndScale = new Vector3(1, 1, moveStartScale.z);

    lamp.SetActive(false);

    return movePositionTime;
  }

  private void UpdeteAtFarm()
  {
    if (!isMoveTeamPosition)
    {
      return;
    }
    Vector2 pos = GetPos();
    float dTime = Time.deltaTime;
    // Steps 20 units per second along moveDir with lift height forced to zero; once the planned
    // time has passed, the position snaps to teamPosition and any overshoot is discarded.
    float dis = (TO_TEAM_POSITION_SPEED * dTime);
    pos.x += Mathf.Cos(moveDir) * dis;
    pos.y += Mathf.Sin(moveDir) * dis;
    this.position.y = 0;
    height = 0;
    float currentTime = Time.timeSinceLevelLoad - this.movePositionStartTime;
    if (currentTime >= movePositionTime)
    {
      pos = teamPosition;
      SetAnimation(Character.AnimationType.STAY);
      isMoveTeamPosition = false;
      mode = endMode;

      // Arriving in HOME restores the lamp and starts wandering; other end modes stand still in
      // STAY.
      if (mode == HomeScene.Mode.HOME)
      {
        lamp.SetActive(this.activeLamp);

        InitMove();
      }
    }
    SetPos(pos.x, pos.y);
    if (isScaling)
    {
      // Vector3.Lerp clamps the fraction, so scale stays at moveEndScale once movePositionTime has
      // passed.
      transform.localScale = Vector3.Lerp(moveStartScale, moveEndScale, currentTime / movePositionTime);
    }
  }


  //ドラッグ用
  /// <summary>
  /// ドラッグ中の関数
  /// </summary>
  /// <param name="eventData">Event data.</param>
  public void OnBeginDrag(PointerEventData eventData)
  {
    if (state != DragState.PRESS)
    {	// 押した直後でないなら.
      return;
    }
    if (isSpin)
    {
      return;
    }

    if (mode != HomeScene.Mode.HOME)
    {
      return;
    }

    // The lift begins; DragRoutine raises height while in UP.
    state = DragState.UP;

    character.SetAnimation(Character.AnimationType.FATIGUE, true);


    // The pointer is converted into parent-local space, with local y used as depth; dx and dz keep
    // the grab offset so the character does not jump to the pointer.
    Vector3 mousePos =
        mainCamera.ScreenToWorldPoint(eventData.position);
    localPos.x = parent.InverseTransformPoint(mousePos).x;
    localPos.z = parent.InverseTransformPoint(mousePos).y;
    localPos.y = 0;
    dz = localPos.z - position.z;
    dx = localPos.x - position.x;
    DragPos.x = localPos.x - dx;
    DragPos.y = 0;
    DragPos.z = localPos.z - dz;
    AreaDecision();

    // 近くなればなるほど大きくする値を求める

    float distance = localPos.z - DragPos.z;
    // HEIGHT_MAX becomes the depth gap between the pointer and the clamped character, so grabbing
    // further above the feet lifts higher.
    HEIGHT_MAX = distance;

    character.SetFixedShadow(true);    // 影固定

    // The collider stays off while held so boundary and Player triggers do not fire; FallInit
    // turns it back on.
    characterCollider.enabled = false;
    SetPos(DragPos.x, DragPos.z);


  }

  /// <summary>
  /// ドラッグ中の関数
  /// </summary>
  /// <param name="eventData">Event data.</param>
  public void OnDrag(PointerEventData eventData)
  {
    // Runs in PRESS, UP and DRAG, using the grab offsets from the last OnBeginDrag.
    if (state == DragState.DOWN || state == DragState.END || state == DragState.NONE)
    {	// 持ち上げてない or 離した後の落下中.
      return;
    }
    if (isSpin)
    {	// ジャンプ中.
      return;
    }
    if (mode != HomeScene.Mode.HOME)
    {
      return;
    }

    UpdateScale();
    Vector3 mousePos =
        mainCamera.ScreenToWorldPoint(eventData.position);
    localPos.x = parent.InverseTransformPoint(mousePos).x;
    localPos.z = parent.InverseTransformPoint(mousePos).y;
    localPos.y = 0;
    DragPos.x = localPos.x - dx;
    DragPos.z = localPos.z - dz;
    DragPos.y = 0;
    AreaDecision();
    SetPos(DragPos.x, DragPos.z);
  }

  /// <summary>
  /// ドラッグする(end)
  /// </summary>
  /// <param name="eventData">Event data.</param>
  public void OnEndDrag(PointerEventData eventData)
  {
    if (state != DragState.DRAG)
    {  // 持ち上げ中.
      return;
    }
    if (isSpin)
    {	// ジャンプ中.
      return;
    }
    // Only a release from DRAG starts falling here; a release during UP is handled by OnPointerUp.
    state = DragState.DOWN;
  }

  /// <summary>
  /// エリア判定
  /// </summary>
  private void AreaDecision()
  {
    // エリア下限上限設定
    if (DragPos.x >= right)
    {
      DragPos.x = right;
    }
    if (DragPos.x <= left)
    {
      DragPos.x = left;
    }
    // Dragging above top keeps depth at top and turns the overflow into extra height during DRAG;
    // e.g. top -1.7 and z -1.2 give y 0.5 and height HEIGHT_MAX + 0.5.
    if (DragPos.z >= top)
    {
      float z = DragPos.z;
      DragPos.z = top;
      DragPos.y = z - DragPos.z;
      if (state == DragState.DRAG)
      {
        height = HEIGHT_MAX + DragPos.y;
      }
    }
    if (DragPos.z <= bottom)
    {
      DragPos.z = bottom;
    }
  }

  /// <summary>
  /// マウスを押した直後に実行
  /// </summary>
  /// <param name="eventData">Event data.</param>
  public void OnPointerDown(PointerEventData eventData)
  {
    if (isSpin)
    {	// 回転中なら.
      return;
    }
    if (mode != HomeScene.Mode.HOME)
    {
      return;
    }

    if (state != DragState.NONE)
    {		// 離した後の落下中なら.
      return;
    }
    // If the press is held past requiredTime, DragRoutine lifts through OnBeginDrag with the
    // stored event data.
    state = DragState.PRESS;
    requiredTime = Time.timeSinceLevelLoad + validTime;
    tapData = eventData;
  }

  /// <summary>
  /// マウスを離した直後に実行
  /// </summary>
  /// <param name="eventData">Event data.</param>
  public void OnPointerUp(PointerEventData eventData)
  {
    // A release before the lift is a tap and resets to NONE; a release while lifting, dragging or
    // falling drops; END is left to the landing coroutine.
    if (state == DragState.NONE || state == DragState.PRESS)
    {
      state = DragState.NONE;
    }
    else if (state != DragState.END)
    {  // 途中で離した場合は落ちる速さにする.
      state = DragState.DOWN;
    }
  }

  /// <summary>
  /// Drag処理や落下処理なんやかんや
  /// </summary>
  private void DragRoutine()
  {
    if (isSpin)
    {
      return;
    }
    if (state == DragState.NONE)
    {	// ドラッグされていない.
      return;
    }
    // Example: at 55 per second and a 0.016 s frame, add is 0.88, so a lift rises 0.264 and a fall
    // drops 0.44 per frame.
    float add = HEIGHT_SPEED * Time.deltaTime;    // 経過にそって高さを増やす

    //判定
    if ((state == DragState.PRESS) && requiredTime < Time.timeSinceLevelLoad)
    {
      OnBeginDrag(tapData);
    }

    if (state == DragState.UP)
    {	// 持ち上げ中なら.

      // 現在位置の近さによって幅を変更
      if (height >= HEIGHT_MAX + DragPos.y)
      {	// 最大?まで持ち上げたら.
        height = HEIGHT_MAX + DragPos.y;
        state = DragState.DRAG;	// ドラッグ(持ち上げ)終了.
      }
      else
      {
        height += (0.3f * add);	// 経過時間で持ち上げる.
      }
    }
    if (state == DragState.DOWN)
    {	// 落下中なら.
      height -= (0.5f * add);	// 経過時間で落とす.
      if (height <= 0)
      {	// 地面に接したら.
        height = 0;
        // The landing coroutine starts once, because state moves to END and no later branch
        // handles END.
        StartCoroutine(LandingAnimation());
        state = DragState.END;	// 落下終了.
      }
    }

    // 位置指定.
    position.y = height;

    // The shadow is offset by the negative height so it stays on the ground.
    character.SetShadowPositionY(-height);
  }

  IEnumerator LandingAnimation()
  {
    character.SetFixedShadow(false);
    // The shadow sits under this object during landing and goes back under the character in
    // FallInit.
    character.SetShadowParent(transform);

    animator.speed = 1;
    animator.Play("CharaLanding", 0, 0);
    float time = Base.Util.AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, "CharaLanding");
    yield return new WaitForSeconds(time);
    FallInit();
  }

  /// <summary>
  /// Returns drag state to NONE at once: clears height, holds the animator on the first frame of
  /// CharaLanding, re-enables the collider and restores STAY or DASH. Does nothing before
  /// SetCharacter has assigned animator.
  /// </summary>
  private void FallInit()
  {
    if (animator == null)
    {
      return;
    }

    height = 0;

    character.SetShadowParent(character.transform);
    animator.speed = 0;
    animator.Play("CharaLanding", 0, 0);
    characterCollider.enabled = true;

    SetAnimation(stayWaitTime > 0 ? Character.AnimationType.STAY : Character.AnimationType.DASH);

    state = DragState.NONE;
  }

  public void OnActivate()
  {
    // A character being lifted or held starts falling; also triggered when the application pauses.
    if (state == DragState.DRAG || state == DragState.UP)
    {
      state = DragState.DOWN;
    }
  }

  void OnApplicationPause(bool isPauseStatus)
  {

    if (isPauseStatus)
    {
      OnActivate();
    }
  }

}
