/*
 * Runs the evolution scene: a character and its evolved form are loaded, an animator sequence
 * plays, and the character is swapped for the evolved one partway through before a screen tap
 * returns to the farm. Init reads the clip lengths, prepares the Spine effects and locks the tap.
 * LoadAssets replaces whatever sits under characterParent with both characters, keeps the evolved
 * one hidden and fills the item icons. OnShow starts the animator and two coroutines that run side
 * by side; both use the characters, so LoadAssets has to have finished first.
 */
using System.Collections;
using Base.Util;
using Farm;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using UnityEngine;

public class EvolutionScene : BaseGameScene
{
    private static readonly string ANIMATION_STATE_IDLE = "Idle";
    private static readonly string ANIMATION_CLIP_IDLE = "EvolutionIdle";
    private static readonly string ANIMATION_CLIP_BEFORE = "EvolutionBefore";
    private static readonly string ANIMATION_CLIP_AFTER = "EvolutionAfter";

    [SerializeField]
    private Transform characterParent = null;
    [SerializeField]
    private Animator animator = null;
    [SerializeField]
    private UnityEngine.UI.Button screenButton = null;
    [SerializeField]
    private UnityEngine.UI.Image toutchScreen = null;
    [SerializeField]
    private Spine.Unity.SkeletonGraphic confettiAnimation = null;
    [SerializeField]
    private Spine.Unity.SkeletonGraphic afterAnimation = null;
    [SerializeField]
    private System.Collections.Generic.List<UnityEngine.UI.Image> items = null;

    private GameObject character = null;
    private GameObject evolutionCharacter = null;
    private float idleTime;
    private float beforeTime;
    private float afterTime;

    private void Start()
    {
    }

    private void Update()
    {
    }

    public override void Init()
    {
        base.Init();

        Setup();
    }

    public override IEnumerator LoadAssets()
    {
        yield return base.LoadAssets();

        // Clears characters left from earlier loads, so only the two created below sit under
        // characterParent.
        foreach (Transform childTransform in characterParent)
        {
            Destroy(childTransform.gameObject);
        }

        // ロードバンドル
        yield return StartCoroutine(StartLoadBundles());

        //アイテムセットアップ
        SetupItemss();

        SoundPlayer.PlayBgm(SoundConstants.BGM_GACHA);
    }

    private IEnumerator StartLoadBundles()
    {
        EvolutionContext context = EvolutionContext.GetInstance();
        AssetLoader loader = new AssetLoader();
        loader.AddUiCharacterRequest(context.characterId);
        loader.AddUiCharacterRequest(context.evolutionCharacterId);
        yield return this.StartCoroutine(loader.Load());

        //キャラクター
        character = Utility.CreateGameObject(loader.GetUiCharacter<GameObject>(context.characterId), characterParent);
        character.AddComponent<DetailCharacter>();

        evolutionCharacter = Utility.CreateGameObject(loader.GetUiCharacter<GameObject>(context.evolutionCharacterId), characterParent);
        evolutionCharacter.AddComponent<DetailCharacter>();
        // The evolved form stays hidden until AnimationRoutine swaps it in.
        evolutionCharacter.gameObject.SetActive(false);
    }

    private void Setup()
    {
        SetupAnimation();
        screenButton.interactable = false;
        toutchScreen.gameObject.SetActive(false);
    }

    public override void OnShow()
    {
        base.OnShow();

        animator.Play(ANIMATION_STATE_IDLE, 0, 0.0f);
        StartCoroutine(AnimationRoutine());
    }

    public void OnClickScreen()
    {
        this.ChangeScene(Game.Constants.SCENE_FARM, true, false);
    }

    public void SetupItemss()
    {
        EvolutionContext context = EvolutionContext.GetInstance();
        for (int i = 0; i < items.Count; i++)
        {
            // Images beyond the number of evolution items are disabled; enabled ones get the icon
            // for the matching id, and disabled ones keep their old sprite.
            bool isEnabled = i < context.evolutionItemIds.Count;
            items[i].enabled = isEnabled;

            if (isEnabled)
            {
                items[i].sprite = AssetData.GetItemIcon(context.evolutionItemIds[i]);
            }
        }
    }

    private void SetupAnimation()
    {
        GetAnimationTimes();

        // Each effect is activated only to queue its start clip followed by its looping clip on
        // track 1, then hidden again.
        confettiAnimation.gameObject.SetActive(true);
        confettiAnimation.AnimationState.ClearTracks();
        confettiAnimation.AnimationState.SetAnimation(1, "ui_finish_confetti_start", false);
        confettiAnimation.AnimationState.AddAnimation(1, "ui_finish_confetti_roop", true, 0.0f);
        confettiAnimation.gameObject.SetActive(false);

        afterAnimation.gameObject.SetActive(true);
        afterAnimation.AnimationState.ClearTracks();
        afterAnimation.AnimationState.SetAnimation(1, "start", false);
        afterAnimation.AnimationState.AddAnimation(1, "roop", true, 0.0f);
        afterAnimation.gameObject.SetActive(false);
    }

    private void GetAnimationTimes()
    {
        // These lengths drive the waits in AnimationRoutine, so they must be read before OnShow;
        // Init does this through Setup.
        idleTime = AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, ANIMATION_CLIP_IDLE);
        beforeTime = AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, ANIMATION_CLIP_BEFORE);
        afterTime = AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, ANIMATION_CLIP_AFTER);
    }

    private IEnumerator AnimationRoutine()
    {
        StartCoroutine(CharacterAnimationRoutine());

        // The swap happens after the idle and before clip lengths together, for example 1.0 s +
        // 2.0 s = 3.0 s after OnShow.
        yield return new WaitForSeconds(idleTime);

        yield return new WaitForSeconds(beforeTime);
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_RESULT_CHEER01, false);

        //change pictures
        character.gameObject.SetActive(false);
        evolutionCharacter.gameObject.SetActive(true);
        Spine.Unity.SkeletonGraphic skelton = evolutionCharacter.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();
        // The evolved character loops its stay animation on track 1 from the moment it appears.
        skelton.AnimationState.SetAnimation(1, Character.ANIMATION_NAMES[(int)Character.AnimationType.STAY], true);
        Game.Sound.SoundPlayer.playBgmFadeIn(SoundConstants.BGM_MAIN, 1.5f, 2.0f);

        // The tap is enabled only after the after clip's length has also passed.
        yield return new WaitForSeconds(afterTime);
        screenButton.interactable = true;
        toutchScreen.gameObject.SetActive(true);
    }

    private IEnumerator CharacterAnimationRoutine()
    {
        // Runs alongside AnimationRoutine: counted from its start, the sound effects fall at 0.5,
        // 1.1, 1.2, 1.8 and 4.3 seconds, and the background music is stopped at 4.3 seconds,
        // regardless of when the swap happens.
        Spine.Unity.SkeletonGraphic skelton = character.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();
        skelton.AnimationState.SetAnimation(1, Character.ANIMATION_NAMES[(int)Character.AnimationType.WIN], true);

        yield return new WaitForSeconds(0.5f);
        skelton.AnimationState.SetAnimation(1, Character.ANIMATION_NAMES[(int)Character.AnimationType.STAY], true);

        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_RACE_LAST_JUMP, false);
        yield return new WaitForSeconds(0.6f);

        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_FARM_EVO01, false);
        yield return new WaitForSeconds(0.1f);

        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_FARM_EVO02, false);
        yield return new WaitForSeconds(0.6f);

        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_FARM_EVO01, false);

        yield return new WaitForSeconds(2.5f);

        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_FARM_EVO03, false);

        SoundManager.StopBgm();
    }
}
