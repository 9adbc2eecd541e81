/*
 * Exercises the item, present, mission, option, profile and data-takeover scenes against a single
 * game run, which the class fixture starts at the title once for all of these tests. Open changes
 * scene through UnityPlayer, waits for it and gives back a disposable that clears BaseSystem's
 * stored exception when its using block ends. Send pushes a request through the game's connection,
 * runs frames until it is answered and also clears the exception, so a refused request does not
 * affect the next step. One member is kept throughout, so coins, presents and missions left by one
 * test are seen by the next, and tests compare against values read at their own start.
 */
using System;
using System.Linq;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Items, presents, missions, profile, options and data takeover.</summary>
public class ItemsTests : IClassFixture<ItemsTests.Started> {
  /// <summary>One start of the game, at the title, for the class's tests (one member throughout).</summary>
  public sealed class Started : IDisposable {
    public readonly GameRun run = new GameRun();
    /// <summary>
    /// Booting happens once, in the fixture's constructor, and fails the class if the title is
    /// never reached.
    /// </summary>
    public Started() { Assert.True(run.RunUntilScene(Game.Constants.SCENE_TITLE)); }
    public void Dispose() { run.Dispose(); }
  }

  readonly GameRun started;
  public ItemsTests(Started s) { started = s.run; }

  /// <summary>Scene NAME opened as the Player's `scene` does.</summary>
  sealed class Opened : IDisposable { public void Dispose() { BaseSystem.SetException(null); } }
  /// <summary>
  /// One second of frames after the scene is active lets it load its data from the server before
  /// the test reads it.
  /// </summary>
  Opened Open(string scene) {
    UnityPlayer.ChangeScene(scene);
    Assert.True(started.RunUntilScene(scene));
    Engine.Run(1f);
    return new Opened();
  }

  /// <summary>
  /// The member's total coins as the server reports them, as a string, read from a profile request
  /// sent with an empty argument.
  /// </summary>
  static string Coin() { return Send(new ProfileConnection(string.Empty)).GetResponse().profile.total_coin; }

  /// <summary>
  /// index chooses among several live components of the same type.
  /// </summary>
  static T Find<T>(int index = 0) where T : Component { return (T)UnityPlayer.Find(typeof(T), index); }

  /// <summary>
  /// Reads a private instance field declared on the object's own runtime type.
  /// </summary>
  static T Field<T>(object o, string name) {
    return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
  }

  /// <summary>Sends the request through the game's connection and runs frames until it is answered.</summary>
  static C Send<C>(C con) where C : Base.Net.HttpConnection {
    con.Connect(false);
    Assert.True(Engine.RunUntil(() => con.isDone, 600));
    // Clearing the exception here lets tests send requests the server refuses, such as repeated
    // mission claims, and still go on.
    BaseSystem.SetException(null);
    return con;
  }

  /// <summary>
  /// Joins every Text under the object with "|", so a test can search all of a dialog's texts at
  /// once.
  /// </summary>
  static string Texts(GameObject go) { return string.Join("|", go.GetComponentsInChildren<Text>().Select(t => t.text)); }

  [Fact]
  public void ItemListShowsTheCategorysItemsItsDetailAndReturnsToTheMenu() {
    using (var run = Open("Item")) {
      var scene = Find<ItemScene>();
      // The build category lists the skill-seed item, with a count of 2.
      scene.onClickCategoryButton((int)ItemScene.ItemCategory.BUILD);
      Engine.Run(1f);
      // No detail dialog is open before the item's icon is pressed.
      Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Item.ItemDetailDialog>(), d => d.isActiveAndEnabled);
      var window = Find<Item.ItemWindow>();
      Assert.Equal("×2", Field<Text>(window, "itemNumber").text);
      window.OnClickItemIcon();
      Assert.Contains("スキルの実の説明", Texts(Find<Item.ItemDetailDialog>().gameObject));
      // The first return closes the detail and the second leaves for the menu.
      scene.OnClickReturn();
      Engine.Run(1f);
      scene.OnClickReturn();
      Assert.True(started.RunUntilScene(Game.Constants.SCENE_MENU));
    }
  }

  [Fact]
  public void StaminaPresentsPastTheLimitStayInTheBox() {
    using (var run = Open("Present")) {
      int stamina = UserData.GetPlayerData().activity;
      var tab = Find<Present.UI.Tab>();
      // The second tab is the stamina box, as isAbility shows.
      tab.OnClick(Field<Present.UI.Tab.Info[]>(tab, "infos")[1].button);
      Engine.Run(1f);
      var box = Find<Present.Dialog.PresentDialog>();
      Assert.True(Field<bool>(box, "isAbility"));
      box.OnClickGetsButton();
      Engine.Run(2f);
      Assert.Contains("一部プレゼントがもらえませんでした", Texts(Field<Component>(box, "collectiveReceiptDialog").gameObject));
      // Only 10 stamina are received; the rest stay in the stamina box, 90 as the next request
      // shows.
      Assert.Equal(stamina + 10, UserData.GetPlayerData().activity);
      var left = Send(new PresentStaminaConnection(1)).GetResponse();
      Assert.Equal("90", left.presents.Single().data_num);
      // flg_stamina names the box: the stamina present is not received from the normal box.
      var get = Send(new PresentGetConnection(new[] { int.Parse(left.presents[0].id) }, 0)).GetResponse();
      Assert.Equal("0", get.taked_num);
    }
  }

  [Fact]
  public void MissionRewardIsGivenOnceForAClearedMissionOfItsKind() {
    using (var run = Open("Homework")) {
      // Mission 1 is cleared (flg_done "1") before it is claimed.
      var list = Send(new MissionConnection()).GetResponse().member_missions;
      Assert.Equal("1", list.normal.First(m => m.mission_id == "1").flg_done);
      long coin = long.Parse(Coin());
      var got = Send(new MissionGetConnection(new[] { 1 }, "0")).GetResponse();
      Assert.Equal("1", got.taked_num);
      // The claim pays 300 coins and the answer carries the new total.
      Assert.Equal((coin + 300).ToString(), got.member.coin);
      // The server's error strings are compared exactly as the server sends them: a second claim,
      // a mission not cleared, and a mission of another kind are each refused.
      Assert.Equal("already taked", Send(new MissionGetConnection(new[] { 1 }, "0")).error);
      Assert.Equal("not clear mission", Send(new MissionGetConnection(new[] { 3 }, "0")).error);
      Assert.Equal("not found macth kind mission", Send(new MissionGetConnection(new[] { 4 }, "0")).error);
      Assert.Contains(Send(new MissionConnection()).GetResponse().member_missions.taked, m => m.mission_id == "1");
    }
  }

  [Fact]
  public void MissionTabsShowOneListAtATimeAndTheHistoryHoldsTheClaimedMission() {
    using (var run = Open("Homework")) {
      var scene = Find<HomeworkScene>();
      // Claiming every normal mission first puts the login mission into the history tab.
      Field<Homework.HomeworkDialog>(scene, "normalDialog").OnClickGetsButton();
      Engine.Run(2f);
      var tab = Find<Present.UI.Tab>();
      var infos = Field<Present.UI.Tab.Info[]>(tab, "infos");
      tab.OnClick(infos[2].button);
      Engine.Run(1f);
      // Only the chosen tab's dialog is active, and its button shows the switched-on image.
      Assert.Equal(new[] { false, false, true }, infos.Select(i => i.dialog.activeSelf));
      Assert.True(infos[2].button.GetComponent<Quest.UI.SwitchingImage>().IsOn);
      Assert.Contains("ログインしよう", Texts(infos[2].dialog));
      tab.OnClick(infos[1].button);
      // Going back to the second tab switches the active dialog over again.
      Assert.Equal(new[] { false, true, false }, infos.Select(i => i.dialog.activeSelf));
    }
  }

  [Fact]
  public void OptionsAreKeptInTheSaveDataForTheNextStart() {
    using (var run = Open("Option")) {
      var option = Find<Option.OptionScene>();
      // Setting the slider does not apply it alone; onValueChangeBgm is what takes the value.
      Field<Slider>(option, "bgmSlider").value = 35;
      option.onValueChangeBgm();
      option.onClickNotice(3);
      option.OnClickTapMode();
      option.OnClickAutoControl(2);
      option.Save();
      SaveData.Load(2);
      // The values read back through Load(0) must match what the options scene saved.
      var saved = SaveData.Load(0);
      Assert.Equal(35, saved.bgmVolume);
      Assert.False(saved.enabledNoticeAdmin);
      Assert.True(saved.isTouchLaneChange);
      Assert.Equal(2, saved.autoLevel);
    }
  }

  /// <summary>
  /// Whether the private GameObject field is active.
  /// </summary>
  static bool Shown(Component c, string field) { return Field<GameObject>(c, field).activeSelf; }

  [Fact]
  public void PresentsAreReceivedOneOrAllAndMoveIntoTheHistory() {
    using (var run = Open("Present")) {
      var tab = Find<Present.UI.Tab>();
      // The reward-bonus button opens the normal present box.
      tab.OnClick(Field<Button>(Find<PresentScene>(), "rewardBonusButton"));
      var box = Find<Present.Dialog.PresentDialog>();
      long coin = long.Parse(Coin());
      var rows = Field<RectTransform[]>(box, "items").Select(r => r.GetComponent<Present.Item.PresentItem>()).ToList();
      // Receiving the coin present alone pays 500 coins and shows the single-receipt dialog.
      rows.First(r => Texts(r.gameObject).Contains("コイン")).OnClickGetButton();
      Engine.Run(2f);
      Assert.Equal((coin + 500).ToString(), Coin());
      Assert.True(Field<Component>(box, "individualReceiptDialog").gameObject.activeSelf);
      box.OnClickGetsButton();
      Engine.Run(2f);
      // Receiving all takes the three left, and the box's count drops to 0.
      Assert.Contains("3件のプレゼントをもらいました。", Texts(Field<Component>(box, "collectiveReceiptDialog").gameObject));
      Assert.Equal("0", Field<Text>(box, "totalNumber").text);
      // The history tab closes the box and opens the history, which loads the received presents.
      tab.OnClick(Field<Button>(box, "historyButton"));
      Engine.Run(2f);
      Assert.False(box.gameObject.activeSelf);
      var history = Texts(Field<Present.Dialog.HistoryDialog>(Find<PresentScene>(), "historyDialog").gameObject);
      Assert.Contains("ログインボーナス", history);
      Assert.Contains("おわびのダイヤ", history);
    }
  }

  [Fact]
  public void PossessionIsClampedAtTheUpperLimit() {
    // A new manager on a fresh GameObject; its adds return 38, then 2, then 0, so the total stops
    // at 40 when it starts from nothing.
    var manager = new GameObject("m").AddComponent<Present.PresentManager>();
    Assert.Equal(38, manager.AddPossessionNumber(38));
    Assert.Equal(2, manager.AddPossessionNumber(5));
    Assert.Equal(0, manager.AddPossessionNumber(1));
  }

  [Fact]
  public void ProfileChangesNameAndCommentCopiesTheRidAndReadsAPennant() {
    var player = UserData.GetPlayerData();
    // Characters and units are loaded into the player before Profile opens, since Profile shows
    // them.
    player.SetCharacterResponse(Send(new CharacterListConnection()).GetResponse().characters);
    player.SetUnitResponse(Send(new UnitListConnection()).GetResponse());
    using (var run = Open("Profile")) {
      // The new pennant's effect shows first (edits wait for it); reading it marks it read.
      var collection = Find<Profile.CollectionPanel>();
      // Edits wait for the new pennant's effect; on failure the message lists each collection's
      // id, done and read flags.
      Assert.True(Engine.RunUntil(collection.IsOpenEffect, 600), string.Join(",", Send(new CollectionConnection()).GetResponse().member_collections.Select(c => c.collection_id + c.flg_done + c.flg_read)) + BaseSystem.GetException() + UserData.GetPlayerData().loginDays);
      collection.onClickGetEffect();
      Assert.True(Engine.RunUntil(() => !collection.IsOpenEffect(), 600));
      // Closing the effect marks collection 1 as read on the server.
      Assert.Equal("1", Send(new CollectionConnection()).GetResponse().member_collections.Single(c => c.collection_id == "1").flg_read);
      collection.OnClickCollection(1);
      Assert.Equal("はじめの一歩", Field<Text>(Find<Profile.DetailDialog>(), "titleText").text);
      var panel = Find<Profile.MyProfilePanel>();
      // The error box's contents are the messages it can show: 0 for an empty name, 1 for a long
      // comment, 3 after a copy.
      var contents = Field<System.Collections.Generic.List<GameObject>>(Field<Profile.ErrorDialog>(panel, "messageBox"), "contents");
      var name = Field<InputField>(panel, "nameInput");
      // An empty name is refused on the device (the first message); a long one is cut to ten characters and kept.
      panel.OnClickChange(); name.text = ""; panel.OnEndEditName();
      Engine.Run(1f);
      Assert.True(contents[0].activeSelf);
      // A name longer than ten characters is cut to its first ten, both on the panel and on the
      // server.
      panel.OnClickChange(); name.text = "ながいながいながいなまえ"; panel.OnEndEditName();
      Engine.Run(2f);
      Assert.Equal("ながいながいながいな", Field<Text>(panel, "playerName").text);
      Assert.Equal("ながいながいながいな", Send(new ProfileConnection(string.Empty)).GetResponse().profile.nickname);
      var comment = Field<InputField>(panel, "commentInput");
      // A 41-character comment is refused with the second message; a short one is kept.
      panel.OnClickEdit(); comment.text = new string('あ', 41); panel.OnEndEditComment();
      Engine.Run(1f);
      Assert.True(contents[1].activeSelf);
      panel.OnClickEdit(); comment.text = "はしるよ"; panel.OnEndEditComment();
      Engine.Run(2f);
      Assert.Equal("はしるよ", Field<Text>(panel, "comment").text);
      // Copying passes the player's rid to the clipboard plugin's copy call, recorded as the last
      // static call, and then shows the fourth message.
      panel.OnClickCopy();
      Assert.Equal("jp.co.galneno.unity.ClipboardPlugin.copy(" + player.rid + ")", AndroidJavaObject.staticCalls.Last());
      Assert.True(contents[3].activeSelf);
    }
  }

  [Fact]
  public void TakeoverPasswordIsSetOnlyWhenBothEntriesMatchAndTheServerTakesIt() {
    using (var run = Open("DataTakeover")) {
      var screen = Find<DataTakeover.DataTakeoverScreen>();
      // The takeover id shown is not empty.
      Assert.NotEqual("", Field<Text>(screen, "tackoverId").text);
      screen.OnClickSetUpButton();
      Engine.Run(1f);
      var setting = Find<DataTakeover.PasswordSettingScreen>();
      // enter fills both password fields, presses OK and runs two seconds of frames for the
      // server's answer.
      Action<string, string> enter = (a, b) => {
        Field<InputField>(setting, "password").text = a;
        Field<InputField>(setting, "confirmationPassword").text = b;
        setting.OnClickOkButton();
        Engine.Run(2f);
      };
      // Entries that differ are refused on the device, and the server is not asked.
      enter("piyo5678", "piyo9999");
      Assert.True(Shown(setting, "matchErrorDialog"));
      Assert.False(Shown(setting, "serverErrorDialog"));
      // Matching entries the server refuses show the server error.
      enter("abc", "abc");
      Assert.True(Shown(setting, "serverErrorDialog"));
      // Once accepted, the setting screen closes and the main screen shows the password.
      enter("piyo5678", "piyo5678");
      Assert.False(setting.gameObject.activeSelf);
      Assert.Equal("piyo5678", Field<InputField>(screen, "password").text);
    }
  }
}
