/*
 * Loading screen that downloads and prepares asset bundles when needed, then leads through name
 * input to the scene the tutorial returns to. Init decides whether loading is needed. OnShow then
 * either runs Load, which feeds a Progress into the loading view, or goes straight on as if next
 * had been pressed. The next button appears only after Load reaches its end, and escape acts as
 * that button while it is visible.
 */
using Base.Ui;
using Game.Core.Data;
using Game.Core.Net;
using System;
using System.Collections;
using UnityEngine;
using Base.Util;

public class LoadingScene : BaseGameScene, IEscapeHandler
{
    [SerializeField]
    private GameObject nextButton;

    [SerializeField]
    private Tutorial.NameInputScreen nameInputScreen;

    [SerializeField]
    private Loading.LoadingView loadingView;

    [SerializeField]
    private GameObject tips;

    private Progress progress;

    private bool loading;

    void Start()
    {
    }

    void Update()
    {
    }

    public override void Init()
    {
        base.Init();

        // Loading is needed when CheckDataVersion returns true for the saved data version, or when
        // the home scene's bundle is not in the cache.
        this.loading = BaseSystem.CheckDataVersion(SaveData.GetInstance().dataVersion);
        this.loading = this.loading || !ExistsCache();

        if (!this.loading)
        {
            this.loadingView.HideProgressBar();
            this.tips.SetActive(false);
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        if (this.loading)
        {
            // Exceptions thrown inside Load are routed to BaseSystem.HandlingException.
            CoroutineUtil.StartThrowingCoroutine(
                this,
                Load(),
                e => BaseSystem.HandlingException(e));
        }
        else
        {
            this.OnClickNext();
        }
    }

    public void OnClickNext()
    {
        this.nextButton.SetActive(false);
        this.tips.SetActive(false);

        // After name input closes, the tutorial supplies the scene to return to, and that scene
        // replaces this one.
        nameInputScreen.Open(() =>
        {
            Tutorial.TutorialScreen.Instance.GetReturnPointScene(
                (sceneName) => 
                {
                    ChangeScene(sceneName, true);
                });
        });
    }

    private IEnumerator Load()
    {
        this.progress = new Progress();
        this.loadingView.Setup(this.progress);

        yield return StartCoroutine(LoadBundles());
        ThrowException();

        this.loadingView.HideProgressBar();
        this.progress = null;

        this.SaveDataVersion();
        this.nextButton.SetActive(true);
    }

    private IEnumerator LoadBundles()
    {
        var loader = new AssetLoader(this.progress);

        loader.AddMasterRequest();
        loader.AddSoundRequest();
        loader.AddCharacterIconRequest();
        loader.AddItemIconRequest();
        loader.AddCampaignLabelRequest();
        loader.AddWeatherIconRequest();
        loader.AddTipsRequest();

        loader.AddDownloadRequest(AssetData.LOBBY_STAMP_BUNDLE_NAME);
        loader.AddDownloadRequest(AssetData.ARENA_KEY_VISUAL_BUNDLE_NAME);
        loader.AddDownloadRequest(AssetData.EFFECT_BUNDLE_NAME);

        yield return StartCoroutine(loader.Load());

        // On a recorded exception, master data is not set up and loadedBundles is left as it was.
        if (BaseSystem.ExistsException())
        {
            yield break;
        }

        // Master data reads the master bundle before the bundle is disposed, so these two calls
        // must keep this order.
        MasterData.GetInstance().SetMasterBundles();
        loader.Dispose(AssetData.MASTER_BUNDLE_NAME);

        BaseGameScene.loadedBundles = true;
    }

    private void SaveDataVersion()
    {
        string dataVersion = BaseSystem.GetDataVersion();
        SaveData saveData = SaveData.GetInstance();

        // The version is saved only when the stored one differs, which avoids a write when nothing
        // changed.
        if (saveData.dataVersion != dataVersion)
        {
            saveData.dataVersion = dataVersion;
            saveData.Save();
        }
    }

    /// <summary>
    /// 最初のシーンがキャッシュにあるかどうか
    /// </summary>
    private bool ExistsCache()
    {
        string firstAssetBundleName = AssetData.GetSceneBundleName(Game.Constants.SCENE_HOME);
        return AssetBundles.AssetBundleManager.ExistsCache(firstAssetBundleName);
    }

    public bool OnEscape()
    {
        if (!this.nextButton.activeInHierarchy)
        {
            return false;
        }

        this.OnClickNext();

        return true;
    }
}
