/*
 * Turns a horizontal ScrollRect into a paged carousel that can wrap around and always comes to
 * rest with one child centred. Refresh measures the active children and turns horizontal scrolling
 * on only when they are wider than the viewport. While scrolling is on, each Update moves
 * off-screen children to the other end when looping, picks the child nearest the centre on the
 * side of travel, and eases the content toward that child after a drag ends or Move is called. The
 * ScrollRect is disabled during that easing and re-enabled when it finishes, when onStopCenter
 * reports the centred index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Farm
{
    /// <summary>
    /// スクロールアンドループ.
    /// </summary>
    public class ScrollSnapAndLoop : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// ループさせるか.
        /// </summary>
        [SerializeField]
        private bool loop;

        /// <summary>
        /// スクロールを止めるか.
        /// </summary>
        [SerializeField]
        private bool snap = true;

        /// <summary>
        /// スナップの速さ.
        /// </summary>
        [SerializeField]
        private float snapSpeed = 7;

        /// <summary>
        /// 止まるしきい値.
        /// </summary>
        [SerializeField]
        private float snapThreshold = 2000;

        /// <summary>
        /// 中央が変更されたときの処理
        /// </summary>
        public CenterChangedEvent onCenterChanged = new CenterChangedEvent();

        /// <summary>
        /// 停止時の処理.
        /// </summary>
        public StopCenterEvent onStopCenter = new StopCenterEvent();

        /// <summary>
        /// スクロールレクト.
        /// </summary>
        private ScrollRect scrollRect;
    
        /// <summary>
        /// ビューの幅.
        /// </summary>
        private float viewWidth;

        /// <summary>
        /// コンテンツの幅.
        /// </summary>
        private float contentWidth;
    
        /// <summary>
        /// 動かすコンテンツ.
        /// </summary>
        private RectTransform content;
    
        /// <summary>
        /// レイアウトグループ.
        /// </summary>
        private HorizontalLayoutGroup layoutGroup;
    
        /// <summary>
        /// スクロール方向.
        /// </summary>
        private int direction = 1;

        /// <summary>
        /// アイテムの数.
        /// </summary>
        private int itemCount;
    
        /// <summary>
        /// ドラッグしてるか.
        /// </summary>
        private bool isDrag;
        
        /// <summary>
        /// 現在の中央.
        /// </summary>
        protected int centerIndex;

        /// <summary>
        /// 既存の位置に戻る.
        /// </summary>
        private bool isSnapping;

        /// <summary>
        /// コンテンツ.
        /// </summary>
        private List<RectTransform> children = new List<RectTransform>();

        /// <summary>
        /// 初期化.
        /// </summary>
        private void Awake()
        {
            scrollRect = GetComponent<ScrollRect>();
            content = scrollRect.content;
            // Width and layout group are cached once here, and Refresh and Reposition rely on
            // them.
            viewWidth = scrollRect.viewport.sizeDelta.x;
            layoutGroup = content.GetComponent<HorizontalLayoutGroup>();
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        private void Start()
        {
        }
    
        /// <summary>
        /// 更新.
        /// </summary>
        private void Update()
        {
            // Update does nothing while horizontal scrolling is off; Init turns it off, and
            // Refresh turns it on only when content overflows.
            if (!scrollRect.horizontal)
            {
                return;
            }

            this.Reposition();
            this.CheckCenter();
            this.Snap();
        }

        /// <summary>
        /// Raises the application pause event.
        /// </summary>
        /// <param name="pauseStatus">If set to <c>true</c>, pause status.</param>
        private void OnApplicationPause(bool pauseStatus)
        {
            // Runs only on resume while a drag was in progress. It ends that drag so the content
            // snaps instead of staying where it was left.
            if (pauseStatus || !isDrag)
            {
                return;
            }

            this.OnEndDrag(new PointerEventData(EventSystem.current));
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        public void Init()
        {
            // Clearing the child list and stopping scrolling keeps Update idle until Refresh
            // measures again.
            children.Clear();
            itemCount = 0;
            
            scrollRect.horizontal = false;
            direction = 0;
            // A snap left pending while scrolling was off (one page) does not run on the new pages.
            isSnapping = false;
        }

        /// <summary>
        /// 更新表示.
        /// </summary>
        public void Refresh(bool reposition = false)
        {
            itemCount = 0;
            contentWidth = 0.0f;
            children.Clear();

            // RectTransformのみ取り出す
            for (int i = 0; i < content.childCount; ++i)
            {
                RectTransform child = (RectTransform)content.GetChild(i);

                if (!child.gameObject.activeSelf)
                {
                    continue;
                }

                // Only active children count. Example: three 600-wide children with spacing 20
                // give 600*3 + 20*2 = 1840, so with a 640 viewport scrolling is turned on.
                this.contentWidth += child.sizeDelta.x;
                itemCount++;
                children.Add(child);
            }

            this.contentWidth += (layoutGroup).spacing *  (itemCount - 1);

            if (contentWidth > viewWidth)
            {
                scrollRect.horizontal = true;
            }
            else
            {
                scrollRect.horizontal = false;
            }

            if (contentWidth <= viewWidth)
            {
                // Content that fits is pinned at anchored x 0. With reposition, overflowing
                // content is aligned to the first child instead.
                Utility.SetAnchoredPosition(content, 0, float.NaN);
            }
            else if (reposition)
            {
                centerIndex = 0;
                // Placing the content at minus a child's local x puts that child at the alignment
                // point that Snap and SetCenter also use.
                Utility.SetLocalPosition(content, -children[centerIndex].localPosition.x, float.NaN, float.NaN);
            }
        }

        /// <summary>
        /// 中央のIndex.
        /// </summary>
        /// <param name="index">Index.</param>
        public void SetCenter(int index)
        {
            // Jumps without easing and marks a snap as pending. On the next Update, if scrolling
            // is on, CheckCenter picks this child and Snap finishes at once, raising onStopCenter.
            // children must already have been filled by Refresh.
            Utility.SetLocalPosition(content, -children[index].localPosition.x, float.NaN, float.NaN);
            isSnapping = true;
        }

        /// <summary>
        /// 移動.
        /// </summary>
        /// <param name="direction">方向.</param>
        public void Move(int direction)
        {
            // ドラッグ中ならスナップを開始しない
            if (this.isDrag)
            {
                return;
            }

            // スナップ開始
            this.direction = direction;
            isSnapping = true;
            // Disabling the ScrollRect stops it from moving the content while Snap eases it.
            scrollRect.enabled = false;

            // 方向の符号だけ少し動かす
            float x = content.localPosition.x + direction / Mathf.Abs(direction);
            // The content is nudged by exactly one unit in the sign of direction. This puts the
            // current centre child on the wrong side for GetCenterIndex, so its neighbour becomes
            // the target.
            Utility.SetLocalPosition(content, x, float.NaN, float.NaN);
        }
    
        /// <summary>
        /// コンテンツパディング取得.
        /// </summary>
        /// <returns>コンテンツのパディング.</returns>
        /// <param name="child">子.</param>
        private int GetPadding(RectTransform child)
        {
            // Half of the viewport width left beside the child, rounded: a 640 viewport and a 600
            // child give 20.
            return Mathf.RoundToInt((this.viewWidth - child.sizeDelta.x) * 0.5f);
        }

        /// <summary>
        /// ドラッグ中か戻りきってないか.
        /// </summary>
        /// <returns><c>true</c>, if drag or is snapping was ised, <c>false</c> otherwise.</returns>
        public bool IsDragOrIsSnapping()
        {
            return this.isDrag || this.isSnapping;
        }

        /// <summary>
        /// 再配置.
        /// </summary>
        private void Reposition()
        {
            if (!loop)
            {
                return;
            }

            foreach (RectTransform child in children)
            {
                // コンテンツ位置からの距離
                float delta = content.localPosition.x - (-child.localPosition.x);
                // delta is the child's offset from the alignment point, 0 when centred. Moving by
                // contentWidth plus one spacing sends a child one full cycle to the other end.
                // Example with 600-wide children, spacing 20 and a 640 viewport: a child at delta
                // -1240 is off the left (-1240 + 300 < -320), and a move of 1860 brings it to 620,
                // which is closer, so it moves.
                float move = contentWidth + this.layoutGroup.spacing;

                if (delta + child.sizeDelta.x * 0.5f < -this.viewWidth * 0.5f)  // 左からはみだし
                {
                    // The move is made only when it brings the child nearer the alignment point.
                    if (Mathf.Abs(delta + move) < Mathf.Abs(delta))
                    {
                        Utility.SetLocalPosition(child, child.localPosition.x + move, float.NaN, float.NaN);
                    }
                }
                else if (delta - child.sizeDelta.x * 0.5f > this.viewWidth * 0.5f)  // 右からはみだし
                {
                    if (Mathf.Abs(delta - move) < Mathf.Abs(delta))
                    {
                        Utility.SetLocalPosition(child, child.localPosition.x - move, float.NaN, float.NaN);
                    }
                }
            }
        }

        /// <summary>
        /// 止まる処理.
        /// </summary>
        private void Snap()
        {
            if (!snap)
            {
                return;
            }
            if (this.children.Count == 0)
            {
                return;
            }
            if (isDrag)
            {
                return;
            }

            if (!this.isSnapping)
            {
                return;
            }

            // 一定量スピードが出ている間はスナップしない.
            if (Mathf.Abs(scrollRect.velocity.x) > this.snapThreshold)
            {
                return;
            }

            // Easing starts only once the velocity is at most snapThreshold. The velocity is then
            // zeroed so leftover momentum does not compete with the easing.
            scrollRect.velocity = Vector2.zero;

            RectTransform child = this.children[centerIndex];

            // 一個一個動かす
            float distance = -child.localPosition.x;

            // Each frame covers deltaTime * snapSpeed of the remaining distance; at 60 fps and
            // speed 7 that is about 12%. Within one unit, the content is placed exactly, direction
            // is cleared, the ScrollRect is re-enabled and onStopCenter receives centerIndex.
            float x = Mathf.Lerp(content.localPosition.x, distance, Time.deltaTime * this.snapSpeed);
            if (Mathf.Abs(x - distance) < 1.0f)
            {
                Utility.SetLocalPosition(content, distance, float.NaN, float.NaN);
                direction = 0;
                this.isSnapping = false;
                scrollRect.enabled = true;

                if (this.onStopCenter != null)
                {
                    this.onStopCenter.Invoke(this.centerIndex);
                }
            }
            else
            {
                Utility.SetLocalPosition(content, x, float.NaN, float.NaN);
            }
        }
    
        /// <summary>
        /// 最も中央の人のIndexを取得する.
        /// </summary>
        /// <returns>最も中央の人のIndex.</returns>
        private int GetCenterIndex()
        {
            float minDistance = float.MaxValue;
            // Starting from the current centre means it is kept when no child qualifies.
            int index = centerIndex;

            for (int i = 0; i < children.Count; ++i)
            {
                float distance = -content.localPosition.x - children[i].localPosition.x;
                // With a direction set, only children on that side count: direction > 0 keeps
                // distance >= 0. After Move(1), the old centre sits at distance -1 and is skipped,
                // so the nearest child with a smaller local x wins. Direction 0 allows every
                // child.
                if (direction != 0 && (distance >= 0) != (direction > 0))
                {
                    continue;
                }

                // 最近接のやつしか選ばないよん
                float d = Mathf.Abs(distance);
                // Ties go to the later index, since only strictly greater distances are skipped.
                if (d > minDistance)
                {
                    continue;
                }

                minDistance = d;
                index = i;
            }

            return index;
        }
    
        /// <summary>
        /// 中央の人を調べる.
        /// </summary>
        private void CheckCenter()
        {
            int index = this.GetCenterIndex();

            // 前回のやつと異なる時は変更処理
            if (index != centerIndex)
            {
                if (this.onCenterChanged != null)
                {
                    // -1とか3とか返ってくる状態を正規化する
                    int normIndex = index % itemCount;
                    this.onCenterChanged.Invoke(normIndex);
                }

                // centerIndex keeps the raw index, and Snap uses it to read children.
                centerIndex = index;
            }
        }

        /// <summary>
        /// ドラッグ開始時に呼ばれる.
        /// </summary>
        /// <param name="eventData">イベントデータ.</param>
        public void OnBeginDrag(PointerEventData eventData)
        {
            isDrag = true;
        }

        /// <summary>
        /// ドラッグ終了時に呼ばれる.
        /// </summary>
        /// <param name="eventData">イベントデータ.</param>
        public void OnEndDrag(PointerEventData eventData)
        {
            isDrag = false;
            this.isSnapping = true;
            // CompareTo turns the release velocity into -1, 0 or 1. A flick therefore picks the
            // side of travel, while a still release lets GetCenterIndex take the nearest child on
            // either side.
            this.direction = scrollRect.velocity.x.CompareTo(0);
            scrollRect.enabled = false;
        }

        /// <summary>
        /// 中央変更イベント型.
        /// </summary>
        [System.Serializable]
        public class CenterChangedEvent : UnityEvent<int> { }

        /// <summary>
        /// 停止時のイベント型.
        /// </summary>
        [System.Serializable]
        public class StopCenterEvent : UnityEvent<int> { }
    }

}
