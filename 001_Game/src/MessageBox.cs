/*
 * Base dialog with animated open and close. Opening deactivates the active scene behind it, plays
 * a sound and the open clip. Closing plays the close clip for its stored length, then Final hides
 * the box, reactivates that scene if it was in front, and onClose gets 0. Escape closes it unless
 * its scene is inactive or the tutorial step is in the blocked range.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Base.Ui;

/// <summary>
/// メッセージボックス
/// </summary>
public class MessageBox : MonoBehaviour, IEscapeHandler
{
    private static readonly string ANIMATION_CLIP_OPEN = "MessageBox_open";
    private static readonly string ANIMATION_CLIP_CLOSE = "MessageBox_close";
    [SerializeField]
    protected Text title;
    [SerializeField]
    protected Text message;
    [SerializeField]
    private AudioClip openSound;

    protected System.Action<int> onClose;

    protected Animator animator;

    protected float openTime;
    protected float closeTime;

    // 背景のScene
    protected BaseScene bgScene;
    // 背景のSceneのアクティブ状態
    protected bool isBgSceneActive;

    protected virtual void Awake ()
    {
        animator = this.GetComponent<Animator>();
        // Open and close waits use these stored lengths of the two named clips in the Animator's
        // controller.
        this.openTime = Base.Util.AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, ANIMATION_CLIP_OPEN);
        this.closeTime = Base.Util.AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, ANIMATION_CLIP_CLOSE);
    }

    void Update ()
    {

    }

    /// <summary>
    /// 開くアニメーション
    /// </summary>
    private IEnumerator OpenRoutine()
    {
        animator.Play(ANIMATION_CLIP_OPEN, 0, 0f);

        // Waits one frame after starting the clip before the locked wait begins.
        yield return null;

        using (new UiLocker(gameObject))
        {
            // With an unscaled animator, the wait uses real time, so the box still finishes
            // opening when Time.timeScale is 0.
            if(this.animator.updateMode == AnimatorUpdateMode.UnscaledTime)
            {
                yield return StartCoroutine(WaitForRealSeconds(this.openTime));
            }
            else
            {
                yield return new WaitForSeconds(this.openTime);
            }
        }
    }

    public IEnumerator WaitForRealSeconds(float time)
    {
        float startTime = Time.realtimeSinceStartup;
        // Counts real seconds since startup, unaffected by Time.timeScale.
        while (Time.realtimeSinceStartup < startTime + time)
        {
            yield return null;
        }
    }

    /// <summary>
    /// 開く
    /// </summary>
    public virtual void Open(System.Action<int> onClose = null)
    {
        Init();
        this.onClose = onClose;
    }

    public virtual void Open(string message, string title = "", System.Action<int> onClose = null)
    {
        Init();
        // A null title keeps the current title text, while the message is set whenever its Text
        // exists.
        if (this.title != null && title != null) this.title.text = title;
        if (this.message != null) this.message.text = message;
        this.onClose = onClose;
    }

    protected void Init()
    {
        bgScene = SceneController.GetActiveBaseScene();
        // Remembers whether the background scene was in front, so Final reactivates it only in
        // that case.
        isBgSceneActive = bgScene.IsFront();
        bgScene.OnDeactivate();

        // 開く音を鳴らす
        PlayOpenSound();

        gameObject.SetActive(true);
        // The object is activated before the coroutine starts, since an inactive object cannot run
        // one.
        StartCoroutine(OpenRoutine());
    }

    protected void Final()
    {
        // 閉じる音を鳴らす
        PlayOpenSound();

        gameObject.SetActive(false);

        // 背景のSceneがアクティブならアクティブ化
        if (isBgSceneActive)
        {
            bgScene.OnActivate();
        }
    }

    /// <summary>
    /// メッセージを取得
    /// </summary>
    public virtual string GetMessage()
    {
        if (this.message != null) return this.message.text;
        return null;
    }

    /// <summary>
    /// 閉じるボタン
    /// </summary>
    public virtual void OnClickClose()
    {
        StartCoroutine(this.CloseRoutine(() => {
            this.Final();
            if (this.onClose != null) this.onClose(0);
        }));
    }

    /// <summary>
    /// 閉じるアニメーション
    /// </summary>
    protected IEnumerator CloseRoutine(System.Action action = null)
    {
        using (new UiLocker(gameObject))
        {
            animator.Play(ANIMATION_CLIP_CLOSE, 0, 0f);

            var startTime = Time.unscaledTime;

            // Always measured in unscaled time, whatever the animator's update mode is.
            while (Time.unscaledTime - startTime < this.closeTime)
            {
                yield return null;
            }
        }

        if (action != null) action();
    }

    protected virtual void PlayOpenSound ()
    {
        // Plays the assigned clip, or SE_POPUP01 when none is set; Final uses the same method for
        // the closing sound.
        if (openSound != null)
        {
            SoundManager.PlaySe(openSound, false);
        }
        else
        {
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);
        }
    }

    /// <summary>
    /// エスケープキーハンドラ
    /// </summary>
    public bool OnEscape ()
    {
        // 自分が表示中のSceneでなければfalse
        BaseScene scene = SceneController.GetBaseScene(gameObject);
        if (scene != null && !scene.IsActive())
        {
            return false;
        }

        // チュートリアル中は閉じられない
        int step = UserData.GetPlayerData().step;
        // For example, with a step length of 10, steps 3 through 9 block Escape, while steps up to
        // 2 and steps of 10 or more allow it.
        if(step > 2 && step < Tutorial.TutorialScreen.Instance.GetStepLength())
        {
            return false;
        }

        OnClickClose();
        return true;
    }
}
