/*
 * Keeps a pool of node objects under this object for a ScrollRect, shows only as many as the
 * caller asks for, and each frame toggles the four scroll arrows and stretches an optional frame
 * to the content height. A caller first calls one of the CreateNode overloads. These size or grow
 * the pool and return the shared items array for the caller to fill. Through InitNode they also
 * switch scrolling off when fewer than flickActionNumber nodes are shown. SetFocusY and
 * SetTopPosition then move the view, and SetFocusY does nothing until CreateNode has built the
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Present.UI
{
    /// <summary>
    /// スクロールビューのノード数に制限をかけるクラス
    /// </summary>
    public class ScrollController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform prefab;
        [SerializeField]
        private GameObject topArrow;
        [SerializeField]
        private GameObject bottomArrow;
        [SerializeField]
        private GameObject rightArrow;
        [SerializeField]
        private GameObject leftArrow;
        /// <summary>
        /// Threshold for InitNode: with fewer nodes than this (4 by default), scrolling is switched
        /// off and every arrow is hidden.
        /// </summary>
        [SerializeField]
        private int flickActionNumber = 4;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private RectTransform frame;

        /// <summary>
        /// Pool of node instances shared by both CreateNode overloads and returned to callers. It
        /// is null until the first CreateNode call, and slots past the shown count are deactivated
        /// rather than destroyed.
        /// </summary>
        private RectTransform[] items;
        /// <summary>
        /// The ScrollRect's direction flags as captured when the pool is first created, so InitNode
        /// can turn scrolling back on after switching it off.
        /// </summary>
        private bool isVertical;
        private bool isHorizontal;
        /// <summary>
        /// RectTransform of the ScrollRect itself, used as the viewport size in the arrow checks;
        /// InitNode's local variable of the same name refers to this object's own RectTransform
        /// instead.
        /// </summary>
        private RectTransform rectTransform;
        private Vector2 initFrameSizeDelta;

        private void Awake()
        {
            this.rectTransform = scrollRect.GetComponent<RectTransform>();
            if (this.frame != null) this.initFrameSizeDelta = frame.sizeDelta;
        }

        private void Update()
        {
            // 矢印アイコンの表示・非表示の判定
            if (this.scrollRect.vertical)
            {
                Vector2 position = this.scrollRect.content.anchoredPosition;
                // 上矢印
                if (this.topArrow != null)
                {
                    this.topArrow.SetActive(position.y > 0);
                }
                // 下矢印
                if (this.bottomArrow != null)
                {
                    // The bottom arrow stays until the content has moved by its height minus the
                    // viewport height; e.g. content 1000 and viewport 400 hide it once y reaches
                    // 600.
                    this.bottomArrow.SetActive(position.y < (scrollRect.content.sizeDelta.y - rectTransform.sizeDelta.y));
                }
            }

            if (this.scrollRect.horizontal)
            {
                Vector2 position = this.scrollRect.content.anchoredPosition;
                // 左矢印
                if (this.leftArrow != null)
                {
                    this.leftArrow.SetActive(position.x < 0);
                }
                // 右矢印
                if (this.rightArrow != null)
                {
                    // Same rule on the x axis, mirrored: the right arrow hides once -x reaches content width
                    // minus viewport width.
                    this.rightArrow.SetActive(-position.x < (scrollRect.content.sizeDelta.x - rectTransform.sizeDelta.x));
                }
            }

            if (this.frame != null)
            {
                Vector2 vec = this.frame.sizeDelta;
                // The frame follows the content height only while the content is taller than the
                // frame's starting height; otherwise the frame keeps whatever height it currently
                // has.
                if (this.initFrameSizeDelta.y < this.scrollRect.content.sizeDelta.y)
                {
                    vec.y = this.scrollRect.content.sizeDelta.y;
                }
                this.frame.sizeDelta = vec;
            }
        }

        /// <summary>
        /// スクロールビューのノードを生成する
        /// </summary>
        public RectTransform[] CreateNode(int number, int maxNodeNumber)
        {
            if (this.items == null)
            {
                // The pool length is fixed by the first call, and later calls here never grow it,
                // unlike the single-argument overload.
                this.items = new RectTransform[maxNodeNumber];
                this.isVertical = scrollRect.vertical;
                this.isHorizontal = scrollRect.horizontal;
            }

            this.InitNode(number);

            // Fills any empty slot with a new prefab instance parented under this object, then
            // shows the first number nodes and hides the rest; e.g. number 3 with a pool of 5
            // leaves Node3 and Node4 inactive.
            for (int i = 0; i < this.items.Length; ++i)
            {
                // ノード生成が足りないときに補完する
                if (this.items[i] == null)
                {
                    this.items[i] = new RectTransform();
                    this.items[i] = Instantiate(prefab);
                    this.items[i].name = "Node" + i;
                    this.items[i].SetParent(this.transform, false);
                }

                if (i < number)
                {
                    this.items[i].gameObject.SetActive(true);
                }
                else
                {
                    this.items[i].gameObject.SetActive(false);
                }
            }

            return this.items;
        }

        public RectTransform[] CreateNode(int maxNodeNumber)
        {
            this.InitNode(maxNodeNumber);
            int nowNodeNum = 0;

            if (this.items == null)
            {
                this.items = new RectTransform[maxNodeNumber];
                this.isVertical = scrollRect.vertical;
                this.isHorizontal = scrollRect.horizontal;
            }
            else
            {
                // Slots below nowNodeNum already hold instances, so the loop below instantiates
                // only from that index up; on the first call nowNodeNum stays 0 and every slot is
                // created.
                nowNodeNum = this.items.Length;
                if (maxNodeNumber > nowNodeNum)
                {
                    RectTransform[] newItems;
                    newItems = new RectTransform[maxNodeNumber];

                    // 元のアイテムをコピー
                    for (int i = 0; i < this.items.Length; ++i)
                    {
                        newItems[i] = this.items[i];
                    }
                    this.items = newItems;
                }
            }

            for (int i = 0; i < this.items.Length; ++i)
            {

                // ノード生成が足りないときに補完する
                if (i >= nowNodeNum)
                {
                    this.items[i] = new RectTransform();
                    this.items[i] = Instantiate(prefab);
                    this.items[i].name = "Node" + i;
                    this.items[i].SetParent(this.transform, false);
                }

                // After growing, items.Length equals maxNodeNumber and every node shows; the else
                // branch only hides pooled nodes when the request is smaller than the pool.
                if (i < maxNodeNumber)
                {
                    this.items[i].gameObject.SetActive(true);
                }
                else
                {
                    this.items[i].gameObject.SetActive(false);
                }
            }
            return this.items;
        }

        /// <summary>
        /// スクロールビューの表示位置を指定する
        /// </summary>
        public void SetFocusY(int displayNumber, int focusNumber)
        {
            if (this.items == null)
                return;

            int num = 0;
            // Counts only shown nodes so that pooled, inactive slots don't widen the scroll range;
            // every slot must already hold an instance.
            for (int i = 0; i < this.items.Length; ++i)
            {
                if (this.items[i].gameObject.activeSelf)
                {
                    num++;
                }
            }

            // All shown nodes fit in displayNumber rows, so there is nothing to scroll.
            if (num <= displayNumber)
                return;

            Vector2 normalizedPosition = this.scrollRect.normalizedPosition;
            // Maps the 1-based focusNumber onto the scrollable range; e.g. 10 shown nodes, 4
            // displayed and focusNumber 4 give 3 / 6 = 0.5, while focusNumber 1 gives 0.
            normalizedPosition.y = Mathf.Clamp01(((float)focusNumber - 1) / ((float)num - displayNumber));
            this.scrollRect.normalizedPosition = normalizedPosition;

            // When the clamp reached 1, the top arrow is hidden right away instead of waiting for
            // the next Update check.
            if (this.scrollRect.normalizedPosition.y >= 1 && this.topArrow != null)
            {
                this.topArrow.SetActive(false);
            }
        }

        /// <summary>
        /// スクロービューのスクロール位置を一番上にする
        /// </summary>
        public void SetTopPosition()
        {
            Vector2 vec = this.scrollRect.content.anchoredPosition;
            vec.y = 0;
            this.scrollRect.content.anchoredPosition = vec;
        }

        /// <summary>
        /// スクロールビューの初期化を行う
        /// </summary>
        private void InitNode(int number)
        {
            // Too few nodes to scroll: disables dragging on the recorded axes, moves this object
            // back to local y 0, hides every arrow and disables the ScrollRect component.
            if (number < this.flickActionNumber)
            {
                // 縦横フリックOFFの場合、スクロール位置を一番上にする
                if (this.isVertical)
                {
                    // Turning this axis off also stops Update from toggling this axis's arrows.
                    this.scrollRect.vertical = false;
                }
                if (this.isHorizontal)
                {
                    this.scrollRect.horizontal = false;
                }

                var rectTransform = GetComponent<RectTransform>();
                Vector3 localPosition = rectTransform.localPosition;
                localPosition.y = 0.0f;
                rectTransform.localPosition = localPosition;

                if (this.topArrow != null)
                {
                    this.topArrow.SetActive(false);
                }
                if (this.bottomArrow != null)
                {
                    this.bottomArrow.SetActive(false);
                }
                if (this.rightArrow != null)
                {
                    this.rightArrow.SetActive(false);
                }
                if (this.leftArrow != null)
                {
                    this.leftArrow.SetActive(false);
                }

                this.scrollRect.enabled = false;
            }
            else
            {
                // Enough nodes: restores only the directions that were on when the flags were
                // captured, so an axis that started off stays off.
                if (this.isVertical)
                {
                    this.scrollRect.vertical = this.isVertical;
                }
                if (this.isHorizontal)
                {
                    this.scrollRect.horizontal = this.isHorizontal;
                }

                this.scrollRect.enabled = true;
            }
        }
    }
}
