// Stand-in for the game server's tutorial routes: /v1/member/skip (a tutorial race skipped),
// /v1/member/tutorial_skip_1 (the three tutorial races) and _2 (the rest of the tutorial);
// the tutorial area's stages from data/quest.json (its map is QuestRoutes').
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
  }
}
