/*
 * Runs the soul cleaner sequence. Init resets the counters and rotation and plays the in
 * animation. Each trigger entry counts as one collected soul, and reaching max sets the out
 * trigger. Update follows the animator. On first entering the loop state it calls onStartSution
 * once, picks the farthest active object as the tracked target and records its distance. After
 * that it shows a count that grows as the target gets closer. When the out clip finishes it hides
 * itself and calls onEnd once.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Sound;

namespace GachaResult
{
    public class SoulConversion : MonoBehaviour
    {
        [SerializeField]
        private Animator animator = null;

        [SerializeField]
        private Text text = null;

        [SerializeField]
        private Transform cleaner = null;

        [SerializeField]
        private Transform changeCleaner = null;

        /// <summary>
        /// Used only for the "×0" text written in Init.
        /// </summary>
        private int soulConversionNumber;
        /// <summary>
        /// Number of trigger entries needed before the out animation is triggered.
        /// </summary>
        private int max;
        private System.Action onEnd;
        private System.Action onStartSution;
        private Transform target;
        /// <summary>
        /// Distance from the cleaner to the chosen target when tracking starts; this is the
        /// denominator of the displayed count.
        /// </summary>
        private float initDistance;
        /// <summary>
        /// Value shown when collection is complete, and the upper end of the interpolated count.
        /// </summary>
        private int soulNumber;
        private int soulCount;
        private GameObject[] gameObjects;
        /// <summary>
        /// Rotation of changeCleaner captured in Awake and restored in Init, so each run starts
        /// from the same angle.
        /// </summary>
        private Quaternion initRotation;

        public void Init(int max, GameObject[] gameObjects, int soulNumber, System.Action onStartSution, System.Action onEnd)
        {
            this.soulNumber = soulNumber;
            this.gameObjects = gameObjects;
            SoundPlayer.PlaySe(SoundConstants.SE_GIMMICK_01);

            changeCleaner.rotation = initRotation;
            gameObject.SetActive(true);
            this.max = max;
            this.onEnd = onEnd;
            this.onStartSution = onStartSution;

            this.soulConversionNumber = 0;
            this.soulCount = 0;
            text.text = "×" + soulConversionNumber;

            animator.Play("soulcleaner_in");
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            string otherTag = other.gameObject.tag;
            // Only untagged colliders are hidden, but every entering collider is counted below.
            if (otherTag == "Untagged") other.gameObject.SetActive(false);

            SoundPlayer.PlaySe(42);
            soulCount += 1;
            // Uses >= so any entries after max still re-set the out trigger.
            if (soulCount >= max)
            {
                animator.SetTrigger("out");
            }
        }

        void Awake()
        {
            // Captured before the object is hidden, because Update does not run on an inactive
            // object until Init shows it.
            initRotation = changeCleaner.rotation;
            gameObject.SetActive(false);
        }

        void Update()
        {
            AnimatorStateInfo animatorStateInfo = this.animator.GetCurrentAnimatorStateInfo(0);
            if (animatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.soulcleaner_out"))
            {
                // normalizedTime reaching 1 means the out clip has played once; clearing onEnd
                // makes the callback fire only once.
                if (animatorStateInfo.normalizedTime >= 1.0f && onEnd != null)
                {
                    gameObject.SetActive(false);
                    onEnd();
                    onEnd = null;
                }
            }
            else
            {
                if (animatorStateInfo.fullPathHash == Animator.StringToHash("Base Layer.soulcleaner_roop"))
                {
                    // onStartSution also serves as a one-shot flag: it stays non-null until the
                    // loop state is first seen.
                    if (onStartSution != null)
                    {
                        onStartSution();
                        float distance = 0.0f;
                        // distance starts at 0, so only active, non-null objects at a positive
                        // distance can become the target, and the farthest one wins.
                        for (int i = 0; i < gameObjects.Length; i++)
                        {
                            if (gameObjects[i] != null && gameObjects[i].activeSelf)
                            {
                                Vector2 d = Vector2.zero;
                                d.x = gameObjects[i].transform.position.x - cleaner.transform.position.x;
                                d.y = gameObjects[i].transform.position.y - cleaner.transform.position.y;
                                float magnitude = d.magnitude;
                                if (magnitude > distance)
                                {
                                    target = gameObjects[i].transform;
                                    distance = magnitude;
                                }
                            }
                        }

                        Vector2 d2 = Vector2.zero;
                        d2.x = target.position.x - cleaner.transform.position.x;
                        d2.y = target.position.y - cleaner.transform.position.y;
                        initDistance = d2.magnitude;
                        onStartSution = null;
                    }
                }
            }
            // Runs every frame once tracking has begun, including during the out animation.
            if (onStartSution == null)
            {
                Vector2 d = Vector2.zero;
                d.x = cleaner.transform.position.x - target.position.x;
                d.y = cleaner.transform.position.y - target.position.y;
                int text = 0;
                // Once collection is complete, the full value is shown whatever the distance.
                if (soulCount >= max)
                {
                    text = this.soulNumber;
                }
                else
                {
                    // The count rises as the cleaner nears the target and is truncated to an int.
                    // For example, with soulNumber 10, initDistance 200 and a current distance of
                    // 50: (1 − 0.25) × 10 = 7.5, shown as ×7.
                    text = (int)((1.0f - d.magnitude / initDistance) * this.soulNumber);
                }
                this.text.text = "×" + text;
            }
        }
    }
}
