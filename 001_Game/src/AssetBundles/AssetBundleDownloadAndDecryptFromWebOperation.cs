/*
 * Loads a bundle through Unity's cache-or-download, reads from it a TextAsset named by a hash of
 * the bundle name, decrypts its bytes and builds the real bundle from memory. Update drives three
 * stages, download, asset load and decrypt, each started only after the one before it finishes.
 * Progress from all three stages goes to one sub-progress entry registered with
 * AssetBundleManager.progress. When done, the outer bundle is unloaded and the WWW disposed,
 * leaving the result in assetBundle or a message in error.
 */
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleDownloadAndDecryptFromWebOperation : AssetBundleDownloadOperation
    {
        WWW m_WWW;
        string m_Url;
		AssetBundleRequest m_Request = null;
        AssetBundleCreateRequest m_CreateRequest = null;
        /// <summary>
        /// Latches once the operation fails or the decrypted bundle is created, and every stage
        /// check in Update is gated on it.
        /// </summary>
        bool done;

        Base.Util.Progress subProgress;

		public AssetBundleDownloadAndDecryptFromWebOperation (string assetBundleName, string url, Hash128 hash)
			: base (assetBundleName)
		{
			Debug.LogFormat("{0} -> url : {1}", assetBundleName, url);
			// Track download progress.
			WWW www = WWW.LoadFromCacheOrDownload (url, hash, 0); // Use zero for "crc" as specifying non-zero will attempt to verify web data integrity. We don't want this.
            m_Url = www.url;
            m_WWW = www;

            if( AssetBundleManager.progress != null )
            {
                subProgress = new Base.Util.Progress();
                AssetBundleManager.progress.Add(subProgress);
            }
		}

        /// <summary>
        /// Also true when the network is unreachable, so FinishDownload still runs and reports the
        /// stop rather than the operation waiting on a download that cannot finish.
        /// </summary>
        protected override bool downloadIsDone { get { return (m_WWW == null) || m_WWW.isDone || (Application.internetReachability == NetworkReachability.NotReachable); } }

		protected bool loadIsDone { get { return m_Request != null && m_Request.isDone; } }

		protected bool decryptIsDone { get { return m_CreateRequest != null && m_CreateRequest.isDone; } }

        override public bool Update()
        {
            if( subProgress != null && !done )
            {
                subProgress.SetState(Base.Util.Progress.State.LOADING);

                if( !downloadIsDone )
                {
                    subProgress.SetState(Base.Util.Progress.State.DOWNLOADING);
                    // Each stage fills one third: download covers 0 to 1/3, asset load 1/3 to 2/3,
                    // decrypt 2/3 to 1, so an asset load at 0.5 reports (1 + 0.5) / 3 = 0.5.
                    subProgress.Report((m_WWW.progress) / 3.0f);
                }
                else if( !loadIsDone && m_Request != null )
                {
                    subProgress.Report((1f + m_Request.progress) / 3.0f);
                }
                else if( !decryptIsDone && m_CreateRequest != null )
                {
                    subProgress.Report((2f + m_CreateRequest.progress) / 3.0f);
                }
            }

			// Both requests being null keeps FinishDownload from running again on later frames
			// once it has started the asset load.
			if (!done && downloadIsDone && m_Request == null && m_CreateRequest == null) {
				FinishDownload ();

				// A failed download ends the operation here; on success m_Request is now set,
				// which moves Update to the next stage.
				if (!string.IsNullOrEmpty (error)) {
					done = true;
				}
			}

			// Requiring m_CreateRequest to be null makes FinishLoad run once, because it sets that
			// request.
			if (!done && loadIsDone && m_CreateRequest == null) {
				FinishLoad ();
			}

			if (!done && decryptIsDone) {
				FinishDecrypt ();

				done = true;
			}

            if( done )
            {
				if (m_WWW != null) {
					if (m_WWW.isDone && m_WWW.assetBundle != null) {
						// Unloading with true also destroys the encrypted TextAsset, which is no
						// longer needed once the decrypted bundle exists.
						m_WWW.assetBundle.Unload (true);
					}
					m_WWW.Dispose ();
				}
				m_WWW = null;

                if( subProgress != null )
                    subProgress.SetState(Base.Util.Progress.State.FINISH);
            }

            // Returning false tells the caller to stop updating this operation.
            return !done;
        }

		protected override void FinishDownload()
		{
			error = m_WWW.error;
			// No WWW error but an unfinished WWW means downloadIsDone was reached only through
			// lost reachability.
			if (string.IsNullOrEmpty (error) && !m_WWW.isDone)
				error = string.Format("{0} download stopped: network is not reachable.", assetBundleName);

			if (!string.IsNullOrEmpty (error))
				return;
			
			AssetBundle bundle = m_WWW.assetBundle;
			if (bundle == null) {
				error = string.Format("{0} is not a valid asset bundle.", assetBundleName);
			} else {
				// Starts the second stage by loading the encrypted payload as a TextAsset whose
				// asset name is the hash of the bundle name.
				m_Request = bundle.LoadAssetAsync(AssetBundleManager.GetAssetBundleNameHash(assetBundleName), typeof(TextAsset));
			}
		}

		protected void FinishLoad()
		{
			TextAsset data = m_Request.asset as TextAsset;
			byte[] decrypt = CryptUtil.Decrypt(data.bytes, "<ENCRYPTION_KEY>", "<ENCRYPTION_IV>");
			// If the decrypted bytes are not a valid bundle, the request yields null and
			// FinishDecrypt reports it.
			m_CreateRequest = AssetBundle.LoadFromMemoryAsync(decrypt);
		}

		protected void FinishDecrypt()
		{
			AssetBundle bundle = m_CreateRequest.assetBundle;

			if (bundle == null) {
				error = string.Format("{0} is not a valid asset bundle.", assetBundleName);
			} else {
				assetBundle = new LoadedAssetBundle(bundle);
			}

		}

		override public bool IsDone()
        {
            return done;
        }

        public override string GetSourceURL()
        {
            return m_Url;
        }
    }
}
