/*
 * Shows a character's boost-plus count as tens and ones digit images, or only the plus image above
 * 99, and hides the object when the count is 0 or less.
 */
using UnityEngine;
using Game.Util;
using Game.Sound;
using Base.Ui;
using Base.Util;

namespace Farm
{
    public class CharacterBoostPlus : MonoBehaviour
    {
        //----------------------------------------------
        //コンポーネント

        [SerializeField] UnityEngine.UI.Image[] numImages = new UnityEngine.UI.Image[3]; //0:十　1:一　2:+
        [SerializeField] Sprite[] numberSprites = new Sprite[10];


        void Start()
        { }

        public void Setup(CharacterData characterData)
        {
            int boostPlus = characterData.boostPlus;
            gameObject.SetActive((boostPlus > 0));

            // Every image is hidden first so digits from a previous character don't linger.
            for (int i = 0; i < numImages.Length; i++)
            {
                numImages[i].gameObject.SetActive(false);
            }

            if( boostPlus == 0 )
            {
                return;
            }

            if (boostPlus > 99)
            {
                numImages[2].gameObject.SetActive(true);
            }
            else
            {
                SetNum(boostPlus);
            }
        }

        void SetNum(int num)
        {
            numImages[1].gameObject.SetActive(true);
            numImages[0].gameObject.SetActive(num >= 10);

            // Example: 47 shows sprites 4 and 7; for 5 the tens image stays hidden.
            numImages[0].sprite = numberSprites[(num/10)%10];
            numImages[1].sprite = numberSprites[num%10];
        }
    }
}
