// Stand-in for the game server's presents, missions, collections, takeover and follow state:
// the member's part of it, the other members (data/social.json) and the rewards they move.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  public sealed partial class Member {
    public bool social_seeded, npc;
    public int next_present_id = 1;
    public List<Present> presents = new List<Present>(), present_history = new List<Present>();
    public Dictionary<string, string> missions_taken = new Dictionary<string, string>(), gift_on = new Dictionary<string, string>(), follow_on = new Dictionary<string, string>();
    public List<string> collections_read = new List<string>();
    public string takeover_code, takeover_pass = "", takeover_until = "", last_accessed_on;
  }

  public sealed class Present {
    public int id;
    public string title, data_kind, data_id, data_num, until, taked_on;
  }

  public static class Social {
    const string SOUL = "800501";
    public static readonly JsonObject Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "social.json"))).AsObject();

    /// <summary>The member named by the request, with its starting presents and the other members met once.</summary>
    public static Member Auth(Request req) {
      var m = req.Auth();
      m.last_accessed_on = Json.Time(req.Now);
      if (m.social_seeded) return m;
      m.social_seeded = true;
      var others = req.Store.Members.Where(x => x.npc).ToList();
      if (others.Count == 0)
        foreach (var d in Data["members"].AsArray()) {
          var o = req.Store.Create(req.Now, true);
          o.npc = true;
          o.rid = (string)d["rid"]; o.nickname = (string)d["nickname"]; o.message = (string)d["message"];
          o.rank = (int)d["rank"]; o.login_days = (int)d["login_days"];
          o.last_accessed_on = Json.Time(req.Now.AddHours(-(int)d["last_hours"]));
          others.Add(o);
        }
      var rows = Data["members"].AsArray();
      for (int i = 0; i < others.Count && i < rows.Count; i++)
        if ((bool)rows[i]["follows_you"]) { others[i].follows.Add(m.id); m.followers.Add(others[i].id); }
      foreach (var p in Data["presents"].AsArray()) AddPresent(m, req.Store, (string)p["title"], (string)p["data_kind"], (string)p["data_id"], (string)p["data_num"], req.Now);
      return m;
    }

    public static void AddPresent(Member m, Store s, string title, string kind, string id, string num, DateTime now) {
      bool stamina = IsStamina(s, kind, id);
      m.presents.Add(new Present { id = m.next_present_id++, title = title, data_kind = kind, data_id = id, data_num = num,
        until = Json.Time(now.AddDays(s.Setting(stamina ? "days_present_stamina" : "days_present"))) });
    }

    /// <summary>Stamina presents (items of kind 6) go to the stamina box.</summary>
    public static bool IsStamina(Store s, string kind, string id) { return kind == "1" && (string)Items(s)[id]?["item_kind_id"] == "6"; }

    static JsonObject items;
    /// <summary>The item masters: the seed's and the coin, diamond and stamina ones.</summary>
    public static JsonObject Items(Store s) {
      if (items == null && s != null) {
        var o = s.Seed["items"].DeepClone().AsObject();
        foreach (var kv in Data["items"].AsObject()) o[kv.Key] = kv.Value.DeepClone();
        items = o;
      }
      return items;
    }

    public static JsonObject Characters(Store s, IEnumerable<string> ids) {
      var o = new JsonObject();
      foreach (var id in ids.Distinct()) {
        var t = s.Seed["characters"][id];
        if (t == null) continue;
        var c = new JsonObject();
        foreach (var k in new[] { "name", "content", "reality", "weight_class", "element", "image_path" }) c[k] = (string)t[k];
        o[id] = c;
      }
      return o;
    }

    /// <summary>Moves a reward into the member: coins, diamonds (bought ones as charged), stamina, an item (up to its max) or a
    /// character; one the member owns already becomes souls (item 800501, by its rarity: the seed's souls).
    /// The souls it became, or -1 (nothing moved) when it would pass the limit.</summary>
    public static int Give(Request req, Member m, string id, int num, List<Chara> got = null, bool paid = false) {
      var t = req.Store.Seed["characters"][id];
      if (t != null) {
        int souls = 0;
        for (int i = 0; i < num; i++) {
          if (m.characters.Any(x => x.master_character_id.ToString() == id)) { souls += int.Parse((string)req.Store.Seed["souls"][(string)t["reality"]]); continue; }
          var c = new Chara { id = m.next_character_id++, master_character_id = int.Parse(id), flg_new = true, created_on = Json.Time(req.Now) };
          m.characters.Add(c);
          got?.Add(c);
        }
        if (souls > 0) m.items[SOUL] = ShopRoutes.Count(m, SOUL) + souls;
        return souls;
      }
      var master = Items(req.Store)[id];
      if (master == null) return -1;
      int max = int.Parse((string)master["max"]);
      switch (id) {
        case ShopRoutes.COIN: m.coin += num; return 0;
        case ShopRoutes.DIAMOND: if (paid) m.diamond_charge += num; else m.diamond_free += num; return 0;
        case "600001":
          if (m.stamina + num > max) return -1;
          m.stamina += num;
          return 0;
      }
      int have = ShopRoutes.Count(m, id);
      if (have + num > max) return -1;
      m.items[id] = have + num;
      return 0;
    }

    public static JsonArray MemberItems(Member m) {
      return new JsonArray(m.items.OrderBy(kv => kv.Key, StringComparer.Ordinal)
        .Select(kv => (JsonNode)new JsonObject { ["item_id"] = kv.Key, ["item_num"] = kv.Value.ToString() }).ToArray());
    }

    /// <summary>What missions and collections count.</summary>
    public static int Counter(Member m, string name) {
      switch (name) {
        case "login_days": return m.login_days;
        case "rank": return m.rank;
        case "num_follow": return m.follows.Count;
        case "characters": return m.characters.Count;
        default: return 0;
      }
    }

    public static JsonArray Collections(Member m) {
      return new JsonArray(Data["collections"].AsArray().Select(c => {
        var o = c.DeepClone().AsObject();
        int have = Counter(m, (string)o["counter"]), need = (int)o["value"];
        bool done = have >= need, read = m.collections_read.Contains((string)o["collection_id"]);
        o.Remove("counter");
        o["condition_value"] = need.ToString(); o["num"] = Math.Min(have, need).ToString();
        o["start_on"] = m.created_on; o["end_on"] = Json.Time(Json.Time(m.created_on).AddYears(1));
        o["flg_done"] = done ? "1" : "0"; o["flg_read"] = read ? "1" : "0"; o["flg_new"] = done && !read ? "1" : "0";
        return (JsonNode)o;
      }).ToArray());
    }
  }
}
