using UnityEngine;
using UnityEngine.UI;

namespace Quest.UI
{
    /// <summary>
    /// 画像切り替え
    /// </summary>
    public class SwitchingImage : MonoBehaviour
    {
        /// <summary>
        /// ONの画像
        /// </summary>
        [SerializeField]
        private Sprite on;

        /// <summary>
        /// OFFの画像
        /// </summary>
        [SerializeField]
        private Sprite off;

        /// <summary>
        /// 切り替え対象の画像
        /// </summary>
        [SerializeField]
        private Image image;

        /// <summary>
        /// ONかどうか
        /// </summary>
        [SerializeField]
        private bool isOn = true;

        /// <summary>
        /// ONかどうか
        /// </summary>
        public bool IsOn
        {
            // Reflects the last SetIsOn or SetSwich call, or the serialized value before either.
            get
            {
                return this.isOn;
            }
        }

        /// <summary>
        /// ON・OFF設定
        /// </summary>
        /// <param name="isOn">真偽値</param>
        public void SetIsOn(bool isOn)
        {
            // The sprite is refreshed at once, so callers do not need to redraw.
            this.isOn = isOn;

            this.SetSprite();
        }

        /// <summary>
        /// ON・OFF切り替え
        /// </summary>
        public void SetSwich()
        {
            this.isOn = !this.isOn;

            this.SetSprite();
        }


        // Use this for initialization
        void Awake()
        {
            // Applies the serialized state so the first frame already shows the matching sprite.
            this.SetSprite();
        }

        /// <summary>
        /// 画像を表示
        /// </summary>
        private void SetSprite()
        {
            // 絵の切り替え
            this.image.sprite = this.isOn ? this.on : this.off;
        }
    }
}
