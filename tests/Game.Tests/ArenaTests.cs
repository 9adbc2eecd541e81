using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Arena;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ArenaTests : IDisposable {
  /// <summary>Each test runs with the server's clock at 13:00 (inside the arena hours); after it, the real clock and an empty Photon cloud.</summary>
  public void Dispose() {
    Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK", null);
    PhotonNetwork.Reset();
  }

  /// <summary>A fresh start (member seeded with GAMESERVER_MEMBER, tutorial done), then Quest (its first-entry loads: units,
  /// items) and the scene opened as the editor plays them.</summary>
  static GameRun Open(string member, string scene) {
    GameRun.ResetGame();
    PhotonNetwork.Reset();
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", "{\"step\":30" + member + "}");
    Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK", "13:00");
    var run = new GameRun();
    Assert.True(run.RunUntilScene(Game.Constants.SCENE_TITLE));
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", null);
    foreach (var name in new[] { "Quest", scene }) {
      SceneController.ChangeScene(name);
      Assert.True(run.RunUntilScene(name));
      Engine.Run(3f);
    }
    return run;
  }

  static T Field<T>(object o, string name) {
    for (var t = o.GetType(); t != null; t = t.BaseType) {
      var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
      if (f != null) return (T)f.GetValue(o);
    }
    throw new ArgumentException(name);
  }

  static JsonObject Member(GameRun run) {
    return JsonNode.Parse(File.ReadAllText(Path.Combine(run.dataDir, "gameserver.json")))["members"][0].AsObject();
  }

  /// <summary>Arena opened, its first-visit help closed (as its OK button does).</summary>
  static GameRun OpenArena(string member = "") {
    var run = Open(member.Contains("trophy") ? member : ",\"trophy\":120,\"num_trophy\":150" + member, "Arena");
    foreach (var h in UnityEngine.Object.FindObjectsOfType<Tutorial.HelpScreen>()) if (Field<GameObject>(h, "frame").activeSelf) h.OnClickOkButton();
    Engine.Run(1f);
    return run;
  }

  static ArenaScene Arena { get { return ArenaScene.GetInstance(); } }
  static MatchingLobby Lobby { get { return Field<MatchingLobby>(Arena, "matchingLobby"); } }
  static bool Shown(object o, string field) { var v = Field<object>(o, field); return (v as GameObject ?? ((Component)v).gameObject).activeInHierarchy; }

  [Fact]
  public void ArenaMenuShowsRankTrophiesStaminaAndHours() {
    using (var run = OpenArena()) {
      var menu = Field<MainMenu>(Arena, "mainMenu");
      Assert.True(menu.gameObject.activeInHierarchy);
      Assert.Equal("120", Field<Text>(menu, "trophyCount").text);
      Assert.Equal("5/5", Field<Text>(menu, "rewardCount").text);
      Assert.Equal("12:00～23:00", Field<Text>(menu, "openTimeText").text);
      Assert.Equal(2, ArenaData.GetCurrentArenaRank());
    }
  }

  [Fact]
  public void CreateRoomShowsItsIdAndWaits() {
    using (var run = OpenArena()) {
      Arena.OnClickCreateRoomButton();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      Engine.Run(2f);
      var id = Field<Text>(Lobby, "roomId").text;
      Assert.Matches("^[0-9]{5}$", id);
      Assert.Equal(id, PhotonNetwork.room.Name);
      Assert.True(Shown(Lobby, "roomIdWindow"));
      Assert.Equal(1, PhotonNetwork.room.PlayerCount);
      Assert.Equal(MatchingLobby.PlayerMatchingState.CREATED_FRIENDROOM, (MatchingLobby.PlayerMatchingState)PhotonNetwork.room.CustomProperties["matchingState"]);
    }
  }

  [Fact]
  public void RandomMatchingWithNobodyTimesOut() {
    using (var run = OpenArena()) {
      Arena.OnClickRandomMatchingButton();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      float made = Time.time;
      Assert.Equal(MatchingLobby.PlayerMatchingState.WAIT_TEAMMATE, (MatchingLobby.PlayerMatchingState)PhotonNetwork.room.CustomProperties["matchingState"]);
      Assert.True(Engine.RunUntil(() => Shown(Lobby, "timeoutDialog"), 60 * 60));
      Assert.InRange(Time.time - made, SettingMaster.Get<float>("ARENA_RANDOM_ROOM_TIMEOUT"), SettingMaster.Get<float>("ARENA_RANDOM_ROOM_TIMEOUT") + 1);
      Engine.Run(1f);
      Assert.Null(PhotonNetwork.room);
    }
  }

  [Fact]
  public void WrongRoomIdIsRefused() {
    using (var run = OpenArena()) {
      Arena.OnClickJoinRoomButton();
      var input = Field<InputRoomId>(Arena, "inputRoomId");
      foreach (var d in new[] { 1, 2, 3, 4, 5 }) input.OnClickNumberButton(d);
      input.OnClickJoinButton();
      Assert.True(Engine.RunUntil(() => Arena.notFoundRoomDialog.gameObject.activeInHierarchy, 600));
      Assert.Null(PhotonNetwork.room);
      Assert.False(input.gameObject.activeSelf);
    }
  }

  [Fact]
  public void RandomMatchingJoinsOnlyARoomWhoseTrophyRangeHoldsThePlayer() {
    using (var run = OpenArena()) {
      Func<string, int, ExitGames.Client.Photon.Hashtable> room = (owner, rate) => new ExitGames.Client.Photon.Hashtable {
        { "matchingState", MatchingLobby.PlayerMatchingState.WAIT_TEAMMATE }, { "arenaRank", 2 }, { MatchingLobby.ROOM_KEY_PLAYER_ID, owner },
        { "playerRate", rate }, { "nowRateMax", rate + 100 }, { "nowRateMin", rate - 100 } };
      PhotonNetwork.AddRemotePlayer("far", null, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = room("901", 300) }, Arena.arenaLobby);
      PhotonNetwork.AddRemotePlayer("near", null, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = room("902", 200) }, Arena.arenaLobby);
      Engine.Run(0.5f);
      Arena.OnClickRandomMatchingButton();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      Assert.Equal("near", PhotonNetwork.room.Name);
      Assert.Equal(2, PhotonNetwork.room.PlayerCount);
    }
  }

  [Fact]
  public void StaminaRefillWithDiamondsStartsTheMatching() {
    using (var run = OpenArena(",\"arena_stamina\":0,\"diamond_free\":100")) {
      Arena.OnClickCreateRoomButton();
      var warning = Field<RewardWarning>(Arena, "rewardWarning");
      Assert.True(warning.gameObject.activeInHierarchy);
      Assert.True(Field<Button>(warning, "usePiyoDiamondButton").interactable);
      Arena.OnClickUseDiamondButton();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      var m = Member(run);
      Assert.Equal(5, (int)m["arena_stamina"]);
      Assert.Equal(95, (int)m["diamond_free"]);
      Assert.True(ArenaData.GetInstance().flagReward);
    }
  }

  [Fact]
  public void StaminaRefillWithoutDiamondsShowsTheShortage() {
    using (var run = OpenArena(",\"arena_stamina\":0,\"diamond_free\":3")) {
      Arena.OnClickCreateRoomButton();
      var warning = Field<RewardWarning>(Arena, "rewardWarning");
      Assert.True(warning.gameObject.activeInHierarchy);
      Assert.False(Field<Button>(warning, "usePiyoDiamondButton").interactable);
      Assert.Equal(Color.red, Field<Text>(warning, "piyoDiamondCount").color);
      Arena.OnClickUseDiamondButton();
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("エラーが発生しました"), 600));
      Assert.Equal(0, (int)Member(run)["arena_stamina"]);
      Assert.Null(PhotonNetwork.room);
    }
  }

  [Fact]
  public void ArenaHoursFollowTheSettings() {
    using (var run = OpenArena()) {
      var data = ArenaData.GetInstance();
      Func<string, bool> over = hhmm => { Game.Core.Net.ServerDateTime.SetNow(DateTime.Today.ToString("yyyyMMdd") + hhmm + "00"); return data.IsArenaOverTime(); };
      Assert.True(over("1159"));
      Assert.False(over("1200"));
      Assert.False(over("2259"));
      Assert.True(over("2300"));
      Assert.True(over("0200"));
      Arena.OnClickRandomMatchingButton();
      Assert.True(Shown(Arena, "arenaOverTimeDialog"));
      Assert.Null(PhotonNetwork.room);
    }
  }

  static T Call<T>(Game.Core.Net.BaseTokenConnection con) where T : Game.Core.Net.BaseResponse {
    con.Connect();
    Assert.True(Engine.RunUntil(() => con.isDone, 600));
    return (T)Field<Game.Core.Net.BaseResponse>(con, "responseObject");
  }

  /// <summary>An arena race of the pair (ranks as given) from /v1/arena/start to /v1/arena/finish, through the game's connections.</summary>
  static Game.Core.Net.ArenaFinishResponse Race(string arenaId, int rank, int partner, int o1, int o2) {
    var start = Call<Game.Core.Net.ArenaStartResponse>(new Game.Core.Net.ArenaStartConnection(arenaId, "0", "0", "0", "0", "0", "0", "1", "1", "1"));
    return Call<Game.Core.Net.ArenaFinishResponse>(new Game.Core.Net.ArenaFinishConnection(start.log_id, rank.ToString(), partner.ToString(), o1.ToString(), o2.ToString(),
      "60", "61", "62", "63", "0", "0", "0", "0", null, null, 0, false, false));
  }

  [Fact]
  public void TrophiesPastAnArenasBoundsMoveTheMemberOnceWithTheFirstArrivalReward() {
    using (var run = OpenArena(",\"trophy\":80")) {
      Assert.Equal(1, ArenaData.GetCurrentArenaRank());
      var won = Race("1", 1, 3, 2, 4);
      Assert.Equal("80", won.result.before_trophy);
      Assert.Equal("110", won.result.trophy);
      Assert.Equal("0", won.result.flg_12_finish);
      var moved = Call<Game.Core.Net.ArenaResponse>(new Game.Core.Net.ArenaConnection());
      Assert.Equal("2", moved.current_arena_id);
      Assert.Equal("1", moved.arena_transition.before_arena_id);
      Assert.Equal("1", moved.arena_transition.is_first);
      Assert.Equal("900101", moved.arena_transition.first_reward.reward1.data_id);
      Assert.Null(Call<Game.Core.Net.ArenaResponse>(new Game.Core.Net.ArenaConnection()).arena_transition);
      var lost = Race("2", 3, 4, 1, 2);
      Assert.Equal("95", lost.result.trophy);
      var back = Call<Game.Core.Net.ArenaResponse>(new Game.Core.Net.ArenaConnection());
      Assert.Equal("1", back.current_arena_id);
      Assert.Equal("0", back.arena_transition.is_first);
      Assert.Equal(100 + 10, (int)Member(run)["diamond_free"]);
      Assert.Equal(5 - 2, (int)Member(run)["arena_stamina"]);
    }
  }

  [Fact]
  public void AOneTwoFinishIsFlaggedAndALossNeverTakesTrophiesBelowZero() {
    using (var run = OpenArena(",\"trophy\":5")) {
      var lost = Race("1", 3, 4, 1, 2);
      Assert.Equal("0", lost.result.trophy);
      Assert.Equal("1", lost.result.flg_12_finish_block);
      var won = Race("1", 2, 1, 3, 4);
      Assert.Equal("1", won.result.flg_12_finish);
      Assert.Equal("30", won.result.trophy);
      ArenaResultData.GetInstance().SetFinishResponse(won);
      Assert.Equal(30, ArenaResultData.GetInstance().trophy);
      Assert.True(ArenaResultData.GetInstance().isOneTwoFinish);
    }
  }

  /// <summary>Another member on the game server (a new account), as the other seats of a room are.</summary>
  static string NewMember(GameRun run) {
    var api = Environment.GetEnvironmentVariable("UNITY_HOST_MAP").Split(';')[0].Split('=')[1];
    new System.Net.Http.HttpClient().PostAsync(api + "/v1/initialize", new System.Net.Http.StringContent("")).Result.EnsureSuccessStatusCode();
    return JsonNode.Parse(File.ReadAllText(Path.Combine(run.dataDir, "gameserver.json")))["members"].AsArray().Last()["id"].ToString();
  }

  [Fact]
  public void AnArenaRaceStartedInTheLobbyRunsOverTheRoomToTheFinishAndItsResult() {
    using (var run = OpenArena(",\"trophy\":80")) {
      Arena.OnClickCreateRoomButton();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      Engine.Run(2f);
      // A room of four seats: this client (seat 1, the host) and three test-added players, each a member of the server.
      PhotonNetwork.room.MaxPlayers = 4;
      foreach (var n in new[] { 2, 3, 4 }) {
        var props = new ExitGames.Client.Photon.Hashtable();
        foreach (var kv in PhotonNetwork.player.CustomProperties) props[kv.Key] = kv.Value;
        props["id"] = NewMember(run); props["name"] = "racer" + n; props["playerNum"] = n; props["readyRace"] = true;
        PhotonNetwork.AddRemotePlayer(PhotonNetwork.room.Name, props);
      }
      Engine.Run(1f);
      Field<PhotonView>(Lobby, "view").ReceiveRpc("StartArenaRace");
      // The lobby's change into the race is stopped by the service-end check (in force); the race is opened as `scene Race` does.
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("タイトルへ戻ります"), 600));
      var data = ArenaData.GetInstance();
      Assert.Equal(GameController.NetworkType.ARENA_SERVER, UserData.GetRaceData().type);
      Assert.Equal(1, (int)data.myPropatie["playerNum"]);
      Assert.Equal(4, data.customPropaties.Count);
      Assert.Equal(1, data.minMemberArenaRank);
      Assert.NotNull(data.response.partner.profile);
      Assert.Equal(data.response.log_id, (string)Member(run)["arena"]["log_id"]);
      var race = OpenRace(run);
      Assert.True(Engine.RunUntil(() => Mirror() || race.isStarted, 60 * 60));
      Assert.Equal(new[] { 1, 2, 3, 4 }, race.GetPlayers().Select(p => p.id).OrderBy(i => i));
      Assert.Equal(new[] { 1 }, race.GetPlayers().Where(p => p.IsMine()).Select(p => p.id));
      Assert.Same(race.GetMyPlayer(), data.player);
      Assert.True(data.existPartner && data.existOpponent1 && data.existOpponent2);
      float x0 = race.GetMyPlayer().transform.localPosition.x;
      Engine.Run(3f);
      Assert.True(race.GetMyPlayer().transform.localPosition.x > x0);
      // All run to the goal; once every seat has ended, /v1/arena/finish takes the ranks: a one-two finish wins the arena's points.
      Assert.True(Engine.RunUntil(() => Mirror() || Field<GoalEffectManager>(race, "goalEffectManager").isShowNextButton, 60 * 200));
      Assert.Equal(new[] { 1, 2 }, new[] { data.player.rank, data.partner.rank }.OrderBy(r => r));
      Assert.Equal(110, (int)Member(run)["trophy"]);
      Assert.Equal(30, ArenaResultData.GetInstance().trophy);
      // The game's change to the result is stopped by the service-end check (in force); the result is opened as `scene ArenaResult` does.
      race.OnClickBack();
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("タイトルへ戻ります"), 600));
      SceneController.ChangeScene("ArenaResult");
      Assert.True(Engine.RunUntil(() => run.ActiveScene == "ArenaResult", 600));
      var result = UnityEngine.Object.FindObjectOfType<ArenaResultScene>();
      Assert.True(Engine.RunUntil(() => Field<GameObject>(result, "touchScreen").activeSelf, 60 * 30));
      Assert.Equal("+30", Field<Text>(Field<PlayerInfo>(Field<MatchingWaitCharacter[]>(result, "characterInfos")[0], "playerInfo"), "trophyCountText").text);
      Assert.Same(Field<Sprite>(result, "winSprite"), Field<Image>(result, "winLoseLogo").sprite);
      Assert.True(Field<GameObject>(result, "oneTwoFinish").activeSelf);
      // The arena opened again shows the win's rewards, then (80 + 30 trophies past the first arena's bounds) the rank-up.
      SceneController.ChangeScene("Arena");
      Assert.True(Engine.RunUntil(() => run.ActiveScene == "Arena" && Shown(Arena, "getRewardDialog") && Field<Button>(Field<object>(Arena, "getRewardDialog"), "okButton").interactable, 60 * 30));
      Field<MessageBox>(Arena, "getRewardDialog").OnClickClose();
      Assert.True(Engine.RunUntil(() => Shown(Arena, "rankUpDialog"), 600));
      Assert.Equal("1", ArenaData.GetInstance().transition.before_arena_id);
    }
  }

  /// <summary>The race opened as the Player's `scene Race` opens it: the race transition (set by BaseGameScene.CheckNextScene)
  /// notes the arena raced in.</summary>
  static RaceController OpenRace(GameRun run) {
    CommonScene.SetRaceTransition();
    SceneController.ChangeScene(Game.Constants.SCENE_RACE);
    Assert.True(Engine.RunUntil(() => run.ActiveScene == Game.Constants.SCENE_RACE, 600));
    return RaceScene.GetGameController();
  }

  /// <summary>The other seats' clients take each step of the race's set-up as this one does (false, to run on).</summary>
  static bool Mirror() {
    foreach (var p in PhotonNetwork.otherPlayers)
      foreach (System.Collections.DictionaryEntry kv in PhotonNetwork.player.CustomProperties)
        if (kv.Value is bool b && (b || !p.CustomProperties.ContainsKey(kv.Key)) && !(p.CustomProperties[kv.Key] is bool pb && pb)) p.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { kv.Key, b } });
    return false;
  }

  static object Seq(string name) { return Enum.Parse(typeof(FriendRaceMenu.FriendMatchingLoby).GetNestedType("SEQ", BindingFlags.NonPublic), name); }

  [Fact]
  public void FriendRaceRoomWithATestPlayerGoesThroughReadyAndStartToTheRaceItsFinishAndResult() {
    using (var run = Open("", "FriendRaceMenu")) {
      foreach (var h in UnityEngine.Object.FindObjectsOfType<Tutorial.HelpScreen>()) if (Field<GameObject>(h, "frame").activeSelf) h.OnClickOkButton();
      var menu = FriendRaceMenu.FriendRaceMenu.GetInstance();
      var select = Field<FriendRaceMenu.SelectMode>(menu, "selectMode");
      select.OnClickParent();
      Assert.True(Field<FriendRaceMenu.FriendRaceRuleSetting>(select, "ruleSetting").gameObject.activeInHierarchy);
      menu.OnClickCreateRoom();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      Engine.Run(2f);
      Assert.Equal(1, (int)PhotonNetwork.room.CustomProperties["courseId"]);
      var lobby = Field<FriendRaceMenu.FriendMatchingLoby>(menu, "friendMatchingLoby");
      var props = new ExitGames.Client.Photon.Hashtable();
      foreach (var kv in PhotonNetwork.player.CustomProperties) props[kv.Key] = kv.Value;
      props["userID"] = NewMember(run); props["playerNum"] = 2; props["matchingState"] = Seq("SEQ_READY_RACE");
      PhotonNetwork.AddRemotePlayer(PhotonNetwork.room.Name, props);
      Engine.Run(1f);
      Field<PhotonView>(lobby, "view").ReceiveRpc("SetPlayer", 2);
      Engine.Run(1f);
      lobby.OnClickStart();
      Assert.True(Engine.RunUntil(() => (int)Member(run)["friend_race"]["next_log"] == 2, 1200));
      Assert.False(PhotonNetwork.room.IsOpen);
      Assert.Equal(2, PhotonNetwork.room.PlayerCount);
      // The lobby's change into the race is stopped by the service-end check (in force); the race is opened as `scene Race` does.
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("タイトルへ戻ります"), 600));
      var race = OpenRace(run);
      // Both run the chicken race (the room's rule) to the goal; /v1/friend_race/finish takes this client's rank, then the result opens.
      Assert.True(Engine.RunUntil(() => Mirror() || FriendRaceData.GetData().endResponse != null, 60 * 200));
      Assert.Equal(0, (int)Member(run)["friend_race"]["log_id"]);
      race.OnClickBack();
      Assert.True(Engine.RunUntil(() => run.ActiveScene == Game.Constants.SCENE_RACE_RESULT, 600));
    }
  }
}
