/*
 * Plays animations on the attached SkeletonGraphic, chosen by two serialized numbers that are
 * checked every frame. Start collects the skeleton's animation names in data order, and
 * PlayAnimation treats each number as a 1-based index into that list, truncated to an int. Track 0
 * restarts only when either value changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Evolution
{
    [RequireComponent(typeof(Spine.Unity.SkeletonGraphic))]
    public class SpineAnimationController : MonoBehaviour
    {
        [SerializeField]
        private float animationIndex;

        [SerializeField]
        private float addAnimationIndex;

        [SerializeField]
        private bool loop;

        private int lastIndex;

        private int lastAddIndex;

        private Spine.Unity.SkeletonGraphic target;

        private List<string> animationNames = new List<string>();

        private void Start()
        {
            this.target = this.GetComponent<Spine.Unity.SkeletonGraphic>();
            this.animationNames.Clear();
            foreach (var animation in this.target.SkeletonData.animations)
            {
                this.animationNames.Add(animation.name);
            }

            PlayAnimation();
        }

        private void Update()
        {
            PlayAnimation();
        }

        private void PlayAnimation()
        {
            // Zero means no animation; lastIndex is not updated then, so returning later to the
            // same index does not restart it.
            if ((int)this.animationIndex == 0)
            {
                return;
            }

            if ((int)this.animationIndex == this.lastIndex && (int)this.addAnimationIndex == this.lastAddIndex)
            {
                return;
            }

            this.lastIndex = (int)animationIndex;
            this.lastAddIndex = (int)addAnimationIndex;

            this.target.Skeleton.SetToSetupPose();
            this.target.AnimationState.ClearTrack(0);
            // Example: animationIndex 2.7 truncates to 2 and plays the second name. The first clip
            // loops only when nothing is queued after it.
            this.target.AnimationState.SetAnimation(0, animationNames[this.lastIndex - 1], this.loop && this.lastAddIndex == 0);

            if (this.lastAddIndex == 0)
            {
                return;
            }

            this.target.AnimationState.AddAnimation(0, animationNames[this.lastAddIndex - 1], this.loop, 0.0f);
        }
    }
}
