/*
 * Scrolls a RectTransform at a constant velocity and moves it back to a re-entry point once it has
 * fully left the canvas area along an axis it moves on. Awake computes that point once from the
 * starting position, so every pass follows the same line; Update moves the target and wraps it
 * each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
    /// <summary>
    /// 雲流すだけ
    /// </summary>
    public class CloudController : MonoBehaviour
    {

        /// <summary>
        /// 移動するtarget
        /// </summary>
        [SerializeField]
        private RectTransform target = null;

        /// <summary>
        /// 移動方向
        /// </summary>
        [SerializeField]
        private Vector2 direction = new Vector2(5f, -5f);

        /// <summary>
        /// キャンバススケーラー
        /// </summary>
        [SerializeField]
        private CanvasScaler canvasScaler = null;

        /// <summary>
        /// 手動でRepopPosを指定するか
        /// </summary>
        [SerializeField]
        private bool manualRepop = false;

        /// <summary>
        /// 出現位置
        /// </summary>
        private Vector2 appearancePosition;

        /// <summary>
        /// 出現位置を手動で指定
        /// </summary>
        [SerializeField]
        private Vector2 manualRepopPos = new Vector2(5f, -5f);

        /// <summary>
        /// Each bound is half the reference resolution plus half the target size, so the switch
        /// happens once the object is fully outside; x and y are the edges opposite the movement.
        /// </summary>
        private void Awake()
        {
            //横切るものの幅の中心が渡った時に入れ替わる
            float x = Mathf.Sign(-direction.x) * (canvasScaler.referenceResolution.x + target.sizeDelta.x) / 2;
            float y = Mathf.Sign(-direction.y) * (canvasScaler.referenceResolution.y + target.sizeDelta.y) / 2;
            
            //どっちか0なら一意に決まるだけ
            if(direction.x == 0)
            {
                // Movement along one axis only: re-enter on the opposite edge of that axis and
                // keep the other coordinate. manualRepopPos is used only when both components are
                // non-zero.
                appearancePosition.x = target.position.x;
                appearancePosition.y = y;
            }
            else if(direction.y == 0)
            {
                appearancePosition.x = x;
                appearancePosition.y = target.position.y;
            }
            else if(!manualRepop)
            {
                //それ以外なら交点を調べる
                float xTime = (x - target.position.x) / -direction.x;
                // xTime and yTime are how long the motion, run backwards from the current
                // position, takes to reach each entry edge; the smaller one is the edge crossed
                // first.
                float yTime = (y - target.position.y) / -direction.y;

                // Example: reference 1000×600, size 200×100, direction (5,-5), position (0,0) give
                // x = -600, y = 350, xTime = 120, yTime = 70, so the target re-enters at (-350,
                // 350).
                if (xTime > yTime)
                {
                    appearancePosition.x = target.position.x - direction.x * yTime;
                    appearancePosition.y = y;
                }
                else
                {
                    appearancePosition.x = x;
                    appearancePosition.y = target.position.y - direction.y * xTime;
                }

                //xが出現したらy方向に行く左右からの出現
                //yが出現したらx方向に行く上下からの出現
            }
            else
            {
                appearancePosition = manualRepopPos;
            }
        }

        private void Update()
        {
            Vector3 pos = target.position;
            // direction is in position units per second.
            float deltaTime = Time.deltaTime;

            //移動
            pos.x += direction.x * deltaTime;
            pos.y += direction.y * deltaTime;

            // Passing the far bound on either axis triggers the wrap; when both components are
            // non-zero, whichever bound is reached first decides.
            if(direction.x < 0f)
            {
                //左に素通りしたら右に
                if(pos.x <= -(canvasScaler.referenceResolution.x + target.sizeDelta.x) / 2)
                {
                    pos.x = appearancePosition.x;
                    pos.y = appearancePosition.y;
                }
            }
            else if(direction.x > 0f)
            {
                //右に素通りしたら左
                if (pos.x >= (canvasScaler.referenceResolution.x + target.sizeDelta.x) / 2)
                {
                    pos.x = appearancePosition.x;
                    pos.y = appearancePosition.y;
                }
            }

            if(direction.y < 0f)
            {
                //下に素通りしたら上に
                if(pos.y <= -(canvasScaler.referenceResolution.y + target.sizeDelta.y) / 2)
                {
                    pos.x = appearancePosition.x;
                    pos.y = appearancePosition.y;
                }
            }
            else if(direction.y > 0f)
            {
                //上に素通りしたら下
                if(pos.y >= (canvasScaler.referenceResolution.y + target.sizeDelta.y) / 2)
                {
                    pos.x = appearancePosition.x;
                    pos.y = appearancePosition.y;
                }
            } 

            target.position = pos;
        }
    }
}
