/*
 * One tile in the collection grid. Setup fills it from a MemberCollection record: condition text,
 * a pennant sprite dimmed until done, a progress gauge and digit images for progress and target.
 * Setup also stores a click callback, which OnClick later calls with the 1-based id given to
 * Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Game.Core.Data;

namespace Profile
{
    public class CollectionButton : MonoBehaviour
    {
        [SerializeField]
        private Text titleText = null;
        [SerializeField]
        private Image pennantImage = null;
        [SerializeField]
        private Sprite[] numberSprites = new Sprite[10];
        [SerializeField]
        private Image[] numberAssignments = new Image[9];
        [SerializeField]
        private Image[] maxNumberAssignments = new Image[9];
        [SerializeField]
        private Image newMark = null;
        [SerializeField]
        RectTransform gauge = null;
        [SerializeField]
        private float gaugeWidth;

        private int id=0;
        /// <summary>
        /// Set by Setup, and getName reads it, so getName needs Setup to have run first.
        /// </summary>
        private Game.Core.Net.CollectionResponse.MemberCollection myData = null;

        public CustomEvent<int> onClick = new CustomEvent<int>();

        void Start()
        {

        }

        void Update()
        {

        }

        //サムネイルを渡す
        public Sprite getThumbnail()
        {
            return (pennantImage.sprite);
        }

        //nameを渡す
        public string getName()
        {
            return myData.name;
        }

        public void Setup(int id, Game.Core.Net.CollectionResponse.MemberCollection data, UnityAction<int> call = null)
        {
            this.id = id;
            titleText.text = data.condition_content;
            // The flag fields arrive as strings and go through int.Parse, so a value that is not a
            // whole number throws a FormatException.
            if (int.Parse(data.flg_new) == 1)
            {
                newMark.gameObject.SetActive(true);
            }
            else
            {
                newMark.gameObject.SetActive(false);
            }

            pennantImage.sprite = AssetData.GetCollectionPennant(data.image_path);
            if (int.Parse(data.flg_done) == 1)
            {
                pennantImage.color = new Color(1.0f, 1.0f, 1.0f);
            }
            else
            {
                pennantImage.color = new Color(0.2f, 0.2f, 0.2f);
            }

            // Progress is capped at the target, so the gauge and digits never show more than
            // condition_value.
            int num = int.Parse(data.num);
            int maxNum = int.Parse(data.condition_value);
            if (num > maxNum)
            {
                num = maxNum;
            }
            Vector2 vec = gauge.sizeDelta;
            // The width is the share of gaugeWidth reached, with 6 as the floor; e.g. gaugeWidth
            // 300, num 3 and maxNum 10 give 90. With num 0 the gauge is hidden below instead.
            vec.x = (num * gaugeWidth) / maxNum;
            if (vec.x < 6.0f)
            {
                vec.x = 6.0f;
            }
            gauge.sizeDelta = vec;
            if (num < 1)
            {
                gauge.gameObject.SetActive(false);
            }
            else
            {
                gauge.gameObject.SetActive(true);
            }

            SetNumber(numberSprites, numberAssignments, num);
            SetNumber(numberSprites, maxNumberAssignments, maxNum);

            myData = data;

            // Clearing first means a reused tile calls only the latest callback.
            onClick.RemoveAllListeners();
            if (call != null)
            {
                onClick.AddListener(call);
            }
        }

        public void OnClick()
        {
            if (onClick != null)
            {
                onClick.Invoke(id);
            }
        }

        private void SetNumber(Sprite[] sprites, Image[] numbers, int value)
        {
            int num = value;
            // Writes digits from the ones place into numbers[0] upward, hiding a slot once the
            // value runs out. Slot 0 always shows, so 0 displays a single 0; e.g. 305 shows 5, 0,
            // 3 in slots 0 to 2 and hides the rest. numberSprites must hold the digit sprites in
            // order 0 to 9.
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
