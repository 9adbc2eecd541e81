// Stand-in for Photon PUN's PhotonNetwork and its room types: a plain in-process Photon cloud.
// Connect, lobbies, rooms with their custom properties and players live in this process; the only
// players are this client and those the Player's host part adds (AddRemotePlayer). Answers come as PUN's callbacks
// (OnConnectedToMaster, OnJoinedRoom...), sent to every active MonoBehaviour on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting }

public enum DisconnectCause { DisconnectByServerTimeout }

public enum PhotonTargets { All, Others, AllBuffered }

/// <summary>Photon's operation error codes, as OnPhotonJoinRoomFailed/OnPhotonCreateRoomFailed pass them (codeAndMsg[0]).</summary>
public static class ErrorCode {
  public const short GameDoesNotExist = 32758;
  public const short GameClosed = 32764;
  public const short GameFull = 32765;
  public const short GameIdAlreadyExists = 32766;
}

public class TypedLobby {
  public string Name { get; set; }
  internal string Key { get { return Name ?? ""; } }
}

public class RoomOptions {
  public byte MaxPlayers { get; set; }
  public Hashtable CustomRoomProperties { get; set; }
}

/// <summary>A room as the lobby lists it: only the properties the room lists in the lobby.</summary>
public class RoomInfo {
  protected Hashtable properties = new Hashtable();
  public string Name { get; protected set; }
  public virtual int PlayerCount { get; protected set; }
  public virtual bool IsOpen { get; set; } = true;
  public virtual int MaxPlayers { get; set; }
  public Hashtable CustomProperties { get { return properties; } }

  internal RoomInfo() { }
  internal RoomInfo(Room room) {
    Name = room.Name; PlayerCount = room.PlayerCount; IsOpen = room.IsOpen; MaxPlayers = room.MaxPlayers;
    foreach (var key in room.lobbyKeys) if (room.CustomProperties.ContainsKey(key)) properties[key] = room.CustomProperties[key];
  }
}

public class Room : RoomInfo {
  internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
  internal string lobby;
  internal string[] lobbyKeys = new string[0];
  internal int nextActor = 1;
  bool open = true;
  int maxPlayers;

  internal Room(string name, RoomOptions options, string lobby) {
    Name = name; this.lobby = lobby;
    if (options != null) { maxPlayers = options.MaxPlayers; properties.Merge(options.CustomRoomProperties); }
  }

  public override int PlayerCount { get { return players.Count; } }
  public override bool IsOpen { get { return open; } set { open = value; PhotonNetwork.RoomListChanged(); } }
  public override int MaxPlayers { get { return maxPlayers; } set { maxPlayers = value; PhotonNetwork.RoomListChanged(); } }

  public void SetCustomProperties(Hashtable propertiesToSet) {
    properties.Merge(propertiesToSet);
    PhotonNetwork.RoomListChanged();
  }

  public void SetPropertiesListedInLobby(string[] propsListedInLobby) {
    lobbyKeys = propsListedInLobby ?? new string[0];
    PhotonNetwork.RoomListChanged();
  }

  internal PhotonPlayer Add(PhotonPlayer p) { p.ID = nextActor++; players.Add(p); PhotonNetwork.RoomListChanged(); return p; }
}

public class PhotonPlayer {
  readonly Hashtable properties = new Hashtable();
  public int ID { get; internal set; } = -1;
  public Hashtable CustomProperties { get { return properties; } }
  public bool IsLocal { get { return this == PhotonNetwork.player; } }
  public void SetCustomProperties(Hashtable propertiesToSet) { properties.Merge(propertiesToSet); }
  public override string ToString() { return "#" + ID + " " + properties["name"]; }
}

public static class PhotonNetwork {
  static readonly List<Room> rooms = new List<Room>();
  static readonly List<Action> pending = new List<Action>();
  static PhotonQueue queue;
  static string lobby;
  static bool roomListDirty;

  public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;
  public static bool connected {
    get { return connectionStateDetailed >= ClientState.ConnectedToMaster && connectionStateDetailed <= ClientState.Leaving; }
  }
  /// <summary>A connection was started and is not closed (FriendMatchingLoby reads it as "not disconnected").</summary>
  public static bool connecting { get { return connectionStateDetailed != ClientState.PeerCreated && connectionStateDetailed != ClientState.Disconnecting; } }
  public static readonly PhotonPlayer player = new PhotonPlayer();
  public static Room room { get; private set; }
  public static PhotonPlayer[] playerList { get { return room == null ? new[] { player } : room.players.OrderBy(p => p.ID).ToArray(); } }
  public static PhotonPlayer[] otherPlayers { get { return playerList.Where(p => p != player).ToArray(); } }
  /// <summary>The cloud's clock in seconds, the same for every player of a room.</summary>
  public static double time { get { return Time.realtimeSinceStartup; } }
  public static float BackgroundTimeout { get; set; } = 60f;
  public static bool autoCleanUpPlayerObjects { get; set; } = true;

  public static bool ConnectUsingSettings(string gameVersion) {
    if (connectionStateDetailed != ClientState.PeerCreated) {
      Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'PeerCreated'. Current state: " + connectionStateDetailed);
      return false;
    }
    connectionStateDetailed = ClientState.ConnectingToMasterserver;
    Later(() => ToMaster());
    return true;
  }

  public static void Disconnect() {
    if (connectionStateDetailed == ClientState.PeerCreated || connectionStateDetailed == ClientState.Disconnecting) return;
    connectionStateDetailed = ClientState.Disconnecting;
    Later(() => {
      LeaveCurrentRoom();
      lobby = null;
      connectionStateDetailed = ClientState.PeerCreated;
      Send("OnDisconnectedFromPhoton");
    });
  }

  public static bool JoinLobby(TypedLobby typedLobby) {
    if (connectionStateDetailed != ClientState.ConnectedToMaster && connectionStateDetailed != ClientState.JoinedLobby) return false;
    string key = typedLobby == null ? "" : typedLobby.Key;
    Later(() => {
      if (connectionStateDetailed != ClientState.ConnectedToMaster && connectionStateDetailed != ClientState.JoinedLobby) return;
      lobby = key;
      connectionStateDetailed = ClientState.JoinedLobby;
      Send("OnJoinedLobby");
      RoomListChanged();
    });
    return true;
  }

  /// <summary>The rooms of the joined lobby, as last listed (only while in that lobby).</summary>
  public static RoomInfo[] GetRoomList() {
    if (connectionStateDetailed != ClientState.JoinedLobby) return new RoomInfo[0];
    return rooms.Where(r => r.lobby == lobby && r.PlayerCount > 0).Select(r => new RoomInfo(r)).ToArray();
  }

  public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
    var from = connectionStateDetailed;
    if (from != ClientState.ConnectedToMaster && from != ClientState.JoinedLobby) return false;
    string lobbyKey = typedLobby != null ? typedLobby.Key : lobby ?? "";
    string name = roomName ?? Guid.NewGuid().ToString("N");
    connectionStateDetailed = ClientState.Joining;
    Later(() => {
      if (connectionStateDetailed != ClientState.Joining) return;
      if (Find(name) != null) {
        connectionStateDetailed = from;
        Send("OnPhotonCreateRoomFailed", new object[] { ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist." });
        return;
      }
      var r = new Room(name, roomOptions, lobbyKey);
      rooms.Add(r);
      Enter(r);
      Send("OnCreatedRoom");
      Send("OnJoinedRoom");
    });
    return true;
  }

  public static bool JoinRoom(string roomName) {
    var from = connectionStateDetailed;
    if (from != ClientState.ConnectedToMaster && from != ClientState.JoinedLobby) return false;
    connectionStateDetailed = ClientState.Joining;
    Later(() => {
      if (connectionStateDetailed != ClientState.Joining) return;
      var r = Find(roomName);
      short error = r == null ? ErrorCode.GameDoesNotExist : !r.IsOpen ? ErrorCode.GameClosed
        : r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers ? ErrorCode.GameFull : (short)0;
      if (error != 0) {
        connectionStateDetailed = from;
        Send("OnPhotonJoinRoomFailed", new object[] { error, "Join failed: " + error });
        return;
      }
      Enter(r);
      Send("OnJoinedRoom");
    });
    return true;
  }

  public static bool LeaveRoom() {
    if (connectionStateDetailed != ClientState.Joined) return false;
    connectionStateDetailed = ClientState.Leaving;
    Later(() => {
      LeaveCurrentRoom();
      Send("OnLeftRoom");
      ToMaster();
    });
    return true;
  }

  // ---- for the Player's host part: the other clients of the cloud ----
  /// <summary>A player of another client joins the room of that name with those properties; when no
  /// such room exists the player makes it (open, listing all its properties in the lobby).</summary>
  public static PhotonPlayer AddRemotePlayer(string roomName, Hashtable properties = null, RoomOptions options = null, TypedLobby typedLobby = null) {
    var r = Find(roomName);
    if (r == null) {
      r = new Room(roomName, options, typedLobby != null ? typedLobby.Key : lobby ?? "");
      r.lobbyKeys = r.CustomProperties.Keys.OfType<string>().ToArray();
      rooms.Add(r);
    } else if (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers) {
      throw new InvalidOperationException("Room " + roomName + " is full.");
    }
    var p = new PhotonPlayer();
    p.SetCustomProperties(properties);
    r.Add(p);
    if (r == room) Later(() => Send("OnPhotonPlayerConnected", p));
    return p;
  }

  /// <summary>For tests: a cloud with no rooms and this client not connected, as a new process starts.</summary>
  public static void Reset() {
    rooms.Clear(); pending.Clear();
    room = null; lobby = null; queue = null; roomListDirty = false;
    connectionStateDetailed = ClientState.PeerCreated;
    player.ID = -1; player.CustomProperties.Clear();
  }

  // ---- the cloud ----
  static Room Find(string name) { return rooms.FirstOrDefault(r => r.Name == name); }

  static void ToMaster() {
    if (connectionStateDetailed == ClientState.PeerCreated) return;
    lobby = null;
    connectionStateDetailed = ClientState.ConnectedToMaster;
    Send("OnConnectedToMaster");
  }

  static void Enter(Room r) {
    lobby = null;
    r.Add(player);
    room = r;
    connectionStateDetailed = ClientState.Joined;
  }

  static void LeaveCurrentRoom() {
    if (room == null) return;
    Remove(room, player);
    room = null;
    player.ID = -1;
  }

  static void Remove(Room r, PhotonPlayer p) {
    r.players.Remove(p);
    if (r.PlayerCount == 0) rooms.Remove(r);
    RoomListChanged();
  }

  /// <summary>A room changed: a client in the lobby gets OnReceivedRoomListUpdate on a later frame.</summary>
  internal static void RoomListChanged() {
    if (roomListDirty) return;
    roomListDirty = true;
    Later(() => {
      roomListDirty = false;
      if (connectionStateDetailed == ClientState.JoinedLobby) Send("OnReceivedRoomListUpdate");
    });
  }

  static void Later(Action a) {
    if (queue == null) {
      var go = new GameObject("PhotonMono") { hideFlags = HideFlags.HideAndDontSave };
      UnityEngine.Object.DontDestroyOnLoad(go);
      queue = go.AddComponent<PhotonQueue>();
    }
    pending.Add(a);
  }

  /// <summary>Sends a PUN callback to every active MonoBehaviour that has it.</summary>
  static void Send(string callback, object arg = null) {
    foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) {
      if (mb) Engine.Invoke(mb, callback, arg);
    }
  }

  /// <summary>Runs the answers queued before this frame (the hidden object's Update).</summary>
  internal static void RunPending() {
    var now = pending.ToArray();
    pending.Clear();
    foreach (var a in now) a();
  }

  class PhotonQueue : MonoBehaviour {
    void Update() { RunPending(); }
  }
}
