/*
 * Slides two groups of RectTransforms sideways as pages, following a pointer drag and then easing
 * into place. Setup builds one item from the serialized targets and one from
 * FarmScene.GetViewports, lays them out edge to edge and derives the clamp range. SetPosition then
 * shifts every target of every item by one shared offset held in currentPosition. A drag moves
 * that offset directly, and the end of the drag picks either the neighbouring page on a fast swipe
 * or the nearest page. Update then animates the snap over snapTime while the EventSystem is
 * disabled and a UiLocker is held. Setup must run before any view, drag or snap call, since those
 * index scrollItems.
 */
using UnityEngine;
using UnityEngine.Events;
using Base.Ui;
using Base.Util;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Game.Sound;

namespace Home
{
public class SceneScroller : MonoBehaviour
{
    /// <summary>スクロールのターゲットリスト</summary>
    [SerializeField]
    private List<RectTransform> scrollTargets = new List<RectTransform>();

    /// <summary>モード変更イベント</summary>
    public UnityEvent onChange;

    /// <summary>スクロール終了イベント</summary>
    public CustomEvent<Vector2> onEndDrag = new CustomEvent<Vector2>();

    /// <summary>現在座標</summary>
    private Vector2 currentPosition;

    /// <summary>スナップ中か</summary>
    private bool isSnapping = false;

    /// <summary>スナップ開始時間</summary>
    private float snapStartTime = 0;

    /// <summary>スナップ開始位置</summary>
    private Vector2 snapStartPosition = Vector2.zero;

    /// <summary>スナップ位置</summary>
    private Vector2 snapPosition = Vector2.zero;

    /// <summary>スナップ時間</summary>
    private float snapTime = 0.6f;

    /// <summary>ドラッグスピード</summary>
    private float dragSpeed = 0;

    /// <summary>スクロールのしきい値</summary>
    private float scrollThreshold = 100;

    /// <summary>左端</summary>
    private float left = 0;

    /// <summary>右端</summary>
    private float right = 0;

    /// <summary>イベントシステム</summary>
    private EventSystem currentEventsystem;

    /// <summary>スクロールが開始したか</summary>
    private bool isStartScroll = false;

    /// <summary>スクロールアイテムリスト</summary>
    private List<SceneScrollItem> scrollItems = new List<SceneScrollItem>();

	/// <summary>ターゲット番号</summary>
	private int targetIndex = 0;

	/// <summary>現在番号</summary>
	private int currentIndex = -1;

	/// <summary>UI操作ロック</summary>
	private UiLocker uiLocker = null;

	/// <summary>
	/// スクロールアイテムクラス
	/// </summary>
	public class SceneScrollItem
    {
        /// <summary>幅</summary>
        public float width = 0;

        /// <summary>X座標</summary>
        public float x = 0;

        /// <summary>スクロールターゲット</summary>
        public List<RectTransform> scrollTargets = new List<RectTransform>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scrollTargets"></param>
        public SceneScrollItem(List<RectTransform> scrollTargets)
        {
            this.scrollTargets = scrollTargets;
            // The item's width comes only from the first target's sizeDelta.x, so the list needs
            // at least one entry, and every other target is placed with the same offset whatever
            // its own size.
            width = scrollTargets[0].sizeDelta.x;
        }

        public SceneScrollItem(RectTransform scrollTarget)
        {
            this.scrollTargets = new List<RectTransform>() { scrollTarget };
            width = scrollTargets[0].sizeDelta.x;
        }
    }

    /// <summary>
    /// 開始
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        UpdateSnap();
    }

    /// <summary>
    /// スナップの更新
    /// </summary>
    private void UpdateSnap()
    {
        if (!isSnapping)
        {
            return;
        }

		// UIをロック
		SetEnabledUiLock(true);
		// Elapsed time is measured on the level-load clock, the same clock Snap reads when it
		// records snapStartTime.
		float time = Time.timeSinceLevelLoad - snapStartTime;
        // Eases x from the start toward the target over snapTime, with the signed distance as the
        // change; e.g. start -200 and target -1080 give a change of -880.
        float x = Base.Util.Easing.easeOutQuad(time, snapStartPosition.x, snapPosition.x - snapStartPosition.x, snapTime);
        currentPosition = SetPosition(new Vector2(x, snapPosition.y));

        // When elapsed time reaches snapTime the exact target is applied, so a frame that lands
        // past snapTime cannot leave the page off the target.
        if (time >= snapTime)
        {
            if (currentEventsystem != null)
            {
                // Input was turned off when the drag began and comes back only once the snap has
                // settled.
                currentEventsystem.enabled = true;
            }
            currentPosition = SetPosition(snapPosition);
            isSnapping = false;

            // UIを解放
            SetEnabledUiLock(false);

            // Runs after the lock is released, so listeners see a settled position and unlocked
            // UI.
            DispatchChangeEvent();
        }
    }

	/// <summary>
	/// 無効化
	/// </summary>
	private void OnDisable()
	{
		// UIを解放
		SetEnabledUiLock(false);
	}

	/// <summary>
	/// UI操作ロックの有効フラグをセットする
	/// </summary>
	/// <param name="b"></param>
	private void SetEnabledUiLock(bool b)
	{
		// Locking creates one UiLocker on this GameObject and does nothing if one exists, so
		// UpdateSnap can call it every frame; unlocking disposes it and clears the field so the
		// next snap creates a fresh one.
		if (b)
		{
			if (uiLocker == null)
			{
				uiLocker = new UiLocker(this.gameObject);
			}
		}
		else
		{
			if (uiLocker != null)
			{
				uiLocker.Dispose();
			}
			uiLocker = null;
		}
	}

	/// <summary>
	/// 終了処理
	/// </summary>
	public void Dispose()
    {
        // Removes every listener from both events and restores the EventSystem in case a drag or
        // snap left it disabled.
        onChange.RemoveAllListeners();
        onEndDrag.RemoveAllListeners();
        if (currentEventsystem != null)
        {
            currentEventsystem.enabled = true;
        }
    }

    /// <summary>
    /// スナップ時間の取得
    /// </summary>
    /// <returns></returns>
    public float GetSnapTime()
    {
        return snapTime;
    }

    /// <summary>
    /// 有効かをセット
    /// </summary>
    /// <param name="b"></param>
    public void SetEnabled(bool b)
    {
        // Deactivating the GameObject also brings OnDisable, which releases any UI lock held by an
        // unfinished snap.
        gameObject.SetActive(b);
        enabled = b;
    }

    /// <summary>
    /// スナップ中か
    /// </summary>
    /// <returns></returns>
    public bool GetIsSnapping()
    {
        return isSnapping;
    }

	/// <summary>
	/// モード変更イベントの発火
	/// </summary>
	private void DispatchChangeEvent()
	{
        // currentIndex is updated even when nothing changed, so onChange fires once per real move;
        // it is -1 until Setup sets it to 0.
        bool isChange = (targetIndex != currentIndex);
        currentIndex = targetIndex;

        if (onChange != null && isChange)
		{
			onChange.Invoke();
		}
	}

    /// <summary>
    /// スクロール終了イベントの発火
    /// </summary>
    private void DispatchEndDragEvent(Vector2 v)
    {
        if (onEndDrag != null)
        {
            onEndDrag.Invoke(v);
        }
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    public void Setup()
    {
        // Exactly two items are built, index 0 from the serialized targets and index 1 from the
        // farm viewports; HomeScene.Mode values are cast straight to these indices.
        scrollItems.Clear();
        scrollItems.Add(new SceneScrollItem(scrollTargets));
        scrollItems.Add(new SceneScrollItem(FarmScene.GetViewports()));

        // Layout must exist before SetPosition, which reads each item's x and the left and right
        // bounds.
        SetupPositions();

        currentIndex = 0;
        // Starts on item 0 without a change event, because currentIndex is set directly.
        currentPosition = SetPosition(Vector2.zero);
    }

    /// <summary>
    /// 現在の表示をセットする
    /// </summary>
    public void SetCurrentView(HomeScene.Mode mode)
    {
        // Cancels any running snap; the EventSystem is re-enabled if a snap was running, since the
        // drag that led to it had disabled input.
        dragSpeed = 0;
        if (isSnapping && currentEventsystem != null)
        {
            currentEventsystem.enabled = true;
        }
        isSnapping = false;
        SetEnabledUiLock(false);

        targetIndex = (int)mode;
        // Jumps to the page with no easing; a page whose x is 1080 is shown by an offset of -1080.
        currentPosition = SetPosition(Vector2.left * scrollItems[(int)mode].x);

		DispatchChangeEvent();
    }

    /// <summary>
    /// 現在の表示を取得する
    /// </summary>
    public HomeScene.Mode GetCurrentView()
    {
        return (HomeScene.Mode)currentIndex;
    }

    /// <summary>
    /// ドラッグ開始
    /// </summary>
    /// <param name="eventData"></param>
    private void OnBeginDrag(ScreenEventSystem.PointerEventData eventData)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        // The gesture counts as paging only when its first movement is more horizontal than
        // vertical; otherwise OnDrag and OnEndDrag ignore it until the next begin.
        isStartScroll = Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y);

        if (!isStartScroll)
        {
            return;
        }

        if (currentEventsystem == null)
        {
            // The EventSystem is cached on first use and disabled for the rest of the gesture so
            // other UI does not react while paging.
            currentEventsystem = EventSystem.current;
        }
        if (currentEventsystem != null)
        {
            currentEventsystem.enabled = false;
        }
        dragSpeed = 0;
        // A new drag interrupts a snap in progress and continues from the current offset.
        isSnapping = false;

        SoundPlayer.PlaySe(SoundConstants.SE_MOVE01, false);
    }

    /// <summary>
    /// ドラッグ
    /// </summary>
    /// <param name="eventData"></param>
    private void OnDrag(ScreenEventSystem.PointerEventData eventData)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (!isStartScroll)
        {
            return;
        }

        // The raw pointer delta is added one to one, then SetPosition clamps the offset between
        // -right and left.
        currentPosition.x += eventData.delta.x;
        currentPosition = SetPosition(currentPosition);
    }

    /// <summary>
    /// ドラッグ終了
    /// </summary>
    /// <param name="eventData"></param>
    private void OnEndDrag(ScreenEventSystem.PointerEventData eventData)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (!isStartScroll)
        {
            return;
        }

        // Speed is the last frame's horizontal delta per second; e.g. a delta of -5 over a 0.016
        // second frame gives about -312, above the threshold of 100.
        dragSpeed = eventData.delta.x / Time.deltaTime;
        if (Mathf.Abs(dragSpeed) > scrollThreshold)
        {
            // A rightward swipe (positive speed) asks for the lower index and a leftward one for
            // the higher; onEndDrag is sent only for these fast swipes.
            Snap(GetNextIndex(dragSpeed > 0 ? -1 : 1));
            DispatchEndDragEvent(eventData.delta);
        }
        else
        {
            // A slow release settles on whichever page is nearest.
            Snap(GetSnapIndex());
        }
    }

    /// <summary>
    /// スナップ
    /// </summary>
    /// <param name="index"></param>
    public void Snap(int index)
    {
        // Only records the animation inputs; UpdateSnap moves the pages on later frames, and index
        // must be valid for scrollItems.
        dragSpeed = 0;
        snapStartPosition = currentPosition;
        snapPosition = Vector2.left * scrollItems[index].x;
        snapStartTime = Time.timeSinceLevelLoad;
        isSnapping = true;
        targetIndex = index;
    }

    /// <summary>
    /// スナップすべきインデックスを取得する
    /// </summary>
    /// <returns></returns>
    private int GetSnapIndex()
    {
        // Item 0 sits at x 0 and offsets are clamped to at most 0, so this start value equals item
        // 0's distance and the strict comparison keeps index 0 on ties; e.g. offset -600 with
        // items at 0 and 1080 gives distances 600 and 480, choosing 1.
        float minDist = -currentPosition.x;
        int index = 0;

        for (int i = 0; i < scrollItems.Count; i++)
        {
            SceneScrollItem item = scrollItems[i];
            float dist = Mathf.Abs(-currentPosition.x - item.x);
            if (dist < minDist)
            {
                minDist = dist;
                index = i;
            }
        }
        return index;
    }

    /// <summary>
    /// 次のインデックスを取得する
    /// </summary>
    /// <param name="dir"></param>
    /// <returns></returns>
    private int GetNextIndex(int dir)
    {
        // Finds the gap between neighbouring items that holds the current scroll distance and
        // returns its right end for dir above 0, else its left end; e.g. distance 300 between
        // items at 0 and 1080 gives 1 for dir 1 and 0 for dir -1. If no gap matches, 0 is
        // returned.
        for (int i = 0; i < scrollItems.Count - 1; i++)
        {
            SceneScrollItem item = scrollItems[i];
            if (-currentPosition.x >= scrollItems[i].x && -currentPosition.x <= scrollItems[i + 1].x)
            {
                return (dir > 0) ? i + 1 : i;
            }
        }

        return 0;
    }

    /// <summary>
    /// 位置のセット
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    private Vector2 SetPosition(Vector2 v)
    {
        // Clamps to the range from -right to left; with two 1080-wide items that is -1080 to 0.
        if (v.x > left)
        {
            v.x = left;
        }
        if (v.x < -right)
        {
            v.x = -right;
        }

        for (int i = 0; i < scrollItems.Count; i++)
        {
            foreach (RectTransform target in scrollItems[i].scrollTargets)
            {
                // Each target gets the shared offset plus its own item's x, so the item whose x
                // equals minus the offset lands at 0.
                Utility.SetAnchoredPosition(target, v.x + scrollItems[i].x);
            }
        }

        return v;
    }

    /// <summary>
    /// 座標のセットアップ
    /// </summary>
    private void SetupPositions()
    {
        // Starting half the first width to the left puts item 0 at 0, and each x is a running sum
        // of half widths; e.g. widths 1080 and 1080 give x values 0 and 1080.
        float x = -scrollItems[0].width / 2;
        foreach (SceneScrollItem item in scrollItems)
        {
            x += item.width / 2;
            item.x = x;
            x += item.width / 2;
        }

        //左端
        left = scrollItems[0].x;

        //右端
        right = scrollItems[scrollItems.Count - 1].x;
    }
}
}
