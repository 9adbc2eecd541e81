/*
 * Turns a ScrollRect into an endlessly looping, page-snapping horizontal carousel built from a
 * fixed pool of maxNodeNumber item copies. CreateNode builds the pool and the page icons and arms
 * a one-time measurement, which FixedUpdate performs once the content has a width. After that,
 * drags, flicks, the next and previous buttons and an optional timed auto-advance all change
 * horizontalIndex through IncrementHorizontalIndex or DecrementHorizontalIndex; these recycle the
 * item leaving one edge to the other edge and report which page it should now show. Each move is
 * followed by GetSnapPosition, and FixedUpdate eases the scroll position to that target, showing
 * the buttons again on arrival.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EventMenu.UI
{
    public class ScrollRectSnap : ScrollRect
    {
        [SerializeField]
        private float smooth = 10f;

        [SerializeField]
        private int maxNodeNumber = 5;

        [SerializeField]
        private RectTransform item;

        [SerializeField]
        private RectTransform pageIcon;

        [SerializeField]
        private RectTransform pages;

        [SerializeField]
        private Sprite glowPage;

        [SerializeField]
        private GameObject rightButton = null;

        [SerializeField]
        private GameObject leftButton = null;

        // ページアイコンを表示するか否か
        private bool mbIsViewPageIcon = true;

        // 1枚固定表示モード
        [SerializeField]
        private bool isOneFixedMode = false;

        /// <summary>
        /// Virtual position of the carousel: it changes by one per recycled item and is never
        /// wrapped, so it can go negative or past the page count.
        /// </summary>
        private int horizontalIndex = 0;
        /// <summary>
        /// Normalized scroll position to ease toward while no drag is active.
        /// </summary>
        private Vector2 targetPosition;
        private int horizontalPageNumber = 0;
        /// <summary>
        /// Normalized scroll distance of one item step, and below it the normalized offset for
        /// index zero; both are measured once in FixedUpdate.
        /// </summary>
        private float horizontalPercentPage = 0;
        private float horizontalStartPercentPage = 0;
        private bool dragging;
        /// <summary>
        /// Distance under which the eased position jumps straight to the target; changed by
        /// setDistance.
        /// </summary>
        private float mfDistance = 0.009f;

        /// <summary>
        /// Delta of the first drag event, used at release to tell the drag direction.
        /// </summary>
        private Vector2 beginDragDelta;
        [SerializeField]
        private float endDragDeltaTimeMin = 0.25f;
        [SerializeField]
        private float endDragDeltaXMin = 5f;

        private float beginDragTime;

        // プレハブから生成するプール
        private RectTransform[] items;

        private RectTransform[] pageIcons;

        //リザルト用データ
        private RectTransform[] returnItems;

        //プレイ復元用データ
        private Vector3[] resumeLocalPositions;
        /// <summary>
        /// Pool in creation order, so a later CreateNode can undo the slot rotation done by the
        /// recycle methods.
        /// </summary>
        private RectTransform[] initItems;
        private bool[] isResumeActiveItems;
        /// <summary>
        /// Set by CreateNode; the next FixedUpdate with a laid-out content measures the page step,
        /// jumps to the snap position and clears it.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// Set by SetEnable so that FixedUpdate applies the positions saved by SetDisable.
        /// </summary>
        private bool isResetPosition = false;

        /// <summary>
        /// The icon's own sprite, read from the first page icon and used for every page that isn't
        /// the current one.
        /// </summary>
        private Sprite normalPage;

        // 数
        private int number = 0;

        /// <summary>
        /// Pool slot that counts as the center; for maxNodeNumber 5 it is (5 - 1) / 2 = 2.
        /// </summary>
        private int centerNodeNumber;

        //ボタン
        private bool isActiveButton = false;

        // 通知
        private Action<int, RectTransform> centerPage = null;

        /// <summary>
        /// Called after each recycle with the item now in the center slot.
        /// </summary>
        private Action<RectTransform> onCenterItem = null;

        private int offsetPageNumber = 0;                       // ページオフセット

        // ボタン非活性の終了する時間
        private float scrollStartTime = 0f;

        // スクロール遷移の待機時間
        private float scrollWaitTime = 0f;

        /// <summary>
        /// Records when and in which direction the drag began, and hides the buttons until the next
        /// snap completes.
        /// </summary>
        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            dragging = true;
            beginDragTime = Time.time;
            beginDragDelta = eventData.delta;
            SetActiveButton( false );
        }

        // ドラック終了
        public override void OnEndDrag(PointerEventData eventData)
        {
            // Releases shorter than endDragDeltaTimeMin seconds count as a flick and move one page
            // by the first drag delta alone; longer drags move one page only if the scroll passed
            // half a step beyond the current index, because FixedUpdate has already stepped the
            // index for each full step dragged.
            base.OnEndDrag(eventData);
            float time = Time.time-beginDragTime;

            if (time < endDragDeltaTimeMin)
            {// ディレイ以下のドラックはスワイプ操作として処理する
                // A positive x delta goes back a page and a negative one goes forward; deltas
                // within plus or minus endDragDeltaXMin leave the index unchanged and just snap
                // back.
                if (beginDragDelta.x >= endDragDeltaXMin)
                {// フリック減少処理
                    DecrementHorizontalIndex(true);
                }
                else if (beginDragDelta.x <= -endDragDeltaXMin)
                {// フリック増加処理
                    IncrementHorizontalIndex(true);
                }

                SetGlowPage();
                targetPosition = GetSnapPosition();
            }
            else
            {
                if (beginDragDelta.x > 0)
                {
                    // With a step of 0.25, a start offset of -0.125 and horizontalIndex 2, the
                    // threshold is 1.5 × 0.25 - 0.125 = 0.25; releasing at or below it goes back a
                    // page.
                    if (normalizedPosition.x <= (horizontalIndex - 0.5f) * horizontalPercentPage + horizontalStartPercentPage)
                    {
                        DecrementHorizontalIndex(true);
                    }
                }
                else if (beginDragDelta.x < 0)
                {
                    if (normalizedPosition.x >= (horizontalIndex + 0.5f) * horizontalPercentPage + horizontalStartPercentPage)
                    {
                        IncrementHorizontalIndex(true);
                    }
                }

                SetGlowPage();
                targetPosition = GetSnapPosition();
            }
            dragging = false;
        }

        /// <summary>
        /// オブジェクト生成処理（イベント登録）
        /// </summary>
        /// <param name="number"></param>
        /// <param name="pageNumber"></param>
        /// <param name="centerPage"></param>
        public RectTransform[] CreateNode( int number, int pageNumber, Action<int, RectTransform> centerPage = null, Action<RectTransform> onCenterItem = null, int offsetPageNumber = 0 , float scrollWaitTime = 0f )
        {
            // Can be called again for a new count: the pool and page icons are built only on the
            // first call, and later calls reuse them.
            this.number = number;

            this.centerPage = centerPage;
            this.onCenterItem = onCenterItem;
            this.offsetPageNumber = offsetPageNumber;
            this.scrollWaitTime = scrollWaitTime;

            centerNodeNumber = (maxNodeNumber - 1) / 2;
            // Starting the index at the center slot makes the first glowing page offsetPageNumber
            // wrapped to the page count (see SetGlowPage).
            horizontalIndex = centerNodeNumber;

            if ( number == 0 )
            {
                enabled = false;
            }
            else
            {
                enabled = true;
            }

            if ( items == null )
            {
                items = new RectTransform[maxNodeNumber];
                returnItems = new RectTransform[maxNodeNumber];
                resumeLocalPositions = new Vector3[maxNodeNumber];
                initItems = new RectTransform[maxNodeNumber];
                isResumeActiveItems = new bool[maxNodeNumber];
            }
            else if( gameObject.activeSelf == true )
            {
                // When the pool already exists, toggling the object off and on runs its disable
                // and enable callbacks again.
                gameObject.SetActive(false);
                gameObject.SetActive(true);
            }

            if (pageIcon != null && pageIcons == null)
            {
                // The icon array is sized by the first pageNumber only; later calls keep that
                // length.
                pageIcons = new RectTransform[pageNumber];
            }

            for ( int i = 0; i < items.Length; i++ )
            {
                if ( items[i] == null )
                {
                    items[i] = new RectTransform();
                    items[i] = Instantiate(item);
                    items[i].name = "Node" + i;
                    items[i].SetParent(content.transform, false);
                    initItems[i] = items[i];
                }
                else
                {
                    // Restores the creation order undone by earlier recycling; the items keep
                    // their current positions.
                    items[i] = initItems[i];
                }

                if (number == 0)
                {
                    items[i].gameObject.SetActive(false);
                }
                else if( isOneFixedMode == true && number == 1 )
                {
                    // Single-page fixed mode shows only slot 2, which is the center slot when
                    // maxNodeNumber is 5.
                    if (i == 2)
                    { // 一枚だけ
                        items[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        items[i].gameObject.SetActive(false);
                    }
                }
                else
                {
                    items[i].gameObject.SetActive(true);
                }
            }

            for (int i = 0; i < returnItems.Length; i++)
            {
                // The returned array starts at the center slot: with 5 items and center 2 it holds
                // items 2, 3, 4, 0, 1.
                returnItems[i] = items[(int)Mathf.Repeat(i + centerNodeNumber, items.Length)];
            }

            for (int i = 0; i < pageIcons.Length; i++)
            {
                if (pageIcon != null && pageIcons[i] == null)
                {
                    pageIcons[i] = new RectTransform();
                    pageIcons[i] = Instantiate(pageIcon);
                    pageIcons[i].name = "Node" + i;
                    pageIcons[i].SetParent(pages.transform, false);
                    pageIcons[i].transform.localScale = pages.transform.localScale;
                }

                // Icons past the page count stay pooled but hidden.
                if (i < number)
                {
                    pageIcons[i].gameObject.SetActive(true);
                }
                else
                {
                    pageIcons[i].gameObject.SetActive(false);
                }

                if (normalPage == null)
                {
                    // Captured once from the first icon, before any glow sprite is applied.
                    normalPage = pageIcons[0].GetComponent<Image>().sprite;
                }
            }

            // 枚数を保持
            horizontalPageNumber = items.Length;
            SetGlowPage();
            // Buttons stay hidden until FixedUpdate finishes the first measurement.
            SetActiveButton( false );

            isInit = true;
            return returnItems;
        }

        /// <summary>
        /// 表示位置調整
        /// </summary>
        private void FixedUpdate()
        {
            // Nothing runs without a pool or with no pages.
            if ( items == null || number == 0 )
            {
                return;
            }
            else if( isOneFixedMode == true && number == 1)
            {// 1枚表示しかない
                // A single page in fixed mode needs no scrolling, so the component disables itself
                // once after CreateNode.
                if( isInit == true )
                {
                    enabled = false;
                    isInit = false;
                }
            }
            else
            {
                // Measurement waits until layout has given the content a width, because the step
                // is divided by the content width minus the viewport width.
                if (content.sizeDelta.x > 0)
                {
                    if (isInit == true)
                    {// 初期化
                        SetActiveButton( true );

                        var rect = transform.GetComponent<RectTransform>();
                        float contentSizeX = content.sizeDelta.x - rect.sizeDelta.x;
                        // Example: items 200 apart, content 1200 wide and viewport 400 wide give a
                        // step of 200 / 800 = 0.25; an item 200 wide gives a start offset of ((200
                        // - 400) / 2) / 800 = -0.125.
                        horizontalPercentPage = (items[1].transform.localPosition.x - items[0].transform.localPosition.x) / contentSizeX;
                        horizontalStartPercentPage = ((items[0].sizeDelta.x - rect.sizeDelta.x) / 2) / contentSizeX;
                        targetPosition = GetSnapPosition();
                        // The first position is set directly instead of eased.
                        normalizedPosition = targetPosition;
                        isInit = false;
                    }

                    if (dragging == true)
                    {
                        if (horizontal == true)
                        {
                            // While dragging, the index follows the finger: each full step past a
                            // neighbour's position recycles one item, so the pool keeps
                            // surrounding the visible area however far the drag goes.
                            while (normalizedPosition.x >= (horizontalIndex + 1) * horizontalPercentPage + horizontalStartPercentPage)
                            {
                                IncrementHorizontalIndex(true);
                            }
                            while (normalizedPosition.x <= (horizontalIndex - 1) * horizontalPercentPage + horizontalStartPercentPage)
                            {
                                DecrementHorizontalIndex(true);
                            }
                        }
                    }
                    else if (normalizedPosition != targetPosition)
                    {
                        // Moves a fixed fraction (smooth × fixed time step) of the remaining
                        // distance each step, so it slows near the target; the jump below ends the
                        // ease and shows the buttons.
                        normalizedPosition = Vector2.Lerp(normalizedPosition, targetPosition, smooth * Time.fixedDeltaTime);
                        if (Vector2.Distance(normalizedPosition, targetPosition) < mfDistance)
                        {
                            normalizedPosition = targetPosition;
                            SetActiveButton( true );
                        }
                    }
                    else if( scrollStartTime > 0f )
                    {// ボタン非活性時間が経過終了した
                        // Auto-advance: once the buttons have been shown for scrollWaitTime
                        // seconds with the scroll at rest, move forward one page and hide the
                        // buttons; when they come back, SetActiveButton arms the timer again.
                        if( Time.time - scrollStartTime >= scrollWaitTime )
                        {
                            IncrementHorizontalIndex(true);
                            SetGlowPage();
                            targetPosition = GetSnapPosition();
                            SetActiveButton( false );
                            scrollStartTime = 0f;
                        }
                    }
                }

                if ( isResetPosition == true )
                {
                    // World positions and visibility saved by SetDisable are applied here in the
                    // fixed step, not in SetEnable itself.
                    for (int i = 0; i < resumeLocalPositions.Length; i++)
                    {
                        items[i].transform.position  = resumeLocalPositions[i];
                        items[i].gameObject.SetActive(isResumeActiveItems[i]);
                    }
                    isResetPosition = false;
                }
            }
        }

        /// <summary>
        /// 次へ
        /// </summary>
	    public void OnClickNextButton()
        {
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
            // Same step as a flick: move, update the glow, set a new target and hide the buttons
            // until the snap ends.
            IncrementHorizontalIndex(true);
            SetGlowPage();
            targetPosition = GetSnapPosition();
            SetActiveButton( false );
        }

        /// <summary>
        /// 前へ
        /// </summary>
        public void OnClickPrevButton()
        {
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
            DecrementHorizontalIndex(true);
            SetGlowPage();
            targetPosition = GetSnapPosition();
            SetActiveButton( false );
        }

        /// <summary>
        /// 復元
        /// </summary>
        public void SetEnable()
        {
            if (items == null)
            {
                return;
            }

            // Only flags the restore; FixedUpdate applies it, and only while the carousel is in
            // scrolling mode with at least one page.
            isResetPosition = true;
        }

        /// <summary>
        /// 中断
        /// </summary>
        public void SetDisable()
        {
            if (items == null)
            {
                return;
            }

            // Saves world positions (not local ones) and the active states of the pool in its
            // current slot order.
            for (int i = 0; i < resumeLocalPositions.Length; i++)
            {
                resumeLocalPositions[i] = items[i].transform.position;
                isResumeActiveItems[i] = items[i].gameObject.activeSelf;
            }
        }

        /// <summary>
        /// 表示中のページ番号
        /// </summary>
        public int CurrentNodeNumber
        {
            get
            {
                // Raw index, not wrapped to the page count; GetGlowIndex gives the wrapped page.
                return horizontalIndex;
            }
        }

        /// <summary>
        /// 現在位置のnodeを取得
        /// </summary>
        public RectTransform[] Items
        {
            get
            {
                // The pool in its current slot order, which changes with every recycle.
                return items;
            }
        }

        /// <summary>
        /// ページ移動
        /// </summary>
        /// <param name="index"></param>
        public void AddHorizontalIndex( int index )
        {
            // Ignored until the first measurement in FixedUpdate has run.
            if( isInit == true )
            {
                return;
            }

            // A positive count steps backward and a negative one forward, without centerPage
            // notifications; centerNodeNumber then shifts by the same count, which changes the
            // slot given to onCenterItem and the page computed by SetGlowPage and GetGlowIndex.
            if (index > 0)
            {
                for( int i = 0; i < index; i++ )
                {
                    DecrementHorizontalIndex(false);
                }
            }
            else if( index < 0 )
            {
                for ( int i = 0; i > index; i-- )
                {
                    IncrementHorizontalIndex(false);
                }
            }

            centerNodeNumber += index;

            SetGlowPage();
        }

        public int GetGlowIndex()
        {
            // Current page without offsetPageNumber, wrapped into 0 to number - 1; for example,
            // index 6, center 2 and 3 pages give Repeat(4, 3) = 1.
            return (int)Mathf.Repeat(horizontalIndex - centerNodeNumber, number);
        }

        /// <summary>
        /// 差分データでの数量更新
        /// </summary>
        /// <param name="number"></param>
        public void SetNumber( int number )
        {
            // Updates the page count without rebuilding the pool.
            this.number = number;
            if ( number == 0 )
            {
                if ( rightButton != null )
                {
                    rightButton.SetActive( false );
                }
                if ( leftButton != null )
                {
                    leftButton.SetActive( false );
                }
                enabled = false;
                for (int i = 0; i < items.Length; i++)
                {
                    items[i].gameObject.SetActive(false);
                }
            }
            else if( isOneFixedMode == false || number != 1 )
            {
                if ( rightButton != null )
                {
                    // Buttons return to the state last set by SetActiveButton, so they stay hidden
                    // during a snap.
                    rightButton.SetActive( isActiveButton );
                }
                if ( leftButton != null )
                {
                    leftButton.SetActive( isActiveButton );
                }
                enabled = true;
                for (int i = 0; i < items.Length; i++)
                {
                    items[i].gameObject.SetActive(true);
                }
                SetGlowPage();
            }
            else
            {
                for (int i = 0; i < items.Length; i++)
                {
                    // Single page in fixed mode: only slot 2 is shown, and the glow is left as it
                    // was.
                    items[i].gameObject.SetActive(i == 2);
                }
            }

            for (var i = 0; i < pageIcons.Length; i++)
            {
                if (pageIcon != null && pageIcons[i] != null)
                {
                    if (i < number)
                    {
                        pageIcons[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        pageIcons[i].gameObject.SetActive(false);
                    }
                }
            }

            // ページアイコンを出さない場合の処理
            if( mbIsViewPageIcon == false )
            {
                // With icons switched off, every icon is hidden again, overriding the loop above.
                for (var i = 0; i < pageIcons.Length; i++)
                {
                    if (pageIcon != null && pageIcons[i] != null)
                    {
                        pageIcons[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// 移動位置算出
        /// </summary>
        /// <returns></returns>
        protected Vector2 GetSnapPosition()
        {
            // The target keeps the current y; when horizontal scrolling is off, the current
            // position is returned, so no easing happens.
            var p = Vector2.zero;
            if (horizontal && horizontalPageNumber > 0)
            {
                // With a step of 0.25, a start offset of -0.125 and horizontalIndex 3, the target
                // x is 3 × 0.25 - 0.125 = 0.625.
                p.x = horizontalIndex * horizontalPercentPage + horizontalStartPercentPage;
                p.y = normalizedPosition.y;
            }
            else
            {
                p.x = normalizedPosition.x;
                p.y = normalizedPosition.y;
            }

            return p;
        }

        /// <summary>
        /// ボタンのアクティブ
        /// </summary>
        /// <param name="active"></param>
        protected void SetActiveButton( bool active )
        {
            if ( rightButton != null )
            {
                rightButton.SetActive( active );
            }
            if ( leftButton != null )
            {
                leftButton.SetActive( active );
            }

            // Showing the buttons while scrollWaitTime is positive starts the auto-advance timer
            // checked in FixedUpdate.
            if( active == true && scrollWaitTime > 0f )
            {// 例外処理				
				scrollStartTime = Time.time;
            }

            isActiveButton = active;
        }

        /// <summary>
        /// Glowページ表示
        /// </summary>
        private void SetGlowPage()
        {
            // With icons hidden, the glow is not updated at all.
            if ( mbIsViewPageIcon == false )
            {
                return;
            }

            // Example: horizontalIndex 5, center 2, offset 1 and 3 pages give Repeat(4, 3) = 1, so
            // icon 1 glows; at least number icons must exist.
            var currentPage = (int)Mathf.Repeat(horizontalIndex - centerNodeNumber + offsetPageNumber, number);
            for (var i = 0; i < number; i++)
            {
                if (i == currentPage)
                {
                    pageIcons[i].GetComponent<Image>().sprite = glowPage;
                }
                else
                {
                    pageIcons[i].GetComponent<Image>().sprite = normalPage;
                }
            }
        }

        /// <summary>
        /// 表示位置変更（先頭Itemを末端Itemの一つ後ろに移動させる）
        /// </summary>
        private void IncrementHorizontalIndex(bool isNotice )
        {
            // Rotates the pool left: the first item moves to one spacing past the last, with the
            // spacing taken from items 0 and 1, so the row stays evenly spaced. At least two items
            // are needed.
            var tmpItem = items[0];
            var diff = items[1].transform.localPosition.x - items[0].transform.localPosition.x;
            for (var i = 1; i < items.Length; i++)
            {
                items[i - 1] = items[i];
            }

            items[items.Length - 1] = tmpItem;
            var localPos = items[items.Length - 1].transform.localPosition;
            localPos.x = items[items.Length - 2].transform.localPosition.x + diff;
            items[items.Length - 1].transform.localPosition = localPos;

            horizontalIndex++;

            if (onCenterItem != null)
            {
                // Reports the item now in the center slot.
                onCenterItem(items[(int)Mathf.Repeat(centerNodeNumber, items.Length)]);
            }

            // インデックスが 1 変わったことを通知する
            if ( isNotice == true && centerPage != null)
            {
                // Page for the item just placed at the end: with an odd pool, the end slot lies
                // centerNodeNumber slots past the center, so its page is (horizontalIndex -
                // centerNodeNumber) + centerNodeNumber.
                var index = horizontalIndex;
                if (index >= 0)
                {
                    index %= number;
                }
                else
                {
                    // Negative indices wrap upward: with 3 pages, -4 gives (3 - 4 % 3) % 3 = 2.
                    index = (number - (-index) % number) % number;
                }

                centerPage(index, items[items.Length - 1]);
            }
        }

        /// <summary>
        /// 表示位置変更（末端Itemを先頭Itemの一つ前に移動させる）
        /// </summary>
        private void DecrementHorizontalIndex(bool isSetIndex)
        {
            // Mirror of IncrementHorizontalIndex: the last item moves to one spacing before the
            // first.
            var tmpItem = items[items.Length - 1];
            var diff = items[0].transform.localPosition.x - items[1].transform.localPosition.x;
            for (var i = items.Length - 1; i > 0; i--)
            {
                items[i] = items[i - 1];
            }

            items[0] = tmpItem;
            var localPos = items[0].transform.localPosition;
            localPos.x = items[1].transform.localPosition.x + diff;
            items[0].transform.localPosition = localPos;
            
            horizontalIndex--;

            if( onCenterItem != null )
            {
                onCenterItem(items[(int)Mathf.Repeat(centerNodeNumber, items.Length)]);
            }

            // インデックスが 1 変わったことを通知する
            if (isSetIndex == true && centerPage != null)
            {
                // The new first slot lies centerNodeNumber slots before the center, hence twice
                // centerNodeNumber below horizontalIndex; with index 1 and center 2 that is -3,
                // which wraps to 0 for 3 pages.
                var index = horizontalIndex - 2 * centerNodeNumber;
                if (index >= 0)
                {
                    index %= number;
                }
                else
                {
                    index = (number - (-index) % number) % number;
                }

                centerPage(index, items[0]);
            }
        }

        /// <summary>
        /// ページアイコン表示切替
        /// </summary>
        /// <param name="isView"></param>
        public void setViewPageIcon( bool isView )
        {
            // Turning icons back on does not reactivate them here; SetNumber does that.
            mbIsViewPageIcon = isView;
            if ( mbIsViewPageIcon == false )
            {
                for (var i = 0; i < pageIcons.Length; i++)
                {
                    if (pageIcon != null && pageIcons[i] != null)
                    {
                        pageIcons[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// ドラック終了距離の設定
        /// </summary>
        /// <param name="value"></param>
        public void setDistance( float value )
        {
            // Snap threshold in normalized units, used by FixedUpdate.
            mfDistance = value;
        }
    }
}
