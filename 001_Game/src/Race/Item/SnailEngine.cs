/*
 * Attaches a looping speed effect to a racer and registers a timed speed change on the active
 * Character. SetUp caches the animation and the game controller before Use. Use adds a
 * GimmickSpeedInfo to the Character's otherSpeedInfo, adds a SPEED_UP balloon status whose
 * predicate checks for any active speed-up entry, and plays a sound. Update keeps the effect on
 * the racer's position until limitTime has passed or the racer has changed, then hides it.
 */
using Spine.Unity;
using UnityEngine;
using Spine;

namespace Race.Item
{
    public class SnailEngine : MonoBehaviour
    {
        // 使っているアニメーション
        private SkeletonAnimation useAnimation;

        // 使った対象
        private Transform target;
        /// <summary>
        /// Held separately from target so Update can read isChange on the racer that used the item.
        /// </summary>
        private Player targetPlayer;

        // ゲームコントローラークラス
        private GameController gameController;

        // かたつむりのエンジンを使い始めた時間
        private float useTime;

        // 何秒間続くのか
        private float limitTime;

        // z軸を0だと背景とかぶるようにするため
        private float offsetZ = -0.005f;

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="useAnimation">使用アニメーション</param>
        public void SetUp(SkeletonAnimation useAnimation)
        {
            this.useAnimation = useAnimation;

            // ゲームコントローラ取得
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// 選手の背中に張りつける
        /// </summary>
        /// <param name="target">張り付く対象</param>
        /// <param name="character">対象者の情報</param>
        /// <param name="effectTime">効果時間</param>
        /// <param name="speedRate">速度割合</param>
        /// <param name="transitionTime">遷移時間</param>
        /// <param name="soundId">使用音ID</param>
        public void Use(Transform target, Character character, float effectTime, float speedRate, float transitionTime, string soundId)
        {
            // ItemManager passes the player's transform, so the effect follows the player object.
            this.target = target;

            useAnimation.gameObject.SetActive(true);
            useAnimation.AnimationState.ClearTracks();
            // The animation name is fixed here rather than read from the SkeletonAnimation.
            useAnimation.AnimationState.SetAnimation(0, "Speed_effect", true);

            // Update reads isChange on this player to end the effect early when the racer changes.
            targetPlayer = character.player;
            useTime = Time.time;
            limitTime = effectTime;

            // 速度変化情報の登録
            character.otherSpeedInfo.Add(new GimmickSpeedInfo(effectTime, speedRate, character.info.speedMax, false));

            // ステータスバルーンへの状態反映
            character.player.StatusBalloon.AddStatus(StatusBalloon.BalloonKind.SPEED_UP,
                () => { return character.otherSpeedInfo.Exists(s => { return s.state == GimmickSpeedInfo.State.ACTIVE && s.isSpeedUp; }); });

            // The position is set once here so the effect appears on the racer in the same frame
            // as Use.
            SetPosition();

            gameController.PlaySe(transform, soundId);
        }

        /// <summary>
        /// Keeps the effect on the racer each frame until it ends.
        /// </summary>
        private void Update()
        {
            // 本体が消えている場合は、アニメーションをしない
            if (target == null || targetPlayer == null)
            {
                // Returns early before Use has run and after the effect has ended.
                return;
            }

            // The position is updated before the end check, so the effect tracks the racer through
            // its last frame.
            SetPosition();

            // かたつむりのエンジンを使い始めた時間から指定した時間が過ぎたらもしくは選手が交代したら
            if (Time.time - useTime > limitTime || targetPlayer.isChange)
            {
                // かたつむりアニメーションを非アクティブにする
                useAnimation.gameObject.SetActive(false);

                // Clearing target stops further Update work until the next Use. The speed info
                // added in Use is not removed here.
                target = null;
            }
        }

        /// <summary>
        /// 指定した位置に設定
        /// </summary>
        private void SetPosition()
        {
            Vector3 position = transform.position;
            position.x = target.position.x;
            position.y = target.position.y;
            // Subtracting the negative offsetZ adds 0.005, so a target at z 0 puts the effect at z
            // 0.005.
            position.z = target.position.z - offsetZ;
            transform.position = position;
        }

        /// <summary>
        /// 使用アニメーションが終わった時
        /// </summary>
        private void OnUseComplete(TrackEntry trackEntry)
        {
            // イベントの登録解除
            useAnimation.AnimationState.Complete -= OnUseComplete;

            useAnimation.gameObject.SetActive(false);
        }
    }
}
