// Stand-in for the game server's arena routes: /v1/arena/ (the arenas, the member's arena by its
// trophies, the move between arenas and the win rewards not yet shown; the stamina recovered over time), /v1/arena/recover_stamina,
// /v1/arena/start, /v1/arena/finish and /v1/member/info. Arenas come from data/arena.json, stages from data/race.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  /// <summary>A member's arena state: the arena last shown, the highest reached, the open race log, the win rewards to show.</summary>
  public sealed class ArenaState {
    public int shown_arena, max_arena;
    public string log_id, log, stamina_on;
    public JsonObject win_rewards;
  }

  public sealed partial class Member { public ArenaState arena = new ArenaState(); }

  sealed class ArenaRoutes : Routes {
    internal static readonly JsonObject data = Load("arena.json"), race = Load("race.json");

    static JsonObject Load(string f) { return JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", f))).AsObject(); }

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/arena"] = Arena;
      map["/v1/arena/recover_stamina"] = Recover;
      map["/v1/arena/start"] = Start;
      map["/v1/arena/finish"] = Finish;
      map["/v1/member/info"] = req => { req.Auth(); return null; };
    }

    static int N(JsonNode n) { int v; int.TryParse((string)n, out v); return v; }
    static IEnumerable<JsonNode> Arenas { get { return data["arenas"].AsArray(); } }

    /// <summary>The arena whose trophy_lower..trophy_upper holds these trophies (the last one above its lower bound).</summary>
    internal static JsonNode ArenaOf(int trophy) { return Arenas.Last(a => trophy >= N(a["trophy_lower"])); }

    /// <summary>Inside the daily hours arena_open_time..arena_close_time (equal: all day; close before open: past midnight).</summary>
    internal static bool Open(Request req) {
      var s = Hour("arena_open_time"); var e = Hour("arena_close_time"); var t = req.Now.TimeOfDay;
      return s == e || (s < e ? t >= s && t < e : t >= s || t < e);
    }

    static readonly JsonArray settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "bundles", "master", "SettingMasterAsset.json")))["data"].AsArray();
    static TimeSpan Hour(string key) { return TimeSpan.Parse((string)settings.First(r => (string)r["key"] == key)["value"]); }

    static JsonObject Status(JsonObject res) { res["arena_open_status"] = data["arena_open_status"].DeepClone(); return res; }

    /// <summary>The arena list and the member's arena; a move since the last answer comes once as arena_transition (first arrival: its three rewards given).</summary>
    static JsonObject Arena(Request req) {
      var m = req.Auth();
      var a = m.arena;
      int now = N(ArenaOf(m.trophy)["id"]);
      var res = new JsonObject {
        ["current_arena_id"] = now.ToString(), ["trophy"] = m.trophy.ToString(), ["arena_list"] = data["arenas"].DeepClone(),
        ["stamp"] = data["stamps"].DeepClone(), ["items"] = req.Store.Seed["items"].DeepClone(), ["flg_arena_opening"] = Open(req) ? "1" : "0"
      };
      if (a.shown_arena != 0 && a.shown_arena != now) {
        bool first = now > a.max_arena;
        var reward = ArenaOf(m.trophy)["first_reward"];
        res["arena_transition"] = new JsonObject { ["before_arena_id"] = a.shown_arena.ToString(), ["current_arena_id"] = now.ToString(), ["is_first"] = first ? "1" : "0",
          ["first_reward"] = first && reward != null ? reward.DeepClone() : null };
        if (first && reward != null) foreach (var r in reward.AsObject()) Social.Give(req, m, (string)r.Value["data_id"], N(r.Value["data_num"]));
      }
      a.shown_arena = now;
      a.max_arena = Math.Max(a.max_arena, now);
      if (a.win_rewards != null) { res["win_rewards"] = a.win_rewards; a.win_rewards = null; }
      return Status(res);
    }

    /// <summary>Brings the arena stamina up to date, one point per arena_heal_seconds (seed) up to arena_stamina_max; the seconds to the next point (0 when full).</summary>
    internal static int Heal(Member m, Store s, DateTime now) {
      int max = s.Setting("arena_stamina_max"), interval = (int)s.Seed["arena_heal_seconds"];
      var since = m.arena.stamina_on == null ? now : Json.Time(m.arena.stamina_on);
      if (m.arena_stamina >= max) { m.arena.stamina_on = Json.Time(now); return 0; }
      int healed = (int)((now - since).TotalSeconds / interval);
      m.arena_stamina = Math.Min(max, m.arena_stamina + healed);
      m.arena.stamina_on = Json.Time(since.AddSeconds(healed * interval));
      return m.arena_stamina >= max ? 0 : interval - (int)(now - since).TotalSeconds % interval;
    }

    /// <summary>Refills the arena stamina to its maximum for num_diamond_4_recover_arena_stamina diamonds (900101) or num_creca_4_recover_arena_stamina cards (900401).</summary>
    static JsonObject Recover(Request req) {
      var m = req.Auth();
      int max = req.Store.Setting("arena_stamina_max");
      if (m.arena_stamina >= max) throw new ApiError(400, "max arena stamina");
      var used = new JsonObject { ["item_id"] = req["item_id"] };
      if (req["item_id"] == "900101") {
        int cost = req.Store.Setting("num_diamond_4_recover_arena_stamina");
        if (m.diamond_free + m.diamond_charge < cost) throw new ApiError(400, "shortage diamond");
        long free = Math.Min(m.diamond_free, cost);
        m.diamond_free -= free;
        m.diamond_charge -= cost - free;
        used["item_rest_num"] = (m.diamond_free + m.diamond_charge).ToString();
        used["item_used_num"] = cost.ToString();
      } else if (req["item_id"] == "900401") {
        int cost = req.Store.Setting("num_creca_4_recover_arena_stamina"), have;
        m.items.TryGetValue("900401", out have);
        if (have < cost) throw new ApiError(400, "shortage item");
        m.items["900401"] = have - cost;
        used["item_rest_num"] = (have - cost).ToString();
        used["item_used_num"] = cost.ToString();
      } else throw new ApiError(400, "invalid item");
      m.arena_stamina = max;
      return Status(new JsonObject { ["used_member_items"] = new JsonArray(used) });
    }

    /// <summary>Another racer as the start answer names it: its trophies, profile and team (null for a computer racer or an unknown id).</summary>
    internal static JsonObject Other(Request req, string id, string beforeTrophy) {
      int n;
      var o = int.TryParse(id, out n) ? req.Store.Find(n) : null;
      if (o == null || o == req.Member) return null;
      var unit = o.units.Find(u => u.no == o.current_unit_no);
      var me = req.Member;
      return new JsonObject {
        ["before_trophy"] = beforeTrophy ?? o.trophy.ToString(),
        ["profile"] = new JsonObject { ["id"] = o.id.ToString(), ["rid"] = o.rid, ["rank"] = o.rank.ToString(), ["nickname"] = o.nickname, ["message"] = o.message,
          ["login_days"] = o.login_days.ToString(), ["num_trophy"] = o.num_trophy.ToString(), ["dash_time"] = o.dash_time.ToString(),
          ["flg_follow"] = me.follows.Contains(o.id) ? "1" : "0", ["flg_follower"] = me.followers.Contains(o.id) ? "1" : "0" },
        ["unit"] = unit == null ? null : Json.Unit(o, unit, req.Store)
      };
    }

    /// <summary>The race's stage with its gimmick and lane rows and the member's team, as a quest start gives them.</summary>
    internal static JsonObject Race(Request req, Member m, string stageId) {
      var stage = race["stages"][stageId ?? ""]?["stage"] as JsonObject ?? throw new ApiError(400, "unknown stage");
      var res = RaceRoutes.Setup(req, m, stage, race, m.units.Find(x => x.no == m.current_unit_no) ?? throw new ApiError(400, "invalid unit"));
      res["log_id"] = Json.Time(req.Now) + m.id;
      return res;
    }

    /// <summary>Starts an arena race inside the hours; with flg_reward 1 it takes one arena stamina (none left: refused).</summary>
    static JsonObject Start(Request req) {
      var m = req.Auth();
      var arena = Arenas.FirstOrDefault(a => (string)a["id"] == req["arena_id"]) ?? throw new ApiError(400, "unknown arena");
      if (!Open(req)) throw new ApiError(400, "arena over time");
      bool reward = req["flg_reward"] == "1";
      if (reward && m.arena_stamina <= 0) throw new ApiError(400, "shortage arena stamina");
      if (reward) m.arena_stamina--;
      var res = Race(req, m, (string)arena["stage1_id"]);
      m.arena.log_id = (string)res["log_id"];
      m.arena.log = string.Join("|", req["arena_id"], reward ? "1" : "0", req["partner_member_id"], req["opponent1_member_id"], req["opponent2_member_id"]);
      res["partner"] = Other(req, req["partner_member_id"], req["partner_before_trophy"]);
      res["opponent1"] = Other(req, req["opponent1_member_id"], req["opponent1_before_trophy"]);
      res["opponent2"] = Other(req, req["opponent2_member_id"], req["opponent2_before_trophy"]);
      return Status(res);
    }

    /// <summary>
    /// Closes the race log: the pair wins when its best place is ahead of both opponents' (win_base_point
    /// trophies, lose_base_point taken on a loss, within 0..arena_trophy_max); with flg_reward the win gives the
    /// arena's lower reward amounts, shown at the next /v1/arena/. A cheat flag keeps the trophies.
    /// </summary>
    static JsonObject Finish(Request req) {
      var m = req.Auth();
      if (m.arena.log_id == null || m.arena.log_id != req["log_id"]) throw new ApiError(400, "invalid log");
      var log = m.arena.log.Split('|');
      var arena = Arenas.First(a => (string)a["id"] == log[0]);
      m.arena.log_id = null;
      int rank = N(req["rank"]), partner = N(req["partner_rank"]), o1 = N(req["opponent1_rank"]), o2 = N(req["opponent2_rank"]);
      Func<int, int> place = r => r <= 0 ? 99 : r;
      bool win = Math.Min(place(rank), place(partner)) < Math.Min(place(o1), place(o2));
      if (rank > 0) m.num_multi_goal++; if (win) m.num_multi_win++;
      int before = m.trophy;
      if (req["cheat"] != "1") m.trophy = Math.Clamp(m.trophy + (win ? N(arena["win_base_point"]) : -N(arena["lose_base_point"])), 0, req.Store.Setting("arena_trophy_max"));
      m.num_trophy = Math.Max(m.num_trophy, m.trophy);
      if (win && log[1] == "1") {
        var w = arena["win_reward"];
        Social.Give(req, m, (string)w["reward1_id"], N(w["reward1_num_lower"]));
        Social.Give(req, m, (string)w["reward2_id"], N(w["reward2_num_lower"]));
        m.arena.win_rewards = new JsonObject {
          ["reward1"] = new JsonObject { ["kind"] = "1", ["data_id"] = w["reward1_id"].DeepClone(), ["data_num"] = w["reward1_num_lower"].DeepClone() },
          ["reward2"] = new JsonObject { ["kind"] = "1", ["data_id"] = w["reward2_id"].DeepClone(), ["data_num"] = w["reward2_num_lower"].DeepClone() }, ["reward3"] = new JsonArray() };
      }
      var others = new JsonArray(log.Skip(2).Select(id => Other(req, id, null)).Where(o => o != null && (string)o["profile"]["flg_follow"] == "0").Select(o => (JsonNode)o).ToArray());
      return Status(new JsonObject { ["is_validating"] = "0", ["result"] = new JsonObject {
        ["rank"] = rank.ToString(), ["partner_rank"] = partner.ToString(), ["opponent1_rank"] = o1.ToString(), ["opponent2_rank"] = o2.ToString(),
        ["flg_goal"] = rank > 0 ? "1" : "0", ["flg_12_finish"] = place(rank) + place(partner) == 3 ? "1" : "0", ["flg_12_finish_block"] = place(o1) + place(o2) == 3 ? "1" : "0",
        ["before_trophy"] = before.ToString(), ["trophy"] = m.trophy.ToString(), ["not_follow_members"] = others } });
    }
  }
}
