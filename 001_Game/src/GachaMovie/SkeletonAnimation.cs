/*
 * Each time the object is enabled, restarts the SkeletonGraphic's starting animation while the
 * object is parked far off-screen, then restores its position on the next Update. OnWait is called
 * right after the restart and OnAppear once the object is back in place. An empty
 * startingAnimation skips the whole sequence, including both callbacks.
 */
using System;
using Spine.Unity;
using UnityEngine;

namespace GachaMovie
{
    [RequireComponent(typeof(SkeletonGraphic))]
    public class SkeletonAnimation : MonoBehaviour
    {
        public Action OnWait { set { onWait = value; } }
        public Action OnAppear { set { onAppear = value; } }

        private SkeletonGraphic skeletonGraphic;
        private Vector3 initPosition;
        private bool isInit;

        private Action onWait;
        private Action onAppear;

        void Awake()
        {
            skeletonGraphic = GetComponent<SkeletonGraphic>();
        }

        void OnEnable()
        {
            if (!string.IsNullOrEmpty(skeletonGraphic.startingAnimation))
            {
                initPosition = transform.position;
                // x = 10000 keeps the freshly initialized skeleton out of view for this frame,
                // while initPosition holds the real spot for Update.
                transform.position = new Vector3(10000, 0, 0);
                skeletonGraphic.Initialize(true);
                skeletonGraphic.AnimationState.SetAnimation(0, skeletonGraphic.startingAnimation, skeletonGraphic.startingLoop);
                isInit = true;
                if (onWait != null)
                {
                    onWait();
                }
            }
        }

        void Update()
        {
            if (isInit)
            {
                transform.position = initPosition;
                isInit = false;
                if (onAppear != null)
                {
                    onAppear();
                }
            }
        }
    }
}
