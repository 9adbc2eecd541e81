/*
 * Cycles an Image through the sprites in infos, showing each for its interval in seconds and
 * looping back to the first; a null sprite hides the image for that frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;

namespace Quest
{
    /// <summary>
    /// 画像をフレームごとに切り替えて、アニメーションさせる
    /// </summary>
    public class FrameAnimation : MonoBehaviour
    {
        [System.Serializable]
        public class Info
        {
            /// <summary>
            /// 画像
            /// </summary>
            public Sprite sprite = null;

            /// <summary>
            /// 待機時間
            /// </summary>
            public float interval;
        }

        /// <summary>
        /// 情報
        /// </summary>
        [SerializeField]
        private Info[] infos = null;

        /// <summary>
        /// 対象画像
        /// </summary>
        [SerializeField]
        private Image target = null;


        /// <summary>
        /// 開始時間
        /// </summary>
        private float startTime = 0f;

        /// <summary>
        /// 現在のインデックス
        /// </summary>
        private int index = 0;

        /// <summary>
        /// infos needs at least one entry; the first frame is shown before Start begins timing.
        /// </summary>
        private void Awake()
        {
            target.sprite = infos[0].sprite;

            //※登録してないならnullを入れる
            target.enabled = infos[0].sprite == null ? false : true;
        }

        private void Start()
        {
            startTime = Time.time;
        }

        private void Update()
        {
            //指定時間に達したら
            if (Time.time - startTime >= infos[index].interval)
            {
                index = (index + 1) % infos.Length;

                //※登録してないならnullを入れる
                target.enabled = infos[index].sprite == null ? false : true;

                target.sprite = infos[index].sprite;

                // The timer restarts from now instead of adding the interval, so overshoot within
                // a frame is dropped and at most one frame advances per Update.
                startTime = Time.time;
            }
        }
    }
}
