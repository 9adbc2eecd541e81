// Stand-in for the game server's mission routes: /v1/mission/ (progress counted from the member's state)
// and /v1/mission/get (a cleared mission's reward, given once).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class MissionRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/mission"] = List;
      map["/v1/mission/get"] = Get;
    }

    static IEnumerable<JsonObject> Masters { get { return Social.Data["missions"].AsArray().Select(x => x.AsObject()); } }

    static bool Done(Member m, JsonObject x) { return Social.Counter(m, (string)x["counter"]) >= (int)x["value"]; }

    static JsonNode Row(Member m, JsonObject x) {
      var o = x.DeepClone().AsObject();
      string taked;
      m.missions_taken.TryGetValue((string)x["mission_id"], out taked);
      o.Remove("counter"); o.Remove("value");
      o["num"] = System.Math.Min(Social.Counter(m, (string)x["counter"]), (int)x["value"]).ToString();
      o["flg_new"] = "0"; o["flg_done"] = Done(m, x) ? "1" : "0"; o["flg_forever"] = "1";
      o["start_on"] = m.created_on; o["end_on"] = Json.Time(Json.Time(m.created_on).AddYears(1)); o["taked_on"] = taked ?? "";
      return o;
    }

    static JsonObject List(Request req) {
      var m = Social.Auth(req);
      // The list marks every mission seen (Home's new-mission badge counts the others).
      m.home.missions_seen = Masters.Select(x => (string)x["mission_id"]).ToList();
      System.Func<string, JsonArray> open = kind => new JsonArray(Masters.Where(x => (string)x["mission_kind"] == kind && !m.missions_taken.ContainsKey((string)x["mission_id"])).Select(x => Row(m, x)).ToArray());
      return new JsonObject {
        ["items"] = Social.Items(req.Store).DeepClone(),
        ["characters"] = Social.Characters(req.Store, Masters.Where(x => (string)x["data_kind"] == "2").Select(x => (string)x["data_id"])),
        ["member_missions"] = new JsonObject { ["normal"] = open("0"), ["event"] = open("1"),
          ["taked"] = new JsonArray(Masters.Where(x => m.missions_taken.ContainsKey((string)x["mission_id"])).Select(x => Row(m, x)).ToArray()) }
      };
    }

    /// <summary>Gives the rewards of mission_id[0], mission_id[1]... of the kind; a single id that can't be taken is refused with its reason.</summary>
    static JsonObject Get(Request req) {
      var m = Social.Auth(req);
      int taked = 0, failed = 0, souls = 0;
      var got = new List<Chara>();
      var ids = new List<string>();
      for (int i = 0; req["mission_id[" + i + "]"] != null; i++) ids.Add(req["mission_id[" + i + "]"]);
      foreach (var id in ids) {
        var x = Masters.FirstOrDefault(y => (string)y["mission_id"] == id);
        string error = x == null ? "not found mission" : (string)x["mission_kind"] != req["kind"] ? "not found macth kind mission"
          : m.missions_taken.ContainsKey(id) ? "already taked" : !Done(m, x) ? "not clear mission" : null;
        if (error != null) { if (ids.Count == 1) throw new ApiError(400, error); continue; }
        int soul = Social.Give(req, m, (string)x["data_id"], int.Parse((string)x["data_num"]), got);
        if (soul < 0) { failed++; continue; }
        souls += soul;
        m.missions_taken[id] = Json.Time(req.Now);
        taked++;
      }
      return new JsonObject {
        ["taked_num"] = taked.ToString(), ["failed_num"] = failed.ToString(), ["failed_reward_num"] = failed.ToString(), ["soul_convert"] = souls > 0 ? souls.ToString() : null,
        ["member_items"] = Social.MemberItems(m), ["characters"] = new JsonArray(got.Select(c => (JsonNode)Json.Character(m, c, req.Store)).ToArray())
      };
    }
  }
}
