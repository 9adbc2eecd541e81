/*
 * Shows gacha draw results one at a time, using the index emissionsCount stored in the shared
 * GachaData. Init stores the finish callback, builds the current result with createChara, and
 * allows input after 0.5 s. createChara fills in the name, text, rarity, background, attributes
 * and weight icon. It then calls SetCharacter, which creates two copies of the character prefab,
 * plays the "Pickup_Nbefore" animation and starts confetti for rarity 5. A tap during a detail
 * state goes through SetReseltScene, which advances the index and either rebuilds or ends. Once
 * ended, Update calls onResult a single time.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DG.Tweening;
using System;
using Base.Ui;
using Farm;
using System.Collections;
using System.Collections.Generic;
using Game.Util;
using Game.Sound;
using Game.Core.Net;
using Base.Util;

namespace GachaResultPickup
{
    public class GachaResultPickupController : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        Animator animator = null;

        [SerializeField]
        Text characterName = null;

        [SerializeField]
        Text characterContent = null;

        [SerializeField]
        Gacha.GachaReality reality = null;

        [SerializeField]
        Transform characterParent = null;

        [SerializeField]
        Transform characterTopParent = null;

        [SerializeField]
        Gacha.GachaBackground gachaBackground = null;

        [SerializeField]
        private Image background = null;

        [SerializeField]
        private CharacterAttibute characterAttibute = null;

        [SerializeField]
        private SkeletonGraphic rea = null;

        [SerializeField]
        private Image weightImage = null;

        [SerializeField]
        private List<Sprite> weightSprites = null;

        [SerializeField]
        private Button buttonSkip = null;

        [SerializeField]
        private SkeletonGraphic confetti = null;

        /// <summary>
        /// Guard inside confiettiAnime so confetti starts only once until stopConfettiCoroutine
        /// clears it.
        /// </summary>
        private bool confettiStart = false;

        Coroutine confettiCoroutine;
        System.Action onResult;
        private int rea3DetailHash;
        private int rea4DetailHash;
        private int rea5DetailHash;
        /// <summary>
        /// Set by setEnd; after that Update stops handling taps and hands off to onResult.
        /// </summary>
        private bool isEnd = false;
        /// <summary>
        /// Makes sure onResult runs only once; no method here resets it.
        /// </summary>
        private bool moveResult = false;
        /// <summary>
        /// False for the first 0.5 s after Init. During that time Update keeps the skip button
        /// disabled and ignores taps.
        /// </summary>
        private bool isUpdate = false;

        /// <summary>
        /// Filled on the first OnDisable, including inactive children, and reused on later
        /// disables.
        /// </summary>
        private SkeletonGraphic[] skeletonGraphics = null;

        public void Init(System.Action onResult, System.Action onPickup)
        {
            this.onResult = onResult;
            createChara();

            StartCoroutine(updateWait());
        }

        public void SetStop()
        {
            // Freezes the pickup animations; the scene calls this when loading the characters
            // fails.
            animator.enabled = false;
        }

        IEnumerator updateWait()
        {
            yield return new WaitForSeconds(0.5f);

            isUpdate = true;
        }

        private void stopConfettiCoroutine()
        {
            if (confettiCoroutine != null)
            {
                StopCoroutine(confettiCoroutine);
                confettiCoroutine = null;
            }
            confettiStart = false;
        }

        public void createChara()
        {
            // Stops any confetti left from the previous result and clears its guard, so a new
            // rarity-5 result can start confetti again.
            stopConfettiCoroutine();
            this.isEnd = false;
            this.confetti.gameObject.SetActive(false);
            SoundManager.GetInstance().StopAllSe();

            GachaData gacha = UserData.GetGachaData();
            // Index of the result to show; it must be within results when a draw response exists.
            int number = gacha.emissionsCount;

            // このガチャで獲得したキャラが空の場合、デフォで処理を行う
            if (gacha.gachaDrawResponse == null)
            {
                // With no draw response, the rarity-3 intro plays with default content.
                animator.Play("Pickup_3before");
                rea.startingAnimation = "rare3";
                rea.AnimationState.SetAnimation(0, rea.startingAnimation, rea.startingLoop);
            }
            else
            {
                GachaResultData[] results = gacha.gachaDrawResponse.results;

                // If the result's character is not in the response map, the same rarity-3 fallback
                // is used. It returns before the old character objects are cleared.
                if (gacha.gachaDrawResponse.characters.ContainsKey(results[number].character_id) == false)
                {
                    rea.startingAnimation = "rare3";
                    rea.AnimationState.SetAnimation(0, rea.startingAnimation, rea.startingLoop);
                    animator.Play("Pickup_3before");
                    return;
                }

                // Hidden while the panel is rebuilt; SetCharacter shows it again and plays the
                // intro.
                animator.gameObject.SetActive(false);
                CharacterResponseData response = gacha.gachaDrawResponse.characters[results[number].character_id];

                characterName.text = response.name;
                characterContent.text = response.content;

                // The parsed rarity is also used to build animation names. For example, "4" gives
                // "rare4" here and "Pickup_4before" in SetCharacter.
                int realityNumber = StringUtil.ToInt(response.reality);
                reality.SetRarity(realityNumber);
                gachaBackground.SetUp(realityNumber, background, null);

                CharacterMaster character = new CharacterMaster(response);
                CharacterData data = new CharacterData(response);
                data.master = character;
                characterAttibute.Setup(data);

                this.rea.startingAnimation = "rare" + realityNumber;
                this.rea.AnimationState.SetAnimation(0, rea.startingAnimation, rea.startingLoop);

                // weightType is 1-based: type 1 uses weightSprites[0].
                this.weightImage.sprite = weightSprites[data.weightType - 1];

                // Removes the previous result's character copies before SetCharacter adds new
                // ones. Destroy takes effect at the end of the frame.
                foreach (Transform t in characterParent)
                {
                    Destroy(t.gameObject);
                }
                foreach (Transform t in characterTopParent)
                {
                    Destroy(t.gameObject);
                }

                SetCharacter(StringUtil.ToInt(results[number].character_id), true, realityNumber);
            }
        }

        /// <summary>
        /// Re-initialises every SkeletonGraphic, inactive ones included, so animations start over
        /// the next time they are shown.
        /// </summary>
        void OnDisable()
        {
            if (this.skeletonGraphics == null)
                this.skeletonGraphics = this.GetComponentsInChildren<SkeletonGraphic>(true);

            for (int i = 0; i < this.skeletonGraphics.Length; ++i)
                this.skeletonGraphics[i].Initialize(true);
        }

        void Awake()
        {
            // Pre-hashed full state paths that Update compares with fullPathHash, avoiding string
            // hashing on every tap.
            this.rea3DetailHash = Animator.StringToHash("Base Layer.Pickup_3detail");
            this.rea4DetailHash = Animator.StringToHash("Base Layer.Pickup_4detail");
            this.rea5DetailHash = Animator.StringToHash("Base Layer.Pickup_5detail");
        }

        void Update()
        {
            if (!this.isUpdate)
            {
                buttonSkip.interactable = false;
                return;
            }

            // The end state is handled only after the startup delay has passed.
            if (isEnd)
            {
                buttonSkip.interactable = false;
                if (!moveResult)
                {
                    onResult();
                    moveResult = true;
                }
                return;
            }

            // Fire1 counts any press, not just a press on the skip button.
            if (Input.GetButtonDown("Fire1"))
            {
                SoundPlayer.PlaySe(SoundConstants.SE_BUTTON02);
                AnimatorStateInfo animatorStateInfo = this.animator.GetCurrentAnimatorStateInfo(0);
                // A tap during a detail state moves to the next result; in other states it plays
                // the profile, unless the result is a soul conversion or there is no draw.
                if (animatorStateInfo.fullPathHash == this.rea3DetailHash ||
                    animatorStateInfo.fullPathHash == this.rea4DetailHash ||
                    animatorStateInfo.fullPathHash == this.rea5DetailHash)
                {
                    // Advances to the next result or ends the sequence.
                    this.SetReseltScene();
                }
                else
                {
                    GachaData gacha = UserData.GetGachaData();
                    GachaResultData[] results = gacha.gachaDrawResponse == null ? null : gacha.gachaDrawResponse.results;
                    //魂変換ならそのままガチャ画面へ
                    if (results == null || results[gacha.emissionsCount].flg_convert == "1")
                    {
                        this.SetReseltScene();
                    }
                    else
                    {
                        this.animator.SetTrigger("profile");
                    }
                }
            }

            // The skip button is shown and enabled every frame while results are still being
            // stepped through.
            buttonSkip.gameObject.SetActive(true);
            buttonSkip.interactable = true;
        }

        /// <summary>
        /// Advances emissionsCount by one. It rebuilds only if the next index exists, its character
        /// is in the map, and it is not converted; otherwise it ends. For example, with 3 results
        /// at index 2 the index becomes 3, which is out of range, so setEnd runs. A converted next
        /// entry also ends the sequence.
        /// </summary>
        void SetReseltScene()
        {
            GachaData gacha = UserData.GetGachaData();
            gacha.emissionsCount++;

            bool skip = false;
            int number = gacha.emissionsCount;
            GachaResultData[] results = gacha.gachaDrawResponse == null ? null : gacha.gachaDrawResponse.results;
            if (results != null && number < results.Length && gacha.gachaDrawResponse.characters.ContainsKey(results[number].character_id))
            {
                // A flg_convert of null or "0" means the result is a character and not a soul
                // conversion.
                skip = (results[number].flg_convert == null || results[number].flg_convert == "0");
            }

            if (skip)
            {
                this.createChara();
            }
            else
            {
                setEnd();
            }
        }

        /// <summary>
        /// Freezes every SkeletonGraphic, including inactive ones, and disables skip. On its next
        /// frame Update sees isEnd and calls onResult.
        /// </summary>
        void setEnd()
        {
            isEnd = true;
            SkeletonGraphic[] skeletonGraphics = null;
            skeletonGraphics = this.GetComponentsInChildren<SkeletonGraphic>(true);
            for (int i = 0; i < skeletonGraphics.Length; ++i)
            {
                skeletonGraphics[i].freeze = true;
            }
            buttonSkip.interactable = false;

        }

        /// <summary>
        /// キャラクターを設定する
        /// </summary>
        /// <param name="id">キャラクターマスターID</param>
        /// <param name="evolvable">進化可能フラグ</param>
        public void SetCharacter(int id, bool evolvable, int reality)
        {
            // Uses the loader that the scene filled during LoadAssets. If no prefab was loaded, no
            // character is created but the intro animation still plays.
            GameObject prefab = UserData.GetGachaData().pickupCharacterLoader.GetUiCharacter<GameObject>(id);
            if (prefab != null)
            {
                // Two copies are made, one under each parent, and both are set to start in the
                // STAY animation.
                GameObject character = Utility.CreateGameObject(prefab, this.characterParent);
                character.AddComponent<DetailCharacter>();

                GameObject characterTop = Utility.CreateGameObject(prefab, this.characterTopParent);
                characterTop.AddComponent<DetailCharacter>();

                Character.AnimationType animationType = Character.AnimationType.STAY;
                SkeletonGraphic skeletonGraphic = character.GetComponentInChildren<SkeletonGraphic>();
                skeletonGraphic.startingAnimation = Character.ANIMATION_NAMES[(int)animationType];
                skeletonGraphic.startingLoop = DetailCharacter.IsLoopAnimation(animationType);

                SkeletonGraphic skeletonGraphicTop = characterTop.GetComponentInChildren<SkeletonGraphic>();
                skeletonGraphicTop.startingAnimation = Character.ANIMATION_NAMES[(int)animationType];
                skeletonGraphicTop.startingLoop = DetailCharacter.IsLoopAnimation(animationType);
            }
            this.animator.gameObject.SetActive(true);
            this.animator.Play("Pickup_" + reality + "before");

            // Only rarity 5 gets confetti, after the 3 s delay in confiettiAnime.
            if (reality == 5)
            {
                this.confettiCoroutine = StartCoroutine(this.confiettiAnime());
            }
        }

        /// <summary>
        /// Starts once per guard reset. It waits 3 s when normal is true, plays the start clip, and
        /// moves the confetti out of view for one frame. It then plays the cheer sound, waits out
        /// the start clip's duration, and switches track 1 to the looping clip.
        /// </summary>
        private IEnumerator confiettiAnime(bool normal = true)
        {
            if (!this.confettiStart)
            {
                if (normal)
                {
                    yield return new WaitForSeconds(3.0f);
                }
                this.confettiStart = true;

                this.confetti.gameObject.SetActive(true);

                // The start clip's length is read first so the coroutine knows how long to wait
                // before starting the loop.
                var front = this.confetti.AnimationState.Data.SkeletonData.FindAnimation("ui_finish_confetti_start").Duration;

                this.confetti.AnimationState.ClearTracks();
                this.confetti.AnimationState.SetAnimation(1, "ui_finish_confetti_start", false);

                // FindAnimationしたときのアニメーションと最初に動き始めるアニメーションが同じ
                // なので1フレーム動かして戻す。
                yield return StartCoroutine(this.HideOneFrame(this.confetti.transform));
                SoundPlayer.PlaySe(SoundConstants.SE_RACE_CHEER);

                yield return new WaitForSeconds(front);

                this.confetti.AnimationState.ClearTrack(1);
                this.confetti.AnimationState.SetAnimation(1, "ui_finish_confetti_roop", true);
            }
        }

        private IEnumerator HideOneFrame(Transform trans)
        {
            // Translate uses the transform's own axes by default, so it moves 2000 units along
            // local up and back one frame later.
            trans.Translate(Vector3.up * 2000);
            yield return null;
            trans.Translate(Vector3.down * 2000);
        }

        // --------------------------------------------------
        // 以降はButton用メソッド
        /// <summary>
        /// スキップボタンを押した時の処理
        /// </summary>
        public void onClickSkip()
        {
            // Sets emissionsCount just past the last result (0 with no response), so nothing is
            // left to show, then ends.
            GachaData gacha = UserData.GetGachaData();
            GachaResultData[] results = gacha.gachaDrawResponse == null ? null : gacha.gachaDrawResponse.results;
            gacha.emissionsCount = results == null ? 0 : results.Length;
            setEnd();
        }

        //Backと端末の戻るボタン
        public bool OnEscape()
        {
            // Returns true only when ButtonUtil.Click reports the skip button was clicked, which
            // marks the back key as handled.
            if (ButtonUtil.Click(buttonSkip) == true)
            {
                return true;
            }
            return false;
        }
    }
}
