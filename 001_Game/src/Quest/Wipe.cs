/*
 * Slides an Image horizontally over a set duration, either in to X 0 or out from it. SetWipeIn and
 * SetWipeOut choose a start X and a signed travel distance from the canvas reference width or the
 * image width, place the image, and record the start time. Update then moves the image along
 * animationCurve each frame. A wipe-in finishes at X 0 and a wipe-out finishes with the image
 * disabled; either way endAction runs once. While a wipe is running, further SetWipeIn or
 * SetWipeOut calls are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
    public class Wipe : MonoBehaviour
    {

        /// <summary>
        /// 振り付けるImage
        /// </summary>
        [SerializeField]
        private Image image;

        /// <summary>
        /// Its reference resolution width sets how far a wipe travels.
        /// </summary>
        [SerializeField]
        private CanvasScaler canvasScaler;

        /// <summary>
        /// モーション
        /// </summary>
        [SerializeField]
        private AnimationCurve animationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);


        /// <summary>
        /// 距離
        /// </summary>
        private float distance;

        /// <summary>
        /// 振り終わり
        /// </summary>
        private bool isWipeOut = false;

        /// <summary>
        /// スタート位置
        /// </summary>
        private Vector3 startPosition;

        /// <summary>
        /// エンド位置
        /// </summary>
        private Vector3 endPosition;

        /// <summary>
        /// 振り付けにかける時間（秒）
        /// </summary>
        private float duration = 1f;

        /// <summary>
        /// 開始した時間
        /// </summary>
        private float startTime = -1f;

        /// <summary>
        /// エンドアクション
        /// </summary>
        private Action endAction;

        /// <summary>
        /// 振り付け処理
        /// </summary>
        /// <param name="isRight">右振り付けかどうか</param>
        /// <param name="duration">振り付けに掛ける時間</param>
        /// <param name="endAction">終了処理</param>
        public void SetWipeIn(bool isRight, float duration, Action endAction)
        {
            // すでに振り付け処理中の場合なにもしない
            if (this.startTime >= 0f) return;

            var pos = this.image.rectTransform.position;

            // Going right starts at the reference width and travels back to 0, e.g. width 1080
            // gives start 1080 and distance −1080. Otherwise the image starts one image width to
            // the left and travels right to 0.
            if (isRight)
            {
                this.distance = -canvasScaler.referenceResolution.x;
            }
            else
            {
                this.distance = this.image.rectTransform.sizeDelta.x;
            }

            pos.x = -this.distance;
            this.startPosition = pos;

            // 開始位置にセットする
            this.image.rectTransform.position = this.startPosition;
            this.image.enabled = true;

            this.isWipeOut = false;
            this.duration = duration; 
            this.endAction = endAction;
            this.startTime = Time.time;
        }

        /// <summary>
        /// 振り終わり処理
        /// </summary>
        /// <param name="isRight">右振り付けかどうか</param>
        /// <param name="duration">振り付けに掛ける時間</param>
        /// <param name="endAction">終了処理</param>
        public void SetWipeOut(bool isRight, float duration, Action endAction)
        {
            // すでに振り付け処理中の場合なにもしない
            if (this.startTime >= 0f) return;

            var pos = this.image.rectTransform.position;

            // A wipe-out always starts at X 0; going right travels left by the image width,
            // otherwise it travels right by the reference width.
            pos.x = 0f;

            if (isRight)
            {
                this.distance = -this.image.rectTransform.sizeDelta.x;
            }
            else
            {
                this.distance = canvasScaler.referenceResolution.x;
            }

            this.startPosition = pos;

            // 開始位置にセットする
            this.image.rectTransform.position = this.startPosition;
            this.image.enabled = true;

            this.isWipeOut = true;
            this.duration = duration;
            this.endAction = endAction;
            this.startTime = Time.time;
        }

        /// <summary>
        /// Places the image at X 0 and shows it at once, without touching a running wipe's timer.
        /// </summary>
        public void SetWipe()
        {
            var pos = this.image.rectTransform.position;

            pos.x = 0f;
            this.image.rectTransform.position = pos;
            this.image.enabled = true;
        }

        void Update()
        {
            // A negative startTime means idle.
            if (this.startTime < 0f) return;

            // 経過時間
            var elapsedTime = Time.time - this.startTime;

            if (elapsedTime >= duration)
            {
                // 終了処理
                if (this.isWipeOut)
                {
                    // A finished wipe-out hides the image; a wipe-in is pinned to exactly 0 even
                    // if the last frame stopped short.
                    this.image.enabled = false;
                }
                else
                {
                    var pos = this.image.rectTransform.position;
                    pos.x = 0;
                    this.image.rectTransform.position = pos;
                }

                // Reset to idle before endAction runs, so the callback may start the next wipe.
                this.startTime = -1f;

                if (this.endAction != null)
                {
                    endAction();
                }
            }
            else
            {
                // モーションを計算
                float rate = animationCurve.Evaluate(elapsedTime / this.duration);

                // X = start + distance × curve(elapsed / duration). With the default linear curve,
                // start 1080 and distance −1080, X is 540 halfway through.
                var pos = this.image.rectTransform.position;
                // 開始位置と終端位置を補完して位置を決める
                pos.x = this.startPosition.x + this.distance * rate;
                this.image.rectTransform.position = pos;
            }
        }
    }
}
