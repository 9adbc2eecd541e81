// Stand-in for Unity's AssetBundle, its requests, Hash128 and Caching. A stand-in bundle is a zip of files:
// an entry is asked for by its file name without extension (case-insensitive) or its full path; scenes are "<Name>.unity" entries.
// Caching keeps downloaded bundles in a folder of the run's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
  public sealed class AssetBundle : Object {
    readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The bundle held in zip bytes; null when the bytes are not one.</summary>
    public static AssetBundle LoadFromMemory(byte[] binary) {
      if (binary == null) return null;
      try {
        var bundle = new AssetBundle();
        using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read)) {
          foreach (var e in zip.Entries) {
            if (e.FullName.EndsWith("/")) continue;
            using (var s = e.Open()) using (var m = new MemoryStream()) { s.CopyTo(m); bundle.entries[e.FullName.Replace('\\', '/')] = m.ToArray(); }
          }
        }
        return bundle;
      } catch (InvalidDataException) {
        Debug.LogError("Failed to read data for the AssetBundle.");
        return null;
      }
    }
    public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) {
      var op = new AssetBundleCreateRequest();
      op.action = () => op.assetBundle = LoadFromMemory(binary);
      Engine.AddPending(op);
      return op;
    }

    static bool IsScene(string path) { return path.EndsWith(".unity", StringComparison.OrdinalIgnoreCase); }
    IEnumerable<string> AssetPaths { get { return entries.Keys.Where(k => !IsScene(k)); } }

    string Find(string name) {
      if (name == null) return null;
      if (entries.ContainsKey(name) && !IsScene(name)) return name;
      return AssetPaths.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase));
    }

    public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
    public Object LoadAsset(string name, Type type) {
      var path = Find(name);
      return path == null ? null : Make(path, type);
    }

    public AssetBundleRequest LoadAssetAsync(string name, Type type) {
      var op = new AssetBundleRequest();
      op.action = () => op.asset = LoadAsset(name, type);
      Engine.AddPending(op);
      return op;
    }

    /// <summary>
    /// The argument is ignored, so loaded assets stay usable either way, whereas Unity with true
    /// also destroys the objects loaded from the bundle.
    /// </summary>
    public void Unload(bool unloadAllLoadedObjects) { entries.Clear(); destroyed = true; }

    Object Make(string path, Type type) {
      var bytes = entries[path];
      var name = Path.GetFileNameWithoutExtension(path);
      if (type == typeof(Object) && path.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)) type = typeof(GameObject);
      if (type == typeof(Object) && path.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) type = typeof(Texture2D);
      Object asset;
      if (type == typeof(TextAsset)) asset = new TextAsset(bytes);
      else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) asset = ReadJson(bytes, type);
      else if (type == typeof(Texture2D) || type == typeof(Texture)) { var t = new Texture2D(1, 1); t.LoadImage(bytes); asset = t; }
      else asset = (Object)typeof(Placeholders).GetMethod(nameof(Placeholders.Blank)).MakeGenericMethod(type).Invoke(null, new object[] { name });
      asset.name = name;
      return asset;
    }

    static ScriptableObject ReadJson(byte[] bytes, Type type) {
      var so = ScriptableObject.CreateInstance(type);
      var settings = new JsonSerializerSettings { ContractResolver = FieldResolver.Instance };
      JsonConvert.PopulateObject(Encoding.UTF8.GetString(bytes), so, settings);
      return so;
    }

    /// <summary>Reads what Unity serializes: public fields and [SerializeField] private fields, by their C# names.</summary>
    sealed class FieldResolver : DefaultContractResolver {
      internal static readonly FieldResolver Instance = new FieldResolver();
      protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
        var list = new List<MemberInfo>();
        if (typeof(Object).IsAssignableFrom(objectType) || objectType.IsDefined(typeof(SerializableAttribute), false)) {
          // Fields holding Unity objects are skipped, so references from one asset to another stay
          // null, whereas Unity restores them on load.
          for (var t = objectType; t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
              if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly
                  && !typeof(Object).IsAssignableFrom(f.FieldType)) list.Add(f);
          return list;
        }
        return base.GetSerializableMembers(objectType);
      }
      protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
        var p = base.CreateProperty(member, memberSerialization);
        p.Readable = p.Writable = true;
        return p;
      }
    }
  }

  public class AssetBundleRequest : AsyncOperation {
    public Object asset { get; internal set; }
  }
  public class AssetBundleCreateRequest : AsyncOperation {
    public AssetBundle assetBundle { get; internal set; }
  }

  public struct Hash128 {
    readonly string hex;
    Hash128(string hex) { this.hex = hex; }
    /// <summary>The hash of a hexadecimal string; digits past the 32nd are ignored, missing ones are zero.</summary>
    public static Hash128 Parse(string hashString) {
      var h = new string((hashString ?? "").Where(Uri.IsHexDigit).Take(32).ToArray()).ToLowerInvariant();
      return new Hash128(h.PadRight(32, '0'));
    }
    public override string ToString() { return hex ?? new string('0', 32); }
  }

  public static class Caching {
    static string Root { get { return Path.Combine(Engine.DataPath, "Caching"); } }

    /// <summary>A bundle's cache folder: one per URL (its query left out), with one file per version hash.</summary>
    static string FileFor(string url, Hash128 hash) {
      var key = (url ?? "").Split('?')[0];
      var id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant();
      return Path.Combine(Root, id, hash.ToString());
    }

    public static bool IsVersionCached(string url, Hash128 hash) { return File.Exists(FileFor(url, hash)); }
    public static bool CleanCache() {
      if (Directory.Exists(Root)) Directory.Delete(Root, true);
      return true;
    }

    /// <summary>The cached bytes of that version of the bundle, or null (for WWW.LoadFromCacheOrDownload).</summary>
    internal static byte[] Load(string url, Hash128 hash) { var f = FileFor(url, hash); return File.Exists(f) ? File.ReadAllBytes(f) : null; }
    /// <summary>Keeps a downloaded version of the bundle.</summary>
    internal static void Store(string url, Hash128 hash, byte[] data) {
      var f = FileFor(url, hash);
      Directory.CreateDirectory(Path.GetDirectoryName(f));
      File.WriteAllBytes(f, data);
    }
  }
}
