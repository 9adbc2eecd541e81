/*
 * Extends Unity's ScrollRect so that horizontal scrolling snaps to whole pages. Reset counts the
 * pages from the LayoutElements under content and returns to page 0. horizontalIndex is the
 * current page, and targetPosition is the normalized position it maps to. Arrow buttons and drags
 * change the index, and Update eases normalizedPosition toward the target whenever no drag is
 * running. The arrow, NEXT and OK buttons are hidden while the view moves and are shown again by
 * SetActiveButton(true) once it rests.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game.Sound;

namespace Tutorial {
    /// <summary>
    /// ページのスクロールを管理するクラスです。
    /// </summary>
    public class PageScrollRect : ScrollRect {
        /// <summary>スクロールバー</summary>
        [SerializeField] private Image[] pageIcons = null;         // スクロールバー
        /// <summary>アクティブバー</summary>
        [SerializeField] private Sprite activePageIcon = null;     // アクティブバー
        /// <summary>非アクティブバー</summary>
        [SerializeField] private Sprite noactivePageIcon = null;   // 非アクティブバー
        /// <summary>右矢印ボタン</summary>
        [SerializeField] private GameObject rightButton = null;    // 右矢印ボタン
        /// <summary>左矢印ボタン</summary>
        [SerializeField] private GameObject leftButton = null;     // 左矢印ボタン
        /// <summary>OKボタン</summary>
        [SerializeField] private GameObject okButton = null;       // OKボタン
        /// <summary>NEXTボタン</summary>
        [SerializeField] private GameObject nextButton = null;     // NEXTボタン

        /// <summary>スクロールの滑らか度合い</summary>
        [SerializeField] private float smooth = 10f;     

        /// <summary>ドラッグ中かどうか</summary>
        private bool dragging = false;
        /// <summary>ドラッグ開始時間</summary>
        private float beginDragTime;
        /// <summary>ドラッグ開始時の移動量</summary>
        private Vector2 beginDragDelta;

        /// <summary>スクロール先のパネルの配列の要素番号</summary>
        private int horizontalIndex;
        /// <summary>スクロールの終着点</summary>
        private Vector2 targetPosition;
        /// <summary>ページ数</summary>
        private int horizontalPageNumber;
        /// <summary>
        /// When true, the NEXT button stays hidden and the OK button is shown on every page instead
        /// of only the last.
        /// </summary>
        private bool notUseNext = false;
        
        /// <summary>
        /// 現在のページ番号を取得する
        /// </summary>
        public int NowPageNumber {
            get {
                return horizontalIndex;
            }
        }

        /// <summary>
        /// 最大のページ番号を取得する
        /// </summary>
        public int MaxPageNumber {
            get {
                return horizontalPageNumber;
            }
        }

        public bool NotUseNext {
            get {
                return notUseNext;
            }
            set {
                notUseNext = value;
            }

        }

        /// <summary>
        /// GetComponentsInChildren searches content itself as well as every descendant, nested ones
        /// included, and each LayoutElement found counts as one page. Awake and allReset both run
        /// this.
        /// </summary>
        public void Reset() {
            notUseNext = false;
            LayoutElement[] layout = this.content.GetComponentsInChildren<LayoutElement>();
            if (layout != null) {
                horizontalPageNumber = layout.Length;
                if (this.pageIcons != null) {
                    for (int i = 0; i < pageIcons.Length; i++) {
                        // Icons beyond the page count are hidden, and only the first is marked
                        // active, matching the return to page 0 below.
                        pageIcons[i].gameObject.SetActive(i < horizontalPageNumber );
                        pageIcons[i].sprite = (i == 0 ? activePageIcon : noactivePageIcon);
                    }
                }
            }
            // With zero or one page the component disables itself, so Update stops easing and
            // ScrollRect's drag handling no longer moves the content.
            this.enabled = (horizontalPageNumber <= 1 ? false : true);
            targetPosition = Vector2.zero;
            this.normalizedPosition = targetPosition;
            horizontalIndex = 0;

            SetActiveButton(true);

        }

        /// <summary>
        /// 右スクロールを行います。
        /// </summary>
        public void OnClickNextArrow() {
            SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);

            OnClickNextButton();

        }

        /// <summary>
        /// 左スクロールを行います。
        /// </summary>
        public void OnClickPrevArrow() {
            SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);

            // There is no lower bound here. SetActiveButton hides the left arrow on page 0, so
            // this button cannot push the index below 0.
            horizontalIndex--;
            targetPosition = GetSnapPosition();
            SetPageIcon();

            SetActiveButton(false);

        }

        /// <summary>
        /// 右スクロールを行います。
        /// </summary>
        public void OnClickNextButton() {
            // There is no upper bound either; the right arrow and NEXT are hidden on the last
            // page.
            horizontalIndex++;
            targetPosition = GetSnapPosition();
            SetPageIcon();

            SetActiveButton(false);

        }

        /// <summary>
        /// イベントシステムのIBeginDragHandlerのインターフェイスを使った、ドラッグ開始を検知して呼ばれるイベントです。
        /// <param name="eventData">イベントデータ</param>
        /// </summary>
        public override void OnBeginDrag(PointerEventData eventData) {
            base.OnBeginDrag(eventData);

            dragging = true;
            beginDragTime   = Time.time;
            // Only the pointer delta of the drag's first event is kept, so a flick's direction
            // comes from how the drag started, not from its total travel.
            beginDragDelta  = eventData.delta;

            SetActiveButton(false);
         }

        /// <summary>
        /// イベントシステムのIEndBeginDragHandlerのインターフェイスを使った、ドラッグ終了を検知して呼ばれるイベントです。
        /// <param name="eventData">イベントデータ</param>
        /// </summary>
        public override void OnEndDrag(PointerEventData eventData) {
            base.OnEndDrag(eventData);

            float dragTime = Time.time - beginDragTime;
            // スワイプ（0.25秒以内のドラッグ）
            if (dragTime < 0.25f) {
                // A drag under 0.25 s counts as a flick: a positive x delta goes back one page,
                // a negative one forward one, clamped to the ends.
                if (beginDragDelta.x >= 5f && horizontalIndex > 0) {
                    horizontalIndex--;

                } else if (beginDragDelta.x <= -5f && horizontalIndex < (horizontalPageNumber - 1)) {
                    horizontalIndex++;

                }
                targetPosition = GetSnapPosition();
            } else {
                // A slower drag settles on whichever page is nearest the current position, as
                // found by UpdateIndex.
                UpdateIndex();

                // ストップ中央で止まる場合
                targetPosition = GetSnapPosition();
            }

            SetPageIcon();

            dragging = false;

            // If the drag ended exactly on the target, Update never moves the view and so never
            // shows the buttons again, so they are shown here.
            if (normalizedPosition.x == targetPosition.x) {
                SetActiveButton(true);
            }
        }

        /// <summary>
        /// Monobehaviourのイベント関数で、オブジェクトがアクティブになった時に呼ばれます。
        /// </summary>
        private void Awake() {
            Reset();
        }


        /// <summary>
        /// Monobehaviourのイベント関数で、毎フレーム呼ばれます。
        /// </summary>
        private void Update() {
            if (!dragging) {
                if (normalizedPosition.x != targetPosition.x) {
                    // Each frame covers the fraction smooth × unscaled delta time of the remaining
                    // distance. With smooth at 10 and 60 fps that is about 0.17 of the gap, so the
                    // motion slows as it nears the page.
                    normalizedPosition = Vector2.Lerp(normalizedPosition, targetPosition, smooth * Time.unscaledDeltaTime);
                    // Once within 0.009 the position is set exactly to the target, which ends the
                    // easing, and the buttons return.
                    if (Mathf.Abs(normalizedPosition.x - targetPosition.x) < 0.009f) {
                        normalizedPosition = targetPosition;
                        SetActiveButton(true);
                    }
                }
            }
        }

        /// <summary>
        /// ページアイコンを設定します。
        /// </summary>
        private void SetPageIcon() {
            if (pageIcons == null) {
                return;
            }

            // The loop runs over the page count, not over the icon array, so pageIcons must hold
            // at least horizontalPageNumber entries.
            for (int i = 0; i < horizontalPageNumber; i++) {
                pageIcons[i].sprite = (i ==  horizontalIndex ? activePageIcon : noactivePageIcon);
            }
        }

        /// <summary>
        /// ボタンのアクティブの設定を行います。
        /// </summary>
        public void SetActiveButton(bool active) {
            if (rightButton != null) {
                // Passing false hides every button. Passing true shows each one only where it
                // applies: right on any page but the last, left on any page but the first, NEXT
                // before the last page unless notUseNext is set, and OK on the last page, or on
                // every page when notUseNext is set.
                if (horizontalPageNumber <= 1 || horizontalIndex == (horizontalPageNumber - 1)) {
                    rightButton.SetActive(false);
                } else {
                    rightButton.SetActive(active);
                }
            }

            if (leftButton != null) {
                if (horizontalPageNumber <= 1 || horizontalIndex == 0) {
                    leftButton.SetActive(false);
                } else {
                    leftButton.SetActive(active);
                }
            }

            if (nextButton != null) {
                if (horizontalIndex < (horizontalPageNumber - 1)) {
                    if (notUseNext == false) {
                        nextButton.SetActive(active);
                    } else {
                        nextButton.SetActive(false);
                    }
                } else {
                    nextButton.SetActive(false);
                }
            }

            if (okButton != null) {
                if (notUseNext == true) {
                    okButton.SetActive(active);
                } else if (horizontalIndex == (horizontalPageNumber - 1)) {
                    okButton.SetActive(active);
                } else {
                    okButton.SetActive(false);
                }
            }

        }

        /// <summary>
        /// スクロールが引っかかる場所を求めます
        /// <returns>スクロールが引っかかる地点</returns>
        /// </summary>
        protected Vector2 GetSnapPosition() {
            Vector2 snapPosition = Vector2.zero;

            // 水平スクロール
            if (horizontal && horizontalPageNumber > 1) {
                // The page index maps linearly onto 0 to 1: with 5 pages, page 2 gives 2 / 4 =
                // 0.5. The vertical component is always 0.
                snapPosition.x = (float)horizontalIndex / (horizontalPageNumber - 1);
            } else {
                snapPosition.x = 0f;
            }

            return snapPosition;
        }

        /// <summary>
        /// スクロールが引っかかる場所を求めます
        /// </summary>
        protected void UpdateIndex() {
            int i = 0;
            // 水平スクロール
            if (horizontal && horizontalPageNumber > 1) {
                i = horizontalPageNumber - 1;
                float width = 1f / (horizontalPageNumber - 1);
                for (int c = 0; c < horizontalPageNumber - 1; c++) {
                    // Page limits are the midpoints between snap points. With 5 pages the width is
                    // 0.25 and the limits are 0.125, 0.375, 0.625 and 0.875, so x = 0.4 picks page
                    // 2, and anything above 0.875 falls through to the last page. With one page,
                    // or with horizontal scrolling off, the index is left unchanged.
                    if (normalizedPosition.x <= width / 2 + width * c) {
                        i = c;
                        break;
                    }
                }

                horizontalIndex = i;
            }
        }

        /// <summary>
        /// 再初期化を行います。
        /// </summary>
        public void allReset() {
            Reset();
            UpdateIndex();
        }
    }
}
