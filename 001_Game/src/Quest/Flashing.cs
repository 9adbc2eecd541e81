/*
 * Blinks an Image by toggling its enabled flag every waitTime seconds after Run, starting hidden;
 * before the first Run nothing happens, and re-enabling the object restarts the cycle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
    /// <summary>
    /// 点滅する
    /// </summary>
    public class Flashing : MonoBehaviour
    {
        /// <summary>
        /// 対象画像
        /// </summary>
        [SerializeField]
        private Image target = null;

        /// <summary>
        /// 待機時間
        /// </summary>
        [SerializeField]
        private float waitTime = 0.5f;

        /// <summary>
        /// 開始時間
        /// </summary>
        private float startTime = -1f;

        /// <summary>
        /// 待機回数
        /// </summary>
        private float count = 1f;

        /// <summary>
        /// 実行。
        /// </summary>
        public void Run()
        {
            //始まりは非表示
            target.enabled = false;
            count = 1f;

            startTime = Time.time;
        }
        
        private void OnEnable()
        {
            //startTime < 0fなら一回もRunしていないため、何もしない
            if(startTime < 0f)
            {
                return;
            }

            Run();
        }

        private void Update()
        {
            if(startTime < 0f)
            {
                return;
            }

            float currentTime = Time.time - startTime;

            // Example with waitTime 0.5: at 0.5 s count becomes 2 and the image shows, at 1.0 s it
            // becomes 3 and hides, at 1.5 s it becomes 4 and shows.
            float sub = currentTime - waitTime * count;

            //交互に表示・非表示
            if (sub >= 0)
            {
                //現在の待機回数が偶数ならOn、奇数ならOffにする
                count++;
                // At most one toggle per frame, each moving the next threshold on by waitTime.
                if(count % 2 == 0)
                {
                    target.enabled = true;
                }
                else
                {
                    target.enabled = false;
                }
            }
        }
    }
}
