/*
 * Plays the boss's Spine animations on track 1 and looks up how long each one runs. An animation
 * is named by its enum value, used as an index into the name table. Only BACK loops. After any
 * animation other than STAY, BACK or OUT, a looping BACK is queued so the boss returns to it when
 * the animation ends.
 */
using UnityEngine;

using Spine.Unity;

namespace Race
{
    public class Boss : MonoBehaviour
    {
        // アニメーション（ 0=ダメージ, 1=登場, 2=idol, 3=退場, 4=射撃）
        public enum AnimationType
        {
            /// <summary>
            /// NONE has no name entry, so it cannot be passed to SetAnimation or GetAnimationTime.
            /// </summary>
            NONE = -1,
            HIT = 0,
            IN,
            BACK,
            OUT,
            SKILL,
            STAY
        }

        // アニメーション名
        public static readonly string[] ANIMATION_NAMES = {
"hit",
"in",
"back",
"out",
"skill",
"stay"
};

        SkeletonAnimation skeletonAnimation;

        void Awake()
        {
            this.skeletonAnimation = GetComponent<SkeletonAnimation>();
        }

        void Start()
        {
        }

        void Update()
        {
        }

        // アニメーション設定
        public void SetAnimation(AnimationType type)
        {
            // Clearing tracks and resetting to the setup pose keeps bones from the previous
            // animation from carrying over.
            skeletonAnimation.AnimationState.ClearTracks();
            skeletonAnimation.Skeleton.SetToSetupPose();
            skeletonAnimation.AnimationState.SetAnimation(1, ANIMATION_NAMES[(int)type], IsLoopAnimation(type));

            if (type != AnimationType.STAY && type != AnimationType.BACK && type != AnimationType.OUT)
            {
                // For example, HIT plays once and then BACK loops with no delay.
                skeletonAnimation.AnimationState.AddAnimation(1, ANIMATION_NAMES[(int)AnimationType.BACK], true, 0f);
            }
        }

        public float GetAnimationTime(AnimationType type)
        {
            // Reads the length from the skeleton data, so it does not depend on what is playing
            // now.
            return skeletonAnimation.AnimationState.Data.SkeletonData.FindAnimation(ANIMATION_NAMES[(int)type]).Duration;
        }

        public static bool IsLoopAnimation(AnimationType type)
        {
            return (type == AnimationType.BACK);
        }
    }
}
