/*
 * Scene controller for the gacha screen. LoadAssets fetches the gacha list and turns each server
 * entry into a GachaTopItemInfo with its pickup characters and draw buttons. It then loads the
 * banner, button and character assets and passes the entries to GachaTop.Init with a callback that
 * performs scene changes. A static instance lets other code read the draw and review flags and the
 * blur camera, and the static flag queries return false when no scene is loaded. The gacha drawn
 * last is shown first, because the id stored in GachaData after a draw is matched here and then
 * reset to -1; while the scene is deactivated, a blurred screen capture is shown over it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Base.Util;
using Game;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using Game.Util;
using Gacha;
using EventMenu.UI;
using Base;
using UnityEngine.UI;
using System.Linq;

public class GachaScene : BaseMenuScene
{
    /// <summary>
    /// Assigned at the start of LoadAssets; the static accessors read it.
    /// </summary>
    private static GachaScene instance = null;
    [SerializeField]
    private GachaTop gachaTop;
    [SerializeField]
    UnityStandardAssets.ImageEffects.BlurOptimized blur;
    [SerializeField]
    private GameObject blurScreen;
    [SerializeField]
    private RawImage blurImage;

    /// <summary>
    /// Built by ConnectGachaList; it stays null when the list request fails.
    /// </summary>
    private GachaTopItemInfo[] gachaTopItemInfos;
    private int startIndex;
    /// <summary>
    /// Read by GachaTop to refuse escape; GachaTop clears it when the server refuses a draw.
    /// </summary>
    private bool isDraw = false;
    private bool isAppReview = false;
    private Game.Core.Net.AssetLoader loader;

    private Camera blurCamera;

    public override IEnumerator LoadAssets()
    {
        // Set before anything else, so static queries see this scene while loading.
        instance = this;
        yield return base.LoadAssets();
        ThrowException();
        // ガシャのリストを取得
        startIndex = 0;
        // Exceptions from the list request go to an empty handler. A null entry array afterwards
        // is treated as failure below.
        yield return StartThrowingCoroutine(ConnectGachaList(), (Exception e) => { });
        ThrowException();
        if (gachaTopItemInfos == null)
        {
            // 取得に失敗したらとりあえずホームに戻す
            ChangeScene(Constants.SCENE_HOME, false);
            yield break;
        }

        // Assets load before GachaTop.Init, so each entry's banner and button sprites are set
        // before the nodes are built.
        yield return StartCoroutine(StartLoadBundles());

        //Bgm再生
        SoundPlayer.PlayBgm(SoundConstants.BGM_GACHA);

        SetActiveBlur(false);

        // 初期化
        gachaTop.Init(startIndex, gachaTopItemInfos, (sceneName) =>
        {
            // The web view is opened over this scene with OpenScene; every other target replaces
            // the scene with ChangeScene.
            if (sceneName == Constants.SCENE_INFORMATION_WEB_VIEW)
            {
                OpenScene(Constants.SCENE_INFORMATION_WEB_VIEW, 2);
                return;
            }
            ChangeScene(sceneName,false);
        });
    }

    public bool IsDraw
    {
        get { return isDraw; }
        set { isDraw = value; }
    }

    public bool IsAppReview
    {
        get { return isAppReview; }
        set { isAppReview = value; }
    }

    /// <summary>
    /// GachaSceneのインスタンスを返す。
    /// </summary>
    public static GachaScene GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// 通信中かどうか
    /// </summary>
    public static bool IsDrawConnect()
    {
        // Lets callers ask without a loaded scene; no instance means no draw in progress.
        if (instance == null)
        {
            return false;
        }

        return instance.IsDraw;
    }

    /// <summary>
    /// アプリレビューダイアログ表示中かどうか
    /// </summary>
    public static bool IsAppReviewDialog()
    {
        if (instance == null)
        {
            return false;
        }

        return instance.IsAppReview;
    }

    public override void OnShow()
    {
        base.OnShow();
        gachaTop.OnShow();

        // Records a gacha screen view each time the scene is shown.
        StartCoroutine(Analytics.TrackEvent(Analytics.GACHA, "1", 1));
    }

    public override void OnActivate()
    {
        TickerController.SetTickerMessage(TickerMaster.SCREEN_GACHA_TOP);
        // Activation removes the blur and deactivation captures it, so the blurred image shows
        // only while the scene is deactivated.
        SetActiveBlur(false);
        base.OnActivate();
    }

    public override void OnDeactivate()
    {
        SetActiveBlur(true);
        base.OnDeactivate();
    }

    private IEnumerator ConnectGachaList()
    {
        GachaListConnection con = new GachaListConnection();
        con.Connect();
        while (!con.isDone)
        {
            yield return null;
        }

        if (String.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
        {
            GachaListResponse response = con.GetResponse();
            GachaData gachaData = UserData.GetGachaData();
            GachaListData[] gachaListDatas = response.gacha_list;
            // Entries are sorted by sort parsed as an integer, highest first; e.g. 3, 10, 7 become
            // 10, 7, 3. startIndex is matched afterwards, so it indexes this sorted order.
            gachaListDatas = gachaListDatas.OrderByDescending(n => StringUtil.ToInt(n.sort)).ToArray();

            // 所持数データを保存
            UserData.GetPlayerData().SetMemberItemResponse(response.member_items);

            gachaTopItemInfos = new GachaTopItemInfo[gachaListDatas.Length];
            for (int number = 0; number < gachaTopItemInfos.Length; number++)
            {
                gachaTopItemInfos[number] = new GachaTopItemInfo();

                //ピックアップキャラクタの情報取得
                var tempPickups = gachaListDatas[number].pickup;
                if (tempPickups == null)
                {
                    gachaTopItemInfos[number].PickUpInfos = null;
                }
                else
                {
                    // One slot per pickup. A pickup whose data_id is missing from
                    // response.characters keeps only its DataId, with Character and CharacterData
                    // left unset.
                    PickUpInfo[] gachaPickupInfo = new PickUpInfo[tempPickups.Count];
                    int setNum = 0;
                    foreach (string key in tempPickups.Keys)
                    {
                        gachaPickupInfo[setNum] = new PickUpInfo();
                        gachaPickupInfo[setNum].DataId = StringUtil.ToInt(tempPickups[key].data_id);

                        if (response.characters.ContainsKey(tempPickups[key].data_id))
                        {
                            //ピックアップキャラクタの情報が見つかった
                            var tempCharacters = response.characters[tempPickups[key].data_id];
                            CharacterMaster temp = new CharacterMaster(tempCharacters);
                            gachaPickupInfo[setNum].Character = temp;
                            gachaPickupInfo[setNum].CharacterData = new CharacterData(tempCharacters);
                            gachaPickupInfo[setNum].CharacterData.skill = new SkillMaster(tempCharacters.master_skill);
                            gachaPickupInfo[setNum].CharacterData.master = temp;
                        }
                        ++setNum;
                    }
                    gachaTopItemInfos[number].PickUpInfos = gachaPickupInfo;
                }

                // 実行ボタン
                Dictionary<string, GachaButtonKindsData> buttonKinds = gachaListDatas[number].button_kinds;
                // Sized for every button kind, but skipped kinds leave null slots, which is why
                // GachaTop and StartLoadBundles check for null.
                ExecutionButtonInfo[] executionButtonInfos = new ExecutionButtonInfo[buttonKinds.Count];
                int index = 0;
                foreach (string key in buttonKinds.Keys)
                {
                    //単発消費素材を所持してないボタンは非表示
                    if (key == "3" && PlayerData.GetItemCount(StringUtil.ToInt(buttonKinds[key].need_item_id)) <= 0)
                    {
                        continue;
                    }

                    executionButtonInfos[index] = new ExecutionButtonInfo();
                    executionButtonInfos[index].Id = StringUtil.ToInt(gachaListDatas[number].id);
                    executionButtonInfos[index].Name = gachaListDatas[number].name;
                    executionButtonInfos[index].ButtonKind = StringUtil.ToInt(buttonKinds[key].button_kind);
                    executionButtonInfos[index].ConsumptionNumber = StringUtil.ToInt(buttonKinds[key].need_item_num);
                    executionButtonInfos[index].Times = StringUtil.ToInt(buttonKinds[key].times);
                    executionButtonInfos[index].ItemIcon = AssetData.GetItemIcon(buttonKinds[key].need_item_id);
                    executionButtonInfos[index].ButtonPath = buttonKinds[key].button_path;
                    executionButtonInfos[index].BonusItemId = StringUtil.ToInt(buttonKinds[key].bonus_item_id);
                    executionButtonInfos[index].BonusItemNum = StringUtil.ToInt(buttonKinds[key].bonus_item_num);
                    executionButtonInfos[index].ConnonPath = gachaListDatas[number].cannon_path;// 排出されたときのピヨキャノン
                    // Holdings come from this same response's member_items. If the item is
                    // missing, PossessionNumber and PossessionItemID are not set here.
                    for (int i = 0; i < response.member_items.Length; i++)
                    {
                        if (response.member_items[i].item_id == buttonKinds[key].need_item_id)
                        {
                            executionButtonInfos[index].PossessionNumber = StringUtil.ToLong(response.member_items[i].item_num);
                            executionButtonInfos[index].PossessionItemID = StringUtil.ToInt(buttonKinds[key].need_item_id);
                            break;
                        }
                    }

                    if (response.items.ContainsKey(buttonKinds[key].need_item_id))
                    {
                        ItemResponseData itemResponseData = response.items[buttonKinds[key].need_item_id];
                        executionButtonInfos[index].ItemName = itemResponseData.name;
                    }
                    // The write index alternates 0, 1, 0. Two shown buttons fill slots 0 and 1,
                    // and a third shown button would overwrite slot 0.
                    index = (index + 1) % 2;
                }
                gachaTopItemInfos[number].ExecutionButtonInfos = executionButtonInfos;

                gachaTopItemInfos[number].Id = StringUtil.ToInt(gachaListDatas[number].id);
                gachaTopItemInfos[number].RemainingNumber = gachaListDatas[number].limit_num;
                gachaTopItemInfos[number].EndDateTime = gachaListDatas[number].end_on; // 判定用の日時
                gachaTopItemInfos[number].ViewEndDateTime = gachaListDatas[number].end_text; // 表示用の日時
                gachaTopItemInfos[number].NewsId = gachaListDatas[number].news_id;
                gachaTopItemInfos[number].BannerPath = gachaListDatas[number].banner_path;
                gachaTopItemInfos[number].LimitHour = StringUtil.ToInt(gachaListDatas[number].limit_hour);
                gachaTopItemInfos[number].kind = gachaListDatas[number].kind; // 種別
                // For a time-limited entry with a positive limit, the shown end is the tutorial
                // end time plus LimitHour; e.g. tutorial ended 10:00 with limit 48 shows 10:00 two
                // days later.
                if ((gachaListDatas[number].kind == GachaTop.KIND_TIME) && (gachaTopItemInfos[number].LimitHour > 0))
                {
                    //limit_hour以内に入っている期間限定ガチャ
                    var tempTutrialDate = DateTime.Parse(UserData.GetPlayerData().endTutrialTime);
                    tempTutrialDate = tempTutrialDate.AddHours(gachaTopItemInfos[number].LimitHour);
                    gachaTopItemInfos[number].ViewEndDateTime = tempTutrialDate.ToString("yyyy.MM.dd HH:mm");
                }
                // Matches the gacha drawn last, so GachaTop opens on it.
                if (gachaTopItemInfos[number].Id == gachaData.id)
                {
                    startIndex = number;
                }
            }
            // Reset after matching, so a later visit without a new draw starts at the first entry.
            gachaData.id = -1;
        }
        else if (BaseSystem.GetException() == null)
        {
            BaseSystem.SetException(new Exception());
        }
        // Raises any exception recorded in the failure branch above.
        ThrowException();
    }

    private IEnumerator StartLoadBundles()
    {
        // Banners, gacha buttons and pickup characters are queued on one loader, then loaded
        // together.
        loader = new AssetLoader();
        for (int i = 0; i < gachaTopItemInfos.Length; i++)
        {
            loader.AddTextureRequest(gachaTopItemInfos[i].BannerPath);
        }
        loader.AddGachaButtonRequest();
        SetCharacterRequest();

        yield return StartCoroutine(loader.Load());
        // After loading, each entry's banner comes from the loader, while button sprites are
        // looked up by path through AssetData.
        for (int i = 0; i < gachaTopItemInfos.Length; i++)
        {
            gachaTopItemInfos[i].BannerSprite = loader.GetTexture(gachaTopItemInfos[i].BannerPath);
            ExecutionButtonInfo[] executionButtonInfos = gachaTopItemInfos[i].ExecutionButtonInfos;
            for (int k = 0; k < executionButtonInfos.Length; k++)
            {
                if (executionButtonInfos[k] != null)
                {
                    executionButtonInfos[k].ButtonSprite = AssetData.GetGachaButton(executionButtonInfos[k].ButtonPath);
                }
            }
        }
    }

    private void SetCharacterRequest()
    {
        // A DataId shared by several entries is requested only once.
        HashSet<int> dataIdSet = new HashSet<int>();
        foreach (GachaTopItemInfo info in gachaTopItemInfos)
        {
            if (info.PickUpInfos == null)
            {
                continue;
            }
            foreach (PickUpInfo pickUp in info.PickUpInfos)
            {
                dataIdSet.Add(pickUp.DataId);
            }
        }
        foreach (int dataId in dataIdSet)
        {
            loader.AddCharacterRequest(dataId);
        }
    }

    /// <summary>
    /// Drops the entries and disposes the loader after the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        gachaTopItemInfos = null;
        if (loader != null)
        {
            loader.Dispose();
            loader = null;
        }
    }

    public void SetActiveBlur(bool b)
    {
        // No-op when the state is unchanged, so repeated calls do not capture the screen again.
        if (b == blurScreen.activeSelf)
        {
            return;
        }
        if (b)
        {
            // The previous capture is destroyed before a new one replaces it, so only one captured
            // texture is kept.
            if (blurImage.texture != null)
            {
                Destroy(blurImage.texture);
            }
            blurImage.texture = ScreenUtil.CaptureScreen(blur, GetBlurCamera());
        }
        blurScreen.SetActive(b);
    }

    public static Camera GetBlurCamera()
    {
        // The camera is looked up once from the blur component and cached on the instance.
        if (instance.blurCamera == null)
        {
            instance.blurCamera = instance.blur.GetComponent<Camera>();
        }
        return instance.blurCamera;
    }
}
