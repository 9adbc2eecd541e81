using System;
using System.Linq;
using Farm;
using Game;
using Game.Core.Net;
using Game.Util;
using UnityEngine;
using Xunit;

public class FarmTests {
  /// <summary>A new member past the tutorial (GAMESERVER_MEMBER_STEP; the last run's save data and bundles dropped) with the farm open in Home, as `scene Farm` opens it.</summary>
  static FarmRun OpenFarm() {
    Forget();
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER_STEP", "30");
    var run = new FarmRun();
    try { Assert.True(Engine.RunUntil(() => run.Run.activated.Contains(Constants.SCENE_TITLE) && !SceneController.isLoading, 60 * 300)); }
    finally { Environment.SetEnvironmentVariable("GAMESERVER_MEMBER_STEP", null); }
    Reopen(run);
    return run;
  }

  /// <summary>Drops what a run leaves in the game's statics: save data, player data, bundles, a reserved scene change, the system (its last date).</summary>
  static void Forget() {
    foreach (var t in new[] { typeof(SaveData), typeof(UserData), typeof(AssetBundles.AssetBundleManager) })
      foreach (var f in t.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
        if (f.GetValue(null) is System.Collections.IDictionary d) d.Clear();
        else if (f.GetValue(null) is System.Collections.IList l) l.Clear();
        else if (!f.IsInitOnly && !f.IsLiteral && !f.FieldType.IsValueType) f.SetValue(null, null);
    typeof(SceneController).GetField("reservedSceneInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    typeof(BaseSystem).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    HomeScene.SetStartMode(HomeScene.Mode.HOME);
  }

  sealed class FarmRun : IDisposable { public readonly GameRun Run = new GameRun(); public void Dispose() { Run.Dispose(); Forget(); } }

  static void Reopen(FarmRun run) {
    UnityPlayer.ChangeScene(Constants.SCENE_FARM);
    Assert.True(run.Run.RunUntilScene(Constants.SCENE_HOME));
    Engine.Run(3);
  }

  static T Find<T>(int n = 0) where T : Component { return (T)UnityPlayer.Find(typeof(T), n); }

  /// <summary>Opens the character's menu; the centre of its three contents is the character's, and it stays there.</summary>
  static CharacterMenuContent Menu(int id) {
    FarmScene.GetInstance().OnClickCharacter(id);
    Engine.Run(1);
    Assert.Equal(id, Shown(Find<CharacterMenuWindow>()));
    return Find<CharacterMenuContent>(1);
  }

  /// <summary>The character a menu or detail window has selected (its centre page's).</summary>
  static int Shown(Component window) {
    return ((FarmScene.SelectCharacterInfo)window.GetType().GetField("selectData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window)).GetCharacterData().id;
  }

  static int[] ListLevels() { return UnityEngine.Object.FindObjectsOfType<ListCharacter>().Where(c => c.characterData != null).Select(c => c.characterData.level).ToArray(); }

  [Fact]
  public void CharacterListShowsTheMembersCharactersAndItsSortIsKept() {
    using (var run = OpenFarm()) {
      Assert.Equal(new[] { 1, 1, 1, 1, 5 }, ListLevels());
      Find<CharacterListPanel>().OnClickSort();
      Find<SortWindow>().OnClickSortButtont((int)CharacterListPanel.SortKey.LEVEL);
      Find<CharacterListPanel>().OnClickDescend();
      Assert.Equal(new[] { 5, 1, 1, 1, 1 }, ListLevels());
      Assert.Equal((int)CharacterListPanel.SortKey.LEVEL, SaveData.GetInstance().characterSortKey);
      Assert.Equal((int)CharacterListPanel.SortOrder.DESCEND, SaveData.GetInstance().characterSortOrder);
      Reopen(run);
      Assert.Equal(new[] { 5, 1, 1, 1, 1 }, ListLevels());
    }
  }

  [Fact]
  public void LevelUpRaisesTheLevelAndAShortageShowsTheMessage() {
    using (var run = OpenFarm()) {
      Menu(2).OnClickLevelUp();
      var error = Find<ErrorMessage>();
      Assert.Contains("messages0", error.GetMessage());
      error.OnClickClose();
      Engine.Run(1);
      Find<CharacterMenuWindow>().OnClickClose();
      long coin = UserData.GetPlayerData().coin;
      Menu(5).OnClickLevelUp();
      Assert.True(Engine.RunUntil(() => PlayerData.GetCharacterData(5).level == 2, 600));
      Assert.Equal(50, PlayerData.GetCharacterData(5).exp);
      Assert.Equal(coin - 100, UserData.GetPlayerData().coin);
      Assert.True(Find<LevelUpDialog>().isActiveAndEnabled);
      Reopen(run);
      Assert.Contains(2, ListLevels());
    }
  }

  [Fact]
  public void LevelUpCollectsEveryFailingReason() {
    var player = UserData.GetPlayerData();
    var data = new CharacterData { master = new CharacterMaster { expPerLevel = 100 }, levelUpCoin = 300, exp = 99, trainingCourseId = 1 };
    player.coin = 299;
    Assert.Equal(ErrorMessage.ERROR_EXP | ErrorMessage.ERROR_COIN | ErrorMessage.ERROR_TRAINING, CharacterMenuContent.CheckLevelUp(data));
    data.exp = 100; data.trainingCourseId = 0; player.coin = 300;
    Assert.Equal(0, CharacterMenuContent.CheckLevelUp(data));
  }

  [Fact]
  public void EvolutionNeedsMaxLevelEveryItemAndTheCoin() {
    var data = new CharacterData { level = 4, master = new CharacterMaster { levelMax = 5, evolutionCoin = 500, evolutionItemAId = 990001, evolutionItemANum = 2 } };
    PlayerData.SetItemCount(990001, 1);
    UserData.GetPlayerData().coin = 499;
    Assert.Equal(ErrorMessage.ERROR_LEVEL_MAX | ErrorMessage.ERROR_EVOLUTION_ITEM | ErrorMessage.ERROR_COIN, DetailWindow.CheckEvolution(data));
    data.level = 5; PlayerData.SetItemCount(990001, 2); UserData.GetPlayerData().coin = 500;
    Assert.Equal(0, DetailWindow.CheckEvolution(data));
  }

  [Fact]
  public void TeamChangesAreSavedAndShownAfterReopening() {
    using (var run = OpenFarm()) {
      Find<TeamingPanel>().OnClickSwap(0);
      Assert.True(Engine.RunUntil(() => PlayerData.GetSelectTeamData().characterList[0].id == 2, 600));
      Find<TeamingPanel>().OnClickLeader(2);
      Assert.True(Engine.RunUntil(() => PlayerData.GetSelectTeamData().leaderIndex == 2, 600));
      Reopen(run);
      var team = PlayerData.GetSelectTeamData();
      Assert.Equal(new[] { 2, 1, 3 }, team.characterList.Select(c => c.id).ToArray());
      Assert.Equal(2, team.leaderIndex);
    }
  }

  [Fact]
  public void TheDetailPagesToTheNeighboursOnEitherSide() {
    using (var run = OpenFarm()) {
      var data = PlayerData.GetCharacterData(4);
      // Opened from the menu after the evolution view, whose close reopens the menu: each stays on the character.
      Menu(4).OnClickEvolution();
      Engine.Run(1);
      Find<DetailWindow>().OnClickClose();
      Engine.Run(1);
      Assert.Equal(4, Shown(Find<CharacterMenuWindow>()));
      Find<CharacterMenuContent>(1).OnClickDetail();
      var window = Find<DetailWindow>();
      var list = Find<CharacterListPanel>();
      Func<int> shown = () => Shown(window);
      for (int i = 0; i < 60; i++) { Engine.Frame(); Assert.Equal(4, shown()); }
      window.OnClickRight();
      Assert.True(Engine.RunUntil(() => shown() == list.GetNextCharacter(data, 1).GetCharacterData().id, 120));
      window.OnClickLeft();
      Assert.True(Engine.RunUntil(() => shown() == 4, 120));
      window.OnClickLeft();
      Assert.True(Engine.RunUntil(() => shown() == list.GetNextCharacter(data, -1).GetCharacterData().id, 120));
    }
  }

  [Fact]
  public void ARaceItemIsSetOnTheTeamAndTakenOff() {
    using (var run = OpenFarm()) {
      Find<TeamingPanel>().OnClickChangeItem();
      Engine.Run(1);
      Find<RaceItemWindow>().OnClickItem(910001);
      Assert.True(Engine.RunUntil(() => PlayerData.GetSelectTeamData().itemId == 910001, 600));
      Reopen(run);
      Assert.Equal(910001, PlayerData.GetSelectTeamData().itemId);
      Find<TeamingPanel>().OnClickChangeItem();
      Engine.Run(1);
      Func<int[]> rows = () => Find<RaceItemWindow>().GetComponentsInChildren<RaceItemColumn>().Select(c => c.GetData().master.id).ToArray();
      var listed = rows();
      Find<RaceItemWindow>().OnClickRemove();
      Assert.True(Engine.RunUntil(() => PlayerData.GetSelectTeamData().itemId == 0, 600));
      // Reopened, the window lists each item once, as the first time.
      Find<RaceItemWindow>().OnClickClose();
      Engine.Run(1);
      Find<TeamingPanel>().OnClickChangeItem();
      Engine.Run(1);
      Assert.Contains(910001, listed);
      Assert.Equal(listed.Distinct(), listed);
      Assert.Equal(listed, rows());
    }
  }

  [Fact]
  public void TrainingStartAndReturnGiveTheCourseExp() {
    using (var run = OpenFarm()) {
      long coin = UserData.GetPlayerData().coin, diamond = UserData.GetPlayerData().freeDiamond;
      Menu(2).OnClickTraining();
      Engine.Run(1);
      Find<TrainingInfoPane>().OnClickStart();
      Engine.Run(1);
      Find<TrainingConfirmDialog>().OnClickYes();
      Assert.True(Engine.RunUntil(() => PlayerData.GetCharacterData(2).trainingCourseId == 1, 600));
      Assert.Equal(coin - 100, UserData.GetPlayerData().coin);
      Engine.Run(3);
      Find<TrainingStartDialog>().OnClickOk();
      // The running course's time is shown under the remaining-time caption, not the course's own.
      Assert.Equal("残り時間", ShopTests.Field<UnityEngine.UI.Text>(Find<TrainingInfoPane>(), "trainingTimeLabel").text);
      Find<TrainingInfoPane>().OnClickReturn();
      Engine.Run(1);
      Find<TrainingReturnDialog>().OnClickYes();
      Assert.True(Engine.RunUntil(() => PlayerData.GetCharacterData(2).trainingCourseId == 0, 600));
      Assert.InRange(PlayerData.GetCharacterData(2).exp, 50, 100);
      Assert.Equal(diamond - 10, UserData.GetPlayerData().freeDiamond);
      Assert.True(Find<TrainingFinishDialog>().isActiveAndEnabled);
    }
  }

  [Fact]
  public void TheReturnPriceFollowsTheTimeLeft() {
    var master = new TrainingCourseMaster { time = 1800, diamond = 10 };
    Assert.Equal(5, CharacterUtil.GetReturnDiamond(master, ServerDateTime.Now.AddSeconds(900)));
    Assert.Equal(1, CharacterUtil.GetReturnDiamond(master, ServerDateTime.Now.AddSeconds(10)));
    Assert.Equal(0, CharacterUtil.GetReturnDiamond(master, ServerDateTime.Now.AddSeconds(-10)));
  }

  [Fact]
  public void EvolutionFillsTheContextAndTheEvolutionSceneShowsTheNewCharacter() {
    using (var run = OpenFarm()) {
      Menu(4).OnClickEvolution();
      Engine.Run(1);
      Find<EvolutionInfoPane>().OnClickEvolution();
      Engine.Run(1);
      Find<ConfirmDialog>().OnClickYes();
      var context = EvolutionContext.GetInstance();
      Assert.True(Engine.RunUntil(() => context.evolutionCharacterId == 100402, 600));
      Assert.Equal(100401, context.characterId);
      Assert.Equal(new[] { 800101 }, context.evolutionItemIds);
      Assert.Equal("2", context.response.rankup.new_rank);
      Assert.Equal(100402, PlayerData.GetCharacterData(4).characterId);
      Assert.Equal(1, PlayerData.GetItemCount(800101));
      UnityPlayer.ChangeScene(Constants.SCENE_EVOLUTION);
      Assert.True(run.Run.RunUntilScene(Constants.SCENE_EVOLUTION));
      var scene = Find<EvolutionScene>();
      Assert.Equal(2, scene.GetComponentsInChildren<DetailCharacter>(true).Length);
      Engine.Run(10);
      Assert.Single(scene.GetComponentsInChildren<DetailCharacter>());
    }
  }

  [Fact]
  public void TheEvolvedFormsPreviewMarksItsNewKeywordEachTimeAndLeavesTheMasterAsItIs() {
    using (var run = OpenFarm()) {
      var leader = CharacterMaster.Get(PlayerData.GetCharacterData(4).master.evolutionId).leaderSkill;
      leader.content = "スピードが{とても}上がる";
      Menu(4).OnClickEvolution();
      Engine.Run(1);
      for (int i = 0; i < 2; i++) {
        Find<EvolutionInfoPane>().OnClickShowEvolution();
        Engine.Run(1);
        Assert.Equal("スピードが<color=#17A200FF>とても</color>上がる", ShopTests.Field<UnityEngine.UI.Text>(Find<EvolutionAfterInfoPane>(), "leaderSkillText").text);
        Find<DetailWindow>().OnClickClose();
        Engine.Run(1);
      }
      Assert.Equal("スピードが{とても}上がる", leader.content);
    }
  }

  [Fact]
  public void HomeReachedFromTheFarmByAScrollComesBackActiveAfterTheMenuCloses() {
    using (var run = OpenFarm()) {
      // Scrolled to home, as a drag released towards it snaps there.
      HomeScene.GetSceneScroller().Snap(0);
      Engine.Run(2);
      Assert.Equal(HomeScene.Mode.HOME, HomeScene.GetCurrentMode());
      HomeScene.GetInstance().OnClickMenu();
      Assert.True(run.Run.RunUntilScene(Constants.SCENE_MENU));
      CommonMenuScene.GetInstance().OnClickHome();
      Assert.True(run.Run.RunUntilScene(Constants.SCENE_HOME));
      Engine.Run(2);
      Assert.True(HomeScene.GetSceneScroller().gameObject.activeSelf);
    }
  }
}
