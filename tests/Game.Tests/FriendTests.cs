/*
 * Drives the Friend scene against the game server: each test boots a new member, optionally with
 * GAMESERVER_MEMBER settings, reaches the title and changes to Friend, then clicks through the
 * scene's own handlers. Private fields of the scene, its list manager, rows and dialogs are read
 * by reflection through Field, which walks base classes. Follow searches each rid and follows the
 * first row, sleeping a second between follows so the server's follow times differ. The last test
 * calls the private GetLastPlayString directly to check how elapsed time is shown.
 */
using System;
using System.Linq;
using System.Reflection;
using Friend;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Friends: follow and follower lists, search, follow limits, gifts, profiles and invitations.</summary>
public class FriendTests {
  static T Field<T>(object o, string name) {
    // Walks from the runtime type up through each base type, because GetField with these flags
    // does not return private fields declared on a base class; the first match wins.
    for (var t = o.GetType(); t != null; t = t.BaseType) {
      var f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
      if (f != null) return (T)f.GetValue(o);
    }
    // No class in the chain declares the field.
    throw new ArgumentException(name);
  }

  /// <summary>A new member (GAMESERVER_MEMBER as given) at the title, then scene Friend as the Player's `scene` opens it.</summary>
  static GameRun OpenFriend(string member = null) {
    // Null leaves the member at the server's defaults; the variable is cleared in finally whether
    // or not the title is reached.
    Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", member);
    var run = new GameRun();
    try { Assert.True(run.RunUntilScene(Game.Constants.SCENE_TITLE)); } finally { Environment.SetEnvironmentVariable("GAMESERVER_MEMBER", null); }
    UnityPlayer.ChangeScene("Friend");
    Assert.True(run.RunUntilScene("Friend"));
    Engine.Run(1f);
    return run;
  }

  static FriendScene Scene { get { return (FriendScene)UnityPlayer.Find(typeof(FriendScene)); } }

  /// <summary>The rows of the page's list, top first.</summary>
  static FriendList[] Rows() {
    var manager = Field<FriendListManager>(Scene, "mFriendListManagerInstance");
    // The row array may be null before any page is built, giving an empty result; destroyed rows
    // are dropped by Unity's bool conversion of objects.
    return (Field<FriendList[]>(manager, "mFriendListInstance") ?? new FriendList[0]).Where(r => r).ToArray();
  }

  static string[] Names() { return Rows().Select(r => Field<Text>(r, "userName").text).ToArray(); }

  static void Search(string rid) {
    Field<InputField>(Scene, "searchIdInputField").text = rid;
    Scene.OnClickSearch();
    Engine.Run(2f);
  }

  /// <summary>
  /// Returns null when the label is hidden in the hierarchy, so a hidden error label reads as no
  /// message.
  /// </summary>
  static string Text(string field) { var t = Field<Text>(Scene, field); return t.gameObject.activeInHierarchy ? t.text : null; }

  static void Page(Action click) { click(); Engine.Run(3f); }

  static void Follow(params string[] rids) {
    Page(Scene.OnClickIdSearch);
    foreach (var rid in rids) {
      Search(rid);
      // A search lists only the member found, so row 0 is that member.
      Rows()[0].onClickFollow();
      Engine.Run(2f);
      // The server keeps follow times to the second.
      System.Threading.Thread.Sleep(1000);
    }
  }

  [Fact]
  public void ListsShowTheOtherMembersAndSortByFollowTimeOrLastLogin() {
    using (OpenFriend()) {
      Page(Scene.OnClickFollower);
      // The new member starts with two followers, in this order, last seen 2 hours and 1 day ago.
      Assert.Equal(new[] { "のんびり先輩", "ぴよ丸" }, Names());
      Assert.Equal(new[] { "2時間前", "1日前" }, Rows().Select(r => Field<Text>(r, "lastLoginTime").text));
      Assert.Equal("2", Text("followerNumText"));
      // 200000003 is followed last, so it comes first in follow-time order.
      Follow("200000001", "200000003");
      // Follow-time order shows the newest follow first; the sort button turns it to the latest login first, and back.
      Page(Scene.OnClickFollow);
      Assert.Equal(new[] { "走り屋", "のんびり先輩" }, Names());
      Scene.OnClickFollowSort();
      Engine.Run(1f);
      Assert.Equal(new[] { "のんびり先輩", "走り屋" }, Names());
      Scene.OnClickFollowSort();
      Engine.Run(1f);
      Assert.Equal(new[] { "走り屋", "のんびり先輩" }, Names());
    }
  }

  [Fact]
  public void SearchFindsAMemberByRidAndUnknownOrEmptyRidsShowNotFound() {
    using (OpenFriend()) {
      Page(Scene.OnClickIdSearch);
      Search("999999999");
      // An unknown rid and an empty rid give the same not-found text.
      Assert.Equal("該当するフレンドが見つかりません。", Text("searchErrorText"));
      Search("");
      Assert.Equal("該当するフレンドが見つかりません。", Text("searchErrorText"));
      Search(UserData.GetPlayerData().rid);
      // The member's own rid is refused with a message of its own.
      Assert.Equal("自分のIDです。フレンドのプレイヤーIDを入力してください。", Text("searchErrorText"));
      Search("200000003");
      // A successful search hides the error label, which Text reads as null.
      Assert.Null(Text("searchErrorText"));
      Assert.Equal(new[] { "走り屋" }, Names());
      Assert.Equal("8日前", Field<Text>(Rows()[0], "lastLoginTime").text);
    }
  }

  [Fact]
  public void FollowingAddsToTheListAndCountAndUnfollowingRemoves() {
    using (OpenFriend()) {
      Follow("200000003");
      // The member's follow count rises once the follow is answered.
      Assert.Equal(1, UserData.GetPlayerData().numFollow);
      Page(Scene.OnClickFollow);
      Assert.Equal(new[] { "走り屋" }, Names());
      Assert.Equal("1", Text("followNumText"));
      Rows()[0].onClickFollowCancel();
      Engine.Run(1f);
      ((FollowCancellDialog)UnityPlayer.Find(typeof(FollowCancellDialog))).OnClickYes();
      Engine.Run(2f);
      Assert.Equal(0, UserData.GetPlayerData().numFollow);
      Assert.Empty(Names());
    }
  }

  [Fact]
  public void PastTheFollowLimitTheCodesMessageShows() {
    // The member is created with a follow limit of 1.
    using (OpenFriend("{\"max_follow\":1}")) {
      Page(Scene.OnClickIdRecommendSearch);
      // The recommendation page offers three members.
      Assert.Equal(3, Rows().Length);
      Rows()[0].onClickFollow();
      Engine.Run(2f);
      Assert.Equal("1", Text("followNumRecText"));
      // The second follow goes past the limit, so the error dialog shows the code's message and
      // the count stays at 1.
      Rows()[1].onClickFollow();
      Engine.Run(2f);
      var dialog = (FollowErrorDialog)UnityPlayer.Find(typeof(FollowErrorDialog));
      Assert.Contains("自身のフォロー登録数が上限に達しているため", dialog.GetComponentsInChildren<Text>().Select(t => t.text).Aggregate((a, b) => a + b));
      Assert.Equal(1, UserData.GetPlayerData().numFollow);
    }
  }

  [Fact]
  public void AGiftIsRefusedWithinTheIntervalAndAllGiftSendsToTheOthers() {
    using (OpenFriend()) {
      Follow("200000003", "200000001");
      Page(Scene.OnClickFollow);
      // One gift dialog held by the scene is reused, so its active state shows whether a gift was
      // opened.
      var gift = Field<GiftDialog>(Scene, "GiftDialogInstance");
      var first = Rows().First(r => Field<Text>(r, "userName").text == "走り屋");
      first.onClickGift();
      Engine.Run(2f);
      Assert.True(gift.gameObject.activeSelf);
      Assert.Equal("ブーストドリンク×1", Field<Text>(gift, "sendGiftName").text);
      gift.OnClickClose();
      Engine.Run(2f);
      // Within follow_gift_interval_hour the row shows the time left and a second gift opens nothing.
      first = Rows().First(r => Field<Text>(r, "userName").text == "走り屋");
      Assert.Equal("残り\n23時間", Field<Text>(first, "remainTimeText").text);
      first.onClickGift();
      Engine.Run(2f);
      Assert.False(gift.gameObject.activeSelf);
      // All gift reaches only the mutual follow, whose thanks carry the bonus.
      Scene.OnClickAllGift();
      Engine.Run(2f);
      Assert.True(gift.gameObject.activeSelf);
      Assert.True(Field<GameObject>(gift, "FllowBonusFrame").activeSelf);
      Assert.False(Field<FriendListManager>(Scene, "mFriendListManagerInstance").isGift());
    }
  }

  [Fact]
  public void AMembersProfileOpensFromTheList() {
    using (var run = OpenFriend()) {
      Page(Scene.OnClickFollower);
      // Opening a profile changes to the Profile scene, where the follower panel shows that
      // member's id and last play.
      Rows().First(r => Field<Text>(r, "userName").text == "のんびり先輩").onClickProfile();
      Assert.True(run.RunUntilScene(Game.Constants.SCENE_PROFILE));
      Engine.Run(1f);
      var panel = (Profile.FollowerPanel)UnityPlayer.Find(typeof(Profile.FollowerPanel));
      Assert.Equal("200000001", Field<Text>(panel, "playerId").text);
      Assert.Equal("2時間前", Field<Text>(panel, "lastPlayText").text);
    }
  }

  [Fact]
  public void InviteButtonsOpenLineAndTwitterAndTheIdCopies() {
    using (OpenFriend()) {
      // openedUrls is a static list kept between tests, so it is emptied before counting.
      Application.openedUrls.Clear();
      Page(Scene.OnClickIdSearch);
      Scene.OnClickIdCopy();
      // The copy goes through an Android plugin call recorded in AndroidJavaObject.staticCalls;
      // the last one must carry the member's rid.
      Assert.Equal("jp.co.galneno.unity.ClipboardPlugin.copy(" + UserData.GetPlayerData().rid + ")", AndroidJavaObject.staticCalls.Last());
      Page(Scene.OnClickFriendInvite);
      Scene.OnClickLine();
      Engine.Run(1f);
      Scene.OnClickTwitter();
      Engine.Run(1f);
      Assert.Equal(2, Application.openedUrls.Count);
      Assert.StartsWith("http://line.naver.jp/R/msg/text/?", Application.openedUrls[0]);
      // The first URL shares through LINE and the second through Twitter.
      Assert.StartsWith("http://twitter.com/intent/tweet?text=", Application.openedUrls[1]);
    }
  }

  /// <summary>
  /// Cases sit at boundaries: 299 s reads 5 minutes, 59 minutes already reads 1 hour, 23 h 59 min
  /// 59 s stays 23 hours, 47 h reads 1 day, just under 30 days reads 29 days and 30 days gets the
  /// over-30-days text.
  /// </summary>
  [Theory]
  [InlineData(4 * 60 + 59, "5分前")]
  [InlineData(30 * 60, "30分前")]
  [InlineData(59 * 60, "1時間前")]
  [InlineData(23 * 3600 + 3599, "23時間前")]
  [InlineData(47 * 3600, "1日前")]
  [InlineData(29 * 86400 + 86399, "29日前")]
  [InlineData(30 * 86400, "30日以上前")]
  public void LastLoginShowsTruncatedMinutesHoursOrDays(int seconds, string shown) {
    // GetLastPlayString is a private instance method, so it is invoked by reflection on a bare
    // FriendList added to a new GameObject.
    var m = typeof(FriendList).GetMethod("GetLastPlayString", BindingFlags.NonPublic | BindingFlags.Instance);
    var row = new GameObject("row").AddComponent<FriendList>();
    Assert.Equal(shown, m.Invoke(row, new object[] { TimeSpan.FromSeconds(seconds) }));
  }
}
