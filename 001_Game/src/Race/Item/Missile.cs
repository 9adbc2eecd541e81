/*
 * Fires a missile along the x axis from a racer's position and makes the first other racer it hits
 * spin. The template instance is set up with SetUp(flyAnimation, explosionAnimation); clones
 * created by ItemManager call SetUp(baseObject) to find their own children by the template's
 * names. Use starts the fly loop and the timer, and Update moves the missile each frame until the
 * duration ends. Hit ends the flight early, plays the explosion and applies the spin unless an
 * ITEM barrier stops it. The isHit flag keeps the explosion from playing twice.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Race.Item
{
    public class Missile : MonoBehaviour
    {
        /// <summary>
        /// 次の位置のオフセット（Y）
        /// </summary>
        private float offsetY;

        /// <summary>
        /// スピード
        /// </summary>
        private float speedX = 3000f;

        /// <summary>
        /// 飛んでいる期間
        /// </summary>
        private float duration;

        /// <summary>
        /// 回転している期間
        /// </summary>
        private float spinTime;

        // アイテムの使用者
        private Player player;

        /// <summary>
        /// 飛んでいる先
        /// </summary>
        private Transform target;

        // 飛び始めた時間
        private float startTime;

        // 飛ぶアニメーション
        private SkeletonAnimation flyAnimation;

        // 爆発アニメーション
        private SkeletonAnimation explosionAnimation;

        // アニメーション名
        private string flyAnimationName;
        private string explosionAnimationName;

        // 爆発音ID
        private string explosionSoundId;

        // ゲームコントローラ
        private GameController gameController;

        // 命中したかどうか
        private bool isHit;

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="flyAnimation">飛ぶアニメーション</param>
        /// <param name="explosionAnimation">爆発アニメーション</param>
        public void SetUp(SkeletonAnimation flyAnimation, SkeletonAnimation explosionAnimation)
        {
            // This overload is for the template, whose names are later used by clones to find
            // their own children.
            this.flyAnimation = flyAnimation;
            this.explosionAnimation = explosionAnimation;

            // アニメーション名を設定
            flyAnimationName = flyAnimation.AnimationName;
            explosionAnimationName = explosionAnimation.AnimationName;

            // ゲームコントローラ取得
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// セットアップ（基礎となるインスタンスを登録したゲームオブジェクトをコピーして生成する）
        /// </summary>
        /// <param name="baseObject">基礎となるインスタンス</param>
        public void SetUp(Missile baseObject)
        {
            // transform.Find looks up direct children by name, so the clone must have children
            // named like the template's animation objects.
            flyAnimation       = transform.Find(baseObject.flyAnimation.gameObject.name).GetComponent<SkeletonAnimation>();
            explosionAnimation = transform.Find(baseObject.explosionAnimation.gameObject.name).GetComponent<SkeletonAnimation>();

            // Both clone animations are initialized before their names are read.
            flyAnimation.Initialize(true);
            explosionAnimation.Initialize(true);

            // アニメーション名を設定
            flyAnimationName = flyAnimation.AnimationName;
            explosionAnimationName = explosionAnimation.AnimationName;

            // ゲームコントローラ取得
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// 使う
        /// </summary>
        /// <param name="target">どこに飛ぶか</param>
        /// <param name="player">アイテムを使った選手</param>
        /// <param name="speedX">スピード</param>
        /// <param name="duration">飛んでいる期間</param>
        /// <param name="spinTime">回転している期間</param>
        /// <param name="hitSoundId">命中音ID</param>
        /// <param name="explosionSoundId">爆発音ID</param>
        public void Use(Transform target, Player player, float speedX, float duration, float spinTime, string hitSoundId, string explosionSoundId)
        {
            // ItemManager passes the user's transform here. Update uses the field only as a
            // running flag and clears it when the flight ends.
            this.target = target;
            this.player = player;
            // The master speed is scaled by 10, so a param of 300 gives 3000 units per second.
            this.speedX = speedX * 10f;
            this.duration = duration;
            this.spinTime = spinTime;
            this.explosionSoundId = explosionSoundId;

            // 飛ぶアニメーションをアクティブにすることでアニメーションが再生される
            flyAnimation.gameObject.SetActive(true);
            flyAnimation.AnimationState.ClearTracks();
            flyAnimation.AnimationState.SetAnimation(0, flyAnimationName, true);

            // アイテムを使った選手の足元に表示
            Vector3 localPosition = transform.localPosition;
            // The start height and depth come from the user's targetLane.
            localPosition.y = GameController.gimmickY[player.targetLane] + offsetY;
            localPosition.z = GameController.gimmickZ[player.targetLane];
            transform.localPosition = localPosition;

            // 飛ばす選手の位置に設定
            Vector3 position = transform.position;
            // X starts at the given transform's world x.
            position.x = target.position.x;
            transform.position = position;

            // 発射音再生
            gameController.PlaySe(transform, hitSoundId);

            // ミサイルが発射された時刻を記憶する
            startTime = Time.time;

            // 命中フラグ初期化
            isHit = false;
        }

        /// <summary>
        /// 何かに当たったとき
        /// </summary>
        public void Hit(Player player)
        {
            // The user cannot hit their own missile, and only the first hit counts.
            if (this.player == player || isHit)
            {
                return;
            }

            // The flag is set before any effect so that the timeout in Update does not play a
            // second explosion.
            isHit = true;

            // 飛んでいるアニメーションを非アクティブにするのにより、アニメーションが止まる
            flyAnimation.gameObject.SetActive(false);

            // 爆発音再生
            gameController.PlaySe(transform, explosionSoundId);

            // 爆発のアニメーションを再生する
            SetExplosionAnimation();

            // 遭遇スキルバリア状態
            if (player.skillManager.IsBarrierState(Skill.Barrier.Type.ITEM, true))
            {
                // Under an ITEM barrier the missile still explodes, but no spin or stats are
                // applied.
                return;
            }

            if (player.IsMine())
            {
                gameController.AddCommentary(CommentaryMaster.Condition.USE_ENEMY_ITEM);
            }

            // ミサイルに当たったら回転
            player.StartSpin(spinTime);

            // スターを与えるため
            if (this.player.IsMine())
            {
                // The stats go to the user only when the user is the local player; the player who
                // was hit gets the spin.
                UserData.GetRaceData().stat.itemHitCount++;

                UserData.GetRaceData().stat.spinCount++;

                // 選手のアイコンに感嘆符を表示
                this.player.StatusBalloon.PlayNoteAnimation();
            }
        }

        /// <summary>
        /// Moves the missile and ends the flight once duration seconds have passed since Use.
        /// </summary>
        private void Update()
        {
            // 本体が消えている場合は、アニメーションをしない
            if (target == null)
            {
                // Returns early before Use has run and after the flight has ended.
                return;
            }

            // 飛ぶアニメーションが表示されているときのみ飛ぶ
            if (flyAnimation.gameObject.activeSelf)
            {
                // At speedX 3000 and a 0.02 s frame, x advances 60 units. Movement stops once Hit
                // has hidden the fly animation.
                Vector3 position = transform.position;
                position.x += speedX * Time.deltaTime;
                transform.position = position;
            }

            // ミサイルが飛んでから一定時間経過したかどうか?
            if (Time.time - startTime >= duration)
            {
                // 飛んでいるアニメーションを非アクティブにするのにより、アニメーションが止まる
                flyAnimation.gameObject.SetActive(false);

                // 爆発のアニメーションを再生する
                if (!isHit)
                {
                    // The timeout branch runs at most once per Use, because the target is cleared
                    // right after.
                    SetExplosionAnimation();
                }

                // If a hit already played the explosion, it is not played again here.
                target = null;
            }
        }

        /// <summary>
        /// 爆発のアニメーションが終わったとき
        /// </summary>
        private void OnExplosionComplete(TrackEntry trackEntry)
        {
            // Unsubscribing keeps a later explosion from running this handler twice.
            explosionAnimation.AnimationState.Complete -= OnExplosionComplete;

            explosionAnimation.gameObject.SetActive(false);
        }

        /// <summary>
        /// 爆発のアニメーションを再生する
        /// </summary>
        private void SetExplosionAnimation()
        {
            // Clearing the tracks before subscribing restarts the explosion from its first frame.
            explosionAnimation.gameObject.SetActive(true);
            explosionAnimation.AnimationState.ClearTracks();
            explosionAnimation.AnimationState.Complete += OnExplosionComplete;
            explosionAnimation.AnimationState.SetAnimation(0, explosionAnimationName, false);
        }
    }
}
