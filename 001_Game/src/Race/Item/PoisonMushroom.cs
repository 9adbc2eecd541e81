/*
 * Fires a mushroom along the x axis that lengthens the skill wait time of the first other racer it
 * touches. Template and clone setup work as in the other thrown items: clones find their children
 * by the template's names. Use starts the fly loop and the timer. Update moves the mushroom while
 * it flies and switches to the disappear animation once deleteTime has passed. Hit stops the
 * flight on first contact with another racer, plays the disappear animation and, unless an ITEM
 * barrier stops it, starts the skill delay effect and raises the active racer's skill wait time by
 * reductionRate.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Race.Item
{
    public class PoisonMushroom : MonoBehaviour
    {
        /// <summary>
        /// 次の位置のオフセット（Y）
        /// </summary>
        private float offsetY;

        /// <summary>
        /// スピードの減少割合
        /// </summary>
        private float reductionRate;

        /// <summary>
        /// スピード
        /// </summary>
        private float speedX = 3000f;

        // アイテムの持ち主
        private Player player;

        // 飛ぶアニメーション
        private SkeletonAnimation flyAnimation;

        // 消滅アニメーション
        private SkeletonAnimation disappearAnimation;

        // アニメーション名
        private string flyAnimationName;
        private string disappearAnimationName;

        // ゲームコントローラ
        private GameController gameController;

        // 接触音ID
        private string contactSoundId;

        // 削除時間
        private float deleteTime;

        // 飛び始めた時間
        private float startTime;

        // キャラクターにヒット済みかどうか
        private bool isHit = false;

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="flyAnimation">飛ぶアニメーション</param>
        /// <param name="disappearAnimation">消滅アニメーション</param>
        public void SetUp(SkeletonAnimation flyAnimation, SkeletonAnimation disappearAnimation)
        {
            // The template keeps these references so clones can find matching children by name.
            this.flyAnimation = flyAnimation;
            this.disappearAnimation = disappearAnimation;

            // アニメーション名を設定
            flyAnimationName = flyAnimation.AnimationName;
            disappearAnimationName = disappearAnimation.AnimationName;

            // ゲームコントローラ
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// セットアップ（基礎となるインスタンスを登録したゲームオブジェクトをコピーして生成する）
        /// </summary>
        /// <param name="baseObject">基礎となるインスタンス</param>
        public void SetUp(PoisonMushroom baseObject)
        {
            // Clone children are found by the template's child names and must exist as direct
            // children.
            flyAnimation         = transform.Find(baseObject.flyAnimation.gameObject.name).GetComponent<SkeletonAnimation>();
            disappearAnimation   = transform.Find(baseObject.disappearAnimation.gameObject.name).GetComponent<SkeletonAnimation>();

            flyAnimation.Initialize(true);
            disappearAnimation.Initialize(true);

            // アニメーション名を設定
            flyAnimationName = flyAnimation.AnimationName;
            disappearAnimationName = disappearAnimation.AnimationName;

            // ゲームコントローラ
            gameController = RaceScene.GetGameController();
        }

        /// <summary>
        /// 使う
        /// </summary>
        /// <param name="target">どこに飛ぶか</param>
        /// <param name="character">当てた選手の情報</param>
        /// <param name="player">アイテムを使った選手</param>
        /// <param name="speedX">飛ぶスピード</param>
        /// <param name="reductionRate">スピードの減少割合</param>
        /// <param name="deleteTime">削除時間</param>
        /// <param name="useSoundId">使用音ID</param>
        /// <param name="contactSoundId">アイテム使用による攻撃を受けた際の再生音</param>
        public void Use(Transform target, Character character, Player player, float speedX, float reductionRate, float deleteTime, string useSoundId, string contactSoundId)
        {
            this.player = player;
            // The raw master speed is multiplied by 10, so 250 becomes 2500 units per second.
            this.speedX = speedX * 10f;
            this.reductionRate = reductionRate;
            this.contactSoundId = contactSoundId;
            this.deleteTime = deleteTime;

            // 使用音再生
            gameController.PlaySe(transform, useSoundId);

            // 飛ぶアニメーションをアクティブにすることでアニメーションが再生される
            flyAnimation.gameObject.SetActive(true);
            flyAnimation.AnimationState.ClearTracks();
            flyAnimation.AnimationState.SetAnimation(0, flyAnimationName, true);

            // アイテムを使った選手の足元に表示
            Vector3 localPosition = transform.localPosition;
            // Height and depth come from the user's targetLane, as with the missile.
            localPosition.y = GameController.gimmickY[player.targetLane] + offsetY;
            localPosition.z = GameController.gimmickZ[player.targetLane];
            transform.localPosition = localPosition;

            // 飛ばす選手の位置に設定
            Vector3 position = transform.position;
            // The flight starts at the given transform's x, which ItemManager sets to the user's
            // transform.
            position.x = target.position.x;
            transform.position = position;

            // 発射された時刻を記憶する
            startTime = Time.time;

            // 当たり判定を有効にする
            isHit = false;
        }

        /// <summary>
        /// 何かに当たったとき
        /// </summary>
        public void Hit(Player player)
        {
            // The user cannot hit their own mushroom, and the first hit closes further hits until
            // the next Use.
            if (this.player == player || isHit)
            {
                return;
            }

            // The flag is set before any effect so a second touch in the same flight does nothing.
            isHit = true;

            // 接触音再生
            gameController.PlaySe(transform, contactSoundId);

            // 飛ぶアニメーションを非アクティブにすることでアニメーションが止まる
            flyAnimation.gameObject.SetActive(false);

            // 消滅のアニメーションを再生する
            SetDisapperAnimation();

            // 遭遇スキルバリア状態
            if (player.skillManager.IsBarrierState(Skill.Barrier.Type.ITEM, true))
            {
                // An ITEM barrier lets the mushroom disappear without delaying skills or counting
                // a hit.
                return;
            }

            if (player.IsMine())
            {
                gameController.AddCommentary(CommentaryMaster.Condition.USE_ENEMY_ITEM);
            }

            // スキル使用遅延演出開始
            player.StartSkillDecreaseEffect();

            // Characterに影響が出るスキルの場合
            player.GetActiveRacer().SetSkillWaitTimeIncrease(reductionRate, false);

            // スターを与えるため
            if (this.player.IsMine())
            {
                // The hit count goes to the user when the user is the local player; the delay goes
                // to the racer who was hit.
                UserData.GetRaceData().stat.itemHitCount++;

                // 選手のアイコンに感嘆符を表示
                this.player.StatusBalloon.PlayNoteAnimation();
            }
        }

        /// <summary>
        /// Movement and the timeout run only while the fly animation is active, so once Hit has
        /// hidden it, no second disappear animation starts.
        /// </summary>
        private void Update()
        {
            // The null check covers frames before SetUp has assigned flyAnimation.
            if (flyAnimation != null && flyAnimation.gameObject.activeSelf)
            {
                // Each frame adds speedX times deltaTime: 2500 at 0.02 s moves 50 units.
                Vector3 position = transform.position;
                position.x += speedX * Time.deltaTime;
                transform.position = position;

                // 飛んでから一定時間経過したかどうか?
                if (Time.time - startTime >= deleteTime)
                {
                    // 飛ぶアニメーションを非アクティブにすることでアニメーションが止まる
                    flyAnimation.gameObject.SetActive(false);

                    // 消滅のアニメーションを再生する
                    SetDisapperAnimation();
                }
            }
        }

        /// <summary>
        /// 消すアニメーションが終わったら
        /// </summary>
        private void OnDisappearComplete(TrackEntry trackEntry)
        {
            // Clearing the tracks before unsubscribing leaves the hidden animation idle until the
            // next use.
            disappearAnimation.AnimationState.ClearTracks();
            disappearAnimation.AnimationState.Complete -= OnDisappearComplete;

            disappearAnimation.gameObject.SetActive(false);
        }

        /// <summary>
        /// 消えるアニメーションを再生する
        /// </summary>
        private void SetDisapperAnimation()
        {
            // Clearing the tracks and subscribing right before SetAnimation makes each play raise
            // OnDisappearComplete once.
            disappearAnimation.gameObject.SetActive(true);
            disappearAnimation.AnimationState.ClearTracks();
            disappearAnimation.AnimationState.Complete += OnDisappearComplete;
            disappearAnimation.AnimationState.SetAnimation(0, disappearAnimationName, false);
        }
    }
}
