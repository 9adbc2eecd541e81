/*
 * Runs the farm screen inside the home scene: it places the three team characters, routes taps and
 * long presses on characters to menus, the detail window or a team swap, and blurs the background
 * while the farm is inactive. A static instance, set in the constructor and cleared in Dispose,
 * backs the static helpers, so these only work while a FarmScene exists. SetupImpl must run first,
 * because it fetches the shared moving characters and scene scroller that most other methods use.
 * Swaps go to the server in ConnectSwap, and the team display refreshes only after a successful
 * reply.
 */
using System.Collections;
using System.Collections.Generic;
using Farm;
using Game.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using Game;
using UnityEngine.Events;
using Base.Ui;
using Common.Ui;
using Tutorial;

public class FarmScene : BaseMenuScene
{
    public static readonly float LONG_PRESS_TIME = 0.3f;
    /// <summary>
    /// Indexed by (int)Mode in SetTicker, so the entries must stay in the same order as the Mode
    /// enum; the EVOLUTION_AFTER slot holds 0 instead of a TickerMaster screen.
    /// </summary>
    private static readonly int[] TICKER_ID = new int[]
    {
        TickerMaster.SCREEN_FARM_MAIN                       //FARM
        ,TickerMaster.SCREEN_FARM_CHARA_LIST                //LIST
        ,TickerMaster.SCREEN_FARM_MENU                      //MENU
        ,TickerMaster.SCREEN_FARM_CHARACTER_DETAIL          //DETAIL
        ,TickerMaster.SCREEN_FARM_TRAINING                  //TRAINING
        ,TickerMaster.SCREEN_FARM_SKILLUP                   //SKILL
        ,TickerMaster.SCREEN_FARM_EVOLUTION                 //EVOLUTION
        ,0                                                  //EVOLUTION_AFTER
        ,TickerMaster.SCREEN_FARM_ITEM                      //ITEM
    };

    public enum Mode
    {
        FARM,
        LIST,
        MENU,
        DETAIL,
        TRAINING,
        SKILL,
        EVOLUTION,
        EVOLUTION_AFTER,
        ITEM,
        HOME,
    }

    /// <summary>
    /// Assigned in the constructor and set to null in Dispose; the static accessors read it without
    /// a null check unless one is shown.
    /// </summary>
    private static FarmScene instance = null;

    [SerializeField]
    private List<RectTransform> viewports;
    [SerializeField]
    private TeamSetting teamSetting;
    [SerializeField]
    private DetailWindow detailWindow;
    [SerializeField]
    private RaceItemWindow raceItemWindow;
    [SerializeField]
    private CharacterMenuWindow selectedCharacterMenu;
    [SerializeField]
    private SortWindow sortWindow;
    [SerializeField]
    private CharacterListPanel characterListPanel;
    [SerializeField]
    private DialogManager dialogManager;
    [SerializeField]
    private SelectedCharacter selectedCharacter;
    [SerializeField]
    private Sprite nothingSprite;
    [SerializeField]
    private List<Sprite> attributeIconSprites;
    [SerializeField]
    private List<Sprite> weightSprites;
    [SerializeField]
    private List<Sprite> weight2Sprites;
    [SerializeField]
    private FarmScenario farmScenario;
    [SerializeField]
    private List<GameObject> titles;

    [SerializeField]
    private UnityStandardAssets.ImageEffects.BlurOptimized blur;
    [SerializeField]
    private GameObject blurScreen;
    [SerializeField]
    private RawImage blurImage;
    [SerializeField]
    private GameObject bgView;

    [SerializeField]
    private GameObject title;

    private Mode mode;

    /// <summary>
    /// X positions of team slots 0 to 2 on the farm; movingCharacters[i] is kept at
    /// TEAM_POSITIONS[i], and SwapTeamOrder swaps list entries to keep that match.
    /// </summary>
    private static readonly Vector2[] TEAM_POSITIONS = new Vector2[]
    {
        new Vector2(13.5f, -0.3f),
        new Vector2(18f, -0.3f),
        new Vector2(22.5f, -0.3f)
    };
    /// <summary>
    /// Horizontal offset for the off-screen spot to the right of each slot, so slot 0 enters from
    /// or leaves to x = 13.5 + 20 = 33.5.
    /// </summary>
    private static readonly float OUT_X = 20f;

    private Home.SceneScroller sceneScroller;
    private List<MovingCharacter> movingCharacters;

    /// <summary>
    /// Identifies the character being picked, either as a bare character or as a slot (team plus
    /// order) in a team.
    /// </summary>
    public class SelectCharacterInfo
    {
        public CharacterData characterData;
        public TeamData teamData;
        public int teamOrder;

        public SelectCharacterInfo(CharacterData data)
        {
            characterData = data;
        }

        public SelectCharacterInfo(TeamData data, int order)
        {
            teamData = data;
            teamOrder = order;
        }

        /// <summary>
        /// A team-based pick reads teamData.characterList[teamOrder] on each call, so it returns
        /// whoever is in that slot now and not a saved character.
        /// </summary>
        public CharacterData GetCharacterData()
        {
            if(teamData != null)
            {
                return teamData.characterList[teamOrder];
            }
            else
            {
                return characterData;
            }
        }
    }
    SelectCharacterInfo selectCharacterInfo;

    /// <summary>
    /// Tracks the last value passed to SetActiveBlur, so the screen is captured only when blur goes
    /// from off to on.
    /// </summary>
    private bool IsActiveBlur;

    public FarmScene()
    {
        instance = this;
    }

    public static FarmScene GetInstance()
    {
        return instance;
    }
    public static List<RectTransform> GetViewports() { return instance.viewports; }

    /// <summary>
    /// Destroys the captured blur texture, which this class created in SetActiveBlur, before
    /// clearing the static instance.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        detailWindow.Dispose();
        CommonMenuScene.InitButtonFocus();

        if(blurImage.texture != null)
        {
            Destroy(blurImage.texture);
        }

        instance = null;
    }

    /// <summary>
    /// Does nothing unless HomeScene currently shows the farm; the after-evolution sequence runs
    /// only when the previous scene was the evolution scene.
    /// </summary>
    public override void OnShow()
    {
        if (HomeScene.GetCurrentMode() != HomeScene.Mode.FARM)
        {
            return;
        }
        base.OnShow();
        StartCoroutine(Analytics.TrackEvent(Analytics.FARM, "1", 1));

        if(HomeScene.GetPrevScene() == Constants.SCENE_EVOLUTION)
        {
            StartCoroutine(ShowAfterEvolution());
        }
    }

    /// <summary>
    /// Keeps the blur on if any farm window is still open, and restarts the shake on a pending
    /// selection so the pick stays visible after returning.
    /// </summary>
    public override void OnActivate()
    {
        if (HomeScene.GetCurrentMode() != HomeScene.Mode.FARM)
        {
            return;
        }

        base.OnActivate();

        if(!IsOpenedWindow())
        {
            SetActiveBlur(false);
        }
        if(selectCharacterInfo != null)
        {
            teamSetting.Shake(selectCharacterInfo);
        }

        SetTicker(GetMode());
    }

    /// <summary>
    /// Defers to HomeScene when one exists, because the farm is a view inside the home scene.
    /// </summary>
    public override bool IsActive()
    {
        HomeScene homeScene = HomeScene.GetInstance();
        if(homeScene == null)
        {
            return base.IsActive();
        }
        return homeScene.IsActive();
    }

    public override bool IsFront()
    {
        HomeScene homeScene = HomeScene.GetInstance();
        if(homeScene == null)
        {
            return base.IsFront();
        }
        return homeScene.IsFront();
    }

    public static void Active()
    {
        if (instance == null) return;
        instance.OnActivate();
    }

    /// <summary>
    /// When the farm is not the current home mode, only an open dialog is closed and the blur is
    /// left as it is.
    /// </summary>
    public override void OnDeactivate()
    {
        if(HomeScene.GetCurrentMode() != HomeScene.Mode.FARM)
        {
            if(dialogManager.IsActive())
            {
                dialogManager.Close();
            }
            return;
        }

        base.OnDeactivate();

        SetActiveBlur(true);
    }

    public static void Deactive()
    {
        if (instance == null) return;
        instance.OnDeactivate();
    }

    /// <summary>
    /// Plays the experience animation under a UI lock first, then reports a rank-up, parsing
    /// new_rank as an int for one analytics call and passing the raw string to the other, and opens
    /// the rank-up dialog.
    /// </summary>
    IEnumerator ShowAfterEvolution()
    {
        var context = EvolutionContext.GetInstance();

        if(context.isExpAcquisition)
        {
            using (new UiLocker())
            {
                SoundPlayer.PlaySe(SoundConstants.SE_SKILL_08);
                yield return StartCoroutine(CommonMenuScene.PlayExpAcquisitionAnimation());
            }
        }

        if(context.response.rankup != null)
        {

            int new_rank = int.Parse(context.response.rankup.new_rank);
            Analytics.RankUpTrackEvent(new_rank); //Enviando evento de rank up do player
            Analytics.SetTapjoyCohortVariable(Analytics.PLAYER_RANK, context.response.rankup.new_rank); //Enviando informações sobre rank up do player

            dialogManager.OpenRankupDialog(context.response);
        }
    }

    /// <summary>
    /// Requires an existing instance, as does listSet.
    /// </summary>
    public static void Setup()
    {
        instance.SetupImpl();
    }

    public static void listSet()
    {
        instance.listSetup();
    }
    private void listSetup()
    {
        characterListPanel.Setup();
        teamSetting.RefreshList();
    }

    /// <summary>
    /// Order matters: movingCharacters and sceneScroller must be fetched before the character
    /// placement and scroll listener below use them. Every window starts hidden and the selection
    /// is cleared; placement, title and scenario start only if the scroller is already on the farm
    /// view.
    /// </summary>
    void SetupImpl()
    {
        movingCharacters = HomeScene.GetMovingCharacters();
        teamSetting.Init();

        sceneScroller = HomeScene.GetSceneScroller();
        sceneScroller.onChange.AddListener(OnScrollFinished);

        selectCharacterInfo = null;
        selectedCharacter.gameObject.SetActive(false);
        detailWindow.gameObject.SetActive(false);
        selectedCharacterMenu.gameObject.SetActive(false);
        sortWindow.gameObject.SetActive(false);
        dialogManager.gameObject.SetActive(false);

        SetActiveBlur(false);

        if (sceneScroller.GetCurrentView() == HomeScene.Mode.FARM)
        {
            SetupCharacterPosition();
            InitAnimationTitle();
            SetTicker(Mode.FARM);
            farmScenario.Run();
        }
    }

    /// <summary>
    /// Uses activeInHierarchy, so a window whose parent is inactive counts as closed; isTeamWindows
    /// uses activeSelf and also checks selectedCharacter.
    /// </summary>
    private bool IsOpenedWindow()
    {
        if (detailWindow.gameObject.activeInHierarchy) return true;
        if (selectedCharacterMenu.gameObject.activeInHierarchy) return true;
        if (raceItemWindow.gameObject.activeInHierarchy) return true;
        if (sortWindow.gameObject.activeInHierarchy) return true;

        return false;
    }

    public bool IsOpenStatusUpDialog()
    {
        return dialogManager.IsOpenLevelUpDialog() || dialogManager.IsOpenRankUpDialog();
    }

    public bool IsSortWindowAcitve()
    {
       return sortWindow.gameObject.activeInHierarchy;
    }

    public static void CloseTrainingFinishDialog()
    {
        if (instance == null)
        {
            return;
        }

        instance.dialogManager.CloseTrainingFinishDialog();
    }

    /// <summary>
    /// Scrolling back onto the farm clears the ticker and replays the walk-in; scrolling elsewhere
    /// only moves the team list to its top position.
    /// </summary>
    void OnScrollFinished()
    {
        var view = sceneScroller.GetCurrentView();

        if (view == HomeScene.Mode.FARM)
        {
            TickerController.RemoveTickerMessage();
            StartCoroutine(ResetFarm());
        }
        else
        {
            teamSetting.SetTopPosition();
        }
    }

    /// <summary>
    /// Characters walk in from where they are (fromRace is false), and the ticker and scenario
    /// restart only after the longest move has finished.
    /// </summary>
    IEnumerator ResetFarm()
    {
        Refresh();
        teamSetting.InitPosition();

        yield return StartCoroutine(MoveFrom(false));

        SetTicker(Mode.FARM);
        farmScenario.Run();
    }

    public static GameObject GetUiCharacterPrefab(int id)
    {
        return HomeScene.GetUiCharacterPrefab(id);
    }

    /// <summary>
    /// Item id 0 means no item and returns the placeholder sprite.
    /// </summary>
    public static Sprite GetRaceItemSprite(int id)
    {
        if (id == 0)
        {
            return instance.nothingSprite;
        }
        else
        {
            return AssetData.GetItemIcon(id);
        }
    }

    /// <summary>
    /// Ids are 1-based: id 1 maps to attributeIconSprites[0]. The weight sprite getters below use
    /// the same offset.
    /// </summary>
    public static Sprite GetAttributeIconSprite(int id)
    {
        return instance.attributeIconSprites[id - 1];
    }

    public static Sprite GetWeightSprite(int type)
    {
        return instance.weightSprites[type - 1];
    }

    public static Sprite GetWeight2Sprite(int type)
    {
        return instance.weight2Sprites[type - 1];
    }

    public static void SetEnabledSceneChange(bool b)
    {
        instance.sceneScroller.SetEnabled(b);
    }
    
    /// <summary>
    /// Hides every title and then shows titles[(int)mode], so the titles list must follow the Mode
    /// enum order.
    /// </summary>
    public void SetTitle(Mode mode, bool isActive = true)
    {
        title.SetActive(isActive);

        var i = (int)mode;

        for (var index = 0; index < titles.Count; index++)
        {
            titles[index].SetActive(false);
        }
        
        titles[i].SetActive(true);
    }

    public void SetActiveAnimationTitle()
    {
        ActiveAnimationTitle();
    }

    /// <summary>
    /// Ignored while HomeScene is on another mode, so the farm never overwrites another screen's
    /// ticker.
    /// </summary>
    public void SetTicker(Mode mode)
    {
        if (HomeScene.GetCurrentMode() != HomeScene.Mode.FARM) return;
        TickerController.SetTickerMessage(TICKER_ID[(int)mode]);
    }

    public void SetMode(Mode mode)
    {
        this.mode = mode;
    }

    public Mode GetMode()
    {
        return mode;
    }

    /// <summary>
    /// The farm counts as centred when the first viewport's anchored x is approximately 0.
    /// </summary>
    public bool IsCenter()
    {
        return Mathf.Approximately(viewports[0].anchoredPosition.x, 0);
    }

    /// <summary>
    /// Training completion is checked only when the home scene is active with no loading screen,
    /// the detail window is in TRAINING mode, and no dialog is open.
    /// </summary>
    public bool CanCheckFinishTraining()
    {
        if (LoadingScreen.IsVisible()) return false;
        if(SceneManager.GetActiveScene().name != Constants.SCENE_HOME) return false;

        if (detailWindow.GetMode() != Mode.TRAINING) return false;
        if (dialogManager.IsActive()) return false;

        return true;
    }

    public void Refresh()
    {
        teamSetting.Refresh();
        detailWindow.Refresh();
        selectedCharacterMenu.Refresh();
    }

    public void RefreshTeamSetting()
    {
        teamSetting.Refresh();
    }

    public FarmScenario FarmScenario
    {
        get { return farmScenario; }
    }

    /// <summary>
    /// Closes every farm window and the selection through Initialize, then snaps the scroller to
    /// view 0.
    /// </summary>
    public static void GoHome()
    {
        instance.Initialize();
        instance.sceneScroller.Snap(0);
    }

    /// <summary>
    /// Sets the start mode to HOME, so a later SetupCharacterPosition will not treat the next entry
    /// as a return from a race.
    /// </summary>
    void Initialize()
    {
        teamSetting.StopShake();
        selectCharacterInfo = null;
        selectedCharacter.gameObject.SetActive(false);
        CommonMenuScene.GetInstance().OnHide();
        detailWindow.SetClose();
        raceItemWindow.SetClose();
        selectedCharacterMenu.Close();
        sortWindow.gameObject.SetActive(false);
        dialogManager.Close();
        SetActiveBlur(false);
        InactiveEffect();
        HomeScene.SetStartMode(HomeScene.Mode.HOME);
    }

    /// <summary>
    /// Scene changes stay disabled and the UI locked while the characters walk off to the right;
    /// the race menu loads only after the longest walk time returned by MoveRightPosition.
    /// </summary>
    IEnumerator GotoRaceMenu()
    {
        SetEnabledSceneChange(false);

        using (new UiLocker())
        {
            var time = MoveRightPosition();
            yield return new WaitForSeconds(time);

            ChangeScene(Constants.SCENE_RACE_MENU, false, false);
        }
    }

    public static void GotoEvolution()
    {
        instance.ChangeScene(Constants.SCENE_EVOLUTION, true, false);
    }

    public void OnClickHome()
    {
        SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
        HomeScene.GetInstance().GoHome();
    }

    public void OnClickRace()
    {
        SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
        StartCoroutine(GotoRaceMenu());
    }

    /// <summary>
    /// True only when each of the three characters' x is approximately its slot x; y is not
    /// compared.
    /// </summary>
    bool IsTeamPosition()
    {
        for (int i = 0; i < 3; i++)
        {
            if (!Mathf.Approximately(movingCharacters[i].GetPos().x, TEAM_POSITIONS[i].x))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns from the listed scenes count only if the start mode is FARM, and in that case the
    /// characters are first placed off-screen and walk in.
    /// </summary>
    void SetupCharacterPosition()
    {
        var isRacePosition =    //レース画面から
            HomeScene.GetStartMode() == HomeScene.Mode.FARM 
            &&
            (
                HomeScene.GetPrevScene() == Constants.SCENE_RACE_MENU
                || HomeScene.GetPrevScene() == Constants.SCENE_QUEST
                || HomeScene.GetPrevScene() == Constants.SCENE_EVENT_MENU
                || HomeScene.GetPrevScene() == Constants.SCENE_FRIEND_RACE_MENU
                || HomeScene.GetPrevScene() == Constants.SCENE_ARENA
                || HomeScene.GetPrevScene() == Constants.SCENE_EVOLUTION
            );

        StartCoroutine(MoveFrom(isRacePosition));
    }

    /// <summary>
    /// When fromRace is true, each character is first placed at slot x + OUT_X, for example slot 1
    /// at 38. The wait is the longest MoveTo time, so the lock lasts until the slowest character
    /// arrives.
    /// </summary>
    IEnumerator MoveFrom(bool fromRace)
    {
        using (new UiLocker())
        {
            var time = 0f;
            SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);

            for (int i = 0; i < 3; i++)
            {
                var character = movingCharacters[i];
                if (fromRace)
                {
                    character.SetPos(TEAM_POSITIONS[i].x + OUT_X, TEAM_POSITIONS[i].y);
                }
                var tmp = character.MoveTo(TEAM_POSITIONS[i], HomeScene.Mode.FARM, true);
                if (tmp > time)
                {
                    time = tmp;
                }
            }

            yield return new WaitForSeconds(time);
        }
    }

    /// <summary>
    /// Keeps each character's current y and sends it to slot x + OUT_X; returns the longest move
    /// time so the caller can wait it out.
    /// </summary>
    float MoveRightPosition()
    {
        float time = 0;
        SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);

        for (int i = 0; i < 3; i++)
        {
            var character = movingCharacters[i];
            Vector2 pos = character.GetPos();
            pos.x = TEAM_POSITIONS[i].x + OUT_X;
            var tmp = character.MoveTo(pos, HomeScene.Mode.RACE_MENU, false);
            if (tmp > time)
            {
                time = tmp;
            }
        }

        return time;
    }

    public void SetTeamCharacter(int index, CharacterData data)
    {
        movingCharacters[index].SetCharacter(data);
    }

    /// <summary>
    /// Index must leave room for index + 1, so 0 or 1. With index 0, the character at 13.5 walks to
    /// 18 and the one at 18 walks to 13.5; the list entries are then swapped so movingCharacters[i]
    /// again matches slot i.
    /// </summary>
    public void SwapTeamOrder(int index)
    {
        var pos1 = movingCharacters[index].GetPos();    //下げるキャラクター
        pos1.x = TEAM_POSITIONS[index + 1].x;
        var pos2 = movingCharacters[index + 1].GetPos();    //上げるキャラクタ
        pos2.x = TEAM_POSITIONS[index].x;

        SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);
        movingCharacters[index].MoveTo(pos1, HomeScene.Mode.FARM, false);
        movingCharacters[index + 1].MoveTo(pos2, HomeScene.Mode.FARM, false);

        var tmp = movingCharacters[index];
        movingCharacters[index] = movingCharacters[index + 1];
        movingCharacters[index + 1] = tmp;
    }

    /// <summary>
    /// Y is an offset added to each slot's own y, so passing 0 puts the characters back at y =
    /// -0.3.
    /// </summary>
    public void SetCharacterPositionY(float y)
    {
        for (int i = 0; i < 3; i++)
        {
            movingCharacters[i].SetPos(movingCharacters[i].GetPos().x, y + TEAM_POSITIONS[i].y);
        }
    }

    public static void SetCharacterTeamPosition()
    {
        instance.SetCharacterPositionY(0);
    }

    public static Sprite GetCharacterIcon(int id)
    {
        return AssetData.GetCharacterIcon(id);
    }

    public bool IsSelectingCharacter()
    {
        return selectCharacterInfo != null;
    }

    /// <summary>
    /// A team pick moves the team setting to its list-top position, and a list pick to its top
    /// position; either way the picked character shakes until the pick is resolved.
    /// </summary>
    public void SetSelectedCharacter(SelectCharacterInfo info)
    {
        selectCharacterInfo = info;
        selectedCharacter.SetSelectCharacter(info);
        selectedCharacterMenu.OnClickClose();

        if(info.teamData != null)
        {
            teamSetting.SetListTopPosition();
        }
        else
        {
            teamSetting.SetTopPosition();
        }

        teamSetting.Shake(info);
    }

    /// <summary>
    /// Cancelling reopens the menu for the picked character, so the user returns to where the pick
    /// started.
    /// </summary>
    public void CanselSelectCharacter()
    {
        if (selectCharacterInfo == null) return;
        selectedCharacterMenu.Open(selectCharacterInfo);
        teamSetting.StopShake();
        selectCharacterInfo = null;
    }

    /// <summary>
    /// With a pick pending, a click swaps the clicked slot with it. SwapCharacter reads
    /// selectCharacterInfo, so it must run before the field is cleared below. Without a pick, the
    /// character menu opens.
    /// </summary>
    public void OnClickTeamCharacter(int id, int order)
    {
        if (IsScrolling()) return;

        var info = new SelectCharacterInfo(PlayerData.GetTeamData(id), order);
        if (selectCharacterInfo != null)
        {
            selectedCharacter.gameObject.SetActive(false);
            teamSetting.SetTopPosition();
            SwapCharacter(info);
        }
        else
        {
            selectedCharacterMenu.Open(info);
        }
        selectCharacterInfo = null;
    }

    /// <summary>
    /// While a pick is pending, a long press acts as a click and swaps; otherwise it opens the
    /// detail window.
    /// </summary>
    public void OnLongPressTeamCharacter(int id, int order)
    {
        if (IsScrolling()) return;

        if (selectCharacterInfo != null)
        {
            OnClickTeamCharacter(id, order);
        }
        else
        {
            var info = new SelectCharacterInfo(PlayerData.GetTeamData(id), order);
            detailWindow.Open(info, Mode.DETAIL);
        }
    }

    public void OnClickCharacter(int id)
    {
        if (IsScrolling()) return;

        var info = new SelectCharacterInfo(PlayerData.GetCharacterData(id));
        if (selectCharacterInfo != null)
        {
            selectedCharacter.gameObject.SetActive(false);
            teamSetting.SetTopPosition();
            SwapCharacter(info);
        }
        else
        {
            selectedCharacterMenu.Open(info);
        }
        selectCharacterInfo = null;
    }

    public void OnLongPressCharacter(int id)
    {
        if (IsScrolling()) return;

        if (selectCharacterInfo != null)
        {
            OnClickCharacter(id);
        }
        else
        {
            var info = new SelectCharacterInfo(PlayerData.GetCharacterData(id));
            detailWindow.Open(info, Mode.DETAIL);
        }
    }

    /// <summary>
    /// Taps are ignored while the scene scroller is snapping or the team list is scrolling.
    /// </summary>
    bool IsScrolling()
    {
        if (sceneScroller.GetIsSnapping()) return true;
        if (teamSetting.IsScrolling()) return true;
        return false;
    }

    /// <summary>
    /// Passes the clicked character as id1 and the picked one as id2 to ConnectSwap.
    /// </summary>
    void SwapCharacter(SelectCharacterInfo target)
    {
        var id2 = target.GetCharacterData().id;
        var id1 = selectCharacterInfo.GetCharacterData().id;

        Swap(id2, id1);
    }

    void Swap(int id1, int id2)
    {
        StartCoroutine(ConnectSwap(id1, id2));
    }

    /// <summary>
    /// Builds the unit change request for the selected team, and a slot left null is not named in
    /// the request. If id2 is not in the team, id2 fills id1's slot: with team [10,20,30], id1 20
    /// and id2 99, only character_id2 is "99", and leader is "99" only if leaderIndex is 1. If id1
    /// is not in the team, id1 fills id2's slot the same way. If both are members they trade slots
    /// and no leader is sent.
    /// </summary>
    IEnumerator ConnectSwap(int id1, int id2)
    {
        Debug.Log("ConnectSwap");
        string character_id1 = null;
        string character_id2 = null;
        string character_id3 = null;
        string leader_character_id = null;

        var teamData = PlayerData.GetSelectTeamData();

        var index1 = teamData.characterList.FindIndex(c => c.id == id1);
        var index2 = teamData.characterList.FindIndex(c => c.id == id2);

        if(index2 < 0)
        {
            character_id1 = index1 == 0 ? id2.ToString() : null;
            character_id2 = index1 == 1 ? id2.ToString() : null;
            character_id3 = index1 == 2 ? id2.ToString() : null;
            leader_character_id = index1 == teamData.leaderIndex ? id2.ToString() : null;
        }
        else if(index1 < 0)
        {
            character_id1 = index2 == 0 ? id1.ToString() : null;
            character_id2 = index2 == 1 ? id1.ToString() : null;
            character_id3 = index2 == 2 ? id1.ToString() : null;
            leader_character_id = index2 == teamData.leaderIndex ? id1.ToString() : null;
        }
        else
        {
            character_id1 = index1 == 0 ? id2.ToString() : index2 == 0 ? id1.ToString() : null;
            character_id2 = index1 == 1 ? id2.ToString() : index2 == 1 ? id1.ToString() : null;
            character_id3 = index1 == 2 ? id2.ToString() : index2 == 2 ? id1.ToString() : null;
        }

        var con = new UnitChangeConnection(teamData.id, character_id1, character_id2, character_id3, leader_character_id, null);
        con.Connect();
        while (!con.isDone) yield return null;

        // On success the reply is applied to player data. Characters reload only when someone came
        // from outside the team, and the team display refreshes only if no exception was raised.
        if (string.IsNullOrEmpty(con.error) && con.responseCode == Constants.HTTP_OK)
        {
            UserData.GetPlayerData().SetUnitResponse(con.GetResponse().unit);

            if(index1 < 0 || index2 < 0)
            {
                yield return StartCoroutine(HomeScene.ReloadCharacters());
            }

            if(!BaseSystem.ExistsException())
            {
                teamSetting.Refresh();
                farmScenario.CompleteUnitChange();
            }
        }
        else if(BaseSystem.GetException() == null)
        {
            BaseSystem.SetException(new System.Exception());
        }

        HandlingException();
    }

    /// <summary>
    /// True during the tutorial (step below the tutorial length), or while a MessageBox or
    /// RankUpEffect exists under this scene.
    /// </summary>
    public bool isOpen() {
        var messageBoxes = GetComponentsInChildren<MessageBox>();
        var rankUpEffect = GetComponentInChildren<RankUpEffect>();

        return    
            UserData.GetPlayerData().step < TutorialScreen.Instance.GetStepLength()
            || messageBoxes.Length > 0
            || rankUpEffect != null;
    }

    public bool isTeamWindows(){
        return raceItemWindow.gameObject.activeSelf
                        || detailWindow.gameObject.activeSelf
                        || selectedCharacterMenu.gameObject.activeSelf
                        || selectedCharacter.gameObject.activeSelf
                        || sortWindow.gameObject.activeSelf;
    }

    /// <summary>
    /// Returns null when no farm scene exists, so callers must handle a missing dialog.
    /// </summary>
    public static TrainingFinishDialog OpenTrainingFinishDialog(string imagePath, int prevExp, CharacterData data, TrainingCourseMaster master, TrainingEndResponse.TrainingResult result, int campaignParam = 0)
    {
        if (instance == null) return null;
        return instance.dialogManager.OpenTrainingFinishDialog(imagePath, prevExp, data, master, result, campaignParam);
    }

    /// <summary>
    /// Only the off-to-on change captures a new screenshot from the home blur camera and this blur
    /// camera, destroying the previous texture first. Every call shows or hides the blur screen and
    /// does the opposite to both background views.
    /// </summary>
    public void SetActiveBlur(bool b)
    {
        if(!IsActiveBlur && b)
        {
            if(blurImage.texture != null)
            {
                Destroy(blurImage.texture);
            }

            var camera = blur.GetComponent<Camera>();
            blurImage.texture = ScreenUtil.CaptureScreen(blur, new Camera[] { HomeScene.GetBlurCamera(), camera });
        }

        bgView.SetActive(!b);
        HomeScene.GetInstance().SetActiveBg(!b);

        blurScreen.SetActive(b);
        IsActiveBlur = b;
    }
}
