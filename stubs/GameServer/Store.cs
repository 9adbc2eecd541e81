// Stand-in for the game server's database: each member's state, kept in memory and in
// gameserver.json in the run's data folder, new members seeded from data/seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer {
  public sealed class Member {
    public int id;
    public string uuid, token, refresh_token, token_on, device_id, os, os_kind, model, rid, created_on, last_login_day;
    public string nickname = "", message = "", tutorial_end_on = "";
    public int step = 1, rank = 1, exp, stamina, arena_stamina, login_days, dash_time, training_limit, max_follow, max_follower;
    public int trophy, num_trophy, arena_rank, collection, total_charge_amount, current_unit_no = 1, next_character_id = 1;
    public long coin, diamond_free, diamond_charge;
    /// <summary>The time stamina was last counted; it heals one point per stamina_interval seconds from then.</summary>
    public string stamina_on;
    public List<Chara> characters = new List<Chara>();
    public List<Unit> units = new List<Unit>();
    public Dictionary<string, int> items = new Dictionary<string, int>();
    public List<int> follows = new List<int>(), followers = new List<int>();
    /// <summary>Races: open log id -> "kind:stage id"; per stage, bit 0 cleared and bits 1-3 missions done; best seconds.</summary>
    public Dictionary<string, string> race_logs = new Dictionary<string, string>();
    public Dictionary<string, int> race_clear = new Dictionary<string, int>();
    public Dictionary<string, double> race_best = new Dictionary<string, double>();
  }

  public sealed class Chara {
    public int id, master_character_id, appearance_character_id, level = 1, exp, skill_level = 1, training_course_id;
    public long training_complete_on;
    public bool flg_new, flg_favorite;
    public string created_on;
  }

  public sealed class Unit {
    public int no, leader, character1, character2, character3, item_id, item_num;
  }

  public sealed class Store {
    static readonly JsonSerializerOptions opts = new JsonSerializerOptions { IncludeFields = true };
    sealed class State { public int next_member_id = 1; public List<Member> members = new List<Member>(); }

    readonly string file;
    readonly State state;
    public readonly JsonObject Seed;
    readonly Dictionary<string, string> settings = new Dictionary<string, string>();

    public readonly string DataDir;
    readonly Dictionary<string, JsonObject> data = new Dictionary<string, JsonObject>();
    /// <summary>A data file of the data folder (NAME.json), read once.</summary>
    public JsonObject Data(string name) {
      JsonObject o;
      if (!data.TryGetValue(name, out o)) data[name] = o = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, name + ".json"))).AsObject();
      return o;
    }

    public Store(string dataDir, string runDir) {
      DataDir = dataDir;
      Seed = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "seed.json"))).AsObject();
      foreach (var row in JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "bundles", "master", "SettingMasterAsset.json")))["data"].AsArray())
        settings[(string)row["key"]] = (string)row["value"];
      file = Path.Combine(runDir, "gameserver.json");
      state = File.Exists(file) ? JsonSerializer.Deserialize<State>(File.ReadAllText(file), opts) : new State();
    }

    public string Version { get { return (string)Seed["version"]; } }
    public double TokenHours { get { return (double)Seed["token_hours"]; } }

    /// <summary>A value of the setting master, as the client reads it.</summary>
    public int Setting(string key) { return (int)double.Parse(settings[key], System.Globalization.CultureInfo.InvariantCulture); }

    public Member Find(string uuid) { return string.IsNullOrEmpty(uuid) ? null : state.members.Find(m => m.uuid == uuid); }
    public Member Find(int id) { return state.members.Find(m => m.id == id); }

    /// <summary>A new member from the seed's starting state.</summary>
    public Member Create(DateTime now) {
      var m = JsonSerializer.Deserialize<Member>(Seed["member"].ToJsonString(), opts);
      m.id = state.next_member_id++;
      m.uuid = Hash("uuid", m.id.ToString(), now.Ticks.ToString());
      m.rid = (100000000 + m.id * 7919 % 900000000).ToString();
      m.created_on = m.stamina_on = Json.Time(now);
      m.stamina = Setting("stamina_max");
      m.arena_stamina = Setting("arena_stamina_max");
      foreach (var c in m.characters) { c.created_on = m.created_on; m.next_character_id = Math.Max(m.next_character_id, c.id + 1); }
      state.members.Add(m);
      return m;
    }

    /// <summary>Gives the member a new token and refresh token.</summary>
    public void IssueTokens(Member m, DateTime now) {
      m.token = Hash("token", m.uuid, now.Ticks.ToString());
      m.refresh_token = Hash("refresh", m.uuid, now.Ticks.ToString());
      m.token_on = Json.Time(now);
    }

    /// <summary>Brings stamina up to date: one point per stamina_interval seconds up to stamina_max.</summary>
    public int HealSeconds(Member m, DateTime now) {
      int max = Setting("stamina_max"), interval = Setting("stamina_interval");
      var since = Json.Time(m.stamina_on);
      if (m.stamina >= max) { m.stamina_on = Json.Time(now); return 0; }
      int healed = (int)((now - since).TotalSeconds / interval);
      if (healed > 0) {
        m.stamina = Math.Min(max, m.stamina + healed);
        since = since.AddSeconds(healed * interval);
        m.stamina_on = Json.Time(since);
      }
      return m.stamina >= max ? 0 : Math.Max(0, interval - (int)(now - since).TotalSeconds);
    }

    public void Save() {
      var tmp = file + ".tmp";
      File.WriteAllText(tmp, JsonSerializer.Serialize(state, opts));
      File.Move(tmp, file, true);
    }

    static string Hash(params string[] parts) {
      return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(string.Join(":", parts))));
    }
  }
}
