/*
 * Turns a Spine effect object into a beam hitbox. Init disables any CircleCollider2D, adds a
 * zero-sized BoxCollider2D, rewinds track 0 and tags the object "Beam". Each Update fits the box
 * to the mesh bounds in the owner's local space and reverses or deletes the beam when its
 * animation ends. Hit hands a struck player to the hit action, then deletes, reverses or lets the
 * beam pass. Delete makes it a plain effect again, removing the added collider and this component.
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

    public class Beam : MonoBehaviour
    {
        /// <summary>
        /// Set by Init and Reverse so the next Update only arms the collider and skips resizing for
        /// that frame.
        /// </summary>
        bool isCreatedFrame = false; // 生成された時のフレーム
        bool isCollider = false; // 当たり判定のオンオフ
        bool isPenetrate = false; // ビームを敵で止めるかどうか
        bool isReverse = false; // 帰りのビームを追加するかどうか
        bool nowReverse = false; // 帰ってきている時
        MeshRenderer mesh;
        BoxCollider2D boxCollider;
        SkeletonAnimation skeleton;
        Player owner;
        Action<Player> hitAction;

        #region init
        /// <summary>
        /// ビームを初期化する
        /// </summary>
        public void Init(bool isPenetrate, bool isReverse, Player owner, Action<Player> hitAct)
        {
            var circle = GetComponent<CircleCollider2D>();
            if(circle != null)
            {
                circle.enabled = false;
            }

            mesh = GetComponent<MeshRenderer>();

            boxCollider = gameObject.AddComponent<BoxCollider2D>();
            boxCollider.offset = new Vector2(0.0f, 0.0f);
            // The box starts at zero size, and Hit requires a width above 0.1, so nothing can be
            // hit before the first resize.
            boxCollider.size = new Vector2(0.0f, 0.0f);

            skeleton = GetComponent<SkeletonAnimation>();
            // Rewinding track 0 starts the beam animation from its beginning.
            skeleton.AnimationState.GetCurrent(0).TrackTime = 0f;
            gameObject.tag = "Beam";

            isCollider = false;
            isCreatedFrame = true;
            nowReverse = false;

            this.isPenetrate = isPenetrate;
            this.isReverse = isReverse;
            this.owner = owner;

            // A null hitAct leaves hitAction unchanged.
            if (hitAct != null)
            {
                hitAction = hitAct;
            }
        }
        #endregion

        #region hit
        /// <summary>
        /// ビームが敵にヒットした時
        /// </summary>
        public void Hit(Character target)
        {
            if (owner != null)
            {
                // Hits are ignored while the owner is jumping and when the beam reaches its own
                // owner.
                if(owner.isJump || target.player == owner)
                {
                    return;
                }
            }

            if(hitAction != null && target.player != owner && isCollider)
            {
                if (boxCollider.size.x > 0.1f)
                {
                    hitAction(target.player);
                    // Without penetration the beam is deleted, or reversed when isReverse is set;
                    // with penetration it keeps going.
                    if (!isReverse && !isPenetrate)
                    {
                        Delete();
                    }
                    else if (isReverse && !isPenetrate)
                    {
                        Reverse();
                    }
                }
            }
        }
        #endregion

        #region delete
        /// <summary>
        /// ビームを消す
        /// </summary>
        public void Delete()
        {
            gameObject.tag = "Effect";
            hitAction = null;
            // Rewinds and hides the object; Unity destroys the collider and this component at the
            // end of the frame.
            skeleton.AnimationState.GetCurrent(0).TrackTime = 0f;
            gameObject.SetActive(false);
            isCollider = false;
            isCreatedFrame = false;

            Destroy(GetComponent<BoxCollider2D>());
            Destroy(GetComponent<Beam>());

            var circle = GetComponent<CircleCollider2D>();
            if (circle != null)
            {
                circle.enabled = true;
            }
        }
        #endregion

        #region reverse
        /// <summary>
        /// ビームを帰らせる、1回だけ
        /// </summary>
        void Reverse()
        {
            isCreatedFrame = true;
            // The returning beam leaves isCollider false, and Update does not re-arm it while
            // nowReverse is set, so Hit does nothing during the return.
            isCollider = false;
            nowReverse = true;

            TrackEntry entry = skeleton.AnimationState.GetCurrent(0);
            // Progress is the fraction of the outgoing animation played, capped at 1; 0.3 of 0.6
            // seconds gives 0.5.
            float percent = entry.TrackTime / entry.AnimationEnd;
            if(percent > 1f)
            {
                percent = 1f;
            }

            skeleton.state.ClearTrack(0);
            // Switches to the skeleton's second animation and starts it at (1 - progress) of its
            // length, so a beam half way out begins its return half way; at full progress it
            // starts at 0.
            skeleton.state.SetAnimation(0, skeleton.Skeleton.Data.Animations.Items[1].Name, false);
            skeleton.AnimationState.GetCurrent(0).TrackTime = skeleton.AnimationState.GetCurrent(0).AnimationEnd * (1f - percent);
        }
        #endregion

        #region update
        void Update()
        {
            if (owner != null)
            {
                if (isCreatedFrame)
                {
                    if(!nowReverse)
                    {
                        isCollider = true;
                    }
                    isCreatedFrame = false;
                }
                else
                {
                    // Mesh bounds are taken into the owner's local space; the box is centred on
                    // them in x, fixed at 0.5 in y, and at most 1.5 tall, so x from 1 to 5 gives
                    // offset 3 and width 4.
                    Vector3 max = owner.transform.InverseTransformPoint(mesh.bounds.max);
                    Vector3 min = owner.transform.InverseTransformPoint(mesh.bounds.min);

                    boxCollider.offset = new Vector2((min.x + max.x) / 2f, 0.5f);
                    float height = max.y - min.y;
                    if(height >= 1.5f)
                    {
                        height = 1.5f;
                    }
                    boxCollider.size = new Vector2(max.x - min.x, height);

                    float length = skeleton.AnimationState.GetCurrent(0).AnimationEnd;
                    float now = skeleton.AnimationState.GetCurrent(0).TrackTime;
                    // A track time of 0 or less deletes the beam.
                    if (now <= 0f && !isCreatedFrame)
                    {
                        Delete();
                    }
                    else if((now / length) >= 1.0f)
                    {
                        // At the end of the animation a reversible beam turns back once;
                        // otherwise, or after returning, it is deleted.
                        if(isReverse && !nowReverse)
                        {
                            Reverse();
                        }
                        else
                        {
                            Delete();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
