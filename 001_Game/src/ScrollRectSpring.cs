/*
 * Snaps a ScrollRect's content (this transform) to the child nearest the centre when a drag ends,
 * easing over 0.25 seconds, with optional page dots, next and previous buttons, and timed
 * auto-slide. Setup must run first: it hooks BeginDrag and EndDrag through an EventTrigger, builds
 * the column list from the children, picks the starting centre and lays out the dots. The owner
 * has to call UpdateSpring every frame, because this class has no Update of its own. OnRelease and
 * the buttons pick a column through SetTarget, and UpdateSpring then animates toward it. isMoving
 * is driven by SetShowButton and decides when the ScrollRect is switched off.
 */
using System.Collections.Generic;
using Game.Sound;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 入っている子Prefabは縦に横に正方形で!!親要素スケールはすべて１でプログラム開始。
/// 親のScrollRectは特定の要素にドラッグされた時静止する。するとどうなるかわからない、なので初期処理の最後にfalseをしている
/// がリリースされた瞬間スクリプトの方を無効化しません。
/// リリースされたタイミングで呼ばれる処理でScrollRectを有効化して解放しています
/// ボタン処理は別メソッドで
/// </summary>
public class ScrollRectSpring : MonoBehaviour
{
    /// <summary>
    /// FORWARD moves the centre to the next column and BEHIND to the previous one; both wrap around
    /// at the ends.
    /// </summary>
    private enum AutoSlideType
    {
        NONE,
        FORWARD,
        BEHIND,
    };

    /// <summary>
    /// Pairs a child's sibling index with its RectTransform.
    /// </summary>
    public class Column
    {
        public int Id
        {
            get;
            set;
        }
        public RectTransform Rect
        {
            get;
            set;
        }
    }

    [Header("▼基本設定")]
    [Space(10)]
    [SerializeField]
    [Tooltip("親要素のScrollRectを入れる")]
    private ScrollRect mScroolRect;
    [SerializeField]
    [Tooltip("縦スクロールフラグ")]
    private bool mIsVertical;
    /// <summary>
    /// In OnRelease, neighbour distances are multiplied by 1 - (SpringLaxly - 0.001). For example,
    /// 0.5 gives 0.501, so a neighbour 100 units away competes as if it were about 50 away. Higher
    /// values make it easier to move to the next item.
    /// </summary>
    [Range(0, 1)][SerializeField]
    [Tooltip("隣の項目へのスライドのしやすさ")]
    private float SpringLaxly;
    [SerializeField]
    private GameObject nextButton;
    [SerializeField]
    private GameObject prevButton;

    [Header("▼ドット表示")]
    [Space(10)]
    [SerializeField]
    [Tooltip("ドット表示の有無")]
    private bool UseSelectDod;
    [SerializeField]
    [Tooltip("非選択時ドットスプライト")]
    private Sprite DotOffSprite;
    [SerializeField]
    [Tooltip("選択時ドットスプライト")]
    private Sprite DotOnSprite;
    [SerializeField]
    [Tooltip("ドットのサイズ")]
    private float DotSize;
    /// <summary>
    /// Distance between adjacent dot centres; the dot row is centred on DotRoot.
    /// </summary>
    [SerializeField]
    [Tooltip("ドット同士の間隔")]
    private float DotSpace;
    [SerializeField]
    [Tooltip("ドット表示の中心座標")]
    private Transform DotRoot;

    [Header("▼オートスライド")]
    [Space(10)]
    [SerializeField]
    [Tooltip("NONE:オートスライド無し　FORWARD:前へスライド　BEHIND：後ろへスライド")]
    private AutoSlideType SlideType;
    [SerializeField]
    [Tooltip("オートでスライドするまでの秒数")]
    private float SlideDelay;

    private List<Column> mColumnList = new List<Column>();
    private List<GameObject> mDotList = new List<GameObject>();
    /// <summary>
    /// Index of the column currently snapped to; it also indexes mDotList.
    /// </summary>
    private int mCenterId;
    /// <summary>
    /// float.MinValue is the sentinel for "no snap animation running".
    /// </summary>
    private float mTargetPos = float.MinValue;
    private float mStartPos;
    private float mTimer;
    /// <summary>
    /// Target of the last snap; OnRelease falls back to it when no column is found.
    /// </summary>
    private float mCenterPos;
    /// <summary>
    /// True only for a drag that OnBeginDrag accepted. mBeginDrag below is set for every drag,
    /// accepted or not, until EndDrag.
    /// </summary>
    private bool mIsDragging;
    private bool mBeginDrag;
    /// <summary>
    /// Idle time accumulated toward SlideDelay; reset on each drag and after each auto-slide.
    /// </summary>
    private float mAutoTimer;
    /// <summary>
    /// While false, SetShowButton keeps both buttons hidden.
    /// </summary>
    private bool isActiveButton = false;
    private bool isMoving = false;

    public int GetCenterId
    {
        get { return this.mCenterId; }
    }

    public void Setup()
    {
        var go = this.mScroolRect.gameObject;
        // Reuses an existing EventTrigger. Each Setup call appends one more EndDrag and one more
        // BeginDrag entry.
        var trigger = go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>();
        var triggers = trigger.triggers;

        this.mScroolRect.movementType = ScrollRect.MovementType.Unrestricted;

        var entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.EndDrag;
        entry.callback.AddListener(this.OnRelease);
        triggers.Add(entry);
        entry = null;

        entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.BeginDrag;
        entry.callback.AddListener(this.OnBeginDrag);
        triggers.Add(entry);
        entry = null;

        this.mColumnList.Clear();

        // Every child becomes a column whose Id equals its sibling index.
        for (int i = 0; i < this.transform.childCount; ++i)
        {
            var data = new Column();
            data.Id = i;
            data.Rect = this.transform.GetChild(i).GetComponent<RectTransform>();
            this.mColumnList.Add(data);

            if (this.UseSelectDod)
            {
                // Each dot is a new object under the ScrollRect, with an Image using the off
                // sprite and a DotSize-square size.
                var dod = new GameObject();
                dod.transform.SetParent(this.mScroolRect.transform);
                dod.name = "Dot";
                var scale = dod.transform.localScale;
                scale.x = scale.y = 1;
                dod.transform.localScale = scale;
                var img = dod.AddComponent<Image>();
                img.sprite = this.DotOffSprite;
                var rt = dod.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(this.DotSize, this.DotSize);

                if (this.mDotList != null)
                {
                    this.mDotList.Add(dod);
                }
            }
            else
            {
                // Without dots the list is set to null, and every later dot update checks for
                // null.
                this.mDotList = null;
            }
        }

        // Picks the column whose position plus the content offset is nearest 0. The MaxValue start
        // makes the first column win the first comparison. For example, with content x = -200 and
        // children at 0, 200 and 400, the sums are -200, 0 and 200, so id 1 is chosen.
        var min = float.MaxValue;
        this.mCenterPos = 0;

        foreach (var col in this.mColumnList)
        {
            if (this.mIsVertical)
            {
                var addr = Mathf.Abs(min + this.transform.localPosition.y);

                if (Mathf.Abs(col.Rect.transform.localPosition.y + this.transform.localPosition.y) < addr)
                {
                    this.mCenterId = col.Id;
                    min = col.Rect.transform.localPosition.y;
                }
            }
            else
            {
                var addr = Mathf.Abs(min + this.transform.localPosition.x);

                if (Mathf.Abs(col.Rect.transform.localPosition.x + this.transform.localPosition.x) < addr)
                {
                    this.mCenterId = col.Id;
                    min = col.Rect.transform.localPosition.x;
                }
            }
        }

        if (this.UseSelectDod && this.mDotList != null)
        {
            for (var i = 0; i < this.mDotList.Count; ++i)
            {
                // Spreads the dots symmetrically around DotRoot. For example, 3 dots with DotSpace
                // 20 sit at -20, 0 and +20.
                float addr = (this.mDotList.Count - 1) / 2f;

                float range = (i - addr) * this.DotSpace;
                Vector3 pos = this.DotRoot.localPosition;

                if (this.mIsVertical)
                {
                    pos.y += range;
                }
                else
                {
                    pos.x += range;
                }

                this.mDotList[i].transform.localPosition = pos;
            }

            this.mDotList.ForEach(d => d.GetComponent<Image>().sprite = this.DotOffSprite);
            this.mDotList[this.mCenterId].GetComponent<Image>().sprite = this.DotOnSprite;
        }
    }

    private void OnBeginDrag(BaseEventData arg0)
    {
        this.mBeginDrag = true;

        // A drag that starts while a snap is running and no accepted drag is active is ignored.
        // Only mBeginDrag records it, which keeps the ScrollRect disabled until release.
        if (this.isMoving && !this.mIsDragging)
        {
            // 移動途中なら何もしない
            return;
        }

        this.mAutoTimer = 0;
        this.mTimer = 0;
        this.mStartPos = 0;
        // Setting the sentinel stops any easing, so the content follows the finger.
        this.mTargetPos = float.MinValue;
        this.mIsDragging = true;

        // Hides the buttons, which also sets isMoving; because mIsDragging is now true,
        // UpdateSpring still leaves the ScrollRect enabled.
        this.SetShowButton(false);
    }

    private void OnRelease(BaseEventData arg0)
    {
        this.mBeginDrag = false;

        // Releases of drags refused in OnBeginDrag are ignored.
        if (!this.mIsDragging)
        {
            return;
        }

        // y holds the content position on whichever axis is in use.
        float y = this.mIsVertical ? this.transform.localPosition.y : this.transform.localPosition.x;
        this.mIsDragging = false;

        // #Account ScrollBarがもし正常に機能していないのなら、この処理を疑ってください
        float min = float.MaxValue;
        int min_id = -1;

        foreach (var col in this.mColumnList)
        {
            // A column is centred when the content sits at its negated position. For example, a
            // column at x = 200 with the content at x = -180 gives a distance of 20.
            var diff = this.mIsVertical ? System.Math.Abs(-col.Rect.localPosition.y - y) : System.Math.Abs(-col.Rect.localPosition.x - y);

            // たまに挙動がおかしくなるので中心から１移動の時と、一番最初と一番最後の差に当たる時は１よりも少ない値をかけて弾性を疑似的に世華してもらう
            if ((System.Math.Abs(this.mCenterId - col.Id) == 1)
                    || (System.Math.Abs(this.mCenterId - col.Id) == (this.mColumnList.Count - 1))
                    || (((this.mCenterId == 0) && (y > 0)) || ((this.mCenterId == (this.mColumnList.Count - 1)) && (y < -col.Rect.localPosition.y))))
            {
                // Shrinks the distance for the direct neighbours of the current centre, for the
                // column at the wrap-around distance (first to last), and for every column when
                // the content is pulled past the first column or past the last one.
                diff *= 1.0f - (this.SpringLaxly - 0.001f);
            }

            // Strict comparison, so ties go to the lower id; min_id stays -1 only when there are
            // no columns.
            if (diff < min)
            {
                min = diff;
                min_id = col.Id;
            }
        }

        this.SetTarget(min_id);
    }

    /// <summary>
    /// Quadratic ease-out: it returns b at t = 0 and b + c at t = d, and at t = d/2 it has covered
    /// three quarters, giving b + 0.75c.
    /// </summary>
    private float easeOutQuad(float t, float b, float c, float d)
    {
        return -c * (t /= d) * (t - 2) + b;
    }

    public void UpdateSpring()
    {
        // ゴミ画面でのスクロールRectの動き制限(ドラッグ操作中のみ可能)
        if (this.mScroolRect.enabled)
        {
            if (this.isMoving && !this.mIsDragging)
            {
                this.mScroolRect.enabled = false;
            }
        }
        else
        {
            // The ScrollRect is switched back on only when no snap is running and no drag is
            // pending.
            if (!this.isMoving && !this.mBeginDrag)
            {
                this.mScroolRect.enabled = true;
            }
        }

        if (this.mTargetPos != float.MinValue)
        {
            this.mTimer += Time.deltaTime;
            // The change -(start + target) makes the easing end at -target, the negated column
            // position. For example, with start -180 and target 200 the change is -20: the value
            // is -195 at 0.125 seconds and -200 at the end.
            float value = this.easeOutQuad(this.mTimer, this.mStartPos, -(this.mStartPos + this.mTargetPos), 0.25f);

            // After 0.25 seconds the state is cleared and the buttons are shown again, which also
            // clears isMoving.
            if (0.25f <= this.mTimer)
            {
                this.mTimer = 0;
                this.mStartPos = 0;
                this.mTargetPos = float.MinValue;
                this.SetShowButton(true);
            }
            else
            {
                var pos = this.transform.localPosition;

                if (this.mIsVertical)
                {
                    pos.y = value;
                }
                else
                {
                    pos.x = value;
                }

                this.transform.localPosition = pos;
            }
        }
        else
        {
            // Auto-slide only counts while nothing is animating and no accepted drag is active.
            if (!this.mIsDragging)
            {
                if (this.SlideType != AutoSlideType.NONE)
                {
                    this.mAutoTimer += Time.deltaTime;

                    if (this.SlideDelay < this.mAutoTimer)
                    {
                        this.mAutoTimer = 0;

                        // Wraps around: FORWARD from the last column goes to 0, and BEHIND from
                        // column 0 goes to the last column.
                        int id = this.SlideType == AutoSlideType.FORWARD ? this.mCenterId + 1 : this.mCenterId - 1;

                        if (id < 0)
                        {
                            id = this.mColumnList.Count - 1;
                        }
                        else if (this.mColumnList.Count <= id)
                        {
                            id = 0;
                        }

                        this.mCenterId = id;
                        this.mTargetPos = this.mIsVertical ? this.mColumnList[id].Rect.transform.localPosition.y : this.mColumnList[id].Rect.transform.localPosition.x;
                        this.mCenterPos = this.mTargetPos;
                        // Starts the ease from the current content position, the same way
                        // SetTarget does.
                        this.mStartPos = this.mIsVertical ? this.transform.localPosition.y : this.transform.localPosition.x;

                        if (this.mDotList != null)
                        {
                            this.mDotList.ForEach(d => d.GetComponent<Image>().sprite = this.DotOffSprite);
                            this.mDotList[this.mCenterId].GetComponent<Image>().sprite = this.DotOnSprite;
                        }
                    }
                }
            }
        }
    }

    public void OnClickNextButton()
    {
        // 次へボタンを押した時
        SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);

        // No bounds check here; SetShowButton shows Next only when a later column exists.
        this.SetTarget(this.mCenterId + 1);
    }

    public void OnClickPrevButton()
    {
        // 前へボタンを押した時
        SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);

        // Likewise, Prev is shown only when mCenterId > 0.
        this.SetTarget(this.mCenterId - 1);
    }

    private void SetTarget(int minId)
    {
        // Hides the buttons, which marks a move as in progress until UpdateSpring finishes it.
        this.SetShowButton(false);

        // -1 from OnRelease falls back to the previous target.
        if (minId != -1)
        {
            this.mTargetPos = this.mIsVertical ? this.mColumnList[minId].Rect.transform.localPosition.y : this.mColumnList[minId].Rect.transform.localPosition.x;
        }
        else
        {
            this.mTargetPos = this.mCenterPos;
        }

        if (this.mDotList != null)
        {
            this.mDotList.ForEach(d => d.GetComponent<Image>().sprite = this.DotOffSprite);
            this.mDotList[minId].GetComponent<Image>().sprite = this.DotOnSprite;
        }

        this.mCenterId = minId;

        //// 更新
        this.mTimer = 0;
        // The ease starts from wherever the content is now.
        this.mStartPos = this.mIsVertical ? this.transform.localPosition.y : this.transform.localPosition.x;
        this.mCenterPos = this.mTargetPos;
        // Stops the ScrollRect's inertia so it does not fight the eased position.
        this.mScroolRect.StopMovement();
    }

    /// <summary>
    /// 外からボタンの表示非表示を制御できるようにする
    /// </summary>
    public void SetActiveButton(bool value)
    {
        // Remembered so that SetShowButton(true) at the end of each snap knows whether buttons may
        // appear.
        this.isActiveButton = value;
        this.SetShowButton(value);
    }

    private void SetShowButton(bool value)
    {
        // isMoving follows value: hiding the buttons for a move means a move is in progress. With no buttons
        // assigned, isMoving is never changed.
        if (this.nextButton != null)
        {
            // Buttons appear only when allowed and requested: Next when a later column exists,
            // Prev when an earlier one does.
            if (this.isActiveButton && value)
            {
                this.nextButton.SetActive(this.mCenterId < this.mColumnList.Count - 1);
                this.isMoving = false;
            }
            else
            {
                this.nextButton.SetActive(false);
                this.isMoving = !value;
            }
        }

        if (this.prevButton != null)
        {
            if (this.isActiveButton && value)
            {
                this.prevButton.SetActive(this.mCenterId > 0);
                this.isMoving = false;
            }
            else
            {
                this.prevButton.SetActive(false);
                this.isMoving = !value;
            }
        }
    }

    public void SetCenterId(int id)
    {
        // Only sets the index; it does not move the content or update the dots or buttons.
        this.mCenterId = id;
    }

    //// OSマルチタスクしたときにもOnReleaseの呼び出しを追加します
    private void OnApplicationPause(bool pauseStatus)
    {
        // On resume, a drag that began without a matching EndDrag is finished through OnRelease,
        // so the content snaps to a column.
        if (!pauseStatus)
        {
            if (this.mBeginDrag)
            {
                this.OnRelease(new PointerEventData(EventSystem.current));
            }
        }
    }
}
