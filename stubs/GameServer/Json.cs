// Stand-in for the game server's response schema: member, character and unit data as the client's
// MemberResponse, CharacterResponseData and UnitListResponse.UnitData read them (every value a string).
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  public static class Json {
    public static string Time(DateTime t) { return t.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture); }

    public static DateTime Time(string s) {
      DateTime t;
      return DateTime.TryParseExact(s, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : DateTime.MinValue;
    }

    public static string S(double v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }

    static double D(JsonNode n) { return n == null ? 0 : double.Parse((string)n, CultureInfo.InvariantCulture); }

    public static JsonObject Member(Member m, Store s, DateTime now, bool withTokens = false) {
      var ranks = s.Seed["rank_exp"].AsArray().Select(n => (int)n).ToArray();
      var unit = m.units.Find(u => u.no == m.current_unit_no);
      var leader = unit == null ? null : m.characters.Find(c => c.id == unit.leader);
      int heal = s.HealSeconds(m, now), arenaHeal = ArenaRoutes.Heal(m, s, now);
      var o = new JsonObject {
        ["id"] = m.id.ToString(), ["uuid"] = m.uuid, ["rid"] = m.rid,
        ["exp"] = m.exp.ToString(), ["rank"] = m.rank.ToString(), ["stamina"] = m.stamina.ToString(), ["step"] = m.step.ToString(),
        ["next_heal_seconds"] = heal.ToString(),
        ["arena_stamina"] = m.arena_stamina.ToString(), ["next_heal_arena_seconds"] = arenaHeal.ToString(),
        ["need_current_rank_exp"] = ranks[Math.Min(m.rank, ranks.Length) - 1].ToString(),
        ["need_next_rank_exp"] = ranks[Math.Min(m.rank, ranks.Length - 1)].ToString(),
        ["nickname"] = m.nickname, ["message"] = m.message,
        ["leader_character_master_id"] = leader == null ? "0" : leader.master_character_id.ToString(),
        ["leader_character_level"] = leader == null ? "0" : leader.level.ToString(),
        ["model"] = m.model, ["device_id"] = m.device_id,
        ["coin"] = m.coin.ToString(), ["diamond_free"] = m.diamond_free.ToString(), ["diamond_charge"] = m.diamond_charge.ToString(),
        ["login_days"] = m.login_days.ToString(), ["dash_time"] = m.dash_time.ToString(),
        ["trophy"] = m.trophy.ToString(), ["num_trophy"] = m.num_trophy.ToString(), ["arena_rank"] = m.arena_rank.ToString(),
        ["training_limit"] = m.training_limit.ToString(), ["max_follow"] = m.max_follow.ToString(), ["max_follower"] = m.max_follower.ToString(),
        ["num_follow"] = m.follows.Count.ToString(), ["num_follower"] = m.followers.Count.ToString(),
        ["tutorial_end_on"] = m.tutorial_end_on, ["stamina_zero_campaign_from_tutorial_end_on"] = "",
        ["collection"] = m.collection.ToString(), ["total_charge_amount"] = m.total_charge_amount.ToString()
      };
      if (withTokens) { o["token"] = m.token; o["refresh_token"] = m.refresh_token; }
      return o;
    }

    /// <summary>The character master row (seed "characters"), without the server-only fields.</summary>
    public static JsonObject Template(Store s, int masterId) {
      var t = s.Seed["characters"][masterId.ToString()];
      if (t == null) throw new ApiError(400, "unknown character " + masterId);
      return t.DeepClone().AsObject();
    }

    public static JsonObject Character(Member m, Chara c, Store s) {
      var o = Template(s, c.master_character_id);
      double coin = D(o["levelup_coin"]);
      o.Remove("levelup_coin");
      int level = c.level, max = (int)D(o["max_level"]);
      Func<int, double> speed = l => D(o["min_speed"]) + (l - D(o["min_level"])) * D(o["step_speed"]);
      Func<int, double> stamina = l => D(o["min_stamina"]) + (l - D(o["min_level"])) * D(o["step_stamina"]);
      o["id"] = c.id.ToString();
      o["master_character_id"] = c.master_character_id.ToString();
      o["appearance_character_id"] = c.appearance_character_id.ToString();
      o["level"] = level.ToString();
      o["exp"] = c.exp.ToString();
      o["speed"] = S(speed(level));
      o["stamina"] = S(stamina(level));
      foreach (var k in new[] { "plus", "speed_plus", "stamina_plus", "dash_plus" }) o[k] = "0";
      o["flg_new"] = c.flg_new ? "1" : "0";
      o["flg_favorite"] = c.flg_favorite ? "1" : "0";
      o["flg_training"] = c.training_course_id > 0 ? "1" : "0";
      o["training_course_id"] = c.training_course_id.ToString();
      o["training_complete_on"] = c.training_complete_on.ToString();
      o["training_cource"] = new JsonObject { ["campaigns"] = new JsonArray() };
      o["created_on"] = c.created_on;
      if (level < max)
        o["next_level"] = new JsonObject { ["level"] = (level + 1).ToString(), ["speed"] = S(speed(level + 1)), ["stamina"] = S(stamina(level + 1)),
          ["need_coin"] = S(coin * level), ["reward_member_exp"] = "1" };
      var skill = o["master_skill"] as JsonObject;
      if (skill != null) {
        var now = skill.DeepClone().AsObject();
        now["level"] = c.skill_level.ToString();
        o["skill"] = now;
        if (c.skill_level < D(skill["max_level"])) {
          var next = skill.DeepClone().AsObject();
          next["level"] = (c.skill_level + 1).ToString();
          o["skill_next_level"] = next;
        }
      }
      int evo = (int)D(o["evolution_character_id"]);
      if (evo != 0) o["evolution_character"] = Character(m, new Chara { id = evo, master_character_id = evo, created_on = c.created_on }, s);
      return o;
    }

    public static JsonObject Unit(Member m, Unit u, Store s) {
      Func<int, JsonNode> ch = id => { var c = m.characters.Find(x => x.id == id); return c == null ? null : Character(m, c, s); };
      var o = new JsonObject {
        ["no"] = u.no.ToString(), ["leader"] = ch(u.leader),
        ["character1"] = ch(u.character1), ["character2"] = ch(u.character2), ["character3"] = ch(u.character3)
      };
      if (u.item_id > 0) o["item"] = new JsonObject { ["item_id"] = u.item_id.ToString(), ["item_num"] = u.item_num.ToString() };
      o["total_pocket"] = new[] { u.character1, u.character2, u.character3 }.Select(id => m.characters.Find(x => x.id == id))
        .Where(c => c != null).Sum(c => D(Template(s, c.master_character_id)["pocket"])).ToString(CultureInfo.InvariantCulture);
      return o;
    }
  }
}
