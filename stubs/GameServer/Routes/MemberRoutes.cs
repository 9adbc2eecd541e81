// Stand-in for the game server's member routes: /v1/member/step, /v1/member/nickname, /v1/member/items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class MemberRoutes : Routes {
    const int STEP_MAX = 30, STEP_TUTORIAL_END = 27;

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/member/step"] = Step;
      map["/v1/member/nickname"] = Nickname;
      map["/v1/member/items"] = Items;
    }

    static JsonObject Step(Request req) {
      var m = req.Auth();
      if (m.step < STEP_MAX) m.step++;
      if (m.step >= STEP_TUTORIAL_END && m.tutorial_end_on == "") m.tutorial_end_on = req.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
      return null;
    }

    static JsonObject Nickname(Request req) {
      var m = req.Auth();
      var name = (req["nickname"] ?? "").Trim();
      if (name.Length == 0 || name.Length > (int)req.Store.Seed["nickname_max"]) throw new ApiError(400, "invalid nickname");
      if (name.Any(c => char.IsSurrogate(c) || char.GetUnicodeCategory(c) == UnicodeCategory.OtherSymbol)) throw new ApiError(400, "include emoji");
      if (req.Store.Seed["ng_words"].AsArray().Any(w => name.Contains((string)w))) throw new ApiError(400, "include ng word");
      m.nickname = name;
      return null;
    }

    /// <summary>The item masters and the member's counts, grouped by kind as MemberItemsResponse holds them.</summary>
    static JsonObject Items(Request req) {
      var m = req.Auth();
      var masters = req.Store.Seed["items"].AsObject();
      var groups = new Dictionary<string, JsonArray> { ["use"] = new JsonArray(), ["buildup"] = new JsonArray(), ["medal"] = new JsonArray(), ["event"] = new JsonArray(), ["race"] = new JsonArray() };
      // Every race item has its row, 0 when not held: the race item windows read one for each race item master.
      var race = masters.Where(kv => (string)kv.Value["item_kind_id"] == "10").Select(kv => KeyValuePair.Create(kv.Key, 0));
      foreach (var kv in m.items.Concat(race.Where(r => !m.items.ContainsKey(r.Key))).OrderBy(kv => kv.Key, StringComparer.Ordinal)) {
        var master = masters[kv.Key];
        if (master == null) continue;
        groups[Group((string)master["item_kind_id"])].Add(new JsonObject { ["item_id"] = kv.Key, ["item_num"] = kv.Value.ToString() });
      }
      var mine = new JsonObject();
      foreach (var g in groups) mine[g.Key] = g.Value;
      return new JsonObject { ["items"] = masters.DeepClone(), ["member_items"] = mine };
    }

    static string Group(string kind) {
      switch (kind) {
        case "7": return "buildup";
        case "8": return "medal";
        case "9": return "event";
        case "10": return "race";
        default: return "use";
      }
    }
  }
}
