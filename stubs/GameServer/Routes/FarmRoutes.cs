// Stand-in for the game server's farm routes: teams (/v1/unit/change, /v1/unit/change_current),
// character growth (/v1/character/levelup, evolution, skill_levelup), flags (favorite, appearance,
// remove_new) and training (/v1/training/start, end, forceend), by the character and course masters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class FarmRoutes : Routes {
    static readonly DateTime EPOCH_JST = new DateTime(1970, 1, 1, 9, 0, 0);

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/unit/change"] = UnitChange;
      map["/v1/unit/change_current"] = UnitChangeCurrent;
      map["/v1/character/levelup"] = LevelUp;
      map["/v1/character/evolution"] = Evolution;
      map["/v1/character/skill_levelup"] = SkillLevelUp;
      map["/v1/character/favorite"] = r => Flag(r, c => c.flg_favorite = !c.flg_favorite);
      map["/v1/character/remove_new"] = r => Flag(r, c => c.flg_new = false);
      map["/v1/character/appearance"] = Appearance;
      map["/v1/training/start"] = TrainingStart;
      map["/v1/training/end"] = r => TrainingEnd(r, false);
      map["/v1/training/forceend"] = r => TrainingEnd(r, true);
    }

    static int Int(string s) { int v; return int.TryParse(s, out v) ? v : 0; }
    static double D(JsonNode n) { return n == null ? 0 : double.Parse((string)n, CultureInfo.InvariantCulture); }
    static int Count(Member m, int item) { int n; return m.items.TryGetValue(item.ToString(), out n) ? n : 0; }
    /// <summary>Seconds from the epoch in the server's zone (JST), as the client's TimeUtil reads training_complete_on.</summary>
    public static long Unix(DateTime t) { return (long)(t - EPOCH_JST).TotalSeconds; }

    static Chara Own(Request req, Member m) {
      int id = Int(req["character_id"]);
      return m.characters.Find(c => c.id == id) ?? throw new ApiError(400, "unknown character");
    }

    static JsonObject Answer(Request req, Member m, Chara c) {
      return new JsonObject { ["character"] = Json.Character(m, c, req.Store) };
    }

    /// <summary>Member exp; each rank_exp threshold passed raises the rank, reported as the response's rankup.</summary>
    internal static void AddExp(Request req, Member m, int exp, JsonObject res) {
      var ranks = req.Store.Seed["rank_exp"].AsArray().Select(n => (int)n).ToArray();
      int old = m.rank;
      m.exp += exp;
      while (m.rank < ranks.Length && m.exp >= ranks[m.rank]) m.rank++;
      if (m.rank == old) return;
      res["rankup"] = new JsonObject {
        ["old_rank"] = old.ToString(), ["new_rank"] = m.rank.ToString(),
        ["old_max_follow"] = m.max_follow.ToString(), ["new_max_follow"] = m.max_follow.ToString(),
        ["old_training_limit"] = m.training_limit.ToString(), ["new_training_limit"] = m.training_limit.ToString(),
        ["old_dash_time"] = m.dash_time.ToString(), ["new_dash_time"] = m.dash_time.ToString(), ["rewards"] = new JsonArray()
      };
    }

    /// <summary>Takes the items (id, count) after checking them all; the changed counts as the response's items.</summary>
    static void Spend(Request req, Member m, IEnumerable<(int id, int num)> items, JsonObject res) {
      var list = items.Where(i => i.id > 0 && i.num > 0).ToList();
      if (list.Any(i => Count(m, i.id) < i.num)) throw new ApiError(400, "shortage item");
      var changed = new JsonObject();
      foreach (var i in list) {
        m.items[i.id.ToString()] = Count(m, i.id) - i.num;
        var master = req.Store.Seed["items"][i.id.ToString()];
        if (master != null) changed[i.id.ToString()] = master.DeepClone();
      }
      res["items"] = changed;
    }

    static void Pay(Member m, long coin) {
      if (m.coin < coin) throw new ApiError(400, "shortage coin");
      m.coin -= coin;
    }

    /// <summary>Given slots replace the team's; the team must be three owned, different characters with the leader among them.</summary>
    static JsonObject UnitChange(Request req) {
      var m = req.Auth();
      var u = m.units.Find(x => x.no == Int(req["no"])) ?? throw new ApiError(400, "unknown unit");
      var team = new[] { u.character1, u.character2, u.character3 };
      for (int i = 0; i < 3; i++) if (req["character_id" + (i + 1)] != null) team[i] = Int(req["character_id" + (i + 1)]);
      int leader = req["leader_character_id"] != null ? Int(req["leader_character_id"]) : u.leader;
      if (team.Any(id => m.characters.All(c => c.id != id)) || team.Distinct().Count() < 3) throw new ApiError(400, "invalid team");
      if (!team.Contains(leader)) throw new ApiError(400, "leader not in team");
      if (req["item_id"] != null) {
        int item = Int(req["item_id"]);
        var master = req.Store.Seed["items"][item.ToString()];
        // The tutorial's race 3 (steps 10-11) has its unit hold a race item: the server gives one to a member who holds none.
        if (master != null && (string)master["item_kind_id"] == "10" && (m.step == 10 || m.step == 11) && Count(m, item) <= 0) m.items[item.ToString()] = 1;
        if (item != 0 && (master == null || (string)master["item_kind_id"] != "10" || Count(m, item) <= 0)) throw new ApiError(400, "invalid item");
        u.item_id = item;
      }
      u.character1 = team[0]; u.character2 = team[1]; u.character3 = team[2]; u.leader = leader;
      u.item_num = u.item_id > 0 ? Count(m, u.item_id) : 0;
      return new JsonObject { ["unit"] = Json.Unit(m, u, req.Store) };
    }

    static JsonObject UnitChangeCurrent(Request req) {
      var m = req.Auth();
      var u = m.units.Find(x => x.no == Int(req["no"])) ?? throw new ApiError(400, "unknown unit");
      m.current_unit_no = u.no;
      var items = new JsonObject();
      if (u.item_id > 0) items[u.item_id.ToString()] = req.Store.Seed["items"][u.item_id.ToString()]?.DeepClone();
      return new JsonObject { ["unit"] = Json.Unit(m, u, req.Store), ["items"] = items };
    }

    /// <summary>One level for levelup_need_exp of the character's exp and levelup_coin x level coins; not while training or at max level.</summary>
    static JsonObject LevelUp(Request req) {
      var m = req.Auth();
      var c = Own(req, m);
      var t = Json.Template(req.Store, c.master_character_id);
      int need = (int)D(t["levelup_need_exp"]);
      if (c.training_course_id > 0) throw new ApiError(400, "in training");
      if (c.level >= D(t["max_level"])) throw new ApiError(400, "level max");
      if (c.exp < need) throw new ApiError(400, "shortage exp");
      Pay(m, (long)(D(t["levelup_coin"]) * c.level));
      c.level++;
      c.exp -= need;
      var res = Answer(req, m, c);
      AddExp(req, m, 1, res);
      return res;
    }

    /// <summary>At max level, for the master's evolution coin and items: the character becomes its evolution_character_id at that master's min level.</summary>
    static JsonObject Evolution(Request req) {
      var m = req.Auth();
      var c = Own(req, m);
      var t = Json.Template(req.Store, c.master_character_id);
      int evo = (int)D(t["evolution_character_id"]);
      if (evo == 0) throw new ApiError(400, "no evolution");
      if (c.level < D(t["max_level"])) throw new ApiError(400, "level not max");
      if (m.coin < D(t["evolution_coin"])) throw new ApiError(400, "shortage coin");
      var res = new JsonObject();
      Spend(req, m, Enumerable.Range(1, 5).Select(i => ((int)D(t["evolution_item" + i + "_id"]), (int)D(t["evolution_item" + i + "_num"]))), res);
      Pay(m, (long)D(t["evolution_coin"]));
      c.master_character_id = c.appearance_character_id = evo;
      c.level = (int)D(Json.Template(req.Store, evo)["min_level"]);
      c.exp = 0;
      res["character"] = Json.Character(m, c, req.Store);
      AddExp(req, m, (int)D(t["evolution_reward_exp"]), res);
      return res;
    }

    /// <summary>One skill level for the skill's need_coin and need_item_num of need_item_id, up to its max_level.</summary>
    static JsonObject SkillLevelUp(Request req) {
      var m = req.Auth();
      var c = Own(req, m);
      var skill = Json.Template(req.Store, c.master_character_id)["master_skill"];
      if (skill == null || c.skill_level >= D(skill["max_level"])) throw new ApiError(400, "skill level max");
      int item = (int)D(skill["need_item_id"]), num = (int)D(skill["need_item_num"]);
      if (m.coin < D(skill["need_coin"])) throw new ApiError(400, "shortage coin");
      var res = new JsonObject();
      Spend(req, m, new[] { (item, num) }, res);
      Pay(m, (long)D(skill["need_coin"]));
      c.skill_level++;
      res["character"] = Json.Character(m, c, req.Store);
      if (item > 0) res["used_member_items"] = new JsonArray(new JsonObject { ["item_id"] = item.ToString(), ["item_rest_num"] = Count(m, item).ToString(), ["item_used_num"] = num.ToString() });
      AddExp(req, m, (int)D(skill["reward_member_exp"]), res);
      return res;
    }

    static JsonObject Flag(Request req, Action<Chara> change) {
      var m = req.Auth();
      var c = Own(req, m);
      change(c);
      return Answer(req, m, c);
    }

    /// <summary>An evolved character switches its look between its own form and the form it evolved from.</summary>
    static JsonObject Appearance(Request req) {
      var m = req.Auth();
      var c = Own(req, m);
      var before = req.Store.Seed["characters"].AsObject().FirstOrDefault(kv => (string)kv.Value["evolution_character_id"] == c.master_character_id.ToString()).Key;
      if (before == null) throw new ApiError(400, "no appearance");
      c.appearance_character_id = c.appearance_character_id == int.Parse(before) ? c.master_character_id : int.Parse(before);
      return Answer(req, m, c);
    }

    static JsonObject Course(Request req, int id) {
      return req.Store.Seed["training_courses"].AsArray().FirstOrDefault(n => (string)n["id"] == id.ToString())?.AsObject()
        ?? throw new ApiError(400, "unknown course");
    }

    /// <summary>A course for its coin, at most training_limit characters at once and not for a character whose exp already fills its levels; it ends required_time later.</summary>
    static JsonObject TrainingStart(Request req) {
      var m = req.Auth();
      var c = Own(req, m);
      var course = Course(req, Int(req["training_course_id"]));
      var t = Json.Template(req.Store, c.master_character_id);
      if (c.training_course_id > 0) throw new ApiError(400, "in training");
      if (m.characters.Count(x => x.training_course_id > 0) >= m.training_limit) throw new ApiError(400, "training limit");
      if (c.exp >= (D(t["max_level"]) - c.level) * D(t["levelup_need_exp"])) throw new ApiError(400, "exp max");
      Pay(m, (long)D(course["coin"]));
      c.training_course_id = Int((string)course["id"]);
      c.training_complete_on = Unix(req.Now.AddSeconds(D(course["required_time"])));
      var res = Answer(req, m, c);
      AddExp(req, m, (int)D(course["reward_member_exp"]), res);
      return res;
    }

    /// <summary>
    /// Ends a training: at its end time, or earlier (force) for ceil(return_need_diamond x the share of
    /// required_time left), free diamonds first. The character gains min..max reward exp, capped at what fills its levels.
    /// </summary>
    static JsonObject TrainingEnd(Request req, bool force) {
      var m = req.Auth();
      var c = Own(req, m);
      if (c.training_course_id == 0) throw new ApiError(400, "not in training");
      var course = Course(req, c.training_course_id);
      double left = Math.Max(0, c.training_complete_on - Unix(req.Now));
      if (left > 0 && !force) throw new ApiError(400, "training not finished");
      int diamond = (int)Math.Ceiling(D(course["return_need_diamond"]) * left / D(course["required_time"]));
      if (m.diamond_free + m.diamond_charge < diamond) throw new ApiError(400, "shortage diamond");
      long free = Math.Min(m.diamond_free, diamond);
      m.diamond_free -= free;
      m.diamond_charge -= diamond - free;
      var t = Json.Template(req.Store, c.master_character_id);
      int min = (int)D(course["min_reward_exp"]), max = (int)D(course["max_reward_exp"]);
      int exp = new Random().Next(min, max + 1), room = (int)((D(t["max_level"]) - c.level) * D(t["levelup_need_exp"])) - c.exp;
      exp = Math.Max(0, Math.Min(exp, room));
      c.exp += exp;
      c.training_course_id = 0;
      c.training_complete_on = 0;
      var res = Answer(req, m, c);
      res["training_result"] = new JsonObject {
        ["evaluation"] = "1", ["character_reward_exp"] = exp.ToString(),
        ["member_reward_exp"] = "0", ["required_time"] = (string)course["required_time"]
      };
      return res;
    }
  }
}
