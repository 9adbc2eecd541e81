/*
 * Fills one gacha-result tile either as an item (item frame, thumbnail and count text) or as a
 * character (frame chosen by rarity 3 to 5, thumbnail and new mark). The character setup also
 * stores a plus count. SetSoul later switches a tile to its soul state, and StartSoul and EndSoul
 * move and hide the Soul object. The plus badge is drawn afterwards by viewPlusNum or
 * SetNewPlusNum, depending on whether the new mark is showing. Both of them delegate to
 * SetPlusNum, which builds the number from digit sprites.
 */
using Game.Core.Data;
using Gacha;
using UnityEngine;
using UnityEngine.UI;

namespace GachaResult
{
    public class EmissionsIcon : MonoBehaviour
    {
        public Soul GetSoul()
        {
            return soul;
        }

        [SerializeField] Sprite rea3Icon = null;
        [SerializeField] Sprite rea4Icon = null;
        [SerializeField] Sprite rea5Icon = null;
        [SerializeField] Sprite itemIcon = null;
        [SerializeField] Image icon = null;
        [SerializeField] GachaReality gachaReality = null;
        [SerializeField] GameObject character = null;
        [SerializeField] GameObject item = null;
        [SerializeField] Image characterThumb = null;
        [SerializeField] GameObject characterExp = null;
        [SerializeField] Image itemThumb = null;
        [SerializeField] Text itemText = null;
        [SerializeField] GameObject itemBefore = null;
        [SerializeField] GameObject skeletonGrapic = null;
        [SerializeField] Soul soul = null;
        [SerializeField] GameObject newMark = null;
        [SerializeField] ParticleSystem soulEffeect = null;

        /// <summary>
        /// Shows the item layout: the item frame, the thumbnail from AssetData and the count text.
        /// For example, number 3 gives "×3".
        /// </summary>
        public void SetupItem(int id, int number)
        {
            itemBefore.SetActive(true);
            skeletonGrapic.SetActive(true);
            soul.gameObject.SetActive(false);
            item.gameObject.SetActive(true);
            characterThumb.gameObject.SetActive(false);
            newMark.gameObject.SetActive(false);
            characterExp.gameObject.SetActive(false);
            icon.sprite = itemIcon;
            itemThumb.sprite = AssetData.GetItemIcon(id);
            itemText.text = "×" + number;
            soulEffeect.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only two digit slots exist, so counts above 99 show the single max image instead of
        /// digits.
        /// </summary>
        private static readonly int PLUS_MAX = 99;

        private int miPlusNum;

        [SerializeField] GameObject plus = null;
        [SerializeField] Image plusCountImage10 = null;
        [SerializeField] Image plusCountImage1 = null;
        [SerializeField] Image plusCountImage1Center = null;
        [SerializeField] Image plusCountImageMax = null;
        [SerializeField] Sprite[] plusCountImageNums = null;
        [SerializeField] Animator plusAnime = null;

        /// <summary>
        /// plusNum takes priority, and duplicateNum is used only when plusNum is zero or negative.
        /// For example, plusNum 0 and duplicateNum 2 store 2. The badge is hidden here and appears
        /// only when SetPlusNum runs later.
        /// </summary>
        public void SetupCharacter(CharacterMaster characterMaster, int id, bool isNew, int plusNum, int duplicateNum)
        {
            newMark.SetActive(isNew);
            itemBefore.SetActive(true);
            skeletonGrapic.SetActive(true);
            soul.gameObject.SetActive(false);
            characterThumb.gameObject.SetActive(true);

            miPlusNum = 0;
            if (plusNum > 0)
            {
                miPlusNum = plusNum;
            }
            else
            {
                miPlusNum = duplicateNum;
            }
            
            plus.gameObject.SetActive(false);
            item.gameObject.SetActive(false);
            character.gameObject.SetActive(true);
            // A rarity other than 3, 4 or 5 leaves the frame sprite, rarity display and thumbnail
            // unchanged.
            switch (characterMaster.rarity)
            {
                case 3:
                    icon.sprite = rea3Icon;
                    SetCharacterIcon(characterMaster, id);
                    break;
                case 4:
                    icon.sprite = rea4Icon;
                    SetCharacterIcon(characterMaster, id);
                    break;
                case 5:
                    icon.sprite = rea5Icon;
                    SetCharacterIcon(characterMaster, id);
                    break;
            }
        }

        /// <summary>
        /// Hides the egg and skeleton layers, passes the conversion number to Soul.Init, dims the
        /// thumbnail to 60% grey and plays the soul particle effect.
        /// </summary>
        public void SetSoul(int soulConversionNumber)
        {
            itemBefore.SetActive(false);
            skeletonGrapic.SetActive(false);
            soul.Init(soulConversionNumber);
            characterThumb.color = new Color(0.6f, 0.6f, 0.6f);
            soulEffeect.gameObject.SetActive(true);
            soulEffeect.Play();
        }

        public void StartSoul(Transform target)
        {
            soul.Run(target);
        }

        public void EndSoul()
        {
            soul.gameObject.SetActive(false);
        }

        /// <summary>
        /// +数字のビュー（new の表示はない）
        /// </summary>
        /// <returns></returns>
        public bool viewPlusNum()
        {
            // When the new mark is showing, this returns false without drawing. SetNewPlusNum
            // covers the opposite case, so only one of the two can draw a given tile's badge.
            if (newMark.gameObject.GetActive() == false)
            {
                return SetPlusNum();
            }

            return false;
        }

        /// <summary>
        /// プラス数のNew表示
        /// </summary>
        /// <returns>プラス数値表示要素があるかどうかのフラグ</returns>
        public bool SetNewPlusNum()
        {
            // This is the counterpart of viewPlusNum and draws the badge only on tiles that carry
            // the new mark.
            if (newMark.gameObject.activeSelf == true)
            {
                return SetPlusNum();
            }

            return false;
        }

        /// <summary>
        /// Returns true when the badge is shown and false when the stored count is zero or less.
        /// The "pluseffect" state plays only if an Animator is assigned.
        /// </summary>
        public bool SetPlusNum()
        {
            if (miPlusNum > 0)
            {
                if (plusAnime != null)
                {
                    plusAnime.gameObject.SetActive(true);
                    plusAnime.Play("pluseffect");
                }
                plus.gameObject.SetActive(true);

                if (miPlusNum > PLUS_MAX)
                {
                    plusCountImageMax.gameObject.SetActive(true);
                    plusCountImage10.gameObject.SetActive(false);
                    plusCountImage1.gameObject.SetActive(false);
                    plusCountImage1Center.gameObject.SetActive(false);
                }
                else
                {
                    // All digit images are hidden first, so digits from an earlier call cannot
                    // stay visible.
                    plusCountImageMax.gameObject.SetActive(false);

                    plusCountImage10.gameObject.SetActive(false);
                    plusCountImage1.gameObject.SetActive(false);
                    plusCountImage1Center.gameObject.SetActive(false);

                    // 数値を置き換える
                    int plusNum1 = miPlusNum;

                    // Two-digit counts are split into tens and ones. For example, 47 gives
                    // plusNum10 4 and plusNum1 47 − 40 = 7, which become sprite indices 4 and 7. A
                    // single digit uses the centred image instead. plusCountImageNums must hold
                    // one sprite per digit, 0 to 9, in index order.
                    if (miPlusNum > 9)
                    {
                        plusCountImage10.gameObject.SetActive(true);
                        int plusNum10 = miPlusNum / 10;
                        plusCountImage10.sprite = plusCountImageNums[plusNum10];
                        plusNum1 -= plusNum10 * 10;

                        plusCountImage10.gameObject.SetActive(true);
                        plusCountImage1.sprite = plusCountImageNums[plusNum1];
                        plusCountImage1.gameObject.SetActive(true);
                    }
                    else
                    {
                        plusCountImage1Center.sprite = plusCountImageNums[plusNum1];
                        plusCountImage1Center.gameObject.SetActive(true);
                    }
                }

                return true;
            }

            return false;
        }

        void SetCharacterIcon(CharacterMaster characterMaster, int id)
        {
            gachaReality.SetRarity(characterMaster.rarity);
            item.SetActive(false);
            character.SetActive(true);
            characterThumb.sprite = AssetData.GetCharacterIcon(id);
        }

        /// <summary>
        /// Hides only the egg layer and only if it is active. The rest of the tile is left as it
        /// is.
        /// </summary>
        public void eggInactive()
        {
            if(itemBefore.GetActive() == true){ itemBefore.SetActive(false); }
        }
    }
}
