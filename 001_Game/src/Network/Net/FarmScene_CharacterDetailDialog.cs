/*
 * Shows a character's detail popup. Open clears any earlier model, builds a UI character under the
 * detail parent, fills in name, description, attribute, weight and rarity stars, and then applies
 * DETAIL mode. OnClickChangeMode switches between DETAIL and BIG, which moves the same character
 * object between two parents and toggles the info panel and buttons. OnClick steps through a fixed
 * animation list and runs each entry in a coroutine that ends by returning the character to STAY.
 * All of these share the character field, so Open must run before either click handler.
 */
using Base.Util;
using Spine;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
    public class CharacterDetailDialog : MessageBox
    {
        enum Mode
        {
            DETAIL,
            BIG
        }

        [SerializeField]
        FarmScene farmScene;
        [SerializeField]
        DialogManager dialogManager;
        [SerializeField]
        Transform characterParent;
        [SerializeField]
        Transform characterBigParent;
        [SerializeField]
        Text characterName;
        [SerializeField]
        Text description;
        [SerializeField]
        Image attributeIconImage;
        [SerializeField]
        Image weightImage;
        [SerializeField]
        Image weight2Image;
        [SerializeField]
        Image[] rarityStarImages = new Image[5];
        [SerializeField]
        GameObject detailButton;
        [SerializeField]
        GameObject bigButton;
        [SerializeField]
        GameObject information;

        DetailCharacter character;
        Coroutine animationRoutine;
        /// <summary>
        /// Position in animationOrder. OnClick advances it before reading it, so entry 0 (STAY) is
        /// never picked by a click.
        /// </summary>
        int animationIndex = 0;
        static readonly Character.AnimationType[] animationOrder = {
            Character.AnimationType.STAY,
            Character.AnimationType.DASH,
            Character.AnimationType.FATIGUE,
            Character.AnimationType.SKILL,
            Character.AnimationType.HIT,
            Character.AnimationType.IN,
            Character.AnimationType.WIN,
            Character.AnimationType.SPIN_BEFORE,
        };
        Mode mode = Mode.DETAIL;

        void Start()
        {
        }

        void Update()
        {
        }

        /// <summary>
        /// ダイアログを開く
        /// </summary>
        public void Open(CharacterData data)
        {
            // Both parents are emptied because BIG mode reparents the character under
            // characterBigParent, so the previous model may sit under either one.
            foreach (Transform child in characterParent)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in characterBigParent)
            {
                Destroy(child.gameObject);
            }

            mode = Mode.DETAIL;
            gameObject.SetActive(true);
            GameObject characterObject = Utility.CreateGameObject(FarmScene.GetUiCharacterPrefab(data.GetAppearanceId()), characterParent);
            character = characterObject.AddComponent<DetailCharacter>();
            characterName.text = data.name;
            description.text = data.description;
            animationIndex = 0;
            attributeIconImage.sprite = FarmScene.GetAttributeIconSprite(data.master.attribute);
            weightImage.sprite = FarmScene.GetWeightSprite(data.weightType);
            weight2Image.sprite = FarmScene.GetWeight2Sprite(data.weightType);
            SetRarity(data.master.rarity);
            SetMode(mode);
        }

        void SetMode(Mode mode)
        {
            this.mode = mode;
            information.SetActive(mode == Mode.DETAIL);
            detailButton.SetActive(mode != Mode.DETAIL);
            bigButton.SetActive(mode == Mode.DETAIL);
            characterParent.gameObject.SetActive(mode == Mode.DETAIL);
            characterBigParent.gameObject.SetActive(mode == Mode.BIG);
            // Passing false for worldPositionStays keeps the character's local position and scale,
            // so it takes its placement from the new parent.
            character.transform.SetParent(mode == Mode.DETAIL ? characterParent : characterBigParent, false);
        }

        void SetRarity(int rarity)
        {
            // Stars are enabled from the left. Rarity 3 lights indices 0 to 2, a value of 0 or
            // less hides all stars, and a value at or above the array length shows all of them.
            for (int i = 0; i < rarityStarImages.Length; i++)
            {
                rarityStarImages[i].enabled = (i < rarity);
            }
        }

        public void OnClick()
        {
            // Trace: from index 0 the first click plays DASH (1). The seventh click plays
            // SPIN_BEFORE (7) and resets the index to 0, so the next click plays DASH again.
            animationIndex++;
            if (animationRoutine != null)
            {
                StopCoroutine(animationRoutine);
            }
            // Stopping the earlier routine first keeps an older run from switching the character
            // back to STAY in the middle of the new animation.
            animationRoutine = StartCoroutine(PlayAnimation(animationOrder[animationIndex]));
            if (animationIndex == animationOrder.Length - 1)
            {
                animationIndex = 0;
            }
        }

        IEnumerator PlayAnimation(Character.AnimationType type)
        {
            character.ClearAnimation();
            float time = 3.0f;
            // SPIN_BEFORE is followed by SPIN_AFTER, and IN is preceded by OUT. Each part is
            // waited for its own clip length.
            if (type == Character.AnimationType.SPIN_BEFORE)
            {
                time = character.GetAnimationTime(type);
                character.SetAnimation(type);
                yield return new WaitForSeconds(time);
                time = character.GetAnimationTime(Character.AnimationType.SPIN_AFTER);
                character.SetAnimation(Character.AnimationType.SPIN_AFTER);
            }
            else if (type == Character.AnimationType.IN)
            {
                time = character.GetAnimationTime(Character.AnimationType.OUT);
                character.SetAnimation(Character.AnimationType.OUT);
                yield return new WaitForSeconds(time);

                time = character.GetAnimationTime(type);
                character.SetAnimation(type);
            }
            else
            {

                float animationTime = character.GetAnimationTime(type);
                if (!DetailCharacter.IsLoopAnimation(type))
                {
                    // スパインアニメーションループ設定になっているが、ループしない
                    time = animationTime;
                }
                else
                {
                    time = animationTime;
                    // Looping clips play in whole repeats until at least 3 seconds have passed. A
                    // 1.2 s loop gives 1.2, 2.4, 3.6, so the wait is 3.6 s; a 4 s loop plays once.
                    while (time < 3.0f)
                    {
                        time += animationTime;
                    }
                }

                character.SetAnimation(type);
            }
            yield return new WaitForSeconds(time);
            character.SetAnimation(Character.AnimationType.STAY);
        }

        public void OnClickChangeMode()
        {
            if (mode == Mode.DETAIL)
            {
                SetMode(Mode.BIG);
            }
            else
            {
                SetMode(Mode.DETAIL);
            }
        }
    }
}
