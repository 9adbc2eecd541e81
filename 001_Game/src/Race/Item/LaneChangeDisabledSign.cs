/*
 * A sign that, when broken, blocks the breaking racer's lane changes for a time. SetUp caches
 * three Spine animations, the put animation's collider and the game controller. Use stores the
 * owner, duration and contact sound and plays the put animation with the collider off;
 * OnPutComplete turns the collider on again. Hit plays the break animation and then, unless the
 * breaker has an ITEM or SIGN barrier, applies the block using the display animation and counts a
 * hit for the owner when the owner is the local player.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Race.Item
{
    public class LaneChangeDisabledSign : MonoBehaviour
    {
        // 数秒間タイマー開放する
        private float noTime;

        // アイテムの持ち主
        private Player player;

        // 設置アニメーション
        private SkeletonAnimation putAnimation;

        // 破壊アニメーション
        private SkeletonAnimation breakAnimation;

        // 標識アニメーション
        private SkeletonAnimation displayAnimation;

        // 設置・破壊のアニメーション名
        private string putAnimationName;
        private string breakAnimationName;

        // ゲームのコントローラークラス
        private GameController gameController;

        // 解除音ID
        private string contactSoundId;

        // 設置アニメーションのコライダー
        private Collider2D putCollider;

        /// <summary>
        /// Only z is nonzero, so the sign sits 0.005 below the target's z: a target at z 1.0 puts
        /// the sign at 0.995.
        /// </summary>
        private Vector3 offset = new Vector3(0f, 0f, -0.005f);

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="putAnimation">設置アニメーション</param>
        /// <param name="breakAnimation">破壊アニメーション</param>
        /// <param name="displayAnimation">標識アニメーション</param>
        public void SetUp(SkeletonAnimation putAnimation, SkeletonAnimation breakAnimation, SkeletonAnimation displayAnimation)
        {
            this.putAnimation = putAnimation;
            this.breakAnimation = breakAnimation;
            this.displayAnimation = displayAnimation;
            putCollider = putAnimation.GetComponent<Collider2D>();

            // 各アニメーション名を設定
            putAnimationName = putAnimation.AnimationName;
            breakAnimationName = breakAnimation.AnimationName;

            // ゲームコントローラ取得
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// 置く
        /// </summary>
        /// <param name="player">アイテムの持ち主</param>
        /// <param name="target">配置したい物</param>
        /// <param name="noTime">解放するまでの時間</param>
        /// <param name="useSoundId">使用音ID</param>
        /// <param name="contactSoundId">解除音ID</param>
        public void Use(Player player, Transform target, float noTime, string useSoundId, string contactSoundId)
        {
            this.player = player;
            this.noTime = noTime;
            this.contactSoundId = contactSoundId;

            // The collider stays off while the put animation plays, so the sign cannot be hit
            // until OnPutComplete enables it.
            putCollider.enabled = false;

            // 設置アニメーションを開始
            putAnimation.gameObject.SetActive(true);
            // Tracks are cleared before subscribing so the put animation starts fresh from track
            // 0.
            putAnimation.AnimationState.ClearTracks();
            putAnimation.AnimationState.Complete += OnPutComplete;
            putAnimation.AnimationState.SetAnimation(0, putAnimationName, false);

            // 指定した位置に置く
            Vector3 position = transform.position;
            // The sign takes the target's full world position plus the offset.
            position.x = target.position.x + offset.x;
            position.y = target.position.y + offset.y;
            position.z = target.position.z + offset.z;
            transform.position = position;

            // 音再生
            gameController.PlaySe(transform, useSoundId);
        }

        /// <summary>
        /// 破る
        /// </summary>
        /// <param name="player">標識を破った選手</param>
        public void Hit(Player player)
        {
            // レーンチェンジ使用不可の標識解除音再生
            gameController.PlaySe(transform, contactSoundId);

            // The put visual is swapped for the break visual before the barrier check, so the sign
            // breaks even when the effect is then blocked.
            putAnimation.gameObject.SetActive(false);
            breakAnimation.gameObject.SetActive(true);
            breakAnimation.AnimationState.Complete += OnBreakComplete;
            // The animation loops, and Spine raises Complete at the end of the first loop, where
            // OnBreakComplete clears the tracks and hides it.
            breakAnimation.AnimationState.SetAnimation(0, breakAnimationName, true);

            // 遭遇スキルバリア状態
            if (player.skillManager.IsBarrierState(Skill.Barrier.Type.ITEM, true)
                || player.skillManager.IsBarrierState(Skill.Barrier.Type.SIGN, true))
            {
                return;
            }

            if (player.IsMine())
            {
                // The commentary runs only when the racer who broke the sign is the local player.
                gameController.AddCommentary(CommentaryMaster.Condition.USE_ENEMY_ITEM);
            }

            // 破ったプレイヤーをレーンチェンジ不可にする
            player.StartLaneChangeNotPossible(noTime, displayAnimation.gameObject);

            // スターを与えるため
            if (this.player.IsMine())
            {
                // this.player is the owner stored by Use, while player is the racer who broke the
                // sign.
                UserData.GetRaceData().stat.itemHitCount++;
            }
        }

        /// <summary>
        /// 壊すアニメーションが終わったとき
        /// </summary>
        private void OnBreakComplete(TrackEntry trackEntry)
        {
            // Clearing the tracks first keeps the looping break animation from continuing while
            // hidden.
            breakAnimation.AnimationState.ClearTracks();
            breakAnimation.AnimationState.Complete -= OnBreakComplete;

            breakAnimation.gameObject.SetActive(false);
        }

        /// <summary>
        /// 置くアニメーションが終わったとき
        /// </summary>
        private void OnPutComplete(TrackEntry trackEntry)
        {
            putAnimation.AnimationState.Complete -= OnPutComplete;

            // Unsubscribing first means a replayed put animation triggers this handler only once
            // per Use.
            putCollider.enabled = true;
        }
    }
}
