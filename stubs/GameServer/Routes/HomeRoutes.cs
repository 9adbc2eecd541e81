// Stand-in for the game server's home routes: /v1/home/ (timers, badges, login bonuses), /v1/news/,
// the lamp, treasure chick and reward-movie rewards, /v1/member/button, /v1/member/add_stamina and
// the race invitations (/v1/recruit/, /v1/recruit/start). Rewards and news come from data/home.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  /// <summary>A member's home state: reward timers, login-bonus progress, pushed buttons, invitations.</summary>
  public sealed class HomeState {
    public string light_bulb_on, treasure_chick_on, movie_playable_on, bonus_day = "";
    public bool bonus_shown, movie_started;
    public int normal_count, days_count, treasure_count;
    public List<string> buttons = new List<string>();
    public List<Invite> invites = new List<Invite>();
    /// <summary>What the badges count as seen: the followers the follower list last showed, the missions the mission list showed.</summary>
    public List<int> followers_seen = new List<int>();
    public List<string> missions_seen = new List<string>();
  }

  public sealed partial class Member { public HomeState home = new HomeState(); }

  public sealed class Invite { public string kind, room_id, on; public int sender; }

  sealed class HomeRoutes : Routes {
    static readonly JsonObject data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "home.json"))).AsObject();

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/home"] = Home;
      map["/v1/news"] = News;
      map["/v1/home/light_bulb"] = LightBulb;
      map["/v1/home/treasure_chick"] = TreasureChick;
      map["/v1/home/movie_play_start"] = req => MovieStart(req, false);
      map["/v1/home/skip_movie_play_start"] = req => MovieStart(req, true);
      map["/v1/home/movie_play_end"] = MovieEnd;
      map["/v1/member/button"] = Button;
      map["/v1/member/add_stamina"] = AddStamina;
      map["/v1/recruit"] = Recruit;
      map["/v1/recruit/start"] = RecruitStart;
    }

    static int N(JsonNode n) { return int.Parse((string)n); }
    static bool Due(string on, DateTime now) { return now >= Json.Time(on); }

    /// <summary>The member at the start of home: timers first set to now, so each reward is ready on the first visit.</summary>
    static Member Start(Request req) {
      var m = req.Auth();
      var h = m.home;
      h.light_bulb_on = h.light_bulb_on ?? Json.Time(req.Now);
      h.treasure_chick_on = h.treasure_chick_on ?? Json.Time(req.Now);
      h.movie_playable_on = h.movie_playable_on ?? Json.Time(req.Now);
      return m;
    }

    /// <summary>Gives a reward (kind 1 an item, kind 2 a character) and adds its master to the answer.</summary>
    static void Grant(Request req, Member m, JsonNode reward, int times, JsonObject res) {
      string id = (string)reward["data_id"];
      Social.Give(req, m, id, N(reward["data_num"]) * times);
      if ((string)reward["data_kind"] == "2") {
        var t = Json.Template(req.Store, int.Parse(id));
        res["characters"] = new JsonObject { [id] = new JsonObject { ["name"] = t["name"]?.DeepClone(), ["content"] = t["content"]?.DeepClone(), ["reality"] = t["reality"]?.DeepClone(), ["weight_class"] = t["weight_class"]?.DeepClone(), ["element"] = t["element"]?.DeepClone(), ["image_path"] = "" } };
        return;
      }
      var master = data["items"][id] ?? req.Store.Seed["items"][id];
      res["items"] = new JsonObject { [id] = master?.DeepClone() };
    }

    /// <summary>
    /// The home answer. Once per game day (the day turns login_bonus_minus_hour after midnight) the
    /// login bonuses of that day are given; only the first answer of the day marks them as new (flg_taked 0).
    /// </summary>
    static JsonObject Home(Request req) {
      var m = Start(req);
      var h = m.home;
      var bonus = data["login_bonuses"];
      var day = req.Now.AddHours(-req.Store.Setting("login_bonus_minus_hour")).ToString("yyyyMMdd");
      bool vip = (req.Now - Json.Time(m.created_on)).TotalDays < (int)data["vip_days"];
      var res = new JsonObject();
      if (h.bonus_day != day) {
        h.bonus_day = day;
        h.bonus_shown = false;
        h.normal_count++;
        h.days_count++;
        Grant(req, m, Today(bonus["normal"], h.normal_count), 1, res);
        if (h.days_count <= Days(bonus["days"]["1"])) Grant(req, m, Today(bonus["days"]["1"], h.days_count), 1, res);
        if (vip) Grant(req, m, Today(bonus["vip"]["1"], 1), 1, res);
      }
      string taked = h.bonus_shown ? "1" : "0";
      h.bonus_shown = true;
      Func<JsonNode, int, JsonNode> entry = (master, value) => new JsonObject {
        ["name"] = master["name"].DeepClone(), ["content"] = master["content"].DeepClone(), ["image_path"] = master["image_path"].DeepClone(),
        ["start_date"] = master["start_date"].DeepClone(), ["end_date"] = master["end_date"].DeepClone(), ["flg_taked"] = taked,
        ["value"] = value.ToString(), ["expiry"] = "", ["datas"] = new JsonArray()
      };
      var vips = new JsonArray();
      if (vip) { var v = entry(bonus["vip"]["1"], 1); v["expiry"] = Json.Time(Json.Time(m.created_on).AddDays((int)data["vip_days"])); vips.Add(v); }
      var days = new JsonArray();
      if (h.days_count <= Days(bonus["days"]["1"])) days.Add(entry(bonus["days"]["1"], h.days_count));
      res["login_bonuses"] = new JsonObject {
        ["normal"] = new JsonArray(entry(bonus["normal"], (h.normal_count - 1) % Days(bonus["normal"]) + 1)),
        ["events"] = new JsonArray(), ["firsts"] = new JsonArray(), ["vips"] = vips, ["days"] = days
      };
      res["master_login_bonuses"] = new JsonObject {
        ["normal"] = bonus["normal"].DeepClone(), ["event"] = new JsonArray(), ["first"] = new JsonArray(),
        ["vip"] = bonus["vip"].DeepClone(), ["days"] = bonus["days"].DeepClone()
      };
      res["treasure_chick_on"] = h.treasure_chick_on;
      res["light_bulb_on"] = h.light_bulb_on;
      res["movie_playable_on"] = h.movie_playable_on;
      res["arena_open_status"] = "1";
      // From the member's state (the presents and followers met at the first home): the box holds only presents not yet
      // received and a claimed mission leaves the open ones, so each pair counts one thing.
      Social.Auth(req);
      var open = Social.Data["missions"].AsArray().Where(x => !m.missions_taken.ContainsKey((string)x["mission_id"])).ToList();
      string presents = m.presents.Count(p => Json.Time(p.until) > req.Now).ToString();
      string cleared = open.Count(x => Social.Counter(m, (string)x["counter"]) >= (int)x["value"]).ToString();
      res["badges"] = new JsonObject {
        ["present"] = presents, ["friend"] = m.followers.Count(id => !h.followers_seen.Contains(id)).ToString(), ["mission"] = cleared, ["not_received_mission"] = cleared,
        ["not_received_present"] = presents, ["new_mission"] = open.Count(x => !h.missions_seen.Contains((string)x["mission_id"])).ToString(), ["collection"] = m.collection.ToString()
      };
      return res;
    }

    static int Days(JsonNode master) { return master["datas"].AsObject().Count; }

    /// <summary>The reward of the given day of a bonus (days past the last one start over).</summary>
    static JsonNode Today(JsonNode master, int day) { return master["datas"][((day - 1) % Days(master) + 1).ToString()]["1"]; }

    /// <summary>The news that has started and not yet ended.</summary>
    static JsonObject News(Request req) {
      req.Auth();
      var now = Json.Time(req.Now);
      var news = data["news"].AsArray().Where(n => string.CompareOrdinal((string)n["start_on"], now) <= 0 && string.CompareOrdinal((string)n["end_on"], now) >= 0);
      return new JsonObject { ["news"] = new JsonArray(news.Select(n => n.DeepClone()).ToArray()) };
    }

    /// <summary>The lamp's reward once its time has come, and the next time; before then no reward and the same time.</summary>
    static JsonObject LightBulb(Request req) {
      var m = Start(req);
      var res = new JsonObject();
      if (Due(m.home.light_bulb_on, req.Now)) {
        m.home.light_bulb_on = Json.Time(req.Now.AddSeconds((int)data["light_bulb_seconds"]));
        Grant(req, m, data["light_bulb"], 1, res);
        res["light_bulb"] = data["light_bulb"].DeepClone();
      }
      res["light_bulb_on"] = m.home.light_bulb_on;
      return res;
    }

    /// <summary>The treasure chick's reward (the seed's rewards in turn) once its time has come.</summary>
    static JsonObject TreasureChick(Request req) {
      var m = Start(req);
      var res = new JsonObject();
      if (Due(m.home.treasure_chick_on, req.Now)) {
        var rewards = data["treasure_chick"].AsArray();
        var reward = rewards[m.home.treasure_count++ % rewards.Count];
        m.home.treasure_chick_on = Json.Time(req.Now.AddSeconds((int)data["treasure_chick_seconds"]));
        Grant(req, m, reward, 1, res);
        res["treasure_chick"] = reward.DeepClone();
      }
      res["treasure_chick_on"] = m.home.treasure_chick_on;
      return res;
    }

    /// <summary>Starts (or, skipped, declines) a reward movie: the next one is playable movie_seconds later.</summary>
    static JsonObject MovieStart(Request req, bool skip) {
      var m = Start(req);
      if (!Due(m.home.movie_playable_on, req.Now)) throw new ApiError(400, "movie not playable");
      m.home.movie_playable_on = Json.Time(req.Now.AddSeconds((int)data["movie_seconds"]));
      m.home.movie_started = !skip;
      return new JsonObject { ["movie_playable_on"] = m.home.movie_playable_on };
    }

    /// <summary>The reward of a started movie, movie_played_reward_num times.</summary>
    static JsonObject MovieEnd(Request req) {
      var m = Start(req);
      if (!m.home.movie_started) throw new ApiError(400, "movie not started");
      m.home.movie_started = false;
      var res = new JsonObject { ["movie_played_reward"] = data["movie_reward"].DeepClone() };
      Grant(req, m, data["movie_reward"], req.Store.Setting("movie_played_reward_num"), res);
      return res;
    }

    static JsonObject Button(Request req) {
      var m = req.Auth();
      if (string.IsNullOrEmpty(req["button_id"])) throw new ApiError(400, "invalid button");
      if (!m.home.buttons.Contains(req["button_id"])) m.home.buttons.Add(req["button_id"]);
      return null;
    }

    /// <summary>Refills stamina by stamina_max for stamina_heal_use_diamond diamonds (free ones first).</summary>
    static JsonObject AddStamina(Request req) {
      var m = req.Auth();
      int max = req.Store.Setting("stamina_max"), cost = req.Store.Setting("stamina_heal_use_diamond");
      req.Store.HealSeconds(m, req.Now);
      if (m.stamina >= max) throw new ApiError(400, "max stamina");
      if (m.diamond_free + m.diamond_charge < cost) throw new ApiError(400, "shortage diamond");
      long free = Math.Min(m.diamond_free, cost);
      m.diamond_free -= free;
      m.diamond_charge -= cost - free;
      m.stamina += max;
      return null;
    }

    /// <summary>The invitations to this member younger than recruit_expired_sec, arena (kind 1) and friend race (kind 2).</summary>
    static JsonObject Recruit(Request req) {
      var m = req.Auth();
      m.home.invites.RemoveAll(i => (req.Now - Json.Time(i.on)).TotalSeconds >= req.Store.Setting("recruit_expired_sec"));
      Func<string, JsonArray> list = kind => new JsonArray(m.home.invites.Where(i => i.kind == kind).Select(i => {
        var s = req.Store.Find(i.sender);
        return (JsonNode)new JsonObject { ["room_id"] = i.room_id, ["sender_member_id"] = i.sender.ToString(), ["sender_nickname"] = s?.nickname ?? "", ["sender_rid"] = s?.rid ?? "" };
      }).ToArray());
      return new JsonObject { ["recruits"] = new JsonObject { ["arena"] = list("1"), ["friend"] = list("2") } };
    }

    /// <summary>Invites the listed members (comma-separated ids) to the room.</summary>
    static JsonObject RecruitStart(Request req) {
      var m = req.Auth();
      if (req["kind"] != "1" && req["kind"] != "2" || string.IsNullOrEmpty(req["room_id"])) throw new ApiError(400, "invalid recruit");
      foreach (var id in (req["member_ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
        int n;
        var to = int.TryParse(id, out n) ? req.Store.Find(n) : null;
        if (to == null || to == m) continue;
        to.home.invites.RemoveAll(i => i.sender == m.id && i.kind == req["kind"]);
        to.home.invites.Add(new Invite { kind = req["kind"], room_id = req["room_id"], sender = m.id, on = Json.Time(req.Now) });
      }
      return null;
    }
  }
}
