// Stand-in for the game server's present routes: /v1/present/ (the box), /v1/present/stamina (the stamina box),
// /v1/present/get (receive: the reward moves into the member and the present into the history), /v1/present/history.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class PresentRoutes : Routes {
    const int PAGE = 30;

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/present"] = req => Box(req, false);
      map["/v1/present/stamina"] = req => Box(req, true);
      map["/v1/present/get"] = Get;
      map["/v1/present/history"] = History;
    }

    /// <summary>The presents not expired, in one box, newest first.</summary>
    static List<Present> InBox(Member m, Request req, bool stamina) {
      m.presents.RemoveAll(p => Json.Time(p.until) <= req.Now);
      return m.presents.Where(p => Social.IsStamina(req.Store, p.data_kind, p.data_id) == stamina).OrderByDescending(p => p.id).ToList();
    }

    static JsonNode Row(Present p) {
      return new JsonObject { ["id"] = p.id.ToString(), ["title"] = p.title, ["data_kind"] = p.data_kind, ["data_id"] = p.data_id,
        ["data_num"] = p.data_num, ["until"] = p.until, ["taked_on"] = p.taked_on ?? "", ["soul"] = "0" };
    }

    static int Page(Request req) { int p; return int.TryParse(req["page"], out p) && p > 1 ? p : 1; }

    static JsonObject Box(Request req, bool stamina) {
      var m = Social.Auth(req);
      var box = InBox(m, req, stamina);
      var page = box.Skip((Page(req) - 1) * PAGE).Take(PAGE).ToList();
      return new JsonObject {
        ["items"] = Social.Items(req.Store).DeepClone(), ["characters"] = Social.Characters(req.Store, page.Where(p => p.data_kind == "2").Select(p => p.data_id)),
        ["present_total"] = box.Count.ToString(), ["presents"] = new JsonArray(page.Select(Row).ToArray()),
        ["present_other_total"] = InBox(m, req, !stamina).Count.ToString()
      };
    }

    /// <summary>Receives the presents id[0], id[1]... of the box flg_stamina names; one that would pass its limit stays and counts as failed.</summary>
    static JsonObject Get(Request req) {
      var m = Social.Auth(req);
      var box = InBox(m, req, req["flg_stamina"] == "1");
      int taked = 0, failed = 0, souls = 0;
      var got = new List<Chara>();
      for (int i = 0; req["id[" + i + "]"] != null; i++) {
        var p = box.Find(x => x.id.ToString() == req["id[" + i + "]"]);
        if (p == null) continue;
        int soul = Social.Give(req, m, p.data_id, int.Parse(p.data_num), got);
        if (soul < 0) { failed++; continue; }
        souls += soul;
        taked++;
        p.taked_on = Json.Time(req.Now);
        m.presents.Remove(p);
        m.present_history.Add(p);
      }
      return new JsonObject {
        ["soul_convert"] = souls > 0 ? souls.ToString() : null, ["taked_num"] = taked.ToString(), ["failed_num"] = failed.ToString(), ["failed_present_num"] = failed.ToString(),
        ["characters"] = new JsonArray(got.Select(c => (JsonNode)Json.Character(m, c, req.Store)).ToArray()),
        ["items"] = Social.Items(req.Store).DeepClone(), ["member_items"] = Social.MemberItems(m)
      };
    }

    static JsonObject History(Request req) {
      var m = Social.Auth(req);
      var page = m.present_history.OrderByDescending(p => p.taked_on).ThenByDescending(p => p.id).Skip((Page(req) - 1) * PAGE).Take(PAGE).ToList();
      return new JsonObject {
        ["items"] = Social.Items(req.Store).DeepClone(), ["characters"] = Social.Characters(req.Store, page.Where(p => p.data_kind == "2").Select(p => p.data_id)),
        ["present_total"] = m.present_history.Count.ToString(), ["presents"] = new JsonArray(page.Select(Row).ToArray())
      };
    }
  }
}
