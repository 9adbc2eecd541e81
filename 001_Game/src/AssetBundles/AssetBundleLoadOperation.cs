/*
 * Operations that AssetBundleManager advances once per frame until they finish. Each operation's
 * Update returns true while it still needs calls, and the manager drops it once Update returns
 * false. IsDone is what a coroutine yielding the operation checks through MoveNext. Download
 * operations turn a finished WWW into a LoadedAssetBundle or an error string, which the manager
 * files by bundle name. The asset and scene operations then poll the manager for that bundle or
 * that error before doing their own work.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
	/// <summary>
	/// AssetBundleManager が毎フレーム Update で進める処理. It can be yielded: it waits until done.
	/// </summary>
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		/// <summary>
		/// Set by a subclass when its work fails; the manager and IsDone read it as the failure
		/// message.
		/// </summary>
		public string error;

		public object Current { get { return null; } }

		/// <summary>
		/// A coroutine that yields this operation keeps waiting while this returns true, that is
		/// until IsDone.
		/// </summary>
		public bool MoveNext() { return !IsDone(); }

		public void Reset() { }

		/// <summary>
		/// Returns false once there is nothing more to do.
		/// </summary>
		public abstract bool Update();

		public abstract bool IsDone();
	}

	/// <summary>
	/// バンドルのダウンロード. FinishDownload runs once the download is done.
	/// </summary>
	public abstract class AssetBundleDownloadOperation : AssetBundleLoadOperation
	{
		bool done;

		public string assetBundleName { get; private set; }
		public LoadedAssetBundle assetBundle { get; protected set; }

		protected abstract bool downloadIsDone { get; }
		protected abstract void FinishDownload();
		public abstract string GetSourceURL();

		public AssetBundleDownloadOperation(string assetBundleName)
		{
			this.assetBundleName = assetBundleName;
		}

		public override bool Update()
		{
			// FinishDownload runs exactly once, because the done flag blocks a second call on
			// later frames even though downloadIsDone stays true.
			if (!done && downloadIsDone) {
				FinishDownload();
				done = true;
			}
			return !done;
		}

		public override bool IsDone()
		{
			return done;
		}
	}

	public class AssetBundleDownloadFromWebOperation : AssetBundleDownloadOperation
	{
		protected WWW m_WWW;
		string m_Url;

		public AssetBundleDownloadFromWebOperation(string assetBundleName, WWW www) : base(assetBundleName)
		{
			m_WWW = www;
			m_Url = www.url;
		}

		/// <summary>
		/// A null WWW counts as done, so the property stays true after FinishDownload clears it.
		/// </summary>
		protected override bool downloadIsDone { get { return m_WWW == null || m_WWW.isDone; } }

		protected override void FinishDownload()
		{
			// On a network error only error is set and assetBundle stays null, and the manager
			// files the bundle as failed.
			error = m_WWW.error;
			if (!string.IsNullOrEmpty(error)) {
				return;
			}
			AssetBundle bundle = m_WWW.assetBundle;
			if (bundle == null) {
				error = string.Format("{0} is not a valid asset bundle.", assetBundleName);
			} else {
				// The new wrapper starts with one reference, held for the caller that started the
				// download.
				assetBundle = new LoadedAssetBundle(bundle);
			}
			m_WWW.Dispose();
			m_WWW = null;
		}

		public override string GetSourceURL()
		{
			return m_Url;
		}
	}

	/// <summary>
	/// バンドルを読み込み、その中のアセットを取り出す. A null asset name only loads the bundle.
	/// </summary>
	public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		string assetBundleName;
		string assetName;
		System.Type type;
		AssetBundleRequest request;
		Object asset;
		bool done;

		public AssetBundleLoadAssetOperation(string assetBundleName, string assetName, System.Type type)
		{
			this.assetBundleName = assetBundleName;
			this.assetName = assetName;
			this.type = type;
		}

		public override bool Update()
		{
			if (done) {
				return false;
			}
			// Once an async asset request exists, only its completion is polled, and request.asset
			// is read only after isDone.
			if (request != null) {
				if (request.isDone) {
					asset = request.asset;
					done = true;
				}
				return !done;
			}
			var bundle = AssetBundleManager.GetLoadedAssetBundle(assetBundleName);
			if (bundle != null) {
				// A null or empty asset name finishes as soon as the bundle is loaded, leaving
				// asset null.
				if (string.IsNullOrEmpty(assetName)) {
					done = true;
				} else {
					request = bundle.LoadAssetAsync(assetName, type);
				}
				return !done;
			}
			// GetDownloadingError is null while the bundle is still downloading, so the operation
			// keeps waiting; a filed error ends it.
			error = AssetBundleManager.GetDownloadingError(assetBundleName);
			done = error != null;
			return !done;
		}

		public override bool IsDone()
		{
			return done;
		}

		public T GetAsset<T>() where T : Object
		{
			return asset as T;
		}
	}

	/// <summary>
	/// バンドルのシーンを読み込む.
	/// </summary>
	public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
	{
		string assetBundleName;
		string levelName;
		bool isAdditive;
		AsyncOperation request;

		public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive)
		{
			this.assetBundleName = assetBundleName;
			this.levelName = levelName;
			this.isAdditive = isAdditive;
		}

		public override bool Update()
		{
			// Once the scene load has started or an error is known, the manager no longer needs to
			// call this, and IsDone follows the scene request.
			if (request != null || error != null) {
				return false;
			}
			if (AssetBundleManager.GetLoadedAssetBundle(assetBundleName) != null) {
				// Returning false right after starting lets the manager drop the operation, while
				// the AsyncOperation finishes on its own.
				request = SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
				return false;
			}
			error = AssetBundleManager.GetDownloadingError(assetBundleName);
			return error == null;
		}

		public override bool IsDone()
		{
			return error != null || (request != null && request.isDone);
		}
	}

	/// <summary>
	/// 読み込み済みバンドルと参照数.
	/// </summary>
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;
		/// <summary>
		/// Number of loads holding the bundle; UnloadAssetBundle unloads it when this drops to
		/// zero.
		/// </summary>
		public int m_ReferencedCount;

		public LoadedAssetBundle(AssetBundle assetBundle)
		{
			m_AssetBundle = assetBundle;
			m_ReferencedCount = 1;
		}
	}
}
