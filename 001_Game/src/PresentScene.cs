/*
 * Menu scene hosting the gift tabs: the normal and act dialogs plus the history dialog. A static
 * instance set at construction lets other code reach it. OnEscape returns home unless a message
 * box is open or the scene is not in front. Each frame it matches every dialog's scroll arrows to
 * whether that dialog is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Base.Util;
using Game.Core.Data;
using Game.Core.Net;

public class PresentScene : BaseMenuScene, Base.Ui.IEscapeHandler
{
    /// <summary>
    /// Assigned in the constructor, so GetInstance returns the last PresentScene constructed, or
    /// null before any exists.
    /// </summary>
    private static PresentScene instance = null;
    /// <summary>
    /// 一括でもらうボタンを缶得るオブジェクト
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Button rewardBonusButton = null;
    /// <summary>
    /// タグオブジェクト
    /// </summary>
    [SerializeField]
    private Present.UI.Tab tab = null;

    /// <summary>
    /// プレゼントダイヤログのオブジェクト
    /// </summary>
    /// <value>The present dialog.</value>
    [SerializeField]
    private Present.Dialog.PresentDialog normalDialog = null;

    /// <summary>
    /// アクトプレゼントダイヤログのオブジェクト
    /// </summary>
    /// <value>The present dialog.</value>
    [SerializeField]
    private Present.Dialog.PresentDialog actDialog = null;

    /// <summary>
    /// プレゼント履歴のダイヤログ
    /// </summary>
    [SerializeField]
    private Present.Dialog.HistoryDialog historyDialog = null;

    public PresentScene()
    {
        instance = this;
    }

    public override void OnShow()
    {
        // The analytics event is started as a coroutine before the base show runs.
        StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.PRESENT, "1", 1));
        base.OnShow();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        TickerController.SetTickerMessage(TickerMaster.SCREEN_PRESENT, 0, 0);
    }

    public bool isOpenDialogs()
    {
        // GetComponentsInChildren skips inactive objects by default, so only open message boxes
        // count.
        MessageBox[] messageBox = GetComponentsInChildren<MessageBox>();
        if ( messageBox.Length > 0 )
        {
            return true;
        }
        return false;
    }

    public static PresentScene GetInstance()
    {
        return instance;
    }

    private void OnEnable()
    {
        // Passes the bulk button to the tab's click handler each time the scene is enabled.
        tab.OnClick(rewardBonusButton);
    }

    public override System.Collections.IEnumerator LoadAssets()
    {
        yield return base.LoadAssets();
    }

    /// <summary>
    /// Returning false leaves the escape unhandled, while true means this scene went home.
    /// </summary>
    public bool OnEscape()
    {
        MessageBox[] messageBox = GetComponentsInChildren<MessageBox>();
        if ( messageBox.Length > 0 )
        {
            return false;
        }

        if (!IsActiveAndFront())
        {
            return false;
        }

        CommonMenuScene.GetInstance().OnClickHome();
        return true;
    }

    #region "Show Hide Arrows"
    /// <summary>
    /// Runs every frame; setArrowVisible does nothing unless the arrow state differs.
    /// </summary>
    public void Update()
    {
        if(normalDialog.gameObject.GetActive())
        {
            normalDialog.setArrowVisible(true);
        }
        else
        {
            normalDialog.setArrowVisible(false);
        }

        if(actDialog.gameObject.GetActive())
        {
            actDialog.setArrowVisible(true);
        }
        else
        {
            actDialog.setArrowVisible(false);
        }
        if(historyDialog.gameObject.GetActive())
        {
            historyDialog.setArrowVisible(true);
        }
        else
        {
            historyDialog.setArrowVisible(false);
        }
    }
    #endregion
}
