/*
 * Holds friend-race settings and server responses in one shared object. GetData creates it lazily,
 * and SetData can replace it outright.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Core.Net;

public class FriendRaceData
{
    private static FriendRaceData instance = null;

    public int playerCount;
    public int ruleID;
    public int lvCrrectID;
    public string ruleText;
    public string lvCrrectText;
    public string courseName;
    public string col;
    public Sprite thumnail;

    public Dictionary<string, ExitGames.Client.Photon.Hashtable> customPropaties =
        new Dictionary<string, ExitGames.Client.Photon.Hashtable>();

    public FriendRaceStartResponse response;
    public FriendRaceEndResponse endResponse;

    public bool playFriendRace;

    /// <summary>
    /// Returns true only when ruleID is nonzero and playFriendRace is set. The local result is just
    /// the constant true that playFriendRace is compared against.
    /// </summary>
    public bool IsChiken()
    {
        bool result = true;
        return ruleID != 0 && playFriendRace == result;
    }

    public static FriendRaceData GetData()
    {
        if (instance == null)
        {
            instance = new FriendRaceData();
        }
        return instance;
    }

    /// <summary>
    /// Passing null makes the next GetData build a fresh, empty object.
    /// </summary>
    public static void SetData(FriendRaceData newData)
    {
        instance = newData;
    }

}
