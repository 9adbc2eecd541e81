/*
 * Builds the row of area nodes for the area scroll view and hands their positions to
 * AreaScrollRect. CreateNode makes, once per object, hidden spacer copies on both sides plus a
 * normal and an emphasised copy of each indexs entry. It then shows the emphasised copy for the
 * chosen index, the normal copy for other indices below number, and nothing for the rest. It
 * returns the items array, whose slots hold the shown copy or null, and sets a flag so the next
 * Update turns each item's X into a normalized scroll position and passes these to
 * AreaScrollRect.Init with the callback. After that, Update stretches the connecting line from the
 * first item to lineEndX every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quest.UI
{
    /// <summary>
    /// エリアスクロールコントローラー.
    /// </summary>
    public class AreaScrollController : MonoBehaviour
    {
        /// <summary>
        /// Pair of prefabs for one node: the emphasised look and the normal look.
        /// </summary>
        [System.Serializable]
        public class Index
        {
            public RectTransform emphasis;
            public RectTransform normal;
        }

        /// <summary>
        /// Node count needed before horizontal scrolling is enabled; with fewer nodes the scroll
        /// rect does not scroll sideways.
        /// </summary>
        [SerializeField]
        int flickActionNumber = 4;
        /// <summary>
        /// Number of spacer copies on each side of the nodes.
        /// </summary>
        [SerializeField]
        int dummyNumber = 3;
        /// <summary>
        /// Added to the first left spacer's X to give the origin that every item's X is measured
        /// from.
        /// </summary>
        [SerializeField]
        int centerOffsetX = 218;

        [SerializeField]
        Index[] indexs;
        [SerializeField]
        RectTransform line;
        [SerializeField]
        RectTransform lineStartX;
        [SerializeField]
        RectTransform lineEndX;
        [SerializeField]
        AreaScrollRect areaScrollRect;

        Vector2 targetPosition;
        bool dragging;

        float horizontalPercentPage;

        /// <summary>
        /// Shown copy per index, or null for indices at or above number; the same array is reused
        /// across CreateNode calls and returned to the caller.
        /// </summary>
        RectTransform[] items;

        ScrollRect scrollRect;

        Vector2 beginDragDelta;
        float beginDragTime;

        // スクロールのフラグ.
        bool isVertical;
        bool isHorizontal;
        /// <summary>
        /// Set by CreateNode; the next Update reads item positions, initialises the scroll rect and
        /// clears the flag.
        /// </summary>
        bool isScrollInit;
        // スクロールリセットのフラグ.
        bool isResetPosition;

        int number;
        int emphasis;
        RectTransform[] normalItems;
        RectTransform[] emphasisItems;
        RectTransform[] dummyLefts;
        RectTransform[] dummyRights;
        /// <summary>
        /// Normalized horizontal scroll position per item, filled in Update; the array is handed to
        /// AreaScrollRect by reference.
        /// </summary>
        float[] normalOriginYs;
        Vector3 initContenPosition;
        System.Action<int> nextAction;

        // ダミーオブジェクトを生成する.
        public RectTransform[] CreateNode(int number, int emphasis, System.Action<int> nextAction)
        {
            this.number = number;
            this.emphasis = emphasis;
            this.nextAction = nextAction;

            // アイテムが存在しない場合.
            if (items == null)
            {
                // 通常のItemの配列を作成する.
                normalItems = new RectTransform[indexs.Length];

                // 強調表示されているItemの配列を作成する.
                emphasisItems = new RectTransform[indexs.Length];

                // Itemの配列を作成する.
                items = new RectTransform[indexs.Length];

                // 通常の元のY座標配列を作成する.
                normalOriginYs = new float[indexs.Length];

                // 左側のダミーの配列を作成する.
                dummyLefts = new RectTransform[dummyNumber];

                // 右側のダミーの配列を作成する.
                dummyRights = new RectTransform[dummyNumber];
            }

            // 左側のダミーが存在しない場合.
            for (int i = 0; i < dummyLefts.Length; i++)
            {
                // Spacers are copies of the first normal prefab that stay active with their Image
                // disabled, so they draw nothing; each is created only once.
                if (dummyLefts[i] == null)
                {
                    // 左側のダミーを作成する.
                    dummyLefts[i] = GameObject.Instantiate(indexs[0].normal) as RectTransform;
                    dummyLefts[i].name = "NodeDummyLeft" + i;
                    dummyLefts[i].SetParent(this.transform, false);
                    dummyLefts[i].gameObject.SetActive(true);

                    // 左側のダミーは非表示にする.
                    dummyLefts[i].GetComponent<Image>().enabled = false;
                }
            }


            // On the first call, children are appended in this order: left spacers, then a normal
            // and an emphasised copy for each index, then right spacers. number must not exceed
            // indexs.Length, since Update reads items up to number.
            for (int i = 0; i < items.Length; i++)
            {
                // 通常画像が存在しない場合.
                if (normalItems[i] == null)
                {
                    // 通常画像を作成する.
                    normalItems[i] = GameObject.Instantiate(indexs[i].normal) as RectTransform;
                    normalItems[i].name = "NodeNormal" + i;
                    normalItems[i].SetParent(this.transform, false);
                }

                // 強調表示画像が存在しない場合.
                if (emphasisItems[i] == null)
                {
                    // 強調表示画像を作成する.
                    emphasisItems[i] = GameObject.Instantiate(indexs[i].emphasis) as RectTransform;
                    emphasisItems[i].name = "NodeEmphasis" + i;
                    emphasisItems[i].SetParent(this.transform, false);
                }

                // Item情報をクリアする.
                items[i] = null;

                // 数よりも位置が小さい場合.
                if (i < number)
                {
                    // アクティブ状態のItemを設定する.
                    SetActiveItems(emphasis, i);
                }
                else
                {
                    // 非アクティブ状態のItemを設定する.
                    SetNotActiveItems(i);
                }
            }

            // 右側のダミーが存在しない場合.
            for (int i = 0; i < dummyRights.Length; i++)
            {
                // Right spacers are built the same way as the left ones.
                if (dummyRights[i] == null)
                {
                    // 右側のダミーを作成する.
                    dummyRights[i] = GameObject.Instantiate(indexs[0].normal) as RectTransform;
                    dummyRights[i].name = "NodeDummyRight" + i;
                    dummyRights[i].SetParent(this.transform, false);
                    dummyRights[i].gameObject.SetActive(true);

                    // 右側のダミーは非表示にする.
                    dummyRights[i].GetComponent<Image>().enabled = false;
                }
            }


            // Scrollの初期化.
            isScrollInit = true;

            // ダミーリストを返却する.
            return items;
        }

        void Update()
        {
            // Runs once after each CreateNode and resets the scroll to its start before measuring.
            if (isScrollInit)
            {
                // 横位置を初期化.
                areaScrollRect.normalizedPosition = Vector2.zero;

                // 親の大きさを取得.
                var parentRect = this.transform.GetComponent<RectTransform>();

                // 自身の大きさを取得.
                var thisRect = areaScrollRect.GetComponent<RectTransform>();

                // 横のオフセットサイズ.
                float horizontalOffset = parentRect.sizeDelta.x - thisRect.sizeDelta.x;

                // 横ページ分回る.
                for (int i = 0; i < number; i++)
                {
                    // 初期値.
                    float tmpPosition = items[i].localPosition.x - (dummyLefts[0].localPosition.x + centerOffsetX);
                    // Item X minus (first left spacer X + centerOffsetX), divided by how much
                    // wider the parent is than the scroll rect. For example, item 600, spacer 0,
                    // offset 218 and width difference 1000 give 0.382.
                    normalOriginYs[i] = tmpPosition / horizontalOffset;
                }

                // 設定する.
                areaScrollRect.Init(normalOriginYs, emphasis, number, this.nextAction);

                // With fewer than flickActionNumber nodes horizontal scrolling is off, and
                // AreaScrollRect then snaps to 0.5 instead of to per-node positions.
                if (number < flickActionNumber)
                {
                    areaScrollRect.horizontal = false;
                }
                else
                {
                    areaScrollRect.horizontal = true;
                }

                // スクロール初期化終了.
                isScrollInit = false;
            }

            // itemが作成されている場合.
            if (items != null)
            {
                // The line's world X follows the first node but never goes left of lineStartX.
                if (items[0] != null)
                {
                    // ラインの位置を前半分までさせる.
                    var linePosition = line.transform.position;
                    linePosition.x = items[0].position.x;
                    if (linePosition.x < lineStartX.position.x)
                    {
                        linePosition.x = lineStartX.position.x;
                    }
                    line.transform.position = linePosition;
                }

                // 最後の角丸の間のラインまで、ラインの長さを取り、角丸半分引いたする。（座標取ると文字が小さく表示されるため、シーンで設定したオブジェクトのサイズから求める）
                var lineMax = lineEndX.localPosition.x;
                if (lineMax >= lineEndX.localPosition.x)
                {
                    lineMax = lineEndX.localPosition.x;
                }

                // ラインの大きさを求める.
                float width = lineMax - line.transform.localPosition.x;

                // ラインの大きさを変える.
                line.sizeDelta = new Vector2(width, line.sizeDelta.y);
            }
        }

        // アクティブ状態のItemを設定する.
        void SetActiveItems(int emphasis, int index)
        {
            // 強調表示するインデックスと自身のインデックスが合致している場合.
            if (emphasis == index)
            {
                // 強調状態にする.
                emphasisItems[index].gameObject.SetActive(true);
                // Exactly one of the two copies is active, and that one becomes items[index].
                normalItems[index].gameObject.SetActive(false);
                items[index] = emphasisItems[index];
            }
            // 合致していない場合.
            else
            {
                // 強調状態ではない.
                emphasisItems[index].gameObject.SetActive(false);
                normalItems[index].gameObject.SetActive(true);
                items[index] = normalItems[index];
            }
        }

        // 非アクティブ状態のItemを設定する.
        void SetNotActiveItems(int index)
        {
            // 両方非表示にする.
            emphasisItems[index].gameObject.SetActive(false);
            // Both copies are hidden; items[index] keeps the null set in CreateNode.
            normalItems[index].gameObject.SetActive(false);
        }
    }
}
