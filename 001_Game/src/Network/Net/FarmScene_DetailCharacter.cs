/*
 * Wraps a Spine SkeletonGraphic character for UI display. SetAnimation plays clips on track 1 and
 * shows or hides the Shadow and Sweat children depending on the clip type. Helpers report clip
 * length, reset the pose and tint the model. Awake finds the skeleton and the children, and Start
 * measures the generated mesh to size the shadow and place the sweat effect.
 */
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
    public class DetailCharacter : MonoBehaviour
    {
        [NonSerialized]
        public Bounds bounds;
        SkeletonGraphic character;
        GameObject shadow;
        GameObject sweat;
        Color grayColor;

        void Awake()
        {
            character = GetComponentInChildren<SkeletonGraphic>();
            // This runs before shadow and sweat are looked up, which is why SetAnimation and
            // SetActiveShadow tolerate null for them.
            SetAnimation(Character.AnimationType.STAY);
            shadow = transform.Find("Shadow").gameObject;
            sweat = transform.Find("Sweat").gameObject;
            grayColor = Utility.GetColor("#929292FF");
        }

        void Start()
        {
            AdjustSize();
        }

        void Update()
        {
        }

        /// <summary>
        /// アニメーション変更
        /// </summary>
        public void SetAnimation(Character.AnimationType type)
        {
            SetActiveShadow(!IsShadowlessAnimation(type));
            if (sweat != null)
            {
                sweat.SetActive(IsSweatAnimation(type));
            }
            character.AnimationState.ClearTrack(1);
            // The enum value indexes Character.ANIMATION_NAMES, so that array must list names in
            // enum order. The loop flag comes from IsLoopAnimation.
            character.AnimationState.SetAnimation(1, Character.ANIMATION_NAMES[(int)type], IsLoopAnimation(type));
        }
        public void SetOutInAnimation(float delay = 0)
        {
            SetAnimation(Character.AnimationType.OUT);
            // Queues IN to follow OUT on track 1, passing the given delay to Spine.
            character.AnimationState.AddAnimation(1, Character.ANIMATION_NAMES[(int)Character.AnimationType.IN], false, delay);
        }
        public float GetAnimationTime(Character.AnimationType type)
        {
            // Reads the clip's duration in seconds from the skeleton data by name. PlayAnimation
            // uses this value to time its waits.
            return character.AnimationState.Data.SkeletonData.FindAnimation(Character.ANIMATION_NAMES[(int)type]).Duration;
        }
        public void ClearAnimation()
        {
            character.Skeleton.SetToSetupPose();
            character.AnimationState.ClearTrack(1);
        }
        public void SetMask(bool b)
        {
            // Black gives a silhouette. False restores white, which also clears any gray set by
            // SetGray.
            character.color = b ? Color.black : Color.white;
        }
        public void SetGray(bool b)
        {
            character.color = b ? grayColor : Color.white;
        }
        // アニメーションを制御
        // 種別に対してループさせるかを判定
        public static bool IsLoopAnimation(Character.AnimationType type)
        {
            return
                type == Character.AnimationType.DASH ||
                type == Character.AnimationType.FATIGUE ||
                type == Character.AnimationType.STAY ||
                type == Character.AnimationType.WIN;
        }
        // 影を表示しないアニメーションの種別を判定
        public static bool IsShadowlessAnimation(Character.AnimationType type)
        {
            return
                type == Character.AnimationType.IN ||
                type == Character.AnimationType.OUT;
        }
        // 汗を表示するアニメーションの種別を判定
        public static bool IsSweatAnimation(Character.AnimationType type)
        {
            return
                type == Character.AnimationType.FATIGUE;
        }
        public Vector2 Lerp(Vector2 v0, Vector2 v1, float t)
        {
            return v1;
        }
        // 影の表示の有無を設定
        public void SetActiveShadow(bool b)
        {
            if (shadow == null)
            {
                return;
            }
            shadow.SetActive(b);
        }

        void AdjustSize()
        {
            // Stores the bounds of the last generated mesh in the public bounds field.
            bounds = character.SpineMeshGenerator.LastGeneratedMesh.bounds;
            RectTransform rt = (RectTransform)shadow.transform;
            Utility.SetAnchoredPosition(rt, 0, float.NaN);
            // Shadow width is the mesh width, capped at SHADOW_MAX * 100.
            float width = Mathf.Min(Character.SHADOW_MAX * 100, bounds.size.x);
            Utility.SetSizeDeleta(rt, width, float.NaN);
            AdjustSweat();
        }

        void AdjustSweat()
        {
            sweat.SetActive(true);
            RectTransform rt = (RectTransform)sweat.transform;
            float x = bounds.center.x - 8; //Characterクラスにて調整してるのかスケール調整がいまいちになるため個別に調整
            // Example: a mesh center y of 250 gives 2.5 - 100 = -97.5.
            float y = bounds.center.y / 100 - 100;
            Utility.SetAnchoredPosition(rt, x, y);
            // Left hidden so that only SetAnimation with FATIGUE shows it.
            sweat.SetActive(false);
        }
    }
}
