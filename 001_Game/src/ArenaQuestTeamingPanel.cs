/*
 * Arena version of the teaming panel. Swap and leader taps are ignored while a character is being
 * selected, and each request sets a matching arena scene flag while it runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Base.Ui;
using Game.Util;
using Game.Sound;
using Quest;

public class ArenaQuestTeamingPanel : QuestTeamingPanel {
    public void OnClickSwap(int index) {
        if (this.farmScene.IsSelectingCharacter()) {
            return;
        }

        StartCoroutine(Swap(index));
    }

    public void OnClickLeader(int index) {
        if (this.farmScene.IsSelectingCharacter()) {
            return;
        }
        SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
        StartCoroutine(ChangeLeader(index));
    }

    /// <summary>
    /// 入れ替えのコネクト
    /// </summary>
    private IEnumerator Swap(int index) {
        // Set before the inherited request and cleared after it, so the arena scene can tell that
        // a swap is in progress.
        ArenaScene.GetInstance().isConnectingSwapChara = true;
        yield return ConnectSwap(index);
        ArenaScene.GetInstance().isConnectingSwapChara = false;
    }

    /// <summary>
    /// リーダー変更のコネクト
    /// </summary>
    private IEnumerator ChangeLeader(int index) {
        ArenaScene.GetInstance().isConnectingChangeLeader = true;
        yield return StartCoroutine(ConnectChangeLeader(index));
        ArenaScene.GetInstance().isConnectingChangeLeader = false;
    }
}
