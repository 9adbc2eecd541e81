// Stand-in for the game server's shop routes: /v1/shop/list, /v1/shop/buy (exchanges paid in coins,
// diamonds or items), /v1/shop/before_buy_purchase and /v1/shop/buy_purchase (store purchases,
// granted only against a store receipt), /v1/member/birthday. Line-up in data/seed.shop.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
  public sealed partial class Member {
    public string birthday = "", charge_month = "";
    public int charge_month_amount;
    public Dictionary<string, int> bought = new Dictionary<string, int>();
    public List<string> receipts = new List<string>();
  }

  sealed class ShopRoutes : Routes {
    internal const string DIAMOND = "900101", COIN = "900201";
    static readonly string[] TABS = { "diamond", "vip", "bank", "all", "medal" };

    public override void Register(IDictionary<string, Handler> map) {
      map["/v1/shop/list"] = List;
      map["/v1/shop/buy"] = Buy;
      map["/v1/shop/before_buy_purchase"] = BeforeBuyPurchase;
      map["/v1/shop/buy_purchase"] = BuyPurchase;
      map["/v1/member/birthday"] = Birthday;
    }

    static JsonObject List(Request req) {
      var m = req.Auth();
      if (m.birthday == "") throw new ApiError(400, "not set birthday");
      var shop = new JsonObject();
      var data = req.Store.Seed["shop"];
      foreach (var tab in TABS)
        shop[tab] = new JsonArray(data[tab].AsArray().Select(i => {
          var o = i.DeepClone().AsObject();
          int n;
          o["count"] = (m.bought.TryGetValue((string)i["id"], out n) ? n : 0).ToString();
          return (JsonNode)o;
        }).ToArray());
      return new JsonObject { ["shop"] = shop, ["flg_age_limited"] = LimitCharge(req, m) > 0 ? "1" : "0",
        ["characters"] = new JsonObject(), ["member_items"] = Social.MemberItems(m) };
    }

    /// <summary>The monthly charge limit for the member's age (data limit_charge: age below -> yen), 0 for none.</summary>
    static int LimitCharge(Request req, Member m) {
      var now = req.Now;
      var b = DateTime.ParseExact(m.birthday, "yyyy-MM-dd", CultureInfo.InvariantCulture);
      int age = now.Year - b.Year - (now.DayOfYear < b.DayOfYear ? 1 : 0);
      var limit = req.Store.Seed["shop"]["limit_charge"].AsObject().Where(kv => age < int.Parse(kv.Key)).Select(kv => (int)kv.Value).ToList();
      return limit.Count == 0 ? 0 : limit.Min();
    }

    /// <summary>The birthday, set once ("yyyy-MM-dd", not in the future).</summary>
    static JsonObject Birthday(Request req) {
      var m = req.Auth();
      DateTime b;
      if (m.birthday != "") throw new ApiError(400, "already set birthday");
      if (!DateTime.TryParseExact(req["birthday"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out b) || b > req.Now || b.Year < 1900)
        throw new ApiError(400, "invalid birthday");
      m.birthday = req["birthday"];
      return null;
    }

    /// <summary>The shop entry on sale now with its buy limit left, or the error the client shows.</summary>
    static JsonObject Item(Request req, Member m, bool store) {
      var item = TABS.SelectMany(t => req.Store.Seed["shop"][t].AsArray()).FirstOrDefault(i => (string)i["id"] == req["shop_id"]) as JsonObject;
      if (item == null) throw new ApiError(400, "not found shop data");
      if (((string)item["price_type"] == "1") != store) throw new ApiError(400, store ? "not found shop data" : "purchase item");
      if (Json.Time((string)item["start_on"]) > req.Now || Json.Time((string)item["end_on"]) < req.Now) throw new ApiError(400, "expired shop data");
      int limit = int.Parse((string)item["limit_num"]), n;
      if (limit > 0 && m.bought.TryGetValue((string)item["id"], out n) && n >= limit) throw new ApiError(400, "limited buy count");
      return item;
    }

    static JsonObject Buy(Request req) {
      var m = req.Auth();
      var item = Item(req, m, false);
      string id = (string)item["price_item_id"];
      long price = long.Parse((string)item["price_item_num"]);
      if (id == COIN ? m.coin < price : id == DIAMOND ? m.diamond_free + m.diamond_charge < price : Count(m, id) < price)
        throw new ApiError(400, id == COIN ? "shortage coin" : id == DIAMOND ? "shortage diamond" : "shortage item");
      var rewards = Rewards(item);
      if (rewards.Any(r => r.Key != COIN && r.Key != DIAMOND && req.Store.Seed["items"][r.Key] != null && Count(m, r.Key) + r.Value > (int)double.Parse((string)req.Store.Seed["items"][r.Key]["max"])))
        throw new ApiError(400, "already have max item");
      Spend(m, id, price);
      return Grant(req, m, item, rewards, false);
    }

    static JsonObject BeforeBuyPurchase(Request req) {
      var m = req.Auth();
      if (m.birthday == "") throw new ApiError(400, "not set birthday");
      var item = Item(req, m, true);
      int limit = LimitCharge(req, m);
      if (limit > 0 && Charged(m, req.Now) + int.Parse((string)item["price"]) > limit) throw new ApiError(400, "exceed limit charge");
      return null;
    }

    /// <summary>Grants a store purchase once per receipt: the store's JSON receipt naming this product in its Payload.</summary>
    static JsonObject BuyPurchase(Request req) {
      var m = req.Auth();
      var item = Item(req, m, true);
      JsonNode receipt = null;
      try { receipt = JsonNode.Parse(req["receipt"] ?? ""); } catch (Exception) { }
      var tid = receipt == null ? null : (string)receipt["TransactionID"];
      if (string.IsNullOrEmpty(tid) || (string)receipt["Payload"] != (string)item["serial_id"]) throw new ApiError(400, "invalid receipt");
      if (m.receipts.Contains(tid)) throw new ApiError(400, "already used receipt");
      m.receipts.Add(tid);
      int yen = int.Parse((string)item["price"]);
      m.charge_month_amount = Charged(m, req.Now) + yen;
      m.total_charge_amount += yen;
      return Grant(req, m, item, Rewards(item), true);
    }

    static int Charged(Member m, DateTime now) {
      var month = now.ToString("yyyyMM");
      if (m.charge_month != month) { m.charge_month = month; m.charge_month_amount = 0; }
      return m.charge_month_amount;
    }

    static List<KeyValuePair<string, int>> Rewards(JsonObject item) {
      var list = new List<KeyValuePair<string, int>>();
      for (int i = 1; i <= 5; i++) {
        var id = (string)item["data" + i + "_id"];
        if (!string.IsNullOrEmpty(id)) list.Add(new KeyValuePair<string, int>(id, int.Parse((string)item["data" + i + "_num"])));
      }
      return list;
    }

    static JsonObject Grant(Request req, Member m, JsonObject item, List<KeyValuePair<string, int>> rewards, bool paid) {
      int n, souls = rewards.Sum(r => Math.Max(0, Social.Give(req, m, r.Key, r.Value, null, paid)));
      m.bought[(string)item["id"]] = (m.bought.TryGetValue((string)item["id"], out n) ? n : 0) + 1;
      return new JsonObject { ["soul_convert"] = souls > 0 ? souls.ToString() : null, ["member_items"] = Social.MemberItems(m) };
    }

    internal static int Count(Member m, string itemId) { int n; return m.items.TryGetValue(itemId, out n) ? n : 0; }

    internal static void Spend(Member m, string id, long num) {
      if (id == COIN) m.coin -= num;
      else if (id == DIAMOND) { long free = Math.Min(num, m.diamond_free); m.diamond_free -= free; m.diamond_charge -= num - free; }
      else m.items[id] = Count(m, id) - (int)num;
    }
  }
}
