// Stand-in for the game server's finish of a quest map stage (data/quest.json; the race data's stages finish in
// RaceRoutes): the log closed, clear on first place, the goal gift on a first clear, missions done for the first time.
// Registered after RaceRoutes (routes register by class name), which it hands the race data's logs on to.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class StageFinishRoutes : Routes {
    static readonly JsonObject map = JsonNode.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data", "quest.json"))).AsObject();

    public override void Register(IDictionary<string, Handler> routes) {
      foreach (var kind in new[] { "quest", "event" }) {
        var race = routes["/v1/" + kind + "/finish"];
        routes["/v1/" + kind + "/finish"] = req => Finish(req, kind) ?? race(req);
      }
    }

    static JsonObject Finish(Request req, string kind) {
      var m = req.Auth();
      string log;
      if (req["log_id"] == null || !m.race_logs.TryGetValue(req["log_id"], out log) || !log.StartsWith(kind + ":")) return null;
      var sid = log.Substring(kind.Length + 1);
      if (!(map["stages"][sid] is JsonObject own) || RaceRoutes.Holds(sid)) return null;
      m.race_logs.Remove(req["log_id"]);
      var st = map["stage_defaults"].DeepClone().AsObject();
      foreach (var kv in own) st[kv.Key] = kv.Value.DeepClone();
      int rank = int.Parse(req["rank"]), old;
      m.race_clear.TryGetValue(sid, out old);
      double sec = double.Parse((req["seconds"] ?? "0").Replace(',', '.'), CultureInfo.InvariantCulture);
      bool[] met = { rank == 1, rank == 1, rank >= 1 && sec <= 60, rank >= 1 && (req["num_stamina_zero"] ?? "0") == "0" };
      var result = new JsonObject { ["id"] = sid, ["flg_clear"] = met[0] ? "1" : "0", ["stage_name"] = (string)st["name"], ["clear_content"] = (string)st["clear_content"],
        ["clear_exp"] = "0", ["old_coin"] = m.coin.ToString(), ["this_time"] = Json.S(sec), ["goal_gift_kind"] = "0", ["goal_gift_id"] = "0", ["goal_gift_num"] = "0" };
      if (met[0] && (old & 1) == 0) {
        result["goal_gift_kind"] = "7"; result["goal_gift_id"] = (string)st["goal_gift_id"]; result["goal_gift_num"] = (string)st["goal_gift_num"];
        Give(m, (string)st["goal_gift_id"], (string)st["goal_gift_num"]);
      }
      int now = old | (met[0] ? 1 : 0);
      for (int i = 1; i <= 3; i++) {
        string p = "mission" + i;
        bool was = (old & (1 << i)) != 0, done = was || met[int.Parse((string)st[p + "_key"])];
        if (done && !was) { Give(m, (string)st[p + "_id"], (string)st[p + "_num"]); now |= 1 << i; }
        result["flg_" + p + "_old"] = was ? "1" : "0"; result["flg_" + p + "_new"] = done ? "1" : "0";
        foreach (var k in new[] { "content", "kind", "id", "num" }) result[p + "_" + k] = (string)st[p + "_" + k];
      }
      m.race_clear[sid] = now;
      var chars = new JsonObject();
      foreach (var c in m.characters) chars[c.id.ToString()] = Json.Character(m, c, req.Store);
      return new JsonObject { ["result"] = result, ["treasures"] = new JsonArray(), ["items"] = req.Store.Seed["items"].DeepClone(), ["characters"] = chars, ["item_overflow"] = new JsonObject() };
    }

    static void Give(Member m, string item, string num) {
      int have;
      m.items.TryGetValue(item, out have);
      m.items[item] = have + int.Parse(num);
    }
  }
}
