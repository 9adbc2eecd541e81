// Stand-in for the game's API server and asset storage: HTTP on 127.0.0.1 (a free port), the API
// routes of Routes/*.cs and the asset bundles and version file built from data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GameServer {
  public sealed class GameServer : IDisposable {
    readonly HttpListener listener;
    readonly Api api;
    readonly Storage storage;

    public int Port { get; private set; }

    /// <summary>This server's address: the API at its root, the storage under /storage.</summary>
    public string Url { get { return "http://127.0.0.1:" + Port; } }

    GameServer(HttpListener listener, int port, string dataDir) {
      this.listener = listener;
      Port = port;
      var data = Path.Combine(AppContext.BaseDirectory, "data");
      storage = new Storage(Path.Combine(data, "bundles"), Path.Combine(data, "bundles.txt"));
      api = new Api(new Store(data, dataDir), storage.DataVersion);
      Task.Run(Loop);
    }

    /// <summary>A new server; ArgumentException for a GAME_SERVER_CLOCK that is not HH:MM.</summary>
    public static GameServer Start(string dataDir) {
      Api.Shift();
      Directory.CreateDirectory(dataDir);
      for (int attempt = 0; ; attempt++) {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var l = new HttpListener();
        l.Prefixes.Add("http://127.0.0.1:" + port + "/");
        try {
          l.Start();
          return new GameServer(l, port, dataDir);
        } catch (HttpListenerException) when (attempt < 10) {
          l.Close();
        }
      }
    }

    async Task Loop() {
      while (listener.IsListening) {
        HttpListenerContext ctx;
        try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
        _ = Task.Run(() => Handle(ctx));
      }
    }

    void Handle(HttpListenerContext ctx) {
      int code = 200;
      byte[] body;
      string type = "text/plain; charset=utf-8";
      try {
        var path = ctx.Request.Url.AbsolutePath;
        if (path.StartsWith("/storage/")) {
          body = storage.Get(path.Substring("/storage/".Length));
          if (body == null) { code = 404; body = Encoding.UTF8.GetBytes("not found"); }
          else type = path.EndsWith(".json") ? "application/json" : "application/octet-stream";
        } else {
          string text;
          using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
          var form = ParseForm(ctx.Request.Url.Query.TrimStart('?'));
          foreach (var kv in ParseForm(text)) form[kv.Key] = kv.Value;
          body = Encoding.UTF8.GetBytes(api.Handle(path.TrimEnd('/'), form, out code));
        }
      } catch (Exception e) {
        code = 500;
        body = Encoding.UTF8.GetBytes(e.ToString());
      }
      Console.WriteLine((ctx.Request.Url.AbsolutePath.StartsWith("/storage/") ? "[storage] " : "[api] ") + ctx.Request.Url.AbsolutePath + " " + code);
      try {
        ctx.Response.StatusCode = code;
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
      } catch (Exception) {
      }
    }

    static Dictionary<string, string> ParseForm(string s) {
      var form = new Dictionary<string, string>();
      foreach (var pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
        int i = pair.IndexOf('=');
        var key = WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i));
        var v = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
        form[key] = key.EndsWith("[]") && form.ContainsKey(key) ? form[key] + "," + v : v;
      }
      return form;
    }

    public void Dispose() {
      try { listener.Stop(); listener.Close(); } catch (Exception) { }
    }
  }
}
