/*
 * A debug settings panel. Each time it is enabled it shows the top panel, copies the log-window
 * and maintenance flags into toggles, and fills text fields with player, save-data and version
 * values, which OnCopy joins for the clipboard. Its buttons flip debug flags, switch among three
 * sub-panels through SetMode, and start coroutines that drive server requests through Connect.
 * ForcedSetStep moves the tutorial step up to MAX_STEP by running StepRoutine for each remaining
 * step and then sending a step update. OpenStages goes through the quest areas and starts and
 * finishes every stage that is not yet cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Core.Net;
using Game.Util;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Base.Util;

public class CommonSetting : MonoBehaviour
{
    [SerializeField]
    private DebugWindow debugWindow;

    /// <summary>
    /// SetMode treats any value other than TAPJOY and RACE_SETTING as TOP.
    /// </summary>
    public enum Mode
    {
        TOP,
        TAPJOY,
        RACE_SETTING,
    }

    [SerializeField]
    private Toggle logViewToggle;
    [SerializeField]
    private Toggle maintenanceToggle;

    [SerializeField]
    private Text id;
    [SerializeField]
    private Text rid;
    [SerializeField]
    private Text uuid;
    [SerializeField]
    private Text refreshToken;
    [SerializeField]
    private Text version;
    [SerializeField]
    private Text versionCode;
    [SerializeField]
    private Text dataVersion;
    [SerializeField]
    private Text closeArenaButtonText;

    [SerializeField]
    private Button permissionButton;
    [SerializeField]
    private Button purchaseFinishButton;

    [SerializeField]
    private Image closeArenaButtonImage;

    [SerializeField]
    private GameObject topPanel;
    [SerializeField]
    private GameObject tapjoyPanel;
    [SerializeField]
    private GameObject raceSettingPanel;

    /// <summary>
    /// The forced-step target. Once the player's step reaches it, SetupForcedSetStepButton disables
    /// the button.
    /// </summary>
    public const int MAX_STEP = 30;

    [SerializeField]
    private Text SetStepText;
    [SerializeField]
    private Button SetStepButton;

    /// <summary>
    /// Shows the arena-close debug flag as off. The pressed color below is about half of each
    /// channel, and shows the flag as on.
    /// </summary>
    private readonly Color DEFAULT_BUTTON_COLOR = new Color(0.439f, 0.678f, 0.278f);
    private readonly Color PRESSED_BUTTON_COLOR = new Color(0.219f, 0.339f, 0.139f);


    void Start()
    {

    }

    void Update()
    {

    }

    void OnEnable()
    {
        // Runs first on every enable, so a sub-panel left open the last time is hidden again.
        SetMode(Mode.TOP);

        logViewToggle.isOn = debugWindow.gameObject.activeSelf;
        maintenanceToggle.isOn = DebugScene.enabledMaintenance;

        SetupForcedSetStepButton();

        PlayerData playerData = UserData.GetPlayerData();
        id.text = playerData.id;
        rid.text = playerData.rid;
        SaveData saveData = SaveData.GetInstance();
        uuid.text = saveData.uuid;
        refreshToken.text = saveData.refreshToken;

        version.text = "1.1.5.0";
        versionCode.text = "21";
        dataVersion.text = saveData.dataVersion;

        permissionButton.gameObject.SetActive( true );
        // The finish button only works while save data still records a pending purchase.
        purchaseFinishButton.interactable = saveData.isPendingPurchase;
    }

    // ログビューのON/OFF切り替え
    public void OnValueChangeLogView(bool b)
    {
        debugWindow.gameObject.SetActive(b);
    }

    // メンテナンスのON/OFF切り替え
    public void OnValueChangeMaintenance(bool b)
    {
        DebugScene.enabledMaintenance = b;
    }

    public void OnClickCrashTest()
    {
        Fabric.Crashlytics.Crashlytics.Crash();
        Fabric.Crashlytics.Crashlytics.ThrowNonFatal();
    }

    public void OnClickReceipt()
    {
        // The panel is hidden before the receipt view opens, and the same happens for the
        // permission view below.
        OnClose();
        DebugScene.OpenReceipt();
    }

    public void OnClickPermission()
    {
        OnClose();
        DebugScene.OpenPermission();
    }

    public void OnClickPurchaseFinish()
    {
        ShopUtil.SetPendingPurchase( false );
        // Stays disabled until the next OnEnable reads the pending flag again.
        purchaseFinishButton.interactable = false;
    }

    public void OnClickCloseArena()
    {
        ArenaData arenaData = ArenaData.GetInstance();

        // Flips the flag. The button color and label are only updated here, so after the panel is
        // reopened they keep their last state.
        arenaData.isCloseArenaDebug = (false == arenaData.isCloseArenaDebug);

        if (arenaData.isCloseArenaDebug)
        {
            closeArenaButtonImage.color = PRESSED_BUTTON_COLOR;
            closeArenaButtonText.text = "アリーナクローズテスト ON";
        }
        else
        {
            closeArenaButtonImage.color = DEFAULT_BUTTON_COLOR;
            closeArenaButtonText.text = "アリーナクローズテスト OFF";
        }
    }

    public void OnClickTapjoy()
    {
        SetMode(Mode.TAPJOY);
    }

    public void OnClickRaceSetting()
    {
        SetMode(Mode.RACE_SETTING);
    }

    public void OnCopy()
    {
        // Built from the displayed text fields, so it copies exactly what OnEnable put on screen.
        string info = string.Format("ID: {0}\nRID: {1}\nUUID: {2}\nRefresh Token: {3}\nVersion: {4}\nVersion Code: {5}\nData Version: {6}\n", id.text, rid.text, uuid.text, refreshToken.text, version.text, versionCode.text, dataVersion.text);
        ClipboardPlugin.Copy(info);
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// TAPJOY and RACE_SETTING only hide the top panel and show their own panel. They do not hide
    /// each other. Only the TOP path hides both sub-panels.
    /// </summary>
    public void SetMode(Mode mode)
    {
        if (mode == Mode.TAPJOY)
        {
            topPanel.SetActive(false);
            tapjoyPanel.SetActive(true);

            return;
        }
        else if (mode == Mode.RACE_SETTING)
        {
            topPanel.SetActive(false);
            raceSettingPanel.SetActive(true);
            return;
        }

        topPanel.SetActive(true);
        tapjoyPanel.SetActive(false);
        raceSettingPanel.SetActive(false);
    }

    void SetupForcedSetStepButton()
    {
        int step = UserData.GetPlayerData().step;
        // With step 12 the label names 30 as the target and 12 as the current step.
        SetStepText.text = "ステップを" + MAX_STEP + "まで上げる\n現ステップ：" + step;
        SetStepButton.interactable = step < MAX_STEP;
    }

    public void OnClickForcedSetStepButton()
    {
        // The coroutine runs on this component, so calling OnClose, which deactivates the
        // GameObject, stops it partway through.
        StartCoroutine(ForcedSetStep());
    }

    /// <summary>
    /// Runs MAX_STEP minus the current step iterations. Example: with step 28 it runs two, passing
    /// step values 28 and 29. After each, a MemberStepConnection is awaited.
    /// </summary>
    IEnumerator ForcedSetStep()
    {
        PlayerData playerData = UserData.GetPlayerData();

        // If the step is already at or above MAX_STEP, no requests are sent and only the button is
        // refreshed.
        if (playerData.step < MAX_STEP)
        {
            // The starting step is copied once, so the loop count stays fixed even if the player
            // data changes during the requests.
            int nowStep = playerData.step;

            for (int i = 0; i < MAX_STEP - nowStep; i++)
            {
                // The step number is cast directly to the enum, so step n runs the actions for
                // enum value n before its step update is sent.
                yield return StepRoutine((TutorialScreen.Step)(nowStep + i));

                // It is created without arguments and waited on by polling, like Connect does. Its
                // result is not checked.
                MemberStepConnection con = new MemberStepConnection();
                con.Connect();

                while (!con.isDone)
                {
                    yield return null;
                }
            }
        }

        // Reads the step again so the label and the button's interactable state show the new
        // value.
        SetupForcedSetStepButton();
    }


    /// <summary>
    /// Every branch is a separate if, and steps with no matching branch finish at once. Connection
    /// errors are not checked here. Steps that read a team member first call GetUnitList so team
    /// data is present.
    /// </summary>
    IEnumerator StepRoutine(TutorialScreen.Step step)
    {
        // ニックネームが決まる
        if (step == TutorialScreen.Step.First)
        {
            // Sets a fixed nickname for the first step.
            yield return Connect( new MemberNicknameConnection( "ひよっこ" ) );
        }

        // 最初のレースを完了する
        if (step == TutorialScreen.Step.Race1Start)
        {
            // クエスト開始
            yield return Connect( new QuestStageConnection( 101001 ) );
            // The stage is selected before the quest starts. The same order is used for all three
            // tutorial races and in OpenStages.
            yield return Connect( new QuestStartConnection( 101001, 1, 0, 0, 0 ) );
        }
        if (step == TutorialScreen.Step.Race1End)
        {
            // クエスト完遂
            yield return Connect( new MemberSkipConnection( 101001 ) );
        }
        if (step == TutorialScreen.Step.Race2Start)
        {
            // クエスト開始
            yield return Connect( new QuestStageConnection( 101002 ) );
            yield return Connect( new QuestStartConnection( 101002, 1, 0, 0, 0 ) );
        }
        if (step == TutorialScreen.Step.Race2End)
        {
            // クエスト完遂
            yield return Connect( new MemberSkipConnection( 101002 ) );
        }
        // Changes the team's unit before the third race starts.
        if (step == TutorialScreen.Step.Race3Start)
        {
            // 汎用キャラに更新して
            yield return Connect( new UnitChangeConnection( 1, null, null, null, null, "910004" ) );

            // クエスト開始
            yield return Connect( new QuestStageConnection( 101003 ) );
            yield return Connect( new QuestStartConnection( 101003, 1, 0, 0, 0 ) );
        }
        if (step == TutorialScreen.Step.Race3End)
        {
            // クエスト完遂
            yield return Connect( new MemberSkipConnection( 101003 ) );

            // Stores the next quest position locally, stage 1 of area 102001, and saves it at
            // once.
            SaveData saveData = SaveData.GetInstance();
            saveData.questNowStage = 1;
            saveData.questNowAreaId = 102001;
            saveData.Save();
        }

        // ファーム画面で牧場を開く
        if (step == TutorialScreen.Step.HomeFarmIndependentTray)
        {
            yield return GetUnitList();
            // Reads the first member of the selected team. This depends on GetUnitList having
            // loaded team data.
            string id = PlayerData.GetSelectTeamData().characterList[0].id.ToString();
            yield return Connect( new CharacterRemoveNewConnection( id ) );

            // 先頭のキャラを預ける
            yield return Connect( new TrainingStartConnection( id, "4" ) );
        }

        if (step == TutorialScreen.Step.AutonomousTray)
        {
            yield return GetUnitList();
            string id = PlayerData.GetSelectTeamData().characterList[0].id.ToString();

            // Ends the training that was started for the same first member at the
            // HomeFarmIndependentTray step.
            yield return Connect( new TrainingForceendConnection( id ) );
        }

        if (step == TutorialScreen.Step.LevelUpRankUp)
        {
            yield return GetUnitList();
            string id = PlayerData.GetSelectTeamData().characterList[0].id.ToString();
            yield return Connect( new CharacterLevelupConnection( id ) );
        }

        // ガチャ引く
        if (step == TutorialScreen.Step.ExecutionOfGachaTopGacha)
        {
            // ガチャまわす
            yield return Connect( new GachaDrawConnection( 100001, 1 ) );

            // キャラ情報取得
            yield return CharacterUtil.GetCharacterList();
        }

        // 牧場に行く
        if (step == TutorialScreen.Step.FarmScreen)
        {
            yield return GetUnitList();
            // Returns an empty string when every character is on a team, and that value is still
            // sent in the next two requests.
            string id = GetNoTeamingCharacter();
            yield return Connect( new CharacterRemoveNewConnection( id ) );

            UnitChangeConnection unitChangeCon = new UnitChangeConnection( 1, null, id, null, null, null );
            yield return Connect( unitChangeCon );
            // The response unit is written into local player data, so later steps read the changed
            // team.
            UserData.GetPlayerData().SetUnitResponse(unitChangeCon.GetResponse().unit);
        }

        // キャラ入れ替えする
        if (step == TutorialScreen.Step.SwapCharacter)
        {
            yield return GetUnitList();
            // Uses the team's second member, so the team must have at least two members by this
            // step.
            string id = PlayerData.GetSelectTeamData().characterList[1].id.ToString();

            // 2番目のキャラとリーダーチェンジする
            UnitChangeConnection unitChangeCon = new UnitChangeConnection( 1, null, null, null, id, null );
            yield return Connect( unitChangeCon );
            UserData.GetPlayerData().SetUnitResponse(unitChangeCon.GetResponse().unit);
        }

        // リーダー特性する
        if (step == TutorialScreen.Step.LeaderCharacteristics)
        {
            yield return GetUnitList();
            string id = PlayerData.GetSelectTeamData().characterList[0].id.ToString();

            // 先頭のキャラをリーダーにする
            UnitChangeConnection unitChangeCon = new UnitChangeConnection( 1, null, null, null, id, null );
            yield return Connect( unitChangeCon );
            UserData.GetPlayerData().SetUnitResponse(unitChangeCon.GetResponse().unit);
        }
    }


    /// <summary>
    /// Loads the character list if it is empty, then stops early when a selected team already
    /// exists. The unit list is only requested when no team is known, and it is stored only when
    /// the request returned no error.
    /// </summary>
    IEnumerator GetUnitList()
    {
        yield return GetCharacterList();

        TeamData teamData = PlayerData.GetSelectTeamData();
        if (teamData != null) yield break;

        var con = new UnitListConnection();

        yield return Connect( con );

        if (string.IsNullOrEmpty( con.error ))
        {
            UnitListResponse res = con.GetResponse();
            UserData.GetPlayerData().SetUnitResponse(res);
        }
    }

    IEnumerator GetCharacterList()
    {
        List<CharacterData> list = UserData.GetPlayerData().characterList;
        // A non-empty local list is taken as already loaded, so no request is made.
        if (list.Count > 0) yield break;

        yield return CharacterUtil.GetCharacterList();
    }

    /// <summary>
    /// Returns the first character, in list order, that CharacterUtil does not report as set on a
    /// team.
    /// </summary>
    string GetNoTeamingCharacter()
    {
        List<CharacterData> characters = UserData.GetPlayerData().characterList;

        foreach (CharacterData character in characters)
        {
            // チームに入れられてるキャラは返さない
            if (CharacterUtil.IsSetTeam( character.id ))
                continue;

            return character.id.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// Starts the request and yields once per frame until it is done. It never checks con.error, so
    /// callers that care must read it afterwards.
    /// </summary>
    IEnumerator Connect(BaseConnection con)
    {
        con.Connect();
        while (con.isDone == false)
        {
            yield return null;
        }
    }

    // ステージを開く
    public void OnClickOpenStages()
    {
        StartCoroutine( OpenStages() );
    }

    /// <summary>
    /// Any error while fetching areas, a stage list or a quest start stops the whole walk. Area
    /// "101001" is skipped, and stages whose flg_clear is "1" are left alone.
    /// </summary>
    IEnumerator OpenStages()
    {
        var areaCon = new QuestAreaConnection();
        // エリアを取ってくる
        yield return Connect( areaCon );
        if (string.IsNullOrEmpty( areaCon.error ) == false) yield break;

        Dictionary<string, QuestAreaResponseData> areas = areaCon.GetResponse().areas;
        foreach (string areaId in areas.Keys)
        {
            if (areaId == "101001")
            {
                continue;
            }

            // The area key is a string, so it is turned into an int for the per-area stage
            // request.
            var stageCon = new QuestAreaConnection( StringUtil.ToInt( areaId ) );
            // ステージを取ってくる
            yield return Connect( stageCon );
            if (string.IsNullOrEmpty( stageCon.error ) == false) yield break;

            QuestStagesResponseData[] stages = stageCon.GetResponse().stages;
            foreach(QuestStagesResponseData stage in stages)
            {
                if (stage.flg_clear == "1") continue;

                int stageId = StringUtil.ToInt( stage.id );
                // 選択状態にする
                yield return Connect( new QuestStageConnection( stageId ) );
                // クエストスタート
                var startCon = new QuestStartConnection( stageId, 1, 0, 0, 0 );
                yield return Connect( startCon );
                if (string.IsNullOrEmpty( startCon.error ) == false) yield break;

                QuestStartResponse res = startCon.GetResponse();

                // クエストフィニッシュ
                yield return Connect( new QuestFinishConnection( res.log_id, 1, 35f, 870, 0, null, null, 0, 0, null, 0, 0, 0, 0, null, null, false, false, true, 0, 0, 0, 0 ) );
            }
        }
    }
}
