// Stand-in for the game server's account routes: /v1/initialize (new account), /v1/start (login),
// /v1/refresh (new token from the refresh token).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class AccountRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/initialize"] = Initialize;
      map["/v1/start"] = Start;
      map["/v1/refresh"] = Refresh;
    }

    static JsonObject Initialize(Request req) {
      var m = req.Store.Create(req.Now);
      m.os_kind = req["os_kind"];
      m.os = req["os"];
      m.model = req["model"];
      m.device_id = req["device_id"];
      req.Store.IssueTokens(m, req.Now);
      req.Member = m;
      return new JsonObject { ["member"] = Json.Member(m, req.Store, req.Now, true) };
    }

    static JsonObject Start(Request req) {
      var m = req.Auth();
      var day = req.Now.AddHours(-req.Store.Setting("login_bonus_minus_hour")).ToString("yyyyMMdd");
      if (m.last_login_day != day) {
        m.last_login_day = day;
        m.login_days++;
      }
      return new JsonObject { ["variable"] = req.Store.Seed["variable"].DeepClone() };
    }

    static JsonObject Refresh(Request req) {
      var m = req.Store.Find(req["uuid"]);
      if (m == null || string.IsNullOrEmpty(m.refresh_token) || m.refresh_token != req["refresh_token"]) throw new ApiError(400, "invalid uuid or token");
      req.Store.IssueTokens(m, req.Now);
      req.Member = m;
      return new JsonObject { ["member"] = Json.Member(m, req.Store, req.Now, true) };
    }
  }
}
