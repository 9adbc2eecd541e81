/*
 * Shows or hides this object by playing an "on" or "off" animator state, keeping the object active
 * until the hide animation has finished. SetActive activates the object and starts PlayAnimation,
 * which waits for the chosen state's clip length and then sets the final active state. isHiding
 * marks a hide that is still in progress, and OnDisable clears it.
 */
using System.Collections;
using UnityEngine;

namespace CommonMenu
{
    public class ActivityEgg : MonoBehaviour
    {
        private static readonly string ANIMATION_STATE_OFF = "ActivityEgg_off";
        private static readonly string ANIMATION_STATE_ON = "ActivityEgg_on";

        private Animator animator;
        private bool isHiding;

        void Awake()
        {
            this.animator = GetComponent<Animator>();
        }

        void Start()
        {

        }

        void Update()
        {
        }

        void OnDisable()
        {
            this.isHiding = false;
        }

        public void SetActive(bool b)
        {
            // Compares against the current active state; a show request made while a hide animation is
            // still playing is still honoured.
            if (gameObject.activeSelf == b && !(b && this.isHiding)) { return; }

            this.gameObject.SetActive(true);  // 先にアクティブにして表示or非表示のアニメーション再生
            // Stopping any earlier coroutine keeps a superseded hide from deactivating the object
            // after a new show request.
            this.StopAllCoroutines();
            this.StartCoroutine(this.PlayAnimation(b));
            this.isHiding = !b;
        }

        IEnumerator PlayAnimation(bool b)
        {
            string state = b ? ANIMATION_STATE_ON : ANIMATION_STATE_OFF;
            // Layer 0 at normalized time 0 restarts the clip from its beginning, even when the
            // state is already playing.
            this.animator.Play(state, 0, 0);
            float time = Base.Util.AnimationUtil.GetAnimationLength(this.animator.runtimeAnimatorController, state);
            yield return new WaitForSeconds(time);

            this.gameObject.SetActive(b);
        }
    }
}
