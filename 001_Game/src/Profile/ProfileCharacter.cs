using Game.Core.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Profile
{
    /// <summary>
    /// プロフィール画面のチームキャラクター
    /// </summary>
    public class ProfileCharacter : MonoBehaviour
    {
        [SerializeField]
        private Image characterImage;  //キャラクターアイコン
        [SerializeField]
        private Farm.CharacterAttibute attibute; //属性情報
        [SerializeField]
        private Image leaderImage; //リーダーマーク
        [SerializeField]
        private Image weightImage; //体重重さアイコン

        [SerializeField]
        private List<Image> levelImages; //レベル
        [SerializeField]
        private List<Sprite> levelSprites;

        [SerializeField]
        private List<Image> rarityImages; //レアリティ

        [SerializeField]
        private List<Sprite> weightSprites; //default,1~3レアリティ,スペシャル,アルティメット(スプライトの順番の対応)

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="data"></param>
        public void Setup(CharacterData data, bool isLeader)
        {
            //画像
            characterImage.sprite = AssetData.GetCharacterIcon(data.GetAppearanceId());
            //属性
            attibute.Setup(data);
            //リーダーかどうか
            leaderImage.gameObject.SetActive(isLeader);

            //レベル
            SetLevel(data.level);

            //レアリティ
            var master = CharacterMaster.Get(data.characterId);
            SetRarity(master.rarity);
        }

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="attributeId">1~5</param>
        /// <param name="level"></param>
        /// <param name="rarity"></param>
        /// <param name="isLeader"></param>
        public void Setup(int characterId, int attributeId, int level, int rarity, int weight, bool isLeader)
        {
            //画像
            characterImage.sprite = AssetData.GetCharacterIcon(characterId);
            //属性
            attibute.Setup(attributeId - 1);
            //リーダーかどうか
            leaderImage.gameObject.SetActive(isLeader);
            //レベル
            SetLevel(level);
            //レアリティ
            SetRarity(rarity);
            //体重
            SetWeight(weight);

        }
        /// <summary>
        /// レベルを設定
        /// </summary>
        /// <param name="level"></param>
        private void SetLevel(int level)
        {
            // Two digits are shown; the tens digit is hidden below 10. Levels of 100 or more wrap,
            // so 123 shows as "23".
            levelImages[1].gameObject.SetActive(level > 9);
            levelImages[1].sprite = levelSprites[(level / 10) % 10];
            levelImages[0].sprite = levelSprites[level % 10];

        }

        /// <summary>
        /// レアリティ設定
        /// </summary>
        /// <param name="rarity"></param>
        private void SetRarity(int rarity)
        {
            // For example, rarity 3 lights images 0 to 2 and hides the rest; values above the
            // image count light them all.
            for (int i = 0; i < rarityImages.Count; ++i)
            {
                //データ上のレアリティ以下なら表示
                rarityImages[i].gameObject.SetActive(i < rarity);
            }
        }

        /// <summary>
        /// 体重設定
        /// </summary>
        /// <param name="weightType"></param>
        private void SetWeight(int weightType)
        {
            // weightType starts at 1, so type 1 picks the first sprite; 0 would index out of
            // range.
            weightImage.sprite = weightSprites[weightType - 1];
        }
    }
}
