// Stand-in for the game server's gacha routes: /v1/gacha/list, /v1/gacha/detail, /v1/gacha/draw (a
// button's cost spent, each pick a random rarity by the gacha's weights, then a character of it by
// gacha_rate, or an item; a character the member owns already is answered as the souls it became; the tutorial's gacha only at its steps).
// Data in data/seed.gacha.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class GachaRoutes : Routes {
    static readonly string[] REALITIES = { "rea3", "rea4", "rea5", "item" };

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/gacha/list"] = List;
      map["/v1/gacha/detail"] = Detail;
      map["/v1/gacha/draw"] = Draw;
    }

    /// <summary>GachaTop.KIND_TUTORIAL: offered while the member's step is TutorialScreen.Step ExecutionOfGachaTopGacha (20) or GachaProduction (21), one draw.</summary>
    const string KIND_TUTORIAL = "2";

    static IEnumerable<JsonObject> Open(Request req) {
      var m = req.Member;
      return req.Store.Seed["gachas"].AsArray().Select(g => g.AsObject())
        .Where(g => Json.Time((string)g["start_on"]) <= req.Now && Json.Time((string)g["end_on"]) >= req.Now)
        .Where(g => (string)g["kind"] != KIND_TUTORIAL || (m.step == 20 || m.step == 21) && Drawn(m, g) < int.Parse((string)g["limit_num"]));
    }

    static JsonObject Master(Request req, Member m, string characterId) {
      return Json.Character(m, new Chara { master_character_id = int.Parse(characterId) }, req.Store);
    }

    static int Drawn(Member m, JsonObject g) { int n; return m.bought.TryGetValue("gacha" + g["id"], out n) ? n : 0; }

    static JsonObject Items(Request req) { return req.Store.Seed["items"].DeepClone().AsObject(); }

    static JsonObject List(Request req) {
      var m = req.Auth();
      var list = new JsonArray();
      var chars = new JsonObject();
      foreach (var g in Open(req)) {
        var o = new JsonObject();
        foreach (var kv in g) if (kv.Key != "characters" && kv.Key != "items" && kv.Key != "reality_weights") o[kv.Key] = kv.Value.DeepClone();
        o["count"] = Drawn(m, g).ToString();
        foreach (var p in g["pickup"]?.AsObject() ?? new JsonObject()) {
          var c = Master(req, m, (string)p.Value["data_id"]);
          c.Remove("master_character_id");
          chars[(string)p.Value["data_id"]] = c;
        }
        list.Add(o);
      }
      return new JsonObject { ["gacha_list"] = list, ["characters"] = chars, ["items"] = Items(req), ["member_items"] = Currencies(m) };
    }

    /// <summary>The member's items with coins and diamonds under their item ids, as the gacha buttons count them.</summary>
    static JsonArray Currencies(Member m) {
      var a = Social.MemberItems(m);
      a.Add(new JsonObject { ["item_id"] = ShopRoutes.DIAMOND, ["item_num"] = (m.diamond_free + m.diamond_charge).ToString() });
      a.Add(new JsonObject { ["item_id"] = ShopRoutes.COIN, ["item_num"] = m.coin.ToString() });
      return a;
    }

    static JsonObject Find(Request req) {
      var g = Open(req).FirstOrDefault(x => (string)x["id"] == req["gacha_management_id"]);
      if (g == null) throw new ApiError(400, "expired gacha");
      return g;
    }

    static JsonObject Detail(Request req) {
      var m = req.Auth();
      var g = Find(req).DeepClone().AsObject();
      var chars = new JsonObject();
      foreach (var r in g["characters"].AsObject()) foreach (var c in r.Value.AsArray()) {
        var t = Json.Template(req.Store, int.Parse((string)c["character_id"]));
        chars[(string)c["character_id"]] = new JsonObject { ["name"] = t["name"]?.DeepClone(), ["content"] = t["content"]?.DeepClone(), ["reality"] = t["reality"]?.DeepClone(),
          ["element"] = t["element"]?.DeepClone(), ["weight_class"] = t["weight_class"]?.DeepClone(), ["image_path"] = t["image_path"]?.DeepClone() };
      }
      g.Remove("button_kinds");
      g.Remove("pickup");
      return new JsonObject { ["gacha"] = g, ["characters"] = chars, ["items"] = Items(req) };
    }

    /// <summary>One pick of each weight's index, in proportion to the weights (none when all are 0).</summary>
    static int Pick(IList<int> weights) {
      int total = weights.Sum(), r = Random.Shared.Next(Math.Max(total, 1));
      for (int i = 0; i < weights.Count; i++) { if (r < weights[i]) return i; r -= weights[i]; }
      return -1;
    }

    static JsonObject Draw(Request req) {
      var m = req.Auth();
      var g = Find(req);
      var button = g["button_kinds"][req["button_kind"] ?? ""];
      if (button == null) throw new ApiError(400, "not found gacha button");
      string need = (string)button["need_item_id"];
      long cost = long.Parse((string)button["need_item_num"]);
      if (need == ShopRoutes.DIAMOND ? m.diamond_free + m.diamond_charge < cost : need == ShopRoutes.COIN ? m.coin < cost : ShopRoutes.Count(m, need) < cost)
        throw new ApiError(400, need == ShopRoutes.DIAMOND ? "shortage diamond" : need == ShopRoutes.COIN ? "shortage coin" : "shortage item");
      ShopRoutes.Spend(m, need, cost);
      var weights = REALITIES.Select(r => {
        var list = r == "item" ? g["items"].AsArray() : g["characters"][r]?.AsArray();
        return list == null || list.Count == 0 ? 0 : int.Parse((string)g["reality_weights"][r + "_weight"]);
      }).ToList();
      var results = new JsonArray();
      var chars = new JsonObject();
      int souls = 0;
      for (int i = 0, times = int.Parse((string)button["times"]); i < times; i++) {
        int rea = Pick(weights);
        if (rea < 0) throw new ApiError(400, "empty gacha");
        if (REALITIES[rea] == "item") {
          var item = g["items"][Random.Shared.Next(g["items"].AsArray().Count)];
          Social.Give(req, m, (string)item["item_id"], int.Parse((string)item["item_num"]));
          results.Add(new JsonObject { ["kind"] = "1", ["item_id"] = item["item_id"].DeepClone(), ["data_id"] = item["item_id"].DeepClone(), ["data_num"] = item["item_num"].DeepClone(), ["flg_convert"] = "0", ["plus"] = "0" });
          continue;
        }
        var pool = g["characters"][REALITIES[rea]].AsArray();
        var c = pool[Pick(pool.Select(x => int.Parse((string)x["gacha_rate"])).ToList())];
        string id = (string)c["character_id"];
        int soul = Social.Give(req, m, id, 1);
        souls += soul;
        chars[id] = Master(req, m, id);
        results.Add(new JsonObject { ["kind"] = "2", ["character_id"] = id, ["data_id"] = id, ["data_num"] = "1", ["bonus_text"] = c["bonus_text"].DeepClone(),
          ["bonus_item_id"] = c["bonus_item_id"].DeepClone(), ["bonus_item_num"] = c["bonus_item_num"].DeepClone(), ["flg_convert"] = soul.ToString(), ["plus"] = "0" });
      }
      m.bought["gacha" + g["id"]] = Drawn(m, g) + 1;
      return new JsonObject { ["characters"] = chars, ["items"] = Items(req), ["results"] = results, ["soul_convert"] = souls > 0 ? souls.ToString() : null, ["item_overflow"] = new JsonObject() };
    }
  }
}
