// Stand-in for the game server's follow routes: the follow, follower and mutual lists, recommendations, search by rid,
// follow/unfollow/delete within max_follow and max_follower, and gifts once per follow_gift_interval_hour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class FollowRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/follow/follows"] = req => List(req, "follows", m => m.follows);
      // The follower list marks its followers seen (Home's friend badge counts the others).
      map["/v1/follow/followers"] = req => List(req, "followers", m => m.home.followers_seen = m.followers.ToList());
      map["/v1/follow/recommends"] = req => List(req, "recommends", m => req.Store.Members.Where(x => x.id != m.id && !m.follows.Contains(x.id)).OrderByDescending(x => x.last_accessed_on).Take(10).Select(x => x.id).ToList());
      map["/v1/follow/mutual_followers"] = Mutual;
      map["/v1/follow/search"] = Search;
      map["/v1/follow/follow"] = Follow;
      map["/v1/follow/unfollow"] = Unfollow;
      map["/v1/follow/delete"] = Delete;
      map["/v1/follow/send"] = Send;
    }

    static JsonObject Row(Member me, Member o, Request req) {
      var unit = o.units.Find(u => u.no == o.current_unit_no);
      Func<int, Chara> ch = id => o.characters.Find(c => c.id == id);
      string gift, on;
      me.gift_on.TryGetValue(o.id.ToString(), out gift);
      me.follow_on.TryGetValue(o.id.ToString(), out on);
      var leader = unit == null ? null : ch(unit.leader);
      var r = new JsonObject {
        ["id"] = o.id.ToString(), ["rank"] = o.rank.ToString(), ["nickname"] = o.nickname, ["message"] = o.message, ["created_on"] = on ?? "",
        ["is_cross"] = me.follows.Contains(o.id) && me.followers.Contains(o.id) ? "1" : "0",
        ["is_follow"] = me.follows.Contains(o.id) ? "1" : "0", ["is_follower"] = me.followers.Contains(o.id) ? "1" : "0",
        ["leader_character_master_id"] = (leader?.master_character_id ?? 0).ToString(), ["appearance_character_id"] = (leader?.appearance_character_id ?? 0).ToString(),
        ["leader_character_level"] = (leader?.level ?? 0).ToString(),
        ["next_present_on"] = gift == null ? "" : Json.Time(Json.Time(gift).AddHours(req.Store.Setting("follow_gift_interval_hour"))),
        ["last_accessed_on"] = o.last_accessed_on ?? "", ["flg_new"] = "0", ["arena_rank"] = o.arena_rank.ToString(), ["trophy"] = o.trophy.ToString()
      };
      for (int i = 1; i <= 3; i++) {
        var c = unit == null ? null : ch(i == 1 ? unit.character1 : i == 2 ? unit.character2 : unit.character3);
        r["character" + i + "_master_id"] = (c?.master_character_id ?? 0).ToString();
        r["character" + i + "_appearance_character_id"] = (c?.appearance_character_id ?? 0).ToString();
        r["character" + i + "_level"] = (c?.level ?? 0).ToString();
      }
      return r;
    }

    static JsonObject Characters(Request req, IEnumerable<Member> ms) {
      return Social.Characters(req.Store, ms.SelectMany(o => o.characters.Select(c => c.master_character_id.ToString())));
    }

    static JsonObject List(Request req, string key, Func<Member, List<int>> ids) {
      var me = Social.Auth(req);
      var ms = ids(me).Select(req.Store.Find).Where(x => x != null).ToList();
      return new JsonObject { [key] = new JsonArray(ms.Select(o => (JsonNode)Row(me, o, req)).ToArray()), ["characters"] = Characters(req, ms) };
    }

    static JsonObject Mutual(Request req) {
      var me = Social.Auth(req);
      var ms = me.followers.Where(me.follows.Contains).Select(req.Store.Find).Where(x => x != null).ToList();
      var o = new JsonObject();
      foreach (var x in ms) o[x.id.ToString()] = Row(me, x, req);
      return new JsonObject { ["mutual_followers"] = o, ["characters"] = Characters(req, ms) };
    }

    static JsonObject Search(Request req) {
      var me = Social.Auth(req);
      var rid = (req["rid"] ?? "").Trim();
      if (!rid.All(char.IsDigit)) throw new ApiError(400, "invalid parameters");
      var o = req.Store.Members.FirstOrDefault(x => x.rid == rid && x.id != me.id);
      if (o == null) throw new ApiError(400, "not found member");
      return new JsonObject { ["other"] = Row(me, o, req), ["characters"] = Characters(req, new[] { o }) };
    }

    static Member Other(Request req) {
      int id;
      var o = int.TryParse(req["member_id"], out id) ? req.Store.Find(id) : null;
      if (o == null || o.id == req.Member.id) throw new ApiError(400, "not found member");
      return o;
    }

    static JsonObject Follow(Request req) {
      var me = Social.Auth(req);
      var o = Other(req);
      if (me.follows.Contains(o.id)) throw new ApiError(400, "already followed");
      if (me.follows.Count >= me.max_follow) throw new ApiError(400, "max follow");
      if (o.followers.Count >= o.max_follower) throw new ApiError(400, "max follower");
      me.follows.Add(o.id);
      o.followers.Add(me.id);
      me.follow_on[o.id.ToString()] = Json.Time(req.Now);
      return null;
    }

    static JsonObject Unfollow(Request req) {
      var me = Social.Auth(req);
      var o = Other(req);
      if (!me.follows.Remove(o.id)) throw new ApiError(400, "not follow");
      o.followers.Remove(me.id);
      me.follow_on.Remove(o.id.ToString());
      return null;
    }

    static JsonObject Delete(Request req) {
      var me = Social.Auth(req);
      var o = Other(req);
      if (!me.followers.Remove(o.id)) throw new ApiError(400, "not follower");
      o.follows.Remove(me.id);
      return null;
    }

    /// <summary>A gift to the follow member_id names ("0": every follow) whose last one is follow_gift_interval_hour old:
    /// the follow gets a present, the sender the "me" item and, from a mutual follow, the "cross" bonus.</summary>
    static JsonObject Send(Request req) {
      var me = Social.Auth(req);
      var g = Social.Data["gift"];
      int num = (int)g["num"], hours = req.Store.Setting("follow_gift_interval_hour"), sent = 0, cross = 0;
      foreach (var id in me.follows.ToList()) {
        string last;
        if (req["member_id"] != null && req["member_id"] != "0" && req["member_id"] != id.ToString()) continue;
        if (me.gift_on.TryGetValue(id.ToString(), out last) && Json.Time(last).AddHours(hours) > req.Now) continue;
        var o = req.Store.Find(id);
        if (o == null) continue;
        Social.AddPresent(o, req.Store, me.nickname + "からのギフト", "1", (string)g["follow"], num.ToString(), req.Now);
        me.gift_on[id.ToString()] = Json.Time(req.Now);
        sent++;
        if (me.followers.Contains(id)) cross++;
      }
      if (sent > 0) Social.Give(req, me, (string)g["me"], sent * num);
      if (cross > 0) Social.Give(req, me, (string)g["cross"], cross * num);
      Func<string, int, JsonObject> gift = (id, n) => new JsonObject { ["item_id"] = id, ["item_num"] = n.ToString() };
      return new JsonObject {
        ["items"] = Social.Items(req.Store).DeepClone(),
        ["gifts"] = new JsonObject { ["me"] = gift((string)g["me"], sent * num), ["follow"] = gift((string)g["follow"], num), ["cross"] = gift((string)g["cross"], cross * num) }
      };
    }
  }
}
