/*
 * Prepares the pickup scene. It creates the shared character loader if none exists and queues the
 * UI characters from the draw. It loads them, and on an exception stops the controller's animation
 * and clears the loader before rethrowing. Finally it initialises the controller with a callback
 * that opens the result scene.
 */
using Base.Util;
using Game;
using Game.Core.Net;
using System.Collections;
using UnityEngine;

using GachaResultPickup;

public class GachaResultPickupScene : BaseGameScene
{
    [UnityEngine.SerializeField]
    private GachaResultPickupController gachaResultPickupController;

    public override IEnumerator LoadAssets()
    {
        yield return base.LoadAssets();
        base.ThrowException();
        GachaData gachaData = UserData.GetGachaData();
        // The loader is stored on the shared GachaData, so a loader created earlier is reused and
        // nothing is queued again.
        if (gachaData.pickupCharacterLoader == null)
        {
            gachaData.pickupCharacterLoader = new AssetLoader();
            if (gachaData.gachaDrawResponse != null)
            {
                GachaResultData[] results = gachaData.gachaDrawResponse.results;
                // A single result is queued whatever its conversion flag; with several results,
                // only unconverted ones are queued.
                if (results.Length == 1)
                {
                    gachaData.pickupCharacterLoader.AddUiCharacterRequest(StringUtil.ToInt(results[0].character_id));
                }
                else
                {
                    for (int i = 0; i < results.Length; i++)
                    {
                        if (results[i].flg_convert == null || results[i].flg_convert == "0")
                        {
                            gachaData.pickupCharacterLoader.AddUiCharacterRequest(StringUtil.ToInt(results[i].character_id));
                        }
                    }
                }
                yield return base.StartCoroutine(gachaData.pickupCharacterLoader.Load());
                if (BaseSystem.GetException() != null)
                {
                    gachaResultPickupController.SetStop();
                    // Clearing the loader makes the next LoadAssets create and load it again.
                    gachaData.pickupCharacterLoader = null;
                }
                // Rethrows after the cleanup above, so a failed load still leaves the loader
                // cleared.
                base.ThrowException();
            }
        }
        gachaResultPickupController.Init(
            delegate ()
            {
                StartCoroutine(OpenResult());
            },
            delegate ()
            {
                ChangeScene("GachaResultPickup");
            }
        );
    }

    /// <summary>
    /// Waits 0.5 s before and after the scene change.
    /// </summary>
    private IEnumerator OpenResult()
    {
        yield return new WaitForSeconds(0.5f);
        ChangeScene("GachaResult");
        yield return new WaitForSeconds(0.5f);
    }
}
