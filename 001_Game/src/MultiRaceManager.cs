/*
 * Coordinates a Photon multiplayer race through custom properties. Each client publishes handshake
 * flags on its own player, and each setup step waits until every player in the room has set one
 * true; WaitDelay can force laggards out after 30 seconds. A buffered RPC then seeds room goal
 * data and starts the race. During the race each client writes a 'connectingTimeN' room heartbeat
 * and watches the others' values to show leave or return messages. Losing the connection sends it
 * home, and a cleared 'connecting' flag reruns setup as a single race with its saved players.
 */
using ExitGames.Client.Photon;
using Game;
using Game.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MultiRaceManager : Photon.MonoBehaviour {

	[SerializeField]
	private GameObject playerPrefab;

	[SerializeField]
	private LeavePlayerMessage redTeamLeaveMessage;
	[SerializeField]
	private LeavePlayerMessage blueTeamLeaveMessage;
	[SerializeField]
	private LeavePlayerMessage redTeam2LeaveMessage;
	[SerializeField]
	private LeavePlayerMessage blueTeam2LeaveMessage;
	[SerializeField]
	private LeavePlayerMessage yellowTeamLeaveMessage;
	[SerializeField]
	private LeavePlayerMessage greenTeamLeaveMessage;
	[SerializeField]
	private List<LeavePlayerMessage> teamLeaveMessages;

	private RaceScene raceScene;
	private RaceController raceController;

	[NonSerialized]
	public PhotonView view;
	[NonSerialized]
	public bool endLoadAssets = false;

	// Wait Setting
	private float WAIT_DELAY_MAX = 30f;
	/// <summary>
	/// Seconds summed by WaitDelay across frames; reset to 0 whenever a wait ends, so each wait
	/// gets its own 30 s limit.
	/// </summary>
	private float waitDelayCount;

	private bool isDisconnect = false;
	private List<int> viewIdList = new List<int>();
	/// <summary>
	/// These three arrays are indexed by player id minus one: the last heartbeat value seen, the
	/// local time it last changed, and whether the player counts as connected.
	/// </summary>
	private float[] lastUpdateConnectTime = new float[Constants.MAX_PLAYER];
	private float[] notConnectingTime = new float[Constants.MAX_PLAYER];
	private bool[] isConnect = new bool[Constants.MAX_PLAYER] { true, true, true, true };
	private bool isPrepareRace = false;
	private float lastUpdateTime;
	private bool isTimeout = false;
	/// <summary>
	/// Players RaceController held before ReadyInit cleared its list; Update puts them back when
	/// this client falls back to single play.
	/// </summary>
	private List<Player> tempPlayerList = new List<Player>();
	private int myDateSecond;
		
	void Awake()
	{
		// Get Component
		view = GetComponent<PhotonView> ();
		raceScene = GetComponent<RaceScene> ();
		raceController = GetComponent<RaceController> ();

		isPrepareRace = false;
	}

	/// <summary>
	/// Coroutine: builds objects for each seat listed in the room, waits until RaceController holds
	/// as many players as the room has, then sets 'setPlayerObject' so WaitDelay can count this
	/// client as ready.
	/// </summary>
	public IEnumerator CreatePlayerObject()
	{
		// Create My Player
		CreateMyPlayer ();

		while (raceController.GetPlayers().Count < PhotonNetwork.room.PlayerCount) {
			yield return null;
		}

		ReadySetPlayerObject ();
	}

	void Update()
	{
		var raceData = UserData.GetRaceData ();
		if (raceData.IsMulti () && raceData.type != GameController.NetworkType.SERVER) {
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				OnDisconnectedFromPhoton ();
			
				if (isPrepareRace) {
					raceScene.ChangeScene (Game.Constants.SCENE_HOME, true, false);
				}
			}
				
			Hashtable hash = PhotonNetwork.player.CustomProperties;
			if (!hash.ContainsKey ("connecting") || !hash.ContainsKey ("init")) {
				return;
			}

			// 'connecting' false after 'init' true (the state ForceRemovePlayer leaves players
			// that missed a wait) means this client was dropped: it disconnects, stops its
			// coroutines and reruns Setup as a single race with the players saved in
			// tempPlayerList.
			if (!(bool)PhotonNetwork.player.CustomProperties ["connecting"] && (bool)PhotonNetwork.player.CustomProperties ["init"]) {
				Disconnect ();
				StopAllCoroutines ();

				UserData.GetRaceData ().type = GameController.NetworkType.SINGLE;
				raceController.GetPlayers ().Clear ();

				foreach (var item in tempPlayerList) {
					raceController.GetPlayers ().Add (item);
				}

				raceController.networkType = UserData.GetRaceData ().type;

				StartCoroutine (raceController.Setup ());
			}
		}
	}
		
	/// <summary>
	/// Zeroes the four room heartbeats first; CheckLastConnectTime flags a player only once their
	/// value is above 0, so nobody is reported gone before their first heartbeat. It then waits for
	/// every player's 'setPlayerObject' and starts Setup locally.
	/// </summary>
	public IEnumerator WaitForMultiInit()
	{
		var room = PhotonNetwork.room;
		var hash = new ExitGames.Client.Photon.Hashtable ();
		hash.Add ("connectingTime1", 0f);
		room.SetCustomProperties (hash);

		room = PhotonNetwork.room;
		hash = new ExitGames.Client.Photon.Hashtable();
		hash.Add("connectingTime2", 0f);
		room.SetCustomProperties (hash);

		room = PhotonNetwork.room;
		hash = new ExitGames.Client.Photon.Hashtable();
		hash.Add("connectingTime3", 0f);
		room.SetCustomProperties (hash);

		room = PhotonNetwork.room;
		hash = new ExitGames.Client.Photon.Hashtable();
		hash.Add("connectingTime4", 0f);
		room.SetCustomProperties (hash);

		isTimeout = false;
		isDisconnect = false;
		raceController.SetPlayerObject ();

		while (WaitDelay("setPlayerObject")) {
			yield return null;
		}

		CallStartNetworkGame ();
	}

	public void CallPrepareRace()
	{
		if (isPrepareRace) {
			return;
		}

		// AllBuffered also delivers the RPC to clients that join later; the isPrepareRace guard in
		// PrepareRaceRPC makes a repeated delivery a no-op.
		view.RPC ("PrepareRaceRPC", PhotonTargets.AllBuffered);
	}

	/// <summary>
	/// True only while joined and when every player in the room has the property set true; e.g.
	/// with 4 players of whom 3 have the key, the first count already returns false.
	/// </summary>
	public bool IsAllPlayerSetProperties(string propertieName)
	{
		if (CheckDisconnectOnSetProperties ()) {
			return false;
		}
			
		if (PhotonNetwork.playerList.Count (p => p.CustomProperties.ContainsKey (propertieName)) < PhotonNetwork.room.PlayerCount) {
			return false;
		}

		return PhotonNetwork.playerList.Count (p => {
			bool flag = true;
			return (bool)p.CustomProperties [propertieName] == flag;
		}) == PhotonNetwork.room.PlayerCount;
	}

	private bool CheckDisconnectOnSetProperties()
	{
		// Any state other than Joined counts as disconnected; the exception is reported to
		// BaseSystem only once, guarded by isTimeout.
		if (PhotonNetwork.connectionStateDetailed != ClientState.Joined) {
			if (!isTimeout) {
				isTimeout = true;

				var ex = new System.Exception ();
				BaseSystem.SetException (ex);
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Called each frame while waiting; true means keep waiting. Up to 30 s it waits for every
	/// player to write the key, and it ends once all hold true. Past 30 s, if this client's own
	/// flag is true, the others are forced out and the wait ends; otherwise it keeps returning
	/// true.
	/// </summary>
	private bool WaitDelay(string propertie)
	{
		waitDelayCount += Time.deltaTime;

		if (PhotonNetwork.playerList.Count (p => p.CustomProperties.ContainsKey (propertie)) < PhotonNetwork.room.PlayerCount && waitDelayCount <= WAIT_DELAY_MAX) {
			return true;
		}

		if (PhotonNetwork.playerList.Count (p => {
			bool flag = true;
			return p.CustomProperties.ContainsKey (propertie) && (bool)p.CustomProperties [propertie] == flag;
		}) >= PhotonNetwork.room.PlayerCount) {

			waitDelayCount = 0f;
			return false;
		}

		// Player not completed is remove.
		if (waitDelayCount > WAIT_DELAY_MAX && PhotonNetwork.player.CustomProperties.ContainsKey (propertie) && (bool)PhotonNetwork.player.CustomProperties [propertie]) {
			ForceRemovePlayer (propertie);
			waitDelayCount = 0f;
			return false;
		}

		return true;
	}
		
	private void ForceRemovePlayer(string propertie)
	{
		// A player that never wrote the key counts as not completed.
		var noInitPlayerList = PhotonNetwork.playerList.Where (p => !p.CustomProperties.ContainsKey (propertie) || !(bool)p.CustomProperties [propertie]).ToList ();
		// Writing 'connecting' false into another player's properties is what that player's Update
		// reads as being dropped.
		foreach (var p in noInitPlayerList) {
			var tmpHash = p.CustomProperties;
			tmpHash ["connecting"] = false;
			p.SetCustomProperties (tmpHash);
		}
	}

	/// <summary>
	/// Hides all six leave messages, publishes this client's handshake flags as false with
	/// 'connecting' true, and moves RaceController's players into tempPlayerList so the list can be
	/// rebuilt from network players.
	/// </summary>
	public void ReadyInit()
	{
		redTeamLeaveMessage.gameObject.SetActive (false);
		blueTeamLeaveMessage.gameObject.SetActive (false);
		redTeam2LeaveMessage.gameObject.SetActive (false);
		blueTeam2LeaveMessage.gameObject.SetActive (false);
		yellowTeamLeaveMessage.gameObject.SetActive (false);
		greenTeamLeaveMessage.gameObject.SetActive (false);

		var hash = new ExitGames.Client.Photon.Hashtable ();
		hash.Add ("init", false);
		hash.Add ("setPlayerObject", false);
		hash.Add ("startSetting", false);
		hash.Add ("connecting", true);
		hash.Add ("CountDownReady", false);
		hash.Add ("onShow", false);
		PhotonNetwork.player.SetCustomProperties (hash);

		foreach (var item in raceController.GetPlayers()) {
			tempPlayerList.Add (item);
		}
		raceController.GetPlayers ().Clear ();

		// 'init' turns true only after the flags and the player backup are in place, because
		// Update's single-play fallback needs 'init' true.
		hash = PhotonNetwork.player.CustomProperties;
		hash ["init"] = true;
		PhotonNetwork.player.SetCustomProperties (hash);
	}

	public void ReadySetPlayerObject()
	{
		var hash = PhotonNetwork.player.CustomProperties;
		hash ["setPlayerObject"] = true;
		PhotonNetwork.player.SetCustomProperties (hash);
	}

	[PunRPC]
	private void CallStartNetworkGame()
	{
		StartCoroutine (raceController.Setup ());
	}
		
	public void ReadyStartSetting()
	{
		var hash = PhotonNetwork.player.CustomProperties;
		hash ["startSetting"] = true;
		PhotonNetwork.player.SetCustomProperties (hash);
	}

	[PunRPC]
	private void PrepareRaceRPC()
	{
		if (isPrepareRace) {
			return;
		}

		isPrepareRace = true;

		var room = PhotonNetwork.room;
		var hash = new Hashtable ();
		hash.Add ("goalTime1", float.MaxValue);
		hash.Add ("goalTime2", float.MaxValue);
		hash.Add ("goalTime3", float.MaxValue);
		hash.Add ("goalTime4", float.MaxValue);
		hash.Add ("subGoalTime1", float.MaxValue);
		hash.Add ("subGoalTime2", float.MaxValue);
		hash.Add ("subGoalTime3", float.MaxValue);
		hash.Add ("subGoalTime4", float.MaxValue);
		hash.Add ("endPlayer1", 0);
		hash.Add ("endPlayer2", 0);
		hash.Add ("endPlayer3", 0);
		hash.Add ("endPlayer4", 0);

		room.SetCustomProperties (hash);

		raceController.StartGame ();
	}

	/// <summary>
	/// Walks seat ids 1 to MAX_PLAYER and builds a player only where the room has a 'viewId_N' key;
	/// such seats must also hold int 'charaId1_N' to 'charaId3_N', or the casts throw.
	/// </summary>
	private void CreateMyPlayer()
	{
		var roomHash = PhotonNetwork.room.CustomProperties;
		for (int iPlayerId = 1; iPlayerId <= Constants.MAX_PLAYER; iPlayerId++) {
			if (!roomHash.ContainsKey ("viewId_" + iPlayerId)) {
				continue;
			}

            GameObject player = Instantiate(playerPrefab, playerPrefab.transform.position, Quaternion.identity) as GameObject;
			int viewId = (int)roomHash ["viewId_" + iPlayerId];

			if (UserData.GetRaceData().playerId == iPlayerId) {
				var control = player.GetComponent<Player>();
				raceController.SetMyPlayer (control);
				raceController.myViewId = viewId;
				raceController.myId = iPlayerId;
			}

			// Every client runs this loop on the same room data, so each seat gets the same view
			// id everywhere.
			player.GetPhotonView ().viewID = viewId;
			player.transform.SetParent (raceController.multiPlayers.transform);

			// Add List
			viewIdList.Add (viewId);
			// Called directly here; it relies on the view id set above, because it finds the
			// object through PhotonView.Find.
			AddPlayerToPlayerList(viewId, iPlayerId, (int)roomHash["charaId1_" + iPlayerId], (int)roomHash["charaId2_" + iPlayerId], (int)roomHash["charaId3_" + iPlayerId]);
		}
	}

	[PunRPC]
	private void SpawnPlayerObject(Vector3 pos, Quaternion rotate, int viewId)
	{
		if (!viewIdList.Contains (viewId)) {
			GameObject player = Instantiate(playerPrefab, pos, rotate) as GameObject;
			player.GetPhotonView().viewID = viewId;
			player.transform.SetParent (raceController.multiPlayers.transform);

			viewIdList.Add (viewId);
		}
	}

	[PunRPC]
	private void AddPlayerToPlayerList(int viewId, int playerId, int member1, int member2, int member3)
	{
		var player = PhotonView.Find (viewId).GetComponent<Player>();
		if (!raceController.GetPlayers ().Contains (player)) {
			raceController.GetPlayers ().Add (player);
			player.gameScene = raceScene;
			player.gameController = raceController;

			player.transform.parent = raceController.multiPlayers.transform;
			// Assigning transform.parent keeps world scale, so local scale is reset to 1.
			player.transform.localScale = new Vector3 (1f, 1f, 1f);

			player.id = playerId;

			player.racerNums.Clear ();
			player.racerNums.Add (member1);
			player.racerNums.Add (member2);
			player.racerNums.Add (member3);
		}
	}
		
	public void Disconnect()
	{
		// Single races keep their network type; otherwise the type becomes NONE even when the
		// client was no longer joined.
		if (!raceController.IsSingle ()) {
			if (PhotonNetwork.connectionStateDetailed == ClientState.Joined) {
				PhotonNetwork.player.CustomProperties.Clear ();
				PhotonNetwork.Disconnect ();
			}

			UserData.GetRaceData ().type = GameController.NetworkType.NONE;
		}
	}

	[PunRPC]
	private void RemovePlayer(int playerId)
	{
		var removePlayer = raceController.GetPlayers ().Where (p => p.id == playerId).FirstOrDefault ();
		if (removePlayer == null) {
			return;
		}

		raceController.GetPlayers ().Remove (removePlayer);
	}

	public bool GetIsConnect(int playerId)
	{
		return isConnect [playerId - 1];
	}

	private void OnDisconnectedFromPhoton()
	{
		if (!isDisconnect && !raceController.IsShowResultStats()) {
			SetDisconnect ();
		}
	}
	
	private void OnConnectionFail()
	{
		OnDisconnectedFromPhoton ();
	}

	public void CheckLastConnectTime()
	{
		if (!UserData.GetRaceData ().IsMulti ()) {
			return;
		}

		if (!isPrepareRace || isDisconnect) {
			return;
		}

		// Leaving the Joined state, or a gap above 10 between the current second-of-minute and the
		// one stored at the last heartbeat (0 meaning none yet), sends this client home.
		if (PhotonNetwork.connectionStateDetailed != ClientState.Joined ||
			(DateTime.Now.Second - myDateSecond > 10 && myDateSecond != 0)) {
			SetDisconnect ();
			return;
		}

		var room = PhotonNetwork.room;
		if (room == null) {
			return;
		}
		if (Time.time - lastUpdateTime < 0.5f) {
			return;
		}
		lastUpdateTime = Time.time;

		int iMyNum = (int)PhotonNetwork.player.CustomProperties["playerNum"];
		myDateSecond = DateTime.Now.Second;
		room.SetCustomProperties(new Hashtable { { "connectingTime" + iMyNum, Time.time } });

		for (int i = 0; i < raceController.GetPlayers().Count; i++) {
			var player = raceController.GetPlayers () [i];
			if (player.type == Player.ControlType.CPU) {
				continue;
			}
			// The seat after a human (id + 1) shares that human's connection state when it is a
			// CPU; e.g. human 1 with a CPU at seat 2 updates isConnect[0] and isConnect[1].
			int pairId = player.id + 1;
			var pairPlayer = raceController.GetPlayer (pairId);
			bool isPairCPU = pairPlayer != null && pairPlayer.type == Player.ControlType.CPU;

			var index = player.GetIndex ();
			var key = player.id.ToString ();

			float notConnecting = (float)room.CustomProperties ["connectingTime" + player.id];
			// A heartbeat that changed for a player marked gone means they are back: mark them
			// connected and show the message with its last argument false.
			if (notConnecting != lastUpdateConnectTime [player.id - 1] && !isConnect [player.id - 1]) {
				isConnect [player.id - 1] = true;
				if (isPairCPU) {
					isConnect [player.id] = true;
				}

				if (!player.IsMine ()) {
					if (UserData.GetRaceData ().IsFriendBattle () || UserData.GetRaceData ().IsFriendChickenBattle ()) {
						teamLeaveMessages[index].SetMessage (index + 1, (string)FriendRaceData.GetData ().customPropaties [key] ["name"], false);
					} else {
						if (player.id <= 2) {
							redTeamLeaveMessage.SetMessage (player.id, (string)ArenaData.GetInstance ().customPropaties [player.id - 1] ["name"], false);
						}
						if (player.id > 2) {
							blueTeamLeaveMessage.SetMessage (player.id, (string)ArenaData.GetInstance ().customPropaties [player.id - 1] ["name"], false);
						}
					}
				}
			}

			if (lastUpdateConnectTime [player.id - 1] != notConnecting) {
				lastUpdateConnectTime [player.id - 1] = notConnecting;
				notConnectingTime [player.id - 1] = Time.time;
			}
			// A value stale for over 2 s, once above 0, marks the player gone; e.g. a value last
			// changed at t=10 is flagged at t=12.5, since 2.5 > 2.
			if (Time.time - notConnectingTime [player.id - 1] > 2f && notConnecting > 0f && isConnect [player.id - 1]) {
				isConnect [player.id - 1] = false;
				if (isPairCPU) {
					isConnect [player.id] = false;
				}

				if (!player.IsMine ()) {
					if (UserData.GetRaceData ().IsFriendBattle () || UserData.GetRaceData ().IsFriendChickenBattle ()) {
						teamLeaveMessages [index].SetMessage (index + 1, (string)FriendRaceData.GetData ().customPropaties [key] ["name"], true);
					} else {
						var parameter = GetProperty (player.id);
						if (parameter != null) {
							if (player.id <= 2) {
								redTeamLeaveMessage.SetMessage (player.id, (string)parameter ["name"], true);
							}
							if (player.id > 2) {
								blueTeamLeaveMessage.SetMessage (player.id, (string)parameter ["name"], true);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Linear scan of ArenaData's rows for the one whose 'playerNum' equals the id; null if none
	/// does.
	/// </summary>
	private Hashtable GetProperty(int playerId)
	{
		foreach (Hashtable parameter in ArenaData.GetInstance().customPropaties) {
			if ((int)parameter ["playerNum"] == playerId) {
				return parameter;
			}
		}
		return null;
	}

	private void SetDisconnect()
	{
		// Set first so later disconnect callbacks and heartbeat checks return early.
		isDisconnect = true;

		raceController.networkType = GameController.NetworkType.NONE;
		Disconnect ();
		raceScene.ChangeScene (Game.Constants.SCENE_HOME, true, false);
	}
}
