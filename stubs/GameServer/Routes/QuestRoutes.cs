// Stand-in for the game server's quest and event routes: the map from data/quest.json with the
// member's clears (unlock rules in its _doc), stage details, boost items, stamina refill with
// diamonds, the race start (stamina spent, a log id, the stage's race setup) and limited events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  public sealed partial class Member {
    /// <summary>Races: open log id -> "kind:stage id"; per stage, bit 0 cleared and bits 1-3 missions done; best seconds.</summary>
    public Dictionary<string, string> race_logs = new Dictionary<string, string>();
    /// <summary>Per open log id: the boosts spent at the start (coin, exp, item ids, "" for none) and the team's number, "coin,exp,item:no".</summary>
    public Dictionary<string, string> race_boosts = new Dictionary<string, string>();
    public Dictionary<string, int> race_clear = new Dictionary<string, int>();
    public Dictionary<string, double> race_best = new Dictionary<string, double>();
    /// <summary>Limited events opened with their key: area id -> the time they close.</summary>
    public Dictionary<string, string> event_open = new Dictionary<string, string>();
  }

  sealed class QuestRoutes : Routes {
    static readonly JsonObject data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "quest.json"))).AsObject();

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/quest/area"] = Area;
      map["/v1/quest/stage"] = req => StageInfo(req, false);
      map["/v1/quest/detail"] = req => Race(req, req.Auth(), StageArea(req, false), null);
      map["/v1/quest/start"] = req => RaceRoutes.Holds(req["stage_id"]) ? RaceRoutes.StartQuest(req) : Start(req, false);
      map["/v1/member/boost_items"] = BoostItems;
      map["/v1/event/area"] = EventArea;
      map["/v1/event/open"] = EventOpen;
      map["/v1/event/stages"] = EventStages;
      map["/v1/event/stage"] = req => StageInfo(req, true);
      map["/v1/event/start"] = req => Start(req, true);
    }

    static JsonObject Map(Request req) { return data; }
    static string[] Ids(JsonNode area) { return area["stages"].AsArray().Select(s => (string)s).ToArray(); }
    static int Bits(Member m, string stage) { int v; m.race_clear.TryGetValue(stage, out v); return m.cleared_stages.Contains(int.Parse(stage)) ? v | 1 : v; }
    static bool Cleared(Member m, JsonNode area) { return Ids(area).All(s => (Bits(m, s) & 1) != 0); }
    static string F(bool b) { return b ? "1" : "0"; }

    /// <summary>Whether the quest area's first stage is open (see the data's unlock rule).</summary>
    static bool AreaOpen(Member m, JsonObject areas, JsonNode area) {
      string d = (string)area["difficulty"], num = (string)area["num"];
      if (d == "1") return true;
      string want = d == "3" ? num : (int.Parse(num) - 1).ToString(), wantD = d == "3" || num != "1" ? "2" : "1";
      var before = areas.Select(a => a.Value).FirstOrDefault(a => (string)a["num"] == want && (string)a["difficulty"] == wantD);
      return before != null && Cleared(m, before);
    }

    /// <summary>The event area's play window today, or null while it is shut (kind 2: opened with its key).</summary>
    static DateTime[] Window(Member m, string id, JsonNode ev, DateTime now) {
      switch ((string)ev["kind"]) {
        // The days are the game's flags: Sunday 1, Saturday 2, Friday 4 ... Monday 64.
        case "1": return ev["dows"].AsArray().Any(d => (string)d == (1 << ((7 - (int)now.DayOfWeek) % 7)).ToString()) ? new[] { now.Date, now.Date.AddDays(1).AddSeconds(-1) } : null;
        case "2": string until; return m.event_open.TryGetValue(id, out until) && Json.Time(until) > now ? new[] { Json.Time(until).AddSeconds(-int.Parse((string)ev["open_seconds"])), Json.Time(until) } : null;
        default: return new[] { new DateTime(2020, 1, 1), new DateTime(2099, 12, 31, 23, 59, 59) };
      }
    }

    static bool Open(Request req, Member m, string areaId, JsonNode area) {
      return area["kind"] == null ? AreaOpen(m, Map(req)["areas"].AsObject(), area) : Window(m, areaId, area, req.Now) != null;
    }

    static bool StageOpen(Request req, Member m, string areaId, JsonNode area, int index) {
      return index == 0 ? Open(req, m, areaId, area) : (Bits(m, Ids(area)[index - 1]) & 1) != 0;
    }

    static JsonObject AreaJson(Request req, Member m, string id, JsonNode a) {
      var o = new JsonObject();
      foreach (var k in new[] { "name", "difficulty", "num", "sort", "color" }) o[k] = a[k]?.DeepClone();
      o["can_play"] = F(Open(req, m, id, a));
      return o;
    }

    static JsonObject EventJson(Request req, Member m, string id, JsonNode ev) {
      var o = ev.DeepClone().AsObject();
      o.Remove("stages");
      var w = Window(m, id, ev, req.Now);
      bool day = (string)ev["kind"] == "1";
      o["id"] = id;
      o["start_on"] = Json.Time(day ? req.Now.Date : new DateTime(2020, 1, 1));
      o["end_on"] = Json.Time(day ? req.Now.Date.AddDays(1).AddSeconds(-1) : new DateTime(2099, 12, 31, 23, 59, 59));
      o["can_play"] = F(w != null);
      o["can_play_start_on"] = w == null ? "" : Json.Time(w[0]);
      o["can_play_end_on"] = w == null ? "" : Json.Time(w[1]);
      o["news_id"] = "0";
      o["content"] = ev["name"].DeepClone();
      o["end_text"] = "";
      o["flg_new"] = F(Ids(ev).All(s => Bits(m, s) == 0));
      o["flg_clear"] = F(Cleared(m, ev));
      o["flg_complete"] = F(Ids(ev).All(s => Bits(m, s) == 15));
      return o;
    }

    /// <summary>The stage as QuestStagesResponseData: its data over the defaults, with the member's flags.</summary>
    static JsonObject StageJson(Request req, Member m, string areaId, JsonNode area, int index) {
      var map = Map(req);
      string id = Ids(area)[index];
      var o = map["stage_defaults"].DeepClone().AsObject();
      foreach (var kv in map["stages"][id].AsObject()) o[kv.Key] = kv.Value.DeepClone();
      o.Remove("race");
      int bits = Bits(m, id);
      bool open = StageOpen(req, m, areaId, area, index);
      double best;
      o["id"] = id;
      o["num"] = (index + 1).ToString();
      o["can_play"] = F(open);
      o["flg_new"] = F(open && bits == 0);
      o["flg_clear"] = F((bits & 1) != 0);
      for (int i = 1; i <= 3; i++) o["flg_mission" + i] = F((bits & (1 << i)) != 0);
      o["best_time"] = m.race_best.TryGetValue(id, out best) ? Json.S(best) : "0";
      return o;
    }

    static JsonObject Items(Request req) {
      var items = req.Store.Seed["items"].DeepClone().AsObject();
      foreach (var kv in Map(req)["items"].AsObject()) items[kv.Key] = kv.Value.DeepClone();
      return items;
    }

    static JsonObject Area(Request req) {
      var m = req.Auth();
      var areas = Map(req)["areas"].AsObject();
      string id = req["area_id"];
      if (id == null) id = areas.Where(a => (string)a.Value["difficulty"] != "3" && AreaOpen(m, areas, a.Value)).OrderBy(a => int.Parse((string)a.Value["num"])).Last().Key;
      var area = areas[id];
      if (area == null) throw new ApiError(400, "cant play this area");
      var all = new JsonObject();
      foreach (var a in areas) all[a.Key] = AreaJson(req, m, a.Key, a.Value);
      return new JsonObject {
        ["areas"] = all, ["area"] = AreaJson(req, m, id, area),
        ["stages"] = new JsonArray(Ids(area).Select((s, i) => (JsonNode)StageJson(req, m, id, area, i)).ToArray()),
        ["items"] = Items(req), ["campaigns"] = Map(req)["campaigns"].DeepClone()
      };
    }

    /// <summary>The asked stage: (area id, area, index); 400 for an unknown stage, "cant play this area"
    /// or "term expired" (a limited event whose key ran out) for a shut one.</summary>
    static Tuple<string, JsonNode, int> StageArea(Request req, bool isEvent) {
      var m = req.Member;
      string stage = req["stage_id"];
      var found = Map(req)[isEvent ? "events" : "areas"].AsObject().Select(a => Tuple.Create(a.Key, a.Value, Array.IndexOf(Ids(a.Value), stage)))
        .FirstOrDefault(t => t.Item3 >= 0);
      if (found == null) throw new ApiError(400, "invalid stage");
      if (!StageOpen(req, m, found.Item1, found.Item2, found.Item3))
        throw new ApiError(400, isEvent && m.event_open.ContainsKey(found.Item1) ? "term expired" : "cant play this area");
      return found;
    }

    static JsonObject StageInfo(Request req, bool isEvent) {
      var m = req.Auth();
      var s = StageArea(req, isEvent);
      var o = new JsonObject { ["stage"] = StageJson(req, m, s.Item1, s.Item2, s.Item3), ["items"] = Items(req), ["characters"] = new JsonObject() };
      if (isEvent) o["event_area"] = EventJson(req, m, s.Item1, s.Item2);
      else o["area"] = AreaJson(req, m, s.Item1, s.Item2);
      if (!isEvent) o["campaigns"] = Map(req)["campaigns"].DeepClone();
      return o;
    }

    /// <summary>Whether a stamina campaign (kind 1) covers the area now.</summary>
    static bool Campaign(Request req, string areaId) {
      return Map(req)["campaigns"].AsArray().Any(c => (string)c["kind"] == "1" && c["target_ids"].AsArray().Any(t => (string)t == areaId)
        && Json.Time((string)c["start_on"]) <= req.Now && req.Now <= Json.Time((string)c["end_on"]));
    }

    static JsonObject Start(Request req, bool isEvent) {
      var m = req.Auth();
      var s = StageArea(req, isEvent);
      var unit = m.units.Find(u => u.no.ToString() == req["no"]);
      if (unit == null) throw new ApiError(400, "invalid unit");
      var stage = StageJson(req, m, s.Item1, s.Item2, s.Item3);
      int cost = Campaign(req, s.Item1) ? 0 : int.Parse((string)stage["stamina"]);
      req.Store.HealSeconds(m, req.Now);
      if (m.stamina < cost) throw new ApiError(400, "lack stamina");
      var boosts = new[] { "boost_item_id_4_coin", "boost_item_id_4_exp", "boost_item_id_4_item" }.Select(k => req[k]).Where(v => v != null).ToArray();
      if (boosts.Any(b => !Map(req)["boost_items"].AsArray().Any(x => (string)x == b) || !m.items.ContainsKey(b) || m.items[b] <= 0)) throw new ApiError(400, "lack item");
      m.stamina -= cost;
      foreach (var b in boosts) m.items[b]--;
      var res = Race(req, m, s, unit);
      if (unit.item_id > 0 && unit.item_num > 0) unit.item_num--;
      var log = (m.race_logs.Count + 1) + "-" + req.Now.Ticks.ToString("x");
      m.race_logs[log] = (isEvent ? "event:" : "quest:") + stage["id"];
      m.race_boosts[log] = string.Join(",", new[] { "boost_item_id_4_coin", "boost_item_id_4_exp", "boost_item_id_4_item" }.Select(k => req[k])) + ":" + unit.no;
      res["log_id"] = log;
      if (isEvent) res["event_areas"] = EventJson(req, m, s.Item1, s.Item2);
      return res;
    }

    /// <summary>The race setup as QuestStartResponse (and QuestDetailResponse) holds it: the stage with its
    /// race, the gimmicks, lanes and enemies it names, the race items and its boss.</summary>
    static JsonObject Race(Request req, Member m, Tuple<string, JsonNode, int> s, Unit unit) {
      var map = Map(req);
      var stage = StageJson(req, m, s.Item1, s.Item2, s.Item3);
      var race = map["races"][(string)map["stages"][(string)stage["id"]]["race"] ?? (string)map["stage_defaults"]["race"]].DeepClone().AsObject();
      var enemyIds = race["enemies"].AsArray().Select(e => (string)e).ToArray();
      race.Remove("enemies");
      foreach (var k in new[] { "id", "name", "num", "elements", "stamina", "image_path", "seconds", "mode", "weather" }) race[k] = stage[k].DeepClone();
      race["content"] = stage["clear_content"].DeepClone();
      for (int i = 0; i < 9; i++) race["team" + (i / 3 + 1) + "_enemy" + (i % 3 + 1) + "_id"] = enemyIds[i];
      var enemies = new JsonObject();
      foreach (var id in enemyIds.Distinct()) {
        var e = map["enemy_defaults"].DeepClone().AsObject();
        foreach (var kv in map["enemies"][id].AsObject()) e[kv.Key] = kv.Value.DeepClone();
        var chara = req.Store.Seed["characters"][(string)e["character_id"]];
        e["skill"] = chara["master_skill"].DeepClone();
        e["personality"] = chara["personality"].DeepClone();
        enemies[id] = e;
      }
      var rows = new JsonObject { ["gimmicks"] = map["gimmicks"].DeepClone(), ["lanes"] = map["lanes"].DeepClone(), ["bosses"] = map["bosses"].DeepClone(), ["enemies"] = enemies };
      var res = RaceRoutes.Setup(req, m, race, rows, unit);
      res["items"] = Items(req);
      return res;
    }

    static JsonObject BoostItems(Request req) {
      var m = req.Auth();
      return new JsonObject { ["boost_items"] = new JsonArray(Map(req)["boost_items"].AsArray().Select(b => (JsonNode)new JsonObject {
        ["item_id"] = (string)b, ["item_num"] = (m.items.ContainsKey((string)b) ? m.items[(string)b] : 0).ToString() }).ToArray()) };
    }

    static JsonObject EventArea(Request req) {
      var m = req.Auth();
      var events = Map(req)["events"].AsObject();
      Func<bool, JsonArray> list = dows => new JsonArray(events.Where(e => ((string)e.Value["kind"] == "1") == dows).Select(e => (JsonNode)EventJson(req, m, e.Key, e.Value)).ToArray());
      var keys = events.Select(e => (string)e.Value["need_item_id"]).Where(k => k != "0").Distinct().ToArray();
      var items = Items(req);
      var needed = new JsonObject();
      foreach (var k in keys) { var it = items[k].DeepClone().AsObject(); it["id"] = k; needed[k] = it; }
      return new JsonObject {
        ["event_areas"] = new JsonObject { ["dows"] = list(true), ["terms"] = list(false) }, ["items"] = needed,
        ["member_items"] = new JsonArray(keys.Select(k => (JsonNode)new JsonObject { ["item_id"] = k, ["item_num"] = (m.items.ContainsKey(k) ? m.items[k] : 0).ToString() }).ToArray())
      };
    }

    /// <summary>Opens a limited event for its open_seconds, spending need_item_num of its key; an open one stays as it is.</summary>
    static JsonObject EventOpen(Request req) {
      var m = req.Auth();
      var id = req["area_id"];
      var ev = Map(req)["events"][id ?? ""];
      if (ev == null || (string)ev["kind"] != "2") throw new ApiError(400, "invalid area");
      if (Window(m, id, ev, req.Now) != null) return null;
      string key = (string)ev["need_item_id"];
      int need = int.Parse((string)ev["need_item_num"]);
      if (!m.items.ContainsKey(key) || m.items[key] < need) throw new ApiError(400, "lack item");
      m.items[key] -= need;
      m.event_open[id] = Json.Time(req.Now.AddSeconds(int.Parse((string)ev["open_seconds"])));
      return null;
    }

    static JsonObject EventStages(Request req) {
      var m = req.Auth();
      var id = req["area_id"];
      var ev = Map(req)["events"][id ?? ""];
      if (ev == null) throw new ApiError(400, "invalid area");
      if (Window(m, id, ev, req.Now) == null) throw new ApiError(400, m.event_open.ContainsKey(id) ? "term expired" : "cant play this area");
      var stages = Ids(ev).Select((s, i) => {
        var full = StageJson(req, m, id, ev, i);
        var o = new JsonObject();
        foreach (var k in new[] { "id", "name", "num", "image_path", "mode", "can_play", "flg_new", "flg_clear", "flg_mission1", "flg_mission2", "flg_mission3" }) o[k] = full[k].DeepClone();
        o["content"] = full["clear_content"].DeepClone();
        o["last_played_on"] = "";
        return (JsonNode)o;
      }).ToArray();
      return new JsonObject { ["event_area"] = EventJson(req, m, id, ev), ["stages"] = new JsonArray(stages) };
    }
  }
}
