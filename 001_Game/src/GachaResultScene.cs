/*
 * Prepares the gacha result scene using the same shared-loader pattern as the pickup scene. The
 * difference is that it only queues results whose kind is "2". It then initialises the result
 * controller with three callbacks: one for the movie scene, one that opens the pickup scene after
 * a delay, and one for the gacha top. OnEscape acts on the back key only when no active message
 * box is open, no gacha is running, and the gacha top view is active.
 */
using Base.Util;
using Game;
using Game.Core.Net;
using GachaResult;
using System.Collections;
using UnityEngine;

/// <summary>
/// ガチャ結果 シーン
/// </summary>
public class GachaResultScene : BaseGameScene, Base.Ui.IEscapeHandler
{
    [SerializeField]
    private GachaResultController gachaResultController = null;

    [SerializeField]
    private Gacha.GachaExecutionConfirmation gachaExecutionConfirmation = null;

    public override IEnumerator LoadAssets()
    {
        yield return base.LoadAssets();
        base.ThrowException();
        GachaData gachaData = UserData.GetGachaData();
        if (gachaData.pickupCharacterLoader == null)
        {
            gachaData.pickupCharacterLoader = new AssetLoader();
            if (gachaData.gachaDrawResponse != null)
            {
                GachaResultData[] results = gachaData.gachaDrawResponse.results;
                if (results.Length == 1)
                {
                    // A single result is queued whenever its kind is "2"; with several results,
                    // converted ones are also skipped.
                    if (results[0].kind == "2")
                    {
                        gachaData.pickupCharacterLoader.AddUiCharacterRequest(StringUtil.ToInt(results[0].character_id));
                    }
                }
                else
                {
                    for (int i = 0; i < results.Length; i++)
                    {
                        if (results[i].kind == "2" && (results[i].flg_convert == null || results[i].flg_convert == "0"))
                        {
                            gachaData.pickupCharacterLoader.AddUiCharacterRequest(StringUtil.ToInt(results[i].character_id));
                        }
                    }
                }
                yield return base.StartCoroutine(gachaData.pickupCharacterLoader.Load());
                if (BaseSystem.GetException() != null)
                {
                    // Unlike the pickup scene, the controller is not stopped here; only the loader
                    // is cleared so a later load can retry.
                    gachaData.pickupCharacterLoader = null;
                }
                base.ThrowException();
            }
        }
        // Callback order: go to the movie scene, open the pickup scene after a delay, and go to
        // the gacha top scene.
        this.gachaResultController.Init(
            delegate () { ChangeScene("GachaMovie"); },
            delegate () { this.StartCoroutine(this.openPickUp()); },
            delegate () { ChangeScene(Game.Constants.SCENE_GACHA); }
        );
    }

    /// <summary>
    /// Same 0.5 s wait before and after as the pickup scene uses when opening the result scene.
    /// </summary>
    private IEnumerator openPickUp()
    {
        yield return new WaitForSeconds(0.5f);
        ChangeScene("GachaResultPickup");
        yield return new WaitForSeconds(0.5f);
    }

    // --------------------------------------------------
    // 以降はButton用メソッド

    /// <summary>
    /// ガチャTopへボタンを押した時
    /// </summary>
    public void OnClickGachaTop()
    {
        // 早くガチャを表示しないとおかしくなるので先に画面を表示
        gachaResultController.InactiveGachaWindow();

        // ガチャトップへ
        ChangeScene("Gacha");
    }

    // Backと端末の戻るボタン
    public bool OnEscape()
    {
        // GetComponentsInChildren without includeInactive finds only active message boxes, so only
        // an open one blocks the back key.
        if (GetComponentsInChildren<MessageBox>().Length > 0)
        {
            return false;
        }

        if (gachaExecutionConfirmation.GetIsGachaExecution())
        {
            return false;
        }

        // Back is handled only from the gacha top view; in every other case false is returned so
        // another handler can act.
        if (!gachaResultController.IsActiveGachaTop())
        {
            return false;
        }

        ChangeScene("Gacha");
        return true;
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
