/*
 * Plays a stamp animation over a target object as a coroutine, hiding itself once the clip length
 * has passed and then playing a sound. Awake reads the length of the "Stamp" clip and hides the
 * object. Each Play first re-enables the previous target before taking the new one.
 */
using Base.Util;
using Game.Sound;
using System.Collections;
using UnityEngine;

namespace LoginBonus
{
    /// <summary>
    /// ログインボーナスのスタンプアニメーション。
    /// </summary>
    public class AnimationStamp : MonoBehaviour
    {
        private Animator animator;

        private GameObject target;

        private float time;

        private void Awake()
        {
            this.animator = GetComponent<Animator>();
            gameObject.SetActive(false);
            this.time = AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, "Stamp");
            gameObject.SetActive(false);
        }

        private void Start()
        {
        }

        private void Update()
        {
        }

        public IEnumerator Play(GameObject target)
        {
            if (this.target != null)
            {
                this.target.SetActive(true);
            }

            this.target = target;

            // Only the x and y of the target's world position are taken over, and its local
            // rotation is copied.
            this.transform.SetPosition(target.transform.position.x, target.transform.position.y);
            this.transform.localRotation = target.transform.localRotation;

            gameObject.SetActive(true);
            this.animator.Play("Stamp", 0, 0);

            // Waits the clip length read in Awake. The caller must therefore run Play as a
            // coroutine to get the full sequence.
            yield return new WaitForSeconds(this.time);

            gameObject.SetActive(false);

            SoundPlayer.PlaySe(SoundConstants.SE_HOME_BONUS01);
        }
    }
}
