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
  public sealed partial class Member {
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
    public List<int> cleared_stages = new List<int>();
    public Dictionary<string, int> kpi = new Dictionary<string, int>();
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

    public Store(string dataDir, string runDir) {
      Seed = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "seed.json"))).AsObject();
      foreach (var f in Directory.GetFiles(dataDir, "seed.*.json").OrderBy(f => f, StringComparer.Ordinal)) Merge(Seed, JsonNode.Parse(File.ReadAllText(f)).AsObject());
      foreach (var row in JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "bundles", "master", "SettingMasterAsset.json")))["data"].AsArray())
        settings[(string)row["key"]] = (string)row["value"];
      file = Path.Combine(runDir, "gameserver.json");
      state = File.Exists(file) ? JsonSerializer.Deserialize<State>(File.ReadAllText(file), opts) : new State();
    }

    /// <summary>Adds a seed part (data/seed.*.json): objects merged by key, arrays appended, other values replaced.</summary>
    static void Merge(JsonObject into, JsonObject part) {
      foreach (var kv in part) {
        if (into[kv.Key] is JsonObject o && kv.Value is JsonObject p) Merge(o, p);
        else if (into[kv.Key] is JsonArray a && kv.Value is JsonArray b) foreach (var n in b) a.Add(n?.DeepClone());
        else into[kv.Key] = kv.Value?.DeepClone();
      }
    }

    public string Version { get { return (string)Seed["version"]; } }
    public double TokenHours { get { return (double)Seed["token_hours"]; } }

    /// <summary>A value of the setting master, as the client reads it.</summary>
    public int Setting(string key) { return (int)double.Parse(settings[key], System.Globalization.CultureInfo.InvariantCulture); }

    public Member Find(string uuid) { return string.IsNullOrEmpty(uuid) ? null : state.members.Find(m => m.uuid == uuid); }
    public Member Find(int id) { return state.members.Find(m => m.id == id); }
    public IEnumerable<Member> Members { get { return state.members; } }

    /// <summary>A new member from the seed's starting state; a player's takes the GAMESERVER_MEMBER settings, an NPC's does not.</summary>
    public Member Create(DateTime now, bool npc = false) {
      var m = JsonSerializer.Deserialize<Member>(Seed["member"].ToJsonString(), opts);
      m.id = state.next_member_id++;
      var step = npc ? null : Environment.GetEnvironmentVariable("GAMESERVER_MEMBER_STEP");
      if (step != null) m.step = int.Parse(step);
      m.uuid = Hash("uuid", m.id.ToString(), now.Ticks.ToString());
      m.rid = (100000000 + m.id * 7919 % 900000000).ToString();
      m.created_on = m.stamina_on = Json.Time(now);
      m.stamina = Setting("stamina_max");
      m.arena_stamina = Setting("arena_stamina_max");
      var over = npc ? null : Environment.GetEnvironmentVariable("GAMESERVER_MEMBER");
      if (over != null) {
        var o = JsonSerializer.SerializeToNode(m, opts).AsObject();
        foreach (var kv in JsonNode.Parse(over).AsObject()) o[kv.Key] = kv.Value?.DeepClone();
        m = JsonSerializer.Deserialize<Member>(o.ToJsonString(), opts);
      }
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
