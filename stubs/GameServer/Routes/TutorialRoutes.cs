// Stand-in for the game server's tutorial routes: /v1/member/skip (a tutorial race skipped),
// /v1/member/tutorial_skip_1 (the three tutorial races) and _2 (the rest of the tutorial),
// /v1/unit/change; the tutorial area's stages from data/quest.json (its map is QuestRoutes').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class TutorialRoutes : Routes {
    /// <summary>TutorialScreen.Step values the skips lead to.</summary>
    const int RACE1_END = 5, STEPS_PER_RACE = 3, AREA_SELECTION = 14, TIGHTEN = 27;
    static readonly JsonObject areas = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "quest.json")))["areas"].AsObject();

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/member/skip"] = Skip;
      map["/v1/member/tutorial_skip_1"] = Skip1;
      map["/v1/member/tutorial_skip_2"] = Skip2;
      map.TryAdd("/v1/unit/change", UnitChange);
    }

    static IEnumerable<int> Stages(int area) {
      return areas[area.ToString()]["stages"].AsArray().Select(s => int.Parse((string)s));
    }

    static void Clear(Member m, int stage) { if (!m.cleared_stages.Contains(stage)) m.cleared_stages.Add(stage); }

    /// <summary>Tutorial race N (stage 10100N) counts as run: cleared, and the step at least that race's end.</summary>
    static JsonObject Skip(Request req) {
      var m = req.Auth();
      int stage;
      if (!int.TryParse(req["stage_id"], out stage) || !Stages(101000).Contains(stage)) throw new ApiError(400, "invalid stage");
      Clear(m, stage);
      m.step = Math.Max(m.step, RACE1_END + (stage - 101001) * STEPS_PER_RACE);
      return null;
    }

    static JsonObject Skip1(Request req) {
      var m = req.Auth();
      if (m.step >= AREA_SELECTION) throw new ApiError(400, "already skipped");
      foreach (var s in Stages(101000)) Clear(m, s);
      m.step = AREA_SELECTION;
      return null;
    }

    static JsonObject Skip2(Request req) {
      var m = req.Auth();
      if (m.step >= TIGHTEN) throw new ApiError(400, "already skipped");
      m.step = TIGHTEN;
      m.tutorial_end_on = req.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
      return null;
    }

    /// <summary>Sets unit `no` to the member's characters given (leader among them), with an owned item or none.</summary>
    static JsonObject UnitChange(Request req) {
      var m = req.Auth();
      int no, item;
      var u = int.TryParse(req["no"], out no) ? m.units.Find(x => x.no == no) : null;
      if (u == null) throw new ApiError(400, "invalid unit");
      Func<string, int> own = k => { int id; return req[k] == null ? 0 : int.TryParse(req[k], out id) && m.characters.Any(c => c.id == id) ? id : throw new ApiError(400, "invalid " + k); };
      int c1 = own("character_id1"), c2 = own("character_id2"), c3 = own("character_id3"), leader = own("leader_character_id");
      var set = new[] { c1, c2, c3 }.Where(c => c > 0).ToArray();
      if (set.Length == 0 || set.Distinct().Count() != set.Length || (leader > 0 && !set.Contains(leader))) throw new ApiError(400, "invalid unit");
      int.TryParse(req["item_id"], out item);
      if (item > 0 && !m.items.ContainsKey(item.ToString())) throw new ApiError(400, "invalid item");
      u.character1 = c1; u.character2 = c2; u.character3 = c3;
      u.leader = leader > 0 ? leader : set[0];
      u.item_id = item;
      u.item_num = item > 0 ? m.items[item.ToString()] : 0;
      return new JsonObject { ["unit"] = Json.Unit(m, u, req.Store) };
    }
  }
}
