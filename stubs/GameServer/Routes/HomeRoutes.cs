// Stand-in for the game server's home routes: /v1/home/ (the member's times, no badges, no login bonus
// to take) and /v1/news/ (no news).
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class HomeRoutes : Routes {
    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/home"] = Home;
      map["/v1/news"] = r => { r.Auth(); return new JsonObject { ["news"] = new JsonArray() }; };
    }

    static JsonObject Home(Request req) {
      req.Auth();
      var now = Json.Time(req.Now);
      return new JsonObject {
        ["treasure_chick_on"] = now, ["light_bulb_on"] = now, ["movie_playable_on"] = now, ["arena_open_status"] = "1",
        ["login_bonuses"] = new JsonObject(),
        ["master_login_bonuses"] = new JsonObject { ["normal"] = Bonus(), ["days"] = new JsonObject { ["1"] = Bonus() }, ["vip"] = new JsonObject { ["1"] = Bonus() } },
        ["badges"] = new JsonObject { ["present"] = "0", ["friend"] = "0", ["mission"] = "0", ["not_received_mission"] = "0", ["not_received_present"] = "0", ["new_mission"] = "0", ["collection"] = "0" }
      };
    }

    static JsonObject Bonus() {
      return new JsonObject { ["id"] = "1", ["name"] = "", ["content"] = "", ["image_path"] = "login_bonus/normal", ["datas"] = new JsonObject() };
    }
  }
}
