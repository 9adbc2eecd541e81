// Stand-in for the game's API server: the route table (every Routes subclass registers its paths),
// the common response fields, auth, and the encoding BaseConnection decodes
// (Base64 of AES-256-CBC/PKCS7 of zlib of UTF-8 JSON).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer {
  public delegate JsonObject Handler(Request req);

  /// <summary>A group of routes; each subclass adds its handlers (path -> handler) and is found by reflection.</summary>
  public abstract class Routes {
    public abstract void Register(IDictionary<string, Handler> map);
  }

  /// <summary>An answer other than 200: the status code and the message the client shows or checks.</summary>
  public sealed class ApiError : Exception {
    public readonly int Code;
    public ApiError(int code, string message) : base(message) { Code = code; }
  }

  public sealed class Request {
    public readonly Dictionary<string, string> Form;
    public readonly Store Store;
    public readonly DateTime Now;
    /// <summary>The member the answer is about; its data goes out as the response's member.</summary>
    public Member Member;

    internal Request(Dictionary<string, string> form, Store store, DateTime now) { Form = form; Store = store; Now = now; }

    public string this[string key] { get { string v; return Form.TryGetValue(key, out v) ? v : null; } }

    /// <summary>The member named by uuid + token: 400 for an unknown uuid, 401 for a wrong or expired token.</summary>
    public Member Auth() {
      var m = Store.Find(this["uuid"]);
      if (m == null) throw new ApiError(400, "invalid uuid or token");
      if (m.token != this["token"] || (Now - Json.Time(m.token_on)).TotalHours >= Store.TokenHours) throw new ApiError(401, "invalid token");
      return Member = m;
    }
  }

  sealed class Api {
    static readonly byte[] KEY = Fit("CLIENT_KEY_PLACEHOLDER", 32), IV = Fit("CLIENT_IV_PLACEHOLDER", 16);
    static readonly JsonSerializerOptions jsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    readonly Dictionary<string, Handler> routes = new Dictionary<string, Handler>();
    readonly Store store;
    readonly string dataVersion;

    public Api(Store store, string dataVersion) {
      this.store = store;
      this.dataVersion = dataVersion;
      foreach (var t in typeof(Api).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Routes)) && !t.IsAbstract).OrderBy(t => t.Name))
        ((Routes)Activator.CreateInstance(t)).Register(routes);
    }

    public string Handle(string path, Dictionary<string, string> form, out int code) {
      JsonObject res;
      lock (store) {
        var req = new Request(form, store, DateTime.Now + Shift());
        Handler h;
        try {
          if (!routes.TryGetValue(path, out h)) throw new ApiError(404, "not found");
          var mnt = Environment.GetEnvironmentVariable("GAME_SERVER_MAINTENANCE");
          res = string.IsNullOrEmpty(mnt) ? h(req) ?? new JsonObject() : new JsonObject {
            ["maintenance"] = new JsonObject { ["content"] = mnt, ["start_on"] = Json.Time(req.Now.Date), ["end_on"] = Json.Time(req.Now.Date.AddDays(1)) },
            ["variable"] = new JsonObject { ["url_maintenance"] = "{gcs}/web/maintenance.html" } };
          code = 200;
          if (req.Member != null && !res.ContainsKey("member")) res["member"] = Json.Member(req.Member, store, req.Now);
          store.Save();
        } catch (ApiError e) {
          code = e.Code;
          res = new JsonObject { ["message"] = e.Message };
        }
        res["status"] = code.ToString();
        res["now"] = Json.Time(req.Now);
        res["today"] = req.Now.ToString("yyyyMMdd");
        var version = Environment.GetEnvironmentVariable("GAME_SERVER_VERSION") ?? store.Version;
        res["version_ios"] = version;
        res["version_android"] = version;
        res["version_data"] = dataVersion;
        if (!res.ContainsKey("campaigns")) res["campaigns"] = new JsonArray();
      }
      var json = res.ToJsonString(jsonOut);
      return form.ContainsKey("no_crypt") && form["no_crypt"] == "1" ? json : Encrypt(json);
    }

    static string clock;
    static TimeSpan shift;
    /// <summary>GAME_SERVER_CLOCK=HH:MM: the server's clock reads that time of today when the setting is first seen, then runs on.
    /// A time of day only (no day count): ArgumentException for anything else.</summary>
    internal static TimeSpan Shift() {
      var c = Environment.GetEnvironmentVariable("GAME_SERVER_CLOCK");
      if (string.IsNullOrEmpty(c)) return TimeSpan.Zero;
      TimeSpan t;
      if (!TimeSpan.TryParseExact(c, @"hh\:mm", System.Globalization.CultureInfo.InvariantCulture, out t))
        throw new ArgumentException("GAME_SERVER_CLOCK takes a time of day HH:MM (00:00 to 23:59), not " + c);
      if (c != clock) { clock = c; shift = t - DateTime.Now.TimeOfDay; }
      return shift;
    }

    static string Encrypt(string json) {
      var z = new MemoryStream();
      using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) { var b = Encoding.UTF8.GetBytes(json); zs.Write(b, 0, b.Length); }
      // Zero filler up to a whole block, so the last cipher block is padding only: a client that
      // decrypts with one CryptoStream.Read (which holds back the last block) still gets all the zlib data.
      var plain = z.ToArray();
      Array.Resize(ref plain, (plain.Length + 15) / 16 * 16);
      using (var aes = Aes.Create()) {
        aes.Key = KEY;
        return Convert.ToBase64String(aes.EncryptCbc(plain, IV, PaddingMode.PKCS7));
      }
    }

    /// <summary>The placeholder's UTF-8 bytes fitted to the cipher's size, as the client's CryptUtil does.</summary>
    static byte[] Fit(string s, int size) {
      var b = Encoding.UTF8.GetBytes(s);
      Array.Resize(ref b, size);
      return b;
    }
  }
}
