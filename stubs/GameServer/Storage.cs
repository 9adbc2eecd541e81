// Stand-in for the asset storage: AssetBundle/Android/version.json and each bundle as a zip of the
// files in data/bundles/<bundleName>/ (hash = MD5 hex of the zip bytes); the bundles named in
// data/bundles.txt and data/bundles.*.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer {
  sealed class Storage {
    const string PREFIX = "AssetBundle/Android/";
    readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

    public string DataVersion { get; private set; }

    /// <summary>Plain files (news pages, banners) served as they are from data/storage/.</summary>
    readonly string plainDir;

    public Storage(string bundleDir, string listFile) {
      plainDir = Path.Combine(Path.GetDirectoryName(listFile), "storage");
      var lists = new[] { listFile }.Concat(Directory.GetFiles(Path.GetDirectoryName(listFile), Path.GetFileNameWithoutExtension(listFile) + ".*.txt").OrderBy(f => f, StringComparer.Ordinal));
      var names = lists.SelectMany(File.ReadAllLines).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).Distinct().ToList();
      var hashes = new JsonObject();
      var all = new StringBuilder();
      foreach (var name in names) {
        var zip = Zip(Path.Combine(bundleDir, name.Replace('/', Path.DirectorySeparatorChar)));
        var hash = Convert.ToHexStringLower(MD5.HashData(zip));
        files[PREFIX + name] = zip;
        hashes[name] = hash;
        all.Append(name).Append('=').Append(hash).Append(';');
      }
      DataVersion = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(all.ToString()))).Substring(0, 10);
      var version = new JsonObject { ["data_version"] = DataVersion, ["bundles"] = hashes };
      files[PREFIX + "version.json"] = Encoding.UTF8.GetBytes(version.ToJsonString());
    }

    /// <summary>The file at this storage path, or null.</summary>
    public byte[] Get(string path) {
      byte[] b;
      if (files.TryGetValue(path, out b)) return b;
      var f = Path.Combine(plainDir, path.Replace('/', Path.DirectorySeparatorChar));
      return !path.Contains("..") && File.Exists(f) ? File.ReadAllBytes(f) : null;
    }

    /// <summary>A zip of the folder's files, with fixed times so the hash stays the same across runs.</summary>
    static byte[] Zip(string dir) {
      var ms = new MemoryStream();
      using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true)) {
        if (Directory.Exists(dir)) {
          foreach (var f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)) {
            var e = zip.CreateEntry(Path.GetFileName(f), CompressionLevel.Optimal);
            e.LastWriteTime = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);
            using (var s = e.Open()) { var b = File.ReadAllBytes(f); s.Write(b, 0, b.Length); }
          }
        }
      }
      return ms.ToArray();
    }
  }
}
