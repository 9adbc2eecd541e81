// Stand-in for the game server's friend race routes: /v1/friend_race/ (courses, stamps, first meetings
// left), /v1/friend_race/start (a race against one to three members) and /v1/friend_race/finish.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  /// <summary>A member's friend race state: the open race log and its opponents, the members met in friend races.</summary>
  public sealed class FriendRaceState {
    public int next_log = 1, log_id;
    public List<int> opponents = new List<int>(), met = new List<int>();
  }

  public sealed partial class Member { public FriendRaceState friend_race = new FriendRaceState(); }

  sealed class FriendRaceRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/friend_race"] = List;
      map["/v1/friend_race/start"] = Start;
      map["/v1/friend_race/finish"] = Finish;
    }

    static int Left(Request req, Member m) { return System.Math.Max(0, req.Store.Setting("limit_member_first_meeting") - m.friend_race.met.Count); }

    static JsonObject List(Request req) {
      var m = req.Auth();
      return new JsonObject { ["course"] = ArenaRoutes.data["courses"].DeepClone(), ["stamp"] = ArenaRoutes.data["friend_stamps"].DeepClone(), ["residue_first_meeting"] = Left(req, m).ToString() };
    }

    /// <summary>Opens a race log on the course; opponent1 must name another member id, opponents 2 and 3 may be left out
    /// (a member this server does not hold comes as no profile).</summary>
    static JsonObject Start(Request req) {
      var m = req.Auth();
      var course = ArenaRoutes.data["courses"][req["course_id"] ?? ""] ?? throw new ApiError(400, "unknown course");
      var others = new[] { "opponent1_member_id", "opponent2_member_id", "opponent3_member_id" }.Select(k => ArenaRoutes.Other(req, req[k], null)).ToArray();
      int first;
      if (!int.TryParse(req["opponent1_member_id"], out first) || first <= 0 || first == m.id) throw new ApiError(400, "no opponent");
      var res = ArenaRoutes.Race(req, m, (string)course["stage_id"]);
      var f = m.friend_race;
      f.log_id = f.next_log++;
      f.opponents = new[] { "opponent1_member_id", "opponent2_member_id", "opponent3_member_id" }.Select(k => { int n; return int.TryParse(req[k], out n) ? n : 0; }).Where(n => n > 0).ToList();
      res["log_id"] = f.log_id.ToString();
      res["course"] = course.DeepClone();
      for (int i = 0; i < 3; i++) res["opponent" + (i + 1)] = others[i];
      return res;
    }

    /// <summary>Closes the log; opponents met for the first time count as first meetings (up to limit_member_first_meeting).</summary>
    static JsonObject Finish(Request req) {
      var m = req.Auth();
      var f = m.friend_race;
      if (f.log_id == 0 || req["log_id"] != f.log_id.ToString()) throw new ApiError(400, "invalid log");
      f.log_id = 0;
      if (req["flg_goal"] == "1") m.num_multi_goal++; if (req["flg_win"] == "1") m.num_multi_win++;
      var first = f.opponents.Where(id => !f.met.Contains(id)).Take(Left(req, m)).ToList();
      f.met.AddRange(first);
      var notFollow = f.opponents.Where(id => !m.follows.Contains(id)).Select(id => (JsonNode)ArenaRoutes.Other(req, id.ToString(), null)).Where(o => o != null).ToArray();
      return new JsonObject { ["not_follow_members"] = new JsonArray(notFollow), ["num_first_meeting"] = first.Count.ToString(), ["items"] = req.Store.Seed["items"].DeepClone() };
    }
  }
}
