/*
 * Downloads, caches and reference-counts asset bundles using a version file that maps each bundle
 * name to a hash. Initialize must finish first: it fills the name-to-hash manifest, and a bundle
 * missing from that manifest is filed as an error instead of being downloaded. The public Load
 * calls register a download in downloadings and queue a load operation through Run, which creates
 * the hidden manager object on first use. Each frame, Update moves finished downloads into
 * loadedBundles or downloadingErrors, then advances the queued operations, which read those two
 * tables. All state is static, so every caller shares one set of bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Base.Util;
using Game.Core.Net;

namespace AssetBundles
{
	/// <summary>
	/// アセットバンドルの取得・キャッシュ・参照数の管理. The version file on the storage server lists
	/// every bundle with its hash; a bundle is downloaded once per hash and then read from the
	/// cache. Its operations advance in this component's Update.
	/// </summary>
	public class AssetBundleManager : MonoBehaviour
	{
		public const string PLATFORM = "Android";
		public const string VERSION_FILE = "version.json";

		private class VersionFile
		{
			public string data_version;
			/// <summary>
			/// Bundle name to hash string, parsed with Hash128.Parse for cache checks and
			/// downloads.
			/// </summary>
			public Dictionary<string, string> bundles;
		}

		/// <summary>
		/// Download operations add their own progress under this one when it is set.
		/// </summary>
		public static Progress progress;

		private static AssetBundleManager instance;
		/// <summary>
		/// Null until Initialize succeeds; every lookup treats null as an empty manifest.
		/// </summary>
		private static Dictionary<string, string> manifest;
		/// <summary>
		/// Keyed by bundle name; UnloadAssetBundle removes an entry when its reference count
		/// reaches zero.
		/// </summary>
		private static readonly Dictionary<string, LoadedAssetBundle> loadedBundles = new Dictionary<string, LoadedAssetBundle>();
		/// <summary>
		/// Downloads still running, with at most one per bundle name.
		/// </summary>
		private static readonly Dictionary<string, AssetBundleDownloadOperation> downloadings = new Dictionary<string, AssetBundleDownloadOperation>();
		/// <summary>
		/// The last failure for a bundle name, cleared when a new load of that name starts.
		/// </summary>
		private static readonly Dictionary<string, string> downloadingErrors = new Dictionary<string, string>();
		private static readonly List<AssetBundleLoadOperation> inProgress = new List<AssetBundleLoadOperation>();

		public static string dataVersion { get; private set; }

		private static void Run(AssetBundleLoadOperation op)
		{
			// The first operation creates a GameObject that survives scene loads, so this
			// component's Update keeps running.
			if (instance == null) {
				var go = new GameObject("AssetBundleManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<AssetBundleManager>();
			}
			inProgress.Add(op);
		}

		private void Update()
		{
			// Iterates over a copy because finished entries are removed inside the loop. Downloads
			// are handled first so that a load operation sees a bundle filed in the same frame.
			foreach (var pair in new List<KeyValuePair<string, AssetBundleDownloadOperation>>(downloadings)) {
				var op = pair.Value;
				if (op.Update()) {
					continue;
				}
				downloadings.Remove(pair.Key);
				if (!string.IsNullOrEmpty(op.error)) {
					downloadingErrors[pair.Key] = op.error;
				} else if (op.assetBundle != null) {
					loadedBundles[pair.Key] = op.assetBundle;
				}
			}
			foreach (var op in inProgress.ToArray()) {
				if (!op.Update()) {
					inProgress.Remove(op);
				}
			}
		}

		private static string GetUrl(string name)
		{
			return ServerSettings.ASSET_BUNDLE_SERVER + "/" + PLATFORM + "/" + name;
		}

		/// <summary>
		/// Reads the version file. Until it is read no bundle can be downloaded. A failure is
		/// stored in BaseSystem.
		/// </summary>
		public static IEnumerator Initialize()
		{
			using (var www = UnityWebRequest.Get(GetUrl(VERSION_FILE))) {
				yield return www.Send();
				// Either a transport error or any status other than OK stops here and leaves
				// manifest null.
				if (www.isError || www.responseCode != HttpStatus.OK) {
					BaseSystem.SetException(new Exception("version file: " + (www.error ?? www.responseCode.ToString())));
					yield break;
				}
				var file = JsonUtil.ToObject<VersionFile>(www.downloadHandler.text);
				// A version file without a bundles entry gives an empty manifest, so later lookups
				// fail by name rather than on null.
				manifest = file.bundles ?? new Dictionary<string, string>();
				dataVersion = file.data_version;
			}
		}

		public static bool ExistsManifest(string assetBundleName)
		{
			return manifest != null && manifest.ContainsKey(assetBundleName);
		}

		public static string GetAssetBundleNameHash(string assetBundleName)
		{
			string hash;
			return manifest != null && manifest.TryGetValue(assetBundleName, out hash) ? hash : null;
		}

		/// <summary>
		/// True when this bundle's current version is in the cache.
		/// </summary>
		public static bool ExistsCache(string assetBundleName)
		{
			var hash = GetAssetBundleNameHash(assetBundleName);
			// Cache entries are matched by bundle URL and hash, so a bundle whose hash changed in
			// the version file counts as not cached.
			return hash != null && Caching.IsVersionCached(GetUrl(assetBundleName), Hash128.Parse(hash));
		}

		private static WWW Download(string assetBundleName)
		{
			// Unity keys its cache by URL and hash: a version already cached is read from disk,
			// and any other version is downloaded and stored.
			return WWW.LoadFromCacheOrDownload(GetUrl(assetBundleName), Hash128.Parse(GetAssetBundleNameHash(assetBundleName) ?? "0"), 0);
		}

		/// <summary>
		/// A bundle already loaded or downloading gains one reference instead.
		/// </summary>
		private static void LoadAssetBundle(string assetBundleName)
		{
			LoadedAssetBundle bundle;
			// A bundle that is already loaded only gains one reference, and nothing is downloaded.
			if (loadedBundles.TryGetValue(assetBundleName, out bundle)) {
				bundle.m_ReferencedCount++;
				return;
			}
			if (downloadings.ContainsKey(assetBundleName)) {
				return;
			}
			// A stale error from an earlier attempt is cleared so the new operation does not fail
			// on it at once.
			downloadingErrors.Remove(assetBundleName);
			if (!ExistsManifest(assetBundleName)) {
				downloadingErrors[assetBundleName] = assetBundleName + " is not in the version file.";
				return;
			}
			downloadings[assetBundleName] = new AssetBundleDownloadFromWebOperation(assetBundleName, Download(assetBundleName));
		}

		/// <summary>
		/// Only fills the cache; the bundle is not kept loaded.
		/// </summary>
		public static AssetBundleLoadOperation DownloadAssetAsync(string assetBundleName, Progress subProgress)
		{
			// progress holds subProgress only while the download operation is built, and it is
			// null again before this returns.
			progress = subProgress;
			downloadingErrors.Remove(assetBundleName);
			if (!ExistsManifest(assetBundleName)) {
				downloadingErrors[assetBundleName] = assetBundleName + " is not in the version file.";
			} else if (!downloadings.ContainsKey(assetBundleName)) {
				downloadings[assetBundleName] = new AssetBundleDownloadOnlyOperation(assetBundleName, Download(assetBundleName));
			}
			progress = null;
			var op = new AssetBundleDownloadOnlyOperationFull(assetBundleName);
			Run(op);
			return op;
		}

		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type, Progress subProgress)
		{
			LoadAssetBundle(assetBundleName);
			var op = new AssetBundleLoadAssetOperation(assetBundleName, assetName, type);
			Run(op);
			return op;
		}

		public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
		{
			LoadAssetBundle(assetBundleName);
			var op = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
			Run(op);
			return op;
		}

		public static string GetDownloadingError(string assetBundleName)
		{
			string error;
			return downloadingErrors.TryGetValue(assetBundleName, out error) ? error : null;
		}

		public static bool IsDownloading()
		{
			return downloadings.Count > 0;
		}

		public static int GetDownloadingCount()
		{
			return downloadings.Count;
		}

		public static bool IsLoadedBundle(string assetBundleName)
		{
			return loadedBundles.ContainsKey(assetBundleName);
		}

		public static AssetBundle GetLoadedAssetBundle(string assetBundleName)
		{
			LoadedAssetBundle bundle;
			return loadedBundles.TryGetValue(assetBundleName, out bundle) ? bundle.m_AssetBundle : null;
		}

		/// <summary>
		/// Drops one reference; the last one unloads the bundle.
		/// </summary>
		public static void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
		{
			LoadedAssetBundle bundle;
			if (!loadedBundles.TryGetValue(assetBundleName, out bundle)) {
				return;
			}
			// Pre-decrement: a count of 2 becomes 1 and returns; a count of 1 becomes 0, and the
			// bundle is unloaded and removed.
			if (--bundle.m_ReferencedCount > 0) {
				return;
			}
			bundle.m_AssetBundle.Unload(unloadAllLoadedObjects);
			loadedBundles.Remove(assetBundleName);
		}

		public static void DecreaseReferencedCount(string assetBundleName)
		{
			UnloadAssetBundle(assetBundleName, false);
		}

		public static void UnloadAllAssetBundle()
		{
			// Unloads every bundle together with the objects loaded from it, whatever its
			// reference count.
			foreach (var bundle in loadedBundles.Values) {
				bundle.m_AssetBundle.Unload(true);
			}
			loadedBundles.Clear();
		}
	}
}
