using System.Collections.Generic;
using Base.Util;
using Game.Core.Net;

/// <summary>
/// Holder of the last arena race's result from /v1/arena/finish (as RaceResultData is for quests):
/// the player's rank, the one-two finish, the trophies gained and the members not yet followed.
/// </summary>
public class ArenaResultData
{
    private static ArenaResultData instance = null;

    public int myRank;
    public bool isOneTwoFinish;
    /// <summary>Trophies gained this race (negative when lost).</summary>
    public int trophy;
    public List<ArenaFinishResponse.NotFollorMemberData> notFollowMembers = new List<ArenaFinishResponse.NotFollorMemberData>();

    public static ArenaResultData GetInstance()
    {
        if (instance == null)
        {
            instance = new ArenaResultData();
        }
        return instance;
    }

    /// <summary>Starts a race with an empty result.</summary>
    public static void Init()
    {
        instance = new ArenaResultData();
    }

    /// <summary>A null response or result leaves the data as it was.</summary>
    public void SetFinishResponse(ArenaFinishResponse response)
    {
        if (response == null || response.result == null)
        {
            return;
        }
        var result = response.result;
        myRank = StringUtil.ToInt(result.rank);
        isOneTwoFinish = result.flg_12_finish == "1";
        trophy = StringUtil.ToInt(result.trophy) - StringUtil.ToInt(result.before_trophy);
        notFollowMembers = new List<ArenaFinishResponse.NotFollorMemberData>(result.not_follow_members ?? new ArenaFinishResponse.NotFollorMemberData[0]);
    }
}
