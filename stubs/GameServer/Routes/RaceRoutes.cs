// Stand-in for the game server's race routes: /v1/quest/start, /v1/quest/finish, /v1/event/finish,
// /v1/quest/treasure. Stages, rivals and rewards come from data/race.json; the quest map's stages (data/quest.json) finish here too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class RaceRoutes : Routes {
    static readonly JsonObject data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "race.json"))).AsObject();
    static readonly JsonObject quest = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "quest.json"))).AsObject();

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/quest/finish"] = req => Finish(req, "quest");
      map["/v1/event/finish"] = req => Finish(req, "event");
      map["/v1/quest/treasure"] = Treasure;
    }

    /// <summary>True for a stage the race data holds (the quest map's stages are the quest routes').</summary>
    internal static bool Holds(string id) { return data["stages"][id ?? ""] is JsonObject; }

    internal static JsonObject StartQuest(Request req) { return Start(req, "quest"); }

    static JsonObject Stage(Request req, string id) {
      var s = data["stages"][id ?? ""] as JsonObject ?? FromQuestMap(id ?? "");
      if (s == null) throw new ApiError(400, "cant play this area");
      return s;
    }

    /// <summary>A quest map stage (data/quest.json) as a race data stage, its rewards (but a stage's own exp) from the race data's quest_map.</summary>
    static JsonObject FromQuestMap(string id) {
      var st = quest["stages"][id] as JsonObject;
      if (st == null) return null;
      var d = quest["stage_defaults"].DeepClone().AsObject();
      foreach (var kv in st) d[kv.Key] = kv.Value.DeepClone();
      var area = quest["areas"].AsObject().Concat(quest["events"].AsObject()).First(a => a.Value["stages"].AsArray().Any(x => (string)x == id)).Value;
      var q = data["quest_map"];
      Func<string, JsonObject> reward = p => new JsonObject { ["kind"] = (string)d[p + "_kind"] ?? (string)q["goal_gift_kind"], ["id"] = (string)d[p + "_id"], ["num"] = (string)d[p + "_num"] };
      return new JsonObject {
        ["stage"] = new JsonObject { ["id"] = id, ["name"] = (string)d["name"], ["content"] = (string)d["clear_content"] }, ["area_name"] = (string)area["name"],
        ["clear_rank"] = (int)q["clear_rank"], ["coin"] = (int)q["coin"], ["exp"] = d["exp"] == null ? (int)q["exp"] : int.Parse((string)d["exp"]), ["goal_gift"] = reward("goal_gift"), ["treasure_items"] = q["treasure_items"].DeepClone(),
        ["missions"] = new JsonArray(Enumerable.Range(1, 3).Select(i => (JsonNode)new JsonObject { ["content"] = (string)d["mission" + i + "_content"],
          ["kind"] = (string)q["missions"][(string)d["mission" + i + "_key"]]["kind"], ["value"] = (int)q["missions"][(string)d["mission" + i + "_key"]]["value"], ["reward"] = reward("mission" + i) }).ToArray())
      };
    }

    /// <summary>Pays the stage's stamina and opens a race log; the answer holds the stage, its rows and the team.</summary>
    static JsonObject Start(Request req, string kind) {
      var m = req.Auth();
      var st = Stage(req, req["stage_id"]);
      var stage = st["stage"].AsObject();
      int cost = int.Parse((string)stage["stamina"]);
      req.Store.HealSeconds(m, req.Now);
      if (m.stamina < cost) throw new ApiError(400, "shortage stamina");
      var unit = m.units.Find(u => u.no.ToString() == req["no"]) ?? throw new ApiError(400, "invalid unit");
      m.stamina -= cost;
      var logId = Json.Time(req.Now) + m.id + m.race_logs.Count;
      m.race_logs[logId] = kind + ":" + (string)stage["id"];
      m.race_boosts[logId] = ",,:" + unit.no;
      var res = Setup(req, m, stage, data, unit);
      res["log_id"] = logId;
      return res;
    }

    /// <summary>The race setup as QuestStartResponse holds it (quest, event, arena and friend races): the stage, the gimmick,
    /// lane, enemy and boss rows it names from its data (rows), the race items (the item master's kind 10) and the team (none for a stage's detail).</summary>
    internal static JsonObject Setup(Request req, Member m, JsonObject stage, JsonNode rows, Unit unit) {
      Func<string, IEnumerable<string>, JsonObject> named = (table, ids) => new JsonObject(ids.Distinct().Select(i => KeyValuePair.Create(i, rows[table][i]?.DeepClone())));
      Func<string, string, IEnumerable<string>> listed = (list, key) => (stage[list] as JsonArray ?? new JsonArray()).Select(g => (string)g[key]);
      var res = new JsonObject {
        ["items"] = req.Store.Seed["items"].DeepClone(), ["gimmicks"] = named("gimmicks", listed("gimmicks", "gimmick_id")), ["lanes"] = named("lanes", listed("lanes", "lane_id")),
        ["race_items"] = new JsonArray(req.Store.Seed["items"].AsObject().Where(i => (string)i.Value["item_kind_id"] == "10").Select(i => { var o = i.Value.DeepClone().AsObject(); o["id"] = i.Key; return (JsonNode)o; }).ToArray()), ["stage"] = stage.DeepClone(),
        ["enemies"] = named("enemies", Enumerable.Range(0, 9).Select(i => (string)stage["team" + (i / 3 + 1) + "_enemy" + (i % 3 + 1) + "_id"]).Where(i => i != null))
      };
      var boss = rows["bosses"][(string)stage["boss_id"] ?? "0"];
      if (boss != null) res["boss"] = boss.DeepClone();
      if (unit == null) return res;
      var u = Json.Unit(m, unit, req.Store);
      u["leader_character"] = u["leader"]?.DeepClone();
      u.Remove("leader");
      res["unit"] = u;
      return res;
    }

    static bool Met(JsonNode mission, Request req) {
      int v = (int)mission["value"];
      switch ((string)mission["kind"]) {
        case "rank": return int.Parse(req["rank"]) <= v;
        case "time": return Seconds(req) <= v;
        default: return int.Parse(req["num_stamina_zero"] ?? "0") == 0;
      }
    }

    static double Seconds(Request req) { return double.Parse((req["seconds"] ?? "0").Replace(',', '.'), CultureInfo.InvariantCulture); }

    /// <summary>Closes the race log: clear by rank, coin and exp (the member's, a rank-up reported as the level-up route does, and the
    /// team's characters' up to their level cap), the goal gift (named always, num 0 unless given) on a first clear, missions done for
    /// the first time, treasures picked up; a boost spent at the start multiplies its coin, character exp or treasures by its item row's effect_value1_1.</summary>
    static JsonObject Finish(Request req, string kind) {
      var m = req.Auth();
      string log;
      if (req["log_id"] == null || !m.race_logs.TryGetValue(req["log_id"], out log) || !log.StartsWith(kind + ":")) throw new ApiError(400, "invalid log id");
      m.race_logs.Remove(req["log_id"]);
      var sid = log.Substring(kind.Length + 1);
      string spent;
      var lg = (m.race_boosts.Remove(req["log_id"], out spent) ? spent : ",,:0").Split(':');
      var boost = lg[0].Split(',');
      Func<int, int, int> boosted = (i, n) => boost[i] == "" ? n : (int)(n * double.Parse((string)quest["items"][boost[i]]["effect_value1_1"], CultureInfo.InvariantCulture));
      var st = Stage(req, sid);
      int rank = int.Parse(req["rank"]), old; m.race_clear.TryGetValue(sid, out old);
      // A tutorial area's race is cleared at any finish: its guides take the step on at any rank and lead on to the next stage (QuestScenario).
      bool clear = rank >= 1 && (rank <= (int)st["clear_rank"] || quest["areas"].AsObject().Any(a => (string)a.Value["difficulty"] == "1" && a.Value["stages"].AsArray().Any(x => (string)x == sid)));
      if (rank >= 1) { m.num_quest_goal++; if (rank == 1) m.num_quest_first++; }
      double sec = Seconds(req), best;
      bool hadBest = m.race_best.TryGetValue(sid, out best);
      long oldCoin = m.coin;
      var result = new JsonObject {
        ["id"] = sid, ["flg_clear"] = clear ? "1" : "0", ["area_name"] = (string)st["area_name"], ["stage_name"] = (string)st["stage"]["name"],
        ["clear_content"] = (string)st["stage"]["content"], ["clear_exp"] = clear ? ((int)st["exp"]).ToString() : "0",
        ["goal_gift_kind"] = (string)st["goal_gift"]["kind"], ["goal_gift_id"] = (string)st["goal_gift"]["id"], ["goal_gift_num"] = "0", ["old_coin"] = oldCoin.ToString(),
        ["this_time"] = Json.S(sec), ["best_time"] = hadBest ? Json.S(best) : "",
        ["boost_item_id_4_coin"] = boost[0], ["boost_item_id_4_exp"] = boost[1], ["boost_item_id_4_item"] = boost[2]
      };
      var res = new JsonObject { ["result"] = result };
      int now = old;
      if (clear) {
        m.coin += boosted(0, (int)st["coin"]);
        FarmRoutes.AddExp(req, m, (int)st["exp"], res);
        var unit = m.units.Find(u => u.no.ToString() == lg[1]);
        foreach (var c in m.characters.Where(c => unit != null && new[] { unit.character1, unit.character2, unit.character3 }.Contains(c.id))) {
          var t = Json.Template(req.Store, c.master_character_id);
          c.exp += Math.Max(0, Math.Min(boosted(1, (int)st["exp"]), (int.Parse((string)t["max_level"]) - c.level) * int.Parse((string)t["levelup_need_exp"]) - c.exp));
        }
        if ((old & 1) == 0) {
          var num = (string)st["goal_gift"]["kind"] == "1" ? boosted(0, int.Parse((string)st["goal_gift"]["num"])) : int.Parse((string)st["goal_gift"]["num"]);
          result["goal_gift_num"] = num.ToString();
          Social.Give(req, m, (string)st["goal_gift"]["id"], num);
        }
        now |= 1;
        if (!hadBest || sec < best) m.race_best[sid] = sec;
      }
      var missions = st["missions"].AsArray();
      for (int i = 0; i < 3; i++) {
        var ms = missions[i];
        bool was = (old & (2 << i)) != 0, done = was || (rank >= 1 && Met(ms, req));
        if (done && !was) { Social.Give(req, m, (string)ms["reward"]["id"], int.Parse((string)ms["reward"]["num"])); now |= 2 << i; }
        var p = "mission" + (i + 1);
        result["flg_" + p + "_old"] = was ? "1" : "0"; result["flg_" + p + "_new"] = done ? "1" : "0";
        result[p + "_content"] = (string)ms["content"]; result[p + "_kind"] = (string)ms["reward"]["kind"];
        result[p + "_id"] = (string)ms["reward"]["id"]; result[p + "_num"] = (string)ms["reward"]["num"];
      }
      m.race_clear[sid] = now;
      var treasures = new JsonArray();
      foreach (var t in (req["treasure_id[]"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct()) {
        var item = st["treasure_items"][t];
        if (item == null) continue;
        var num = boosted(2, int.Parse((string)item["num"])).ToString();
        Social.Give(req, m, (string)item["id"], int.Parse(num));
        treasures.Add(new JsonObject { ["flg_success"] = "1", ["item_id"] = (string)item["id"], ["item_num"] = num, ["treasure_id"] = t });
      }
      var chars = new JsonObject();
      foreach (var c in m.characters) chars[c.id.ToString()] = Json.Character(m, c, req.Store);
      res["treasures"] = treasures; res["items"] = req.Store.Seed["items"].DeepClone(); res["characters"] = chars; res["item_overflow"] = new JsonObject();
      return res;
    }

    /// <summary>Whether the open race's stage holds that treasure number.</summary>
    static JsonObject Treasure(Request req) {
      var m = req.Auth();
      string log;
      if (req["log_id"] == null || !m.race_logs.TryGetValue(req["log_id"], out log)) throw new ApiError(400, "invalid log id");
      var st = Stage(req, log.Substring(log.IndexOf(':') + 1));
      if (st["treasure_items"][req["no"] ?? ""] == null) throw new ApiError(400, "invalid treasure");
      return new JsonObject { ["log_id"] = req["log_id"] };
    }

  }
}
