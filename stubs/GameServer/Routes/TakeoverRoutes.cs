// Stand-in for the game server's data takeover routes: /v1/takeover/ (the member's code),
// /v1/takeover/issue (a new code for a password), /v1/takeover/do (the account of a code and password).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class TakeoverRoutes : Routes {
    const int VALID_DAYS = 30;

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/takeover"] = Show;
      map["/v1/takeover/issue"] = Issue;
      map["/v1/takeover/do"] = Do;
    }

    static JsonObject Data(Member m) {
      return new JsonObject { ["takeover"] = new JsonObject { ["code"] = m.takeover_code ?? "", ["pass"] = m.takeover_pass ?? "", ["until"] = m.takeover_until ?? "" } };
    }

    static JsonObject Show(Request req) { return Data(req.Auth()); }

    static JsonObject Issue(Request req) {
      var m = req.Auth();
      var pass = req["pass"] ?? "";
      if (pass.Length < 4) throw new ApiError(400, "invalid pass");
      do m.takeover_code = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 10);
      while (req.Store.FindTakeover(m.takeover_code) != m);
      m.takeover_pass = pass;
      m.takeover_until = Json.Time(req.Now.AddDays(VALID_DAYS));
      return Data(m);
    }

    /// <summary>The code's member gets new tokens, sent to this device; the code is used up.</summary>
    static JsonObject Do(Request req) {
      req.Auth();
      var m = req.Store.FindTakeover(req["code"]);
      if (m == null || m.takeover_pass != req["pass"] || Json.Time(m.takeover_until) < req.Now || m == req.Member) throw new ApiError(400, "invalid code or pass");
      m.takeover_code = m.takeover_pass = m.takeover_until = null;
      req.Store.IssueTokens(m, req.Now);
      req.Member = m;
      return new JsonObject { ["member"] = Json.Member(m, req.Store, req.Now, true) };
    }
  }
}
