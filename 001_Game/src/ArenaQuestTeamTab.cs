/*
 * Arena version of the team tab. The arrows step to the next or previous team and switch to it,
 * and the arena scene is flagged as busy while the change is sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Base.Ui;
using Game;
using Game.Util;
using Game.Core.Data;
using Game.Core.Net;
using Quest;
using Arena;

public class ArenaQuestTeamTab : QuestTeamTab {
    public void OnClickRight() {
        PlayerData playerData = UserData.GetPlayerData();
        // selectTeamId counts from 1, so id 1 maps to index 0; the right arrow stops at the last
        // team and the left arrow at the first.
        int index = playerData.selectTeamId - 1;
        if (index >= playerData.team.Count - 1) {
            return;
        }

        index++;

        SetArrow(index);
        StartCoroutine(CallConnectChangeTeam(playerData, playerData.team[index].id));
    }

    public void OnClickLeft() {
        PlayerData playerData = UserData.GetPlayerData();
        int index = playerData.selectTeamId - 1;
        if (index <= 0) {
            return;
        }

        index--;

        SetArrow(index);
        StartCoroutine(CallConnectChangeTeam(playerData, playerData.team[index].id));
    }

    /// <summary>
    /// 通信中に次を押せないようにする
    /// </summary>
    private IEnumerator CallConnectChangeTeam(PlayerData playerData, int index) {
        // The flag is cleared only after ChangeCurrentUnit finishes; the second parameter receives
        // a team id.
        ArenaScene.GetInstance().isConnectingChangeTeam = true;
        yield return ChangeCurrentUnit(index);
        ArenaScene.GetInstance().isConnectingChangeTeam = false;
    }
}
