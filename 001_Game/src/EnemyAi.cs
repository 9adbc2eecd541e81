/*
 * Drives one computer-controlled racer: the game calls UpdateAi each frame. Each frame it records
 * the race start time, works out the racer's current mass and tries a one-time start dash. While
 * the racer is caught in a trap it only taps its way out; otherwise it considers a skill, a
 * character change, a boost and an item, then picks a lane. Each behaviour has a level copied from
 * master data, where 0 switches it off, and GetAiLevel lowers that level under shadow or fog
 * before it selects a row of enemyAiParamMaster. Lane choice builds a score for each of four lanes
 * from the boss, gimmick, attribute and treasure scorers and steps one lane toward the best one.
 * NaN timers and the checked lists and dictionaries keep state between frames, so each random roll
 * made for a boss shot, gimmick or treasure is reused rather than redrawn.
 */
using System.Collections.Generic;
using System.Linq;
using Race;
using UnityEngine;

/// <summary>
/// コンピュータAIクラス
/// </summary>
public class EnemyAi
{
    /// <summary>
    /// Fetched in Setup and used for dashes, lane changes, items, skill and character changes, and
    /// for the ammo, gimmick and treasure managers.
    /// </summary>
    private RaceController controller;
    private Player player;
    private Character character;
    /// <summary>
    /// Snapshot of every stage lane segment from the race data; LaneChangeAttribute scans all of it
    /// for each lane and mass it checks.
    /// </summary>
    private StageLaneMaster[] laneMaster;
    private MasterData masterData;

    /// <summary>
    /// Lane score weights. A boss shot's 1000 outweighs any gimmick, and a bad gimmick's 320
    /// outweighs a good one's 100, so avoiding comes before collecting; treasure at 1 mostly breaks
    /// ties.
    /// </summary>
    private const int avoidBossAttackPoint = 1000;
    /// <summary>
    /// Also used as the exclusive upper bound of the percent rolls: Random.Range(0, 100) on ints
    /// gives 0 to 99, so "roll &lt; rate" succeeds rate percent of the time.
    /// </summary>
    private const int goodGimmickLaneChangePoint = 100;
    private const int badGimmickLaneChangePoint = 320;
    private const int goodAttributeLaneChangePoint = 20;
    private const int badAttributeLaneChangePoint = 10;
    private const int treasureLaneChangePoint = 1;

    // サポカの動的ではないAIを格納する変数
    public int laneChangeAttr;
    /// <summary>
    /// Behaviour levels: 0 disables a behaviour entirely, and any other value is adjusted by
    /// GetAiLevel before lookup.
    /// </summary>
    public int useSkill;
    public int charaChange;
    public int useBoost;
    public int laneChangeGimmick;
    public int useItem;
    public int avoidBoss;
    public int treasure;
    public int startDash;

    /// <summary>
    /// True only for the racer at index 0, and cleared on the first StartDash attempt, so the dash
    /// is tried at most once per Setup.
    /// </summary>
    private bool isStartDash;

    // 現在の位置を保存する変数
    private int currentMass;

    // 計算用変数
    private float lastLaneChangeTime = float.NaN;
    /// <summary>
    /// NaN means the timer is not armed. Arithmetic and comparisons with NaN are always false, so
    /// an unarmed timer can never satisfy an "elapsed &gt; limit" check.
    /// </summary>
    private float availableSkillTime = float.NaN;
    /// <summary>
    /// int.MinValue marks that no starting mass has been recorded yet for the mass-based character
    /// change.
    /// </summary>
    private int charaChangeMass = int.MinValue;
    private float useBoostWaitTime = float.NaN;
    private float useItemWaitTime = float.NaN;
    private float startTime = float.NaN;
    private float escapeAntLionTimer = float.NaN;
    private float escapeConfineTimer = float.NaN;
    /// <summary>
    /// Each ammo is rolled once when first seen; ammos that pass the roll also go into avoidAmmos
    /// and are scored on later frames.
    /// </summary>
    private List<Ammo> checkedAmmos = new List<Ammo>(); // チェック済み弾道
    private List<Ammo> avoidAmmos = new List<Ammo>(); // 避けるべき弾道
    /// <summary>
    /// Caches the first roll for each gimmick, so the decision to take or avoid it stays fixed on
    /// later frames.
    /// </summary>
    private Dictionary<Gimmick, bool> checkedGimmicks = new Dictionary<Gimmick, bool>(); // チェック済みギミック
    /// <summary>
    /// Values are lane indexes taken from the treasure manager. Contains on these dictionaries
    /// matches the key and lane together, as one key-value pair.
    /// </summary>
    private Dictionary<GameObject, int> checkedTreasures = new Dictionary<GameObject, int>(); // チェック済み宝箱
    private Dictionary<GameObject, int> getTreasures = new Dictionary<GameObject, int>(); // 取得する宝箱

    // サポカ対応用
    public EnemyAi(Character character, EnemyMaster enemy)
    {
        // Copies one level per behaviour from the enemy master. Setup must run last because it
        // reads character.player and character.index.
        this.character = character;
        laneChangeAttr = enemy.aiChangeLane;
        useSkill = enemy.aiSkill;
        charaChange = enemy.aiChangeChara;
        useBoost = enemy.aiDash;
        laneChangeGimmick = enemy.aiGimmick;
        useItem = enemy.aiUseItem;

        // 3期実装
        avoidBoss = enemy.aiAvoidingFromBoss;
        startDash = enemy.aiStartDash;
        treasure = enemy.aiTreasure;
        Setup();
    }

    /// <summary>
    /// Same field mapping as the enemy constructor, but read from partner AI master data.
    /// </summary>
    public EnemyAi (Character character, PartnerAiMaster master)
    {
        this.character = character;
        laneChangeAttr = master.aiChangeLane;
        useSkill = master.aiSkill;
        charaChange = master.aiChangeChara;
        useBoost = master.aiDash;
        laneChangeGimmick = master.aiGimmick;
        useItem = master.aiUseItem;

        // 3期実装
        avoidBoss = master.aiAvoidingFromBoss;
        startDash = master.aiStartDash;
        treasure = master.aiTreasure;
        Setup();
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    private void Setup()
    {
        // Requires the race controller and the character's player to exist already, because both
        // are cached here.
        controller = RaceScene.GetGameController();
        player = character.player;

        // Resets the timers and sentinels and clears the remembered rolls, so a racer whose AI is
        // rebuilt starts with no pending decisions.
        lastLaneChangeTime = float.NaN;
        availableSkillTime = float.NaN;
        charaChangeMass = int.MinValue;
        useBoostWaitTime = float.NaN;
        useItemWaitTime = float.NaN;
        startTime = float.NaN;
        escapeAntLionTimer = float.NaN;
        // The start dash is armed only for the racer whose index is 0.
        isStartDash = character.index == 0; // 先頭のキャラだけスタートダッシュ

        // Lane layout and parameter tables are loaded once here, not on every frame.
        laneMaster = UserData.GetRaceData().stageLaneMaster.Values.ToArray();
        masterData = MasterData.GetInstance();

        checkedGimmicks.Clear();
        checkedAmmos.Clear();
        avoidAmmos.Clear();
        checkedTreasures.Clear();
        getTreasures.Clear();
    }

    /// <summary>
    /// AI処理
    /// </summary>
    public void UpdateAi()
    {
        // Nothing runs before the race starts or after this player or the race has reached the
        // goal, so startTime is first recorded on the first started frame.
        if (!controller.isStarted || player.isGoaled || controller.isGoaled) return;

        // スタート経過時間保持
        if (float.IsNaN(startTime))
            startTime = Time.time;

        // 現在位置計算
        currentMass = GetMassNum(player.transform.localPosition.x);

        // Alias for the controlled character, passed to the per-behaviour handlers.
        var racer = character;

        // スタートダッシュ
        StartDash();

        // Also returns true on the first frame after a trap ends, because the leftover timer is
        // cleared then; that frame skips every other action.
        if (EscapeTrap()) return; // 罠を抜ける処理ができるなら、他の処理は呼ばない

        // スキル処理
        UseSkill(racer);

        // キャラチェンジ処理
        ChangeChara(racer);

        // ブースト処理
        UseBoost(racer);

        // アイテム処理
        UseItem(racer);

        // Skill, character change, boost and item still run while lane changes are blocked; only
        // the lane step is skipped.
        if (player.isLaneChangeNotPossible) return; // レーンチェンジ無効の場合はここまで

        // レーンチェンジ
        ChangeLane();
    }

    /// <summary>
    /// Subtracts the shadow penalty and the fog setting from the base level, then raises any result
    /// of 0 or below to 1. For example, level 3 with shadow 1 and fog 2 gives 0, which becomes 1.
    /// </summary>
    private int GetAiLevel(int level)
    {
        var playerLevel = level;

        // 暗闇状態の場合は一部のAIレベルを下げる
        if (player.IsAliveLaneShadowEffect())
        {
            playerLevel -= player.downShadowAiLevel;
        }

        if (character.IsAbnormalState(WeatherData.Type.FOG))
        {
            playerLevel -= SettingMaster.Get<int>("DECREASE_AI_LEVEL_BY_FOG");
        }

        if (playerLevel <= 0)
            playerLevel = 1;

        return playerLevel;
    }

    /// <summary>
    /// スタート時のスタートダッシュ処理
    /// </summary>
    private void StartDash()
    {
        // 対象キャラではない
        if (startDash == 0) return;
        // Skipped for every racer except index 0, and for index 0 after its single attempt.
        if (!isStartDash) return;

        // 使用条件判定
        // ランダムでダッシュするかどうか決める
        var aiLevel = GetAiLevel(startDash);
        // The flag is lowered before the roll, so a failed roll is not retried on later frames.
        var enemyAiMaster = masterData.enemyAiParamMaster[aiLevel.ToString()];
        // フラグを下げる
        isStartDash = false;

        var rand = Random.Range(0, 100);
        // For example, with StartDashRate 30, rolls 0 to 29 dash and rolls 30 to 99 do not.
        if (rand < enemyAiMaster.StartDashRate )
        {
            // ダッシュ開始
            controller.StartDash(player);
        }
    }

    /// <summary>
    /// スキル処理
    /// </summary>
    public void UseSkill(Character racer)
    {
        // Works in two steps: first it records when the skill becomes usable, then it fires after
        // UseSkillCond seconds and once START_WAIT_USE_SKILL seconds have passed since the start.
        // Only levels 2 to 4, and only before goalX, use skills.
        if (useSkill == 0) return;

        int aiLevel = GetAiLevel(useSkill);
        var WaitUseSkill = SettingMaster.Get<float>("START_WAIT_USE_SKILL");

        // 終盤は使わない
        if (player.transform.localPosition.x < controller.courseManager.goalX && aiLevel >= 2 && aiLevel <= 4)
        {
            EnemyAiParamMaster master = masterData.enemyAiParamMaster[aiLevel.ToString()];

            // Because of the else-if, the earliest firing is the frame after the timer is armed.
            // The later branch does not re-check IsEnabledSkill.
            if (racer.IsEnabledSkill() && float.IsNaN(availableSkillTime))
            {
                availableSkillTime = Time.time;
            }
            else if (!float.IsNaN(availableSkillTime) && Time.time - availableSkillTime >= master.UseSkillCond && Time.time - startTime > WaitUseSkill)
            {
                // The timer is cleared only when the skill actually fires; a refused use is
                // retried on every following frame.
                if (player.UseSkill(false))
                {
                    availableSkillTime = float.NaN;
                }
            }
        }
    }

    /// <summary>
    /// キャラチェンジ
    /// </summary>
    private void ChangeChara(Character racer)
    {
        // Level 2 or 3 changes by distance travelled, level 4 changes when its stamina share falls
        // below a threshold, and every level also takes the forced change at low stamina. Each
        // change picks the other racer with the highest stamina/staminaMax and breaks ties at
        // random with a GUID sort. First() throws if racerList holds no other racer.
        if (charaChange == 0) return;

        int aiLevel = GetAiLevel(charaChange);
        EnemyAiParamMaster paramMaster = masterData.enemyAiParamMaster[aiLevel.ToString()];

        // チェンジできない状態
        if (racer.player.isCharaChangeNotPossible || !racer.IsEnabledChange()) return;

        // 2-3 = 重い闇,中程度の闇
        if( aiLevel == 2 || aiLevel == 3 )
        {
            if (charaChangeMass == int.MinValue)
            {
                // The first eligible call only records the starting mass; the change comes once
                // more than CharaChangeBeforeCond masses have been passed since that mass.
                charaChangeMass = currentMass;
            }
            else if (currentMass - charaChangeMass > paramMaster.CharaChangeBeforeCond)
            {
                // スタミナチェンジ判定が経過マス数分過ぎたら判定（前半から中盤）
                Character changeChara = player.racerList.Where(r => r.index != racer.index).OrderByDescending(r => r.stamina / r.info.staminaMax).ThenBy(i => System.Guid.NewGuid()).First();

                controller.ChangeCharacterAuto(changeChara);
                // Re-arms the sentinel, so the next distance-based change counts from a freshly
                // recorded mass.
                charaChangeMass = int.MinValue;
            }
        }
        else if (aiLevel == 4 && racer.stamina / racer.info.staminaMax < paramMaster.CharaChangeBeforeCond / 100f && racer.IsEnabledChange()) // 3-1 = ライトな闇
        {
            // スタミナチェンジ判定がパーセント値以下だったらチェンジ（中盤）
            IEnumerable<Character> changeCharaList = player.racerList
                .Where(r => r.index != racer.index && (paramMaster.CharaChangeAfterCond / 100f) <= r.stamina / r.info.staminaMax);

            // For example, with BeforeCond 30 and AfterCond 50, a racer at 0.25 stamina with
            // teammates at 0.6 and 0.4 switches to the one at 0.6; if no teammate reached 0.5,
            // nothing happens.
            if(changeCharaList.Count() > 0)
            {
                Character changeChara = changeCharaList.OrderByDescending(r => r.stamina / r.info.staminaMax).ThenBy(i => System.Guid.NewGuid()).First();
                controller.ChangeCharacterAuto(changeChara);
            }
        }

        // This check runs after the level-specific branches for every level, and still tests the
        // racer passed in, even if a change was just requested in this same call.
        if (racer.stamina / racer.info.staminaMax <= (paramMaster.CharaChangeForcedCond / 100f) && racer.IsEnabledChange())
        {
            // スタミナチェンジ判定がパーセント値以下だったらチェンジ（終盤）
            Character changeChara = player.racerList
              .Where(r => r.index != racer.index).OrderByDescending(r => r.stamina / r.info.staminaMax).ThenBy(i => System.Guid.NewGuid()).First();
            controller.ChangeCharacterAuto(changeChara);
            charaChangeMass = int.MinValue;
        }
    }

    /// <summary>
    /// ブースト処理
    /// </summary>
    private void UseBoost(Character racer)
    {
        // At level 2 or 3 it waits BoostCond seconds after the gauge fills, then dashes if the
        // gauge is still full and the racer is not spinning. At level 4 BoostCond is instead a
        // stamina percentage.
        if (useBoost == 0) return;
        if (racer.IsAbnormalState(WeatherData.Type.SANDSTORM)) return;								// 砂嵐でAI_DASH確率が0
        if (racer.player.noBoostSignTime > 0f) return; // ブースト倍率ダウン状態の場合はなにもしない

        int aiLevel = GetAiLevel(useBoost);
        EnemyAiParamMaster master = masterData.enemyAiParamMaster[aiLevel.ToString()];

        // 2-3 = 重い闇,中程度の闇
        if (aiLevel == 2 || aiLevel == 3)
        {
            // The gauge counts as full when maxPower is at most dashPower. The timer is armed only
            // from NaN, and stays armed if the gauge drops again.
            if (player.maxPower <= player.dashPower && float.IsNaN(useBoostWaitTime))
            {
                useBoostWaitTime = Time.time;
            }
            else if (!float.IsNaN(useBoostWaitTime) && Time.time - useBoostWaitTime > master.BoostCond && !player.isSpin && player.maxPower <= player.dashPower)
            {
                controller.Dash(player);
                // Disarms the timer, so the next dash needs another full gauge followed by another
                // wait.
                useBoostWaitTime = float.NaN;
            }
        }
        else if (aiLevel == 4 && (racer.stamina / racer.info.staminaMax) >= (master.BoostCond / 100f) && !player.isSpin && player.maxPower <= player.dashPower) // 3-1 = ライトな闇
        {
            // For example, with BoostCond 60, a full gauge dashes at once whenever stamina is at
            // least 60% of its maximum.
            controller.Dash(player);
        }
    }

    /// <summary>
    /// アイテム処理
    /// </summary>
    private void UseItem(Character racer)
    {
        // Levels 2 to 4 arm a timer once an item is held, then use the item after UseItemCond
        // seconds, provided UseItemStartCond seconds have also passed since the race start.
        if (useItem == 0) return;

        int aiLevel = GetAiLevel(useItem);

        if (aiLevel >= 2 && aiLevel <= 4)
        {
            EnemyAiParamMaster master = masterData.enemyAiParamMaster[aiLevel.ToString()];

            // While the timer is NaN, the else-branch subtraction also yields NaN, so the use
            // check cannot pass until the timer is armed.
            if (float.IsNaN(useItemWaitTime) && player.itemCount > 0)
            {
                useItemWaitTime = Time.time;
            }
            else if (Time.time - useItemWaitTime > master.UseItemCond &&
                     Time.time - startTime > master.UseItemStartCond && player.itemCount > 0)
            {
                controller.UseItemAuto(player);
                useItemWaitTime = float.NaN;
            }
        }
    }

    /// <summary>
    /// コンピュータのアイテム獲得時の処理
    /// </summary>
    public void AddItemEnemy(Player player, int getItemId)
    {
        // A racer holds at most one item, and a new pickup is dropped while one is held. This
        // changes the player passed in, not the field.
        if (player.itemCount > 0) return; // 既にアイテムを持っている場合はなにもしない
        player.itemId = getItemId;
        player.itemCount = 1;
    }

    /// <summary>
    /// レーンチェンジ処理
    /// </summary>
    private void ChangeLane()
    {
        // ※ 1期サーバ実装では、cpu_change_lane_gimmick:障害物レーンチェンジ, cpu_change_lane_attribute:属性取得レーンチェンジ
        // のみ実装されていた
        if (avoidBoss == 0 && laneChangeGimmick == 0 && laneChangeAttr == 0 && treasure == 0) return;

        // Index i scores lane i; the four scorers below add to or subtract from these entries.
        var lanePointList = new List<float>() { 0, 0, 0, 0 };

        // 現在のいるレーンが加算的に有利になる
        for (var i = 0; i < 4; i++)
        {
            // Subtracts 0.1 per lane of distance from the current lane. For example, from lane 1
            // the scores start as [-0.1, 0, -0.1, -0.2], so with no other input the racer stays
            // put.
            lanePointList[i] -= Mathf.Abs(character.player.lane - i) * 0.1f;
        }

        // Each scorer returns early when its level is 0, leaving the list unchanged.
        AvoidBossAttack(character, lanePointList); // BOSSの攻撃をよける
        LaneChangeGimmick(character, lanePointList);
        LaneChangeAttribute(character, lanePointList);
        GetTreasure(character, lanePointList); // 宝箱取得

        // もっともポイントの高いレーンへ切り替え実施
        int maxpointlane = 0;
        // A strict greater-than keeps the lowest index among equal scores, though the distance
        // penalty usually separates the lanes.
        var lanepoint = float.MinValue;
        for (var i = 0; i < lanePointList.Count; i++)
        {
            if (lanepoint < lanePointList[i])
            {
                lanepoint = lanePointList[i];
                maxpointlane = i;
            }
        }

        // Moves at most one lane per call, toward the best lane, and re-scores on the next frame.
        // The argument is -1 when the target index is higher and 1 when it is lower; for example,
        // lane 0 with target 2 sends -1.
        if (character.player.lane < maxpointlane)
        {
            controller.ChangeLaneAuto(player, -1);
        }
        else if (maxpointlane < character.player.lane)
        {
            controller.ChangeLaneAuto(player, 1);
        }
    }

    /// <summary>
    /// ボスの攻撃をよける
    /// </summary>
    private void AvoidBossAttack(Character racer, List<float> lanePointList)
    {
        // On a boss shot's first frame it only rolls AvoidBossRate percent; on later frames each
        // chosen shot penalises its lane. Neither list is pruned until Setup.
        if (avoidBoss == 0) return;
        int aiLevel = GetAiLevel(avoidBoss);
        EnemyAiParamMaster paramMaster = masterData.enemyAiParamMaster[aiLevel.ToString()];
        var ammoList = controller.ammoManager.GetBossAmmoList(); // 出ているボス弾道取得
        foreach (var ammo in ammoList)
        {
            if (!checkedAmmos.Contains(ammo))
            {
                var randFetch = Random.Range(0, goodGimmickLaneChangePoint);
                if ( randFetch < paramMaster.AvoidBossRate )
                {
                    avoidAmmos.Add(ammo);
                }
                // Recorded whatever the roll, so each shot is rolled only once.
                checkedAmmos.Add(ammo);
            }
            else if (avoidAmmos.Contains(ammo))
            {
                // The shot's lane is penalised while it is at most AvoidBossRange masses ahead and
                // no more than one mass behind.
                var ammoMass = GetMassNum(ammo.transform.localPosition.x);
                // The penalty is 1000 minus 0.01 times the distance, so nearer shots weigh
                // slightly more. For example, 5 masses ahead gives -999.95, and 1 mass behind
                // gives -1000.01.
                var currentMass = this.currentMass;

                // ボスの弾道とプレイヤーの判定
                if (ammoMass - currentMass <= paramMaster.AvoidBossRange
                    && ammoMass + 1 >= currentMass)
                {
                    //プレイヤーがボスの弾とレーンが同じだったらポイントを減らす
                    lanePointList[ammo.lane] -= avoidBossAttackPoint - (0.01f * (ammoMass - currentMass));
                }
            }
        }
    }

    /// <summary>
    /// 現在位置取得
    /// </summary>
    private int GetMassNum(float localX)
    {
        // Every mass conversion in this class goes through this wrapper.
        return RaceUtil.GetMassNum(localX);
    }

    /// <summary>
    /// ギミック避け・有効ギミックへのレーンチェンジを処理
    /// </summary>
    ///<returns>戻り値 true:gimmickの存在あり false:gimmickの存在なし</returns>
    private bool LaneChangeGimmick(Character racer, List<float> lanePointList)
    {
        // Returns whether any live gimmick lies in range; ChangeLane ignores this value. Only
        // gimmicks at masses currentMass through currentMass + GimmickRange are scored.
        if (laneChangeGimmick == 0) return false;

        // 存在チェックフラグ
        bool isGimmick = false;

        // gimmickポイント初期化(通過するコースのreservation取得状態チェック用初期値)
        List<float> lanegimmickpoint = new List<float>() { 0, 0, 0, 0 };

        // 獲得に使ったレーン
        var getLaneGood = new[] { false, false, false, false };
        // These per-lane flags stop a lane from being scored for more than one good and one bad
        // gimmick. A lane with both flags set skips any further gimmicks.
        var getLaneBad = new[] { false, false, false, false };

        // One roll per frame decides a gimmick's fate against GimmickGet, but the cached result
        // wins once the gimmick is in checkedGimmicks.
        var aiLevelnum = GetAiLevel(laneChangeGimmick);
        // ギミック回避のAI判定に回数チェック用変数を追加する
        EnemyAiParamMaster paramMaster = masterData.enemyAiParamMaster[aiLevelnum.ToString()];

        // 現在いるレーン値の判定入る
        List<Gimmick> gimmicks = controller.gimmickManager.gimmickList; // ギミックマネージャから残っているギミック全てを取得
        var currentMass = this.currentMass;

        // ギミック取得フェーズ
        for (int i = 0; i < gimmicks.Count; i++)
        {
            // A taken good gimmick scores 100 minus 0.01 times its mass; a noticed bad gimmick
            // scores minus (320 minus 0.01 times its mass). For example, at mass 40 these are 99.6
            // and -319.6.
            Gimmick gimmick = gimmicks[i];
            // The 0.01 term uses the gimmick's absolute mass, not its distance from the racer.
            int mass = GetMassNum(gimmick.x); // gimmickの位置取得

            // 残存ギミックを処理
            if (gimmick.alive && mass >= currentMass && mass <= currentMass + paramMaster.GimmickRange) // ギミック範囲内判定
            {
                // ギミック存在フラグをたてる
                isGimmick = true;

                // 判定用レーン取得
                var laneBefore = gimmick.lane;

                // 追加判定事前チェック(特定レーンに良し悪し両方ギミックがあったら先の良し悪しが優先判定にする、後の良し悪しが優先拾得になる)
                if (getLaneGood[laneBefore] == true && getLaneBad[laneBefore] == true) continue;

                // point加算用変数の初期値
                var gimmickPoint = 0f;

                // 判定の乱数取得
                var rand = Random.Range(0, goodGimmickLaneChangePoint);

                // Goodギミックの拾得判定入る(拾得に使ったレーンは以降拾わない)
                if (getLaneGood[laneBefore] == false && gimmick.desirable == Gimmick.Desirable.GOOD)
                {
                    // 判定に使うテンポラリ変数
                    var getJudge = rand < paramMaster.GimmickGet; // 確率によってギミックを拾うかどうか判定する

                    // クラス保存判定とクラス保存結果でgetJudgeの値を上書きする
                    if (checkedGimmicks.ContainsKey(gimmick)) getJudge = checkedGimmicks[gimmick];

                    // 判定が真だったら取得する
                    if (getJudge)
                    {
                        // pointを増やす
                        gimmickPoint += goodGimmickLaneChangePoint - (0.01f * mass);

                        // 取得判定したレーンチェックをつける
                        getLaneGood[laneBefore] = true;

                        // 判定クラスにキーがなかったら判定とテンポラリを両方保持する
                        if (!checkedGimmicks.ContainsKey(gimmick)) checkedGimmicks.Add(gimmick, true);
                    }
                    else if (!checkedGimmicks.ContainsKey(gimmick))
                    {
                        // 判定クラスにキーがなくて判定が偽だったら判定のみを保持する
                        checkedGimmicks.Add(gimmick, false);
                    }
                }

                // Badギミックの拾得判定入る(拾得に使ったレーンは以降拾わない)
                if (getLaneBad[laneBefore] == false && gimmick.desirable == Gimmick.Desirable.BAD)
                {
                    // 判定に使うテンポラリ変数
                    var getJudge = rand < paramMaster.GimmickGet; // 確率によってギミックを拾うかどうか判定する

                    // クラス保存判定とクラス保存結果でgetJudgeの値を上書きする
                    if (checkedGimmicks.ContainsKey(gimmick)) getJudge = checkedGimmicks[gimmick];

                    // 判定が真だったら取得する
                    if (getJudge)
                    {
                        // pointを減らす
                        gimmickPoint -= badGimmickLaneChangePoint - (0.01f * mass);

                        // 取得判定したレーンチェックをつける
                        getLaneBad[laneBefore] = true;

                        // 判定クラスにキーがなかったら判定とテンポラリを両方保持する
                        if (!checkedGimmicks.ContainsKey(gimmick)) checkedGimmicks.Add(gimmick, true);
                    }
                    else if (!checkedGimmicks.ContainsKey(gimmick))
                    {
                        // 判定クラスにキーがなくて判定が偽だったら判定のみを保持する
                        checkedGimmicks.Add(gimmick, false);
                    }
                }

                // 通過予定レーンにギミック分のpointを設定
                lanegimmickpoint[laneBefore] = gimmickPoint;
            }
        }

        // 最終的なギミックポイントを確定
        for (int i = 0; i < lanePointList.Count; i++)
        {
            // Each lane's gimmick score is assigned, not summed, per gimmick, so a lane gets the
            // value of the last gimmick processed in it, which can be 0 for a gimmick that was not
            // chosen.
            lanePointList[i] += lanegimmickpoint[i];
        }

        // ギミック存在フラグを戻す
        return isGimmick;
    }

    /// <summary>
    /// 属性考慮レーンチェンジ
    /// </summary>
    private void LaneChangeAttribute(Character racer, List<float> lanePointList)
    {
        // Level 1 wanders: every laneChangeCond seconds it gives +20 to a neighbouring lane.
        // Levels 2 to 4 instead read lane attributes over the next laneChangeCond masses, so the
        // same parameter means seconds at one level and masses at the others.
        if (laneChangeAttr == 0) return;
        int aiLevel = GetAiLevel(laneChangeAttr);
        EnemyAiParamMaster paramMaster = masterData.enemyAiParamMaster[aiLevel.ToString()];

        // 1
        if (aiLevel == 1)
        {
            // The first call only arms the timer, so the first wander happens one interval after
            // the first call.
            if (float.IsNaN(lastLaneChangeTime))
                lastLaneChangeTime = Time.time;

            if (Time.time - lastLaneChangeTime > paramMaster.laneChangeCond)
            {
                lastLaneChangeTime = Time.time;

                // From an edge lane the bonus always goes inward; from a middle lane it goes up or
                // down on a 50% roll.
                if (racer.player.lane == 0)
                {
                    // フィールド端にいたら外側のレーンに解放判定を入れ込む
                    lanePointList[racer.player.lane + 1] += goodAttributeLaneChangePoint;
                }
                else if (racer.player.lane == 3)
                {
                    lanePointList[racer.player.lane - 1] += goodAttributeLaneChangePoint;
                }
                else if (Random.Range(0, goodGimmickLaneChangePoint) < 50)
                {
                    // フィールド端にない場合はランダムに移動する
                    lanePointList[racer.player.lane + 1] += goodAttributeLaneChangePoint;
                }
                else
                {
                    lanePointList[racer.player.lane - 1] += goodAttributeLaneChangePoint;
                }
            }
        }
        else if (aiLevel >= 2 && aiLevel <= 4)
        {
            int currentMass = this.currentMass;

            // 判定用フ汎用ラグ
            bool getChange; // 有利フラグ
            // Pre-setting a flag disables that side: level 2 only rewards matching lanes, level 3
            // only penalises non-matching ones, and level 4 does both.
            bool avoidChange; // 不利フラグ

            // 各レーンweightをみる
            for (var i = 0; i < 4; i++)
            {
                // Reset for each lane, so the flags and the score do not carry over from one lane
                // to the next.
                float lanePoint = 0f;
                getChange = false;
                avoidChange = false;

                // laneChange情報初期化
                if (aiLevel == 2) avoidChange = true;
                if (aiLevel == 3) getChange = true;

                // 増減条件に満たないレーンの時
                for (var j = currentMass; j < currentMass + paramMaster.laneChangeCond; j++)
                {
                    // laneNum is 1-based, so lane i matches segments whose laneNum is i + 1. A
                    // segment covers mass j when startPosition <= j <= endPosition.
                    for (var k = 0; k < laneMaster.Length; k++)
                    {
                        StageLaneMaster l = laneMaster[k];

                        // 対象のレーン
                        if (l.laneNum != i + 1) continue;

                        // 該当位置のマス
                        if (l.startPosition > j || l.endPosition < j) continue;

                        int laneId = player.IsMyControl() ? l.laneId + 1 : l.laneId;
                        // プレイヤーのレーンの場合は+1する（プレイヤーだけレーンidがずれている）
                        var judge = laneId == character.info.master.attribute;

                        // Applied only at the nearest matching mass. For example, a match at mass
                        // 12 adds 20 - 0.12 = 19.88.
                        if (!getChange && judge)
                        {
                            // 有利レーンの中で近いのを採用
                            lanePoint += goodAttributeLaneChangePoint - (0.01f * j);
                            getChange = true;
                        }

                        // The penalty is minus (10 minus 0.01 times the mass), applied only at the
                        // first non-matching segment found.
                        if (!avoidChange && !judge)
                        {
                            // 不利なら他をみる
                            lanePoint -= badAttributeLaneChangePoint - (0.01f * j);
                            avoidChange = true;
                        }

                        // Ends the segment scan for this mass. Once both flags are set, the
                        // remaining masses add nothing, so each lane gets at most one bonus and
                        // one penalty.
                        if (getChange && avoidChange) break;
                    }
                }

                // 評価に加算
                lanePointList[i] +=  lanePoint;
            }
        }
    }

    /// <summary>
    /// 宝箱取得
    /// </summary>
    private void GetTreasure(Character racer, List<float> lanePointList)
    {
        if (treasure == 0) return;

        // Maps each active treasure object to its lane index; that index selects the lane score
        // entry below.
        var activeTreasureList = controller.treasureManager.GetActiveTreasureList();					// 宝箱マネージャから出現している宝箱のリストを取得

        int aiLevel = GetAiLevel(treasure);
        EnemyAiParamMaster paramMaster = masterData.enemyAiParamMaster[aiLevel.ToString()];

        // 出現している宝箱リストの中身を1個ずつ取り出す
        foreach (KeyValuePair<GameObject, int> activeTreasure in activeTreasureList)
        {
            // 宝箱リストに存在するかチェック - 初判定いたらCPU対応で取るかどうか決める
            if (!checkedTreasures.Contains(activeTreasure))
            {
                // A treasure is rolled once against TreasureRate on its first frame and recorded
                // either way; only winners go into getTreasures.
                var randFetch = Random.Range(0, goodGimmickLaneChangePoint);	// 確率判定

                if (randFetch < paramMaster.TreasureRate )						// 拾う直接判定ではなくなったので、AI_TREASURE判定で足切りして性格を演出する
                {
                    getTreasures.Add(activeTreasure.Key, activeTreasure.Value); //テンポラリに登録
                }
                checkedTreasures.Add(activeTreasure.Key, activeTreasure.Value);
            }																	// 宝箱リストに存在したらテンポラリを見て自分が取るかを判定する
            else if (getTreasures.Contains(activeTreasure))						// テンポラリに存在かつ宝箱リストに存在したら判定に入る
            {
                // The range limit reuses AvoidBossRange, and a treasure behind the racer is
                // ignored.
                var activeTreasureMass = GetMassNum(activeTreasure.Key.transform.localPosition.x);
                // The bonus is 1 minus 0.01 times the distance. For example, 3 masses ahead adds
                // 0.97, which beats the 0.1-per-lane distance penalty but loses to any attribute
                // or gimmick score.
                var currentMass = this.currentMass;

                // 宝箱位置とプレイヤー位置の判定
                if (activeTreasureMass - currentMass <= paramMaster.AvoidBossRange && activeTreasureMass >= currentMass)	// 宝箱が生きているマス数をすぎているかの判定
                {
                    // プレイヤーの宝箱がけいぞくしていればその存在レーンに低い確率でレーンチェンジ候補ポイントを加算する
                    lanePointList[activeTreasure.Value] += treasureLaneChangePoint - (0.01f * (activeTreasureMass - currentMass));	// 宝箱までのマス数に応じて他要素とポイント被りを回避している
                }
            }
        }
    }

    /// <summary>
    /// 蟻地獄・拘束からの脱出
    /// </summary>
    private bool EscapeTrap()
    {
        // An ant lion takes priority over confinement. Returning true stops UpdateAi for the
        // frame, even when laneChangeGimmick is 0 and no taps are made.
        if (player.isEnterAntLion)
        {
            EscapeAntLion(player);
            return true;
        }

        // A leftover timer means the trap has just ended; clearing it here uses up that frame.
        if (!float.IsNaN(escapeAntLionTimer))
        {
            escapeAntLionTimer = float.NaN;
            return true;
        }

        if (player.isEnterConfine)
        {
            EscapeConfine(player);
            return true;
        }

        if (!float.IsNaN(escapeConfineTimer))
        {
            escapeConfineTimer = float.NaN;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Taps the ant lion once every GimmickTapInterval seconds, starting one full interval after
    /// the timer is armed; it never taps when laneChangeGimmick is 0.
    /// </summary>
    private void EscapeAntLion(Player player)
    {
        if (laneChangeGimmick == 0) return;
        int aiLevel = GetAiLevel(laneChangeGimmick);

        if (float.IsNaN(escapeAntLionTimer))
        {
            escapeAntLionTimer = Time.time;
        }

        EnemyAiParamMaster master = masterData.enemyAiParamMaster[aiLevel.ToString()];
        // The comparison is strict, so an interval of 0 still needs time to advance between taps.
        if (Time.time - escapeAntLionTimer > master.GimmickTapInterval)
        {
            escapeAntLionTimer = Time.time;
            player.OnClickAntLion();
        }
    }

    /// <summary>
    /// Same tapping schedule as EscapeAntLion, but with its own timer and calling OnClickConfine.
    /// </summary>
    private void EscapeConfine(Player player)
    {
        if (laneChangeGimmick == 0) return;
        int aiLevel = GetAiLevel(laneChangeGimmick);

        if (float.IsNaN(escapeConfineTimer))
        {
            escapeConfineTimer = Time.time;
        }

        EnemyAiParamMaster master = masterData.enemyAiParamMaster[aiLevel.ToString()];
        // Restarting from the current time spaces the taps at least one interval apart, even when
        // frames are long.
        if (Time.time - escapeConfineTimer > master.GimmickTapInterval)
        {
            escapeConfineTimer = Time.time;
            player.OnClickConfine();
        }
    }
}
