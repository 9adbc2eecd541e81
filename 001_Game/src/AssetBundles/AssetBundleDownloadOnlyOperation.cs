/*
 * Downloads a bundle only to fill Unity's cache, checking that it is a valid bundle and unloading
 * it at once. Update reports raw WWW progress to its own sub-progress entry and then defers to the
 * base class, whose completion path calls FinishDownload here.
 */
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleDownloadOnlyOperation : AssetBundleDownloadFromWebOperation
    {
		Base.Util.Progress subProgress;

		public AssetBundleDownloadOnlyOperation(string assetBundleName, WWW www) : base (assetBundleName, www)
        {
			Debug.LogFormat("{0} -> url : {1}", assetBundleName, www.url);

			if( AssetBundleManager.progress != null )
			{
				subProgress = new Base.Util.Progress();
				AssetBundleManager.progress.Add(subProgress);
			}
        }

        public override bool Update()
        {
            if( subProgress != null && !downloadIsDone )
            {
                subProgress.SetState(Base.Util.Progress.State.DOWNLOADING);
                // A single stage, so WWW progress from 0 to 1 is reported unscaled.
                subProgress.Report(m_WWW.progress);
            }

            return base.Update();
        }

        protected override void FinishDownload()
        {
			error = m_WWW.error;

            if (!string.IsNullOrEmpty(error))
                return;

            AssetBundle bundle = m_WWW.assetBundle;
            if (bundle == null)
            {
                error = string.Format("{0} is not a valid asset bundle.", assetBundleName);
            }
            else
            {
                // Only the cached download matters, so the bundle and any loaded objects are
                // released immediately.
                bundle.Unload(true);
            }

            // Disposed on both success and invalid-bundle paths, but not when the WWW reported an
            // error.
            m_WWW.Dispose();
            m_WWW = null;

            if( subProgress != null )
                subProgress.SetState(Base.Util.Progress.State.FINISH);
        }
    }
}
