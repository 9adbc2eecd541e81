/*
 * Moves a soul sprite in a straight line toward a target and shrinks it. Awake records the
 * starting position and scale, and both Init and ParamReset restore them. Init also stores the
 * count and shows the object; ParamReset hides it. Run fixes the travel direction once. From then
 * on Update moves the sprite at normal speed for one second and at dash speed after that, while
 * pushing the scale toward zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GachaResult
{
    public class Soul : MonoBehaviour
    {
        /// <summary>
        /// Speeds are in world units per second and are multiplied by Time.deltaTime in Update;
        /// scaleRate is the scale change per second.
        /// </summary>
        private float speed = 300;
        private float dashSpeed = 900;
        private float scaleRate = 0.2f;
        /// <summary>
        /// Seconds after Run that the sprite moves at speed before it switches to dashSpeed.
        /// </summary>
        private float normalTime = 1.0f;
        /// <summary>
        /// Unit vector set once in Run, so the sprite keeps its heading even if the target moves
        /// later.
        /// </summary>
        Vector2 direction;
        Transform target;
        bool isRun = false;
        Vector3 initPosition;
        Vector3 initScale;
        int soulConversionNumber;
        public int SoulConversionNumber
        {
            get { return soulConversionNumber; }
        }
        float startTime;

        /// <summary>
        /// Relies on Awake having already stored initPosition and initScale; before that both are
        /// zero vectors.
        /// </summary>
        public void Init(int soulConversionNumber)
        {
            this.soulConversionNumber = soulConversionNumber;
            gameObject.SetActive(true);
            transform.position = initPosition;
            transform.localScale = initScale;
            isRun = false;
        }

        public void Run(Transform target)
        {
            // Assigning to a Vector2 drops z. For example, a target 3 units right and 4 up gives
            // (0.6, 0.8), which moves 180 and 240 units per second during the first second.
            direction = target.position - transform.position;
            direction.Normalize();
            isRun = true;
            // Start of the timer that Update compares with normalTime.
            startTime = Time.time;
        }

        void Awake()
        {
            this.initPosition = this.transform.position;
            this.initScale = this.transform.localScale;
        }

        void Update()
        {
            if (isRun)
            {
                Vector3 position = this.transform.position;
                // Once normalTime has passed since Run, the same direction is used at dashSpeed.
                if (Time.time - startTime >= normalTime)
                {
                    position.x += dashSpeed * direction.x * Time.deltaTime;
                    position.y += dashSpeed * direction.y * Time.deltaTime;
                }
                else
                {
                    position.x += speed * direction.x * Time.deltaTime;
                    position.y += speed * direction.y * Time.deltaTime;
                }
                this.transform.position = position;

                // Width rises and is capped at 0, and height falls and is floored at 0, so neither
                // can cross zero.
                Vector3 scale = this.transform.localScale;
                scale.x += scaleRate * Time.deltaTime;
                if (scale.x > 0)
                {
                    scale.x = 0;
                }
                scale.y -= scaleRate * Time.deltaTime;
                if (scale.y < 0)
                {
                    scale.y = 0;
                }
                this.transform.localScale = scale;
            }
        }

        /// <summary>
        /// Hides the object and restores the Awake state so a later Init or Run starts from the
        /// original spot.
        /// </summary>
        public void ParamReset()
        {
            gameObject.SetActive(false);
            this.transform.position = initPosition;
            this.transform.localScale = initScale;
            isRun = false;
        }
    }
}
