// Stand-in for the game server's character and unit routes: /v1/character/list, /v1/unit/list.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class UnitRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/character/list"] = CharacterList;
      map["/v1/unit/list"] = UnitList;
    }

    static JsonObject CharacterList(Request req) {
      var m = req.Auth();
      return new JsonObject { ["characters"] = new JsonArray(m.characters.Select(c => (JsonNode)Json.Character(m, c, req.Store)).ToArray()) };
    }

    static JsonObject UnitList(Request req) {
      var m = req.Auth();
      return new JsonObject {
        ["units"] = new JsonArray(m.units.OrderBy(u => u.no).Select(u => (JsonNode)Json.Unit(m, u, req.Store)).ToArray()),
        ["current_unit_no"] = m.current_unit_no.ToString()
      };
    }
  }
}
