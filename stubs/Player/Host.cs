// The Player's host part: the other clients of the Photon cloud stand-in (players of other devices in
// a room, a room they hold, the RPCs they send), played as their own copies of the game would. Each is
// a new member of the game server stand-in (its nickname its name) carrying the player properties the lobbies
// read (this client's, with its own id, name and seat), and takes on each step flag or state this client sets.
// The Player's `host` command and the tests use it.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class Host : MonoBehaviour {
  static readonly string[] own = { "id", "userID", "name", "playerNum", "isHost" };
  static Host instance;
  readonly Hashtable seen = new Hashtable();
  /// <summary>The holders of rooms the host part holds, until their SetPlayer reaches this client; the friend room's start timer.</summary>
  readonly System.Collections.Generic.List<PhotonPlayer> holders = new System.Collections.Generic.List<PhotonPlayer>();
  string friendRoom;
  float timer = -1;

  /// <summary>`host seat N [key=value]...`, `host rpc METHOD [ARG]...`, `host room NUMBER [friend] [invite]`.</summary>
  public static void Command(string line) {
    var p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    switch (p[0]) {
      case "seat": Seat(int.Parse(p[1]), p.Skip(2).ToArray()); break;
      case "rpc": Rpc(p[1], p.Skip(2).ToArray()); break;
      case "room": Room(p[1], p.Contains("invite"), p.Contains("friend")); break;
      default: throw new ArgumentException("host seat|rpc|room");
    }
  }

  /// <summary>N other clients' players join the room this client is in, in the next seats; key=value sets a property
  /// (as this client's value of that key is typed, e.g. matchingState=MATCHED_OPPONENT).</summary>
  public static PhotonPlayer[] Seat(int n, params string[] values) {
    var room = PhotonNetwork.room ?? throw new InvalidOperationException("not in a room");
    return Enumerable.Range(0, n).Select(i => {
      JsonObject member;
      var props = Player(PhotonNetwork.playerList.Max(x => x.CustomProperties["playerNum"] as int? ?? 0) + 1, false, out member);
      foreach (var kv in values.Select(v => v.Split('='))) props[kv[0]] = UnityPlayer.Convert(kv[1], PhotonNetwork.player.CustomProperties[kv[0]].GetType());
      return PhotonNetwork.AddRemotePlayer(room.Name, props);
    }).ToArray();
  }

  /// <summary>An arena friend room held by another client under that number (its player in seat 1, the host), or with
  /// friend a friend race room as FriendMatchingLoby makes it (the first course of data/arena.json, the first rule, no level
  /// correction); with invite, its member invites this one to it (the header's invitation). Its player's SetPlayer reaches
  /// this client when it joins, as a buffered RPC does.</summary>
  public static PhotonPlayer Room(string number, bool invite, bool friend = false) {
    JsonObject member;
    var props = Player(1, true, out member);
    PhotonPlayer holder;
    if (friend) {
      var lobby = typeof(FriendRaceMenu.FriendMatchingLoby);
      var course = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "arena.json")))["courses"]["1"];
      props.Remove("id");
      props["userID"] = member["id"].ToString();
      props["matchingState"] = Enum.Parse(lobby.GetNestedType("SEQ", BindingFlags.NonPublic), "SEQ_NONE");
      holder = PhotonNetwork.AddRemotePlayer(number, props, new RoomOptions { MaxPlayers = 4, CustomRoomProperties = new Hashtable {
        { "matchingState", Enum.Parse(lobby.GetNestedType("ROOM_SEQ", BindingFlags.NonPublic), "SEQ_JOIN") }, { "passWard", number }, { "isRandom", false },
        { "courseId", int.Parse((string)course["id"]) }, { "stage", int.Parse((string)course["stage_id"]) }, { "rule", 0 }, { "lvCrrect", 0 }, { "ruleText", "" },
        { "lvCrrectText", "" }, { "lvCrrectNum", 0 }, { "stageName", (string)course["name"] }, { "col", (string)course["color"] } } }, new TypedLobby { Name = "Friend" });
    } else {
      props["matchingState"] = MatchingLobby.PlayerMatchingState.CREATED_FRIENDROOM;
      holder = PhotonNetwork.AddRemotePlayer(number, props, new RoomOptions { MaxPlayers = 2, CustomRoomProperties = new Hashtable {
        { "matchingState", MatchingLobby.PlayerMatchingState.CREATED_FRIENDROOM } } }, new TypedLobby { Name = "Arena" });
    }
    instance.holders.Add(holder);
    if (friend) { instance.friendRoom = number; instance.timer = -1; }
    if (invite) Post("/v1/recruit/start", member, "kind=" + (friend ? 2 : 1) + "&member_ids=" + UserData.GetPlayerData().id + "&room_id=" + number);
    return holder;
  }

  /// <summary>An RPC another client's player sent: run on the view whose object (or a parent) has that [PunRPC] method.</summary>
  public static void Rpc(string method, params object[] args) {
    if (!TryRpc(method, args)) throw new ArgumentException("no view with RPC " + method);
  }

  static bool TryRpc(string method, params object[] args) {
    foreach (var view in FindObjectsOfType<PhotonView>())
      for (var t = view.transform; t != null; t = t.parent)
        foreach (var mb in t.GetComponents<MonoBehaviour>()) {
          var m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length && x.IsDefined(typeof(PunRPC), true));
          if (m != null) { view.ReceiveRpc(method, args.Select((a, i) => a is string s ? UnityPlayer.Convert(s, m.GetParameters()[i].ParameterType) : a).ToArray()); return true; }
        }
    return false;
  }

  /// <summary>Another client's player: a new member, this client's properties with its own id, name and seat.</summary>
  static Hashtable Player(int seat, bool isHost, out JsonObject member) {
    if (!instance) DontDestroyOnLoad(instance = new GameObject("Host").AddComponent<Host>());
    var mine = PhotonNetwork.player.CustomProperties;
    member = Member();
    Post("/v1/member/nickname", member, "nickname=player" + seat);
    var props = new Hashtable { { mine.ContainsKey("userID") ? "userID" : "id", member["id"].ToString() }, { "name", "player" + seat }, { "playerNum", seat }, { "isHost", isHost } };
    foreach (var kv in mine) if (!own.Contains(kv.Key)) props[kv.Key] = kv.Value;
    instance.seen.Clear();
    foreach (var kv in mine) instance.seen[kv.Key] = kv.Value;
    return props;
  }

  /// <summary>Each frame the other players in this client's room take the properties they lack and each step flag or
  /// state (a bool or enum value) this client changed, as their own clients take the same steps.</summary>
  void Update() {
    var mine = PhotonNetwork.player.CustomProperties;
    var changed = mine.Where(kv => (kv.Value is bool || kv.Value is Enum) && !Equals(seen[kv.Key], kv.Value)).Select(kv => kv.Key).ToList();
    foreach (var p in PhotonNetwork.otherPlayers)
      foreach (var kv in mine)
        if (!own.Contains(kv.Key) && (!p.CustomProperties.ContainsKey(kv.Key) || changed.Contains(kv.Key))) p.SetCustomProperties(new Hashtable { { kv.Key, kv.Value } });
    seen.Clear();
    foreach (var kv in mine) seen[kv.Key] = kv.Value;
    holders.RemoveAll(h => PhotonNetwork.otherPlayers.Contains(h) && TryRpc("SetPlayer", h.CustomProperties["playerNum"]));
    if (PhotonNetwork.room != null && PhotonNetwork.room.Name == friendRoom) FriendHost(PhotonNetwork.room);
  }

  /// <summary>The friend room's holder, as FriendMatchingLoby runs for its host: a joined player with no number takes the
  /// lowest free one; from the second player on, the start timer counts down from startCount (the room's "timer"), and at
  /// zero the room is marked SEQ_JOIN_END, closed, and StartRace sent.</summary>
  void FriendHost(Room room) {
    var lobby = typeof(FriendRaceMenu.FriendMatchingLoby);
    Func<PhotonPlayer, int> num = p => p.CustomProperties["playerNum"] as int? ?? 0;
    if (PhotonNetwork.player.CustomProperties.ContainsKey("playerNum") && num(PhotonNetwork.player) == 0)
      PhotonNetwork.player.SetCustomProperties(new Hashtable { { "playerNum", Enumerable.Range(2, 3).First(n => PhotonNetwork.playerList.All(p => num(p) != n)) } });
    if (room.PlayerCount < 2 || timer == 0) return;
    float before = timer;
    timer = timer < 0 ? (float)lobby.GetField("startCount", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) : Math.Max(0, timer - Time.deltaTime);
    if ((int)before != (int)timer) room.SetCustomProperties(new Hashtable { { "timer", (int)timer } });
    if (timer > 0) return;
    room.SetCustomProperties(new Hashtable { { "matchingState", Enum.Parse(lobby.GetNestedType("ROOM_SEQ", BindingFlags.NonPublic), "SEQ_JOIN_END") } });
    room.IsOpen = false;
    TryRpc("StartRace");
  }

  /// <summary>A new member of the game server stand-in (a new device's /v1/initialize), as the server keeps it.</summary>
  static JsonObject Member() {
    Post("/v1/initialize", null, "");
    return JsonNode.Parse(File.ReadAllText(Path.Combine(Engine.DataPath, "gameserver.json")))["members"].AsArray().Last().AsObject();
  }

  static void Post(string path, JsonObject member, string form) {
    var api = Environment.GetEnvironmentVariable("UNITY_HOST_MAP").Split(';')[0].Split('=')[1];
    if (member != null) form += "&uuid=" + member["uuid"] + "&token=" + member["token"];
    new HttpClient().PostAsync(api + path, new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.EnsureSuccessStatusCode();
  }
}
