/*
 * Plays the pennant-acquired effect. Open sets the pennant sprite and name, restarts the
 * CollectionGet animation, activates the object and plays a jingle. Update marks the effect ended
 * once the animation is 80% through, and CollectionPanel polls getEnd before opening the next
 * effect.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Data;

namespace Profile
{
    /// <summary>
    /// ペナント獲得演出クラス
    /// </summary>
    public class GetEffect:MonoBehaviour
    {
        /// <summary>
        /// True when no effect is running; it starts true so getEnd reports ended before any Open.
        /// </summary>
        private bool mbEffectEnd = true;

        [SerializeField]
        private Text penantName=null;
        [SerializeField]
        private Image thumbnailImage=null;

        //サムネイルと名称を持つ獲得ペナント用クラス
        public class NewEffectData
        {
            public string name;
            public string imagePath;
            public string collectionID;
        }

        // Use this for initialization
        void Awake()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (!mbEffectEnd)
            {
                // Reads layer 0's normalized time, so the effect counts as ended at 0.8 of the
                // clip.
                if (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.8f)
                {
                    mbEffectEnd = true;
                }
            }
        }

        public void Open(NewEffectData data)
        {
            thumbnailImage.sprite = AssetData.GetCollectionPennant(data.imagePath);
            penantName.text = data.name;

            GetComponent<Animator>().Play("CollectionGet", 0, 0.0f);
            gameObject.SetActive(true);
            mbEffectEnd = false;

            //ペナントが表示されたときにＳＥ
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.JINGLE_COLLECTION_01, false);
        }
        //再生終了直前か
        public bool getEnd()
        {
            return mbEffectEnd;
        }
    }
}
