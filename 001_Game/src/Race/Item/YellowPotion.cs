/*
 * Plays a one-shot potion effect that follows a target transform and speeds up a character's skill
 * recovery. SetUp keeps the animation and its name. Use applies the recovery at once, starts the
 * non-looping clip and attaches a completion handler. While target is set, Update keeps the effect
 * at the target's position. OnComplete detaches the handler, clears target so Update stops
 * following, and hides the animation.
 */
using UnityEngine;
using Race;
using Spine.Unity;

namespace Race.Item
{
    public class YellowPotion : MonoBehaviour
    {
        /// <summary>ターゲット.</summary>
        private Transform target;
        /// <summary>ゲームコントローラー.</summary>
        private GameController gameController = null;
        /// <summary>使用アニメーション.</summary>
        private SkeletonAnimation useAnimation = null;
        /// <summary>使用アニメーション名.</summary>
        private string useAnimationName = null;
        /// <summary>オフセットZ.</summary>
        private float offsetZ = 0.005f;

        /// <summary>
        /// SetUp.
        /// </summary>
        /// <param name="useAnimation">Use animation.</param>
        public void SetUp(SkeletonAnimation useAnimation)
        {
            this.useAnimation = useAnimation;
            useAnimationName = useAnimation.AnimationName;
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// 使用.
        /// </summary>
        /// <param name="target">ターゲット.</param>
        /// <param name="character">使用キャラクター.</param>
        /// <param name="percentRecovery">回復割合.</param>
        /// <param name="soundId">音ID.</param>
        public void Use(Transform target, Character character, float percentRecovery, string soundId)
        {
            useAnimation.gameObject.SetActive(true);
            this.target = target;
            // The recovery is applied right away, when Use is called, not when the animation
            // finishes.
            character.SetSkillWaitTimeDecrease(percentRecovery);
            character.player.StartSkillRecoveryEffect();

            useAnimation.enabled = true;
            useAnimation.AnimationState.Complete += new Spine.AnimationState.TrackEntryDelegate(OnComplete);
            useAnimation.AnimationState.SetAnimation(0, useAnimationName, false);
            // Positioned once here so the first frame already matches the target, before Update
            // takes over.
            SetPosition();

            gameController.PlaySe(transform, soundId);
        }

        /// <summary>
        /// Raises the complete event.
        /// </summary>
        /// <param name="trackEntry">Track entry.</param>
        void OnComplete( Spine.TrackEntry trackEntry )
        {
            useAnimation.AnimationState.ClearTracks();
            useAnimation.AnimationState.Complete -= new Spine.AnimationState.TrackEntryDelegate(OnComplete);
            useAnimation.enabled = true;
            // A null target stops Update from calling SetPosition, which would otherwise read
            // target.position.
            target = null;

            useAnimation.gameObject.SetActive(false);
        }

        /// <summary>
        /// 更新.
        /// </summary>
        private void Update()
        {
            if (target == null)
            {
                return;
            }
            SetPosition();
        }

        /// <summary>
        /// ポジションを設定.
        /// </summary>
        private void SetPosition()
        {
            Vector3 pos = transform.position;
            pos.x = target.position.x;
            pos.y = target.position.y;
            // The effect sits offsetZ (0.005) below the target's z, so it does not share the
            // target's exact depth.
            pos.z = target.position.z - offsetZ;
            transform.position = pos;
        }
    }
}
