// Stand-in for the game server's KPI route: /v1/kpi counts the member's events by category and subcategory.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class KpiRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) { map.TryAdd("/v1/kpi", Kpi); }

    static JsonObject Kpi(Request req) {
      var m = req.Auth();
      int n;
      if (string.IsNullOrEmpty(req["category"]) || !int.TryParse(req["number"], out n)) throw new ApiError(400, "invalid kpi");
      var key = req["category"] + "/" + req["subcategory"];
      m.kpi[key] = (m.kpi.TryGetValue(key, out var c) ? c : 0) + n;
      return null;
    }
  }
}
