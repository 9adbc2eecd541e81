// Stand-in for the game server's team routes: /v1/unit/change (members, leader or race item of a
// team) and /v1/unit/change_current (the team that races).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class TeamRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/unit/change"] = Change;
      map["/v1/unit/change_current"] = ChangeCurrent;
    }

    static Unit Find(Member m, Request req) {
      var u = m.units.Find(x => x.no.ToString() == req["no"]);
      if (u == null) throw new ApiError(400, "invalid unit");
      return u;
    }

    /// <summary>Sent fields replace the team's; the three members must be the member's own and
    /// differ, the leader one of them, the item one the member holds ("0" takes it off).</summary>
    static JsonObject Change(Request req) {
      var m = req.Auth();
      var u = Find(m, req);
      int[] ids = { u.character1, u.character2, u.character3 };
      for (int i = 0; i < 3; i++) if (req["character_id" + (i + 1)] != null) ids[i] = int.Parse(req["character_id" + (i + 1)]);
      int leader = req["leader_character_id"] != null ? int.Parse(req["leader_character_id"]) : u.leader;
      if (ids.Any(id => m.characters.All(c => c.id != id)) || ids.Distinct().Count() < 3) throw new ApiError(400, "invalid character");
      if (!ids.Contains(leader)) leader = ids[0];
      var item = req["item_id"];
      if (item != null && item != "0" && (!m.items.ContainsKey(item) || m.items[item] <= 0)) throw new ApiError(400, "invalid item");
      u.character1 = ids[0]; u.character2 = ids[1]; u.character3 = ids[2]; u.leader = leader;
      if (item != null) { u.item_id = int.Parse(item); u.item_num = u.item_id == 0 ? 0 : m.items[item]; }
      return new JsonObject { ["unit"] = Json.Unit(m, u, req.Store) };
    }

    static JsonObject ChangeCurrent(Request req) {
      var m = req.Auth();
      var u = Find(m, req);
      m.current_unit_no = u.no;
      return new JsonObject { ["unit"] = Json.Unit(m, u, req.Store), ["items"] = req.Store.Seed["items"].DeepClone() };
    }
  }
}
