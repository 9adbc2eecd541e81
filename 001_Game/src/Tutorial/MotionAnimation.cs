/*
 * Plays looping sprite animations on a UI Image, where each motion is a list of frames and each
 * frame has its own interval. Update advances a frame whenever UnscaledTime's elapsed time reaches
 * the current frame's interval, then restarts that timer. SetMotionIndex switches to another
 * motion starting at frame 0. SetStop lets the current loop finish, so the animation halts back on
 * frame 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial {
    /// <summary>
    /// モーションアニメーションスクリプト
    /// </summary>
    [RequireComponent(typeof(UnscaledTime))]
    public class MotionAnimation : MonoBehaviour {
        /// <summary>キャラクター表示用モーション情報</summary>
        [SerializeField] private MotionInfo[] motionInfos;

        /// <summary>対象画像</summary>
        [SerializeField] private Image target;

        /// <summary>タイマー用</summary>
        private UnscaledTime unscaledTime;

        /// <summary>フレーム番号</summary>
        private int frameIndex;

        /// <summary>モーション番号</summary>
        private int motionIndex;

        /// <summary>モーションステート</summary>
        private State state;

        #region 状態管理

        /// <summary>
        /// モーション番号を設定
        /// 引数  ：int motionIndex 『モーション番号』
        /// 戻り値：void 『無し』
        /// </summary>
        public void SetMotionIndex(int motionIndex) {
            // The index is not range-checked, and the chosen motion needs at least one frame.
            // Setting Move afterwards also cancels a pending SetStop.
            this.motionIndex = motionIndex;
            Init();
            target.sprite  = motionInfos[motionIndex].frameInfos[0].sprite;
            target.enabled = (motionInfos[motionIndex].frameInfos[0].sprite != null ? true : false);
            state = State.Move;
        }

        /// <summary>
        /// アニメーションを終了する
        /// 引数  ：無し
        /// 戻り値：無し
        /// </summary>
        public void SetStop() {
            state = State.End;
        }

        #endregion

        #region UnityEvent

        /// <summary>
        /// Awake
        /// 引数  ：無し
        /// 戻り値：無し
        /// </summary>
        private void Awake() {
            unscaledTime = GetComponent<UnscaledTime>();

            // Motion 0 is shown here because motionIndex still holds its default. A null sprite
            // hides the Image instead of showing it empty.
            target.sprite  = motionInfos[motionIndex].frameInfos[0].sprite;
            target.enabled = (motionInfos[motionIndex].frameInfos[0].sprite != null ? true : false);
        }

        /// <summary>
        /// Start
        /// 引数  ：無し
        /// 戻り値：無し
        /// </summary>
        private void Start() {
            Init();
        }

        /// <summary>
        /// Update
        /// 引数  ：無し
        /// 戻り値：無し
        /// </summary>
        private void Update() {
            if (state == State.Stop) {
                return;
            }

            if (unscaledTime.GetIsStart() &&
                unscaledTime.GetElapsedTime() >= motionInfos[motionIndex].frameInfos[frameIndex].interval) {
                // Wraps past the last frame: with three frames, index 2 becomes (2 + 1) % 3 = 0.
                frameIndex = ((frameIndex + 1) % motionInfos[motionIndex].frameInfos.Length);

                target.enabled = (motionInfos[motionIndex].frameInfos[frameIndex].sprite != null ? true : false);
                target.sprite  = motionInfos[motionIndex].frameInfos[frameIndex].sprite;

                // In End state the loop stops on the wrap to frame 0 and the timer is not
                // restarted, so the Stop check at the top of Update freezes the image there. In
                // every other case the timer restarts, so the new frame's interval counts from
                // now.
                if (state == State.End && frameIndex == 0) {
                    state = State.Stop;
                } else {
                    unscaledTime.StartTime();
                }
            }
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// 初期化を行う
        /// 引数  ：無し
        /// 戻り値：無し
        /// </summary>
        private void Init(){
            unscaledTime.StartTime();
            frameIndex = 0;
        }

        #endregion

        /// <summary>
        /// フレーム情報用クラス
        /// </summary>
        [System.Serializable]
        public class FrameInfo {
            /// <summary>フレーム画像</summary>
            public Sprite sprite;
            /// <summary>フレーム間隔</summary>
            public float  interval;
        }

        /// <summary>
        /// モーション情報用クラス
        /// </summary>
        [System.Serializable]
        public class MotionInfo {
            /// <summary>フレーム情報配列</summary>
            public FrameInfo[] frameInfos;
        }

        /// <summary>
        /// ステート情報用列挙型
        /// </summary>
        public enum State {
            /// <summary>
            /// Move loops, End loops until the next wrap to frame 0, and Stop makes Update do
            /// nothing. Move is the enum's default value, so a new component starts looping without
            /// any call.
            /// </summary>
            Move,
            End,
            Stop
        }
    }
}
