/*
 * Shows one character in the farm detail panel: its model, name, attribute, experience gauge,
 * training timer, favorite lock and form buttons, or the evolved master's status in the evolution
 * modes. Setup picks the path: detail-style modes go through Refresh, which starts
 * StartLoadCharacter, and the two evolution modes start LoadCharacterRoutine instead. The loader
 * and loadingScreen fields carry the state of the load in progress, and DestroyCharacter empties
 * the model parents and releases the loader's bundles before each load and on Dispose. The
 * favorite and form buttons send a server request and, on success, update the local data and
 * refresh the list or the scene; failures are raised through BaseSystem's exception handling.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Core.Net;
using Game.Util;
using Base.Util;
using Common.Ui;

namespace Farm
{
    public class CharacterPane : MonoBehaviour
    {
        [SerializeField]
        private FarmScene farmScene;
        [SerializeField]
        private DetailWindow detailWindow;
        [SerializeField]
        private DialogManager dialogManager;
        [SerializeField]
        private CharacterListPanel characterListPanel;

        [SerializeField]
        private Transform characterParent;
        [SerializeField]
        private Transform evolutionBeforeParent;
        [SerializeField]
        private Transform evolutionAfterParent;
        [SerializeField]
        private CharacterAttibute attribute;
        [SerializeField]
        private CharacterExpGauge expGauge;
        [SerializeField]
        private Text characterName;

        [SerializeField]
        private TrainingTimer trainingTimer;
        /// <summary>
        /// Index 0 is shown while the character is not a favorite and index 1 while it is, so the
        /// list needs at least two sprites.
        /// </summary>
        [SerializeField]
        private List<Sprite> lockSprites = new List<Sprite>();
        [SerializeField]
        private SkeletonGraphic skillup;
        [SerializeField]
        private Button zoomButton;
        [SerializeField]
        private Button lockButton;
        [SerializeField]
        private GameObject levelupIcon;
        [SerializeField]
        private CharacterBoostPlus boostPlus;
        [SerializeField]
        private GameObject detailButtons;
        [SerializeField]
        private Button evolutionBeforeButton;
        [SerializeField]
        private Button evolutionAfterButton;

        CharacterData characterData;
        /// <summary>
        /// The evolved form's master in the evolution modes, otherwise the character's own master;
        /// SetupEvolutionStatus reads its values.
        /// </summary>
        CharacterMaster master;
        /// <summary>
        /// Set only by StartLoadCharacter and cleared by DestroyCharacter; StartSkillUp and
        /// WinMotion animate it.
        /// </summary>
        DetailCharacter character;
        /// <summary>
        /// Owns the asset bundles of the models now shown; DestroyCharacter disposes it before a
        /// new one is created.
        /// </summary>
        AssetLoader loader;
        /// <summary>
        /// Name of the master picked in Setup; in the evolution modes it is shown only once the
        /// character has reached its level cap.
        /// </summary>
        string afterName;

        /// <summary>
        /// Screen of the load in progress, kept here so Dispose and OnDisable can release it if the
        /// load does not finish.
        /// </summary>
        LoadingScreen loadingScreen;



        void Start()
        {
        }

        void Update()
        {

        }

        public void Setup(FarmScene.Mode mode, CharacterData data)
        {
            characterData = data;
            var isDetail = mode == FarmScene.Mode.DETAIL;
            var isEvolution = mode == FarmScene.Mode.EVOLUTION || mode == FarmScene.Mode.EVOLUTION_AFTER;
            // In EVOLUTION or EVOLUTION_AFTER the master is looked up by evolutionId, so afterName
            // and the evolution status describe the evolved form.
            master = isEvolution ? CharacterMaster.Get(data.master.evolutionId) : data.master;
            afterName = master.name;

            // The attribute is hidden only in EVOLUTION, where the before/after pair of models is
            // shown.
            attribute.gameObject.SetActive(mode != FarmScene.Mode.EVOLUTION);
            detailButtons.gameObject.SetActive(isDetail);

            // Evolution modes skip Refresh, so the lock sprite, boost and form buttons are not
            // updated, and the texts come from the evolved master.
            if (isEvolution)
            {
                StartCoroutine(LoadCharacterRoutine(mode));
                SetupEvolutionStatus(false);
                return;
            }

            Refresh();
        }

        public void Dispose()
        {
            // Coroutines are stopped first so a running load cannot go on and place a model after
            // the parents have been emptied.
            StopAllCoroutines();
            if (loadingScreen != null)
            {
                loadingScreen.Dispose();
            }
            loadingScreen = null;
            DestroyCharacter();
        }

        /// <summary>
        /// Releases only the loading screen; the model and loader stay until Dispose or the next
        /// load.
        /// </summary>
        void OnDisable()
        {
            if (loadingScreen != null)
            {
                loadingScreen.Dispose();
            }

            loadingScreen = null;
        }

        /// <summary>
        /// Empties all three parents, so switching between detail and evolution layouts leaves no
        /// stale model behind.
        /// </summary>
        void DestroyCharacter()
        {
            foreach (Transform child in characterParent)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in evolutionBeforeParent)
            {
                Destroy(child.gameObject);
            }
            foreach (Transform child in evolutionAfterParent)
            {
                Destroy(child.gameObject);
            }
            character = null;
            if (loader != null) loader.DisposeBundles();
            loader = null;
        }

        /// <summary>
        /// EVOLUTION loads the current appearance next to the evolved form; EVOLUTION_AFTER loads
        /// only the evolved form under characterParent. Both pass evolvable false, so the evolved
        /// model is masked.
        /// </summary>
        IEnumerator LoadCharacterRoutine(FarmScene.Mode mode)
        {
            if (mode == FarmScene.Mode.EVOLUTION)
            {
                yield return CoroutineUtil.StartThrowingCoroutine(this, StartLoadEvolutionCharacter(characterData.GetAppearanceId(), characterData.master.evolutionId, false), e =>
                {
                });
            }
            else if (mode == FarmScene.Mode.EVOLUTION_AFTER)
            {
                yield return CoroutineUtil.StartThrowingCoroutine(this, StartLoadCharacter(characterData.master.evolutionId, false), e =>
                {
                });
            }
            else
            {
                yield break;
            }

            // A failure left in BaseSystem by the load disposes this pane before the exception is
            // handled.
            if (BaseSystem.GetException() != null)
            {
                Dispose();
                BaseSystem.HandlingException();
            }
        }

        IEnumerator StartLoadCharacter(int id, bool evolvable)
        {
            // The local copy keeps this load's screen even if a later load overwrites the field;
            // finally then clears the field only while it still points to this screen.
            var ls = loadingScreen = LoadingScreen.SetEnabled();

            try
            {
                DestroyCharacter();
                loader = new AssetLoader();
                loader.AddUiCharacterRequest(id);
                yield return StartCoroutine(loader.Load());
                // This check comes before the prefab is read; if it throws, finally still releases
                // the loading screen.
                BaseSystem.ThrowException();
                GameObject prefab = loader.GetUiCharacter<GameObject>(id);
                GameObject go = Utility.CreateGameObject(prefab, characterParent);

                character = go.AddComponent<DetailCharacter>();
                // Refresh passes true, so the current form is shown unmasked; the EVOLUTION_AFTER
                // path passes false and masks it.
                character.SetMask(!evolvable);
            }
            finally
            {
                if (ls != null) ls.Dispose();
                if (loadingScreen == ls) loadingScreen = null;
            }

            loadingScreen = null;
        }

        IEnumerator StartLoadEvolutionCharacter(int before, int after, bool evolvable)
        {
            // Both ids go into one loader, so the pair loads in a single pass under one loading
            // screen.
            var ls = loadingScreen = LoadingScreen.SetEnabled();

            try
            {
                DestroyCharacter();
                loader = new AssetLoader();
                loader.AddUiCharacterRequest(before);
                loader.AddUiCharacterRequest(after);
                yield return StartCoroutine(loader.Load());
                BaseSystem.ThrowException();

                GameObject prefab = loader.GetUiCharacter<GameObject>(before);
                GameObject go = Utility.CreateGameObject(prefab, evolutionBeforeParent);
                // This local hides the field, so the pair's models are not stored in character;
                // the before model is always grayed and never masked.
                DetailCharacter character = go.AddComponent<DetailCharacter>();
                character.SetMask(false);
                character.SetGray(true);
                prefab = loader.GetUiCharacter<GameObject>(after);
                go = Utility.CreateGameObject(prefab, evolutionAfterParent);
                character = go.AddComponent<DetailCharacter>();
                character.SetMask(!evolvable);
            }
            finally
            {
                if (ls != null) ls.Dispose();
                if (loadingScreen == ls) loadingScreen = null;
            }

            loadingScreen = null;
        }


        public void Refresh()
        {
            // Reloads the model from the appearance id currently chosen, then redraws every detail
            // element from characterData.
            StartCoroutine(StartLoadCharacter(characterData.GetAppearanceId(), true));
            characterName.text = characterData.name;
            attribute.Setup(characterData);
            expGauge.Init(characterData);
            // A course id above zero marks a character in training; only then is the timer shown
            // and given its end time.
            var isTraining = characterData.trainingCourseId > 0;
            trainingTimer.gameObject.SetActive(isTraining);
            if (isTraining)
            {
                trainingTimer.Setup(characterData.trainingEndTime);
            }
            lockButton.image.sprite = lockSprites[characterData.favorite ? 1 : 0];
            boostPlus.Setup(characterData);
            SetActiveEvolutionButtons();
        }

        /// <summary>
        /// Fills the texts from the evolved master instead of the character's own progress; the
        /// training timer is hidden in this view even while training.
        /// </summary>
        private void SetupEvolutionStatus(bool evolvable)
        {
            // Example: at level 30 with levelMax 30 the evolved name is shown; at level 29 the
            // placeholder is shown instead.
            characterName.text = characterData.level >= characterData.master.levelMax ? afterName : "？？？";
            attribute.Setup(master);
            var isTraining = characterData.trainingCourseId > 0;
            expGauge.Init(master.levelMin, master.levelMax, 0, master.expPerLevel, 0, master.totalExp, master.rarity, isTraining, evolvable);
            trainingTimer.gameObject.SetActive(false);
        }

        public void OnClickZoom()
        {
            dialogManager.OpenCharacterDetailDialog(characterData);
        }

        public void OnClickLock()
        {
            ChangeFavorite();
        }

        /// <summary>
        /// Needs a model loaded by StartLoadCharacter. Waits the longer of the effect's "normal"
        /// animation and the WIN motion; with 1.5 s and 2.0 s it waits 2.0 s, while WinMotion
        /// switches back to STAY on its own.
        /// </summary>
        public IEnumerator StartSkillUp()
        {
            skillup.gameObject.SetActive(true);
            var time = skillup.SkeletonData.FindAnimation("normal").Duration;
            var motionTime = character.GetAnimationTime(Character.AnimationType.WIN);
            skillup.AnimationState.SetAnimation(0, "normal", false);
            StartCoroutine(WinMotion(motionTime));
            yield return new WaitForSeconds(Mathf.Max(time, motionTime));
            skillup.gameObject.SetActive(false);
            yield return null;
        }

        private IEnumerator WinMotion(float time)
        {
            character.SetAnimation(Character.AnimationType.WIN);
            yield return new WaitForSeconds(time);
            character.SetAnimation(Character.AnimationType.STAY);
        }


        /// <summary>
        /// Both form buttons send the same appearance request; which form results is not chosen
        /// here.
        /// </summary>
        public void OnClickAfterForm()
        {
            ChangeForm();
        }

        public void OnClickBeforeForm()
        {
            ChangeForm();
        }

        /// <summary>
        /// An appearanceId of 0 hides both buttons. If the appearance equals characterId, only the
        /// before button is shown; any other appearance shows only the after button.
        /// </summary>
        private void SetActiveEvolutionButtons()
        {
            if (characterData.appearanceId == 0)
            {
                evolutionBeforeButton.gameObject.SetActive(false);
                evolutionAfterButton.gameObject.SetActive(false);
                return;
            }
            var isBefore = characterData.appearanceId == characterData.characterId;
            evolutionBeforeButton.gameObject.SetActive(isBefore);
            evolutionAfterButton.gameObject.SetActive(!isBefore);
        }

        private void ChangeFavorite()
        {
            StartCoroutine(ConnectFavorite());
        }

        /// <summary>
        /// Polls once per frame until the request is done. Success needs an empty error and HTTP
        /// 200; the favorite flag is then flipped locally rather than read from the response.
        /// </summary>
        private IEnumerator ConnectFavorite()
        {
            var con = new CharacterFavoriteConnection(characterData.id.ToString());
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                characterData.favorite = !characterData.favorite;
                lockButton.image.sprite = lockSprites[characterData.favorite ? 1 : 0];
                characterListPanel.Refresh();
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }
            BaseSystem.HandlingException();
        }

        private void ChangeForm()
        {
            StartCoroutine(ConnectAppearance());
        }

        /// <summary>
        /// On success the returned character is stored in player data and the home characters are
        /// reloaded; the farm scene is refreshed only if that reload left no exception.
        /// </summary>
        private IEnumerator ConnectAppearance()
        {
            var con = new CharacterAppearanceConnection(characterData.id.ToString());
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                UserData.GetPlayerData().SetCharacterResponse(con.GetResponse().character);
                yield return StartCoroutine(HomeScene.ReloadCharacters());
                if (!BaseSystem.ExistsException())
                {
                    farmScene.Refresh();
                }
            }
            else if (!BaseSystem.ExistsException())
            {
                BaseSystem.SetException(new Exception());
            }
            BaseSystem.HandlingException();
        }
    }
}
