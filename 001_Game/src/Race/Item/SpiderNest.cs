/*
 * Moves a spider-nest item along the race course and slows down the first other racer it reaches.
 * SetUp runs first, either with animations handed in directly or by finding the matching children
 * on a copied object. Use then places the nest in the user's lane at the target's x and starts the
 * looping fly animation. While the fly animation's object is active, Update pushes the nest along
 * +x and retires it once deleteTime seconds pass. Hit and the timeout both end the same way: the
 * fly object is hidden and the one-shot disappear animation plays, which hides itself when it
 * completes.
 */
using System;
using UnityEngine;
using Race;
using Spine.Unity;

namespace Race.Item
{
    /// <summary>
    /// Whether the fly animation's GameObject is active serves as the nest's "live" flag, and
    /// Update, Hit and the timeout all read or clear it.
    /// </summary>
    public class SpiderNest : MonoBehaviour
    {
        /// <summary>移動速度x.</summary>
        private float speedX = 3000;
        /// <summary>高さオフセット.</summary>
        private float offsetY = 0.0f;
        /// <summary>減少割合.</summary>
        private float reductionRate = 0.0f;
        /// <summary>使用者.</summary>
        private Player player = null;
        /// <summary>飛翔アニメーション.</summary>
        private SkeletonAnimation flyAnimation = null;
        /// <summary>消滅アニメーション.</summary>
        private SkeletonAnimation disappearAnimation = null;
        /// <summary>飛翔アニメーション名.</summary>
        private string flyAnimationName = null;
        /// <summary>消滅アニメーション名.</summary>
        private string disappearAnimationName = null;
        /// <summary>ゲームコントローラー.</summary>
        private GameController gameController = null;
        /// <summary>当たり音.</summary>
        private string contactSoundId = null;
        /// <summary>削除時間.</summary>
        private float deleteTime = 0.0f;
        /// <summary>開始時間.</summary>
        private float startTime = 0.0f;

        /// <summary>
        /// 基準データを設定.
        /// </summary>
        /// <param name="flyAnimation">飛翔アニメーション.</param>
        /// <param name="disappearAnimation">消滅アニメーション.</param>
        public void SetUp(SkeletonAnimation flyAnimation, SkeletonAnimation disappearAnimation)
        {
            // The animation names are captured here so that Use and SetDisapperAnimation can
            // restart the clips later by name.
            this.flyAnimation = flyAnimation;
            this.disappearAnimation = disappearAnimation;
            flyAnimationName = flyAnimation.AnimationName;
            disappearAnimationName = disappearAnimation.AnimationName;
            gameController = RaceScene.GetGameController();
        }
        /// <summary>
        /// SetUp.
        /// </summary>
        /// <param name="baseObject">Base object.</param>
        public void SetUp(SpiderNest baseObject)
        {
            // On a copy of a base nest, the children are found under this transform by the base's
            // child names, so the two hierarchies must use the same names. Initialize(true)
            // rebuilds each skeleton before its animation name is read.
            flyAnimation = transform.Find(baseObject.flyAnimation.gameObject.name).GetComponent<SkeletonAnimation>();
            disappearAnimation = transform.Find(baseObject.disappearAnimation.gameObject.name).GetComponent<SkeletonAnimation>();
            flyAnimation.Initialize(true);
            disappearAnimation.Initialize(true);
            flyAnimationName = flyAnimation.AnimationName;
            disappearAnimationName = disappearAnimation.AnimationName;
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// 使用
        /// </summary>
        /// <param name="target">ターゲット.</param>
        /// <param name="player">使用者.</param>
        /// <param name="speedX">移動速度.</param>
        /// <param name="reductionRate">減速割合.</param>
        /// <param name="deleteTime">削除時間.</param>
        /// <param name="useSoundId">使用時音ID.</param>
        /// <param name="contactSoundId">当たり音ID.</param>
        public void Use(Transform target, Player player, float speedX, float reductionRate, float deleteTime, string useSoundId, string contactSoundId)
        {
            this.player = player;
            // Stored as ten times the given speed, in world units per second along x; for example,
            // 300 becomes 3000.
            this.speedX = speedX * 10f;
            // Turns a percentage into a multiplier: a reductionRate of 30 gives 1 - 30/100 = 0.7,
            // which Hit passes to GimmickSpeedInfo.
            this.reductionRate = 1f - reductionRate / 100;
            this.deleteTime = deleteTime;
            this.contactSoundId = contactSoundId;
            flyAnimation.gameObject.SetActive( true );
            flyAnimation.AnimationState.ClearTracks();
            flyAnimation.AnimationState.SetAnimation(0, flyAnimationName, true);
            // Height and depth come from the per-lane tables, indexed by the user's target lane,
            // and are set in local space.
            Vector3 pos = transform.localPosition;
            pos.y = GameController.gimmickY[player.targetLane] + offsetY;
            pos.z = GameController.gimmickZ[player.targetLane];
            transform.localPosition = pos;
            // The x coordinate is set afterwards in world space, so the nest starts level with the
            // target even if the parent is offset.
            pos = transform.position;
            pos.x = target.position.x;
            transform.position = pos;
            gameController.PlaySe(transform, useSoundId );

            // Read by Update to measure how long the nest has been out against deleteTime.
            startTime = Time.time;
        }
        /// <summary>
        /// 当たり.
        /// </summary>
        /// <param name="player">対象プレイヤー.</param>
        public void Hit(Player player, Character character)
        {
            // 使用者の場合は当たり処理は行わない
            if (this.player == player)
            {
                return;
            }
            // A nest that is already spent or expired has no further effect.
            if (!flyAnimation.gameObject.activeSelf)
            {
                return;
            }
            // The sound and the disappear animation run before the barrier check, so a player with
            // a barrier still uses up the nest and just takes no slowdown.
            gameController.PlaySe(transform, contactSoundId);

            flyAnimation.gameObject.SetActive(false);
            SetDisapperAnimation();

            if (player.skillManager.IsBarrierState(Skill.Barrier.Type.ITEM, true) ||
                player.skillManager.IsBarrierState(Skill.Barrier.Type.SPEED, true))
            {
                return;
            }

            // 自分が対象のエフェクトプレイヤー
            if (player.IsMine())
            {
                gameController.AddCommentary(CommentaryMaster.Condition.USE_ENEMY_ITEM);
            }

            // The slowdown is applied to the given character, while the barrier was checked on the
            // player.
            character.otherSpeedInfo.Add(new GimmickSpeedInfo(1f, reductionRate, character.info.speedMax));
            // The SPEED_DOWN balloon stays up while this character is the player's active racer
            // and still has any speed entry that is not NONE and not a speed-up.
            character.player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_DOWN, ()=>
            {
                return character.otherSpeedInfo.Exists(s => s.state != GimmickSpeedInfo.State.NONE && !s.isSpeedUp && character.player.GetActiveIndex() == character.index);
            });
            character.StartDownAnimation();

            // Counts and feedback go to the nest's user, not to the player who was hit.
            if (this.player.IsMine())
            {
                UserData.GetRaceData().stat.itemHitCount++;
                this.player.StatusBalloon.PlayNoteAnimation();
            }
        }

        /// <summary>
        /// 更新.
        /// </summary>
        private void Update()
        {
            if (flyAnimation != null && flyAnimation.gameObject.activeSelf )
            {
                Vector3 pos = transform.position;
                // Moves forward at a constant speedX per second, independent of frame rate.
                pos.x += speedX * Time.deltaTime;
                transform.position = pos;

                // For example, with deleteTime 5 the nest is retired on the first frame at least 5
                // seconds after Use.
                if ((Time.time - startTime) >= deleteTime)
                {
                    flyAnimation.gameObject.SetActive( false );
                    SetDisapperAnimation();
                }
            }
        }
        /// <summary>
        /// 消滅アニメーション終了.
        /// </summary>
        /// <param name="trackEntry">Track entry.</param>
        private void OnDisappearComplete(Spine.TrackEntry trackEntry)
        {
            // The handler removes itself, so each SetDisapperAnimation call gets one completion
            // callback.
            disappearAnimation.AnimationState.Complete -= new Spine.AnimationState.TrackEntryDelegate(this.OnDisappearComplete);

            disappearAnimation.gameObject.SetActive(false);
        }
        /// <summary>
        /// 消滅アニメーションセット.
        /// </summary>
        private void SetDisapperAnimation()
        {
            disappearAnimation.gameObject.SetActive(true);
            disappearAnimation.AnimationState.ClearTracks();
            // The handler is attached before SetAnimation, and the clip does not loop, so Complete
            // fires once when it ends.
            disappearAnimation.AnimationState.Complete += new Spine.AnimationState.TrackEntryDelegate(this.OnDisappearComplete);
            disappearAnimation.AnimationState.SetAnimation(0, disappearAnimationName, false);
        }
    }
}
