/*
 * Plays the full-screen rank-up animation showing the player's current rank, locks UI input for
 * the animation's length, and then waits for a tap before calling the finish callback. Common menu
 * buttons are disabled from Play until that tap.
 */
using Base.Ui;
using Base.Util;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
    public class RankUpEffect : MonoBehaviour
    {
        static readonly string ANIMATION_STATE = "RankUpEffect";

        [SerializeField]
        Text rankText;
        [SerializeField]
        Animator animator;
        System.Action onFinish;
        bool isFinish;
        UiLocker uiLocker;
        Coroutine animationRoutine;

        void Start()
        {
        }

        void Update()
        {
        }

        public void Play(System.Action onFinish)
        {
            gameObject.SetActive(true);
            CommonMenuScene.GetInstance().SetCommonButton(false);
            isFinish = false;
            this.onFinish = onFinish;
            rankText.text = UserData.GetPlayerData().rank.ToString();
            // A repeated Play stops the earlier routine and disposes its input lock before
            // starting again.
            if (animationRoutine != null)
            {
                StopCoroutine(animationRoutine);
                if (uiLocker != null)
                {
                    uiLocker.Dispose();
                }
                uiLocker = null;
            }
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.JINGLE_PLAYERLVUP01, false);
            animationRoutine = StartCoroutine(AnimationRoutine());
        }

        IEnumerator AnimationRoutine()
        {
            // Leaves without animating if a lock is still held; isFinish then stays false.
            if (uiLocker != null)
            {
                yield break;
            }

            using (uiLocker = new UiLocker())
            {
                float time = AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, ANIMATION_STATE);
                animator.Play(ANIMATION_STATE, 0, 0);
                yield return new WaitForSeconds(time);
                isFinish = true;
                // Clearing the field does not skip disposal, because the using statement disposes
                // the locker it was given when the block ends.
                uiLocker = null;
            }
        }

        public void OnClick()
        {
            // Taps during the animation are ignored.
            if (!isFinish)
            {
                return;
            }
            CommonMenuScene.GetInstance().SetCommonButton(true);
            onFinish();
        }

        public bool IsFinish
        {
            get
            {
                return isFinish;
            }
        }
    }
}
