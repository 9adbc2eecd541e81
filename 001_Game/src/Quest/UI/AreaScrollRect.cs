/*
 * Extends ScrollRect so that horizontal scrolling snaps to pages whose normalized X positions come
 * from Init. After a drag, a short flick moves one page and a slower drag picks the nearest page;
 * the Next and Prev buttons step one page. Update eases normalizedPosition toward the chosen
 * target and shows the arrow buttons when it arrives. Each page change starts a frame count, and
 * after waitFrameCount frames nextAction receives the current page index; a new drag cancels that
 * count. Init must run before any drag or button press, because the snap positions come from it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Quest.UI
{
    /// <summary>
    /// エリアスクロールレクト.
    /// 上下スクロールなし.
    /// 左右スクロールあり.
    /// </summary>
    public class AreaScrollRect : ScrollRect
    {
        /// <summary>
        /// Easing rate per second; it is multiplied by Time.deltaTime each frame.
        /// </summary>
        [SerializeField]
        float smooth = 10;

        /// <summary>
        /// ボタンアクティブフラグを更新するフレーム数.
        /// </summary>
        [SerializeField]
        int waitFrameCount = 25;

        [SerializeField]
        GameObject rightButton;

        [SerializeField]
        GameObject leftButton;

        /// <summary>
        /// While true, Update leaves the position to the base ScrollRect drag.
        /// </summary>
        bool dragging;

        float beginDragTime;
        Vector2 beginDragDelta;

        // 横インデックス.
        int horizontalIndex;

        Vector2 targetPosition;

        // 経過フレーム数.
        int frameCount = -1;

        // 横ページ数.
        int horizontalPageNumber;

        // 通常の元のY座標配列.
        float[] normalOriginYs;

        System.Action<int> nextAction;

        // ドラッグ開始時の処理.
        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);

            dragging = true;

            beginDragTime = Time.time;
            // Only the first drag event's delta is kept; OnEndDrag uses its sign to detect a
            // flick.
            beginDragDelta = eventData.delta;

            frameCount = -1;

            SetActiveButton(false);
        }

        // ドラッグ終了時の処理.
        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);

            float changedTime = Time.time - beginDragTime;

            // A drag shorter than 0.25 s counts as a flick. A first delta of 5 or more goes back a
            // page and −5 or less goes forward, staying within 0 to horizontalPageNumber − 1;
            // smaller deltas keep the page.
            if (changedTime < 0.25f)
            {
                if (beginDragDelta.x >= 5.0f && horizontalIndex > 0)
                {
                    horizontalIndex--;
                }
                else if (beginDragDelta.x <= -5.0f && horizontalIndex < horizontalPageNumber - 1)
                {
                    horizontalIndex++;
                }
                targetPosition = GetSnapPosition();
            }
            else
            {
                // A slower drag takes the page nearest to where it was released.
                UpdateIndex();
                targetPosition = GetSnapPosition();    // ドロップした座標と一番近いページ座標を取得.
            }
            dragging = false;

            // ボタンアクティブフラグを更新.
            frameCount = 0;
            // Buttons reappear now only if the view is already on target; otherwise Update shows
            // them when the easing finishes.
            if (this.normalizedPosition.x == targetPosition.x)
            {
                SetActiveButton(true);
            }
        }

        /// <summary>
        /// 初期設定.
        /// </summary>
        /// <param name="normalOriginYs">Normalタイプの元のY座標配列.</param>
        /// <param name="emphasis">強調するインデックス.</param>
        /// <param name="number">数.</param>
        public void Init(float[] normalOriginYs, int emphasis, int number, System.Action<int> nextAction)
        {
            this.normalOriginYs = normalOriginYs;
            this.nextAction = nextAction;
            horizontalIndex = emphasis;
            horizontalPageNumber = number;
            // The start page is emphasis and the view jumps there without easing; the frame count
            // still runs, so nextAction is told the start page.
            targetPosition = GetSnapPosition();
            this.normalizedPosition = targetPosition;

            // ボタンアクティブフラグを更新.
            frameCount = 0;
            SetActiveButton(true);
        }

        /// <summary>
        /// 「Next」ボタンの処理.
        /// </summary>
        public void OnClickNextButton()
        {
            Game.Sound.SoundPlayer.PlaySe("ダイアル", false);
            // Not clamped here; SetActiveButton hides the right button on the last page and the
            // left one on the first.
            horizontalIndex++;
            frameCount = 0;
            targetPosition = GetSnapPosition();
            SetActiveButton(false);
        }

        /// <summary>
        /// 「Prev」ボタンの処理.
        /// </summary>
        public void OnClickPrevButton()
        {
            Game.Sound.SoundPlayer.PlaySe("ダイアル", false);
            // The range is kept the same way as in OnClickNextButton.
            horizontalIndex--;
            frameCount = 0;
            targetPosition = GetSnapPosition();
            SetActiveButton(false);
        }

        void Update()
        {
            // ドラッグ中ではなく、ターゲットポジションが違う場合.
            if (!dragging && this.normalizedPosition != targetPosition)
            {
                // 座標を補完しながら移動する.
                this.normalizedPosition = Vector2.Lerp(this.normalizedPosition, targetPosition, smooth * Time.deltaTime);

                // 距離が0.009f未満の場合.最終位置にする.
                if (Vector2.Distance(this.normalizedPosition, targetPosition) < 0.009f)
                {
                    this.normalizedPosition = targetPosition;
                    SetActiveButton(true);
                }
            }

            // ボタンアクティブフラグを更新.
            if (0 <= frameCount)
            {
                // Counting continues during easing; after waitFrameCount frames (25 by default)
                // nextAction gets the page index once, then counting stops.
                ++frameCount;
                if (waitFrameCount <= frameCount)
                {
                    if (this.nextAction != null)
                    {
                        this.nextAction(horizontalIndex);
                    }
                    frameCount = -1;
                }
            }
        }

        /// <summary>
        /// 現在座標と近いページの座標を取得.
        /// </summary>
        protected Vector2 GetSnapPosition()
        {
            var position = Vector2.zero;

            // 横設定が有効な場合.
            if (this.horizontal && 0 < horizontalPageNumber)
            {
                position.x = normalOriginYs[horizontalIndex];
            }
            else
            {
                position.x = 0.5f;
            }

            return position;
        }

        /// <summary>
        /// インデックスを反映.
        /// </summary>
        protected void UpdateIndex()
        {
            // Defaults to the last page. The first midpoint between neighbouring pages that is at
            // or right of the current X picks the page on its left. For example, with pages at 0,
            // 0.3 and 0.6 and X = 0.4, the midpoint 0.15 fails and 0.45 passes, giving page 1.
            // This assumes positions rise with the index.
            int horizontalIndex = horizontalPageNumber - 1;

            // 横設定が有効な場合.
            if (this.horizontal && 0 < horizontalPageNumber)
            {
                for (int i = 1; i < horizontalPageNumber; i++)
                {
                    if (this.normalizedPosition.x <= (normalOriginYs[i - 1] + normalOriginYs[i]) / 2f)
                    {
                        horizontalIndex = i - 1;
                        break;
                    }
                }

                // The index is left unchanged when horizontal scrolling is off.
                this.horizontalIndex = horizontalIndex;
            }
        }

        void SetActiveButton(bool active)
        {
            if (rightButton != null)
            {
                // メンバー数が１か、または最後のページの場合.
                if (horizontalPageNumber <= 1 || horizontalIndex == horizontalPageNumber - 1)
                {
                    rightButton.SetActive(false);
                }
                else
                {
                    rightButton.SetActive(active);
                }
            }

            if (leftButton != null)
            {
                // メンバー数が１か、または最初のページの場合.
                if (horizontalPageNumber <= 1 || horizontalIndex == 0)
                {
                    leftButton.SetActive(false);
                }
                else
                {
                    leftButton.SetActive(active);
                }
            }
        }
    }
}
