/*
 * Keeps one player's barrier state and drives its Spine effect. SetBarrier starts a NEW_BARRIER
 * that ends after breakCount hits counted by PlayHitAnimation. SetBarrierOld starts a barrier of a
 * given Type that UpdateBarrier ends once limitTime seconds have passed since startTime. Both end
 * in Reset, which plays the dead animation and removal SE if an animation is live, calls the end
 * callback once with the given type, and sets nowState back to NONE. Init must run first because
 * both setters use the controller's effect manager and the player's transform.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine;
using Spine.Unity;
using DG.Tweening;
using Game.Sound;
using Tutorial;

namespace Skill
{
    public class Barrier : MonoBehaviour
    {
        /// <summary>
        /// バリアの種類
        /// </summary>
        public enum Type
        {
            NONE,
            COLLISION,
            SPEED,
            STAMINA,
            SHADOW,
            BLOCKER,
            SKILL,
            GIMMICK,
            ITEM,
            SIGN,
            NEW_BARRIER,
        }

        /// <summary>
        /// 旧バリア時のアニメーション番号
        /// </summary>
        public enum OldBarrierAnimations
        {
            /// <summary>
            /// Animation indices of the timed barrier, which has no AGAIN animation, so DEAD is 1
            /// and WAIT is 2.
            /// </summary>
            APPEAR,
            DEAD,
            WAIT,
        }

        /// <summary>
        /// バリア時のアニメーション番号
        /// </summary>
        public enum BarrierAnimations
        {
            /// <summary>
            /// NONE marks that no barrier animation is live; the other values match the NEW_BARRIER
            /// animation indices 0 to 3, and AGAIN is passed directly as index 1.
            /// </summary>
            NONE = -1,
            APPEAR,
            AGAIN,
            DEAD,
            WAIT,
        }

        // 状態フラグ
        [NonSerialized] public Type nowState = Type.NONE;
        // 開始時間
        [NonSerialized] public float startTime;
        // 制限時間
        [NonSerialized] public float limitTime;
        // 弾く回数
        [NonSerialized] public int breakCount;

        Player player;
        RaceController controller;
        Effect effect;
        Action<Type> endAct;
        string removeSe;
        /// <summary>
        /// Selects which index table GetDeadAnimation and GetWaitAnimation use.
        /// </summary>
        bool isNewBarrier;

        /// <summary>
        /// アニメーションのステート
        /// </summary>
        BarrierAnimations animState;

        /// <summary>
        /// The appear animation is index 0 in both tables.
        /// </summary>
        int GetAppearAnimation()
        {
            return (isNewBarrier ? 0 : 0);
        }

        int GetDeadAnimation()
        {
            return (isNewBarrier ? 2 : 1);
        }

        int GetWaitAnimation()
        {
            return (isNewBarrier ? 3 : 2);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init(RaceController controller, Player player)
        {
            this.controller = controller;
            this.player = player;
            startTime = 0.0f;
        }

        /// <summary>
        /// バリアを解除
        /// </summary>
        public void Reset(Type type = Type.NEW_BARRIER)
        {
            // The dead animation plays only while an animation is live and an effect exists, and
            // animState returns to NONE when that animation completes.
            if (animState != BarrierAnimations.NONE && effect != null)
            {
                animState = BarrierAnimations.DEAD;
                effect.SetAnimation(GetDeadAnimation(), false, true, delegate { animState = BarrierAnimations.NONE; });
                SoundPlayer.PlaySe(removeSe);
            }
            if (endAct != null)
            {
                // The callback is cleared right after it is called, so a later Reset does not call
                // it again.
                endAct(type);
                endAct = null;
            }
            // Clearing the state makes PlayHitAnimation and UpdateBarrier ignore this barrier
            // until a new one is set.
            startTime = 0.0f;
            nowState = Type.NONE;
        }

        /// <summary>
        /// バリア
        /// </summary>
        /// <param name="effectId">通常1体のエフェクトID</param>
        /// <param name="breakCount">バリアが何回破れるか</param>
        /// <param name="endAct">破れた時のアクション</param>
        public void SetBarrier(int effectId, int breakCount, Action<Type> endAct = null, string removeSe = "")
        {
            isNewBarrier = true;
            // Stays APPEAR until the appear animation completes, then the callback switches to the
            // looping wait animation.
            animState = BarrierAnimations.APPEAR;
            effect = controller.effectManager.GetEffect(effectId, player.dependedTransform, GetAppearAnimation(), false, true, false, delegate
            {
                animState = BarrierAnimations.WAIT;
                effect.SetAnimation(GetWaitAnimation(), true, false);
            });
            nowState = Type.NEW_BARRIER;
            // For example, a breakCount of 3 plays AGAIN on the first two hits and resets on the
            // third.
            this.breakCount = breakCount;
            this.removeSe = removeSe;
            this.endAct = endAct;
        }

        /// <summary>
        /// 環境バリア
        /// </summary>
        public void SetBarrierOld(int effectId, int barrierType, float limitTime, Action<Barrier.Type> endAct = null, string removeSe = "")
        {
            isNewBarrier = false;
            effect = controller.effectManager.GetEffect(effectId, player.dependedTransform, GetAppearAnimation(), false, true, false, delegate
            {
                // 生み出し完成時に待機アニメを再生する（消滅エフェクトの表示と重なるのを避けるため）
                effect.SetAnimation(GetWaitAnimation(), true, false);
            });
            // The caller's barrierType integer is cast directly to a Type.
            nowState = (Type)barrierType;
            // With breakCount 0, a hit drops it to -1, so any hit ends a timed barrier at once.
            breakCount = 0;
            startTime = Time.time;
            this.limitTime = limitTime;
            this.removeSe = removeSe;
            this.endAct = endAct;
        }

        /// <summary>
        /// バリアのタイプごとに適切なアニメーションを再生する
        /// </summary>
        /// <param name="type"></param>
        public void PlayHitAnimation(Type type)
        {
            if (nowState == Type.NONE)
            {
                return;
            }

            // Each hit costs one count; reaching zero or below resets with the hit's type, which
            // is passed on to the end callback.
            breakCount--;
            if (breakCount <= 0)
            {
                Reset(type);
            }
            else
            {
                animState = BarrierAnimations.AGAIN;
                // Plays index 1 (AGAIN) and returns to the wait animation only if the barrier is
                // still a NEW_BARRIER when it finishes.
                effect.SetAnimation((int)BarrierAnimations.AGAIN, false, false, delegate
                {
                    animState = BarrierAnimations.WAIT;
                    if (nowState == Type.NEW_BARRIER)
                    {
                        effect.SetAnimation(GetWaitAnimation(), true, false);
                    }
                }, 1.0f, true);
            }
        }

        /// <summary>
        /// アップデート
        /// </summary>
        public void UpdateBarrier()
        {
            // Only timed barriers expire here; for example startTime 10 and limitTime 5 reset on
            // the first update after time 15.
            if (nowState != Type.NONE && nowState != Type.NEW_BARRIER && (Time.time - startTime) > limitTime)
            {
                Reset(Type.NEW_BARRIER);
            }
        }
    }
}
