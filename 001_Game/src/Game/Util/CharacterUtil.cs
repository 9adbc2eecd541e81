/*
 * Static helpers over the player data from UserData: team membership checks, the count of
 * characters in training, a team's pocket total, refunds for training cut short, and a coroutine
 * that loads the character list into the player data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Base.Util;
using Game.Core.Data;
using Game.Core.Net;

namespace Game.Util {
    public static class CharacterUtil {
        /// <summary>
        /// 該当のキャラがセットされているか
        /// </summary>
        public static bool IsSetTeam(int id) {
            // Every team is scanned, so true means the character is in at least one team.
            foreach (TeamData teamData in UserData.GetPlayerData().team) {
                foreach (CharacterData characterData in teamData.characterList) {
                    if (characterData.id == id) {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool IsSetTeam(int teamId, int characterId) {
            TeamData team = UserData.GetPlayerData().team.Find(t => t.id == teamId);
            // An unknown team id gives false.
            if (team == null) return false;
            foreach (CharacterData characterData in team.characterList) { 
                if (characterData.id == characterId) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// トレーニング中のキャラ数
        /// </summary>
        public static int GetTrainingCount() {
            int count = 0;
            // Counts the characters whose trainingCourseId is not 0.
            UserData.GetPlayerData().characterList.ForEach(c => { if (c.trainingCourseId != 0) { count++; } });
            return count;
        }

        /// <summary>
        /// 有効な最後のスキル効果を取得
        /// </summary>
        public static int GetLastSkillEffetctIndex(SkillMaster master) {
            // Returns the last index whose type is not 0, or 0 if every type is 0 or the list is
            // empty; e.g. types [3,0,5,0] give 2.
            int index = 0;
            for (int i = 0; i < master.type.Count; i++) {
                if (master.type[i] == 0) continue;
                index = i;
            }
            return index;
        }

        /// <summary>
        /// プレイヤーが所有しているキャラリストを取得
        /// </summary>
        public static IEnumerator GetCharacterList() {
            CharacterListConnection con = new CharacterListConnection();
            con.Connect(true);
            // Polls once per frame until the connection reports done.
            while (!con.isDone) {
                yield return null;
            }

            if (string.IsNullOrEmpty(con.error)) {
                CharacterListResponse response = con.GetResponse();
                UserData.GetPlayerData().SetCharacterResponse(response.characters);
            } else if (BaseSystem.GetException() == null) {
                BaseSystem.SetException(new System.Exception(con.error));
            }
        }

        /// <summary>
        /// ポケット容量を取得
        /// </summary>
        public static int GetTotalPocket(TeamData teamData) {
            int totalPocket = 0;
            teamData.characterList.ForEach(c => totalPocket += c.master.pocket);
            // The leader skill bonus is added after summing each member's pocket.
            totalPocket += Race.LeaderSkill.CheckPocketUp(teamData);
            return totalPocket;
        }

        /// <summary>
        /// 時間で換算した返金ダイヤを取得
        /// </summary>
        public static int GetReturnDiamond(TrainingCourseMaster master, System.DateTime endTime) {
            var diff = endTime - ServerDateTime.Now;
            if (diff < System.TimeSpan.Zero) diff = System.TimeSpan.Zero;
            // The refund scales with the remaining fraction and rounds up: with master.time 600
            // and diamond 10, 300 seconds left gives 5, 1 second left gives 1, and past the end
            // gives 0.
            float rate = (float)diff.TotalSeconds / master.time;
            int diamond = Mathf.CeilToInt(master.diamond * rate);
            return diamond;
        }
    }
}
