/*
 * Fills a dialog for one collection entry, laid out like a CollectionButton: effect and condition
 * texts, pennant, a capped progress gauge and digit images. The name stays behind a placeholder
 * until the entry is done. Open ends with the inherited Init call.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Profile
{
    public class DetailDialog : MessageBox
    {
        [SerializeField]
        Image pennantImage = null;
        [SerializeField]
        Text titleText = null;
        [SerializeField]
        Text effectText = null;
        [SerializeField]
        Text clearText = null;
        [SerializeField]
        RectTransform gauge = null;
        [SerializeField]
        private float gaugeWidth;
        [SerializeField]
        private Sprite[] numberSprites = new Sprite[10];
        [SerializeField]
        private Image[] numberAssignments = new Image[9];
        [SerializeField]
        private Image[] maxNumberAssignments = new Image[9];

        // Update is called once per frame
        void Update()
        {

        }
        public void Open(Game.Core.Net.CollectionResponse.MemberCollection data)
        {
            effectText.text = data.effect_content;
            // Line breaks in the condition text are removed before it is shown.
            clearText.text = data.condition_content.Replace("\n",string.Empty);
            pennantImage.sprite = Game.Core.Data.AssetData.GetCollectionPennant(data.image_path);

            if (int.Parse(data.flg_done) == 1)
            {
                titleText.text = data.name;
                pennantImage.color = new Color(1.0f, 1.0f, 1.0f);
            }
            else
            {
                // Not yet completed: the real name is hidden and the pennant is dimmed to 20%
                // grey.
                titleText.text ="？？？？？";
                pennantImage.color = new Color(0.2f, 0.2f, 0.2f);
            }

            int num = int.Parse(data.num);
            int maxNum = int.Parse(data.condition_value);
            if( num > maxNum)
            {
                num = maxNum;
            }
            Vector2 vec=gauge.sizeDelta;
            // Same gauge rule as CollectionButton: e.g. gaugeWidth 300, num 5 and maxNum 5 give
            // the full 300. The width never goes below 6, and num 0 hides the gauge.
            vec.x = (num * gaugeWidth) / maxNum;
            if(vec.x < 6)
            {
                vec.x = 6;
            }
            gauge.sizeDelta = vec;
            if (num < 1)
            {
                gauge.gameObject.SetActive(false);
            }else
            {
                gauge.gameObject.SetActive(true);
            }

            SetNumber(numberSprites, numberAssignments, num);
            SetNumber(numberSprites, maxNumberAssignments, maxNum);

            Init();

        }

        void SetNumber(Sprite[] sprites, Image[] numbers, int value)
        {
            int num = value;
            // Digits go from the ones place into numbers[0] upward. Slot 0 always shows, so 0
            // displays a single 0, and higher slots hide once the value is used up; e.g. 42 shows
            // 2 and 4 in slots 0 and 1.
            for (int i = 0; i < numbers.Length; ++i)
            {
                if (num == 0 && i > 0)
                {
                    numbers[i].gameObject.SetActive(false);
                }
                else
                {
                    numbers[i].sprite = sprites[num % 10];
                    numbers[i].gameObject.SetActive(true);
                }
                num /= 10;
            }
        }
    }
}
