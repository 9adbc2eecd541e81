// Stand-in for UnityWebRequest, WWW and WWWForm: real HTTP through HttpClient. The setting
// UNITY_HOST_MAP ("https://api.example=http://127.0.0.1:PORT;...") maps the hosts the game names
// onto this machine; any other URL is answered as a device without a connection would answer it.
// A frame waits for the requests started in it, so runs repeat.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
  public static class HostMap {
    static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

    /// <summary>The URL with a mapped host prefix replaced by its target; null for any other URL (it would leave this machine).</summary>
    public static string Map(string url) {
      var map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
      if (string.IsNullOrEmpty(map) || url == null) return null;
      foreach (var pair in map.Split(';')) {
        int i = pair.IndexOf('=');
        if (i <= 0) continue;
        var from = pair.Substring(0, i).TrimEnd('/');
        var to = pair.Substring(i + 1).TrimEnd('/');
        if (url.StartsWith(from, StringComparison.OrdinalIgnoreCase)) return to + url.Substring(from.Length);
      }
      return null;
    }

    /// <summary>Sends a request; the frame that started it waits for it before it ends.</summary>
    internal static Task<(long code, byte[] body, string error, Dictionary<string, string> headers)> Send(HttpMethod method, string url, byte[] body, string contentType, Dictionary<string, string> headers, CancellationToken token) {
      var target = Map(url);
      var task = target == null ? Task.FromResult((0L, new byte[0], "Cannot resolve destination host", new Dictionary<string, string>())) : Task.Run(async () => {
        try {
          var req = new HttpRequestMessage(method, target);
          if (body != null) {
            req.Content = new ByteArrayContent(body);
            if (contentType != null) req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
          }
          if (headers != null) foreach (var h in headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
          using (var res = await client.SendAsync(req, token)) {
            var bytes = await res.Content.ReadAsByteArrayAsync();
            var hs = res.Headers.Concat(res.Content.Headers).ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(",", h.Value));
            return ((long)res.StatusCode, bytes, (string)null, hs);
          }
        } catch (OperationCanceledException) when (token.IsCancellationRequested) {
          return (0L, new byte[0], "Request aborted", new Dictionary<string, string>());
        } catch (Exception e) {
          return (0L, new byte[0], "Cannot connect to destination host (" + e.GetBaseException().Message + ")", new Dictionary<string, string>());
        }
      });
      Engine.AddPending(task);
      return task;
    }
  }

  public class DownloadHandler : IDisposable {
    internal byte[] bytes = new byte[0];
    public byte[] data { get { return bytes; } }
    public string text { get { return Encoding.UTF8.GetString(bytes); } }
    public bool isDone { get; internal set; }
    /// <summary>
    /// Dispose does nothing in this stub, unlike Unity, where disposing a handler releases its
    /// native buffer.
    /// </summary>
    public void Dispose() { }
  }
  public sealed class DownloadHandlerBuffer : DownloadHandler { }
  public sealed class DownloadHandlerTexture : DownloadHandler {
    public static Texture2D GetContent(UnityWebRequest www) { var t = new Texture2D(2, 2); t.LoadImage(www.downloadHandler.data); return t; }
  }

  public class UploadHandler : IDisposable {
    internal byte[] bytes;
    public byte[] data { get { return bytes; } }
    public string contentType { get; set; }
    public void Dispose() { }
  }
  public sealed class UploadHandlerRaw : UploadHandler {
    public UploadHandlerRaw(byte[] data) { bytes = data; }
  }

  public class UnityWebRequestAsyncOperation : AsyncOperation {
    public UnityWebRequest webRequest { get; internal set; }
  }

  public class UnityWebRequest : IDisposable {
    public const string kHttpVerbGET = "GET";
    public const string kHttpVerbPOST = "POST";
    readonly Dictionary<string, string> headers = new Dictionary<string, string>();
    Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
    readonly CancellationTokenSource cancel = new CancellationTokenSource();
    volatile bool done;
    public string url { get; set; }
    public string method { get; set; }
    public DownloadHandler downloadHandler { get; set; }
    public UploadHandler uploadHandler { get; set; }
    public long responseCode { get; private set; }
    public string error { get; private set; }
    public bool isDone { get { return done; } }
    public bool isError { get { return error != null && responseCode == 0; } }
    /// <summary>
    /// downloadProgress jumps from 0 to 1 in this stub, unlike Unity, which reports the fraction
    /// received so far.
    /// </summary>
    public float downloadProgress { get { return done ? 1f : 0f; } }

    public UnityWebRequest() { }
    public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
    public UnityWebRequest(string url, string method, DownloadHandler dh, UploadHandler uh) : this(url, method) { downloadHandler = dh; uploadHandler = uh; }

    public static UnityWebRequest Get(string url) { return new UnityWebRequest(url, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
    public static UnityWebRequest GetTexture(string url) { return new UnityWebRequest(url, kHttpVerbGET, new DownloadHandlerTexture(), null); }
    public static UnityWebRequest Post(string url, WWWForm form) {
      var r = new UnityWebRequest(url, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data));
      r.uploadHandler.contentType = "application/x-www-form-urlencoded";
      return r;
    }

    public void SetRequestHeader(string name, string value) { headers[name] = value; }

    public AsyncOperation Send() { return SendWebRequest(); }
    public UnityWebRequestAsyncOperation SendWebRequest() {
      var op = new UnityWebRequestAsyncOperation { webRequest = this };
      var m = new HttpMethod(method ?? kHttpVerbGET);
      var task = HostMap.Send(m, url, uploadHandler?.data, uploadHandler?.contentType, headers, cancel.Token);
      // The frame waits for the reply to be taken in (done set), not only for its arrival.
      Engine.AddPending(task.ContinueWith(t => {
        var (code, body, err, hs) = t.Result;
        responseCode = code;
        error = err ?? (code >= 400 ? "HTTP/1.1 " + code : null);
        responseHeaders = hs;
        if (downloadHandler != null) { downloadHandler.bytes = body; downloadHandler.isDone = true; }
        done = true;
        op.done = true;
      }));
      return op;
    }

    public void Abort() {
      if (done) return;
      cancel.Cancel();
      error = "Request aborted";
      responseCode = 0;
      done = true;
    }
    public void Dispose() { cancel.Dispose(); }
  }

  public static class WWWTranscoder {
    public static string URLEncode(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
  }
}

namespace UnityEngine {
  using UnityEngine.Networking;

  public class WWWForm {
    readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
    public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
    public byte[] data {
      get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(kv => WWWTranscoder.URLEncode(kv.Key) + "=" + WWWTranscoder.URLEncode(kv.Value)))); }
    }
  }

  public class WWW : CustomYieldInstruction, IDisposable {
    readonly UnityWebRequest request;
    byte[] cached;
    AssetBundle bundle;
    public string url { get; private set; }

    /// <summary>The bundle from the cache when this version is there, else downloaded and cached.</summary>
    public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) {
      var bytes = Caching.Load(url, hash);
      if (bytes != null) return new WWW(url, bytes, true);
      var www = new WWW(url);
      www.onDone = () => { if (www.error == null) Caching.Store(url, hash, www.bytes); };
      return www;
    }
    Action onDone;
    WWW(string url, byte[] cachedBytes, bool fromCache) { this.url = url; cached = cachedBytes; }
    public AssetBundle assetBundle {
      get {
        if (bundle == null && isDone && error == null) bundle = AssetBundle.LoadFromMemory(bytes);
        return bundle;
      }
    }
    public WWW(string url) : this(url, (byte[])null, null) { }
    public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
      this.url = url;
      request = new UnityWebRequest(url, postData == null ? "GET" : "POST", new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData));
      if (postData != null) request.uploadHandler.contentType = "application/x-www-form-urlencoded";
      if (headers != null) foreach (var h in headers) if (h.Key != "Content-Type") request.SetRequestHeader(h.Key, h.Value);
      request.SendWebRequest();
    }
    public override bool keepWaiting { get { return !isDone; } }
    public bool isDone {
      get {
        if (cached != null) return true;
        if (request.isDone && onDone != null) { var a = onDone; onDone = null; a(); }
        return request.isDone;
      }
    }
    /// <summary>
    /// progress is only 0 or 1 here, unlike Unity's WWW, which reports fractional download
    /// progress.
    /// </summary>
    public float progress { get { return isDone ? 1f : 0f; } }
    public string error { get { return cached != null ? null : request.isDone ? request.error : null; } }
    public byte[] bytes { get { return cached ?? request.downloadHandler.data; } }
    public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
    public static string EscapeURL(string s) { return WWWTranscoder.URLEncode(s); }
    public static string EscapeURL(string s, Encoding e) { return System.Web.HttpUtility.UrlEncode(s, e); }
    public void Dispose() { request?.Dispose(); }
  }
}
