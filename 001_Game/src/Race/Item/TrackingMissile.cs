/*
 * Fires a homing missile that flies toward an enemy racer, or straight along +x when there is
 * none, and makes the first other player it hits spin. SetUp gets the fly and explosion
 * animations, either passed in or found on a copied object. Use places the missile in the user's
 * lane at the player target's x and starts flying. The playerTarget field acts as the live flag:
 * Update moves the missile only while it is set, and both Hit and the timeout clear it after
 * switching to the one-shot explosion animation, which hides itself when it completes.
 */
using System;
using UnityEngine;
using Race;
using Spine.Unity;

namespace Race.Item
{
    public class TrackingMissile : MonoBehaviour
    {
        /// <summary>スピード.</summary>
        private float speed = 3000;
        /// <summary>有効時間.</summary>
        private float duration = 0.0f;
        /// <summary>スピン時間.</summary>
        private float spinTime = 0.0f;
        /// <summary>使用者.</summary>
        private Player player = null;
        /// <summary>飛翔アニメーション.</summary>
        private SkeletonAnimation flyAnimation = null;
        /// <summary>爆発アニメーション.</summary>
        private SkeletonAnimation explosionAnimation = null;
        /// <summary>飛翔アニメーション名.</summary>
        private string flyAnimationName = null;
        /// <summary>爆発アニメーション名.</summary>
        private string explosionAnimationName = null;
        /// <summary>プレイヤーターゲット.</summary>
        private Transform playerTarget = null;
        /// <summary>敵ターゲット.</summary>
        private Transform enemyTarget = null;
        /// <summary>爆発音.</summary>
        private string explosionSoundId = null;
        /// <summary>開始時間.</summary>
        private float startTime = 0.0f;
        /// <summary>ゲームコントローラー.</summary>
        private GameController gameController = null;

        /// <summary>
        /// SetUp.
        /// </summary>
        /// <param name="flyAnimation">飛翔アニメーション.</param>
        /// <param name="explosionAnimation">爆発アニメーション.</param>
        public void SetUp(SkeletonAnimation flyAnimation, SkeletonAnimation explosionAnimation)
        {
            this.flyAnimation = flyAnimation;
            this.explosionAnimation = explosionAnimation;
            flyAnimationName = flyAnimation.AnimationName;
            explosionAnimationName = explosionAnimation.AnimationName;
            gameController = RaceScene.GetGameController();
        }
        /// <summary>
        /// SetUp.
        /// </summary>
        /// <param name="baseObject">Base object.</param>
        public void SetUp(TrackingMissile baseObject)
        {
            // On a copy, the child animations are found by the base object's child names, so both
            // objects need the same child names. Initialize(true) rebuilds each skeleton before
            // its animation name is read.
            flyAnimation = transform.Find(baseObject.flyAnimation.gameObject.name).GetComponent<SkeletonAnimation>();
            explosionAnimation = transform.Find(baseObject.explosionAnimation.gameObject.name).GetComponent<SkeletonAnimation>();
            flyAnimation.Initialize(true);
            explosionAnimation.Initialize(true);
            flyAnimationName = flyAnimation.AnimationName;
            explosionAnimationName = explosionAnimation.AnimationName;
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// 使用.
        /// </summary>
        /// <param name="playerTarget">プレイヤーターゲット.</param>
        /// <param name="enemyTarget">敵ターゲット.</param>
        /// <param name="player">使用者.</param>
        /// <param name="speedX">移動速度.</param>
        /// <param name="duration">有効時間.</param>
        /// <param name="spinTime">スピン時間.</param>
        /// <param name="hitSoundId">当たり音ID.</param>
        /// <param name="explosionSoundId">爆発音ID.</param>
        public void Use(Transform playerTarget, Transform enemyTarget, Player player, float speedX, float duration, float spinTime, string hitSoundId, string explosionSoundId )
        {
            this.playerTarget = playerTarget;
            this.enemyTarget = enemyTarget;
            this.player = player;
            // Ten times the given value, in world units per second; for example, 250 gives 2500.
            this.speed = speedX * 10f;
            this.duration = duration;
            this.spinTime = spinTime;
            this.explosionSoundId = explosionSoundId;
            flyAnimation.gameObject.SetActive(true);
            flyAnimation.AnimationState.ClearTracks();
            flyAnimation.AnimationState.SetAnimation(0, flyAnimationName, true);
            // Lane height and depth are set in local space, then x is taken from playerTarget in
            // world space.
            Vector3 pos = transform.localPosition;
            pos.y = GameController.gimmickY[player.targetLane];
            pos.z = GameController.gimmickZ[player.targetLane];
            transform.localPosition = pos;
            pos = transform.position;
            pos.x = playerTarget.position.x;
            transform.position = pos;
            gameController.PlaySe(transform, hitSoundId);

            // Update compares elapsed time since this moment with duration.
            startTime = Time.time;
        }
        /// <summary>
        /// 当たり.
        /// </summary>
        /// <param name="player">対象プレイヤー.</param>
        public void Hit(Player player, bool isDamage = true)
        {
            // 使用者の場合は当たり処理は行わない
            if (this.player == player)
            {
                return;
            }

            // The fly object is hidden before the barrier check, so a hit always ends the missile
            // even when no spin follows.
            flyAnimation.gameObject.SetActive( false );
            gameController.PlaySe(transform, explosionSoundId);

            SetExplosionAnimation();
            // Clearing playerTarget stops Update from moving the missile any further.
            playerTarget = null;

            // バリア状態の場合は何もしない
            if (player.skillManager.IsBarrierState(Skill.Barrier.Type.ITEM, true) || !isDamage)
            {
                // With isDamage false, a hit only plays the explosion and applies no spin or
                // stats.
                return;
            }

            // 自分が対象のエフェクトプレイヤー
            if (player.IsMine())
            {
                gameController.AddCommentary(CommentaryMaster.Condition.USE_ENEMY_ITEM);
            }
            // The spin length is the spinTime given to Use.
            player.StartSpin(spinTime);

            // Hit and spin counts are credited to the missile's user.
            if (this.player.IsMine())
            {
                UserData.GetRaceData().stat.itemHitCount++;
                UserData.GetRaceData().stat.spinCount++;
                this.player.StatusBalloon.PlayNoteAnimation();
            }
        }

        /// <summary>
        /// 更新.
        /// </summary>
        private void Update()
        {
            // A null playerTarget means the missile is not in flight, either before Use or after a
            // hit or timeout.
            if (playerTarget == null)
            {
                return;
            }

            Vector3 pos = transform.position;
            // 敵が見つからなかった場合は直進
            if (enemyTarget == null)
            {
                pos.x += (speed * Time.deltaTime);
            }
            else
            {
                // Normalizing the offset gives a unit direction, so the missile closes in on the
                // enemy at a steady speed per second whatever the distance; it re-aims every frame
                // as the enemy moves.
                Vector3 nrm = enemyTarget.position - transform.position;
                nrm.Normalize();
                pos += (speed * nrm * Time.deltaTime);
            }

            transform.position = pos;

            // Without a hit, the missile explodes on the first frame at least duration seconds
            // after Use.
            if ((Time.time - startTime) >= duration)
            {
                flyAnimation.gameObject.SetActive( false );
                SetExplosionAnimation();
                playerTarget = null;
            }
        }
        /// <summary>
        /// 爆発アニメーション終了.
        /// </summary>
        /// <param name="trackEntry">Track entry.</param>
        private void OnExplosionComplete(Spine.TrackEntry trackEntry)
        {
            // Removing the handler inside it ties one completion to each SetExplosionAnimation
            // call.
            explosionAnimation.AnimationState.Complete -= new Spine.AnimationState.TrackEntryDelegate(this.OnExplosionComplete);

            explosionAnimation.gameObject.SetActive(false);
        }
        /// <summary>
        /// 爆発アニメーションセット.
        /// </summary>
        private void SetExplosionAnimation()
        {
            explosionAnimation.gameObject.SetActive(true);
            explosionAnimation.AnimationState.ClearTracks();
            // The handler is attached before the non-looping clip starts, so Complete fires once
            // when the explosion ends.
            explosionAnimation.AnimationState.Complete += new Spine.AnimationState.TrackEntryDelegate(this.OnExplosionComplete);
            explosionAnimation.AnimationState.SetAnimation(0, explosionAnimationName, false);
        }
    }
}
