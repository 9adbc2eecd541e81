// Stand-in for the game server's data takeover routes: /v1/takeover/ (the member's code), /v1/takeover/issue
// (a password set: 6 to 16 letters or digits), /v1/takeover/do (another device takes the member over).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class TakeoverRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/takeover"] = Show;
      map["/v1/takeover/issue"] = Issue;
      map["/v1/takeover/do"] = Do;
    }

    static JsonObject Data(Member m) {
      if (m.takeover_code == null) { m.takeover_code = m.uuid.Substring(0, 10); m.takeover_until = Json.Time(DateTime.Now.AddDays((int)Social.Data["takeover_days"])); }
      return new JsonObject { ["takeover"] = new JsonObject { ["code"] = m.takeover_code, ["pass"] = m.takeover_pass, ["until"] = m.takeover_until } };
    }

    static JsonObject Show(Request req) { return Data(req.Auth()); }

    static JsonObject Issue(Request req) {
      var m = req.Auth();
      var pass = req["pass"] ?? "";
      if (pass.Length < (int)Social.Data["takeover_pass_min"] || pass.Length > (int)Social.Data["takeover_pass_max"] || !pass.All(c => c < 128 && char.IsLetterOrDigit(c)))
        throw new ApiError(400, "invalid pass");
      m.takeover_pass = pass;
      m.takeover_until = Json.Time(req.Now.AddDays((int)Social.Data["takeover_days"]));
      return Data(m);
    }

    /// <summary>The member whose code and password match, within its expiry, with new tokens; the password is used up.</summary>
    static JsonObject Do(Request req) {
      req.Auth();
      var m = req.Store.Members.FirstOrDefault(x => x.takeover_code != null && x.takeover_code == req["code"] && x.takeover_pass != "" && x.takeover_pass == req["pass"]);
      if (m == null || Json.Time(m.takeover_until) < req.Now) throw new ApiError(400, "invalid code or pass");
      m.takeover_pass = "";
      req.Store.IssueTokens(m, req.Now);
      req.Member = m;
      return new JsonObject { ["member"] = Json.Member(m, req.Store, req.Now, true) };
    }
  }
}
