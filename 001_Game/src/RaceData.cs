/*
 * Holds everything one race needs: the network type, stage settings, per-stage master tables,
 * enemy teams, boss and event data, and result counters. One Set...StageResponse method fills it
 * from the start response for the matching mode. Each parses string fields with StringUtil and
 * rebuilds the lane, gimmick, treasure and item dictionaries through shared helpers. The quest and
 * tutorial paths also build three enemy teams and write enemy skills into the shared MasterData
 * skill table. SetEventType then derives eventType from what those setters stored. InitResult
 * resets only the result counters between races, and the Is... methods classify the type field.
 */
using System;
using System.Collections.Generic;
using Base.Util;
using Game.Core.Net;
using Quest;

public class RaceData
{
    public enum Mode
    {
        COUNT_UP = 1,   // 100%から始まり0%へ(ゲームを終了する条件が0%)
        COUNT_DOWN = 2  // 0%から始まり100%へ(ゲームを終了する条件が100%)
    }

    /// <summary>
    /// Chosen only by SetStageResponse from event_areas.kind. The tutorial, arena and friend
    /// setters force NONE.
    /// </summary>
    public enum EventOpenType
    {
        NONE = 0,
        LIMITED = 1,
        DAY = 2,
        NO_TIME_LIMIT = 3,
    }

    /// <summary>
    /// Assigned by SetEventType from the open type, the count-item data and the boss data.
    /// </summary>
    public enum EventType
    {
        NONE = 0,     // イベントなし
        NORMAL = 1,   // 通常イベント(日数限定、期間限定、無期限、Lv1ネコ砲チラシ)
        DOT_EAT = 2,  // 餌食べ
        BOSS = 3,     // ボスレイド
    }

    /// <summary>
    /// IsCheckPointMission returns true when any one of gold, silver or copper carries this
    /// missionKey.
    /// </summary>
    private const int SCORE_MISSION_KEY = 5;

    //----------------------------
    public GameController.NetworkType type;

    // リザルト
    public int rank;                // 順位
    public int treasureBoxNum;      // 宝箱獲得数
    public int playerId;            // 自分のID
    public int stamina;             // スタミナ
    public int areaId;
    public int areaNum;
    public int stageId;
    public int stageNum;
    public int difficulty;
    public int nextStageId;
    public int nextAreaId;          // 次のエリアID
    public bool isExistNextStage;   // 次のエリアが存在するか
    public bool isOpenNextStage;    // 次のエリアを解放するか
    public string areaName;
    public string stageName;
    public string limitName;
    public string conditionName;
    public string color;            // ボックスの枠の色
    /// <summary>
    /// Parsed from stage.mode by every stage setter. The default 0 matches neither Mode value.
    /// </summary>
    public int mode = 0;            // ゲームモード
    /// <summary>
    /// Stage setters copy stage.seconds here. A value above 0 is formatted into limitName, while 0
    /// or less gives the unlimited label, except in the friend race setter, which always formats
    /// it.
    /// </summary>
    public float limitTime = 0;      // 制限時間(  0:無制限)
    public EventOpenType eventOpenType = EventOpenType.NONE;            // オープン形態
    public DateTime eventEndTime;   // event終了時刻
    public DateTime eventKeyEndTime;// eventチケット期限
    public EventType eventType = EventType.NONE;

    public string logId;    // ログID   
    /// <summary>
    /// Parsed from stage.boss_id by SetBoss. SetEventType looks this id up in MasterData's boss
    /// master.
    /// </summary>
    public int bossId;      // プレイヤーを妨害するボス
    public int bossViewId;  // ボスの表示ID
    /// <summary>
    /// bossStart and bossEnd come from stage.boss_start and stage.boss_exit.
    /// </summary>
    public int bossStart;   // ボスの登場距離
    public int bossEnd;     // ボスの退場距離

    /// <summary>
    /// Stays 100 until a stage setter overwrites it with stage.distance.
    /// </summary>
    public int length = 100;     // 走行距離
    public string bgm;              // BGM
    public string bg;               // この背景表示のために必要

    // 所持アイテム
    public int myItemId;            // アイテムID

    public bool isTutorial;

    // イベントアイテムの所持数 
    public int countItemId;         // アイテムID
    public int countItemNum;        // アイテム数

    // ボスを倒した相手ID
    public int destroyBossPlayerId;     // ボスを倒した相手ID
    public bool isDestroyBoss;          // ボス撃破情報
    public bool isStaminaZeroCampaign = false; // スタミナ無限キャンペーン中はtrue
    // mst_stage_lanes
    public Dictionary<int, StageLaneMaster> stageLaneMaster = new Dictionary<int, StageLaneMaster>();

    // mst_stage_gimmicks
    public Dictionary<int, StageGimmickMaster> stageGimmickMaster = new Dictionary<int, StageGimmickMaster>();

    // mst_stage_treasures
    public Dictionary<int, StageTreasureMaster> stageTreasureMaster = new Dictionary<int, StageTreasureMaster>();
    // mst_stage_items
    public Dictionary<int, StageItemMaster> stageItemMaster = new Dictionary<int, StageItemMaster>();
    // イベントアイテム保持数
    public Dictionary<int, StageItemMaster> stageCountItemMaster = new Dictionary<int, StageItemMaster>();
    // mst_enemies
    public Dictionary<int, EnemyMaster> enemyMaster = new Dictionary<int, EnemyMaster>();
    // チーム情報
    public List<TeamData> enemies = new List<TeamData>();

    // 統計用変数群
    public RaceStatisticalData stat = new RaceStatisticalData();

    // レース設定取得
    public RaceConfirmation.MissionInfo gold;
    public RaceConfirmation.MissionInfo silver;
    public RaceConfirmation.MissionInfo copper;

    public WeatherData weather;

    // 初期化
    public void InitResult()
    {
        // Only the per-race result fields are reset. Stage settings, master tables and enemy teams
        // stay as the last setter left them.
        rank = 0;
        treasureBoxNum = 0;
        countItemNum = 0;
        destroyBossPlayerId = 0;
        // A new statistics object replaces the old one rather than clearing it, so any code still
        // holding the previous reference keeps its values.
        stat = new RaceStatisticalData();
        isDestroyBoss = false;
    }

    // ゲームに入ってくるまでの処理
    // 単体
    public bool IsSingle()
    {
        return type == GameController.NetworkType.SINGLE;
    }

    // マルチプレイ
    public bool IsMulti()
    {
        // Any type other than SINGLE or NONE counts as multiplayer, so the arena and all four
        // friend types also return true here.
        return !(type == GameController.NetworkType.SINGLE || type == GameController.NetworkType.NONE);
    }

    // 通常イベント
    public void SetEventType()
    {
        // The reset comes first so every early return leaves a defined value. The checks below
        // read countItemId, stageCountItemMaster and bossId, so the result is meaningful only
        // after a stage setter has filled them.
        eventType = EventType.NONE;

        if (eventOpenType == EventOpenType.NONE)
        {
            return;
        }

        // Any open event area is at least NORMAL. The checks below can raise it, and DOT_EAT wins
        // over BOSS because it returns first. For example, countItemId 5 with one count item and a
        // live boss still gives DOT_EAT.
        eventType = EventType.NORMAL;

        // 餌食べチェック（服従は含まない）
        if (countItemId != 0 && stageCountItemMaster.Count > 0)
        {
            eventType = EventType.DOT_EAT;
            return;
        }

        // レイドボスチェック（服従は含まない）
        var bms = MasterData.GetInstance().bossMaster;
        // BOSS requires the id to be present in the boss master with nonzero hp. An unknown id, a
        // bossId of 0 or hp 0 leaves NORMAL.
        if (bossId != 0 && bms.ContainsKey(bossId))
        {
            if (bms[bossId].hp != 0)
            {
                eventType = EventType.BOSS;
            }
        }
    }

    // アリーナ
    public bool IsArena()
    {
        return type == GameController.NetworkType.ARENA_CLIANT || type == GameController.NetworkType.ARENA_SERVER;
    }

    public bool IsNone()
    {
        return type == GameController.NetworkType.NONE;
    }

    // フレンドバトル
    public bool IsFriend()
    {
        // Covers both the battle and chicken variants on the server and client sides.
        // IsFriendBattle and IsFriendChickenBattle below split them.
        return type == GameController.NetworkType.FRIEND_BATTLE_SERVER ||
            type == GameController.NetworkType.FRIEND_BATTLE_CLIANT ||
            type == GameController.NetworkType.FRIEND_CHICKEN_SERVER ||
            type == GameController.NetworkType.FRIEND_CHICKE_CLIANT;
    }

    public bool IsFriendBattle()
    {
        return type == GameController.NetworkType.FRIEND_BATTLE_SERVER ||
            type == GameController.NetworkType.FRIEND_BATTLE_CLIANT;
    }

    public bool IsFriendChickenBattle()
    {
        return type == GameController.NetworkType.FRIEND_CHICKEN_SERVER ||
            type == GameController.NetworkType.FRIEND_CHICKE_CLIANT;
    }
    
    //チュートリアルの2日目に3つ目のQuestが初めて開いたとき
    public bool IsTutorialSecondTime()
    {
        // Both conditions must hold: the player's step must be at least 29, and the current stage
        // must be one of the three listed ids.
        return UserData.GetPlayerData().step >= 29 && (this.stageId == 101001 || this.stageId == 101002 || this.stageId == 101003);
    }

    // チュートリアルのレスポンス
    public void SetTutorialStageResponse(QuestDetailResponse response)
    {
        // A null response or stage returns before any field changes, so every value from the
        // previous stage stays in place.
        if (response == null)
        {
            return;
        }

        var stage = response.stage;
        if (stage == null)
        {
            return;
        }

        // This path assigns no logId, so the id from an earlier start response remains.
        stageId = StringUtil.ToInt(stage.id);
        stageNum = StringUtil.ToInt(stage.num);
        stageName = stage.name; // なし
        stamina = StringUtil.ToInt(stage.stamina);
        length = StringUtil.ToInt(stage.distance);
        mode = StringUtil.ToInt(stage.mode);
        limitTime = StringUtil.ToFloat(stage.seconds);
        bgm = stage.bgm;
        bg = stage.image_path;

        eventOpenType = EventOpenType.NONE;

        // The tutorial and friend paths clear weather, the quest path copies stage.weather, and
        // the arena path leaves it untouched.
        weather = null;
        if (limitTime > 0)
        {
            // DateTime(0) is midnight of year 1, so adding the limit gives a time of day to format
            // as minutes, seconds and hundredths. For example, 90.5 seconds shows as 01:30:50.
            // Hours are not in the format, so 3725 seconds shows as 02:05:00.
            DateTime d = (new DateTime(0)).AddSeconds(limitTime);
            limitName = "制限時間    " + string.Format("{0}", d.ToString("mm:ss:ff"));
        }
        else
        {
            limitName = "制限時間    " + "無制限";
        }

        // マスタ設定
        SetStageLane(stage.lanes);
        SetStageGimmick(stage.gimmicks);
        SetStageTreasure(stage.treasures);
        SetStageItem(stage.items);
        SetCountStageItem(stage.count_items);
        // SetBoss reads stage fields directly. The early return above guarantees that stage is
        // non-null here.
        SetBoss(stage, response.boss);
        // Rebuilds enemyMaster and the three enemy teams, and overwrites the matching entries in
        // the shared skill table.
        SetEnemyTutorial(response);
    }

    // シングルのクエスト
    public void SetStageResponse(QuestStartResponse response)
    {
        if (response == null)
        {
            return;
        }

        var stage = response.stage;
        if (stage == null)
        {
            return;
        }

        logId = response.log_id;
        stageId = StringUtil.ToInt(stage.id);
        stageNum = StringUtil.ToInt(stage.num);
        stageName = stage.name; // なし
        stamina = StringUtil.ToInt(stage.stamina);
        length = StringUtil.ToInt(stage.distance);
        mode = StringUtil.ToInt(stage.mode);
        limitTime = StringUtil.ToFloat(stage.seconds);
        bgm = stage.bgm;
        bg = stage.image_path;

        eventOpenType = EventOpenType.NONE;

        weather = stage.weather;

        // When event_areas is absent, the NONE set above stands. When it is present, kind "1", "2"
        // and "3" map to DAY, LIMITED and NO_TIME_LIMIT, and any other string maps to NONE.
        // eventType is not changed here; SetEventType derives it from this value.
        if(response.event_areas != null)
        {
            switch (response.event_areas.kind)
            {
                case "1":       // 日数限定エリア(time-limit)[15トレジャー以内]
                    eventOpenType = EventOpenType.DAY;
                    break;

                case "2":       // 期間限定エリア(event key)
                    eventOpenType = EventOpenType.LIMITED;
                    break;

                case "3":       // 無期限エリア
                    eventOpenType = EventOpenType.NO_TIME_LIMIT;
                    break;

                default:
                    eventOpenType = EventOpenType.NONE;
                    break;
            }
        }

        if (limitTime > 0)
        {
            DateTime d = (new DateTime(0)).AddSeconds(limitTime);
            limitName = "制限時間    " + string.Format("{0}", d.ToString("mm:ss:ff"));
        }
        else
        {
            limitName = "制限時間    " + "無制限";
        }

        // マスタ設定
        SetStageLane(stage.lanes);
        SetStageGimmick(stage.gimmicks);
        SetStageTreasure(stage.treasures);
        SetStageItem(stage.items);
        SetCountStageItem(stage.count_items);
        SetBoss(stage, response.boss);
        // Unlike the arena and friend setters, the single-quest path builds its enemy teams from
        // response.enemies.
        SetEnemy(response);
    }

    // アリーナ
    public void SetArenaStageResponse(ArenaStartResponse response)
    {
        if (response == null)
        {
            return;
        }

        var stage = response.stage;
        if (stage == null)
        {
            return;
        }

        logId = response.log_id;
        areaNum = 0;        // 存在しないので不要
        stageId = StringUtil.ToInt(stage.id);
        stageNum = StringUtil.ToInt(stage.num);
        stageName = stage.name;     // なし
        stamina = StringUtil.ToInt(stage.stamina);
        length = StringUtil.ToInt(stage.distance);
        mode = StringUtil.ToInt(stage.mode);
        limitTime = StringUtil.ToFloat(stage.seconds);
        bgm = stage.bgm;
        bg = stage.image_path;

        eventOpenType = EventOpenType.NONE;        // 存在しないので不要

        if (limitTime > 0)
        {
            DateTime d = (new DateTime(0)).AddSeconds(limitTime);
            limitName = "制限時間    " + string.Format("{0}", d.ToString("mm:ss:ff"));
        }
        else
        {
            limitName = "制限時間    " + "無制限";
        }

        // マスタ設定
        SetStageLane(stage.lanes);
        SetStageGimmick(stage.gimmicks);
        SetStageTreasure(stage.treasures);
        // These four tables are the only ones rebuilt for an arena start. Count items, boss
        // fields, weather and enemy teams keep whatever an earlier setter stored.
        SetStageItem(stage.items);

        // 統計情報でキャラのグレードを見るために保存しておく
        UnitListResponse.UnitData[] units = new UnitListResponse.UnitData[3]{
            response.partner.unit,response.opponent1.unit,response.opponent2.unit};
        // partner, opponent1 and opponent2 are read without null checks, so the response must
        // carry all three. Their three characters each, nine calls in all, go to
        // SetOpponentCharacterMaster.
        for (int ui = 0; ui < units.Length; ui++)
        {
            CharacterResponseData[] list = new CharacterResponseData[3] {
                units[ui].character1, units[ui].character2, units[ui]. character3
            };
            for (int ci = 0; ci < list.Length; ci++)
            {
                UserData.GetPlayerData().SetOpponentCharacterMaster(list[ci]);
            }
        }
    }

    // フレバトのマルチプレイ
    public void SetFriendRaceStageResponse(FriendRaceStartResponse response)
    {
        if (response == null)
        {
            return;
        }

        var stage = response.stage;
        if (stage == null)
        {
            return;
        }

        logId = response.log_id;
        areaNum = 0;        // 存在しないので不要
        stageId = StringUtil.ToInt(stage.id);
        stageNum = StringUtil.ToInt(stage.num);
        stageName = stage.name;     // なし
        stamina = StringUtil.ToInt(stage.stamina);
        // The limit is formatted before limitTime is assigned and without a zero check, so a
        // zero-second stage shows 00:00:00 rather than the unlimited label.
        DateTime d = (new DateTime(0)).AddSeconds(StringUtil.ToFloat(stage.seconds));
        limitName = "制限時間    " + string.Format("{0}", d.ToString("mm:ss:ff"));
        length = StringUtil.ToInt(stage.distance);
        mode = StringUtil.ToInt(stage.mode);
        limitTime = StringUtil.ToFloat(stage.seconds);
        bgm = stage.bgm;
        bg = stage.image_path;

        eventOpenType = EventOpenType.NONE;        // 存在しないので不要
        weather = null;

        // マスタ設定
        SetStageLane(stage.lanes);
        SetStageGimmick(stage.gimmicks);
        SetStageTreasure(stage.treasures);
        SetStageItem(stage.items);


        //本来はサーバから来るbossだが、対戦相手と共に仕様が統一されていないので
        MasterData.GetInstance().SetBossMaster(StringUtil.ToInt(stage.boss_id), response.boss);
        SetBoss(stage, response.boss);

        // 統計情報でキャラのグレードを見るために保存しておく
        List<UnitListResponse.UnitData> playerUnits = new List<UnitListResponse.UnitData>();
        // Absent opponents are skipped. Two present opponents give six character registrations,
        // and three give nine.
        if (response.opponent1 != null) { playerUnits.Add(response.opponent1.unit); }
        if (response.opponent2 != null) { playerUnits.Add(response.opponent2.unit); }
        if (response.opponent3 != null) { playerUnits.Add(response.opponent3.unit); }

        for (int ui = 0; ui < playerUnits.Count; ui++)
        {
            CharacterResponseData[] list = new CharacterResponseData[3] {
                playerUnits[ui].character1, playerUnits[ui].character2, playerUnits[ui]. character3
            };
            for (int ci = 0; ci < list.Length; ci++)
            {
                UserData.GetPlayerData().SetOpponentCharacterMaster(list[ci]);
            }
        }
    }

    // マスター設定
    // レーンレスポンス
    public void SetStageLane(QuestStartResponse.StageLaneData[] lanes)
    {
        // A null array returns before Clear, so the previous stage's lanes remain. An empty array
        // clears them.
        if (lanes == null)
        {
            return;
        }

        // Keys are 1-based array positions: lanes[0] becomes key 1 and lanes[2] becomes key 3. Add
        // cannot collide because the dictionary was just cleared.
        int i = 1;
        stageLaneMaster.Clear();
        foreach (var lane in lanes)
        {
            stageLaneMaster.Add(i, new StageLaneMaster(lane));
            ++i;
        }
    }

    //------------------------
    // ギミックレスポンス
    public void SetStageGimmick(QuestStartResponse.StageGimmickData[] gimmicks)
    {
        // Uses the same null handling and 1-based keying as SetStageLane.
        if (gimmicks == null)
        {
            return;
        }

        int i = 1;
        stageGimmickMaster.Clear();
        foreach (var gimmick in gimmicks)
        {
            stageGimmickMaster.Add(i, new StageGimmickMaster(gimmick));
            ++i;
        }
    }

    //------------------------
    // トレジャーレスポンス
    public void SetStageTreasure(QuestStartResponse.StageTreasureData[] treasures)
    {
        if (treasures == null)
        {
            return;
        }

        int i = 1;
        stageTreasureMaster.Clear();
        foreach (var treasure in treasures)
        {
            stageTreasureMaster.Add(i, new StageTreasureMaster(treasure));
            ++i;
        }
    }

    //------------------------
    // アイテムレスポンス
    public void SetStageItem(QuestStartResponse.StageItemData[] items)
    {
        // A null array leaves the previous items in place, while an empty one clears them.
        if (items == null)
        {
            return;
        }

        // An empty array clears the previous stage's items before returning.
        if (items.Length == 0)
        {
            stageItemMaster.Clear();
            return;
        }

        int i = 1;
        stageItemMaster.Clear();
        foreach (var item in items)
        {
            stageItemMaster.Add(i, new StageItemMaster(item));
            ++i;
        }
    }

    //------------------------
    // イベントアイテムレスポンス
    public void SetCountStageItem(QuestStartResponse.StageItemData[] items)
    {
        // Clearing before the null check means a null or empty count_items array always empties
        // this table. SetEventType then sees a count of 0 and cannot choose DOT_EAT.
        stageCountItemMaster.Clear();

        if (items == null)
        {
            return;
        }

        if (items.Length == 0)
        {
            return;
        }

        int i = 1;
        foreach (var item in items)
        {
            stageCountItemMaster.Add(i, new StageItemMaster(item));
            ++i;
        }
    }

    //------------------------
    // ボスレスポンス
    void SetBoss(QuestStartResponse.StageData stage, QuestStartResponse.BossData boss)
    {
        // The boss id and both distances are always overwritten. bossViewId is set only when boss
        // data is present; otherwise the previous stage's view id stays.
        bossId = StringUtil.ToInt(stage.boss_id);

        if (boss != null)
        {
            bossViewId = StringUtil.ToInt(boss.name);
        }

        bossStart = StringUtil.ToInt(stage.boss_start);
        bossEnd = StringUtil.ToInt(stage.boss_exit);
    }

    //------------------------
    // チームレスポンス
    void SetEnemy(QuestStartResponse response)
    {
        // skills is the shared MasterData table, so entries written here outlive this race and
        // replace any existing skill with the same id.
        var skills = MasterData.GetInstance().skillMaster;

        enemyMaster.Clear();

        // The string keys of response.enemies are parsed to int keys for enemyMaster. Add throws
        // if two keys parse to the same number.
        foreach (var se in response.enemies)
        {
            int index = StringUtil.ToInt(se.Key);
            enemyMaster.Add(index, new EnemyMaster(se.Value));

            string skillId = enemyMaster[index].actionSkillId;
            skills[skillId] = new SkillMaster(se.Value.skill);
        }

        enemies.Clear();
        // The nine ids are in team-major order, so index ei * 3 + ci is member ci + 1 of team ei +
        // 1. For ei = 1 the indices are 3, 4 and 5, which are the team2 ids.
        var enemyIds = new string[9]{
            response.stage.team1_enemy1_id, response.stage.team1_enemy2_id, response.stage.team1_enemy3_id,
            response.stage.team2_enemy1_id, response.stage.team2_enemy2_id, response.stage.team2_enemy3_id,
            response.stage.team3_enemy1_id, response.stage.team3_enemy2_id, response.stage.team3_enemy3_id
        };

        for (int ei = 0; ei < 3; ++ei)
        {
            // チームNo
            int masterId = StringUtil.ToInt(enemyIds[ei * 3]);
            // Only the team's first member supplies its item id. Every listed id must be a key in
            // enemyMaster, or the lookup throws KeyNotFoundException.
            int itemid = enemyMaster[masterId].itemId;

            var charas = new List<CharacterData>();
            // Team numbers run from 1 to 3 via ei + 1, and the last argument is 0 for every enemy
            // team.
            var team = new TeamData(ei + 1, charas, itemid, 0);
            enemies.Add(team);

            for (int ci = 0; ci < 3; ++ci)
            {
                string id = enemyIds[ei * 3 + ci];
                // Each id is used as a string key into response.enemies and as an int key into
                // enemyMaster, so both maps must contain it.
                var enemy = new CharacterData(StringUtil.ToInt(id), response.enemies[id]);
                enemy.master = enemyMaster[StringUtil.ToInt(id)];
                charas.Add(enemy);
            }
        }
    }

    /// <summary>
    /// Repeats the SetEnemy steps over a QuestDetailResponse: it rebuilds enemyMaster, overwrites
    /// shared skills, then builds three teams of three from the nine stage ids.
    /// </summary>
    void SetEnemyTutorial(QuestDetailResponse response)
    {
        var skills = MasterData.GetInstance().skillMaster;

        enemyMaster.Clear();

        foreach (var se in response.enemies)
        {
            int index = StringUtil.ToInt(se.Key);
            enemyMaster.Add(index, new EnemyMaster(se.Value));

            string skillId = enemyMaster[index].actionSkillId;
            skills[skillId] = new SkillMaster(se.Value.skill);
        }

        enemies.Clear();
        var enemyIds = new string[9]{
            response.stage.team1_enemy1_id, response.stage.team1_enemy2_id, response.stage.team1_enemy3_id,
            response.stage.team2_enemy1_id, response.stage.team2_enemy2_id, response.stage.team2_enemy3_id,
            response.stage.team3_enemy1_id, response.stage.team3_enemy2_id, response.stage.team3_enemy3_id
        };

        for (int ei = 0; ei < 3; ++ei)
        {
            // チームNo
            int masterId = StringUtil.ToInt(enemyIds[ei * 3]);
            int itemid = enemyMaster[masterId].itemId;

            var charas = new List<CharacterData>();
            var team = new TeamData(ei + 1, charas, itemid, 0);
            enemies.Add(team);

            for (int ci = 0; ci < 3; ++ci)
            {
                string id = enemyIds[ei * 3 + ci];
                var enemy = new CharacterData(StringUtil.ToInt(id), response.enemies[id]);
                enemy.master = enemyMaster[StringUtil.ToInt(id)];
                charas.Add(enemy);
            }
        }
    }
    /// <summary>
    /// 逆走ミッションがあるかどうか
    /// </summary>
    /// <returns>trueなら逆走ミッション有</returns>
    public bool IsCheckPointMission()
    {
        // 逆走ミッションあり
        return (gold.missionKey == SCORE_MISSION_KEY ||
               silver.missionKey == SCORE_MISSION_KEY ||
               copper.missionKey == SCORE_MISSION_KEY);
    }
    }
