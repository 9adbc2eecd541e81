/*
 * Owns no download: it waits on AssetBundleManager until the manager reports an error for this
 * bundle name or no download is still running.
 */
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleDownloadOnlyOperationFull : AssetBundleLoadOperation
	{
		bool done;
		string m_AssetBundleName;

		public AssetBundleDownloadOnlyOperationFull (string assetbundleName)
		{
			m_AssetBundleName = assetbundleName;
		}

		public override bool IsDone ()
		{
			return done;
		}

		override public bool Update()
		{
			error = AssetBundleManager.GetDownloadingError(m_AssetBundleName);
			// Checked first so this bundle's failure ends the wait even while other downloads
			// continue.
			if(error != null)
				done = true;

			if (!done)
				done = !AssetBundleManager.IsDownloading ();

			return !done;
		}


	}
}
