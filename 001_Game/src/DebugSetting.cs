/*
 * Drives an in-race debug menu. When the panel is enabled it finds the loaded Race scene, caches
 * its controller's players and fills its sections from live values: system timings, CPU strength,
 * ability scales, blocker, stage gimmicks, skill swaps and arena counters. Most handlers write
 * straight into the race controller, the racers' CharacterData or the SaveData singleton, then
 * redraw their section from that state, so the UI shows what was actually stored. Blocker and
 * skill choices are held only in dropdowns and are committed when the panel is disabled.
 * Collapsible sections toggle their container and scroll their header into view one frame later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Expects a scene named Race to be loaded whose base scene is a RaceScene. players[0] is handled
/// as the own team in the ability and recovery handlers, and later entries as opponents.
/// </summary>
public class DebugSetting : MonoBehaviour {
    /// <summary>
    /// Scroll content whose anchoredPosition AdjustScrollPosition moves; the rect height of its
    /// parent is taken as the visible viewport height.
    /// </summary>
    [SerializeField]
    private RectTransform content;

    /// <summary>
    /// Resolved again on each OnEnable, so handlers work on the race that is loaded at the time the
    /// panel opens.
    /// </summary>
    private RaceScene gameScene;
    /// <summary>
    /// List returned by the race controller and cached at enable time; the ability arrays are sized
    /// for this list holding the own team plus three opponents.
    /// </summary>
    private List<Player> players;


    //---------------------------------------------
    #region システム

    [Header("-------- システム ---------")]
    [SerializeField]
    private RectTransform systemButton;
    [SerializeField]
    private GameObject systemContainer;
    // 制限時間
    [SerializeField]
    private Text[] systemStrengthText;   // 0:あり, 1:なし
    // Aスパ時ステータス倍率
    [SerializeField]
    private InputField[] systemInputs;
    /// <summary>
    /// Shown only while the time limit is on; UpdateSystemText toggles it from the controller's
    /// flag.
    /// </summary>
    [SerializeField]
    private GameObject systemTimeLimit;
    #endregion


    //---------------------------------------------
    #region スタミナ

    [Header("-------- スタミナ ---------")]
    [SerializeField]
    private RectTransform staminaButton;
    [SerializeField]
    private GameObject staminaContainer;
    // 処理結果
    [SerializeField]
    private Text staminaResultText;

    /// <summary>
    /// Indexed by the messageIndex given to SetRecoveryStaminaResult: 0 own active racer, 1 own
    /// whole unit, 2 CPU active racers, 3 CPU whole units, matching the four stamina handlers.
    /// </summary>
    private static readonly string[] staminaResultMessage =
    {
        "操作中の自分キャラのスタミナを回復",
        "自分の全ユニットキャラのスタミナを回復",
        "走行中の敵キャラのスタミナを回復",
        "敵の全ユニットキャラのスタミナを回復"
    };
    #endregion


    //---------------------------------------------
    #region スキル回復

    [Header("-------- スキル回復 ---------")]
    [SerializeField]
    private RectTransform skillButton;
    [SerializeField]
    private GameObject skillContainer;
    // 処理結果
    [SerializeField]
    private Text skillResultText;

    /// <summary>
    /// Same four-slot layout as the stamina messages, indexed by SetRecoverySkillResult.
    /// </summary>
    private static readonly string[] skillResultMessage =
    {
        "操作中の自分キャラのスキルを回復",
        "自分の全ユニットキャラのスキルを回復",
        "走行中の敵キャラのスキルを回復",
        "敵の全ユニットキャラのスキルを回復"
    };
    #endregion


    //---------------------------------------------
    #region CPU

    [Header("-------- CPU ---------")]
    [SerializeField]
    private RectTransform cpuButton;
    [SerializeField]
    private GameObject cpuContainer;
    // 対戦相手CPUの強さ
    [SerializeField]
    private Text[] cpuStrengthText = new Text[3 * 4];   // 1キャラ4パターン x 3キャラ
    #endregion


    //---------------------------------------------
    #region 能力値

    [Header("-------- 能力値 ---------")]
    [SerializeField]
    private RectTransform abilityButton;
    [SerializeField]
    private GameObject abilityContainer;
    // プレイヤー値
    [SerializeField]
    private InputField[] playerAbilityInputs = new InputField[3 * 3 + 1];   // 3パターン x 3キャラ + 全キャラ
    /// <summary>
    /// Three labels per own racer starting at racer index * 3: dash, max speed, max stamina,
    /// written by SetAbilityTexts.
    /// </summary>
    [SerializeField]
    private Text[] playerAbilityTexts = new Text[3 * 3];
    // 対戦相手値
    [SerializeField]
    private InputField[] abilityInputs = new InputField[4 * 3];     // 4パターン x 3戦
    /// <summary>
    /// Only three labels per opponent, so this array uses a stride of 3 while abilityInputs uses a
    /// stride of 4.
    /// </summary>
    [SerializeField]
    private Text[] abilityTexts = new Text[3 * 3];      // 3パターン x 3戦
    #endregion

    //---------------------------------------------
    #region キャラスキル

    [Header("-------- キャラスキル ---------")]
    [SerializeField]
    private RectTransform skillChangeButton;
    [SerializeField]
    private GameObject skillChangeContainer;
    // 前
    [SerializeField]
    private Dropdown chara1SkillDropdown;
    // 中
    [SerializeField]
    private Dropdown chara2SkillDropdown;
    // 後
    [SerializeField]
    private Dropdown chara3SkillDropdown;

    /// <summary>
    /// Skill ids in the same order as the dropdown options, so a dropdown value maps back to an id
    /// and IndexOf maps an id to a dropdown value.
    /// </summary>
    private List<string> skillIds = new List<string>();
    #endregion


    //---------------------------------------------
    #region おじゃまキャラ

    [Header("-------- おじゃまキャラ ---------")]
    [SerializeField]
    private RectTransform blockerButton;
    [SerializeField]
    private GameObject blockerContainer;
    // 有効・無効
    [SerializeField]
    private Text[] blockerEnableText;  // 0:有効, 1:無効
    // 種類
    [SerializeField]
    private Dropdown blockerDropdown;
    /// <summary>
    /// Option order matters: InitBlocker and SetBlockerSetting treat dropdown value v as blocker
    /// type v + 1.
    /// </summary>
    [NonSerialized]
    public static readonly string[] blockerNames = new string[]
    {
        "1:ウサタウロス", "2:リヴァイアウサン", "3:ゴービット",
        "4:ラビックス", "5:ラビンリル", "6:ウサリスク"
    };
    // 出現トラック
    [NonSerialized]
    public static readonly string[] blockerPositionNames = new string[]
    {
        "1:スタート", "2:区切り1",
        "3:区切り2", "4:区切り3", "5:ゴール"
    };

    // 出現トラック（開始）
    [SerializeField]
    private Dropdown blockerStartDropdown;
    // 出現トラック（終了）
    [SerializeField]
    private Dropdown blockerEndDropdown;

    /// <summary>
    /// Boss start track captured by the first InitBlocker that finds a blocker; -1 means not yet
    /// captured. It is never overwritten afterwards, so SetBlockerDefault restores this first value
    /// even if the race data changes later.
    /// </summary>
    private int defaultStart = -1;
    /// <summary>
    /// End-track counterpart of defaultStart, captured and kept the same way.
    /// </summary>
    private int defaultEnd = -1;

    /// <summary>
    /// Local copy of the controller's blocker flag, read in InitBlocker, set to true by
    /// SetBlockerDefault and pushed back only by SetBlockerSetting when the panel is disabled.
    /// </summary>
    private bool enabledBlocker;
    /// <summary>
    /// Current blocker from the controller. When it is null, InitBlocker, SetBlockerDefault and
    /// SetBlockerSetting return early, so the dropdowns keep whatever they last held.
    /// </summary>
    private BossMaster master;
    #endregion


    //---------------------------------------------
    #region ステージギミック

    [Header("-------- ステージギミック ---------")]
    [SerializeField]
    private RectTransform gimmickButton;
    [SerializeField]
    private GameObject gimmickContainer;
    // ゴール距離
    [SerializeField]
    private InputField goalInput;
    // マスターコース
    [SerializeField]
    private Text[] masterCourseTexts = new Text[2];  // 0:有効, 1:無効
    // ランダムコース
    [SerializeField]
    private Text[] randomCourseTexts = new Text[2];  // 0:有効, 1:無効
    // 相性レーン
    [SerializeField]
    private Text[] attributeLaneTexts = new Text[2];  // 0:有効, 1:無効
    // デバッグ専用ギミック
    [SerializeField]
    private Text[] debugGimmickTexts = new Text[2];   // 0:有効, 1:無効
    // デバッグ専用ギミック（種類）
    [SerializeField]
    private Dropdown gimmickDropdown;
    /// <summary>
    /// The dictionary is sorted by id, so enumerating Values in InitGimmick and Keys in GIMMICK_IDS
    /// gives the same order. The ids do not have to be contiguous.
    /// </summary>
    [NonSerialized]
    public static readonly SortedDictionary<int, string> GIMMICK_TABLE = new SortedDictionary<int, string>()
    {
        { 1, "スピードアップボード" },
        { 2, "スタミナ回復ボード" },
        { 3, "石ころ" },
        { 4, "切り株" },
        { 5, "鉄の壁" },
        { 6, "ひよこボックス" },
        { 12, "ジャンプ台" },
        { 13, "アリ地獄" }
    };
    /// <summary>
    /// Maps a dropdown position to a gimmick id. For example, position 6 gives id 12, because no
    /// ids from 7 to 11 are listed.
    /// </summary>
    private static readonly List<int> GIMMICK_IDS = new List<int>(GIMMICK_TABLE.Keys);
    // デバッグ専用ギミック（距離）
    [SerializeField]
    private InputField[] gimmickInputs = new InputField[2];    // 0:距離, 1:トラック番号
    // デバッグ専用ギミック（コース距離）
    [SerializeField]
    private Text[] gimmickTexts = new Text[3];
    // デバッグ専用ギミック
    [SerializeField]
    private GameObject debugGimmickTitle;
    /// <summary>
    /// Row cloned under the template's own parent by CreateDebugGimmick, once for each debug
    /// gimmick.
    /// </summary>
    [SerializeField]
    private GameObject debugGimmickTemplate;
    /// <summary>
    /// Shown only while SaveData holds at least one debug gimmick, through SetVisibleDebugGimmick.
    /// </summary>
    [SerializeField]
    private GameObject debugAllGimmickContainer;
    /// <summary>
    /// Clones created by this menu. InitGimmick destroys and clears them before rebuilding from
    /// SaveData, so reopening the panel does not duplicate rows.
    /// </summary>
    private List<GameObject> debugGimmicks = new List<GameObject>();
    #endregion


    //---------------------------------------------
    #region チートポイント

    [SerializeField]
    private GameObject cheatPointRoot;
    /// <summary>
    /// Filled by index from the race stat's multiCheat values, and only for arena races.
    /// </summary>
    [SerializeField]
    private Text[] cheatPointTexts = new Text[4];
    #endregion

    //---------------------------------------------------

    void Start() {
    }

    /// <summary>
    /// Rebuilds the menu each time the panel is shown, so values changed in the race since the last
    /// visit are read again.
    /// </summary>
    private void OnEnable() {
        InitContents();
    }

    /// <summary>
    /// Commits the pending blocker and skill dropdown choices. Both setters are private and run
    /// only here, so closing the panel is when these choices reach the race and team data.
    /// </summary>
    private void OnDisable() {
        SetBlockerSetting();
        SetSkillChangeSetting();
    }

    void Update() {
    }

    private void InitContents() {
        // Looks the race up by scene name and casts its base scene to RaceScene. The handlers
        // below all go through gameScene, so this lookup must succeed first.
        Scene scene = SceneManager.GetSceneByName("Race");
        gameScene = (RaceScene) SceneController.GetBaseScene(scene);
        // players must be assigned before the update and init calls below, which index into it.
        players = gameScene.gameController.GetPlayers();

        UpdateSystemText();
        UpdateEnemyAiText();

        UpdateAbilities();
        InitBlocker();
        InitGimmick();
        InitSkillChange();
        InitCheatPoint();

        // Result labels from the previous visit are hidden until a recovery button is pressed
        // again.
        staminaResultText.transform.parent.gameObject.SetActive(false);
        skillResultText.transform.parent.gameObject.SetActive(false);
    }

    public void OnClickOk() {
        DebugScene.BackToRace();
    }

    /// <summary>
    /// Uses the gameScene reference cached at enable time to restart after leaving the menu.
    /// </summary>
    public void OnClickRestart() {
        DebugScene.BackToRace();

        gameScene.gameController.OnClickRestart();
    }

    public void OnClickGotoCharacterSelect() {
        DebugScene.GotoCharacterSelect();
    }

    public void OnClickGotoHome() {
        DebugScene.GotoHome();
    }

    /// <summary>
    /// Resets each configurable section in turn. The stamina and skill recovery sections hold no
    /// settings, and the cheat points are display only.
    /// </summary>
    public void OnClickDefault() {
        SetSystemDefault();
        SetCpuDefault();
        SetAbilityDefault();
        SetBlockerDefault();
        SetGimmickDefault();
        SetSkillChangeDefault();
    }

    /// <summary>
    /// Saves the SaveData singleton, which holds the gimmick toggles and the debug gimmick list
    /// edited in this menu.
    /// </summary>
    public void OnClickSave() {
        SaveData data = SaveData.GetInstance();
        data.Save();
    }

    /// <summary>
    /// Waits one frame so the newly opened container has resized the content before it is measured;
    /// y is the header's distance from the top, as callers pass its negated anchored y. It scrolls
    /// only while content extends below the viewport, and clamps so the view never passes the end.
    /// For example, with content 1000 high, a viewport of 400 and the header at 800, 1000 - 800 =
    /// 200 is at most 400, so y becomes 600.
    /// </summary>
    IEnumerator AdjustScrollPosition(float y) {
        yield return null;
        float height = content.transform.parent.GetComponent<RectTransform>().rect.height;
        if (content.sizeDelta.y - content.anchoredPosition.y > height) {
            if (content.sizeDelta.y - y <= height) {
                y = content.sizeDelta.y - height;
            }
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, y);
        }
    }

    /// <summary>
    /// Swaps the arrow glyph in the header label; a label without the glyph is left unchanged.
    /// </summary>
    private void SetTitle(GameObject button, bool isOpen) {
        Text buttonText = button.GetComponentInChildren<Text>();
        if (isOpen) {
            buttonText.text = buttonText.text.Replace("►", "▼");
        } else {
            buttonText.text = buttonText.text.Replace("▼", "►");
        }
    }

    /// <summary>
    /// All section toggles follow this pattern: flip the container, update the arrow, and scroll to
    /// the header when the section opens.
    /// </summary>
    public void OnClickSystem() {
        systemContainer.SetActive(!systemContainer.activeSelf);
        SetTitle(systemButton.gameObject, systemContainer.activeSelf);
        if (systemContainer.activeSelf) {
            StartCoroutine(AdjustScrollPosition(-systemButton.anchoredPosition.y));
        }
    }

    public void OnClickEnabledTimeLimit(bool enabled) {
        SetEnabledTimeLimit(enabled);
    }

    /// <summary>
    /// Shared by the toggle button and SetSystemDefault; the redraw updates the toggle colours and
    /// shows or hides the time input.
    /// </summary>
    private void SetEnabledTimeLimit(bool enabled) {
        gameScene.gameController.SetEnabledTimeLimit(enabled);
        UpdateSystemText();
    }

    /// <summary>
    /// index selects both the systemInputs entry and the controller field; values outside 0 to 9
    /// only trigger a redraw. Unparsable text throws FormatException, which is caught, and the
    /// redraw is skipped, so the typed text stays until the next refresh.
    /// </summary>
    public void OnEndEditSystemValue(int index) {
        try {
            if (index == 0) {
                // The limit time goes through SetLimitTime, while the other values are assigned
                // directly to controller fields.
                gameScene.gameController.SetLimitTime(float.Parse(systemInputs[0].text));
            }
            if (index == 1) {
                gameScene.gameController.lastSpartStaminaScale = float.Parse(systemInputs[1].text);
            }
            if (index == 2) {
                gameScene.gameController.lastSpartSkillScale = float.Parse(systemInputs[2].text);
            }
            if (index == 3) {
                gameScene.gameController.moveBoostCameraTime = float.Parse(systemInputs[3].text);
            }
            if (index == 4) {
                gameScene.gameController.moveBackCameraTime = float.Parse(systemInputs[4].text);
            }
            if (index == 5) {
                gameScene.gameController.boostShakeTime = float.Parse(systemInputs[5].text);
            }
            if (index == 6) {
                gameScene.gameController.boostTime = float.Parse(systemInputs[6].text);
            }
            if (index == 7) {
                gameScene.gameController.boostAccelScale = float.Parse(systemInputs[7].text);
            }
            if (index == 8) {
                gameScene.gameController.boostMinSpeed = float.Parse(systemInputs[8].text);
            }
            if (index == 9) {
                gameScene.gameController.startSpeed = float.Parse(systemInputs[9].text);
            }
            // Redrawing reformats the typed value, while the controller keeps the parsed one. For
            // example, 1.26 entered at index 1 is stored as is but shown as 1.3 under the 0.#
            // format.
            UpdateSystemText();
        } catch (FormatException) {
            // 発生させない
        }
    }

    /// <summary>
    /// The selected option is drawn white and the other black. The limit time uses plain ToString,
    /// while the other values use fixed formats, so their display can be rounded.
    /// </summary>
    private void UpdateSystemText() {
        bool enabled = gameScene.gameController.GetEnabledTimeLimit();
        systemStrengthText[0].color = enabled ? Color.white : Color.black;
        systemStrengthText[1].color = !enabled ? Color.white : Color.black;
        systemTimeLimit.SetActive(enabled);
        systemInputs[0].text = gameScene.gameController.limitTime.ToString();
        systemInputs[1].text = gameScene.gameController.lastSpartStaminaScale.ToString("0.#");
        systemInputs[2].text = gameScene.gameController.lastSpartSkillScale.ToString("0.#");
        systemInputs[3].text = gameScene.gameController.moveBoostCameraTime.ToString("0.##");
        systemInputs[4].text = gameScene.gameController.moveBackCameraTime.ToString("0.##");
        systemInputs[5].text = gameScene.gameController.boostShakeTime.ToString("0.##");
        systemInputs[6].text = gameScene.gameController.boostTime.ToString("0.##");
        systemInputs[7].text = gameScene.gameController.boostAccelScale.ToString("0.##");
        systemInputs[8].text = gameScene.gameController.boostMinSpeed.ToString("0.##");
        systemInputs[9].text = gameScene.gameController.startSpeed.ToString("0.##");
    }

    /// <summary>
    /// Fixed defaults are written directly to the controller, then the section is redrawn once they
    /// are all in place.
    /// </summary>
    private void SetSystemDefault() {
        SetEnabledTimeLimit(true);
        gameScene.gameController.SetLimitTime(90f);
        gameScene.gameController.lastSpartStaminaScale = 1f;
        gameScene.gameController.lastSpartSkillScale = 3f;
        gameScene.gameController.moveBoostCameraTime = 1.5f;
        gameScene.gameController.moveBackCameraTime = 0.35f;
        gameScene.gameController.boostShakeTime = 0.02f;
        gameScene.gameController.boostTime = 1.5f;
        gameScene.gameController.boostAccelScale = 50f;
        gameScene.gameController.boostMinSpeed = 180f;
        gameScene.gameController.startSpeed = 180f;
        UpdateSystemText();
    }

    public void OnClickStamina() {
        staminaContainer.SetActive(!staminaContainer.activeSelf);
        SetTitle(staminaButton.gameObject, staminaContainer.activeSelf);
        if (staminaContainer.activeSelf) {
            StartCoroutine(AdjustScrollPosition(-staminaButton.anchoredPosition.y));
        }
    }

    /// <summary>
    /// 自分の操作キャラのスタミナを回復する
    /// </summary>
    public void OnClickRecoveryMyActiveStamina() {
        // players[0] is used as the own team without checking its ControlType.
        RecoveryActiveStamina(players[0]);
        SetRecoveryStaminaResult(0);
    }

    /// <summary>
    /// 自分のユニットの全キャラのスタミナを回復する
    /// </summary>
    public void OnClickRecoveryMyStamina() {
        RecoveryStamina(players[0]);
        SetRecoveryStaminaResult(1);
    }

    /// <summary>
    /// 対戦相手の実行中のキャラのスタミナを回復する
    /// </summary>
    public void OnClickRecoveryEnemyActiveStamina() {
        // Every CPU-controlled player is handled, so with several opponents all of their active
        // racers recover at once.
        foreach (Player player in players) {
            if (player.type != Player.ControlType.CPU) continue;
            RecoveryActiveStamina(player);
        }
        SetRecoveryStaminaResult(2);
    }

    /// <summary>
    /// スタミナ回復（敵：ユニット）
    /// 対戦相手のキャラ全員のスタミナを回復する
    /// </summary>
    public void OnClickRecoveryEnemyStamina() {
        foreach (Player player in players) {
            if (player.type != Player.ControlType.CPU) continue;
            RecoveryStamina(player);
        }
        SetRecoveryStaminaResult(3);
    }

    /// <summary>
    /// Sets current stamina to staminaMax, which already includes any debug scale applied in the
    /// ability section.
    /// </summary>
    private void RecoveryStamina(Player player) {
        foreach (Character info in player.racerList) {
            info.stamina = info.info.staminaMax;
        }
    }

    /// <summary>
    /// Only the racer returned by GetActiveRacer changes; the rest of the unit keeps its stamina.
    /// </summary>
    private void RecoveryActiveStamina(Player player) {
        Character info = player.GetActiveRacer();
        info.stamina = info.info.staminaMax;
    }

    /// <summary>
    /// Shows the label's parent panel, which InitContents hides on each open.
    /// </summary>
    private void SetRecoveryStaminaResult(int messageIndex) {
        staminaResultText.text = staminaResultMessage[messageIndex];
        staminaResultText.transform.parent.gameObject.SetActive(true);
    }

    public void OnClickSkill() {
        skillContainer.SetActive(!skillContainer.activeSelf);
        SetTitle(skillButton.gameObject, skillContainer.activeSelf);
        if (skillContainer.activeSelf) {
            StartCoroutine(AdjustScrollPosition(-skillButton.anchoredPosition.y));
        }
    }

    /// <summary>
    /// 自分の操作キャラのスキルを回復する
    /// </summary>
    public void OnClickRecoveryMyActiveSkill() {
        RecoveryActiveSkill(players[0]);
        SetRecoverySkillResult(0);
    }

    /// <summary>
    /// 自分のユニットの全キャラのスキルを回復する
    /// </summary>
    public void OnClickRecoveryMySkill() {
        RecoverySkill(players[0]);
        SetRecoverySkillResult(1);
    }

    /// <summary>
    /// 対戦相手の実行中のキャラのスキルを回復する
    /// </summary>
    public void OnClickRecoveryEnemyActiveSkill() {
        foreach (Player player in players) {
            if (player.type != Player.ControlType.CPU) continue;
            RecoveryActiveSkill(player);
        }
        SetRecoverySkillResult(2);
    }

    /// <summary>
    /// スキル回復（敵：ユニット）
    /// 対戦相手のキャラ全員のスキルを回復する
    /// </summary>
    public void OnClickRecoveryEnemySkill() {
        foreach (Player player in players) {
            if (player.type != Player.ControlType.CPU) continue;
            RecoverySkill(player);
        }
        SetRecoverySkillResult(3);
    }

    /// <summary>
    /// Resets each racer's skill wait time to zero, which these handlers use as recovery.
    /// </summary>
    private void RecoverySkill(Player player) {
        foreach (Character info in player.racerList) {
            info.SetSkillWaitTime(0f);
        }
    }

    /// <summary>
    /// Only the active racer's wait time is reset.
    /// </summary>
    private void RecoveryActiveSkill(Player player) {
        player.GetActiveRacer().SetSkillWaitTime(0f);
    }

    private void SetRecoverySkillResult(int messageIndex) {
        skillResultText.text = skillResultMessage[messageIndex];
        skillResultText.transform.parent.gameObject.SetActive(true);
    }

    public void OnClickCpu() {
        cpuContainer.SetActive(!cpuContainer.activeSelf);
        SetTitle(cpuButton.gameObject, cpuContainer.activeSelf);
        if (cpuContainer.activeSelf) {
            StartCoroutine(AdjustScrollPosition(-cpuButton.anchoredPosition.y));
        }
    }

    public void OnClickCpu1Strength(int strength) {
        SetCpuStrength(0, strength);
    }

    public void OnClickCpu2Strength(int strength) {
        SetCpuStrength(1, strength);
    }

    public void OnClickCpu3Strength(int strength) {
        SetCpuStrength(2, strength);
    }

    /// <summary>
    /// Stores strength as the AI id for slot enemyId. UpdateEnemyAiText reads it as a column from 0
    /// to 3 for that enemy.
    /// </summary>
    private void SetCpuStrength(int enemyId, int strength) {
        gameScene.gameController.nowEnemyAiId[enemyId] = strength;
        UpdateEnemyAiText();
    }

    /// <summary>
    /// Highlights one of the four texts per enemy at enemyIndex * 4 + i. For example, enemy 2 with
    /// AI id 1 lights index 9. An id outside 0 to 3 leaves all four texts black.
    /// </summary>
    private void UpdateEnemyAiText() {
        for (int enemyIndex = 0; enemyIndex < 3; enemyIndex++) {
            int enemyAiId = gameScene.gameController.nowEnemyAiId[enemyIndex];
            for (int i = 0; i < 4; i++) {
                cpuStrengthText[enemyIndex * 4 + i].color = i == enemyAiId ? Color.white : Color.black;
            }
        }
    }

    /// <summary>
    /// Sets all three slots to id 1; each SetCpuStrength call already redraws the texts.
    /// </summary>
    private void SetCpuDefault() {
        SetCpuStrength(0, 1);
        SetCpuStrength(1, 1);
        SetCpuStrength(2, 1);
        UpdateEnemyAiText();
    }

    public void OnClickAbility() {
        abilityContainer.SetActive(!abilityContainer.activeSelf);
        SetTitle(abilityButton.gameObject, abilityContainer.activeSelf);
        if (abilityContainer.activeSelf) {
            StartCoroutine(AdjustScrollPosition(-abilityButton.anchoredPosition.y));
        }
    }

    /// <summary>
    /// Refreshes inputs and labels from the racers' CharacterData: every own racer at stride 3, and
    /// only the active racer of each other player, using input stride 4 and label stride 3. The
    /// array sizes fit up to three own racers and three opponents.
    /// </summary>
    public void UpdateAbilities() {
        // 味方3キャラ
        for (int index = 0; index < players[0].racerList.Count; index++) {
            Character info = players[0].racerList[index];
            SetAbilityInpus(playerAbilityInputs, index * 3, info.info);
            SetAbilityTexts(playerAbilityTexts, index * 3, info.info);
        }
        // 対戦相手の実行中の3キャラ
        for (int index = 1; index < players.Count; index++) {
            // Only the active racer is shown, so after a racer switch this section shows a
            // different character.
            Character info = players[index].GetActiveRacer();
            SetAbilityInpus(abilityInputs, (index - 1) * 4, info.info);
            SetAbilityTexts(abilityTexts, (index - 1) * 3, info.info);
        }
    }

    /// <summary>
    /// Dash is read from the master, which the ability handlers overwrite with the scaled value;
    /// speed and stamina come from the scaled CharacterData fields.
    /// </summary>
    private void SetAbilityTexts(Text[] texts, int index, CharacterData info) {
        texts[index].text = string.Format("ダッシュ：{0}", info.master.dash);
        texts[index + 1].text = string.Format("スピード：{0}", info.speedMax);
        texts[index + 2].text = string.Format("スタミナ：{0}", info.staminaMax);
    }

    private void SetAbilityInpus(InputField[] inputs, int index, CharacterData info) {
        inputs[index].text = info.debug.dashScale.ToString();
        inputs[index + 1].text = info.debug.speedMaxScale.ToString();
        inputs[index + 2].text = info.debug.staminaMaxScale.ToString();
    }

    /// <summary>
    /// Input 9 applies one scale to all three stats of every own racer. Inputs 0 to 8 map to racer
    /// index / 3 and stat index % 3, so input 5 is racer 1's max stamina. Each stat is recomputed
    /// as its unscaled base times the scale, so repeated edits do not compound.
    /// </summary>
    public void OnEndEditPlayerAbility(int index) {
        Player enemy = players[0];
        if (index == 9) {
            float scale = float.Parse(playerAbilityInputs[index].text);
            foreach (Character info in enemy.racerList) {
                float baseDash = BaseDash(info.info);
                info.info.debug.dashScale = scale;
                info.info.debug.speedMaxScale = scale;
                info.info.debug.staminaMaxScale = scale;
                info.info.master.dash = baseDash * info.info.debug.dashScale;
                info.info.speedMax = info.info.master.speedMax * info.info.debug.speedMaxScale;
                info.info.staminaMax = info.info.master.staminaMax * info.info.debug.staminaMaxScale;
            }
        } else {
            Character info = enemy.racerList[index / 3];
            if (index % 3 == 0) {
                // ダッシュ
                float baseDash = BaseDash(info.info);
                info.info.debug.dashScale = float.Parse(playerAbilityInputs[index].text);
                info.info.master.dash = baseDash * info.info.debug.dashScale;
            }
            if (index % 3 == 1) {
                // スピードMax
                info.info.debug.speedMaxScale = float.Parse(playerAbilityInputs[index].text);
                info.info.speedMax = info.info.master.speedMax * info.info.debug.speedMaxScale;
            }
            if (index % 3 == 2) {
                // スタミナMax
                info.info.debug.staminaMaxScale = float.Parse(playerAbilityInputs[index].text);
                info.info.staminaMax = info.info.master.staminaMax * info.info.debug.staminaMaxScale;
            }
        }
        UpdateAbilities();
    }

    /// <summary>
    /// The opponent is players[index / 4 + 1], because players[0] is the own team. Stats 0 to 2
    /// change only that opponent's active racer, while stat 3 applies its scale to every racer of
    /// the opponent. For example, index 6 edits the max stamina of the active racer of players[2].
    /// </summary>
    public void OnEndEditAbility(int index) {
        Player enemy = players[index / 4 + 1];
        Character info = enemy.GetActiveRacer();
        if (index % 4 == 0) {
            // ダッシュ
            float baseDash = BaseDash(info.info);
            info.info.debug.dashScale = float.Parse(abilityInputs[index].text);
            info.info.master.dash = baseDash * info.info.debug.dashScale;
        }
        if (index % 4 == 1) {
            // スピードMax
            info.info.debug.speedMaxScale = float.Parse(abilityInputs[index].text);
            info.info.speedMax = info.info.master.speedMax * info.info.debug.speedMaxScale;
        }
        if (index % 4 == 2) {
            // スタミナMax
            info.info.debug.staminaMaxScale = float.Parse(abilityInputs[index].text);
            info.info.staminaMax = info.info.master.staminaMax * info.info.debug.staminaMaxScale;
        }
        if (index % 4 == 3) {
            float scale = float.Parse(abilityInputs[index].text);
            foreach (Character character in enemy.racerList) {
                float baseDash = BaseDash(character.info);
                character.info.debug.dashScale = scale;
                character.info.debug.speedMaxScale = scale;
                character.info.debug.staminaMaxScale = scale;
                character.info.master.dash = baseDash * character.info.debug.dashScale;
                character.info.speedMax = character.info.master.speedMax * character.info.debug.speedMaxScale;
                character.info.staminaMax = character.info.master.staminaMax * character.info.debug.staminaMaxScale;
            }
        }
        UpdateAbilities();
    }

    /// <summary>
    /// Own-team racers have every scale reset to 1. For other players, the active racer's stats are
    /// recomputed from the scales they already hold, and only their unit-wide input text is set to
    /// 1.0.
    /// </summary>
    private void SetAbilityDefault() {
        for (int index = 0; index < players.Count; index++) {
            if (players[index].type == Player.ControlType.PLAYER) {
                foreach (Character info in players[index].racerList) {
                    float baseDash = BaseDash(info.info);
                    info.info.debug.dashScale = 1f;
                    info.info.debug.speedMaxScale = 1f;
                    info.info.debug.staminaMaxScale = 1f;
                    info.info.master.dash = baseDash * info.info.debug.dashScale;
                    info.info.speedMax = info.info.master.speedMax * info.info.debug.speedMaxScale;
                    info.info.staminaMax = info.info.master.staminaMax * info.info.debug.staminaMaxScale;
                }
            } else {
                Character info = players[index].GetActiveRacer();
                info.info.master.dash = BaseDash(info.info) * info.info.debug.dashScale;
                info.info.speedMax = info.info.master.speedMax * info.info.debug.speedMaxScale;
                info.info.staminaMax = info.info.master.staminaMax * info.info.debug.staminaMaxScale;
            }

            // Index 0 is taken as the own team here, whatever its ControlType.
            if (index == 0) {
                // 味方キャラの全体能力値
                playerAbilityInputs[(3 * 3)].text = "1.0";
            } else {
                // 相手キャラの全体能力値
                abilityInputs[(index - 1) * 4 + 3].text = "1.0";
            }
        }
        UpdateAbilities();
    }

    // Dash is scaled in the master, which racers of the same character share, so each master's
    // dash is kept as first seen.
    private static Dictionary<CharacterMaster, float> baseDashes = new Dictionary<CharacterMaster, float>();

    /// <summary>
    /// Records a master's dash on the first call, so the base must be read before any scaling.
    /// Every scaling path in this class calls this before writing master.dash. The cache is static,
    /// so it persists across panel openings for as long as the same master objects are used.
    /// </summary>
    private float BaseDash(CharacterData data) {
        if (!baseDashes.ContainsKey(data.master)) {
            baseDashes[data.master] = data.master.dash;
        }
        return baseDashes[data.master];
    }

    public void OnClickSkillChange() {
        skillChangeContainer.SetActive(!skillChangeContainer.activeSelf);
        SetTitle(skillChangeButton.gameObject, skillChangeContainer.activeSelf);
        if (skillChangeContainer.activeSelf) {
            StartCoroutine(AdjustScrollPosition(-skillChangeButton.anchoredPosition.y));
        }
    }

    /// <summary>
    /// Rebuilds the options from the skill master in dictionary enumeration order, recording ids in
    /// skillIds at the same positions. The selected team's first three characters are then matched
    /// by id; an id absent from the master makes IndexOf return -1.
    /// </summary>
    private void InitSkillChange() {
        skillIds.Clear();
        chara1SkillDropdown.ClearOptions();
        chara2SkillDropdown.ClearOptions();
        chara3SkillDropdown.ClearOptions();
        Dictionary<string, SkillMaster> masterDatas = MasterData.GetInstance().skillMaster;
        foreach (SkillMaster master in masterDatas.Values) {
            skillIds.Add(master.id);
            chara1SkillDropdown.options.Add(new Dropdown.OptionData(master.name));
            chara2SkillDropdown.options.Add(new Dropdown.OptionData(master.name));
            chara3SkillDropdown.options.Add(new Dropdown.OptionData(master.name));
        }

        TeamData team = PlayerData.GetSelectTeamData();
        chara1SkillDropdown.value = skillIds.IndexOf(team.characterList[0].skill.id);
        chara2SkillDropdown.value = skillIds.IndexOf(team.characterList[1].skill.id);
        chara3SkillDropdown.value = skillIds.IndexOf(team.characterList[2].skill.id);

        UpdateSkillChange();
    }

    /// <summary>
    /// Values were set directly after the options were replaced, and RefreshShownValue redraws the
    /// caption from them.
    /// </summary>
    private void UpdateSkillChange() {
        chara1SkillDropdown.RefreshShownValue();
        chara2SkillDropdown.RefreshShownValue();
        chara3SkillDropdown.RefreshShownValue();
    }

    private void SetSkillChangeDefault() {
    }

    /// <summary>
    /// Writes back the SkillMaster chosen in each dropdown to characters 0 to 2 of the selected
    /// team, looking the id up by dropdown position. This relies on skillIds and the options having
    /// been filled by InitSkillChange on enable.
    /// </summary>
    private void SetSkillChangeSetting() {
        Dictionary<string, SkillMaster> masterDatas = MasterData.GetInstance().skillMaster;
        TeamData team = PlayerData.GetSelectTeamData();
        team.characterList[0].skill = masterDatas[skillIds[chara1SkillDropdown.value]];
        team.characterList[1].skill = masterDatas[skillIds[chara2SkillDropdown.value]];
        team.characterList[2].skill = masterDatas[skillIds[chara3SkillDropdown.value]];
    }

    public void OnClickBlocker() {
        blockerContainer.SetActive(!blockerContainer.activeSelf);
        SetTitle(blockerButton.gameObject, blockerContainer.activeSelf);
        if (blockerContainer.activeSelf) {
            StartCoroutine(AdjustScrollPosition(-blockerButton.anchoredPosition.y));
        }
    }

    /// <summary>
    /// Reads the current blocker and its enabled flag; with no blocker, the dropdowns are left as
    /// they were. The type is 1-based in the master and 0-based in the dropdown, so type 3 selects
    /// option 2. Start and end come from the race data and index blockerPositionNames directly.
    /// </summary>
    private void InitBlocker() {
        master = gameScene.gameController.GetCurrentBlocker();
        enabledBlocker = gameScene.gameController.GetEnabledBlocker();
        if (master == null) return;

        RaceData raceData = UserData.GetRaceData();

        blockerDropdown.ClearOptions();
        for (int i = 0; i < blockerNames.Length; i++) {
            blockerDropdown.options.Add(new Dropdown.OptionData(blockerNames[i]));
        }
        blockerDropdown.value = master.type - 1;
        blockerDropdown.RefreshShownValue();

        blockerStartDropdown.ClearOptions();
        for (int i = 0; i < blockerPositionNames.Length; i++) {
            blockerStartDropdown.options.Add(new Dropdown.OptionData(blockerPositionNames[i]));
        }
        // Captured once for the lifetime of this component, so later changes to the race data do
        // not move the default.
        if (defaultStart == -1) defaultStart = raceData.bossStart;
        blockerStartDropdown.value = raceData.bossStart;
        blockerStartDropdown.RefreshShownValue();

        blockerEndDropdown.ClearOptions();
        for (int i = 0; i < blockerPositionNames.Length; i++) {
            blockerEndDropdown.options.Add(new Dropdown.OptionData(blockerPositionNames[i]));
        }
        if (defaultEnd == -1) defaultEnd = raceData.bossEnd;
        blockerEndDropdown.value = raceData.bossEnd;
        blockerEndDropdown.RefreshShownValue();

        UpdateBlocker();
    }

    /// <summary>
    /// Only changes colours; the flag reaches the controller in SetBlockerSetting.
    /// </summary>
    private void UpdateBlocker() {
        blockerEnableText[0].color = enabledBlocker ? Color.white : Color.black;
        blockerEnableText[1].color = !enabledBlocker ? Color.white : Color.black;
    }

    /// <summary>
    /// Clears any custom blocker on the controller and restores the dropdowns to the master's type
    /// and the first captured tracks. The controller sees the restored dropdown values only when
    /// SetBlockerSetting runs on disable.
    /// </summary>
    private void SetBlockerDefault() {
        if (master == null) return;

        enabledBlocker = true;
        gameScene.gameController.ClearCustomBlocker();
        blockerDropdown.value = master.type - 1;
        blockerDropdown.RefreshShownValue();
        blockerStartDropdown.value = defaultStart;
        blockerStartDropdown.RefreshShownValue();
        blockerEndDropdown.value = defaultEnd;
        blockerEndDropdown.RefreshShownValue();
        UpdateBlocker();
    }

    /// <summary>
    /// The disabled state is sent directly. When enabled, nothing is sent if type, start and end
    /// all equal the master type and the race data's tracks, so an untouched menu installs no
    /// custom blocker.
    /// </summary>
    private void SetBlockerSetting() {
        if (master == null) return;

        if (!enabledBlocker) {
            gameScene.gameController.SetEnabledBlocker(false);
        } else {
            RaceController gameController = RaceScene.GetGameController();
            if (gameController == null) return;

            RaceData raceData = UserData.GetRaceData();
            int type = blockerDropdown.value + 1;
            int start = blockerStartDropdown.value;
            int end = blockerEndDropdown.value;
            if (type == master.type && start == raceData.bossStart && end == raceData.bossEnd) return;

            gameScene.gameController.SetBlocker(type, start, end);
        }
    }

    /// <summary>
    /// Also hides the gimmick creation confirmation text, which the other section toggles do not
    /// have.
    /// </summary>
    public void OnClickGimmick() {
        gimmickContainer.SetActive(!gimmickContainer.activeSelf);
        SetTitle(gimmickButton.gameObject, gimmickContainer.activeSelf);
        gimmickTexts[2].gameObject.SetActive(false);
        if (gimmickContainer.activeSelf) {
            StartCoroutine(AdjustScrollPosition(-gimmickButton.anchoredPosition.y));
        }
    }

    /// <summary>
    /// This and the following gimmick toggles store their flag in the SaveData singleton rather
    /// than the race controller, then redraw.
    /// </summary>
    public void OnClickEnabledAttributeLane(bool enabled) {
        SaveData saveData = SaveData.GetInstance();
        saveData.enabledAttributeLane = enabled;
        UpdateGimmick();
    }

    public void OnClickEnabledMasterCourse(bool enabled) {
        SaveData saveData = SaveData.GetInstance();
        saveData.enabledMasterGimmick = enabled;
        UpdateGimmick();
    }

    public void OnClickEnabledRandomCourse(bool enabled) {
        SaveData saveData = SaveData.GetInstance();
        saveData.enabledRandomGimmick = enabled;
        UpdateGimmick();
    }

    public void OnClickEnabledDebugGimmick(bool enabled) {
        SaveData saveData = SaveData.GetInstance();
        saveData.enabledDebugGimmick = enabled;
        UpdateGimmick();
    }

    /// <summary>
    /// The id comes from the dropdown position, and the distance is used as typed, without the
    /// ToPixel conversion applied to the goal. The track number is 1-based: 1 to 4 are accepted and
    /// stored 0-based, so 4 becomes lane 3. Out-of-range or unparsable input returns without
    /// creating anything.
    /// </summary>
    public void OnClickGimmickCreate() {
        try {
            int type = GIMMICK_IDS[gimmickDropdown.value];
            float distance = float.Parse(gimmickInputs[0].text);
            int lane = int.Parse(gimmickInputs[1].text) - 1;
            if (lane < 0 || lane > 3) {
                // 範囲外のレーン番号
                return;
            }

            DebugGimmickInfo info = new DebugGimmickInfo();
            info.id = type;
            info.distance = distance;
            info.lane = lane;

            // The row is created, the info is appended to the saved list and the confirmation is
            // shown; UpdateGimmick then makes the rows visible because the list is no longer
            // empty.
            CreateDebugGimmick(info);
            SaveData saveData = SaveData.GetInstance();
            saveData.gimmickList.Add(info);
            gimmickTexts[2].gameObject.SetActive(true);
            UpdateGimmick();
        } catch (FormatException) {
            // 発生させない
        }
    }

    /// <summary>
    /// The input is in metres and is converted with ToPixel. UpdateGimmick then rewrites the field
    /// from goalX converted back to metres.
    /// </summary>
    public void OnEndEditGoal() {
        try {
            gameScene.gameController.SetDebugGoal(ToPixel(float.Parse(goalInput.text)));
            UpdateGimmick();
        } catch (FormatException) {
            // 発生させない
        }
    }

    /// <summary>
    /// Resets the type dropdown to its first entry, destroys the rows from the previous visit and
    /// recreates one for each saved gimmick, so the rows match SaveData.gimmickList at open time.
    /// </summary>
    private void InitGimmick() {
        gimmickDropdown.ClearOptions();
        foreach (string name in GIMMICK_TABLE.Values) {
            gimmickDropdown.options.Add(new Dropdown.OptionData(name));
        }
        gimmickDropdown.value = 0;
        gimmickDropdown.RefreshShownValue();
        gimmickTexts[2].gameObject.SetActive(false);
        debugGimmicks.ForEach(g => Destroy(g));
        debugGimmicks.Clear();

        SaveData saveData = SaveData.GetInstance();
        foreach (DebugGimmickInfo info in saveData.gimmickList) {
            CreateDebugGimmick(info);
        }

        UpdateGimmick();
    }

    /// <summary>
    /// Clones the template under the template's parent and keeps the clone in debugGimmicks so a
    /// later InitGimmick can destroy it.
    /// </summary>
    private void CreateDebugGimmick(DebugGimmickInfo info) {
        GameObject gimmick = Utility.CreateGameObject(debugGimmickTemplate, debugGimmickTemplate.transform.parent);
        gimmick.SetActive(true);
        gimmick.GetComponent<DebugGimmick>().SetGimmickInfo(info);
        debugGimmicks.Add(gimmick);
    }

    /// <summary>
    /// Redraws all toggle colours and distances. The current distance uses the local x of
    /// players[0] with the same conversion as the goal, and the debug gimmick rows are shown only
    /// when SaveData holds at least one.
    /// </summary>
    private void UpdateGimmick() {
        SaveData saveData = SaveData.GetInstance();
        attributeLaneTexts[0].color = saveData.enabledAttributeLane ? Color.white : Color.black;
        attributeLaneTexts[1].color = !saveData.enabledAttributeLane ? Color.white : Color.black;
        masterCourseTexts[0].color = saveData.enabledMasterGimmick ? Color.white : Color.black;
        masterCourseTexts[1].color = !saveData.enabledMasterGimmick ? Color.white : Color.black;
        randomCourseTexts[0].color = saveData.enabledRandomGimmick ? Color.white : Color.black;
        randomCourseTexts[1].color = !saveData.enabledRandomGimmick ? Color.white : Color.black;
        goalInput.text = ToMeter(gameScene.gameController.goalX).ToString("0.#");
        debugGimmickTexts[0].color = saveData.enabledDebugGimmick ? Color.white : Color.black;
        debugGimmickTexts[1].color = !saveData.enabledDebugGimmick ? Color.white : Color.black;
        gimmickTexts[0].text = "コース距離：" + ToMeter(gameScene.gameController.goalX).ToString("0.#") + "m";
        gimmickTexts[1].text = "現在距離：" + ToMeter(players[0].transform.localPosition.x).ToString("0.#") + "m";

        SetVisibleDebugGimmick(saveData.gimmickList.Count > 0);
    }

    /// <summary>
    /// The inverse of ToPixel: metres = units * 100 / distanceConvValue. With a conversion value of
    /// 50, 1000 units read as 2000 m, and ToPixel(2000) gives 1000 again.
    /// </summary>
    private float ToMeter(float pixel) {
        return pixel * 100 / gameScene.gameController.distanceConvValue;
    }

    private float ToPixel(float meter) {
        return meter * gameScene.gameController.distanceConvValue / 100;
    }

    private void SetVisibleDebugGimmick(bool b) {
        debugGimmickTitle.SetActive(b);
        foreach (GameObject gimmick in debugGimmicks) {
            gimmick.SetActive(b);
        }
        debugAllGimmickContainer.SetActive(b);
    }

    /// <summary>
    /// Resets the SaveData flags, empties the saved gimmick list and passes 0 to SetDebugGoal. Rows
    /// already created stay in debugGimmicks, but UpdateGimmick hides them because the list is now
    /// empty.
    /// </summary>
    private void SetGimmickDefault() {
        SaveData data = SaveData.GetInstance();
        data.enabledAttributeLane = true;
        data.enabledMasterGimmick = true;
        data.enabledRandomGimmick = false;
        data.enabledDebugGimmick = true;
        data.gimmickList.Clear();
        gimmickTexts[2].gameObject.SetActive(false);
        gameScene.gameController.SetDebugGoal(0f);
        UpdateGimmick();
    }

    /// <summary>
    /// The section appears only for arena races. Texts are filled by matching index from
    /// multiCheat, which must hold at least as many entries as cheatPointTexts.
    /// </summary>
    private void InitCheatPoint() {
        bool enabled = UserData.GetRaceData().IsArena();
        cheatPointRoot.gameObject.SetActive(enabled);
        if (!enabled) return;

        for (int i = 0; i < cheatPointTexts.Length; i++) {
            cheatPointTexts[i].text = UserData.GetRaceData().stat.multiCheat[i].ToString();
        }
    }
}
