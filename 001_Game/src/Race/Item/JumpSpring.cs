/*
 * Places a spring under a racer and makes that racer jump. SetUp caches the Spine animation, its
 * name and the game controller, and must run before Use. Use puts the spring on the racer's lane,
 * freezes the animation at timeScale 0 and immediately calls Hit with the same racer. Hit
 * unfreezes the animation, plays it once and starts the jump. When the animation completes, the
 * handler unsubscribes itself and hides the object.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Race.Item
{
    public class JumpSpring : MonoBehaviour
    {
        /// <summary>
        /// 到達位置のオフセット（X）
        /// </summary>
        private float offsetX;

        /// <summary>
        /// 到達位置のオフセット（Y）
        /// </summary>
        private float offsetY;

        // 消滅アニメーション
        private SkeletonAnimation disappearAnimation;

        // 消滅アニメーション名
        private string disappearAnimationName;

        // 対象者
        private Player player;

        // ゲームコントローラーのインスタンス
        private GameController gameController;

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="disappearAnimation">消滅アニメーション</param>
        public void SetUp(SkeletonAnimation disappearAnimation)
        {
            this.disappearAnimation = disappearAnimation;

            // 消滅のアニメーションを初期化
            disappearAnimationName = disappearAnimation.AnimationName;

            // ゲームコントローラ取得
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// 跳ねる
        /// </summary>
        /// <param name="target">配置先</param>
        /// <param name="player">対象者</param>
        /// <param name="useSoundId">使用音ID</param>
        public void Use(Transform target, Player player, string useSoundId)
        {
            // Hit compares against this field, so only the racer passed here can trigger the
            // spring.
            this.player = player;

            // 使用音再生
            gameController.PlaySe(transform, useSoundId);

            // 消滅アニメーションをアクティブにすることで、スタート
            disappearAnimation.gameObject.SetActive(true);
            disappearAnimation.Initialize(true);

            // 消滅アニメーションのスピードを停止
            disappearAnimation.timeScale = 0;

            // 対象者の足元に表示
            Vector3 localPosition = transform.localPosition;
            // The height is the lane's ground line plus offsetY and the depth is the lane's
            // gimmick z, both indexed by the racer's targetLane.
            localPosition.y = GameController.gimmickGroundY[player.targetLane] + offsetY;
            localPosition.z = GameController.gimmickZ[player.targetLane];
            transform.localPosition = localPosition;

            // 位置のオフセットをかける
            Vector3 position = transform.position;
            // X is set in world space after y and z are set locally, placing the spring offsetX
            // less than the target's x.
            position.x = target.position.x - offsetX;
            transform.position = position;

            // Hit runs at once with the same player, so the jump starts inside Use.
            Hit(player);
        }

        /// <summary>
        /// 何かに当たったとき
        /// </summary>
        public void Hit(Player player)
        {
            // Any racer other than the one stored by Use is ignored.
            if (this.player != player)
            {
                return;
            }

            // A timeScale below 1 means the spring has not fired since Use set it to 0. This keeps
            // repeated Hit calls from subscribing the handler or starting the jump twice.
            if (disappearAnimation.timeScale < 1)
            {
                // 消滅のアニメーションの再生を始める
                disappearAnimation.timeScale = 1;

                // 消滅のアニメーションが終了してからオブジェクトを消すようにイベント設定
                disappearAnimation.AnimationState.Complete += OnDisappearComplete;

                // 消滅のアニメーションに切り替える
                disappearAnimation.AnimationState.SetAnimation(0, disappearAnimationName, false);

                // 跳ねる処理開始
                player.StartJump();
            }
        }

        // 消滅のアニメーションが終わったとき
        private void OnDisappearComplete(TrackEntry trackEntry)
        {
            // イベントの登録を解除
            disappearAnimation.AnimationState.Complete -= OnDisappearComplete;

            // After this, the spring stays hidden until the next Use reactivates it.
            disappearAnimation.gameObject.SetActive(false);
        }
    }
}
