/*
 * Shows a short animation at each tap. It listens to ScreenEventSystem clicks, creates the effect
 * under this object at the tap's world position, and destroys it once the prefab's TapEffect clip
 * has played.
 */
using UnityEngine;
using Base.Ui;
using Base.Util;

namespace Game.Core.Ui
{
    public class TapEffect : MonoBehaviour
    {
        [SerializeField]
        private GameObject effectPrefab;

        [SerializeField]
        private Camera mainCamera;

        // アニメーションの時間
        private float animationTime;

        void Start ()
        {
            // The effectPrefab must carry an Animator, because its controller is read right below.
            ScreenEventSystem.GetInstance().onClick.AddListener(this.OnClick);

            // Animationの時間取得
            RuntimeAnimatorController animatorController = this.effectPrefab.GetComponent<Animator>().runtimeAnimatorController;
            // The length is read once from the prefab's controller, so every spawned copy has the
            // same lifetime.
            this.animationTime = AnimationUtil.GetAnimationLength(animatorController, "TapEffect");
        }

        void Update ()
        {

        }

        private void OnClick(ScreenEventSystem.PointerEventData eventData)
        {
            // 画面座標系のクリック位置をカメラ座標系に変換
            Vector3 screenToWorldPoint = this.mainCamera.ScreenToWorldPoint(eventData.position);

            // エフェクトを生成
            GameObject effect = Utility.CreateGameObject(this.effectPrefab, this.transform);

            // クリック位置にエフェクトを配置
            Utility.SetPosition(effect.transform, screenToWorldPoint.x, screenToWorldPoint.y);

            // アニメーションの時間でエフェクト破棄
            Destroy(effect, this.animationTime);
        }
    }
}
