/*
 * Collects load requests keyed by bundle and asset name, runs them as parallel routines, and keeps
 * each loaded object for later lookup. Callers queue work with AddRequest or one of its typed
 * wrappers, drive Load to completion, and then read results with Get or the matching typed getter,
 * which rebuilds the same key. Load starts one routine per request and waits whenever the
 * in-flight count reaches LOAD_MAX. It then steps the remaining routines once per frame until all
 * of them finish. A failure is handed to BaseSystem.SetException, and the scheduling loops check
 * BaseSystem.GetException so they can stop early. Dispose unloads every requested bundle.
 */
namespace Game.Core.Net
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using AssetBundles;
	using Base.Util;
	using UnityEngine;
	using UnityEngine.Networking;
	using Game.Core.Data;
	using Information;

	/// <summary>
	/// アセットローダー.
	/// </summary>
	public class AssetLoader
	{
		/// <summary>
		/// 同時最大ロード数.
		/// </summary>
		private static readonly int LOAD_MAX = 10;

		/// <summary> AES暗号化キー </summary>
		public const string KEY = "AES_KEY_PLACEHOLDER";
		/// <summary> AES暗号化 </summary>
		public const string IV = "AES_IV_PLACEHOLDER";
		/// <summary>
		/// ローダ.
		/// </summary>
		private Progress progress;
		/// <summary>
		/// ロード中ローダカウント.
		/// </summary>
		private int loadIndex;

		/// <summary>
		/// リクエスト.
		/// </summary>
		private Dictionary<string, LoadRequest> requests = new Dictionary<string, LoadRequest>();

		/// <summary>
		/// アセット.
		/// </summary>
		private Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();

		/// <summary>
		/// 同時ロードしている処理.
		/// </summary>
		private List<CoroutineOperation> loadRoutines = new List<CoroutineOperation>();

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public AssetLoader() {}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public AssetLoader(Progress progress)
		{
			// Without a Progress, as with the parameterless constructor, every sub-progress lookup
			// in LoadInternal yields null and progress reporting is skipped.
			this.progress = progress;
		}

		/// <summary>
		/// ロード.
		/// </summary>
		public IEnumerator Load()
		{
			// ローダー設定.
			this.InitProgress();
			// ロードルーチン管理初期化.
			this.loadRoutines.Clear();
			// Reset so that the routines of this run claim child progress entries from index 0
			// upward, matching the entries InitProgress has just added.
			this.loadIndex = 0;

			// ロードリクエスト総数分處理.
			foreach (var req in this.requests.Values) {
				// ロードルーチン開始.
				yield return this.StartLoadRoutine(req);
			}

			// ロードが処理し終わるまで回す.
			yield return this.RunLoadRoutine();
		}

		/// <summary>
		/// ロードルーチン開始.
		/// </summary>
		/// <param name="req">Req.</param>
		private IEnumerator StartLoadRoutine(LoadRequest req)
		{
			// 同時ロード上限を超えていたらロードが終わるまで待つ.
			while (0 < LOAD_MAX && this.GetDownloadingCount() >= LOAD_MAX) {
				// Waiting runs RunLoadRoutine, which drains every routine in loadRoutines before
				// the count is checked again. With 10 routines queued, the 11th request starts
				// only after all 10 finish or one fails. The 0 < LOAD_MAX test turns the limit off
				// when LOAD_MAX is zero or less.
				yield return this.RunLoadRoutine();
				// 途中で失敗したら終了.
				if (BaseSystem.GetException() != null) {
					// エラー終了.
					yield break;
				}
			}
			// ロードルーチンにロード処理を追加.
			this.loadRoutines.Add(new CoroutineOperation(this.LoadInternal(req)));
		}

		/// <summary>
		/// Counts in-flight work as the larger of this loader's routines and the downloads
		/// AssetBundleManager reports, so downloads started elsewhere also count against LOAD_MAX.
		/// </summary>
		private int GetDownloadingCount ()
		{
			// コルーチンのカウント.
			int c1 = this.loadRoutines.Count;
			// ダウンロード中のカウント.
			int c2 = AssetBundleManager.GetDownloadingCount();
			// Example: 3 routines here and 12 manager downloads give 12, which is at least
			// LOAD_MAX of 10, so StartLoadRoutine keeps waiting.
			return Mathf.Max(c1, c2);
		}

		/// <summary>
		/// ロードルーチン実行.
		/// </summary>
		private IEnumerator RunLoadRoutine()
		{
			// ロードが処理し終わるまで回す.
			while (0 < this.loadRoutines.Count) {
				// 途中で失敗したら終了.
				if (BaseSystem.GetException() != null) {
					// エラー終了.
					yield break;
				}
				// Iterates a snapshot because finished routines are removed from the list inside
				// the loop. Each pass advances every pending routine by one step, and a routine
				// leaves the list once IsDone is true or MoveNext returns false.
				foreach (var b in this.loadRoutines.ToArray()) {
					// ロードの処理が終わっていないか、次のロードの処理がまだ残っていたら次のループ.
					if (!b.IsDone() && b.MoveNext()) {
						continue;
					}
					// ロードルーチンから削除.
					this.loadRoutines.Remove(b);
				}
				// One frame passes between steps. On a failure the loop exits at its next check
				// and leaves any unfinished routines in the list until the next Load clears it.
				yield return null;
			}
		}

		/// <summary>
		/// ロード.
		/// </summary>
		/// <returns>The internal.</returns>
		/// <param name="req">ロードリクエスト.</param>
		private IEnumerator LoadInternal(LoadRequest req)
		{
			var assetBundleName = req.assetBundleName;
			var assetName = req.assetName;
			UnityEngine.Object asset = null;
			string error = null;
			// Routines run in the order they were created, so the n-th request in Load reports
			// through the n-th child that InitProgress added.
			var subProgress = this.progress == null ? null : this.progress.IndexOf(this.loadIndex);
			this.loadIndex++;

			#region アセット.
			// Download-only requests fetch the bundle without loading an asset, so asset stays
			// null and nothing is stored in assets; only the error is kept.
			if (req.isDownloadOnly) {
				var request = AssetBundleManager.DownloadAssetAsync (assetBundleName, subProgress);
				if (request == null) {
					yield break;
				}
				while (!request.IsDone()) {
					yield return null;
				}
				error = request.error;
			} else if (assetBundleName == "http") {
				// 文字列からURI.
				Debug.Log("url : " + assetName);
				// The bundle name "http" marks a web texture whose assetName is the full URL. A
				// texture already in TextureCache is used without sending any request.
				var tex = TextureCache.Get(assetName);
				if(tex != null) {
					asset = tex;
				}
				else {
					// The using block disposes the request once its texture has been read, which
					// is why the progress reference to it is cleared right after this block.
					using (UnityWebRequest www = UnityWebRequest.GetTexture(assetName)) {
						if (subProgress != null) {
							subProgress.SetState(Progress.State.DOWNLOADING);
							subProgress.SetWebRequest(www);
						}
						var op = www.Send();
						while (!op.isDone) {
							yield return null;
						}
						error = www.error;
						if(!www.isError){
							asset = DownloadHandlerTexture.GetContent(www);
							TextureCache.Save(assetName, asset as Texture2D);
						}
					}
				}
				if (subProgress != null) {
					subProgress.SetWebRequest(null);
				}
			}
			else {
				// Any other request loads the named asset from its bundle as a plain
				// UnityEngine.Object; the concrete type is chosen later by the cast in Get<T>.
				var request = AssetBundleManager.LoadAssetAsync (assetBundleName, assetName, typeof(UnityEngine.Object), subProgress);
				if (request == null) {
					yield break;
				}
				while (!request.IsDone()) {
					yield return null;
				}
				asset = request.GetAsset<UnityEngine.Object> ();
				error = request.error;
			}
			#endregion

			if (subProgress != null) {
				//バンドル・アセット処理が終了したことを伝える.
				subProgress.SetState (Progress.State.FINISH);
			}

			// Stored under the same bundle/asset key that Get builds. AddRequest keeps one request
			// per key, so each key is added once per run.
			if (asset != null) {
				this.assets.Add(GetKey(assetBundleName, assetName), asset);
			}

			// A non-empty error becomes the shared exception, which makes StartLoadRoutine and
			// RunLoadRoutine stop scheduling and stepping the other routines.
			if (!string.IsNullOrEmpty(error)) {
				BaseSystem.SetException(new System.Exception(error));
			}
		}

		/// <summary>
		/// ローダ処理の生成.
		/// </summary>
		private void InitProgress()
		{
			if (this.progress == null) {
				return;
			}
			foreach (var lr in this.requests) {
				// Adds one child Progress per request, in the same dictionary order that Load
				// walks, so LoadInternal can address each child by index.
				this.progress.Add(new Progress());
			}
		}

		/// <summary>
		/// 破棄.
		/// </summary>
		public void Dispose ()
		{
			this.DisposeBundles ();
			// Called after the bundles are unloaded, so assets that nothing references any more
			// can be freed.
			Resources.UnloadUnusedAssets ();
		}

		/// <summary>
		/// AssetBundle破棄.
		/// </summary>
		public void DisposeBundles ()
		{
			foreach (var r in this.requests.Values) {
				// A bundle shared by several requests is unloaded once per request.
				this.Dispose (r.assetBundleName);
			}
		}

		public void Dispose (string assetBundleName)
		{
			AssetBundleManager.UnloadAssetBundle(assetBundleName, true);
		}

		/// <summary>アセット取得</summary>
		/// <typeparam name="T">アセットの型</typeparam>
		/// <param name="assetBundleName">アセットバンドル名</param>
		/// <param name="assetName">アセット名</param>
		/// <returns>アセット</returns>
		public T Get<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
		{
			var key = GetKey(assetBundleName, assetName);
			if (this.assets.ContainsKey(key)) {
				// Returns null both when the key was never loaded and when the stored object is
				// not a T, because as yields null on a type mismatch.
				return this.assets[key] as T;
			}
			return null;
		}

		#region ロードリクエスト

		/// <summary>
		/// ロードリクエスト追加.
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名.</param>
		/// <param name="assetName">アセット名.</param>
		/// <param name="isDownloadOnly">ダウンロードのみ.</param>
		public void AddRequest (string assetBundleName, string assetName = null, bool isDownloadOnly = false)
		{
			var key = GetKey(assetBundleName, assetName);
			// Assigning by key makes a repeat request replace the earlier one: AddRequest("a","b")
			// followed by AddRequest("a","b",true) leaves a single download-only request.
			this.requests [key] = new LoadRequest (assetBundleName, assetName, isDownloadOnly);
		}

		/// <summary>
		/// キー取得.
		/// </summary>
		/// <param name="assetBundleName">アセットバンドル名.</param>
		/// <param name="assetName">アセット名.</param>
		/// <returns>アセットバンドル名+アセット名.</returns>
		private static string GetKey (string assetBundleName, string assetName)
		{
			// A null asset name concatenates as empty, so bundle-only requests use keys such as
			// "weather/". Example: "weather" and "ef3" give "weather/ef3".
			return assetBundleName + "/" + assetName;
		}

		/// <summary>
		/// ロードリクエスト.
		/// </summary>
		private class LoadRequest
		{
			/// <summary>
			/// アセットバンドル名.
			/// </summary>
			public string assetBundleName;

			/// <summary>
			/// アセット名.
			/// </summary>
			public string assetName;

			/// <summary>
			/// ダウンロードのみ.
			/// </summary>
			public bool isDownloadOnly;

			/// <summary>
			/// 初期化.
			/// </summary>
			/// <param name="assetBundleName">ab名.</param>
			/// <param name="assetName">アセット名.</param>
			/// <param name="isDownloadOnly">DLだけ.</param>
			public LoadRequest(string assetBundleName, string assetName = null, bool isDownloadOnly = false)
			{
				this.assetBundleName = assetBundleName;
				this.assetName = assetName;
				this.isDownloadOnly = isDownloadOnly;
			}
		}

		/// <summary>
		/// 育成キャラ画像 絵文字.
		/// </summary>
		/// <param name="id">キャラID.</param>
		public void AddCharacterRequest(int id)
		{
			// The character id as text is the asset name; for example, id 12 loads asset "12" from
			// that character's bundle, and GetCharacter rebuilds the same key.
			this.AddRequest (AssetData.GetCharacterBundleName (id), id.ToString ());
		}
		/// <summary>
		/// 育成キャラ画像 絵文字.
		/// </summary>
		/// <param name="id">キャラID.</param>
		public T GetCharacter<T>(int id) where T : UnityEngine.Object
		{
			return this.Get<T> (AssetData.GetCharacterBundleName (id), id.ToString());
		}

		/// <summary>
		/// UI用キャラ画像後ろに表示するエフェクト
		/// </summary>
		public void AddUiCharacterRequest(int id)
		{
			// Uses the same bundle as AddCharacterRequest but a different asset, so both can be
			// requested together under separate keys.
			this.AddRequest(AssetData.GetCharacterBundleName(id), AssetData.GetUiCharacterPrefabName(id));
		}
		/// <summary>
		/// UI用キャラ画像後ろに表示するエフェクト
		/// </summary>
		public T GetUiCharacter<T>(int id) where T : UnityEngine.Object
		{
			return this.Get<T>(AssetData.GetCharacterBundleName(id), AssetData.GetUiCharacterPrefabName(id));
		}

		/// <summary>
		/// ボス絵
		/// </summary>
		/// <param name="id">ボスID.</param>
		public void AddBossRequest(int id)
		{
			this.AddRequest (AssetData.GetBossBundleName (id), id.ToString());
		}
		/// <summary>
		/// ボス絵
		/// </summary>
		/// <param name="id">ボスID.</param>
		public T GetBoss<T>(int id) where T : UnityEngine.Object
		{
			return this.Get<T> (AssetData.GetBossBundleName (id), id.ToString());
		}

		/// <summary>
		/// エフェクト.
		/// </summary>
		public void AddEffectRequest()
		{
			// Requests the effect bundle with a null asset name, which gives a key distinct from
			// the per-effect keys of AddEffectRequest(id).
			this.AddRequest (AssetData.EFFECT_BUNDLE_NAME);
		}
		/// <summary>
		/// エフェクト.
		/// </summary>
		/// <param name="id">IDは数値.</param>
		public void AddEffectRequest(int id)
		{
			this.AddRequest (AssetData.EFFECT_BUNDLE_NAME, GetEffectPrefabName(id));
		}
		/// <summary>
		/// エフェクト.
		/// </summary>
		/// <param name="id">IDは数値.</param>
		public T GetEffect<T>(int id) where T : UnityEngine.Object
		{
			return this.Get<T> (AssetData.EFFECT_BUNDLE_NAME, GetEffectPrefabName(id));
		}

		/// <summary>
		/// エフェクト.
		/// </summary>
		/// <param name="id">IDは数値.</param>
		private static string GetEffectPrefabName(int id)
		{
			// 先頭にefを付けた文字列.
			// 例：ef120.
			return "ef" + id.ToString();
		}

		/// <summary>
		/// 天気エフェクト.
		/// </summary>
		/// <param name="id">IDは数値.</param>
		public void AddWeatherEffectRequest(int id)
		{
			// Uses this class's private WEATHER_BUNDLE_NAME, not AssetData.WEATHER_BUNDLE_NAME,
			// which AddWeatherIconRequest uses. The asset name follows the "ef" + id pattern, so 3
			// becomes "ef3".
			this.AddRequest (WEATHER_BUNDLE_NAME, GetWeatherEffectPrefabName(id));
		}
		/// <summary>
		/// エフェクト.
		/// </summary>
		/// <param name="id">IDは数値.</param>
		public T GetWeatherEffect<T>(int id) where T : UnityEngine.Object
		{
			return this.Get<T> (WEATHER_BUNDLE_NAME, GetWeatherEffectPrefabName(id));
		}

		/// <summary>
		/// 天気エフェクト.
		/// </summary>
		/// <param name="id">IDは数値.</param>
		private static string GetWeatherEffectPrefabName(int id)
		{
			// 先頭にefを付けた文字列.
			// 例：ef120.
			return "ef" + id.ToString();
		}

		/// <summary> 天気アイコンバンドル名 </summary>
		private static readonly string WEATHER_BUNDLE_NAME = "weather";

		/// <summary>
		/// キャラクターの絵文字.
		/// </summary>
		public void AddCharacterIconRequest()
		{
			// A bundle-only request; like the other parameterless wrappers below, its key ends in
			// "/" because the asset name is null.
			this.AddRequest (AssetData.CHARACTER_ICON_BUNDLE_NAME);
		}

		/// <summary>
		/// アイテムアイコン.
		/// </summary>
		public void AddItemIconRequest()
		{
			this.AddRequest (AssetData.ITEM_ICON_BUNDLE_NAME);
		}

		/// <summary>
		/// 天気アイコンリクエスト.
		/// </summary>
		public void AddWeatherIconRequest()
		{
			this.AddRequest (AssetData.WEATHER_BUNDLE_NAME);
		}

		/// <summary>
		/// ロビースタンプアイコン.
		/// </summary>
		public void AddLobbyStampIconRequest()
		{
			this.AddRequest (AssetData.LOBBY_STAMP_BUNDLE_NAME);
		}

		/// <summary>
		/// ショップ商品.
		/// </summary>
		public void AddShopItemIconRequest()
		{
			this.AddRequest (AssetData.SHOP_ITEM_ICON_BUNDLE_NAME);
		}

		/// <summary>
		/// マスタ.
		/// </summary>
		public void AddMasterRequest()
		{
			this.AddRequest (AssetData.MASTER_BUNDLE_NAME);
		}

		/// <summary> テクスチャリクエスト </summary>
		public void AddTextureRequest(string name)
		{
			// バンドル名.
			var bundleName = name.StartsWith("http") ? "http" : name;
			// リクエスト.
			this.AddRequest (bundleName, name, false);
		}

		/// <summary> テクスチャ取得</summary>
		public Sprite GetTexture(string name)
		{
			// バンドル名.
			var bundleName = name.StartsWith("http") ? "http" : name;
			// Sprite取得.
			var tex = this.Get<Texture2D>(bundleName, name);
			// Returns null when the texture was not loaded. Otherwise each call builds a new
			// Sprite that covers the whole texture, with its pivot at the bottom-left corner.
			if(tex == null){ return null; }
			// 変換.
			return Sprite.Create(tex, new Rect(0.0f, 0.0f, (float)tex.width, (float)tex.height), Vector2.zero);
		}

		public void AddSoundRequest ()
		{
			this.AddRequest (AssetData.SOUND_BUNDLE_NAME);
		}

		public void AddGachaButtonRequest ()
		{
			this.AddRequest (AssetData.GACHA_BUTTON_BUNDLE_NAME);
		}

		/// <summary>
		/// Both names come from the caller, so the key is exactly bundleName + "/" + name.
		/// </summary>
		public void AddGachaCannonRequest (string bundleName, string name)
		{
			this.AddRequest (bundleName, name);
		}

		public void AddCollectionPennantRequest (string name)
		{
			this.AddRequest (AssetData.COLLECTION_BUNDLE_NAME, name);
		}

		public void AddArenaKeyVisualIconRequest ()
		{
			this.AddRequest (AssetData.ARENA_KEY_VISUAL_BUNDLE_NAME);
		}

		public void AddFriendRaceCourseThumbnailRequest (string name)
		{
			this.AddRequest (AssetData.FRIEND_RACE_BUNDLE_NAME, name);
		}

		/// <summary>
		/// キャッシュ対応DL.
		/// </summary>
		/// <param name="assetBundleName"></param>
		public void AddDownloadRequest(string assetBundleName)
		{
			// キャッシュ済みならDLしない.
			if(AssetBundleManager.ExistsCache(assetBundleName)) { return; }
			// Bundles already in the cache are skipped entirely, so only missing ones are fetched,
			// as download-only requests with no asset name.
			this.AddRequest(assetBundleName, isDownloadOnly: true);
		}

		#region 毎回同じアセットバンドルチェックが走るので個別に作る

		/// <summary>
		/// キャンペーンラベル画像
		/// </summary>
		public void AddCampaignLabelRequest()
		{
			this.AddRequest(AssetData.CAMPAIGN_LABEL_BUNDLE_NAME);
		}

		/// <summary>ログインボーナス用アイコン</summary>
		public void AddLoginBonusRequest (string assetBundleName)
		{
			this.AddRequest (assetBundleName);
		}

		/// <summary>TIPS</summary>
		public void AddTipsRequest ()
		{
			this.AddRequest (AssetData.TIPS_BUNDLE_NAME);
		}
		/// <summary>
		/// 世界観背景
		/// </summary>
		public void AddEventBgRequest (string name)
		{
			string assetBundleName = AssetData.GetEventBgBundleName (name);
			if (!AssetBundleManager.ExistsManifest(assetBundleName)) { return; }
			// Bundles absent from the manifest are skipped, so a missing background adds no
			// request instead of failing the load.
			this.AddRequest (assetBundleName);
		}

		/// <summary>シーン事前DL用</summary>
		/// <param name="sceneName">シーン名</param>
		public void AddSceneDownloadRequest(string sceneName)
		{
			var assetBundleName = AssetData.GetSceneBundleName (sceneName);
			// Goes through AddDownloadRequest, so a scene bundle that is already cached is not
			// fetched again.
			this.AddDownloadRequest (assetBundleName);
		}

		#endregion

		#endregion
	}
}
