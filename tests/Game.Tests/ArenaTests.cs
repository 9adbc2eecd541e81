/*
 * Runs the arena and friend-race flows end to end inside the test process. Open resets the game
 * and Photon, seeds the server's member from a JSON environment variable, runs to the title, and
 * then goes through Quest into the wanted scene. Each test then calls the scenes' click handlers
 * directly and moves time on with Engine.Run or Engine.RunUntil. It checks private fields read by
 * reflection through Field and the server's stored member record read through Member. Other
 * clients come in through Host and PhotonNetwork.AddRemotePlayer, and the server clock stays
 * pinned at 13:00 until Dispose clears it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Arena;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for every test and calls Dispose after it, so the clock variable and
/// Photon's rooms are cleared between tests even when an assertion fails.
/// </summary>
public class ArenaTests : IDisposable {
  /// <summary>Each test runs with the server's clock at 13:00 (inside the arena hours); after it, the real clock and an empty Photon cloud.</summary>
  public void Dispose() {
    // Setting an environment variable to null removes it, so later runs go back to the real clock.
    Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK", null);
    PhotonNetwork.Reset();
  }

  /// <summary>A fresh start (member seeded with GAMESERVER_MEMBER, at the given step, by default the tutorial done), then Quest (its first-entry loads: units,
  /// items) and the scene opened as the editor plays them.</summary>
  static GameRun Open(string member, string scene, int step = 30) {
    // The game and Photon are reset before the run is built, so nothing from an earlier test's
    // scenes or rooms is seen by this one.
    GameRun.ResetGame();
    PhotonNetwork.Reset();
    // The member strings start with a comma, so they append fields to the object. For example,
    // step 30 with ",\"trophy\":80" gives {"step":30,"trophy":80}, and an empty member gives just
    // {"step":30}.
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", "{\"step\":" + step + member + "}");
    Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK", "13:00");
    var run = new GameRun();
    // The seed is removed only after the title is reached, so it stays in place for the whole
    // fresh start.
    Assert.True(run.RunUntilScene(Game.Constants.SCENE_TITLE));
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", null);
    // Quest is entered before the wanted scene, and each scene then gets three seconds of play to
    // settle before the next change or the test's first click.
    foreach (var name in new[] { "Quest", scene }) {
      UnityPlayer.ChangeScene(name);
      Assert.True(run.RunUntilScene(name));
      Engine.Run(3f);
    }
    return run;
  }

  /// <summary>
  /// Walks up the base classes because GetField with NonPublic does not return private fields
  /// declared on a base type. A name found nowhere throws ArgumentException, and a field of another
  /// type fails in the cast.
  /// </summary>
  static T Field<T>(object o, string name) {
    for (var t = o.GetType(); t != null; t = t.BaseType) {
      var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
      if (f != null) return (T)f.GetValue(o);
    }
    throw new ArgumentException(name);
  }

  static JsonObject Member(GameRun run) {
    // Reads the file the local server writes and takes the first entry of members, the only member
    // these tests seed.
    return JsonNode.Parse(File.ReadAllText(Path.Combine(run.dataDir, "gameserver.json")))["members"][0].AsObject();
  }

  /// <summary>Arena opened, its first-visit help closed (as its OK button does).</summary>
  static GameRun OpenArena(string member = "") {
    // Any member text containing "trophy" is used as it stands. So ",\"trophy\":80" gives a member
    // with 80 trophies and no num_trophy, while an empty member gets 120 trophies and 150
    // num_trophy.
    var run = Open(member.Contains("trophy") ? member : ",\"trophy\":120,\"num_trophy\":150" + member, "Arena");
    // Only help screens whose frame is showing get their OK pressed; hidden ones are left alone.
    foreach (var h in UnityEngine.Object.FindObjectsOfType<Tutorial.HelpScreen>()) if (Field<GameObject>(h, "frame").activeSelf) h.OnClickOkButton();
    Engine.Run(1f);
    return run;
  }

  static ArenaScene Arena { get { return ArenaScene.GetInstance(); } }
  static MatchingLobby Lobby { get { return Field<MatchingLobby>(Arena, "matchingLobby"); } }
  /// <summary>
  /// The field may hold a GameObject or a Component; a null or any other value throws instead of
  /// answering false.
  /// </summary>
  static bool Shown(object o, string field) { var v = Field<object>(o, field); return (v as GameObject ?? ((Component)v).gameObject).activeInHierarchy; }

  [Fact]
  public void ArenaMenuShowsRankTrophiesStaminaAndHours() {
    // With the seeded 120 trophies the menu reads rank 2, and the hours text matches the 12:00 to
    // 23:00 window whose edges ArenaHoursFollowTheSettings checks.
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
  public void TheRaceMenusArenaButtonStaysLockedInTheArenaHoursBeforeTheArenaStep() {
    // Step 28 is below the default of 30, and the 13:00 clock is inside the arena hours, so the
    // locked button comes from the step alone.
    using (var run = Open("", Game.Constants.SCENE_RACE_MENU, 28)) {
      Assert.False(Field<Button>(UnityEngine.Object.FindObjectOfType<RaceMenuScene>(), "arenaButton").interactable);
    }
  }


  [Fact]
  public void CreateRoomShowsItsIdAndWaits() {
    using (var run = OpenArena()) {
      Arena.OnClickCreateRoomButton();
      // RunUntil gives false when its bound runs out, so the assertion fails instead of the test
      // hanging.
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      Engine.Run(2f);
      var id = Field<Text>(Lobby, "roomId").text;
      // The id shown to the player must be a five-digit number and the same as the Photon room's
      // name.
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
      // The time is taken once the room exists, so the timeout is measured from the room's
      // creation and must land within one second after the configured ARENA_RANDOM_ROOM_TIMEOUT.
      float made = Time.time;
      Assert.Equal(MatchingLobby.PlayerMatchingState.WAIT_TEAMMATE, (MatchingLobby.PlayerMatchingState)PhotonNetwork.room.CustomProperties["matchingState"]);
      Assert.True(Engine.RunUntil(() => Shown(Lobby, "timeoutDialog"), 60 * 60));
      Assert.InRange(Time.time - made, SettingMaster.Get<float>("ARENA_RANDOM_ROOM_TIMEOUT"), SettingMaster.Get<float>("ARENA_RANDOM_ROOM_TIMEOUT") + 1);
      Engine.Run(1f);
      // One more second after the dialog shows, the client must have left the room.
      Assert.Null(PhotonNetwork.room);
    }
  }

  [Fact]
  public void AWrongRoomIdIsRefusedAndTheKeypadTakesAGoodOne() {
    using (var run = OpenArena()) {
      Arena.OnClickJoinRoomButton();
      var input = Field<InputRoomId>(Arena, "inputRoomId");
      // Photon was reset in Open and no room 12345 was made, so this join has nothing to find.
      foreach (var d in new[] { 1, 2, 3, 4, 5 }) input.OnClickNumberButton(d);
      input.OnClickJoinButton();
      Assert.True(Engine.RunUntil(() => Arena.notFoundRoomDialog.gameObject.activeInHierarchy, 600));
      Assert.Null(PhotonNetwork.room);
      // The keypad must be hidden while the not-found dialog is up.
      Assert.False(input.gameObject.activeSelf);
      // Closing the dialog opens the keypad again; a room another client holds joins by its number.
      Arena.OnClickDialogCloseButton();
      Host.Room("54321", false);
      foreach (var d in new[] { 5, 4, 3, 2, 1 }) input.OnClickNumberButton(d);
      input.OnClickJoinButton();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      // Two players: the other client holding the room and this one.
      Assert.Equal(2, PhotonNetwork.room.PlayerCount);
    }
  }

  [Fact]
  public void RandomMatchingJoinsOnlyARoomWhoseTrophyRangeHoldsThePlayer() {
    using (var run = OpenArena()) {
      // Builds a waiting rank-2 room whose allowed range is the owner's rate plus or minus 100.
      // "far" at 300 allows 200 to 400, which leaves out the player's 120 trophies; "near" at 200
      // allows 100 to 300, which holds them.
      Func<string, int, ExitGames.Client.Photon.Hashtable> room = (owner, rate) => new ExitGames.Client.Photon.Hashtable {
        { "matchingState", MatchingLobby.PlayerMatchingState.WAIT_TEAMMATE }, { "arenaRank", 2 }, { MatchingLobby.ROOM_KEY_PLAYER_ID, owner },
        { "playerRate", rate }, { "nowRateMax", rate + 100 }, { "nowRateMin", rate - 100 } };
      PhotonNetwork.AddRemotePlayer("far", null, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = room("901", 300) }, Arena.arenaLobby);
      PhotonNetwork.AddRemotePlayer("near", null, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = room("902", 200) }, Arena.arenaLobby);
      // Half a second lets the lobby list both rooms before matching starts.
      Engine.Run(0.5f);
      Arena.OnClickRandomMatchingButton();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      Assert.Equal("near", PhotonNetwork.room.Name);
      Assert.Equal(2, PhotonNetwork.room.PlayerCount);
    }
  }

  [Fact]
  public void StaminaRefillWithDiamondsStartsTheMatching() {
    // Stamina 0 forces the refill warning. Going from 100 to 95 free diamonds and from stamina 0
    // to 5 means one refill costs 5 diamonds here.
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
    // Three free diamonds are below the 5 that a refill costs in the test above, so the button is
    // off and the count is shown in red.
    using (var run = OpenArena(",\"arena_stamina\":0,\"diamond_free\":3")) {
      Arena.OnClickCreateRoomButton();
      var warning = Field<RewardWarning>(Arena, "rewardWarning");
      Assert.True(warning.gameObject.activeInHierarchy);
      Assert.False(Field<Button>(warning, "usePiyoDiamondButton").interactable);
      Assert.Equal(Color.red, Field<Text>(warning, "piyoDiamondCount").color);
      // The handler is called directly even though its button is not interactable. What is checked
      // is the outcome: an error screen, stamina still 0 and no room.
      Arena.OnClickUseDiamondButton();
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("エラーが発生しました"), 600));
      Assert.Equal(0, (int)Member(run)["arena_stamina"]);
      Assert.Null(PhotonNetwork.room);
    }
  }

  [Fact]
  public void TheWinRewardsShownAgainOnTheSameDialogShowOneRewardEach() {
    // Two real rewards and an empty reward3, so a single run of the dialog yields two WinReward
    // entries.
    const string reward = "{\"kind\":\"1\",\"data_id\":\"900201\",\"data_num\":\"100\"}";
    using (var run = OpenArena(",\"arena\":{\"win_rewards\":{\"reward1\":" + reward + ",\"reward2\":" + reward + ",\"reward3\":[]}}")) {
      var dialog = Field<GetRewardDialog>(Arena, "getRewardDialog");
      Assert.True(Engine.RunUntil(() => Field<bool>(dialog, "endAnimation"), 60 * 30));
      // The same dialog runs its animation a second time: the rewards of the first run are replaced, not added to.
      Arena.StartCoroutine(dialog.AnimationDialog(ArenaData.GetInstance().winReward));
      Assert.True(Engine.RunUntil(() => Field<bool>(dialog, "endAnimation"), 60 * 30));
      Assert.Equal(2, Field<System.Collections.Generic.List<WinReward>>(dialog, "winRewards").Count);
    }
  }

  [Fact]
  public void ArenaHoursFollowTheSettings() {
    using (var run = OpenArena()) {
      var data = ArenaData.GetInstance();
      // SetNow takes a yyyyMMddHHmmss string, so "1159" becomes today at 11:59:00. The five checks
      // make the open window 12:00 up to, but not including, 23:00.
      Func<string, bool> over = hhmm => { Game.Core.Net.ServerDateTime.SetNow(DateTime.Today.ToString("yyyyMMdd") + hhmm + "00"); return data.IsArenaOverTime(); };
      Assert.True(over("1159"));
      Assert.False(over("1200"));
      Assert.False(over("2259"));
      Assert.True(over("2300"));
      Assert.True(over("0200"));
      // The clock was last set to 02:00, outside the hours, so matching must stop at the over-time
      // dialog without making a room.
      Arena.OnClickRandomMatchingButton();
      Assert.True(Shown(Arena, "arenaOverTimeDialog"));
      Assert.Null(PhotonNetwork.room);
    }
  }

  [Fact]
  public void ARandomMatchFilledByThreeOtherClientsRacesToTheFinishAndItsResult() {
    // Only trophy is given, so the member starts at 80 trophies with no num_trophy.
    using (var run = OpenArena(",\"trophy\":80")) {
      Arena.OnClickRandomMatchingButton();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 600));
      Host.Seat(1);
      Host.Rpc("SetPlayer", 2);
      // After the lobby's auto-start time the pair leaves for a room of four, where the other pair joins them.
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null && PhotonNetwork.room.MaxPlayers == 4, 60 * 60));
      Host.Seat(3, "matchingState=MATCHED_OPPONENT");
      Assert.True(Engine.RunUntil(() => ArenaData.GetInstance().response != null, 60 * 60));
      // The match response's log_id must also be the one stored in the server's arena record.
      Assert.Equal(ArenaData.GetInstance().response.log_id, (string)Member(run)["arena"]["log_id"]);
      // The lobby's change into the race is stopped by the service-end check (in force); the race is opened as `scene Race` does.
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("タイトルへ戻ります"), 600));
      var race = OpenRace(run);
      Assert.True(Engine.RunUntil(() => Field<GoalEffectManager>(race, "goalEffectManager").isShowNextButton, 60 * 200));
      // The win takes the player from 80 to 110 trophies, the +30 the result screen shows later.
      Assert.Equal(110, (int)Member(run)["trophy"]);
      race.OnClickBack();
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("タイトルへ戻ります"), 600));
      // The race scene unloaded with its racers, as the game's change unloads it (BaseGameScene.ChangeScene: isUnload always true).
      UnityPlayer.ChangeScene("ArenaResult");
      Assert.True(Engine.RunUntil(() => run.ActiveScene == "ArenaResult", 600));
      var result = UnityEngine.Object.FindObjectOfType<ArenaResultScene>();
      Assert.True(Engine.RunUntil(() => Field<GameObject>(result, "touchScreen").activeSelf, 60 * 30));
      // This client's gain; the three others' trophies are not known here.
      Assert.Equal(new[] { "+30", "?", "?", "?" }, Field<MatchingWaitCharacter[]>(result, "characterInfos")
        .Select(c => Field<Text>(Field<PlayerInfo>(c, "playerInfo"), "trophyCountText").text));
      Assert.Equal(ArenaResultData.GetInstance().isOneTwoFinish, Field<GameObject>(result, "oneTwoFinish").activeSelf);
      // Back in the arena, the move up (80 -> 110 trophies) shows the rank-up dialog with the next arena's three first-arrival rewards.
      UnityPlayer.ChangeScene("Arena");
      // Arena stays null until the new scene has loaded, so it is checked before its dialog is
      // read.
      Assert.True(Engine.RunUntil(() => Arena != null && Field<bool>(Field<GetRewardDialog>(Arena, "getRewardDialog"), "endAnimation"), 60 * 30));
      Field<GetRewardDialog>(Arena, "getRewardDialog").OnClickClose();
      Assert.True(Engine.RunUntil(() => Shown(Arena, "rankUpDialog"), 60 * 10));
      var rankUp = Field<RankUpDialog>(Arena, "rankUpDialog");
      Assert.Equal(new[] { "ぴよダイヤ", "ぴよコイン", "メダル" }, Field<Text[]>(rankUp, "names").Select(t => t.text));
      Assert.Equal(new[] { "×10", "×1000", "×3" }, Field<Text[]>(rankUp, "nums").Select(t => t.text));
    }
  }

  /// <summary>The race opened as the Player's `scene Race` opens it: the race transition (set by BaseGameScene.CheckNextScene)
  /// notes the arena raced in.</summary>
  static RaceController OpenRace(GameRun run) {
    // The transition has to be set before the scene change so the race scene starts as an arena or
    // friend race and not as a plain race.
    CommonScene.SetRaceTransition();
    UnityPlayer.ChangeScene(Game.Constants.SCENE_RACE);
    Assert.True(Engine.RunUntil(() => run.ActiveScene == Game.Constants.SCENE_RACE, 600));
    return RaceScene.GetGameController();
  }

  [Fact]
  public void FriendRaceRoomWithAnotherClientGoesThroughReadyAndStartToTheRaceItsFinishAndResult() {
    // Opened straight into FriendRaceMenu with the default step, and any showing help screen is
    // closed as OpenArena does.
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
      Host.Seat(1);
      Host.Rpc("SetPlayer", 2);
      Engine.Run(1f);
      lobby.OnClickStart();
      // next_log turning to 2 in the stored friend_race record is the sign that the start call
      // reached the server. By then the room must be closed to new players, with both clients
      // still in it.
      Assert.True(Engine.RunUntil(() => (int)Member(run)["friend_race"]["next_log"] == 2, 1200));
      Assert.False(PhotonNetwork.room.IsOpen);
      Assert.Equal(2, PhotonNetwork.room.PlayerCount);
      // The lobby's change into the race is stopped by the service-end check (in force); the race is opened as `scene Race` does.
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("タイトルへ戻ります"), 600));
      var race = OpenRace(run);
      // Both run the chicken race (the room's rule) to the goal; /v1/friend_race/finish takes this client's rank, then the result opens.
      Assert.True(Engine.RunUntil(() => FriendRaceData.GetData().endResponse != null, 60 * 200));
      // Once finish has answered, the stored friend_race log_id must read 0.
      Assert.Equal(0, (int)Member(run)["friend_race"]["log_id"]);
      race.OnClickBack();
      Assert.True(Engine.RunUntil(() => run.ActiveScene == Game.Constants.SCENE_RACE_RESULT, 600));
    }
  }

  [Fact]
  public void AFriendRaceRoomAnotherClientHoldsIsJoinedFromItsInvitationAndRacesToItsResult() {
    using (var run = Open("", "Quest")) {
      // The room is made before the header is looked up, so the invitation can arrive while the
      // test waits on the notice text.
      Host.Room("23456", true, true);
      var header = UnityEngine.Object.FindObjectOfType<CommonHeader>();
      Assert.True(Engine.RunUntil(() => Field<Text>(header, "noticeCallText").text == "フレンド対戦でplayer1に招待されたよ！", 60 * 10));
      // The invitation's tap opens the friend race menu, which finds the room by its number; the holder's player
      // is set and gives this client seat 2.
      header.OnClickArenaNotice();
      Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null && PhotonNetwork.room.Name == "23456", 60 * 10));
      var lobby = Field<FriendRaceMenu.FriendMatchingLoby>(FriendRaceMenu.FriendRaceMenu.GetInstance(), "friendMatchingLoby");
      // Both SetPlayer calls must arrive before the seat number is read from the player's
      // properties.
      Assert.True(Engine.RunUntil(() => Field<System.Collections.Generic.List<int>>(lobby, "receivedSetPlayerRpcIds").Count == 2, 600));
      Assert.Equal(2, (int)PhotonNetwork.player.CustomProperties["playerNum"]);
      // The holder's start timer runs out: the race starts (/v1/friend_race/start), then is opened as `scene Race` does.
      Assert.True(Engine.RunUntil(() => (int)Member(run)["friend_race"]["next_log"] == 2, 60 * 40));
      Assert.True(Engine.RunUntil(() => UnityPlayer.Screen().Contains("タイトルへ戻ります"), 600));
      var race = OpenRace(run);
      Assert.True(Engine.RunUntil(() => FriendRaceData.GetData().endResponse != null, 60 * 200));
      race.OnClickBack();
      Assert.True(Engine.RunUntil(() => run.ActiveScene == Game.Constants.SCENE_RACE_RESULT, 600));
      // The lambda assigns rank as it searches, so the found component can still be read after
      // RunUntil returns.
      RaceResultShowRank rank = null;
      Assert.True(Engine.RunUntil(() => (rank = UnityEngine.Object.FindObjectOfType<RaceResultShowRank>()) != null && Field<Animator>(rank, "stampAnimator").gameObject.activeSelf, 60 * 30));
      // The first name on the result must be the room holder's player1.
      Assert.Equal("player1", Field<Text[]>(rank, "nameTexts")[0].text);
    }
  }
}
