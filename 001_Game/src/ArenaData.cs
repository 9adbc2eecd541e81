using System;
using System.Collections.Generic;
using System.Linq;
using Base.Util;
using Game.Core.Net;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Process-wide arena session state, the arena's twin of FriendRaceData: the arena list and
/// rewards from /v1/arena/, the open status and hours, the matched players' Photon properties and
/// the racers and start response of the current arena race.
/// </summary>
public class ArenaData
{
    /// <summary>arena_open_status as the server sends it ("1" when absent).</summary>
    public enum ArenaOpenStatus { CLOSE = 0, OPEN = 1, BETA = 2 }

    private static ArenaData instance = null;

    public ArenaOpenStatus openStatus = ArenaOpenStatus.OPEN;
    public bool isCloseArenaDebug;
    public bool flagReward;
    /// <summary>Room to join directly on entering the arena (0 = none); kept by Init.</summary>
    public int directRoomId;

    public Dictionary<int, ArenaResponse.ArenaInfoData> arenaList = new Dictionary<int, ArenaResponse.ArenaInfoData>();
    public ArenaResponse.ArenaWinRewards winReward;
    public ArenaResponse.ArenaTransitionData transition;
    public ArenaResponse.TrophyConvertData trophyConvert;
    public ArenaResponse.CompReward compReward;
    public ArenaResponse.StampData[] stamps;
    private string currentArenaId;

    public ArenaResponse.ArenaInfoData activeArenaInfoData;
    public ArenaStartResponse response;
    public List<int> useCharacterIds = new List<int>();
    public List<int> frontCharacterIds = new List<int>();
    public List<Hashtable> customPropaties = new List<Hashtable>();
    public Hashtable myPropatie;
    public bool isReversePlayerNum;
    public int minMemberArenaRank;
    public Player player, partner, opponent1, opponent2;
    public bool existPartner, existOpponent1, existOpponent2;

    public static ArenaData GetInstance()
    {
        if (instance == null)
        {
            instance = new ArenaData();
        }
        return instance;
    }

    /// <summary>Clears the arena's response data and the race session; the open status, debug close, reward flag and direct room stay.</summary>
    public void Init()
    {
        arenaList.Clear();
        winReward = null; transition = null; trophyConvert = null; compReward = null; stamps = null; currentArenaId = null;
        activeArenaInfoData = null; response = null; myPropatie = null; isReversePlayerNum = false; minMemberArenaRank = 0;
        useCharacterIds.Clear(); frontCharacterIds.Clear(); customPropaties.Clear();
        player = partner = opponent1 = opponent2 = null;
        existPartner = existOpponent1 = existOpponent2 = false;
    }

    public void SetArenaDataResponse(ArenaResponse res)
    {
        currentArenaId = res.current_arena_id;
        arenaList = (res.arena_list ?? new ArenaResponse.ArenaInfoData[0]).ToDictionary(a => StringUtil.ToInt(a.id));
        winReward = res.win_rewards;
        transition = res.arena_transition;
        trophyConvert = res.trophy_convert;
        compReward = res.comp_reward;
        stamps = res.stamp;
    }

    /// <summary>Closed by the server's status, or by the debug switch in the settings.</summary>
    public bool IsClosedArena()
    {
        return isCloseArenaDebug || openStatus == ArenaOpenStatus.CLOSE;
    }

    /// <summary>
    /// True outside the daily hours arena_open_time to arena_close_time (server time); equal times
    /// mean open all day, and a close time before the open time runs past midnight.
    /// </summary>
    public bool IsArenaOverTime()
    {
        TimeSpan open = TimeSpan.Parse(SettingMaster.Get<string>("arena_open_time"));
        TimeSpan close = TimeSpan.Parse(SettingMaster.Get<string>("arena_close_time"));
        TimeSpan now = ServerDateTime.Now.TimeOfDay;
        if (open == close) return false;
        if (open < close) return now < open || now >= close;
        return now >= close && now < open;
    }

    public static ArenaResponse.ArenaInfoData GetArenaData(int arenaId)
    {
        ArenaResponse.ArenaInfoData data;
        GetInstance().arenaList.TryGetValue(arenaId, out data);
        return data;
    }

    public static ArenaResponse.ArenaInfoData GetArenaDataRank(int rank)
    {
        return GetInstance().arenaList.Values.FirstOrDefault(a => a.rank == rank.ToString());
    }

    public static ArenaResponse.ArenaInfoData GetCurrentArenaData()
    {
        return GetArenaData(StringUtil.ToInt(GetInstance().currentArenaId));
    }

    public static int GetCurrentArenaRank()
    {
        var data = GetCurrentArenaData();
        return data == null ? 0 : StringUtil.ToInt(data.rank);
    }
}
