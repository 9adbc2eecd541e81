// Stand-in for the game server's profile routes: /v1/profile/ (a member's profile with its race counts, team and pennants),
// /v1/member/message, /v1/member/collections, /v1/member/collectionRead, /v1/member/button.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  /// <summary>The member's race results the profile counts (the finish routes add them): quest and event goals and
  /// first places, multiplayer (arena and friend race) goals and wins.</summary>
  public sealed partial class Member { public int num_quest_goal, num_quest_first, num_multi_goal, num_multi_win; }

  sealed class ProfileRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/profile"] = Profile;
      map["/v1/member/message"] = Message;
      map["/v1/member/collections"] = req => new JsonObject { ["member_collections"] = Social.Collections(Social.Auth(req)) };
      map["/v1/member/collectionRead"] = CollectionRead;
    }

    /// <summary>The member member_id names (the asker when empty), seen from the asker.</summary>
    static JsonObject Profile(Request req) {
      var me = Social.Auth(req);
      int id;
      var m = string.IsNullOrEmpty(req["member_id"]) ? me : int.TryParse(req["member_id"], out id) ? req.Store.Find(id) : null;
      if (m == null) throw new ApiError(400, "not found member");
      var unit = m.units.Find(u => u.no == m.current_unit_no);
      return new JsonObject {
        ["profile"] = new JsonObject {
          ["id"] = m.id.ToString(), ["rid"] = m.rid, ["rank"] = m.rank.ToString(), ["last_played_on"] = m.last_accessed_on ?? "",
          ["nickname"] = m.nickname, ["message"] = m.message, ["login_days"] = m.login_days.ToString(), ["total_coin"] = m.coin.ToString(),
          ["num_follow_gift_send"] = m.gift_on.Count.ToString(), ["num_get_character"] = m.characters.Count.ToString(),
          ["num_quest_goal"] = m.num_quest_goal.ToString(), ["num_quert_clear_in_first"] = m.num_quest_first.ToString(),
          ["num_multi_clear"] = m.num_multi_goal.ToString(), ["num_multi_win"] = m.num_multi_win.ToString(),
          ["num_trophy"] = m.num_trophy.ToString(), ["flg_follow"] = me.follows.Contains(m.id) ? "1" : "0",
          ["flg_follower"] = me.followers.Contains(m.id) ? "1" : "0", ["max_follow"] = m.max_follow.ToString(),
          ["training_limit"] = m.training_limit.ToString(), ["arena_rank"] = m.arena_rank.ToString(), ["dash_time"] = m.dash_time.ToString(),
          ["trophy"] = m.trophy.ToString()
        },
        ["unit"] = unit == null ? null : Json.Unit(m, unit, req.Store),
        ["member_collections"] = Social.Collections(m)
      };
    }

    /// <summary>The comment: up to message_max characters, no emoji, no NG word (empty clears it).</summary>
    static JsonObject Message(Request req) {
      var m = req.Auth();
      var text = req["message"] ?? "";
      if (text.Length > (int)Social.Data["message_max"]) throw new ApiError(400, "invalid message");
      if (text.Any(c => char.IsSurrogate(c) || char.GetUnicodeCategory(c) == UnicodeCategory.OtherSymbol)) throw new ApiError(400, "include emoji");
      if (req.Store.Seed["ng_words"].AsArray().Any(w => text.Contains((string)w))) throw new ApiError(400, "include ng word");
      m.message = text;
      return null;
    }

    static JsonObject CollectionRead(Request req) {
      var m = Social.Auth(req);
      var id = req["collection_id"];
      var c = Social.Collections(m).FirstOrDefault(x => (string)x["collection_id"] == id);
      if (c == null || (string)c["flg_done"] != "1") throw new ApiError(400, "not found collection");
      if (!m.collections_read.Contains(id)) m.collections_read.Add(id);
      return null;
    }
  }
}
